/*
 * Specializes the generic skin scheme service for sprites keyed by SpriteSchemeID, passing the
 * provider straight to the base constructor.
 */
using UnityEngine;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class ModeSpriteSkinSchemeService : ModeSkinSchemeService<SpriteSchemeID, Sprite>
    {
        public ModeSpriteSkinSchemeService(IModeSkinSchemeProvider<SpriteSchemeID, Sprite> p_provider) : base(p_provider)
        {
          
        }
    }
}
