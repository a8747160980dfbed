// Stand-in for UnityEngine.AudioClip, AudioSource and ParticleSystem (engine): no output; play state kept
// as set (a non-looping source stops once its clip's length has elapsed); particle counts are 0.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float m_length;

        /// <summary>Stand-in: placeholder clip; scene code sets length in seconds.</summary>
        public AudioClip()
        {
        }

        /// <summary>
        /// Unity's length is read-only and derived from the clip's samples and frequency; here it
        /// is settable and 0 until set, and at 0 time grows without bound and isPlaying never ends
        /// for a non-looping source.
        /// </summary>
        public float length
        {
            get { return m_length; }
            set { m_length = value; }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] private bool m_playing;
        [NonSerialized] private bool m_paused;
        [NonSerialized] private double m_startedAt;
        [NonSerialized] private float m_offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                // Math.Abs makes a negative pitch still advance time forward, whereas Unity plays
                // the clip in reverse.
                float t = m_offset + (m_playing && !m_paused ? (float)(EngineLoop.s_time - m_startedAt) * Math.Abs(pitch) : 0f);
                float len = clip != null ? clip.length : 0f;
                if (len > 0f)
                {
                    t = loop ? t % len : Math.Min(t, len);
                }
                return t;
            }
            set
            {
                m_offset = Math.Max(0f, value);
                m_startedAt = EngineLoop.s_time;
            }
        }

        /// <summary>True after Play until Stop or Pause, or until a non-looping clip has run out.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused)
                {
                    return false;
                }
                if (!loop && clip != null && clip.length > 0f && time >= clip.length)
                {
                    m_playing = false;
                }
                return m_playing;
            }
        }

        /// <summary>Starts from the current time (set before Play), or restarts when already playing.</summary>
        public void Play()
        {
            if (m_playing && !m_paused)
            {
                m_offset = 0f;
            }
            else if (clip != null && m_offset >= clip.length)
            {
                m_offset = 0f;
            }
            m_playing = true;
            m_paused = false;
            m_startedAt = EngineLoop.s_time;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_offset = 0f;
        }

        public void Pause()
        {
            if (m_playing && !m_paused)
            {
                m_offset = time;
                m_paused = true;
            }
        }

        public void UnPause()
        {
            if (m_paused)
            {
                m_paused = false;
                m_startedAt = EngineLoop.s_time;
            }
        }
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized] private bool m_playing;
        [NonSerialized] private bool m_paused;

        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public bool isPlaying { get { return m_playing && !m_paused; } }
        public bool isStopped { get { return !m_playing && !m_paused; } }
        public int particleCount { get { return 0; } }

        /// <summary>
        /// Only this system's flags change; Unity's Play also plays child particle systems by
        /// default.
        /// </summary>
        public void Play()
        {
            m_playing = true;
            m_paused = false;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }

        /// <summary>
        /// count is ignored here; in Unity, Emit spawns that many particles at once, even when the
        /// system is not playing.
        /// </summary>
        public void Emit(int count)
        {
        }
    }
}
