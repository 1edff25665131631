/*
 * Drives an AVPro MediaPlayer and its VideoPlayerView. Initialize must run first, after the render
 * locator is built; SetupAndPlay then opens a URL behind the loading indicator. Player events move
 * playback on: ReadyToPlay plays, Started binds the view's controls, stalls and buffering show
 * loading and lock inputs, and unstalling or finishing a seek resumes or unlocks. OnUpdate keeps
 * rendering at full rate during playback and notices a resume after a stall when play time moves
 * since its previous call. _currentState records whether playback is wanted, so seeks and
 * reconnects know whether to restart it.
 */
using System;
using Beltato.Optimization.Render;
using Beltato.Static.Popup;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace Beltato.VideoPlayer {
    public class VideoPlayerManager : MonoBehaviour {

        [SerializeField]
        private MediaPlayer _mediaPlayer;
        [SerializeField]
        private VideoPlayerView _videoPlayerView;

        public event Action onFinishedPlaying;

        /// <summary>
        /// Set while loading is shown, and cleared once play time is seen to move.
        /// </summary>
        private bool _stopped;
        private float _lastVideoTime;
        private PlayerState _currentState;
        private IRenderFrameRateController _renderFrameRateController;
        /// <summary>
        /// True between opening a video and closing it; Disconnected and Reconnected do nothing
        /// while it is false.
        /// </summary>
        private bool _active;

        private enum PlayerState {
            PLAYING,
            PAUSED
        }

        public void Initialize() {
            _renderFrameRateController = RenderFrameRateServiceLocator.instance.renderFrameRateController;
            
            _videoPlayerView.SetActive(false);
            _mediaPlayer.m_VideoLocation = MediaPlayer.FileLocation.AbsolutePathOrURL;
            // Clearing the listeners before adding the handler keeps a repeated Initialize from
            // running the handler twice per event.
            _mediaPlayer.Events.RemoveAllListeners();
            _videoPlayerView.InitializeView();
            _mediaPlayer.Events.AddListener(MediaPlayerHandleEvents);

            _currentState = PlayerState.PAUSED;
            _active = false;
        }

        private void PlayerVideoAVPro(string p_url) {
            _videoPlayerView.InitializeView();
            _videoPlayerView.SetActive(true);
            _active = true;

            _lastVideoTime = 0f;
            // If the open call fails immediately, the indicator started by SetupAndPlay is stopped
            // and the error popup is shown.
            if (!_mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, p_url)) {
                PersistentStaticCanvas.instance.StopLoadingIndicator();
                ShowErrorMessage();
            }
        }

        private void InitializeVolumeSlider() {
            _videoPlayerView.onVolumeChange = ChangeVolume;
            _videoPlayerView.InitializeSliderVolume();
        }

        public void OnUpdate() {
            if (_mediaPlayer.Control.IsPlaying()) {
                _renderFrameRateController.ActivateForFrames();
                CheckResumedPlaying();
                _videoPlayerView.UpdateView(_mediaPlayer.Control);
            }
            // Updated on every call, playing or not, so the next call compares against the
            // previous call's play time.
            _lastVideoTime = _mediaPlayer.Control.GetCurrentTimeMs();
        }

        public void SetupAndPlay(string p_url, Action p_callbackFinish) {
            onFinishedPlaying = p_callbackFinish;
            _mediaPlayer.m_VideoPath = p_url;

            // Shows loading and locks inputs before opening; CheckResumedPlaying lifts this once
            // play time moves.
            VideoStopped();

            PlayerVideoAVPro(p_url);
            InitializeVolumeSlider();
        }

        private void Play() {
            // If the video had already finished and playing is hit, restart the video from the beginning.
            if (_mediaPlayer.Control.GetCurrentTimeMs() >= _mediaPlayer.Info.GetDurationMs()) {
                _mediaPlayer.Rewind(false);
            }
            else {
                _mediaPlayer.Control.Play();
            }
            _currentState = PlayerState.PLAYING;
        }

        /// <summary>
        /// With false, the player pauses but _currentState stays PLAYING, so the next Unstalled or
        /// FinishedSeeking event starts it again; the view's third control callback uses this.
        /// </summary>
        private void Pause(bool p_changeState) {
            _mediaPlayer.Control.Pause();
            if (p_changeState) {
                _currentState = PlayerState.PAUSED;
            }
        }

        private void FastSeek(float p_value) {
            // A fast seek shows no loading indicator and does not check for the end of the video.
            _mediaPlayer.Control.SeekFast(p_value);
        }

        private void VideoFinished() {
            onFinishedPlaying?.Invoke();
            _currentState = PlayerState.PAUSED;
            _videoPlayerView.UpdatePlayButtonState(false);
        }

        private void Seek(float p_value) {
            // p_value is in the same milliseconds as GetDurationMs. With more than one second
            // left, it seeks and shows loading until FinishedSeeking. Otherwise it jumps to the
            // end and finishes. With duration 60000, a value of 59200 leaves 800 and finishes,
            // while 58000 leaves 2000 and seeks.
            if (Mathf.RoundToInt(_mediaPlayer.Info.GetDurationMs() - p_value) > 1000) {
                _mediaPlayer.Control.Seek(p_value);
                VideoStopped();
            }
            else {
                _mediaPlayer.Control.Seek(_mediaPlayer.Info.GetDurationMs());
                VideoFinished();
            }
        }

        private void ChangeVolume(float p_value) {
            _mediaPlayer.Control.SetVolume(p_value);
        }

        public void CloseVideo() {
            _videoPlayerView.SetActive(false);
            _active = false;
            _videoPlayerView.ClearEvents();
            // Cleared before the player is closed, so a Closing event raised during the close
            // reaches VideoFinished with no finish callback left to run.
            onFinishedPlaying = null;
            PersistentStaticCanvas.instance.StopLoadingIndicator();
            _mediaPlayer.Stop();
            _mediaPlayer.CloseVideo();
            _mediaPlayer.m_VideoPath = string.Empty;
        }

        private void MediaPlayerHandleEvents(MediaPlayer p_source, MediaPlayerEvent.EventType p_eventType, ErrorCode p_errorCode) {
            // On error, the code logs it, stops the indicator and shows the popup before throwing
            // the exception back to whatever raised the event.
            if (p_errorCode == ErrorCode.None) {
                switch (p_eventType) {
                    case MediaPlayerEvent.EventType.MetaDataReady:
                        _videoPlayerView.MetaDataUpdateView(_mediaPlayer.Info);
                        break;
                    case MediaPlayerEvent.EventType.ReadyToPlay:
                        Play();
                        break;
                    case MediaPlayerEvent.EventType.Started:
                        _videoPlayerView.BindEvents(Play, () => Pause(true), () => Pause(false), FastSeek, Seek);
                        break;
                    case MediaPlayerEvent.EventType.Stalled:
                    case MediaPlayerEvent.EventType.StartedBuffering:
                        VideoStopped();
                        break;
                    case MediaPlayerEvent.EventType.Unstalled:
                    case MediaPlayerEvent.EventType.FinishedSeeking:
                        // While the view reports a seek in progress, the event is ignored so
                        // playback is not restarted mid-seek. Otherwise, PLAYING resumes playback
                        // and PAUSED only lifts the loading state.
                        if (_videoPlayerView.seeking) {
                            break;
                        }
                        else if (_currentState == PlayerState.PLAYING) {
                            Play();
                        }
                        else {
                            VideoReady();
                        }
                        break;
                    case MediaPlayerEvent.EventType.FinishedPlaying:
                    case MediaPlayerEvent.EventType.Closing:
                        VideoFinished();
                        break;
                    default:
                        // Ignore the other events;
                        break;
                }
            }
            else {
                Debug.LogError("ERROR: " + p_errorCode);
                PersistentStaticCanvas.instance.StopLoadingIndicator();
                ShowErrorMessage();
                throw new ArgumentException(string.Format("Load video failed with error '{0}'", p_errorCode));
            }
        }

        private void CheckResumedPlaying() {
            // Runs once per stall: only while _stopped, and only after play time differs from the
            // previous call's.
            if (_lastVideoTime != _mediaPlayer.Control.GetCurrentTimeMs() && _stopped) {
                _stopped = false;
                VideoReady();
            }
        }

        private void VideoStopped() {
            _stopped = true;
            PersistentStaticCanvas.instance.StartLoadingIndicator();
            _videoPlayerView.SetInputs(false, true);
        }

        private void VideoReady() {
            PersistentStaticCanvas.instance.StopLoadingIndicator();
            _videoPlayerView.SetInputs(true);
        }

        public void EnableInputs(bool p_value) {
            _videoPlayerView.MenuBlockInput(p_value);
        }

        private void ShowErrorMessage(Action p_callback = null) {
            ErrorPopup.Instance.Show(
                "Could not load video. Check your connection and try again",
                p_callback
            );
        }

        public void Disconnected() {
            // Stops playback but leaves _currentState as it is, so Reconnected resumes only what
            // was playing.
            if (!_active) { return; }

            _mediaPlayer.Stop();
            _videoPlayerView.SetInputs(false);

            if (_videoPlayerView.gameObject.activeInHierarchy) {
                // The callback given to the popup starts the loading indicator again, which
                // Reconnected later stops.
                ShowErrorMessage(() => {
                    PersistentStaticCanvas.instance.StartLoadingIndicator();
                });
            }
        }

        public void Reconnected() {
            if (!_active) { return; }

            PersistentStaticCanvas.instance.StopLoadingIndicator();
            _videoPlayerView.SetInputs(true);

            if (_currentState == PlayerState.PLAYING) {
                Play();
            }
        }
    }
}
