namespace Albeza.Utilities
{
    public interface IApplication
    {
        /// <summary>
        /// Abre a URL informada no navegador padrão deste sistema operacional
        /// </summary>
        /// <param name="p_url"></param>
        void OpenURL(string p_url);

        /// <summary>
        /// Ends the application; on some platforms, such as the Unity editor, Quit has no effect.
        /// </summary>
        void Quit();
    }
}
