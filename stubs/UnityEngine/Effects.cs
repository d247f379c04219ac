// Stand-in for the Unity engine: particle systems.
// Data-only: nothing is simulated; a system keeps whether it plays and the particles it was given.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;
        private Particle[] m_Particles = new Particle[0];

        public struct Particle
        {
            private Vector3 m_Position;
            private float m_StartSize;
            private Color32 m_StartColor;

            public Vector3 position
            {
                get { return m_Position; }
                set { m_Position = value; }
            }

            public float startSize
            {
                get { return m_StartSize; }
                set { m_StartSize = value; }
            }

            public Color32 startColor
            {
                get { return m_StartColor; }
                set { m_StartColor = value; }
            }
        }

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public int particleCount
        {
            get { return m_Particles.Length; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Affected(withChildren))
                system.m_Playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Affected(withChildren))
                system.m_Playing = false;
        }

        /// <summary>Replaces the live particles with the first <paramref name="size"/> of the array.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[size];
            System.Array.Copy(particles, m_Particles, size);
        }

        /// <summary>Copies the live particles into the array and returns how many were copied.</summary>
        public int GetParticles(Particle[] particles)
        {
            int count = Mathf.Min(particles.Length, m_Particles.Length);
            System.Array.Copy(m_Particles, particles, count);
            return count;
        }

        private ParticleSystem[] Affected(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
