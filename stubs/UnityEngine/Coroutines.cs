// Stand-in for UnityEngine's coroutines and yield instructions (the engine cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal int startedFrame;
        internal bool finished;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup + 1e-5f < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() => running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, startedFrame = Time.frameCount };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running)
            {
                if (ReferenceEquals(co.owner, owner)) co.finished = true;
            }
        }

        // Runs once a frame, after Update.
        internal static void Step()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.finished || co.startedFrame == Time.frameCount) continue;
                if (co.owner.destroyed || !co.owner.gameObjectRef.activeInHierarchy)
                {
                    co.finished = true;
                    continue;
                }
                if (IsWaiting(co)) continue;
                Advance(co);
            }
            running.RemoveAll(c => c.finished);
        }

        /// <summary>
        /// Only a running Coroutine or an unfinished AsyncOperation holds a routine back; any other
        /// yielded value, null included, lets it resume at the next step, one frame on. Unity's
        /// WaitForSeconds and WaitForEndOfFrame get no special case in this switch.
        /// </summary>
        private static bool IsWaiting(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case null:
                    return false;
                case Coroutine other:
                    return !other.finished;
                case AsyncOperation op:
                    return !op.isDone;
                default:
                    return false;
            }
        }

        private static void Advance(Coroutine co)
        {
            co.waitingFor = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    co.finished = true;
                    return;
                }
                if (co.finished) return;
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                switch (yielded)
                {
                    case IEnumerator nested:
                        // Custom yield instructions and nested routines run inside this one.
                        if (nested is CustomYieldInstruction custom)
                        {
                            if (!custom.keepWaiting) continue;
                            co.stack.Push(nested);
                            return;
                        }
                        co.stack.Push(nested);
                        continue;
                    default:
                        co.waitingFor = yielded;
                        return;
                }
            }
            co.finished = true;
        }
    }
}
