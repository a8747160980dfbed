using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The race's prefabs as the main scene holds them: the RaceManager (RaceAudio comes with it)
/// and the pause menu it shows.
/// </summary>
public static class RacePrefabs
{
    /// <summary>
    /// RaceManager template: one ship prefab per ship definition (indexed as the pilot selection
    /// picks them), the tracker, camera manager, HUD, HUD canvas and pause menu templates. The
    /// RaceAudio clips stay empty (its music sources take a null clip, its effects are skipped).
    /// </summary>
    public static RaceManager CreateRaceManagerPrefab()
    {
        RaceManager raceManager = GameObject.CreatePrefab("RaceManager").AddComponent<RaceManager>();
        ShipBehavior[] ships = new ShipBehavior[ShipPrefabs.DefinitionCount];
        for (int i = 0; i < ships.Length; ++i)
        {
            ships[i] = ShipPrefabs.CreateShipPrefab(i);
        }
        Fields.Set(raceManager, "m_shipPrefabs", ships);
        Fields.Set(raceManager, "m_objectTrackerPrefab", ShipPrefabs.CreateTrackerPrefab());
        Fields.Set(raceManager, "m_cameraManagerPrefab", ShipPrefabs.CreateCameraManagerPrefab());
        Fields.Set(raceManager, "m_hudPrefab", ShipPrefabs.CreateHUDPrefab());
        Fields.Set(raceManager, "m_hudCanvasPrefab", ShipPrefabs.CreateCanvasPrefab());
        Fields.Set(raceManager, "m_pauseMenuPrefab", CreatePauseMenuPrefab());
        return raceManager;
    }

    /// <summary>
    /// PauseMenu template: a panel of labelled buttons, Continue first (the one selected when the
    /// menu opens), each calling its PauseMenu handler.
    /// </summary>
    private static PauseMenu CreatePauseMenuPrefab()
    {
        GameObject root = GameObject.CreatePrefab("PauseMenu");
        root.AddComponent<RectTransform>();
        PauseMenu pauseMenu = root.AddComponent<PauseMenu>();
        GameObject panel = new GameObject("Panel");
        panel.AddComponent<RectTransform>();
        panel.transform.SetParent(root.transform, false);

        AddButton(panel, pauseMenu, "Continue", "CONTINUE", "OnContinuePressed");
        AddButton(panel, pauseMenu, "Restart", "RESTART", "OnRestartPressed");
        pauseMenu.m_selectTrackButton = AddButton(panel, pauseMenu, "SelectTrack", "SELECT TRACK", "OnSelectTrackPressed");
        pauseMenu.m_backToEditorButton = AddButton(panel, pauseMenu, "BackToEditor", "BACK TO EDITOR", "OnEditorPressed");
        AddButton(panel, pauseMenu, "MainMenu", "MAIN MENU", "OnMainMenuPressed");
        pauseMenu.m_marketingModeButton = AddButton(panel, pauseMenu, "MarketingMode", "ENABLE MARKETING MODE", "OnMarketingModePressed");
        pauseMenu.m_marketingModeText = pauseMenu.m_marketingModeButton.GetComponentInChildren<Text>();
        Fields.Set(pauseMenu, "m_pauseMenuPanel", panel);
        return pauseMenu;
    }

    private static Button AddButton(GameObject panel, PauseMenu pauseMenu, string name, string label, string handler)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(panel.transform, false);
        Button button = go.AddComponent<Button>();
        button.onClick.AddPersistentListener(pauseMenu, handler);

        GameObject text = new GameObject("Text");
        text.transform.SetParent(go.transform, false);
        text.AddComponent<Text>().text = label;
        return button;
    }
}
