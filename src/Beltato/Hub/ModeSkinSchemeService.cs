/*
 * Pushes one skin to each receiver for a given mode. For each receiver, it finds the first scheme
 * whose ID equals the receiver's ID. It then picks that scheme's learn, simulate or manage value
 * according to the mode and passes that value to SetSkin.
 */
using System;

namespace Beltato.Hub
{
	public class ModeSkinSchemeService<TSchemeID, TSkinType> : IModeSkinSchemeService
	{
        private readonly IModeSkinSchemeProvider<TSchemeID, TSkinType> _provider;

        public ModeSkinSchemeService(IModeSkinSchemeProvider<TSchemeID, TSkinType> p_provider)
        {
            _provider = p_provider;
        }

        public void Apply(ModeType p_mode)
        {
			for (int i = 0; i < _provider.skinReceivers.Length; i++)
			{
				TSchemeID schemeID = _provider.skinReceivers[i].skinSchemeID;

				IModeSkinScheme<TSchemeID, TSkinType> colorScheme = null;

				// Linear scan where the first matching ID wins, so a duplicated ID in the table
				// hides the later entries.
				for (int j = 0; j < _provider.skinSchemes.Length; j++)
				{
					if (_provider.skinSchemes[j].schemeID.Equals(schemeID))
					{
						colorScheme = _provider.skinSchemes[j];
						break;
					}
				}

				TSkinType skin;

				// ACTIVITY and any other mode fall through to the manage value; only LEARN and
				// SIMULATE select their own values.
				switch (p_mode)
				{
					case ModeType.LEARN:
						skin = colorScheme.learnColor;
						break;
					case ModeType.SIMULATE:
						skin = colorScheme.simulateColor;
						break;
					case ModeType.ACTIVITY:
					default:
						skin = colorScheme.manageColor;
						break;
				}

				_provider.skinReceivers[i].SetSkin(skin);
			}
        }
    }
}
