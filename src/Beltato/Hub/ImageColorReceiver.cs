/*
 * Applies a scheme color to the Image on the same object. The Image is fetched with GetComponent
 * on first use and cached after that.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Hub
{
    [RequireComponent(typeof(Image))]
	public class ImageColorReceiver : AColorReceiver
	{
		[SerializeField] private ColorSchemeID _colorSchemeID;

        private Image _componentInstance;
        private Image _component => _componentInstance == null ? _componentInstance = GetComponent<Image>() : _componentInstance;
        public override ColorSchemeID skinSchemeID => _colorSchemeID;

        public override void SetSkin(Color p_color)
        {
            // Only the RGB channels come from the scheme; the Image's current alpha is kept, so an
            // alpha set elsewhere survives a skin change.
            _component.color = new Color(p_color.r, p_color.g, p_color.b, _component.color.a);
        }
    }
}
