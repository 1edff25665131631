namespace Albeza.Utilities
{
    /// <summary>
    /// Reports whether any toggle in the group is on.
    /// </summary>
    public interface IToggleGroup
    {
        /// <summary>
        /// Verifica se o ToggleGroup lida no momento com algum Toggle Ativo
        /// </summary>
        /// <returns></returns>
        bool HasActiveToggle();
    }
}
