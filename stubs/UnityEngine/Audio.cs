// Stand-in of Unity's audio (AudioSource, AudioClip, AudioListener): sources play, pause and advance their time; nothing is heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The stream flag is ignored and the clip holds no samples, only its sizes; 44100
            // samples at 22050 Hz give a length of 2 s.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, loadState = AudioDataLoadState.Loaded };
        }

        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
    }

    public static class AudioListener
    {
        static float m_Volume = 1f;
        public static bool pause { get; set; }
        public static float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Loop;
        bool m_Mute;
        bool m_PlayOnAwake = true;
        float m_Volume = 1f;
        float m_Pitch = 1f;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float m_Time;
        [NonSerialized] List<float> oneShots;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { if (value == m_Clip) return; playing = paused = false; m_Time = 0f; m_Clip = value; }
        }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool isPlaying { get { return !paused && (playing || (oneShots != null && oneShots.Count > 0)); } }
        public float time
        {
            get { return m_Time; }
            set { if (m_Clip != null) m_Time = Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (m_Clip == null) return;
            if (playing) m_Time = 0f;
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = paused = false;
            m_Time = 0f;
            if (oneShots != null) oneShots.Clear();
        }

        public void Pause() { if (isPlaying) paused = true; }
        public void UnPause() { paused = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            // volumeScale is ignored: a one-shot is only a countdown of the clip's length that
            // keeps isPlaying true.
            if (clip == null || !isActiveAndEnabled) return;
            (oneShots ?? (oneShots = new List<float>())).Add(clip.length);
        }

        static HashSet<AudioSource> lastLive = new HashSet<AudioSource>();

        // Called by the engine each frame: a source that has just become active plays on awake; one that is no longer active stops;
        // playing sources advance by the unscaled frame time times their pitch, unless paused or AudioListener.pause.
        internal static void UpdateAll()
        {
            var live = new HashSet<AudioSource>();
            foreach (var s in Engine.Live<AudioSource>().ToList())
            {
                if (!s.enabled) continue;
                live.Add(s);
                // Play on awake waits for the first UpdateAll that finds the source live, after
                // that frame's Update, not at OnEnable as in Unity.
                if (!lastLive.Contains(s) && s.m_PlayOnAwake && !s.playing) s.Play();
                s.Advance(Time.unscaledDeltaTime * s.m_Pitch);
            }
            foreach (var s in lastLive)
                if (!live.Contains(s)) s.Stop();
            lastLive = live;
        }

        void Advance(float dt)
        {
            // A negative pitch, which Unity plays backwards, gives dt <= 0 here, so time stands
            // still.
            if (paused || AudioListener.pause || dt <= 0f) return;
            if (oneShots != null)
            {
                for (int i = 0; i < oneShots.Count; i++) oneShots[i] -= dt;
                oneShots.RemoveAll(t => t <= 0f);
            }
            if (!playing) return;
            if (m_Clip == null) { Stop(); return; }
            float len = m_Clip.length;
            m_Time += dt;
            if (m_Time < len) return;
            if (m_Loop && len > 0f) m_Time %= len;
            else { playing = false; m_Time = 0f; }
        }
    }
}
