/*
 * Applies a scheme sprite to the Image on the same object. The Image is looked up on first use and
 * cached, and the serialized scheme ID selects which scheme entry this receiver gets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Hub
{
    [RequireComponent(typeof(Image))]
	public class ImageSpriteReceiver : ASpriteReceiver
    {
        [SerializeField] private SpriteSchemeID _spriteSchemeID;

        private Image _componentInstance;
        private Image _component => _componentInstance == null ? _componentInstance = GetComponent<Image>() : _componentInstance;
        public override SpriteSchemeID skinSchemeID => _spriteSchemeID;

        public override void SetSkin(Sprite p_sprite)
        {
            _component.sprite = p_sprite;
        }
    }
}
