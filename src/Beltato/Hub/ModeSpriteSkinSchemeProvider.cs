/*
 * Hands the sprite schemes set in the inspector to the generic skin scheme provider base as the
 * interface type that base expects. The conversion runs on first access, and the same array is
 * returned on every later access.
 */
using System;
using Albeza.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;
using Type = System.Type;

namespace Beltato.Hub
{
    public class ModeSpriteSkinSchemeProvider : ModeSkinSchemeProvider<SpriteSchemeID, Sprite>
    {
        [SerializeField]
        private ModeSpriteScheme[] _spriteSchemes;

        private IModeSkinScheme<SpriteSchemeID, Sprite>[] _skinSchemesCache;
        protected override IModeSkinScheme<SpriteSchemeID, Sprite>[] _skinSchemes
        {
            get
            {
                // Built only once, so changes to _spriteSchemes after the first read are not
                // picked up.
                if (_skinSchemesCache == null)
                {
                    _skinSchemesCache = new IModeSkinScheme<SpriteSchemeID, Sprite>[_spriteSchemes.Length];
                    for (int i = 0; i < _skinSchemesCache.Length; i++)
                    {
                        // Each entry must implement the interface, or this cast throws
                        // InvalidCastException.
                        _skinSchemesCache[i] = (IModeSkinScheme<SpriteSchemeID, Sprite>)_spriteSchemes[i];
                    }
                }
                return _skinSchemesCache;
            }
        }
    }
}
