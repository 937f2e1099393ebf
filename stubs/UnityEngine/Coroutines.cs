// Stand-in of Unity's coroutines: Coroutine, the yield instructions, and how the frame loop resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress here jumps from 0 to 1. Unity's progress rises in steps and holds at 0.9 while
        /// scene activation is held back.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Other }
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator root;
        internal bool done;
        internal Wait wait;
        float resumeAt;
        object waitingOn;
        int lastStep = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal bool Runs(IEnumerator routine) { return root == routine; }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready(Wait phase)
        {
            if (done || lastStep == Engine.FrameCount && phase == Wait.Frame) return false;
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return false; }
            switch (wait)
            {
                case Wait.Frame: return phase == Wait.Frame;
                case Wait.Seconds: return phase == Wait.Frame && Time.time >= resumeAt;
                case Wait.Fixed: return phase == Wait.Fixed;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                default:
                    if (phase != Wait.Frame) return false;
                    if (waitingOn is Coroutine c) return c.done;
                    if (waitingOn is AsyncOperation op) return op.isDone;
                    if (waitingOn is CustomYieldInstruction cy) return !cy.keepWaiting;
                    return true;
            }
        }

        internal void Step()
        {
            lastStep = Engine.FrameCount;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                waitingOn = y;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (y == null) wait = Wait.Frame;
                else if (y is WaitForSeconds ws) { wait = Wait.Seconds; resumeAt = Time.time + ws.seconds; }
                else if (y is WaitForFixedUpdate) wait = Wait.Fixed;
                else if (y is WaitForEndOfFrame) wait = Wait.EndOfFrame;
                else wait = Wait.Other;
                return;
            }
        }
    }
}
