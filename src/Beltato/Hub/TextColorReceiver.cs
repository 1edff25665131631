/*
 * Applies a skin color to the Text component on the same GameObject. The serialized scheme ID it
 * reports decides which color it receives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Hub
{
    [RequireComponent(typeof(Text))]
    public class TextColorReceiver : AColorReceiver
    {
        [SerializeField]
        private ColorSchemeID _colorSchemeID;
        public override ColorSchemeID skinSchemeID { get { return this._colorSchemeID; } }

        private Text _componentInstance;
        private Text _component
        {
            get
            {
                // The component is fetched on first use and cached. It is fetched again if Unity
                // reports the cached one as destroyed.
                if (_componentInstance == null)
                {
                    _componentInstance = GetComponent<Text>();
                }
                return _componentInstance;
            }
        }

        public override void SetSkin(Color p_color)
        {
            // Only RGB is taken from the skin, and the text's own alpha is kept. For example,
            // (1,0,0,0.2) applied to text with alpha 0.5 gives (1,0,0,0.5).
            this._component.color = new Color(p_color.r, p_color.g, p_color.b, this._component.color.a);
        }
    }
}
