// Stand-in of Unity's ParticleSystem: plays, pauses and stops on the scaled game clock for its duration and particle lifetime; no particle is drawn.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float m_Duration = 5f, m_StartLifetime = 5f;
        bool m_Loop = true, m_PlayOnAwake = true;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float elapsed, since;

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.m_Duration; } set { ps.m_Duration = Math.Max(0.05f, value); } }
            public bool loop { get { return ps.m_Loop; } set { ps.m_Loop = value; } }
            public bool playOnAwake { get { return ps.m_PlayOnAwake; } set { ps.m_PlayOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return ps.m_StartLifetime; } set { ps.m_StartLifetime = value.constant; } }
        }

        public MainModule main { get { return new MainModule(this); } }

        [Obsolete("playOnAwake property is deprecated. Use main.playOnAwake instead.")]
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        // The clock runs on scaled game time while playing and not paused; the system lives for duration + startLifetime unless it loops,
        // and it does not run while its GameObject is inactive.
        float Elapsed { get { return elapsed + (playing && !paused ? Math.Max(0f, Time.time - since) : 0f); } }
        void Sync() { elapsed = Elapsed; since = Time.time; }
        bool Alive
        {
            get
            {
                if (playing && !gameObject.activeInHierarchy) { playing = paused = false; elapsed = 0f; }
                return playing && (m_Loop || Elapsed < m_Duration + m_StartLifetime);
            }
        }

        public bool isPlaying { get { return Alive && !paused; } }
        public bool isPaused { get { return Alive && paused; } }

        public void Play(bool withChildren = true) { foreach (var ps in Family(withChildren)) ps.PlayOne(); }
        public void Stop(bool withChildren = true) { foreach (var ps in Family(withChildren)) { ps.playing = ps.paused = false; ps.elapsed = 0f; } }
        public void Pause(bool withChildren = true) { foreach (var ps in Family(withChildren)) if (ps.isPlaying) { ps.Sync(); ps.paused = true; } }
        // Removes the particles; none are modelled, so the clock is untouched (as in Unity, Clear does not stop the system).
        public void Clear(bool withChildren = true) { }

        void PlayOne()
        {
            if (!gameObject.activeInHierarchy) return;
            if (Alive) { if (paused) { since = Time.time; paused = false; } return; }
            playing = true; paused = false; elapsed = 0f; since = Time.time;
        }

        ParticleSystem[] Family(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
    }
}
