// Stand-in for Rewired.ReInput (input library entry point): players 0-3 plus the system player,
// the connected controllers, connection events, and the per-frame update hooked on
// UnityEngine.EngineLoop.BeforeUpdate.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public const int SystemPlayerId = 9999999;

        private static readonly PlayerHelper s_players = new PlayerHelper();
        private static readonly ControllerHelper s_controllers = new ControllerHelper();

        public static bool isReady { get { return true; } }
        public static PlayerHelper players { get { return s_players; } }
        public static ControllerHelper controllers { get { return s_controllers; } }

        /// <summary>Raised after a joystick is connected and auto-assigned.</summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        /// <summary>Raised while a joystick is still present and assigned, just before it goes.</summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        static ReInput()
        {
            InputDevices.Reset();
        }

        internal static void RaiseConnected(Controller c)
        {
            if (ControllerConnectedEvent != null)
            {
                ControllerConnectedEvent(new ControllerStatusChangedEventArgs(c.type, c.id));
            }
        }

        internal static void RaisePreDisconnect(Controller c)
        {
            if (ControllerPreDisconnectEvent != null)
            {
                ControllerPreDisconnectEvent(new ControllerStatusChangedEventArgs(c.type, c.id));
            }
        }

        internal static void ClearEvents()
        {
            ControllerConnectedEvent = null;
            ControllerPreDisconnectEvent = null;
        }

        public sealed class PlayerHelper
        {
            internal readonly Player[] m_players = new Player[4];
            internal Player m_system;
            /// <summary>Players 0-3 then the system player: the order updates and events run in.</summary>
            internal Player[] m_all;

            internal PlayerHelper()
            {
                for (int i = 0; i < m_players.Length; i++)
                {
                    m_players[i] = new Player(i, "Player" + i, "Player " + (i + 1));
                }
                m_system = new Player(SystemPlayerId, "System", "System");
                m_all = new Player[] { m_players[0], m_players[1], m_players[2], m_players[3], m_system };
            }

            public Player GetPlayer(int playerId)
            {
                if (playerId == SystemPlayerId)
                {
                    return m_system;
                }
                return playerId >= 0 && playerId < m_players.Length ? m_players[playerId] : null;
            }

            public Player GetSystemPlayer()
            {
                return m_system;
            }

            /// <summary>Players 0-3, without the system player.</summary>
            public IList<Player> GetPlayers()
            {
                return GetPlayers(false);
            }

            public IList<Player> GetPlayers(bool includeSystemPlayer)
            {
                return includeSystemPlayer ? (Player[])m_all.Clone() : (Player[])m_players.Clone();
            }
        }

        public sealed class ControllerHelper
        {
            internal Controller m_lastActive;
            private bool m_keyboardEnabled = true;

            /// <summary>The connected joysticks, in id order.</summary>
            public IList<Joystick> Joysticks { get { return InputDevices.s_joysticks.ToArray(); } }

            /// <summary>While false, keyboard input reaches no player.</summary>
            public bool keyboardEnabled
            {
                get { return m_keyboardEnabled; }
                set { m_keyboardEnabled = value; }
            }

            /// <summary>The controller with the latest input; the keyboard before any input.</summary>
            public Controller GetLastActiveController()
            {
                return m_lastActive ?? InputDevices.s_keyboard;
            }

            /// <summary>True when any player (the system player included) has that controller.</summary>
            public bool IsControllerAssigned(ControllerType controllerType, int controllerId)
            {
                foreach (Player player in s_players.m_all)
                {
                    if (player.controllers.ContainsController(controllerType, controllerId))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
