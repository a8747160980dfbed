using System.Collections.Generic;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Xunit;

/// <summary>
/// The race (job 6) and its pause menu (job 7), started as SceneDirector.PlayTrack starts it: a
/// bundled track loaded and generated, then the RaceManager instantiated from the host's prefab
/// with the settings PlayTrack gives it. The exit handlers stand for SceneDirector's: they note
/// the page shown next and destroy the race (ExitInGame).
/// </summary>
public class RaceTests : EngineFixture
{
    private const string TrackName = "Oval";

    private readonly List<string> m_exits = new List<string>();
    private readonly PlayerProfileManager m_profileManager;
    private readonly TrackManager m_trackManager;
    private readonly RaceManager m_raceManagerPrefab;

    public RaceTests()
    {
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        // One joystick per player; 30 frames a second keep the races short.
        InputSetup.Configure(2);
        EngineLoop.DeltaTime = 1f / 30f;
        m_profileManager = new GameObject("PlayerProfileManager").AddComponent<PlayerProfileManager>();
        Fields.Set(m_profileManager, "m_playerProfileName", "Pilot");
        m_trackManager = TrackPrefabs.CreateTrackManager();
        m_raceManagerPrefab = RacePrefabs.CreateRaceManagerPrefab();
        EngineLoop.Step();

        // SceneDirector.Start creates the profile on first run; PlayTrack loads and generates.
        Assert.Equal(SaveFileObject.EResultCode.Error_FileNotFound, m_profileManager.LoadPlayerProfile());
        m_profileManager.SavePlayerProfile();
        AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, TrackPrefabs.DefaultTracksBundleName));
        Assert.Equal(SaveFileObject.EResultCode.Success, m_trackManager.LoadTrack(TrackName, bundle));
        m_trackManager.TrackSpline = m_trackManager.TrackSpline;
        m_trackManager.GenerateTrack(false);
    }

    public override void Dispose()
    {
        InputDevices.Reset();
        base.Dispose();
    }

    [Fact]
    public void TwoPlayersAndTwoCpusRaceTheirLapsToTheFinishThenGoOnToPilotSelection()
    {
        // The CPUs' ships are picked at random.
        Random.InitState(1);
        RaceManager race = StartRace(new List<int> { 0, 2 }, 1, 2, false, true);
        EngineLoop.Step(4);
        ShipBehavior[] ships = Ships(race, "Player1", "Player2", "CPU1", "CPU2");
        Assert.Equal(ShipBehavior.EShipControllerType.Player2, ships[1].ControllerType);
        Assert.Equal(ShipBehavior.EShipControllerType.AI_Hard, ships[2].ControllerType);
        Assert.Equal(2, ships[1].ShipDefinitionIndex);
        ShipHUD[] huds = race.GetComponentsInChildren<ShipHUD>();
        Assert.Equal(2, huds.Length);

        // Intro, then 3, 2, 1 and GO on both HUDs; the ships wait on the grid until GO.
        List<string> countdown = new List<string>();
        while (!ships[0].IsState(ShipBehavior.EShipState.Racing))
        {
            Assert.True(ships[3].IsState(ShipBehavior.EShipState.Ready));
            Assert.True(EngineLoop.FrameCount < 200);
            EngineLoop.Step();
            string text = HudText(huds[1], "m_countdownText");
            Assert.Equal(HudText(huds[0], "m_countdownText"), text);
            if (text != "" && (countdown.Count == 0 || countdown[countdown.Count - 1] != text))
            {
                countdown.Add(text);
            }
        }
        Assert.Equal(new[] { "3", "2", "1", "GO" }, countdown);
        Assert.True(System.Array.TrueForAll(ships, ship => ship.IsState(ShipBehavior.EShipState.Racing)));

        // The camera action steps player 2's view and saves it in the profile.
        InputDevices.SetButton(ControllerType.Joystick, 1, RewiredActions.Camera, true);
        EngineLoop.Step();
        InputDevices.SetButton(ControllerType.Joystick, 1, RewiredActions.Camera, false);
        EngineLoop.Step();
        Assert.Equal(1, LoadProfile().CameraIndex[1]);

        // The players drive with the accelerator held, steering along the track; the CPUs alone.
        InputDevices.SetButton(ControllerType.Joystick, 0, RewiredActions.Accelerate, true);
        InputDevices.SetButton(ControllerType.Joystick, 1, RewiredActions.Accelerate, true);
        GameObjectTracker tracker = race.GetComponentInChildren<GameObjectTracker>();
        HashSet<string> rankingsSeen = new HashSet<string>();
        while (!System.Array.TrueForAll(ships, ship => ship.Finished))
        {
            Steer(tracker, ships[0], 0);
            Steer(tracker, ships[1], 1);
            EngineLoop.Step();
            rankingsSeen.Add(HudText(huds[0], "m_rankingNumberText") + HudText(huds[0], "m_rankingTotalText"));
            Assert.True(EngineLoop.FrameCount < 3000, "race not over: laps " + string.Join(", ", System.Array.ConvertAll(ships, ship => ship.LapCount)) + "\n" + string.Join("\n", Problems));
        }
        AssertNoProblems();
        Assert.True(rankingsSeen.Count > 1 && rankingsSeen.IsSubsetOf(new[] { "1/4", "2/4", "3/4", "4/4" }), string.Join(" ", rankingsSeen));

        // Each finisher was handed to the AI; the players' HUDs show their finishing positions.
        Assert.True(System.Array.TrueForAll(ships, ship => ship.ControllerType == ShipBehavior.EShipControllerType.AI_RaceFinished));
        string[] positions = { HudText(huds[0], "m_finishedRankingText"), HudText(huds[1], "m_finishedRankingText") };
        Assert.NotEqual(positions[0], positions[1]);
        Assert.All(positions, p => Assert.Matches("^[1-4](ST|ND|RD|TH) POSITION$", p));

        // The players' records are in the profile file.
        bool lap = false, raceRecord = false, speed = false;
        PlayerProfile.SRaceRecords records = LoadProfile().SubmitRaceRecords(TrackName, float.MaxValue, float.MaxValue, 1, ref lap, ref raceRecord, ref speed);
        Assert.InRange(records.BestRaceTime, 1f, 1000f);
        Assert.Equal(records.BestRaceTime, records.BestLapTime);
        Assert.True(records.MaxSpeed > 1);

        // Player 1's start goes on to pilot selection.
        InputDevices.SetButton(ControllerType.Joystick, 0, RewiredActions.Start, true);
        EngineLoop.Step(2);
        Assert.Equal(new[] { "PilotSelection" }, m_exits);
        AssertNoProblems();
    }

    [Fact]
    public void StartOpensThePauseMenuThatContinuesRestartsAndExits()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        RaceManager race = StartRace(new List<int> { 1 }, 3, 1, false, false);
        EngineLoop.Step(5);
        PauseMenu pauseMenu = race.GetComponentInChildren<PauseMenu>(true);
        Assert.False(pauseMenu.gameObject.activeSelf);

        // Start (released) pauses: time stops, Continue is selected, no editor or track selection.
        PressStart();
        Assert.True(pauseMenu.gameObject.activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Continue", EventSystem.current.currentSelectedGameObject.name);
        Assert.False(pauseMenu.m_backToEditorButton.gameObject.activeSelf);
        Assert.False(pauseMenu.m_selectTrackButton.gameObject.activeSelf);
        EventSystem.current.Submit();
        Assert.False(pauseMenu.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        // Paused while racing, the ship stands still; restart builds the race again, with new
        // ships back on the grid for a new countdown.
        InputDevices.SetButton(ControllerType.Joystick, 0, RewiredActions.Accelerate, true);
        EngineLoop.Step(200);
        ShipBehavior oldShip = Ships(race, "Player1")[0];
        Assert.True(oldShip.IsState(ShipBehavior.EShipState.Racing) && oldShip.DisplaySpeed > 0);
        PressStart();
        Vector3 position = oldShip.transform.position;
        EngineLoop.Step(10);
        Assert.Equal(position, oldShip.transform.position);
        Click(pauseMenu, "Restart");
        EngineLoop.Step(5);
        Assert.True(oldShip == null);
        ShipBehavior newShip = Ships(race, "Player1")[0];
        Assert.True(newShip.IsState(ShipBehavior.EShipState.Ready));
        Assert.Equal(1f, Time.timeScale);

        PressStart();
        Click(race.GetComponentInChildren<PauseMenu>(), "MainMenu");
        EngineLoop.Step();
        Assert.True(race == null);
        Assert.Equal(new[] { "MainMenu" }, m_exits);

        // From the editor with track selection on, the menu offers both ways out.
        race = StartRace(new List<int> { 0 }, 3, 0, true, true);
        EngineLoop.Step(5);
        PressStart();
        pauseMenu = race.GetComponentInChildren<PauseMenu>();
        Assert.True(pauseMenu.m_backToEditorButton.gameObject.activeInHierarchy);
        Click(pauseMenu, "SelectTrack");
        EngineLoop.Step();
        race = StartRace(new List<int> { 0 }, 3, 0, true, true);
        EngineLoop.Step(5);
        PressStart();
        Click(race.GetComponentInChildren<PauseMenu>(), "BackToEditor");
        Assert.Equal(new[] { "MainMenu", "TrackSelection", "Editor" }, m_exits);
        AssertNoProblems();
    }

    // -------------------------------------------------------------

    /// <summary>
    /// The rest of SceneDirector.PlayTrack once the track is generated.
    /// </summary>
    private RaceManager StartRace(List<int> shipDefinitions, int lapNumber, int cpuNumber, bool fromEditor, bool enableTrackSelection)
    {
        RaceManager race = Object.Instantiate(m_raceManagerPrefab);
        race.FromEditor = fromEditor;
        race.TrackManager = m_trackManager;
        race.EnableMarketingMode = false;
        race.LapNumber = lapNumber;
        race.PlayerNumber = shipDefinitions.Count;
        race.PlayerShipDefinitionIndex = shipDefinitions;
        race.CPUNumber = cpuNumber;
        race.DifficultyIndex = 2;
        race.GhostMode = false;
        race.OnExitToMainMenu += () => Exit(race, "MainMenu");
        race.EnableTrackSelection = enableTrackSelection;
        if (fromEditor)
        {
            race.UnlockBoostLap = 1;
            race.OnExitToEditor += () => Exit(race, "Editor");
        }
        if (enableTrackSelection)
        {
            race.OnExitToTrackSelection += () => Exit(race, "TrackSelection");
            race.OnExitToPilotSelection += () => Exit(race, "PilotSelection");
        }
        race.PlayerProfile = m_profileManager.PlayerProfile;
        m_profileManager.LoadPlayerProfile();
        return race;
    }

    private void Exit(RaceManager race, string page)
    {
        m_exits.Add(page);
        Object.Destroy(race.gameObject);
    }

    private static ShipBehavior[] Ships(RaceManager race, params string[] names)
    {
        return System.Array.ConvertAll(names, name => race.transform.Find("Race/" + name).GetComponent<ShipBehavior>());
    }

    private static string HudText(ShipHUD hud, string field)
    {
        return ((Text)Fields.Get(hud, field)).text;
    }

    private PlayerProfile LoadProfile()
    {
        PlayerProfileManager manager = new GameObject("Reader").AddComponent<PlayerProfileManager>();
        Fields.Set(manager, "m_playerProfileName", "Pilot");
        EngineLoop.Step();
        Assert.Equal(SaveFileObject.EResultCode.Success, manager.LoadPlayerProfile());
        Object.Destroy(manager.gameObject);
        return manager.PlayerProfile;
    }

    /// <summary>
    /// Player 1's start button, pressed then released (the pause acts on the release).
    /// </summary>
    private static void PressStart()
    {
        InputDevices.SetButton(ControllerType.Joystick, 0, RewiredActions.Start, true);
        EngineLoop.Step();
        InputDevices.SetButton(ControllerType.Joystick, 0, RewiredActions.Start, false);
        EngineLoop.Step();
    }

    private static void Click(PauseMenu pauseMenu, string button)
    {
        EventSystem.current.Click(pauseMenu.transform.Find("Panel/" + button).gameObject);
    }

}
