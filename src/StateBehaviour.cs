using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StateMachine
{
    /// <summary>
    /// Base for behaviours driven by an enum state. The handlers of a state are optional private
    /// methods named after the value: <c>Name_Enter</c>, <c>Name_Exit</c>, <c>Name_Update</c> and
    /// <c>Name_FixedUpdate</c>, found by reflection. Enter and Exit run from ChangeState; Update and
    /// FixedUpdate are run by a StateEngine on the same GameObject, if there is one.
    /// </summary>
    public class StateBehaviour : MonoBehaviour
    {
        private class Handlers
        {
            public Action Enter;
            public Action Exit;
            public Action Update;
            public Action FixedUpdate;
        }

        private Dictionary<Enum, Handlers> m_handlers = new Dictionary<Enum, Handlers>();
        private Enum m_state;
        private Handlers m_current;
        private float m_stateStartTime;

        /// <summary>
        /// Seconds since the current state was entered.
        /// </summary>
        protected float TimeInState
        {
            get { return Time.time - m_stateStartTime; }
        }

        /// <summary>
        /// Looks up the handlers of every value of TEnum. No state is entered.
        /// </summary>
        protected void Initialize<TEnum>() where TEnum : struct, Enum
        {
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                GetHandlers(value);
            }
        }

        /// <summary>
        /// Runs the current state's Exit, restarts the state timer, then runs the new state's
        /// Enter. Enter may itself change state again.
        /// </summary>
        protected void ChangeState(Enum state)
        {
            if (m_current != null && m_current.Exit != null)
            {
                m_current.Exit();
            }

            m_state = state;
            m_current = GetHandlers(state);
            m_stateStartTime = Time.time;

            if (m_current.Enter != null)
            {
                m_current.Enter();
            }
        }

        /// <summary>
        /// True when the current state is the given value; false while no state was entered.
        /// </summary>
        public bool IsState(Enum state)
        {
            return m_state != null && m_state.Equals(state);
        }

        /// <summary>
        /// Runs the current state's Update handler (called by StateEngine each frame).
        /// </summary>
        internal void RunUpdate()
        {
            if (m_current != null && m_current.Update != null)
            {
                m_current.Update();
            }
        }

        /// <summary>
        /// Runs the current state's FixedUpdate handler (called by StateEngine each physics step).
        /// </summary>
        internal void RunFixedUpdate()
        {
            if (m_current != null && m_current.FixedUpdate != null)
            {
                m_current.FixedUpdate();
            }
        }

        private Handlers GetHandlers(Enum state)
        {
            Handlers handlers;
            if (!m_handlers.TryGetValue(state, out handlers))
            {
                string name = state.ToString();
                handlers = new Handlers
                {
                    Enter = FindHandler(name + "_Enter"),
                    Exit = FindHandler(name + "_Exit"),
                    Update = FindHandler(name + "_Update"),
                    FixedUpdate = FindHandler(name + "_FixedUpdate")
                };
                m_handlers[state] = handlers;
            }
            return handlers;
        }

        private Action FindHandler(string methodName)
        {
            // Private methods are only visible on the type that declares them, so the hierarchy is
            // walked from the concrete type down to this class.
            for (Type type = GetType(); type != null && type != typeof(StateBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return (Action)Delegate.CreateDelegate(typeof(Action), this, method);
                }
            }
            return null;
        }
    }
}
