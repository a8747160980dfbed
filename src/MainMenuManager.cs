/*
 * Runs the main menu as a state machine over EMenuState, where each state's Enter and Exit methods
 * show and hide one page. Pages report back through OnComplete and OnCancel callbacks wired in
 * Awake or through the public On methods, and these handlers pick the next state from the chosen
 * game mode. Choices made along the way are kept in fields: pilots, laps, CPU count, difficulty
 * and ghost mode. They are handed to OnPlayTrack when a track is picked or drawn at random. The
 * Make path moves to Idle and hands control to OnStartEditor.
 */
using UnityEngine;
using UnityEngine.UI;
using StateMachine;
using System.Collections.Generic;
using Rewired;
using System;

[RequireComponent(typeof(StateEngine))]
public class MainMenuManager : StateBehaviour
{
    /// <summary>
    /// Only TimeAttack and QuickRace lead past game mode selection. None marks that no mode has
    /// been chosen yet.
    /// </summary>
    public enum EGameMode
    {
        None,
        Championship,
        TimeAttack,
        QuickRace
    }

    private enum EMenuState
    {
        Idle,
        Start,
        GameModeSelection,
        PilotSelection,
        TrackSelection,
        RaceCustomization
    }

    /// <summary>
    /// Raised with every race setting once a track is known. The menu does not start the race
    /// itself.
    /// </summary>
    public delegate void PlayTrackAction(string trackName, AssetBundle tracksBundle, List<int> PlayerShipDefinitionIndex, int lapNumber, int cpuNumber, int cpuDifficultyIndex, bool ghostMode, bool enableTrackSelectionInPauseMenu);

    [SerializeField]
    private MenuStart m_startPage;

    [SerializeField]
    private MenuGameModeSelection m_gameModeSelectionPage;

    [SerializeField]
    private MenuPilotSelection m_pilotSelectionPage;

    [SerializeField]
    private MenuTrackSelection m_trackSelectionPage;

    [SerializeField]
    private MenuRaceCustomization m_raceCustomizationPage;
    
    private TrackManager m_trackManager;
    /// <summary>
    /// The setter also forwards the manager to the track selection page, so both hold the same
    /// instance.
    /// </summary>
    public TrackManager TrackManager
    {
        private get
        {
            return m_trackManager;
        }
        set
        {
            m_trackSelectionPage.TrackManager = value;
            m_trackManager = value;
        }
    }

    private AssetBundle m_defaultTracksBundle;
    /// <summary>
    /// Write-only. The bundle is forwarded to the track selection page and kept for random track
    /// picks.
    /// </summary>
    public AssetBundle DefaultTracksBundle
    {
        set
        {
            m_trackSelectionPage.DefaultTracksBundle = value;
            m_defaultTracksBundle = value;
        }
    }

    public bool EnableEditor
    {
        set
        {
            m_startPage.EnableEditor = value;
        }
    }

    public Action OnStartEditor { private get; set; }

    public PlayTrackAction OnPlayTrack { private get; set; }

    private EGameMode m_gameMode;

    private int m_CPUNumber;
    private int m_difficultyIndex;
    private bool m_ghostMode;
    /// <summary>
    /// Defaults to 3 laps until race customization sets it.
    /// </summary>
    private int m_lapNumber = 3;
    /// <summary>
    /// Ship choices per player. The list is cleared on each entry to pilot selection and refilled
    /// when selection completes.
    /// </summary>
    private List<int> m_playerShipDefinitionIndex = new List<int>();
    private List<string> m_trackPlaylist = new List<string>();

    // Unity
    private void Awake()
    {
        // Only the pilot page gets a cancel callback here. The other cancel handlers are public
        // methods.
        m_gameModeSelectionPage.OnComplete = OnGameModeSelectionComplete;
        m_trackSelectionPage.TrackManager = TrackManager;
        m_trackSelectionPage.OnComplete = OnTrackSelectionComplete;
        m_pilotSelectionPage.OnComplete = OnPilotSelectionComplete;
        m_pilotSelectionPage.OnCancel = OnPilotSelectionCancel;
        m_raceCustomizationPage.OnComplete = OnRaceCustomizationComplete;

        // Sets up the state engine for EMenuState before DisplayStartPage makes the first
        // ChangeState.
        Initialize<EMenuState>();

        DisplayStartPage();
    }

