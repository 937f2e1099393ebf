// Stand-in of Unity's ParticleSystem: plays, pauses and stops on the scaled game clock and keeps its main and emission settings; no particle is drawn.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float m_Duration = 5f, m_StartLifetime = 5f, m_SimulationSpeed = 1f, m_RateOverTime = 10f;
        bool m_Loop = true, m_PlayOnAwake = true, m_EmissionEnabled = true;
        Color m_StartColor = Color.white;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float elapsed, since;

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.m_Duration; } set { ps.m_Duration = Math.Max(0.05f, value); } }
            public bool loop { get { return ps.m_Loop; } set { ps.m_Loop = value; } }
            public bool playOnAwake { get { return ps.m_PlayOnAwake; } set { ps.m_PlayOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return ps.m_StartLifetime; } set { ps.m_StartLifetime = value.constant; } }
            public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value.color; } }
            public float simulationSpeed { get { return ps.m_SimulationSpeed; } set { ps.Sync(); ps.m_SimulationSpeed = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.m_EmissionEnabled; } set { ps.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.m_RateOverTime; } set { ps.m_RateOverTime = value.constant; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        [Obsolete("playOnAwake property is deprecated. Use main.playOnAwake instead.")]
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        [Obsolete("duration property is deprecated. Use main.duration instead.")]
        public float duration { get { return m_Duration; } }

        // The clock runs on scaled game time while playing and not paused; the system lives for duration + startLifetime unless it loops,
        // and it does not run while its GameObject is inactive.
        float Elapsed { get { return elapsed + (playing && !paused ? Math.Max(0f, Time.time - since) * m_SimulationSpeed : 0f); } }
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
        public bool isStopped { get { return !Alive; } }
        public bool isEmitting { get { return isPlaying && m_EmissionEnabled && (m_Loop || Elapsed < m_Duration); } }
        public float time
        {
            get { float e = Elapsed; return m_Loop ? e % m_Duration : Math.Min(e, m_Duration); }
            set { elapsed = Math.Max(0f, value); since = Time.time; }
        }

        public void Play(bool withChildren = true) { foreach (var ps in Family(withChildren)) ps.PlayOne(); }
        public void Stop(bool withChildren = true) { foreach (var ps in Family(withChildren)) { ps.playing = ps.paused = false; ps.elapsed = 0f; } }
        public void Pause(bool withChildren = true) { foreach (var ps in Family(withChildren)) if (ps.isPlaying) { ps.Sync(); ps.paused = true; } }
        public void Clear(bool withChildren = true) { }

        void PlayOne()
        {
            if (!gameObject.activeInHierarchy) return;
            if (paused && Alive) { since = Time.time; paused = false; return; }
            if (!Alive) elapsed = 0f;
            else Sync();
            since = Time.time;
            playing = true;
            paused = false;
        }

        ParticleSystem[] Family(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
    }
}
