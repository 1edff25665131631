/*
 * Supplies the system's language as a string for localization.
 */
namespace Albeza.Utilities.I2Localization
{
    public interface II2SystemLanguageProvider
    {
        string GetSystemLanguage();
    }
}