    // State Methods

    private void Idle_Enter()
    {
    }

    private void Idle_Exit()
    {
    }

    private void Start_Enter()
    {
        // Turns off every map of the regular players and gives the system player all joysticks
        // plus mouse 0. Only its mouse and keyboard map types are then re-enabled, so the menu is
        // driven through the system player.
        foreach(Player player in ReInput.players.GetPlayers(false))
        {
            player.controllers.maps.SetAllMapsEnabled(false);
        }

        foreach(Joystick joystick in ReInput.controllers.Joysticks)
        {
            ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(joystick.id, true);
        }
        ReInput.players.GetSystemPlayer().controllers.AddController<Mouse>(0, true);
        ReInput.players.GetSystemPlayer().controllers.maps.SetAllMapsEnabled(false);
        ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, ControllerType.Mouse);
        ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, ControllerType.Keyboard);
        ReInput.controllers.keyboardEnabled = true;

        m_startPage.gameObject.SetActive(true);
    }

    private void Start_Update()
    {
        // Re-adds the joysticks by their ids when the counts differ, picking up controllers
        // connected while on the start page.
        if (ReInput.players.GetSystemPlayer().controllers.joystickCount != ReInput.controllers.Joysticks.Count)
        {
            for (int i = 0; i < ReInput.controllers.Joysticks.Count; ++i)
            {
                ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(ReInput.controllers.Joysticks[i].id, true);
            }
        }
    }

    private void Start_Exit()
    {
        m_startPage.gameObject.SetActive(false);
    }

    public void OnStartPlay()
    {
        ChangeState(EMenuState.GameModeSelection);
    }

    /// <summary>
    /// Switches to Idle first, so the start page is hidden by Start_Exit before the editor callback
    /// runs.
    /// </summary>
    public void OnStartMake()
    {
        ChangeState(EMenuState.Idle);

        if(OnStartEditor != null)
        {
            OnStartEditor();
        }
    }

    public void OnStartExit()
    {
        Application.Quit();
    }

    private void GameModeSelection_Enter()
    {
        // Resetting to None means that coming back here from pilot selection clears the earlier
        // mode until a new one is picked.
        m_gameMode = EGameMode.None;
        m_gameModeSelectionPage.gameObject.SetActive(true);
    }

    private void GameModeSelection_Exit()
    {
        m_gameModeSelectionPage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Championship and None set nothing and leave the menu on this page. TimeAttack limits
    /// selection to one player with ghost mode on. QuickRace allows up to four players with ghost
    /// mode off.
    /// </summary>
    public void OnGameModeSelectionComplete(EGameMode gameMode)
    {
        m_gameMode = gameMode;

        // Set player number max depending on game mode
        if (m_gameMode == EGameMode.TimeAttack)
        {
            m_pilotSelectionPage.PlayerNumberMax = 1;
            m_ghostMode = true;
        }
        else if(m_gameMode == EGameMode.QuickRace)
        {
            m_pilotSelectionPage.PlayerNumberMax = 4;
            m_ghostMode = false;
        }

        if (m_gameMode == EGameMode.TimeAttack || m_gameMode == EGameMode.QuickRace)
        {
            ChangeState(EMenuState.PilotSelection);
        }
    }

    public void OnGameModeSelectionCancel()
    {
        ChangeState(EMenuState.Start);
    }

    private void PilotSelection_Enter()
    {
        m_playerShipDefinitionIndex.Clear();
        m_pilotSelectionPage.gameObject.SetActive(true);
    }

    private void PilotSelection_Exit()
    {
        m_pilotSelectionPage.gameObject.SetActive(false);
    }

    public void OnPilotSelectionComplete(int[] PlayerShipDefinitionIndex)
    {
        // Adds to the list emptied in PilotSelection_Enter, so it holds only this round's choices.
        m_playerShipDefinitionIndex.AddRange(PlayerShipDefinitionIndex);

        // TimeAttack skips race customization and goes straight to track selection.
        if (m_gameMode == EGameMode.TimeAttack)
        {
            ChangeState(EMenuState.TrackSelection);
        }
        else if(m_gameMode == EGameMode.QuickRace)
        {
            ChangeState(EMenuState.RaceCustomization);
        }
    }

    public void OnPilotSelectionCancel()
    {
        ChangeState(EMenuState.GameModeSelection);
    }

    private void RaceCustomization_Enter()
    {
        m_raceCustomizationPage.gameObject.SetActive(true);
    }

    private void RaceCustomization_Exit()
    {
        m_raceCustomizationPage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stores the settings. With randomTrack, a name is drawn from the default bundle and the race
    /// starts at once, skipping track selection.
    /// </summary>
    public void OnRaceCustomizationComplete(int lapNumber, int cpuNumber, int difficultyIndex, bool randomTrack)
    {
        m_lapNumber = lapNumber;
        m_CPUNumber = cpuNumber;
        m_difficultyIndex = difficultyIndex;

        if(randomTrack)
        {
            string[] trackNames = m_trackManager.ListTrackNames(m_defaultTracksBundle);
            // Random.Range with ints excludes the upper bound, so with 5 names the index runs from
            // 0 to 4.
            OnPlayTrack(
               trackNames[UnityEngine.Random.Range(0, trackNames.Length)],
               m_defaultTracksBundle,
               m_playerShipDefinitionIndex,
               m_lapNumber,
               m_CPUNumber,
               m_difficultyIndex,
               m_ghostMode,
               true
           );
        }
        else
        {
            ChangeState(EMenuState.TrackSelection);
        }
    }

    public void OnRaceCustomizationCancel()
    {
        ChangeState(EMenuState.PilotSelection);
    }

    private void TrackSelection_Enter()
    {
        m_trackSelectionPage.gameObject.SetActive(true);
    }

    private void TrackSelection_Exit()
    {
        m_trackSelectionPage.gameObject.SetActive(false);
    }

    /// <summary>
    /// TimeAttack forces 3 laps, no CPU and ghost mode, whatever was set before, while difficulty
    /// keeps its last value. QuickRace passes the values from race customization.
    /// </summary>
    public void OnTrackSelectionComplete(string trackName, AssetBundle tracksBundle)
    {
        if(m_gameMode == EGameMode.TimeAttack)
        {
            m_lapNumber = 3;
            m_CPUNumber = 0;
            m_ghostMode = true;
        }

        // The last argument, enableTrackSelectionInPauseMenu, is true on both start paths.
        OnPlayTrack(
            trackName,
            tracksBundle,
            m_playerShipDefinitionIndex,
            m_lapNumber,
            m_CPUNumber,
            m_difficultyIndex,
            m_ghostMode,
            true
        );
    }

    /// <summary>
    /// Backs out to the page that led here: pilot selection for TimeAttack, race customization for
    /// QuickRace.
    /// </summary>
    public void OnTrackSelectionCancel()
    {
        if(m_gameMode == EGameMode.TimeAttack)
        {
            ChangeState(EMenuState.PilotSelection);
        }
        else if(m_gameMode == EGameMode.QuickRace)
        {
            ChangeState(EMenuState.RaceCustomization);
        }
    }

    /// <summary>
    /// Public ways to jump to a page from outside the menu flow.
    /// </summary>
    public void DisplayStartPage()
    {
        ChangeState(EMenuState.Start);
    }

    public void DisplayTrackSelectionPage()
    {
        ChangeState(EMenuState.TrackSelection);
    }

    public void DisplayPilotSelectionPage()
    {
        ChangeState(EMenuState.PilotSelection);
    }
}
