// Stand-in for UnityEngine.Coroutine, YieldInstruction, WaitForSeconds, WaitForFixedUpdate,
// WaitForEndOfFrame and the engine's coroutine/Invoke scheduler (run by EngineLoop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Coroutines.Wait m_wait;
        internal double m_resumeAt;
        internal Coroutine m_waitFor;
        internal int m_lastFrame;

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        internal enum Wait
        {
            NextFrame,
            Seconds,
            Fixed,
            EndOfFrame,
            Other
        }

        private sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeat;
        }

        private static readonly List<Coroutine> s_running = new List<Coroutine>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();
        private const double kTimeEpsilon = 1e-5;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.IsRunning)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_owner = owner;
            c.m_routine = routine;
            c.m_methodName = methodName;
            c.m_stack.Push(routine);
            s_running.Add(c);
            Advance(c);
            return c;
        }

        /// <summary>Runs the coroutine until its next yield and records what it waits for.</summary>
        private static void Advance(Coroutine c)
        {
            c.m_lastFrame = EngineLoop.FrameCount;
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done)
                {
                    return;
                }
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    c.m_stack.Push((IEnumerator)current);
                    continue;
                }
                Coroutine other = current as Coroutine;
                if (other != null)
                {
                    if (other.m_done)
                    {
                        continue;
                    }
                    c.m_wait = Wait.Other;
                    c.m_waitFor = other;
                    return;
                }
                WaitForSeconds seconds = current as WaitForSeconds;
                if (seconds != null)
                {
                    c.m_wait = Wait.Seconds;
                    c.m_resumeAt = EngineLoop.s_time + seconds.m_Seconds;
                    return;
                }
                // Any other yielded value, including an AsyncOperation that Unity would wait on
                // until it is done, resumes on the next frame here.
                c.m_wait = current is WaitForFixedUpdate ? Wait.Fixed : current is WaitForEndOfFrame ? Wait.EndOfFrame : Wait.NextFrame;
                return;
            }
        }

        /// <summary>Ends the coroutine; coroutines waiting for it resume at once.</summary>
        private static void Finish(Coroutine c)
        {
            c.m_done = true;
            c.m_stack.Clear();
            s_running.Remove(c);
            foreach (Coroutine waiter in s_running.ToArray())
            {
                if (!waiter.m_done && waiter.m_wait == Wait.Other && waiter.m_waitFor == c && OwnerAlive(waiter))
                {
                    Advance(waiter);
                }
            }
        }

        private static bool OwnerAlive(Coroutine c)
        {
            return !c.m_owner.m_destroyed && c.m_owner.m_gameObject != null && c.m_owner.m_gameObject.IsRunning;
        }

        /// <summary>Resumes coroutines waiting for the next frame, for time or for another coroutine.</summary>
        internal static void RunFrame()
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (c.m_done || !OwnerAlive(c))
                {
                    continue;
                }
                bool resume = false;
                switch (c.m_wait)
                {
                    case Wait.NextFrame:
                        resume = c.m_lastFrame < EngineLoop.FrameCount;
                        break;
                    case Wait.Seconds:
                        resume = c.m_lastFrame < EngineLoop.FrameCount && EngineLoop.s_time + kTimeEpsilon >= c.m_resumeAt;
                        break;
                    case Wait.Other:
                        resume = c.m_waitFor.m_done;
                        break;
                }
                if (resume)
                {
                    Advance(c);
                }
            }
        }

        internal static void RunWaiting(Wait kind)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (!c.m_done && c.m_wait == kind && OwnerAlive(c))
                {
                    Advance(c);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (c.m_owner == (object)owner && match(c))
                {
                    Finish(c);
                }
            }
        }

        internal static void StopAllFor(MonoBehaviour owner)
        {
            Stop(owner, c => true);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            Invocation inv = new Invocation();
            inv.owner = owner;
            inv.method = method;
            inv.due = EngineLoop.s_time + time;
            inv.repeat = repeat;
            s_invokes.Add(inv);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static void RunInvokes()
        {
            foreach (Invocation inv in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(inv))
                {
                    continue;
                }
                if (inv.owner.m_destroyed)
                {
                    s_invokes.Remove(inv);
                    continue;
                }
                if (EngineLoop.s_time + kTimeEpsilon < inv.due || !inv.owner.m_gameObject.IsRunning)
                {
                    continue;
                }
                if (inv.repeat > 0f)
                {
                    inv.due += inv.repeat;
                }
                else
                {
                    s_invokes.Remove(inv);
                }
                Lifecycle.CallByName(inv.owner, inv.method, null);
            }
        }

        internal static void Clear()
        {
            s_running.Clear();
            s_invokes.Clear();
        }
    }
}
