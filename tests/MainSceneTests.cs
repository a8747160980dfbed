using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The main start as a player runs it: the host's splash and main scenes driven with typed
/// commands, SceneDirector joining the menus, the race and the profile.
/// </summary>
public class MainSceneTests : EngineFixture
{
    private readonly StringWriter m_output = new StringWriter();

    public MainSceneTests()
    {
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        InputSetup.Configure(0);
        ShipAnimator.ClearCollisionSparksPool();
    }

    private void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            HostConsole.Execute(line, m_output);
        }
    }

    private static string Page()
    {
        MainMenuManager menu = Object.FindObjectOfType<MainMenuManager>();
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
        Assert.True(race == null);
        Assert.Empty(Object.FindObjectsOfType<ShipBehavior>());
        Assert.Equal("TrackSelection", Page());

        Run("press UISubmit", "wait 5", "press Start", "click MainMenu", "wait 1");
        Assert.Null(Object.FindObjectOfType<RaceManager>());
        Assert.Equal("StartPage", Page());
        AssertNoProblems();
    }
}
