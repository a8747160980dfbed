// Stand-in for UnityEngine.Events (engine): UnityAction, UnityEvent and UnityEvent<T0> with runtime
// listeners (AddListener/RemoveAllListeners) and persistent listeners, the ones an
// inspector would wire. Scene code adds persistent listeners with AddPersistentListener (stand-in
// API). A persistent call stores (target UnityEngine.Object, method name, optional argument) in
// serialized fields, so Instantiate copies it and points its target at the copy; it is invoked
// by reflection. Invoke runs persistent calls first, then runtime listeners, as Unity does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>One persistent listener: a method of a scene object, by name.</summary>
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] private Object m_target;
        [SerializeField] private string m_methodName;
        [SerializeField] private bool m_hasArgument;
        [SerializeField] private Object m_objectArgument;
        [SerializeField] private string m_stringArgument;

        public PersistentCall(Object target, string methodName, bool hasArgument, object argument)
        {
            m_target = target;
            m_methodName = methodName;
            m_hasArgument = hasArgument;
            m_objectArgument = argument as Object;
            if (hasArgument && m_objectArgument == null && argument != null)
            {
                m_stringArgument = Convert.ToString(argument, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Finds the method to call: with the stored argument, with the event's argument
        /// (dynamic call), or without parameters.</summary>
        public MethodInfo Resolve(Type dynamicType)
        {
            if (ReferenceEquals(m_target, null))
            {
                return null;
            }
            MethodInfo noArgs = null;
            for (Type t = m_target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != m_methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (m_hasArgument || (dynamicType != null && ps[0].ParameterType.IsAssignableFrom(dynamicType))))
                    {
                        return m;
                    }
                    if (ps.Length == 0 && !m_hasArgument && noArgs == null)
                    {
                        noArgs = m;
                    }
                }
            }
            return noArgs;
        }

        public void Invoke(Type dynamicType, object dynamicArg)
        {
            if (m_target == null)
            {
                return;
            }
            MethodInfo method = Resolve(dynamicType);
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + m_methodName + " on " + m_target);
                return;
            }
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            if (ps.Length == 1)
            {
                args[0] = m_hasArgument ? ConvertArgument(ps[0].ParameterType) : dynamicArg;
            }
            try
            {
                method.Invoke(m_target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private object ConvertArgument(Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return m_objectArgument;
            }
            if (m_stringArgument == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, m_stringArgument);
            }
            return Convert.ChangeType(m_stringArgument, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Common part of the events: persistent calls and the runtime listener list.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_persistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> m_runtimeCalls = new List<Delegate>();

        /// <summary>Number of persistent (inspector-wired) listeners.</summary>
        public int GetPersistentEventCount()
        {
            return m_persistentCalls == null ? 0 : m_persistentCalls.Count;
        }

        /// <summary>Removes the runtime listeners only; persistent ones stay, like Unity.</summary>
        public void RemoveAllListeners()
        {
            RuntimeCalls.Clear();
        }

        /// <summary>Stand-in API: wires target.methodName as a persistent listener (no parameter, or
        /// the event's own argument).</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            AddPersistent(new PersistentCall(target, methodName, false, null));
        }

        /// <summary>Stand-in API: wires target.methodName(argument) as a persistent listener; the
        /// argument is a UnityEngine.Object, or an int/float/bool/string/enum value.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            AddPersistent(new PersistentCall(target, methodName, true, argument));
        }

        private void AddPersistent(PersistentCall call)
        {
            if (call.Resolve(DynamicArgumentType) == null)
            {
                throw new ArgumentException("No suitable method for a persistent listener.");
            }
            if (m_persistentCalls == null)
            {
                m_persistentCalls = new List<PersistentCall>();
            }
            m_persistentCalls.Add(call);
        }

        /// <summary>The event's argument type (null for UnityEvent).</summary>
        protected virtual Type DynamicArgumentType
        {
            get { return null; }
        }

        protected List<Delegate> RuntimeCalls
        {
            get
            {
                if (m_runtimeCalls == null)
                {
                    m_runtimeCalls = new List<Delegate>();
                }
                return m_runtimeCalls;
            }
        }

        /// <summary>Runs the persistent calls, then returns a snapshot of the runtime listeners.</summary>
        protected Delegate[] PrepareInvoke(object dynamicArg)
        {
            if (m_persistentCalls != null)
            {
                foreach (PersistentCall call in m_persistentCalls.ToArray())
                {
                    call.Invoke(DynamicArgumentType, dynamicArg);
                }
            }
            return RuntimeCalls.ToArray();
        }
    }

    /// <summary>Event without argument.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            RuntimeCalls.Add(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in PrepareInvoke(null))
            {
                ((UnityAction)d)();
            }
        }
    }

    /// <summary>Event with one argument.</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            RuntimeCalls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in PrepareInvoke(arg0))
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }

        protected override Type DynamicArgumentType
        {
            get { return typeof(T0); }
        }
    }
}
