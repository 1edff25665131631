/*
 * Play/pause toggle button. _state holds the action the next click performs, and the sprite shown
 * is _sprites at that state's integer value. Applying a state fires its callback when asked and
 * flips _state to the other action, so Initialize with PLAY leaves the button set to pause on the
 * next click.
 */
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.VideoPlayer {
    public class VideoPlayerButton : Button {
        public Action onPlayPressed;
        public Action onPausePressed;

        [SerializeField]
        public Sprite[] _sprites;

        private PlayButtonState _state;

        /// <summary>
        /// Overrides Button's click handling without calling base, so pointer clicks do not raise
        /// onClick. Clicks are ignored while the button is not interactable; otherwise they act
        /// like ToggleState.
        /// </summary>
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
            if (IsInteractable()) {
                switch (_state) {
                    case PlayButtonState.PLAY:
                        SetState(PlayButtonState.PLAY, true);
                        break;
                    case PlayButtonState.PAUSE:
                        SetState(PlayButtonState.PAUSE, true);
                        break;
                }
            }
        }

        /// <summary>
        /// The state is applied with events off and before the new callbacks are stored, so
        /// initializing never invokes either callback.
        /// </summary>
        public void Initialize(Action p_playCallback, Action p_pauseCallback, PlayButtonState p_state = PlayButtonState.PLAY) {
            ClearEvents();
            SetState(p_state);
            onPlayPressed = p_playCallback;
            onPausePressed = p_pauseCallback;
        }

        public void SetState(PlayButtonState p_newState, bool p_sendEvents = false) {
            switch (p_newState) {
                case PlayButtonState.PLAY:
                    if (p_sendEvents) {
                        onPlayPressed?.Invoke();
                    }
                    _state = PlayButtonState.PAUSE;
                    break;
                case PlayButtonState.PAUSE:
                    if (p_sendEvents) {
                        onPausePressed?.Invoke();
                    }
                    _state = PlayButtonState.PLAY;
                    break;
            }

            image.sprite = _sprites[(int)_state];
        }

        public void ToggleState() {
            SetState(_state, true);
        }

        public void ClearEvents() {
            onPlayPressed = null;
            onPausePressed = null;
        }
    }
}
