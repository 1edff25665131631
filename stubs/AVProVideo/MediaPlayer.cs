// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo, the video player plug-in). No picture is
// decoded: on the frame after a file is opened the player reads the file's length from its MP4 movie
// header and raises MetaDataReady and ReadyToPlay; once played it raises Started, its clock runs with
// the frame time, and at the end it stops and raises FinishedPlaying. A file it cannot read never
// becomes ready. Control keeps what the game sets (play, pause, seek, volume).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Plays no video; OpenVideoFromFile only records the path, and the next Update reads the file,
    /// sets the length of the one Playback clock and raises the ready events. Control and Info
    /// return that same Playback, so a seek made through one shows in the other. Listeners run from
    /// a copy of the list, so clearing them during an event still lets the current event reach them
    /// all.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// ErrorCode holds only None here, and every event carries it; AVPro also has failure codes
        /// such as LoadFailed.
        /// </summary>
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

        internal void Invoke(MediaPlayer p_player, EventType p_eventType)
        {
            foreach (var l_listener in _listListeners.ToArray())
            {
                l_listener(p_player, p_eventType, ErrorCode.None);
            }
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
        private bool _opening;
        private bool _started;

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

        /// <summary>Records the video, read on the next frame; false only for an empty path.</summary>
        public bool OpenVideoFromFile(FileLocation p_location, string p_path)
        {
            m_VideoLocation = p_location;
            m_VideoPath = p_path;
            _playback.Reset(0f);
            _started = false;
            _opening = !string.IsNullOrEmpty(p_path);
            return _opening;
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
            _playback.Reset(0f);
            _opening = false;
        }

        private void Update()
        {
            if (_opening)
            {
                _opening = false;
                float l_durationMs = ReadDurationMs(m_VideoPath);
                if (l_durationMs > 0f)
                {
                    _playback.Reset(l_durationMs);
                    _events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady);
                    _events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay);
                }
                return;
            }
            if (!_playback.IsPlaying())
            {
                return;
            }
            if (!_started)
            {
                _started = true;
                _events.Invoke(this, MediaPlayerEvent.EventType.Started);
            }
            _playback.Seek(_playback.GetCurrentTimeMs() + Time.deltaTime * 1000f);
            if (_playback.GetCurrentTimeMs() >= _playback.GetDurationMs())
            {
                _playback.Pause();
                _events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying);
            }
        }

        /// <summary>The length in the file's MP4 movie header (moov/mvhd); 0 when the file or header can't be read.</summary>
        private static float ReadDurationMs(string p_path)
        {
            if (!File.Exists(p_path))
            {
                return 0f;
            }
            using (var l_reader = new BinaryReader(File.OpenRead(p_path)))
            {
                long l_end = l_reader.BaseStream.Length;
                while (l_reader.BaseStream.Position + 8 <= l_end)
                {
                    long l_start = l_reader.BaseStream.Position;
                    long l_size = ReadUInt(l_reader, 4);
                    string l_type = new string(l_reader.ReadChars(4));
                    if (l_size == 1)
                    {
                        l_size = ReadUInt(l_reader, 8);
                    }
                    if (l_type == "moov")
                    {
                        l_end = l_start + l_size;
                        continue;
                    }
                    if (l_type == "mvhd")
                    {
                        int l_fieldSize = l_reader.ReadByte() == 1 ? 8 : 4;
                        l_reader.ReadBytes(3 + 2 * l_fieldSize);
                        float l_timescale = ReadUInt(l_reader, 4);
                        return ReadUInt(l_reader, l_fieldSize) * 1000f / l_timescale;
                    }
                    if (l_size < 8)
                    {
                        return 0f;
                    }
                    l_reader.BaseStream.Position = l_start + l_size;
                }
            }
            return 0f;
        }

        private static long ReadUInt(BinaryReader p_reader, int p_bytes)
        {
            long l_value = 0;
            for (int i = 0; i < p_bytes; i++)
            {
                l_value = (l_value << 8) | p_reader.ReadByte();
            }
            return l_value;
        }

        /// <summary>The clock of the open video, between 0 and its length.</summary>
        private class Playback : IMediaControl, IMediaInfo
        {
            private bool _playing;
            private float _timeMs;
            private float _durationMs;
            private float _volume = 1f;

            public void Reset(float p_durationMs)
            {
                _playing = false;
                _timeMs = 0f;
                _durationMs = p_durationMs;
            }

            public bool IsPlaying()
            {
                return _playing;
            }

            public bool IsSeeking()
            {
                // Always false here, because Seek lands at once; AVPro reports true while a seek
                // is still in progress.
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
                // Here this lands exactly on the time asked for; AVPro's SeekFast jumps to a
                // nearby keyframe instead.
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
                return _durationMs;
            }
        }
    }
}
