// Stand-in for the Unity engine: audio clips, sources and the listener.
// Data-only: nothing is heard; a source remembers its settings and when it was started.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float m_Length;

        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return m_Length; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private float m_SpatialBlend;
        private bool m_PlayOnAwake = true;
        private bool m_Started;
        private float m_StartTime;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = value; }
        }

        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = Mathf.Clamp01(value); }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        /// <summary>True from Play until the clip's length (at this pitch) has passed, while the source is on.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Started || m_Clip == null || !isActiveAndEnabled)
                    return false;
                return Time.time - m_StartTime < m_Clip.length / Mathf.Max(Mathf.Abs(m_Pitch), 0.0001f);
            }
        }

        /// <summary>Starts the clip from the beginning; without a clip or while off it does nothing.</summary>
        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled)
                return;
            m_Started = true;
            m_StartTime = Time.time;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        private static float s_Volume = 1f;

        public static float volume
        {
            get { return s_Volume; }
            set { s_Volume = value; }
        }
    }
}
