/*
 * Applies a skin color to the TextMeshProUGUI component on the same GameObject. The serialized
 * scheme ID it reports decides which color it receives.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Beltato.Hub
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextMeshProUGUIColorReceiver : AColorReceiver
    {
        [SerializeField]
        private ColorSchemeID _colorSchemeID;
        public override ColorSchemeID skinSchemeID { get { return this._colorSchemeID; } }

        private TextMeshProUGUI _componentInstance;
        private TextMeshProUGUI _component
        {
            get
            {
                // The component is fetched on first use and cached. It is fetched again if Unity
                // reports the cached one as destroyed.
                if (_componentInstance == null)
                {
                    _componentInstance = GetComponent<TextMeshProUGUI>();
                }
                return _componentInstance;
            }
        }

        public override void SetSkin(Color p_color)
        {
            // Only RGB is taken from the skin, and the text's alpha is kept. For example,
            // (0,1,0,1) applied to text with alpha 0.3 gives (0,1,0,0.3).
            this._component.color = new Color(p_color.r, p_color.g, p_color.b, this._component.color.a);
        }
    }
}
