/*
 * Holds a language string, applies it, and exposes an OnLanguageSet event.
 */
using System;

namespace Albeza.Utilities.I2Localization
{
    public interface ISetLanguage
    {
        string _Language { get; set; }
        event Action OnLanguageSet;
        void ApplyLanguage();
    }
}
