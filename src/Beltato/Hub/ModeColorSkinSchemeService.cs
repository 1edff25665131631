/*
 * Defines per-mode color schemes and binds them to the generic skin provider and service. Each
 * scheme holds an ID plus one color for each of the learn, simulate and manage modes. The provider
 * turns its serialized array into the interface array that the generic service searches. The
 * service class only fixes the generic type arguments to color. There are two scheme struct
 * shapes, one with private serialized fields and one with public fields, and the provider's array
 * uses the public-field one.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

namespace Beltato.Hub
{
	[Serializable]
	public struct ModeColorScheme : IModeSkinScheme<ColorSchemeID, Color>
    {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old unprefixed field names when assets
        /// are loaded.
        /// </summary>
        [FormerlySerializedAs("schemeID")]
        [SerializeField] private ColorSchemeID _schemeID;
        [FormerlySerializedAs("learnColor")]
        [SerializeField] private Color _learnColor;
        [FormerlySerializedAs("simulateColor")]
        [SerializeField] private Color _simulateColor;
        [FormerlySerializedAs("manageColor")]
        [SerializeField] private Color _manageColor;

        public ColorSchemeID schemeID => _schemeID;
        public Color learnColor => _learnColor;
        public Color simulateColor => _simulateColor;
        public Color manageColor => _manageColor;
    }

	[Serializable]
	public struct ModeColorSkinScheme : IModeSkinScheme<ColorSchemeID, Color>
	{
		public ColorSchemeID _schemeID;
		public Color _learnColor;
		public Color _simulateColor;
		public Color _manageColor;

		public ColorSchemeID schemeID => _schemeID;
		public Color learnColor => _learnColor;
		public Color simulateColor => _simulateColor;
		public Color manageColor => _manageColor;
    }

    public class ModeColorSkinSchemeProvider : ModeSkinSchemeProvider<ColorSchemeID, Color>
    {
        [SerializeField] private ModeColorSkinScheme[] _colorSchemes;

        private IModeSkinScheme<ColorSchemeID, Color>[] _skinSchemesCache;
			
        protected override IModeSkinScheme<ColorSchemeID, Color>[] _skinSchemes
        {
            get
            {
				// Built once, on first read: each struct is boxed into the interface array. Edits
				// made to the serialized array after that first read are not reflected in the
				// cache.
				if (_skinSchemesCache == null)
				{
					_skinSchemesCache = new IModeSkinScheme<ColorSchemeID, Color>[_colorSchemes.Length];

					for (int i = 0; i < _skinSchemesCache.Length; i++)
					{
						_skinSchemesCache[i] = _colorSchemes[i];
					}
				}

				return _skinSchemesCache;
            }
        }
    }

    public class ModeColorSkinSchemeService : ModeSkinSchemeService<ColorSchemeID, Color>
    {
        public ModeColorSkinSchemeService(IModeSkinSchemeProvider<ColorSchemeID, Color> p_provider) : base(p_provider)
        {
            
        }
    }
}
