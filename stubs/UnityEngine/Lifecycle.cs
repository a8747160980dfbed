// Stand-in for the engine's script lifecycle (engine internals, no Unity public API): finds message
// methods by reflection (any visibility, base classes included, cached per type) and sends Awake,
// OnEnable, OnDisable, OnDestroy on activation, deactivation and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void Register(MonoBehaviour b)
        {
            s_behaviours.Add(b);
        }

        internal static MonoBehaviour[] Snapshot()
        {
            return s_behaviours.ToArray();
        }

        internal static void Compact()
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            GameObject.s_all.RemoveAll(g => g.m_destroyed);
        }

        /// <summary>Most derived method named name with paramCount parameters (-1: 0 or 1), or null.</summary>
        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            (Type, string, int) key = (type, name, paramCount);
            MethodInfo found;
            lock (s_cache)
            {
                if (s_cache.TryGetValue(key, out found))
                {
                    return found;
                }
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(kFlags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int n = m.GetParameters().Length;
                    if (n == paramCount || (paramCount == -1 && n <= 1))
                    {
                        found = m;
                        if (n == 0 || paramCount != -1)
                        {
                            break;
                        }
                    }
                }
            }
            lock (s_cache)
            {
                s_cache[key] = found;
            }
            return found;
        }

        internal static bool HasMessage(Type type, string name, int paramCount)
        {
            return Find(type, name, paramCount) != null;
        }

        /// <summary>Sends a parameterless message; exceptions are logged like the engine does.</summary>
        internal static object Send(MonoBehaviour target, string message)
        {
            MethodInfo m = Find(target.GetType(), message, 0);
            return m == null ? null : Call(target, m, null);
        }

        internal static void Send(MonoBehaviour target, string message, object arg)
        {
            MethodInfo m = Find(target.GetType(), message, 1);
            if (m != null)
            {
                Call(target, m, new object[] { arg });
            }
        }

        internal static object Call(MonoBehaviour target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>Calls a method by name with no argument or the given one (Invoke, StartCoroutine(string)).</summary>
        internal static object CallByName(MonoBehaviour target, string name, object value, bool withResult = false)
        {
            MethodInfo m = Find(target.GetType(), name, -1);
            if (m == null)
            {
                Debug.LogError("Trying to call method " + target.GetType().Name + "." + name + " which does not exist.");
                return null;
            }
            return Call(target, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
        }

        internal static void CallStart(MonoBehaviour b)
        {
            object result = Send(b, "Start");
            System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
            if (routine != null && !b.m_destroyed)
            {
                b.StartCoroutine(routine);
            }
        }

        /// <summary>A component was added: Awake and OnEnable at once when the object is running.</summary>
        internal static void OnAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && c.m_gameObject.IsRunning)
            {
                AwakeAndEnable(b);
            }
        }

        private static void AwakeAndEnable(MonoBehaviour b)
        {
            if (!b.m_awakeCalled)
            {
                b.m_awakeCalled = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.m_enableCalled && !b.m_destroyed && b.m_gameObject.IsRunning)
            {
                b.m_enableCalled = true;
                Send(b, "OnEnable");
            }
        }

        /// <summary>The object became active in a live hierarchy: Awake/OnEnable through the subtree.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.IsRunning)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.m_destroyed && go.IsRunning)
                {
                    AwakeAndEnable(b);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        /// <summary>The object stopped being active: OnDisable and coroutines stopped through the subtree.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.m_destroyed)
                {
                    continue;
                }
                Coroutines.StopAllFor(b);
                if (b.m_enableCalled)
                {
                    b.m_enableCalled = false;
                    Send(b, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroying)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            Collect(go, tree);
            foreach (GameObject g in tree)
            {
                g.m_destroying = true;
            }
            if (go.IsRunning)
            {
                Deactivate(go);
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && !b.m_destroyed)
                    {
                        Coroutines.StopAllFor(b);
                        Coroutines.CancelInvoke(b, null);
                        if (b.m_awakeCalled)
                        {
                            Send(b, "OnDestroy");
                        }
                    }
                }
            }
            Transform t = go.transform;
            if (t.m_parent != null)
            {
                t.m_parent.m_children.Remove(t);
                t.m_parent = null;
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components)
                {
                    c.m_destroyed = true;
                }
                g.m_destroyed = true;
            }
        }

        private static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.m_children)
            {
                Collect(child.gameObject, tree);
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_destroying || (c.m_gameObject != null && c.m_gameObject.m_destroying))
            {
                return;
            }
            c.m_destroying = true;
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                Coroutines.StopAllFor(b);
                Coroutines.CancelInvoke(b, null);
                if (b.m_enableCalled)
                {
                    b.m_enableCalled = false;
                    Send(b, "OnDisable");
                }
                if (b.m_awakeCalled)
                {
                    Send(b, "OnDestroy");
                }
            }
            c.m_destroyed = true;
            if (c.m_gameObject != null)
            {
                c.m_gameObject.m_components.Remove(c);
            }
        }
    }
}
