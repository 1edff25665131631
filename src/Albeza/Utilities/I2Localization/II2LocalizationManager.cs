using UnityEngine;

namespace Albeza.Utilities.I2Localization
{
    /// <summary>
    /// Localization contract in which the language name and its code are set together, so the two
    /// must stay consistent with each other.
    /// </summary>
    public interface II2LocalizationManager
    {
        /// <summary>
        /// Busca o código de linguagem a partir da linguagem informada
        /// </summary>
        /// <param name="p_language">Linguagem (exemplo: Português, Inglês, Alemão)</param>
        /// <returns>Código da linguagem (PT-PT, EN, DE)</returns>
        string GetLanguageCode(string p_language);

        /// <summary>
        /// Define a linguagem atual com o código informado
        /// </summary>
        /// <param name="p_language">Tag da linguagem. Deve ser a mesma para ser internalizada.</param>
        /// <param name="p_languageCode">Código da linguagem utilizada. Deve ser único e derivar da tag de linguagem informada.</param>
        /// <param name="p_rememberLanguage">Salvar linguagem selecionada?</param>
        /// <param name="p_force">Força a atualização atual mesmo se já estiver selecionado</param>
        void SetLanguageAndCode(string p_language, string p_languageCode, bool p_rememberLanguage = true, bool p_force = false);


        /// <summary>
        /// Chceca se existe a linguagem informada
        /// </summary>
        bool HasLanguage(string p_language);
    }
}
