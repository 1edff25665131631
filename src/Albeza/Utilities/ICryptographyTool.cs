/*
 * Encrypts and decrypts data held as strings.
 */
namespace Albeza.Utilities
{
    public interface ICryptographyTool
    {
        string Decrypt(string p_encryptedData);
        string Encrypt(string p_data);
    }
}
