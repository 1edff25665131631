// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo, the video player plug-in). No video is
// decoded: opening a file only records it, so no playback event ever comes and the clock stays at 0;
// Control keeps what the game sets (play, pause, seek, volume).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None
    }

    public interface IMediaControl
    {
        bool IsPlaying();
        bool IsSeeking();
        void Play();
        void Pause();
        void Seek(float p_timeMs);
        void SeekFast(float p_timeMs);
        float GetCurrentTimeMs();
        void SetVolume(float p_volume);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    /// <summary>The listeners to the player's events.</summary>
    public class MediaPlayerEvent
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FinishedPlaying,
            Closing,
            Stalled,
            Unstalled,
            FinishedSeeking,
            StartedBuffering
        }

        private readonly List<Action<MediaPlayer, EventType, ErrorCode>> _listListeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> p_listener)
        {
            _listListeners.Add(p_listener);
        }

        public void RemoveAllListeners()
        {
            _listListeners.Clear();
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL
        }

        public FileLocation m_VideoLocation;
        public string m_VideoPath;

        private readonly MediaPlayerEvent _events = new MediaPlayerEvent();
        private readonly Playback _playback = new Playback();

        public MediaPlayerEvent Events
        {
            get { return _events; }
        }

        public IMediaControl Control
        {
            get { return _playback; }
        }

        public IMediaInfo Info
        {
            get { return _playback; }
        }

        /// <summary>Records the video; false only for an empty path.</summary>
        public bool OpenVideoFromFile(FileLocation p_location, string p_path)
        {
            m_VideoLocation = p_location;
            m_VideoPath = p_path;
            _playback.Reset();
            return !string.IsNullOrEmpty(p_path);
        }

        public void Stop()
        {
            _playback.Pause();
        }

        public void Rewind(bool p_pause)
        {
            _playback.Seek(0f);
            if (p_pause)
            {
                _playback.Pause();
            }
        }

        public void CloseVideo()
        {
            _playback.Reset();
        }

        /// <summary>The state of a video that never loads: duration and clock stay 0.</summary>
        private class Playback : IMediaControl, IMediaInfo
        {
            private bool _playing;
            private float _timeMs;
            private float _volume = 1f;

            public void Reset()
            {
                _playing = false;
                _timeMs = 0f;
            }

            public bool IsPlaying()
            {
                return _playing;
            }

            public bool IsSeeking()
            {
                return false;
            }

            public void Play()
            {
                _playing = true;
            }

            public void Pause()
            {
                _playing = false;
            }

            public void Seek(float p_timeMs)
            {
                _timeMs = Mathf.Clamp(p_timeMs, 0f, GetDurationMs());
            }

            public void SeekFast(float p_timeMs)
            {
                Seek(p_timeMs);
            }

            public float GetCurrentTimeMs()
            {
                return _timeMs;
            }

            public void SetVolume(float p_volume)
            {
                _volume = p_volume;
            }

            public float GetDurationMs()
            {
                return 0f;
            }
        }
    }
}
