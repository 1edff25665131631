/*
 * Base for Unity components that report a color scheme ID and accept a color to display.
 */
using UnityEngine;

namespace Beltato.Hub
{
    public abstract class AColorReceiver : MonoBehaviour, ISkinReceiver<ColorSchemeID, Color>
    {
        public abstract ColorSchemeID skinSchemeID { get; }

        public abstract void SetSkin(Color p_color);
    }
}
