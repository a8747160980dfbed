// Stand-in only (no Rewired counterpart): the devices and the input configuration, driven by the
// host and the tests. Inputs set here are applied at the start of the next frame
// (UnityEngine.EngineLoop.BeforeUpdate), where the players' states advance and delegates run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class InputDevices
    {
        private struct Change
        {
            public Controller controller;
            public int actionId;    // -1: activity only (MarkActive)
            public float value;
        }

        internal static readonly Keyboard s_keyboard = new Keyboard();
        internal static readonly Mouse s_mouse = new Mouse();
        internal static readonly List<Joystick> s_joysticks = new List<Joystick>();
        internal static readonly HashSet<int> s_actions = new HashSet<int>();
        internal static readonly Dictionary<int, List<KeyValuePair<ControllerType, int>>> s_actionMaps = new Dictionary<int, List<KeyValuePair<ControllerType, int>>>();
        internal static readonly List<KeyValuePair<ControllerType, int>> s_declaredMaps = new List<KeyValuePair<ControllerType, int>>();
        private static readonly Dictionary<string, int> s_actionNames = new Dictionary<string, int>();
        private static readonly List<Change> s_pending = new List<Change>();
        private const int FirstAutoActionId = 100000;

        /// <summary>
        /// Back to a fresh start: no joysticks, no pending input, no action names or map
        /// declarations, no connection-event subscribers; every player loses its delegates, state and
        /// joysticks, is playing, and has its maps enabled; player 0 and the system player have the
        /// keyboard and the mouse; the keyboard is the last active controller.
        /// </summary>
        public static void Reset()
        {
            EngineLoop.BeforeUpdate -= Frame;
            EngineLoop.BeforeUpdate += Frame;
            foreach (Joystick j in s_joysticks)
            {
                j.m_connected = false;
            }
            s_joysticks.Clear();
            s_keyboard.m_values.Clear();
            s_mouse.m_values.Clear();
            s_actions.Clear();
            s_actionMaps.Clear();
            s_declaredMaps.Clear();
            s_actionNames.Clear();
            s_pending.Clear();
            ReInput.ClearEvents();
            ReInput.controllers.keyboardEnabled = true;
            ReInput.controllers.m_lastActive = null;
            foreach (Player player in ReInput.players.m_all)
            {
                player.ResetState();
            }
        }

        /// <summary>Names an action id (Rewired's action names, e.g. "TrkEdMove").</summary>
        public static void RegisterActionName(string actionName, int actionId)
        {
            s_actionNames[actionName] = actionId;
        }

        /// <summary>The id of a named action; an unknown name gets a fresh id (100000 and up) kept for it.</summary>
        public static int ActionId(string actionName)
        {
            int id;
            if (!s_actionNames.TryGetValue(actionName, out id))
            {
                id = FirstAutoActionId + s_actionNames.Count;
                while (s_actionNames.ContainsValue(id))
                {
                    id++;
                }
                s_actionNames[actionName] = id;
            }
            return id;
        }

        /// <summary>
        /// Puts an action in the map category for these controller types (all three when none are
        /// given). A declared action counts for a player only through an enabled map of the input's
        /// controller type that holds it; an action never declared counts whatever the maps.
        /// </summary>
        public static void MapAction(int categoryId, int actionId, params ControllerType[] controllerTypes)
        {
            if (controllerTypes == null || controllerTypes.Length == 0)
            {
                controllerTypes = new ControllerType[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick };
            }
            List<KeyValuePair<ControllerType, int>> maps;
            if (!s_actionMaps.TryGetValue(actionId, out maps))
            {
                maps = new List<KeyValuePair<ControllerType, int>>();
                s_actionMaps[actionId] = maps;
            }
            foreach (ControllerType type in controllerTypes)
            {
                KeyValuePair<ControllerType, int> map = new KeyValuePair<ControllerType, int>(type, categoryId);
                if (!maps.Contains(map))
                {
                    maps.Add(map);
                }
                if (!s_declaredMaps.Contains(map))
                {
                    s_declaredMaps.Add(map);
                }
            }
        }

        /// <summary>Connects one joystick per count (see ConnectJoystick).</summary>
        public static void AddJoysticks(int count)
        {
            for (int i = 0; i < count; i++)
            {
                ConnectJoystick();
            }
        }

        /// <summary>
        /// Connects a joystick with the lowest free id, or the first free id from the given one (a pad
        /// plugged in again may get an id other than its place in the list); name "Gamepad {id + 1}"
        /// by default. Gives it to the first of players 0-3 that has no joystick and is not excluded
        /// from auto-assignment, then raises ReInput.ControllerConnectedEvent.
        /// </summary>
        public static Joystick ConnectJoystick(string name = null, int id = -1)
        {
            while (id < 0 || s_joysticks.Exists(j => j.id == id))
            {
                id = id < 0 ? 0 : id + 1;
            }
            Joystick joystick = new Joystick(id, name ?? "Gamepad " + (id + 1));
            s_joysticks.Add(joystick);
            s_joysticks.Sort((a, b) => a.id.CompareTo(b.id));
            foreach (Player player in ReInput.players.GetPlayers())
            {
                if (player.controllers.joystickCount == 0 && !player.controllers.excludeFromControllerAutoAssignment)
                {
                    player.controllers.AddController(joystick, false);
                    break;
                }
            }
            ReInput.RaiseConnected(joystick);
            return joystick;
        }

        /// <summary>Raises ReInput.ControllerPreDisconnectEvent, then removes the joystick from every player.</summary>
        public static void DisconnectJoystick(int joystickId)
        {
            Joystick joystick = (Joystick)Find(ControllerType.Joystick, joystickId);
            if (joystick == null)
            {
                throw new ArgumentException("No joystick with id " + joystickId);
            }
            ReInput.RaisePreDisconnect(joystick);
            foreach (Player player in ReInput.players.m_all)
            {
                player.controllers.Remove(joystick);
            }
            s_joysticks.Remove(joystick);
            joystick.m_connected = false;
            if (ReInput.controllers.m_lastActive == joystick)
            {
                ReInput.controllers.m_lastActive = null;
            }
        }

        /// <summary>Presses or releases an action on a controller (keyboard and mouse have id 0).</summary>
        public static void SetButton(ControllerType controllerType, int controllerId, int actionId, bool pressed)
        {
            SetAxis(controllerType, controllerId, actionId, pressed ? 1f : 0f);
        }

        /// <summary>Sets an action's value on a controller; a non-zero value makes it the last active controller.</summary>
        public static void SetAxis(ControllerType controllerType, int controllerId, int actionId, float value)
        {
            Controller controller = Find(controllerType, controllerId);
            if (controller == null)
            {
                throw new ArgumentException("No " + controllerType + " with id " + controllerId);
            }
            s_actions.Add(actionId);
            s_pending.Add(new Change { controller = controller, actionId = actionId, value = value });
        }

        /// <summary>Makes a controller the last active one without touching any action (e.g. the mouse moved).</summary>
        public static void MarkActive(ControllerType controllerType, int controllerId = 0)
        {
            Controller controller = Find(controllerType, controllerId);
            if (controller != null)
            {
                s_pending.Add(new Change { controller = controller, actionId = -1 });
            }
        }

        /// <summary>Keyboard shortcuts.</summary>
        public static void Press(int actionId) { SetButton(ControllerType.Keyboard, 0, actionId, true); }
        public static void Release(int actionId) { SetButton(ControllerType.Keyboard, 0, actionId, false); }
        public static void Axis(int actionId, float value) { SetAxis(ControllerType.Keyboard, 0, actionId, value); }

        internal static Controller Find(ControllerType controllerType, int controllerId)
        {
            switch (controllerType)
            {
                case ControllerType.Keyboard: return s_keyboard;
                case ControllerType.Mouse: return s_mouse;
                case ControllerType.Joystick: return s_joysticks.Find(j => j.id == controllerId);
            }
            return null;
        }

        internal static IEnumerable<Controller> AllControllers()
        {
            yield return s_keyboard;
            yield return s_mouse;
            foreach (Joystick j in s_joysticks)
            {
                yield return j;
            }
        }

        /// <summary>One frame: apply the pending input, advance every player, then run the delegates.</summary>
        private static void Frame()
        {
            Change[] changes = s_pending.ToArray();
            s_pending.Clear();
            foreach (Change change in changes)
            {
                Controller c = change.controller;
                if (!c.m_connected)
                {
                    continue;
                }
                if (change.actionId >= 0)
                {
                    if (change.value != 0f)
                    {
                        c.m_values[change.actionId] = change.value;
                    }
                    else
                    {
                        c.m_values.Remove(change.actionId);
                    }
                }
                if ((change.value != 0f || change.actionId < 0) && (c.type != ControllerType.Keyboard || ReInput.controllers.keyboardEnabled))
                {
                    ReInput.controllers.m_lastActive = c;
                    foreach (Player player in ReInput.players.m_all)
                    {
                        if (player.controllers.ContainsController(c.type, c.id))
                        {
                            player.controllers.m_lastActive = c;
                        }
                    }
                }
            }
            float deltaTime = EngineLoop.DeltaTime;
            Player[] players = ReInput.players.m_all;
            foreach (Player player in players)
            {
                player.UpdateState(deltaTime);
            }
            foreach (Player player in players)
            {
                player.Dispatch();
            }
        }
    }
}
