namespace Albeza.Utilities
{
    /// <summary>
    /// The horizontal and vertical layout passes can be triggered separately, and the fitter can be
    /// turned on or off.
    /// </summary>
    public interface IContenteSizeFitter
    {
        /// <summary>
        /// Valida o calculo horizontal do Fitter
        /// </summary>
        void SetLayoutHorizontal();

        /// <summary>
        /// Valida o calculo vertical do Fitter
        /// </summary>
        void SetLayoutVertical();

        /// <summary>
        /// Habilita ou desabilita o Fitter em questão
        /// </summary>
        void Enable(bool p_enable);
    }
}
