/*
 * Video player controls: a play/pause button, a seek slider, a volume slider and time labels. User
 * actions go out through delegate fields that BindEvents sets. Whether each control accepts input
 * is recomputed from the playback, seeking and menu flags whenever any of them changes. While the
 * user drags the seek slider, player updates stop moving it, and its value changes reach the seek
 * callbacks only between press and release. Slider values and times are in milliseconds, and the
 * slider's maximum comes from the media duration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;

namespace Beltato.VideoPlayer
{
    public class VideoPlayerView : MonoBehaviour
    {
        [SerializeField]
        private VideoPlayerButton _playerButton;

        [SerializeField]
        private ReleaseSlider _sliderProgress;

        [SerializeField]
        private Slider _sliderVolume;

        [SerializeField]
        private Text _textTimePlayed;

        [SerializeField]
        private Text _textTimeLeft;

        [SerializeField]
        private VideoDisplay _display;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        public Action onPlayPressed;
        public Action onPausePressed;

        public Action onStartedSeek;
        public Action<float> onSeekChange;
        public Action<float> onSeekRelease;

        public Action<float> onVolumeChange;

        public bool seeking { get; private set; }
        private bool _menuBlocking;

        private bool _playBackInput;
        private bool _seekingInput;
        public void InitializeView()
        {
            // Delegates are cleared before the controls are set up, and every input starts
            // disabled.
            ClearEvents();

            InitializeSliderBars();

            InitializeButton();

            SetInputs(false);
        }

        public void BindEvents(Action p_play, Action p_pause, Action p_startSeek, Action<float> p_duringSeek, Action<float> p_endSeek)
        {
            onPlayPressed  = p_play;
            onPausePressed = p_pause;
            onSeekChange   = p_duringSeek;
            onSeekRelease  = p_endSeek;
            onStartedSeek  = p_startSeek;
        }

        private void InitializeSliderBars()
        {
            _sliderProgress.value = 0;
            _sliderProgress.interactable = true;
            _textTimePlayed.text = _textTimeLeft.text = "00:00";
            // Nulling before adding leaves exactly one handler on each, however often this runs.
            _sliderProgress.onRelease = null;
            _sliderProgress.onPress = null;
            _sliderProgress.onRelease += SliderProgress_OnFinishDrag;
            _sliderProgress.onPress += SliderProgress_OnStartDrag;

            seeking = false;
        }

        public void InitializeSliderVolume()
        {
            if (AudioManager.instance.GetIsMuted())
            {
                _sliderVolume.value = 0f;
            }
            else
            {
                _sliderVolume.value = 1f;
            }
            // Called directly so that the mute state reaches onVolumeChange even when the slider
            // value did not change.
            SliderVolume_OnValueChanged(_sliderVolume.value);

            _sliderVolume.onValueChanged.RemoveAllListeners();
            _sliderVolume.onValueChanged.AddListener(SliderVolume_OnValueChanged);
        }

        private void InitializeButton()
        {
            _playerButton.Initialize(PlayerButton_OnPlay, PlayerButton_OnPause);
        }

        public void ClearEvents()
        {
            onPlayPressed = null;
            onPausePressed = null;
            onSeekChange = null;
            onSeekRelease = null;
            onVolumeChange = null;
        }

        public void MenuBlockInput(bool p_input)
        {
            _menuBlocking = p_input;
            ResolveInputs();
        }

        public void SetInputs(bool p_playBack,bool? p_seeking = null)
        {
            _playBackInput = p_playBack;
            // Seeking follows playback unless it is given. SetInputs(true) enables both, while
            // SetInputs(true, false) keeps the seek slider locked.
            _seekingInput = p_seeking ?? p_playBack;
            ResolveInputs();
        }

        private void ResolveInputs()
        {
            // Every control, and the tap on the video, needs _menuBlocking to be true. The volume
            // slider depends on it alone.
            _playerButton.interactable = _playBackInput && _menuBlocking;
            _sliderProgress.interactable = _seekingInput && _menuBlocking;
            _sliderVolume.interactable = _menuBlocking;
            SetViewInputs(_playBackInput && _menuBlocking);
        }

        public void SetActive(bool p_active)
        {
            this.gameObject.SetActive(p_active);
            SetInputs(false);
        }

        private void SetViewInputs(bool p_input)
        {
            // Tap handling is cleared on every call and subscribed again only when input is
            // allowed.
            _display.ClearTap();
            if (p_input)
            {
                _display.SubscribeTap(OnTapView);
            }
        }

        private void SliderProgress_OnStartDrag(float p_value)
        {
            seeking = true;
            // Value changes reach SliderProgress_OnDrag only between press and release. Code that
            // sets the value, as UpdateView does, fires no seek callback outside a drag.
            _sliderProgress.onValueChanged.RemoveAllListeners();
            _sliderProgress.onValueChanged.AddListener(SliderProgress_OnDrag);
            onStartedSeek?.Invoke();
        }
        private void SliderProgress_OnDrag(float p_value)
        {
            UpdateCurrentTime(p_value);
            onSeekChange?.Invoke(p_value);
        }

        private void SliderProgress_OnFinishDrag(float p_value)
        {
            seeking = false;
            _sliderProgress.onValueChanged.RemoveAllListeners();
            UpdateCurrentTime(p_value);
            onSeekRelease?.Invoke(p_value);
        }

        private void SliderVolume_OnValueChanged(float p_value)
        {
            onVolumeChange?.Invoke(p_value);
        }

        private void PlayerButton_OnPlay()
        {
            onPlayPressed?.Invoke();
        }

        private void PlayerButton_OnPause()
        {
            onPausePressed?.Invoke();
        }

        private void OnTapView()
        {
            _playerButton.ToggleState();
        }

        public void UpdateView(IMediaControl p_control)
        {            
            // Skipped while either the player or the user is seeking, so that playback does not
            // move the slider during a drag.
            if (!p_control.IsSeeking() && !seeking)
            {
                UpdateCurrentTime(p_control.GetCurrentTimeMs());

                _sliderProgress.value = p_control.GetCurrentTimeMs();
            }


        }

        private void UpdateCurrentTime(float p_timeMs)
        {
            // Converts milliseconds to mm:ss; for example, 83500 gives 01:23.
            TimeSpan time = TimeSpan.FromSeconds(p_timeMs / 1000);
            _textTimePlayed.text = string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
        }

        public void MetaDataUpdateView(IMediaInfo p_metadata)
        {
            // The slider range is the duration in milliseconds, matching the values UpdateView
            // writes.
            _sliderProgress.maxValue = p_metadata.GetDurationMs();
            TimeSpan time = TimeSpan.FromSeconds(_sliderProgress.maxValue / 1000);
            // This label shows the total duration, not the time remaining.
            _textTimeLeft.text = string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
        }

        public void UpdatePlayButtonState(bool isPlaying)
        {
            // While the video plays, the button shows its pause state, and otherwise its play
            // state.
            _playerButton.SetState(isPlaying ? PlayButtonState.PAUSE : PlayButtonState.PLAY, false);
        }
    }
}
