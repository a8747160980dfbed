/*
 * Drives the game's top-level flow between the main menu, the track editor and races. Start loads
 * the optional default track bundle and the player profile, then shows the menu, whose callbacks
 * lead to StartEditor or PlayTrack. PlayTrack builds the track and environment before creating a
 * race manager. It wires the race manager's exit events to teardown methods that run before the
 * menu, the editor or a selection page is shown again. The editor and race manager instances are
 * kept in fields, which these methods use to disable, destroy or reuse them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using StateMachine;
using System;

public class SceneDirector : StateBehaviour
{
    public enum EGameState
    {
        Init,
        MainMenu,
        Editor,
        Race
    }

    [SerializeField]
    private TrackManager m_trackManager;

    [SerializeField]
    private TrackEditor m_trackEditorPrefab;

    [SerializeField]
    private RaceManager m_raceManagerPrefab;

    [SerializeField]
    private PlayerProfileManager m_playerProfileManager;

    [SerializeField]
    private MainMenuManager m_mainMenuManager;

    [SerializeField]
    private EnvironmentManager m_environmentManager;

    [SerializeField]
    private uSkyPro m_skyManager;

    [SerializeField]
    private string m_defaultTracksBundleName;

    [SerializeField]
    private bool m_enableMarketingMode;

    [SerializeField]
    private bool m_enableEditor = true;

    private TrackEditor m_trackEditorInstance;
    private RaceManager m_raceManagerInstance;

    /// <summary>
    /// Stays null when no bundle name is set or the file is missing from StreamingAssets; it is
    /// handed to the menu as is.
    /// </summary>
    private AssetBundle m_defaultTracksBundle;

    private void Start()
    {
        if (m_mainMenuManager == null || m_raceManagerPrefab == null || m_playerProfileManager == null)
        {
            Debug.LogError("Invalid member in scene director.");
            return;
        }

        if (!string.IsNullOrEmpty(m_defaultTracksBundleName))
        {
            string path = Path.Combine(Application.streamingAssetsPath, m_defaultTracksBundleName);
            if (File.Exists(path))
            {
                m_defaultTracksBundle = AssetBundle.LoadFromFile(path);
            }
        }

        // A missing profile file is created at once by saving the profile in its initial state;
        // other load errors are left alone.
        if (m_playerProfileManager.LoadPlayerProfile() == SaveFileObject.EResultCode.Error_FileNotFound)
        {
            m_playerProfileManager.SavePlayerProfile();
        }

        // Disable sky manager
        if (m_skyManager != null)
        {
            m_skyManager.gameObject.SetActive(false);
        }
        ShowMainMenu();
    }

    private void ShowMainMenu()
    {
        // Callbacks are assigned rather than added, so showing the menu again does not stack
        // handlers.
        m_mainMenuManager.OnStartEditor = StartEditor;
        m_mainMenuManager.OnPlayTrack = PlayTrack;
        m_mainMenuManager.DefaultTracksBundle = m_defaultTracksBundle;
        m_mainMenuManager.TrackManager = m_trackManager;
        m_mainMenuManager.EnableEditor = m_enableEditor;
        m_mainMenuManager.gameObject.SetActive(true);
        m_mainMenuManager.DisplayStartPage();
    }

    private void ShowTrackSelection()
    {
        m_mainMenuManager.gameObject.SetActive(true);
        m_mainMenuManager.DisplayTrackSelectionPage();
    }

    private void ShowPilotSelection()
    {
        m_mainMenuManager.gameObject.SetActive(true);
        m_mainMenuManager.DisplayPilotSelectionPage();
    }

    private void StartEditor()
    {
        m_mainMenuManager.gameObject.SetActive(false);

        if (m_trackEditorPrefab == null)
        {
            Debug.LogError("Invalid member in scene director.");
            return;
        }

        // The first call creates the editor and subscribes CloseEditor before ShowMainMenu on its
        // exit. Later calls reuse the instance that PlayTrack disabled, until CloseEditor destroys
        // it and clears the field.
        if (m_trackEditorInstance == null)
        {
            m_trackEditorInstance = Instantiate(m_trackEditorPrefab);
            m_trackEditorInstance.TrackManager = m_trackManager;
            m_trackEditorInstance.SceneDirector = this;
            m_trackEditorInstance.OnExit += CloseEditor;
            m_trackEditorInstance.OnExit += ShowMainMenu;
        }
        else
        {
            m_trackEditorInstance.Enable(true);
        }
    }

    private void PlayTrack(string trackName,
        AssetBundle tracksBundle = null,
        List<int> PlayerShipDefinitionIndex = null,
        int lapNumber = 3, int cpuNumber = 0, int difficultyIndex = 0, bool ghostMode = false,
        bool enableTrackSelectionInPauseMenu = false)
    {
        m_mainMenuManager.gameObject.SetActive(false);

        if (m_trackManager == null || m_raceManagerPrefab == null)
        {
            Debug.LogError("Invalid member in scene director.");
            return;
        }

        // Loads the named track from tracksBundle, which is null unless the menu passes one, then
        // continues as a non-editor race.
        m_trackManager.LoadTrack(trackName, tracksBundle);
        PlayTrack(m_trackManager.TrackSpline, false, PlayerShipDefinitionIndex,
        lapNumber, cpuNumber, difficultyIndex, ghostMode, enableTrackSelectionInPauseMenu);
    }

    public void PlayTrack(Bezier trackSpline, bool fromEditor,
        List<int> PlayerShipDefinitionIndex = null,
        int lapNumber = 3, int cpuNumber = 0, int difficultyIndex = 0, bool ghostMode = false,
        bool enableTrackSelectionInPauseMenu = false)
    {
        if (m_trackEditorInstance != null)
        {
            m_trackEditorInstance.Enable(false);
        }

        // The spline must be set before GenerateTrack, and the environment generated before
        // DecorateTrack uses it.
        m_trackManager.TrackSpline = trackSpline;
        m_trackManager.GenerateTrack(fromEditor);

        m_environmentManager.Generate();
        m_trackManager.DecorateTrack(m_environmentManager);

        if (m_skyManager != null)
        {
            m_skyManager.gameObject.SetActive(true);
        }

        // With no list, one player racing ship definition 0 is assumed, which also makes
        // PlayerNumber 1.
        if (PlayerShipDefinitionIndex == null)
        {
            // Safety: ensure list is valid
            PlayerShipDefinitionIndex = new List<int>();
            PlayerShipDefinitionIndex.Add(0);
        }

        // Race manager can only be instantiated after track has been generated
        m_raceManagerInstance = Instantiate(m_raceManagerPrefab);
        m_raceManagerInstance.FromEditor = fromEditor;
        m_raceManagerInstance.TrackManager = m_trackManager;
        m_raceManagerInstance.EnableMarketingMode = m_enableMarketingMode;
        m_raceManagerInstance.LapNumber = lapNumber;
        m_raceManagerInstance.PlayerNumber = PlayerShipDefinitionIndex.Count;
        m_raceManagerInstance.PlayerShipDefinitionIndex = PlayerShipDefinitionIndex;
        m_raceManagerInstance.CPUNumber = cpuNumber;
        m_raceManagerInstance.DifficultyIndex = difficultyIndex;
        m_raceManagerInstance.GhostMode = ghostMode;
        // Handlers run in subscription order, so on exit to the menu the race is torn down, the
        // editor closed when racing from it, and only then the menu shown.
        m_raceManagerInstance.OnExitToMainMenu += ExitInGame;
        if (fromEditor)
        {
            m_raceManagerInstance.OnExitToMainMenu += CloseEditor;
        }
        m_raceManagerInstance.OnExitToMainMenu += ShowMainMenu;
        m_raceManagerInstance.EnableTrackSelection = enableTrackSelectionInPauseMenu;
        if (fromEditor)
        {
            m_raceManagerInstance.UnlockBoostLap = 1;
        }

        if (enableTrackSelectionInPauseMenu)
        {
            m_raceManagerInstance.OnExitToTrackSelection += ExitInGame;
            m_raceManagerInstance.OnExitToTrackSelection += ShowTrackSelection;
            m_raceManagerInstance.OnExitToPilotSelection += ExitInGame;
            m_raceManagerInstance.OnExitToPilotSelection += ShowPilotSelection;
        }

        // Reloads the saved file into the same profile object the race manager now references, so
        // it starts from the records on disk.
        m_raceManagerInstance.PlayerProfile = m_playerProfileManager.PlayerProfile;
        m_playerProfileManager.LoadPlayerProfile();

        if (fromEditor)
        {
            // Back to editor
            m_raceManagerInstance.OnExitToEditor += BackToEditor;
            // BackToEditor runs first, then StartEditor re-enables the editor instance disabled at
            // the start of PlayTrack.
            m_raceManagerInstance.OnExitToEditor += StartEditor;
        }
    }

    private void ExitInGame()
    {
        // Destroys the race and clears procedural track and environment content, unlike
        // BackToEditor, which keeps the track as an editor preview.
        Destroy(m_raceManagerInstance.gameObject);
        m_trackManager.ClearProcedural();
        m_environmentManager.ClearProcedural();

        // Disable sky manager
        if (m_skyManager != null)
        {
            m_skyManager.gameObject.SetActive(false);
        }

        // Forces a garbage collection after the generated content has been released.
        GC.Collect();
    }

    private void BackToEditor()
    {
        Destroy(m_raceManagerInstance.gameObject);
        m_trackManager.RevertTrackToEditorPreview();
        m_environmentManager.ClearProcedural();

        // Disable sky manager
        if (m_skyManager != null)
        {
            m_skyManager.gameObject.SetActive(false);
        }

        GC.Collect();
    }

    private void CloseEditor()
    {
        if (m_trackEditorInstance != null)
        {
            m_trackEditorInstance.Destroy();
            // Cleared so the next StartEditor builds a fresh editor instance.
            m_trackEditorInstance = null;
        }
    }

    private void LoadCurrentSplineInEditor()
    {
        // Needs an editor instance; m_trackEditorInstance is null before StartEditor and after
        // CloseEditor.
        m_trackEditorInstance.LoadTrack(m_trackManager.TrackSpline);
    }
}
