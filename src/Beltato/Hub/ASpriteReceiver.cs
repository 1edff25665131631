/*
 * Base for Unity components that report a sprite scheme ID and accept a sprite to display.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Hub
{
    public abstract class ASpriteReceiver : MonoBehaviour, ISkinReceiver<SpriteSchemeID, Sprite>
    {
        public abstract SpriteSchemeID skinSchemeID { get; }

        public abstract void SetSkin(Sprite p_texture);
    }
}
