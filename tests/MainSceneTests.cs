/*
 * Drives the host's splash and main scenes end to end with typed commands, then checks the active
 * menu page, the ships in the scene and the saved profile. The base fixture gives each test a
 * fresh world and an empty save root. The constructor only prepares assets, input and the spark
 * pool, so each test loads its own scene first. Page reads the menu state from the active children
 * of the MainMenuManager that carry a MenuInputHandler.
 */
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The main start as a player runs it: the host's splash and main scenes driven with typed
/// commands, SceneDirector joining the menus, the race and the profile.
/// </summary>
public class MainSceneTests : EngineFixture
{

    public MainSceneTests()
    {
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        InputSetup.Configure(1);
        // Emitters in this static pool belong to the previous test's scene, which no longer
        // exists.
        ShipAnimator.ClearCollisionSparksPool();
    }

    private static string Page()
    {
        MainMenuManager menu = Object.FindObjectOfType<MainMenuManager>();
        // Returns "" when no menu is present, as during a race; otherwise the page names are
        // joined by commas in child order, so "StartPage" means only that page is active.
        return menu == null ? "" : string.Join(",", menu.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.GetComponent<MenuInputHandler>() != null).Select(t => t.name));
    }

    [Fact]
    public void SplashLeadsToTheMainMenuAndTheFirstRunCreatesTheProfile()
    {
        Scenes.Load("splash");
        Run("wait 30", "press Start", "wait 60");

        Assert.Null(Object.FindObjectOfType<SplashScreen>());
        Assert.Equal("StartPage", Page());
        Assert.True(File.Exists(Path.Combine(DataPath, "Profile", MainScene.ProfileName + ".sav")));
        AssertNoProblems();
    }

    [Fact]
    public void PlayLeadsToARaceWhosePauseMenuGoesBackToTrackSelectionAndTheMainMenu()
    {
        Scenes.Load("main");
        Run("wait 1", "click Play", "click QuickRace", "press Join", "press UISubmit", "press UISubmit", "press UISubmit", "wait 5");
        RaceManager race = Object.FindObjectOfType<RaceManager>();
        Assert.NotNull(race);
        Assert.Equal("", Page());
        Assert.Equal(4, Object.FindObjectsOfType<ShipBehavior>().Length);

        Run("wait 240", "press Start", "click SelectTrack", "wait 1");
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // checks that the race was torn down.
        Assert.True(race == null);
        Assert.Empty(Object.FindObjectsOfType<ShipBehavior>());
        Assert.Equal("TrackSelection", Page());

        Run("press UISubmit", "wait 5", "press Start", "click MainMenu", "wait 1");
        Assert.Null(Object.FindObjectOfType<RaceManager>());
        Assert.Equal("StartPage", Page());
        AssertNoProblems();
    }

    [Fact]
    public void AFinishedRaceLeadsOnToPilotSelectionWithTheRecordSaved()
    {
        Scenes.Load("main");
        // The Previous clicks lower the lap and CPU settings before the race starts.
        Run("wait 1", "click Play", "click QuickRace", "press Join joy0", "press UISubmit joy0",
            "click LapsPrevious", "click LapsPrevious", "click CPUsPrevious", "click CPUsPrevious", "click CPUsPrevious",
            "press UISubmit joy0", "press UISubmit joy0", "wait 5");
        ShipBehavior ship = Object.FindObjectOfType<ShipBehavior>();
        GameObjectTracker tracker = Object.FindObjectOfType<GameObjectTracker>();
        // Accelerate stays held for the whole loop, while Steer updates the turn axis and respawn
        // every frame.
        InputDevices.SetButton(ControllerType.Joystick, 0, RewiredActions.Accelerate, true);
        for (int frame = 0; frame < 6000 && !ship.Finished; ++frame)
        {
            Steer(tracker, ship, 0);
            EngineLoop.Step();
        }
        Assert.True(ship.Finished);

        Run("wait 60", "press Start joy0", "wait 1");
        Assert.Null(Object.FindObjectOfType<RaceManager>());
        Assert.Equal("PilotSelection", Page());
        PlayerProfile profile = Object.FindObjectOfType<PlayerProfileManager>().PlayerProfile;
        Assert.Equal(SaveFileObject.EResultCode.Success, Object.FindObjectOfType<PlayerProfileManager>().LoadPlayerProfile());
        bool lap = false, race = false, speed = false;
        // The worst possible times and a zero speed beat no stored record, so all three flags
        // staying false shows the oval's records exist.
        profile.SubmitRaceRecords("oval", float.MaxValue, float.MaxValue, 0, ref lap, ref race, ref speed);
        Assert.False(lap || race || speed);
        AssertNoProblems();
    }
}
