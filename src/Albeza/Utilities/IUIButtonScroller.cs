namespace Albeza.Utilities
{
    /// <summary>
    /// Turns scrolling on or off.
    /// </summary>
    public interface IUIButtonScroller
    {
        /// <summary>
        /// Habilita a minha nova rolagem
        /// </summary>
        void EnableScroll();

        /// <summary>
        /// Desabilita a minha nova rolagem
        /// </summary>
        void DisableScroll();
    }
}
