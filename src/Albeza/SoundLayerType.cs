/*
 * Sound layer categories, with NOT_SET as the default zero value.
 */
namespace Albeza
{
    public enum SoundLayerType
    {
        NOT_SET,
        MUSIC,
        GAMEPLAY_FX,
        HUD_FX,
        AMBIENCE
    }
}
