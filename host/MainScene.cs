using UnityEngine;

/// <summary>
/// The main scene: what its scene file would hold. SceneDirector reaches the menus, the race and
/// editor prefabs, the track and environment managers and the player profile.
/// </summary>
public static class MainScene
{
    public const string ProfileName = "Player";

    public static SceneDirector Build()
    {
        // Created first so that its Start (which makes the profile) runs before SceneDirector's.
        PlayerProfileManager profileManager = new GameObject("PlayerProfileManager").AddComponent<PlayerProfileManager>();
        Fields.Set(profileManager, "m_playerProfileName", ProfileName);

        MenuPrefabs.CreateEventSystem();
        MenuPrefabs.CreateUiManager();
        MainMenuManager mainMenuManager = MenuPrefabs.CreateMainMenuManager();
        uSkyPro sky = new GameObject("uSkyPro").AddComponent<uSkyPro>();

        SceneDirector director = new GameObject("SceneDirector").AddComponent<SceneDirector>();
        TrackManager trackManager = TrackPrefabs.CreateTrackManager();
        Fields.Set(director, "m_trackManager", trackManager);
        Fields.Set(director, "m_trackEditorPrefab", EditorPrefabs.CreateTrackEditorPrefab());
        Fields.Set(director, "m_raceManagerPrefab", RacePrefabs.CreateRaceManagerPrefab());
        Fields.Set(director, "m_playerProfileManager", profileManager);
        Fields.Set(director, "m_mainMenuManager", mainMenuManager);
        Fields.Set(director, "m_environmentManager", TrackPrefabs.CreateEnvironmentManager(trackManager));
        Fields.Set(director, "m_skyManager", sky);
        Fields.Set(director, "m_defaultTracksBundleName", TrackPrefabs.DefaultTracksBundleName);
        Scenes.State = State;
        return director;
    }

    /// <summary>
    /// The scene's state for the screen: the shown menu page, or the race's ships, or the editor's tool.
    /// </summary>
    private static string State()
    {
        MenuInputHandler page = System.Array.Find(Object.FindObjectsOfType<MenuInputHandler>(), p => p.GetComponentInParent<MainMenuManager>() != null);
        if (page != null)
        {
            return "menu page: " + page.name;
        }
        RaceManager race = Object.FindObjectOfType<RaceManager>();
        if (race != null)
        {
            return "race: " + string.Join(" | ", System.Array.ConvertAll(Object.FindObjectsOfType<ShipBehavior>(), s => s.name + " lap " + s.LapCount + " speed " + s.DisplaySpeed));
        }
        TrackEditor editor = Object.FindObjectOfType<TrackEditor>();
        return editor != null ? EditorPrefabs.Describe(editor) : "";
    }
}
