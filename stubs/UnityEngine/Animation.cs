// Stand-in of Unity's Animator and animation clips: the played state's clip advances each frame and its events are sent to the GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class AnimationEvent
    {
        public string functionName = "";
        public float time;
    }

    public class AnimationClip : Object
    {
        List<AnimationEvent> m_Events = new List<AnimationEvent>();

        // Unity derives the length from the clip's curves; here the scene sets it.
        public float length { get; set; }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); m_Events.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_Events.Add(evt);
            m_Events.Sort((a, b) => a.time.CompareTo(b.time));
        }
    }

    // The states are the clips: state name == clip name.
    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController() { }
        public RuntimeAnimatorController(params AnimationClip[] clips) { animationClips = clips; }
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        float m_Speed = 1f;
        AnimatorUpdateMode m_UpdateMode;

        /// <summary>
        /// The parameters are only stored and read back by GetBool. Nothing here moves between
        /// states because of them, whereas Unity's transitions read them.
        /// </summary>
        [NonSerialized] Dictionary<int, float> floats;
        [NonSerialized] Dictionary<int, bool> bools;
        [NonSerialized] bool hasState, first, finished;
        [NonSerialized] int stateHash, serial;
        [NonSerialized] AnimationClip clip;
        [NonSerialized] float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; hasState = false; clip = null; floats = null; bools = null; serial++; }
        }
        public bool isInitialized { get { return m_Controller != null; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        public static int StringToHash(string name)
        {
            var b = Encoding.UTF8.GetBytes(name ?? "");
            return (int)(Crc32.Update(0xFFFFFFFFu, b, 0, b.Length) ^ 0xFFFFFFFFu);
        }

        Dictionary<int, float> Floats { get { return floats ?? (floats = new Dictionary<int, float>()); } }
        Dictionary<int, bool> Bools { get { return bools ?? (bools = new Dictionary<int, bool>()); } }

        public void SetFloat(string name, float value) { Floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { Floats[id] = value; }
        public void SetBool(string name, bool value) { Bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return Bools.TryGetValue(id, out v) && v; }
        // Triggers are bools that stay set until reset (no transitions consume them here).
        public void SetTrigger(string name) { SetBool(name, true); }
        public void SetTrigger(int id) { SetBool(id, true); }
        public void ResetTrigger(string name) { SetBool(name, false); }
        public void ResetTrigger(int id) { SetBool(id, false); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        // Without normalizedTime the current state keeps running unless it has finished (a finished state is played again).
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // This stub ignores the layer argument and keeps every state on one layer. Unity plays
            // the state on the given layer, or on the first layer that has it when the layer is
            // -1.
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (hasState && stateHash == stateNameHash && !finished) return;
                normalizedTime = 0f;
            }
            hasState = true;
            stateHash = stateNameHash;
            clip = FindClip(stateNameHash);
            first = true;
            finished = false;
            serial++;
            stateTime = 0f;
            if (clip == null) return;
            float len = clip.length;
            stateTime = Mathf.Clamp(normalizedTime * len, 0f, len);
        }

        AnimationClip FindClip(int hash)
        {
            if (m_Controller == null || m_Controller.animationClips == null) return null;
            foreach (var c in m_Controller.animationClips)
                if (c != null && (StringToHash(c.name) == hash || StringToHash("Base Layer." + c.name) == hash)) return c;
            return null;
        }

        // Called by the engine each frame, after Update.
        internal static void UpdateAll()
        {
            foreach (var a in Engine.Live<Animator>().ToList())
                if (a != null && a.enabled) a.Advance();
        }

        void Advance()
        {
            if (!hasState || finished) return;
            float dt = (m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * m_Speed;
            if (dt <= 0f) return;
            if (clip == null) { stateTime += dt; return; }
            float len = clip.length, from = stateTime, to = from + dt;
            bool inclusive = first;
            first = false;
            int s = serial;
            // The state stops at the clip's end and never loops, while in Unity a clip set to loop
            // starts over.
            if (to >= len) { to = len; finished = true; }
            stateTime = to;
            Fire(from, to, inclusive, s);
        }

        // Sends the events with from < time <= to (from <= time on the first advance); stops once the state was changed or the animator destroyed.
        void Fire(float from, float to, bool inclusive, int s)
        {
            foreach (var e in clip.events)
            {
                if (e.time > to || (inclusive ? e.time < from : e.time <= from)) continue;
                // No parameter is passed, because this AnimationEvent has none, and a missing
                // receiver is skipped silently. Unity passes the event's parameter and logs an
                // error when no receiver exists.
                gameObject.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
                if (this == null || serial != s) return;
            }
        }
    }
}
