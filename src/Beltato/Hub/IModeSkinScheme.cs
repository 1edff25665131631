/*
 * Generic skinning by mode: each scheme carries a TSchemeID and one TSkinType value each for
 * learn, simulate and manage, receivers carry a TSchemeID and take a value through SetSkin, and
 * the provider exposes both arrays, while IModeSkinSchemeService.Apply takes only a ModeType.
 */
using UnityEngine;

namespace Beltato.Hub
{
    public interface IModeSkinSchemeProvider<TSchemeID, TSkinType>
    {
        IModeSkinScheme<TSchemeID, TSkinType>[] skinSchemes { get; }
        ISkinReceiver<TSchemeID, TSkinType>[] skinReceivers { get; }
    }

    public interface IModeSkinSchemeService
    {
        void Apply(ModeType p_mode);
    }

    public interface IModeSkinScheme<TSchemeID, TSkinType>
    {
        TSchemeID schemeID { get; }

        TSkinType learnColor { get; }
        TSkinType simulateColor { get; }
        TSkinType manageColor { get; }
    }
}
