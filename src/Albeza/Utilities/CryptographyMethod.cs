/*
 * Cryptography method choices: AES encryption or Base64 encoding.
 */
namespace Albeza.Utilities
{
    public enum CryptographyMethod
    {
        AES,
        BASE64
    }
}
