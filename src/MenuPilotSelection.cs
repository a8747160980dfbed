/*
 * Runs local pilot selection on Rewired for up to PlayerNumberMax players. The system player holds
 * every unclaimed joystick and listens for Join. A Join press makes that controller a game player
 * through AssignNextPlayer, which hands over the controller and binds the ready, cancel and
 * ship-change delegates. RefreshContent moves each player's panel between press start, choosing
 * and ready. While nobody has joined, Update assigns the last active controller as the first
 * player; once every joined player is ready, Update calls OnValidate, which passes the panels'
 * ship indices to OnComplete. Cancelling with nobody ready, or player 0 losing its pad, calls
 * OnBack.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class MenuPilotSelection : MonoBehaviour
{
    /// <summary>
    /// Receives one ship definition index per ready player, read in panel order, so entry 0 comes
    /// from panel 0.
    /// </summary>
    public delegate void PilotSelectionCompleteAction(int[] PlayerShipDefinitionIndex);

    /// <summary>
    /// Counts joined players; the next one gets the lowest id not playing, so a freed id is
    /// handed out again and player ids run 0..count-1 after each join.
    /// </summary>
    private int m_rewiredPlayerIdCounter;

    /// <summary>
    /// Ids of joysticks handed to game players; a listed joystick is skipped on reconnect, and
    /// losing it drops the player that holds it.
    /// </summary>
    private List<int> m_assignedJoysticks;
	private bool m_isKeyboardAssigned;

	/// <summary>
	/// Set by the hot-plug handlers so that several connect or disconnect events collapse into one
	/// RefreshContent on the next Update.
	/// </summary>
	private bool m_requestRefreshContentNextUpdate;

    [SerializeField]
    private List<MenuPilotSelectionPlayerPanel> m_playerPanel = new List<MenuPilotSelectionPlayerPanel>();
    /// <summary>
    /// Default of 4; AssignNextPlayer reads it on every join, but panel visibility only follows it
    /// at the next OnEnable.
    /// </summary>
    private int m_playerNumberMax = 4;

    /// <summary>
    /// Ids of joined players who pressed submit; selection completes when its count equals a
    /// nonzero m_rewiredPlayerIdCounter.
    /// </summary>
    private List<int> m_playerReadyId = new List<int>();

    public PilotSelectionCompleteAction OnComplete { private get; set; }
    public Action OnCancel { private get; set; }
    public int PlayerNumberMax { private get { return m_playerNumberMax; } set { m_playerNumberMax = value; } }


    void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so hot-plugging is tracked even while the
        // screen is hidden.
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerPreDisconnectEvent += OnControllerDisconnected;

        m_assignedJoysticks = new List<int>();
        m_playerReadyId = new List<int>();
    }

    /// <summary>
    /// Resets the screen each time it is shown: players stop playing and lose their joysticks,
    /// every joystick returns to the system player, and Join is listened for again.
    /// </summary>
    void OnEnable()
    {
        if (m_assignedJoysticks.Count > 0)
        {
            m_assignedJoysticks.Clear();            
        }

        if (m_playerReadyId.Count > 0)
        {
            m_playerReadyId.Clear();
        }

        // With zero joined players, Update auto-assigns the last active controller on the next
        // frame.
        m_rewiredPlayerIdCounter = 0;
		m_requestRefreshContentNextUpdate = false;

		m_isKeyboardAssigned = false;
		ReInput.controllers.keyboardEnabled = true; 
        ReInput.players.GetSystemPlayer().controllers.hasMouse = true; 
        foreach (Player player in ReInput.players.GetPlayers())
        {
            if (player.isPlaying)
            {
                // Players left over from an earlier visit are stopped, so the ids restart at 0 and
                // their maps stay silent.
                player.isPlaying = false;
                player.controllers.maps.SetAllMapsEnabled(false);
                player.controllers.ClearControllersOfType<Joystick>();
            }
        }

        foreach (Joystick joystick in ReInput.controllers.Joysticks)
        {
            // The true argument removes each joystick from any other player, so all pads start out
            // on the system player.
            ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(joystick.id, true);
        }
        // All system-player maps go off, then the category 10 maps come back on; the Join delegate
        // below can only fire through maps that are left enabled.
        ReInput.players.GetSystemPlayer().controllers.maps.SetAllMapsEnabled(false);
        ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, 10);
        ReInput.players.GetSystemPlayer().AddInputEventDelegate(OnJoinGameRequest, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.Join);

        for (int i = 0; i < m_playerPanel.Count; i++)
        {
            // Panels at index PlayerNumberMax or above are hidden; with the default 4 and five
            // panels, panel 4 is hidden.
            m_playerPanel[i].gameObject.SetActive(i < m_playerNumberMax);
        }
        RefreshContent();
    }

    /// <summary>
    /// Ready players already lost their ship-change delegates in OnPlayerReady, so only the players
    /// who are not ready need them removed here.
    /// </summary>
    void OnDisable()
    {
        if (ReInput.isReady)
        {
            foreach (Player player in ReInput.players.GetPlayers(false))
            {
                if (player.isPlaying)
                {
                    player.RemoveInputEventDelegate(OnPlayerReady);
                    player.RemoveInputEventDelegate(OnPlayerAbort);

                    if (!m_playerReadyId.Contains(player.id))
                    {
                        SetupPlayerShipSelection(player, false);
                    }
                }
            }
            ReInput.players.GetSystemPlayer().RemoveInputEventDelegate(OnJoinGameRequest);
        }

    }

    void OnDestroy()
    {
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
        ReInput.ControllerPreDisconnectEvent -= OnControllerDisconnected;
    }

    /// <summary>
    /// With nobody joined, the first controller used becomes player 0 without a Join press. Once
    /// all joined players are ready, OnValidate runs, and it runs again on every frame while that
    /// stays true.
    /// </summary>
    void Update()
    {
        if (m_rewiredPlayerIdCounter == 0)
        {
            AssignLastUsedController();
        }
        else if (m_playerReadyId.Count == m_rewiredPlayerIdCounter)
        {
            OnValidate();
        }

		if (m_requestRefreshContentNextUpdate) 
		{
			m_requestRefreshContentNextUpdate = false;
			RefreshContent ();
		}
    }

    /// <summary>
    /// A newly plugged joystick goes to the system player so it can press Join; a joystick that a
    /// game player already owns is left alone.
    /// </summary>
    void OnControllerConnected(ControllerStatusChangedEventArgs controllerStatusChanged)
    {
        if (controllerStatusChanged.controllerType != ControllerType.Joystick) { return; }
        if (m_assignedJoysticks.Contains(controllerStatusChanged.controllerId)) { return; }
        ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(controllerStatusChanged.controllerId, true);
		m_requestRefreshContentNextUpdate = true;
    }

    void OnControllerDisconnected(ControllerStatusChangedEventArgs controllerStatusChanged)
    {
        if (controllerStatusChanged.controllerType != ControllerType.Joystick) { return; }
        // Losing a pad drops its player. The counter is decremented, but later ids are not
        // renumbered, so the ids may not run contiguously until the next join takes the freed id.
        if (m_assignedJoysticks.Contains(controllerStatusChanged.controllerId))
        {
            foreach (Player player in ReInput.players.GetPlayers())
            {
                if (player.controllers.ContainsController(controllerStatusChanged.controllerType, controllerStatusChanged.controllerId) && player.isPlaying)
                {
                    player.RemoveInputEventDelegate(OnPlayerReady);
                    player.RemoveInputEventDelegate(OnPlayerAbort);

                    // Ready players have no ship-change delegates left, so for them only the ready
                    // entry is dropped, which keeps the ready count in step with the lowered
                    // counter.
                    if (!m_playerReadyId.Contains(player.id))
                    {
                        SetupPlayerShipSelection(player, false);
                    }
                    else
                    {
                        m_playerReadyId.Remove(player.id);
                    }

                    player.isPlaying = false;
                    player.controllers.maps.SetAllMapsEnabled(false);
                    m_rewiredPlayerIdCounter--;
                    // Losing player 0 cancels the whole screen through OnBack.
                    if (player.id == 0)
                    {
                        OnBack();
                    }
                }
            }
            m_assignedJoysticks.Remove(controllerStatusChanged.controllerId);
        }
		// Set on any joystick loss, even an unassigned one, so the panels redraw.
		m_requestRefreshContentNextUpdate = true;
    }

    void OnJoinGameRequest(InputActionEventData data)
    {
        // Every controller pressing Join at this moment becomes a player, so two simultaneous
        // presses create two players in one call.
        foreach (var source in ReInput.players.GetSystemPlayer().GetCurrentInputSources(RewiredActions.Join))
        {
            AssignNextPlayer(source.controller);
        }
    }

    /// <summary>
    /// The limit check must come before GetNextGamePlayerId, which increments the counter.
    /// isPlaying is set last, after the controller, maps and delegates are in place, and
    /// RefreshContent reads it to pick the panel state.
    /// </summary>
    void AssignNextPlayer(Controller controller)
    {
        if (m_rewiredPlayerIdCounter >= m_playerNumberMax)
        {
            Debug.Log("Max player limit already reached!");
            return;
        }

        int gamePlayerId = GetNextGamePlayerId();
        Player player = ReInput.players.GetPlayer(gamePlayerId);

        if (controller.type == ControllerType.Keyboard)
        {
            AssignKeyboardToPlayer(player);
			player.controllers.hasMouse = true;
			// Switching off the system player's keyboard category 10 maps stops the keyboard from
			// raising Join for a second player.
			ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(false, ControllerType.Keyboard, 10);
        }
        else if (controller.type == ControllerType.Joystick)
        {
            AssignJoystickToPlayer(player, controller as Joystick);
        }
        else
        {
            throw new NotImplementedException();
        }

        // Enables this player's category 1 maps for the joining controller's type; the delegates
        // bound next only fire through enabled maps.
        player.controllers.maps.SetMapsEnabled(true, controller.type, 1);

        player.AddInputEventDelegate(OnPlayerReady, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.UISubmit);
        player.AddInputEventDelegate(OnPlayerAbort, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.UICancel);

        SetupPlayerShipSelection(player, true);

        player.isPlaying = true;
        RefreshContent();
    }

    void AssignKeyboardToPlayer(Player player)
    {
        // The keyboard is never put in m_assignedJoysticks, so the hot-plug handlers never drop a
        // keyboard player.
        player.controllers.excludeFromControllerAutoAssignment = true;
        m_isKeyboardAssigned = true;
        Debug.Log("Assigned Keyboard to " + player.name);
    }

    void AssignJoystickToPlayer(Player player, Joystick joystick)
    {
        // True removes the joystick from the system player, so its Join no longer reaches
        // OnJoinGameRequest.
        player.controllers.AddController(joystick, true);
        m_assignedJoysticks.Add(joystick.id);
        Debug.Log("Assigned " + joystick.name + " to " + player.name);
    }

    void AssignLastUsedController()
    {
        // Null when nothing has been used yet; the next frame tries again, and controller types
        // other than joystick and keyboard are ignored.
        Controller controller = ReInput.controllers.GetLastActiveController();
        if (controller != null)
        {
            if (controller.type == ControllerType.Joystick || controller.type == ControllerType.Keyboard)
            {
                AssignNextPlayer(controller);
            }
        }
    }

    int GetNextGamePlayerId()
    {
        // The first player gets id 0, and the counter becomes 1.
        int id = 0;
        while (ReInput.players.GetPlayer(id).isPlaying)
        {
            ++id;
        }
        m_rewiredPlayerIdCounter++;
        return id;
    }

    /// <summary>
    /// Redraws every player's panel: a player who is not playing gets press start, a playing player
    /// who is not ready gets the ship chooser titled with the descriptive name, and a ready player
    /// gets the ready view. Panels are indexed by player id, so each id from GetPlayers needs an
    /// entry in m_playerPanel.
    /// </summary>
    void RefreshContent()
    {
        foreach (Player player in ReInput.players.GetPlayers())
        {
            string controllerDescription = "NONE";
            if (player.isPlaying)
            {
                if (!m_playerReadyId.Contains(player.id))
                {
                    if (player.controllers.joystickCount > 0)
                    {
                        controllerDescription = player.controllers.Joysticks[0].name;
                    }
                    else if (player.isPlaying)
                    {
                        controllerDescription = player.controllers.Keyboard.name;
                    }
                    m_playerPanel[player.id].DisplayShipSelection(player.descriptiveName, controllerDescription);
                }
                else
                {
                    m_playerPanel[player.id].DisplayReady();
                }
            }
            else
            {
                m_playerPanel[player.id].DisplayPressStart();
            }
        }
    }

    public void OnValidate()
    {
        // With two ready players, the array holds the ship indices of panels 0 and 1.
        if (null != OnComplete && m_rewiredPlayerIdCounter > 0 && m_playerReadyId.Count == m_rewiredPlayerIdCounter)
        {
            // Clearing the system player's controllers stops it from reacting to Join once
            // selection is handed off.
            ReInput.players.GetSystemPlayer().controllers.ClearAllControllers();

            int[] playerShipDefinitionIndex = new int[m_playerReadyId.Count];

            for (int i = 0; i < m_playerReadyId.Count; ++i)
            {
                playerShipDefinitionIndex[i] = m_playerPanel[i].ShipDefinitionIndex;
            }

            OnComplete(playerShipDefinitionIndex);
        }
    }

    /// <summary>
    /// Runs only when OnCancel is set. It disables every player's maps, gives all joysticks back to
    /// the system player, enables its category 0 and 1 maps and the keyboard, then calls OnCancel.
    /// </summary>
    public void OnBack()
    {
        if (null != OnCancel)
        {
            foreach (Player player in ReInput.players.GetPlayers())
            {
                player.controllers.maps.SetAllMapsEnabled(false);
            }
            foreach (Joystick joystick in ReInput.controllers.Joysticks)
            {
                ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(joystick.id, true);
            }
            ReInput.players.GetSystemPlayer().controllers.maps.SetAllMapsEnabled(false);
            ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, 1);
            ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, 0);
            ReInput.controllers.keyboardEnabled = true;
            OnCancel();
        }
    }

    /// <summary>
    /// Submit locks the current ship by removing the ship-change delegates and recording the id
    /// once; a repeated press does nothing.
    /// </summary>
    void OnPlayerReady(InputActionEventData data)
    {
        if (!m_playerReadyId.Contains(data.playerId))
        {
            SetupPlayerShipSelection(data.player, false);
            m_playerReadyId.Add(data.playerId);
            RefreshContent();
        }
    }

    /// <summary>
    /// Cancel leaves the screen only when nobody is ready. Otherwise it unreadies the player who
    /// pressed it, and a cancel from a player who is not ready does nothing.
    /// </summary>
    void OnPlayerAbort(InputActionEventData data)
    {
        if (m_playerReadyId.Count == 0)
        {
            OnBack();
        }
        else if (m_playerReadyId.Contains(data.playerId))
        {
            SetupPlayerShipSelection(data.player, true);
            m_playerReadyId.Remove(data.playerId);
            RefreshContent();
        }
    }

    /// <summary>
    /// Panels are indexed by Rewired player id, the same index RefreshContent uses.
    /// </summary>
    void OnPlayerNextShip(InputActionEventData data)
    {
        m_playerPanel[data.playerId].NextShip();
    }

    void OnPlayerPreviousShip(InputActionEventData data)
    {
        m_playerPanel[data.playerId].PreviousShip();
    }

    /// <summary>
    /// Next ship is bound to the positive press of the ChangeShip action and previous ship to its negative press. Removal must
    /// use the same arguments to match these bindings.
    /// </summary>
    void SetupPlayerShipSelection(Player player, bool activate)
    {
        if (activate)
        {
            player.AddInputEventDelegate(OnPlayerNextShip, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.ChangeShip);
            player.AddInputEventDelegate(OnPlayerPreviousShip, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustPressed, RewiredActions.ChangeShip);
        }
        else
        {
            player.RemoveInputEventDelegate(OnPlayerNextShip, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.ChangeShip);
            player.RemoveInputEventDelegate(OnPlayerPreviousShip, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustPressed, RewiredActions.ChangeShip);
        }
    }
}
