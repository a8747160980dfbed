// Stand-in for the engine's player loop (stand-in only API, driven by the host and tests): one Step is
// one frame with a fixed Time.deltaTime: BeforeUpdate, Start, Update, coroutines and Invoke,
// FixedUpdate steps (with triggers), LateUpdate, end-of-frame coroutines, deferred destroys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private const float kDefaultDeltaTime = 1f / 60f;
        internal static double s_time;
        internal static double s_unscaledTime;
        internal static double s_fixedTime;
        private static double s_fixedAccumulator;
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_timedDestroys = new List<KeyValuePair<Object, double>>();

        /// <summary>Raised at the start of each frame (input devices advance their per-frame state here).</summary>
        public static event Action BeforeUpdate;

        /// <summary>Fixed Time.deltaTime of each frame (default 1/60).</summary>
        public static float DeltaTime { get; set; } = kDefaultDeltaTime;

        /// <summary>Number of frames stepped since the last Reset.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            FrameCount++;
            float dt = DeltaTime * Time.timeScale;
            Time.unscaledDeltaTime = DeltaTime;
            Time.deltaTime = dt;
            s_time += dt;
            s_unscaledTime += DeltaTime;

            // A behaviour enabled during the frame (by an input event or another behaviour) gets
            // its first Update on the next frame, as Unity adds it to its update list then.
            MonoBehaviour[] updating = Array.FindAll(Lifecycle.Snapshot(), b => b.m_enableCalled);
            Action before = BeforeUpdate;
            if (before != null)
            {
                before();
            }

            foreach (MonoBehaviour b in Lifecycle.Snapshot())
            {
                if (b.m_enableCalled && !b.m_startCalled && !b.m_destroyed)
                {
                    b.m_startCalled = true;
                    Lifecycle.CallStart(b);
                }
            }
            SendToRunning("Update", updating);
            Coroutines.RunFrame();
            Coroutines.RunInvokes();

            float fdt = Time.fixedDeltaTime;
            s_fixedAccumulator += dt;
            while (s_fixedAccumulator + 1e-7 >= fdt)
            {
                s_fixedAccumulator -= fdt;
                s_fixedTime += fdt;
                Time.deltaTime = fdt;
                SendToRunning("FixedUpdate");
                Physics.ProcessTriggers();
                Coroutines.RunWaiting(Coroutines.Wait.Fixed);
            }
            Time.deltaTime = dt;

            SendToRunning("LateUpdate");
            Coroutines.RunWaiting(Coroutines.Wait.EndOfFrame);
            ProcessDestroys();
            Lifecycle.Compact();
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        private static void SendToRunning(string message)
        {
            SendToRunning(message, Lifecycle.Snapshot());
        }

        private static void SendToRunning(string message, MonoBehaviour[] behaviours)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.m_enableCalled && b.m_startCalled && !b.m_destroyed && !DestroyPending(b))
                {
                    if (Lifecycle.HasMessage(b.GetType(), message, 0))
                    {
                        Lifecycle.Send(b, message);
                    }
                }
            }
        }

        /// <summary>
        /// True once the behaviour or an object above it is queued for destruction: it gets no more
        /// messages, as the engine destroys it before the next frame's updates.
        /// </summary>
        private static bool DestroyPending(MonoBehaviour b)
        {
            if (b.m_destroyPending)
            {
                return true;
            }
            for (Transform t = b.transform; t != null; t = t.parent)
            {
                if (t.gameObject.m_destroyPending)
                {
                    return true;
                }
            }
            return false;
        }

        internal static void QueueDestroy(Object obj)
        {
            s_destroyQueue.Add(obj);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_timedDestroys.Add(new KeyValuePair<Object, double>(obj, s_time + delay));
        }

        private static void ProcessDestroys()
        {
            for (int i = s_timedDestroys.Count - 1; i >= 0; i--)
            {
                if (s_timedDestroys[i].Value <= s_time + 1e-5)
                {
                    Object.Destroy(s_timedDestroys[i].Key);
                    s_timedDestroys.RemoveAt(i);
                }
            }
            while (s_destroyQueue.Count > 0)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    if (!Object.IsNull(obj))
                    {
                        obj.DestroyNow();
                    }
                }
            }
        }

        /// <summary>Destroys every live scene object at once except DontDestroyOnLoad ones and prefab templates (a scene load).</summary>
        public static void ClearScene()
        {
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (!go.m_destroyed && go.transform.m_parent == null && !go.m_isTemplate && !go.m_dontDestroyOnLoad)
                {
                    go.DestroyNow();
                }
            }
            Lifecycle.Compact();
        }

        /// <summary>Destroys everything (templates and DontDestroyOnLoad objects too) and sets time and frame count back to 0.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (!go.m_destroyed && go.transform.m_parent == null)
                {
                    go.DestroyNow();
                }
            }
            Lifecycle.Compact();
            s_destroyQueue.Clear();
            s_timedDestroys.Clear();
            Coroutines.Clear();
            Physics.ResetState();
            FrameCount = 0;
            s_time = 0.0;
            s_unscaledTime = 0.0;
            s_fixedTime = 0.0;
            s_fixedAccumulator = 0.0;
            DeltaTime = kDefaultDeltaTime;
            Time.deltaTime = kDefaultDeltaTime;
            Time.unscaledDeltaTime = kDefaultDeltaTime;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
        }
    }
}
