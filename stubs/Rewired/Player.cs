// Stand-in for Rewired.Player (input library): per-frame action state read from the controllers
// the player owns through its enabled maps, button/axis queries, and input event delegates.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        private sealed class ActionState
        {
            public float value;
            public float previous;
            public float held;          // seconds held, 0 on the press frame
            public float releasedHeld;  // on the release frame: seconds it had been held
        }

        private sealed class Registration
        {
            public Action<InputActionEventData> callback;
            public UpdateLoopType updateLoop;
            public InputActionEventType eventType;
            public int actionId;
            public float time;
            public bool removed;
        }

        private readonly Dictionary<int, ActionState> m_states = new Dictionary<int, ActionState>();
        private readonly List<Registration> m_delegates = new List<Registration>();
        private readonly ControllerHelper m_controllers;

        public int id { get; private set; }
        public string name { get; private set; }
        public string descriptiveName { get; private set; }
        public bool isPlaying { get; set; }
        public ControllerHelper controllers { get { return m_controllers; } }

        internal Player(int id, string name, string descriptiveName)
        {
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
            m_controllers = new ControllerHelper(this);
        }

        public bool GetButtonDown(int actionId) { ActionState s = State(actionId, false); return s != null && s.value > 0f && s.previous <= 0f; }
        public bool GetNegativeButtonDown(int actionId) { ActionState s = State(actionId, false); return s != null && s.value < 0f && s.previous >= 0f; }
        public float GetAxis(int actionId) { return Value(actionId); }
        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) { return new Vector2(Value(xAxisActionId), Value(yAxisActionId)); }

        /// <summary>The controllers of this player whose input currently drives the action.</summary>
        public IList<InputActionSourceData> GetCurrentInputSources(int actionId)
        {
            List<InputActionSourceData> sources = new List<InputActionSourceData>();
            foreach (Controller c in InputDevices.AllControllers())
            {
                if (c.Value(actionId) != 0f && Hears(c, actionId))
                {
                    sources.Add(new InputActionSourceData(c, new ActionElementMap(actionId)));
                }
            }
            return sources;
        }

        /// <summary>Calls the callback every update, whatever the action's state.</summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, int actionId)
        {
            AddInputEventDelegate(callback, updateLoop, InputActionEventType.Update, actionId);
        }

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName, params object[] arguments)
        {
            AddInputEventDelegate(callback, updateLoop, eventType, InputDevices.ActionId(actionName), arguments);
        }

        /// <summary>ButtonPressedForTime and ButtonPressedForTimeJustReleased take the time in seconds as arguments[0].</summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId, params object[] arguments)
        {
            Registration r = new Registration();
            r.callback = callback;
            r.updateLoop = updateLoop;
            r.eventType = eventType;
            r.actionId = actionId;
            r.time = arguments != null && arguments.Length > 0 ? Convert.ToSingle(arguments[0]) : 0f;
            m_delegates.Add(r);
            InputDevices.s_actions.Add(actionId);
        }

        /// <summary>Removes every registration of this callback.</summary>
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback)
        {
            RemoveWhere(r => r.callback == callback);
        }

        /// <summary>Removes only the registrations matching all the arguments.</summary>
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId)
        {
            RemoveWhere(r => r.callback == callback && r.updateLoop == updateLoop && r.eventType == eventType && r.actionId == actionId);
        }

        public void ClearInputEventDelegates()
        {
            RemoveWhere(r => true);
        }

        private void RemoveWhere(Predicate<Registration> match)
        {
            foreach (Registration r in m_delegates)
            {
                if (match(r))
                {
                    r.removed = true;
                }
            }
            m_delegates.RemoveAll(r => r.removed);
        }

        /// <summary>Does input on this action from that controller reach this player?</summary>
        internal bool Hears(Controller c, int actionId)
        {
            if (!m_controllers.Owns(c))
            {
                return false;
            }
            List<KeyValuePair<ControllerType, int>> maps;
            // An action with no declared map is heard from every controller the player owns,
            // whatever its maps are enabled or not; in Rewired, input reaches an action only
            // through a binding in one of the player's enabled maps.
            if (!InputDevices.s_actionMaps.TryGetValue(actionId, out maps))
            {
                return true;
            }
            foreach (KeyValuePair<ControllerType, int> map in maps)
            {
                if (map.Key == c.type && m_controllers.maps.Map(map.Key, map.Value).enabled)
                {
                    return true;
                }
            }
            return false;
        }

        private float Value(int actionId)
        {
            ActionState s = State(actionId, false);
            return s != null ? s.value : 0f;
        }

        private ActionState State(int actionId, bool create)
        {
            ActionState s;
            if (!m_states.TryGetValue(actionId, out s) && create)
            {
                s = new ActionState();
                m_states[actionId] = s;
            }
            return s;
        }

        /// <summary>Start of a frame: each known action takes the value of largest magnitude among the controllers heard.</summary>
        internal void UpdateState(float deltaTime)
        {
            foreach (int actionId in InputDevices.s_actions)
            {
                float value = 0f;
                foreach (Controller c in InputDevices.AllControllers())
                {
                    float v = c.Value(actionId);
                    if (v != 0f && Math.Abs(v) > Math.Abs(value) && Hears(c, actionId))
                    {
                        value = v;
                    }
                }
                ActionState s = State(actionId, true);
                bool was = s.value != 0f;
                s.previous = s.value;
                s.value = value;
                s.releasedHeld = value == 0f && was ? s.held : 0f;
                s.held = value != 0f && was ? s.held + deltaTime : 0f;
            }
        }

        /// <summary>Calls the delegates whose event happened this frame (those added meanwhile wait for the next frame).</summary>
        internal void Dispatch()
        {
            foreach (Registration r in m_delegates.ToArray())
            {
                if (!r.removed && r.updateLoop == UpdateLoopType.Update && Fires(r))
                {
                    r.callback(new InputActionEventData(this, r.actionId, r.eventType, r.updateLoop));
                }
            }
        }

        private bool Fires(Registration r)
        {
            ActionState s = State(r.actionId, true);
            bool now = s.value != 0f;
            bool was = s.previous != 0f;
            const float epsilon = 1e-4f;
            // The button events follow the positive direction of an axis, the negative ones its negative direction.
            switch (r.eventType)
            {
                case InputActionEventType.Update: return true;
                case InputActionEventType.ButtonPressed: return s.value > 0f;
                case InputActionEventType.ButtonJustPressed: return GetButtonDown(r.actionId);
                case InputActionEventType.ButtonUnpressed: return !now;
                case InputActionEventType.ButtonJustReleased: return s.value <= 0f && s.previous > 0f;
                case InputActionEventType.ButtonPressedForTime: return now && s.held + epsilon >= r.time;
                case InputActionEventType.ButtonPressedForTimeJustReleased: return !now && was && s.releasedHeld + epsilon >= r.time;
                case InputActionEventType.AxisActive: return now;
                case InputActionEventType.NegativeButtonJustPressed: return GetNegativeButtonDown(r.actionId);
                case InputActionEventType.NegativeButtonPressed: return s.value < 0f;
            }
            return false;
        }

        internal void ResetState()
        {
            ClearInputEventDelegates();
            m_states.Clear();
            isPlaying = true;
            m_controllers.ResetState();
        }

        /// <summary>The controllers assigned to the player, and its maps.</summary>
        public sealed class ControllerHelper
        {
            private readonly Player m_player;
            private readonly List<Joystick> m_joysticks = new List<Joystick>();
            private readonly MapHelper m_maps;
            internal Controller m_lastActive;

            public bool hasKeyboard { get; set; }
            public bool hasMouse { get; set; }
            public bool excludeFromControllerAutoAssignment { get; set; }
            public int joystickCount { get { return m_joysticks.Count; } }
            public IList<Joystick> Joysticks { get { return m_joysticks.ToArray(); } }
            /// <summary>The keyboard (one device shared by all players; hasKeyboard says whether its input counts here).</summary>
            public Keyboard Keyboard { get { return InputDevices.s_keyboard; } }
            public MapHelper maps { get { return m_maps; } }

            internal ControllerHelper(Player player)
            {
                m_player = player;
                m_maps = new MapHelper(this);
            }

            /// <summary>The player's controller with the latest input; the keyboard before any input.</summary>
            public Controller GetLastActiveController()
            {
                return m_lastActive ?? InputDevices.s_keyboard;
            }

            public void AddController<T>(int controllerId, bool removeFromOtherPlayers) where T : Controller
            {
                AddController(InputDevices.Find(TypeOf<T>(), controllerId), removeFromOtherPlayers);
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null || !controller.m_connected)
                {
                    return;
                }
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.players.m_all)
                    {
                        if (other != m_player)
                        {
                            other.controllers.Remove(controller);
                        }
                    }
                }
                switch (controller.type)
                {
                    case ControllerType.Keyboard: hasKeyboard = true; break;
                    case ControllerType.Mouse: hasMouse = true; break;
                    default:
                        if (!m_joysticks.Contains((Joystick)controller))
                        {
                            m_joysticks.Add((Joystick)controller);
                        }
                        break;
                }
            }

            public void ClearControllersOfType<T>() where T : Controller
            {
                ControllerType type = TypeOf<T>();
                if (type == ControllerType.Joystick)
                {
                    foreach (Joystick j in m_joysticks.ToArray())
                    {
                        Remove(j);
                    }
                }
                else
                {
                    Remove(type == ControllerType.Keyboard ? (Controller)InputDevices.s_keyboard : InputDevices.s_mouse);
                }
            }

            /// <summary>Removes the joysticks; keyboard and mouse assignment (hasKeyboard, hasMouse) stays.</summary>
            public void ClearAllControllers()
            {
                ClearControllersOfType<Joystick>();
            }

            public bool ContainsController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return hasKeyboard;
                    case ControllerType.Mouse: return hasMouse;
                    case ControllerType.Joystick: return m_joysticks.Exists(j => j.id == controllerId);
                }
                return false;
            }

            internal bool Owns(Controller c)
            {
                switch (c.type)
                {
                    case ControllerType.Keyboard: return hasKeyboard && ReInput.controllers.keyboardEnabled;
                    case ControllerType.Mouse: return hasMouse;
                    default: return m_joysticks.Contains(c as Joystick);
                }
            }

            internal void Remove(Controller c)
            {
                switch (c.type)
                {
                    case ControllerType.Keyboard: hasKeyboard = false; break;
                    case ControllerType.Mouse: hasMouse = false; break;
                    default: m_joysticks.Remove((Joystick)c); break;
                }
                if (m_lastActive == c)
                {
                    m_lastActive = null;
                }
            }

            internal void ResetState()
            {
                m_joysticks.Clear();
                m_lastActive = null;
                bool defaults = m_player.id == 0 || m_player.id == ReInput.SystemPlayerId;
                hasKeyboard = defaults;
                hasMouse = defaults;
                excludeFromControllerAutoAssignment = false;
                m_maps.m_maps.Clear();
            }

            private static ControllerType TypeOf<T>()
            {
                if (typeof(T) == typeof(Joystick)) return ControllerType.Joystick;
                if (typeof(T) == typeof(Mouse)) return ControllerType.Mouse;
                if (typeof(T) == typeof(Keyboard)) return ControllerType.Keyboard;
                return ControllerType.Custom;
            }

            /// <summary>
            /// The player's maps: one per declared (controller type, category) pair
            /// (InputDevices.MapAction), enabled at first.
            /// </summary>
            public sealed class MapHelper
            {
                private readonly ControllerHelper m_owner;
                /// <summary>
                /// The player holds one map per (controller type, category), with no layouts, so
                /// all its joysticks share a single map and its enabled flag. That flag also
                /// survives removing and re-adding a controller. In Rewired, each controller
                /// assigned to a player carries its own maps, found by controller id, category and
                /// layout.
                /// </summary>
                internal readonly Dictionary<KeyValuePair<ControllerType, int>, ControllerMap> m_maps = new Dictionary<KeyValuePair<ControllerType, int>, ControllerMap>();

                internal MapHelper(ControllerHelper owner)
                {
                    m_owner = owner;
                }

                internal ControllerMap Map(ControllerType type, int categoryId)
                {
                    KeyValuePair<ControllerType, int> key = new KeyValuePair<ControllerType, int>(type, categoryId);
                    ControllerMap map;
                    if (!m_maps.TryGetValue(key, out map))
                    {
                        map = new ControllerMap(type, categoryId);
                        m_maps[key] = map;
                    }
                    return map;
                }

                public void SetMapsEnabled(bool state, int categoryId) { Set(state, m => m.Value == categoryId); }
                public void SetMapsEnabled(bool state, ControllerType controllerType) { Set(state, m => m.Key == controllerType); }
                public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId) { Set(state, m => m.Key == controllerType && m.Value == categoryId); }
                public void SetAllMapsEnabled(bool state) { Set(state, m => true); }

                /// <summary>The maps of the controller types the player has now.</summary>
                public IEnumerable<ControllerMap> GetAllMaps()
                {
                    List<ControllerMap> maps = new List<ControllerMap>();
                    foreach (KeyValuePair<ControllerType, int> m in InputDevices.s_declaredMaps)
                    {
                        if ((m.Key == ControllerType.Keyboard && m_owner.hasKeyboard) || (m.Key == ControllerType.Mouse && m_owner.hasMouse)
                            || (m.Key == ControllerType.Joystick && m_owner.joystickCount > 0))
                        {
                            maps.Add(Map(m.Key, m.Value));
                        }
                    }
                    return maps;
                }

                private void Set(bool state, Predicate<KeyValuePair<ControllerType, int>> match)
                {
                    foreach (KeyValuePair<ControllerType, int> m in InputDevices.s_declaredMaps)
                    {
                        if (match(m))
                        {
                            Map(m.Key, m.Value).enabled = state;
                        }
                    }
                }
            }
        }
    }
}
