/*
 * Keeps a sound-effects toggle in step with the audio manager's mute state and stores the user's
 * choice. Enable subscribes to the toggle and sets its position from the current mute state.
 * Flipping the toggle writes the preference and then mutes or unmutes every sound.
 */
using UnityEngine;

namespace Beltato.Hub
{
    public class SoundSettingsController : ISoundSettingsController
    {
        private readonly IToggleSwitch _toggleSoundEffects;
        private readonly IAudioManager _audioManager;

        public SoundSettingsController(IToggleSwitch p_toggleSoundEffects, IAudioManager p_audioManager)
        {
            this._toggleSoundEffects = p_toggleSoundEffects;
            this._audioManager = p_audioManager;
        }

        public void Enable()
        {
            // Unsubscribing first means repeated Enable calls leave exactly one handler attached.
            this.Disable();
            this._toggleSoundEffects.onToggle += ChangeSoundEffectsSetting;

            if (this._audioManager.GetIsMuted())
            {
                this._toggleSoundEffects.TurnOff();
            }
            else
            {
                this._toggleSoundEffects.TurnOn();
            }
        }

        private void ChangeSoundEffectsSetting(bool p_enabled)
        {
            // The stored flag is the inverse of the toggle, so toggle on gives MusicMuted false,
            // which leads to unmuting.
            PlayerPreferencesManager.MusicMuted = !p_enabled;
            
            // The choice is read back from the preference just written.
            if (PlayerPreferencesManager.MusicMuted)
            {
                this._audioManager.MuteAllSounds();
            }
            else
            {
                this._audioManager.UnmuteAllSounds();

            }
        }

        public void Disable()
        {
            this._toggleSoundEffects.onToggle -= ChangeSoundEffectsSetting;
        }
    }
}
