/*
 * These tests build the main menu, the UiManager dialogs and the splash scene on an engine
 * fixture, then drive them with simulated keyboard, joystick and mouse input. They step the engine
 * loop frame by frame and check the active pages, labels, selection and the callbacks each screen
 * fires. ShowMainMenu points OnStartEditor and OnPlayTrack at a counter and a list, so a test can
 * check what the menu would have handed on without starting a race or the editor. Every input
 * helper ends with at least one frame step, so the menu has reacted before the next assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The main menu as SceneDirector shows it (host MenuPrefabs, callbacks recorded), the dialogs of
/// UiManager and the splash scene, driven by input as a player would.
/// </summary>
public class MenuTests : EngineFixture
{
    /// <summary>
    /// Holds the condition text of every engine log message from construction to Dispose; tests
    /// look in it for the player-limit warning and for the quit and URL-opening lines.
    /// </summary>
    private readonly List<string> m_logs = new List<string>();
    /// <summary>
    /// One entry per OnPlayTrack call, in argument order; the ships are stored with ToArray so the
    /// whole record compares equal to the int[] literals the tests expect.
    /// </summary>
    private readonly List<object[]> m_played = new List<object[]>();
    private int m_editorStarts;
    private MainMenuManager m_menu;
    private AssetBundle m_bundle;
    private TrackManager m_trackManager;

    public MenuTests()
    {
        // The handler is subscribed before any setup runs, so messages logged while the fixture
        // builds objects are captured too.
        Application.logMessageReceived += OnLog;
        InputSetup.Configure(2);
        Input.Reset();
    }

    /// <summary>
    /// The scene loader hook is cleared before base.Dispose. The log handler is removed only
    /// afterwards, so teardown messages are still recorded. Last, the test fails if any fixture
    /// problem starts with "Exception".
    /// </summary>
    public override void Dispose()
    {
        SceneManager.SceneLoader = null;
        base.Dispose();
        Application.logMessageReceived -= OnLog;
        Assert.DoesNotContain(Problems, problem => problem.StartsWith("Exception"));
    }

    /// <summary>
    /// Only the message text is kept; the stack trace and log type are dropped, so assertions
    /// compare messages exactly.
    /// </summary>
    private void OnLog(string condition, string stackTrace, LogType type)
    {
        m_logs.Add(condition);
    }

    // ---- the main menu ----

    /// <summary>The menu with the EventSystem, a TrackManager and the shipped default-tracks bundle, shown as SceneDirector.ShowMainMenu does.</summary>
    private void ShowMainMenu(bool enableEditor = true)
    {
        // The EventSystem comes first because menu selection, clicks and Select all go through
        // EventSystem.current.
        MenuPrefabs.CreateEventSystem();
        m_trackManager = TrackPrefabs.CreateTrackManager();
        // The asset bundle that ships with the game; Assert.NotNull stops the test here if the
        // file is absent, instead of failing later in track listing.
        m_bundle = AssetBundle.LoadFromFile(Path.Combine(TrackPrefabs.StreamingAssetsPath, TrackPrefabs.DefaultTracksBundleName));
        Assert.NotNull(m_bundle);
        m_menu = MenuPrefabs.CreateMainMenuManager();
        // Starting the editor only bumps a counter, so a test can count calls without leaving the
        // menu.
        m_menu.OnStartEditor = () => m_editorStarts++;
        m_menu.OnPlayTrack = (name, bundle, ships, laps, cpus, difficulty, ghost, trackSelection) =>
            m_played.Add(new object[] { name, bundle, ships.ToArray(), laps, cpus, difficulty, ghost, trackSelection });
        m_menu.DefaultTracksBundle = m_bundle;
        m_menu.TrackManager = m_trackManager;
        m_menu.EnableEditor = enableEditor;
        // The menu is activated only after its callbacks, bundle, track manager and editor flag
        // are assigned. The step after DisplayStartPage lets one frame run before the first
        // assertion.
        m_menu.gameObject.SetActive(true);
        m_menu.DisplayStartPage();
        EngineLoop.Step();
    }

    /// <summary>The active page(s) of the menu.</summary>
    private string Page()
    {
        // Joins the names of the menu's direct children that are active themselves, in hierarchy
        // order. The result is "" when no page is shown (as after Create) and comma-separated if
        // two pages overlap.
        return string.Join(",", m_menu.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
    }

    private GameObject Find(string path)
    {
        // The path is relative to the menu root; if nothing matches, the call fails with an
        // exception rather than returning null.
        return m_menu.transform.Find(path).gameObject;
    }

    private string Label(string path)
    {
        return Find(path).GetComponent<Text>().text;
    }

    private string[] ListedTracks()
    {
        // Row names in hierarchy order; tests compare them with ListTrackNames, so rows carry the
        // track names.
        return Find("TrackSelection/ScrollView/List").transform.Cast<Transform>().Select(t => t.name).ToArray();
    }

    /// <summary>Down one frame, up the next.</summary>
    private static void Press(int action, ControllerType type = ControllerType.Keyboard, int id = 0)
    {
        // The button is down for one frame and up the next, so actions triggered on press and
        // actions triggered on release both fire within one call.
        Hold(action, true, type, id);
        Hold(action, false, type, id);
    }

    private static void Hold(int action, bool down, ControllerType type = ControllerType.Keyboard, int id = 0)
    {
        InputDevices.SetButton(type, id, action, down);
        EngineLoop.Step();
    }

    /// <summary>A keyboard axis pushed one way (1 or -1) one frame and back to 0 the next, the given number of times.</summary>
    private static void PressAxis(int action, float direction, int times)
    {
        // Each push takes two frames, and returning to 0 makes every iteration count as a separate
        // move; times = 8 gives eight moves over sixteen frames.
        for (int i = 0; i < times; i++)
        {
            InputDevices.SetAxis(ControllerType.Keyboard, 0, action, direction);
            EngineLoop.Step();
            InputDevices.SetAxis(ControllerType.Keyboard, 0, action, 0f);
            EngineLoop.Step();
        }
    }

    private static void Click(string name)
    {
        // Marking the mouse active first makes the menu see mouse input. The test at 351 shows
        // that this clears the selection. GameObject.Find searches the whole scene for an active
        // object, so the name must be unique among active objects.
        InputDevices.MarkActive(ControllerType.Mouse);
        EventSystem.current.Click(GameObject.Find(name));
        EngineLoop.Step();
    }

    private static void Select(string name)
    {
        // The selection is set directly, without any device becoming active, and one frame is
        // stepped so the page sees the change.
        EventSystem.current.SetSelectedGameObject(GameObject.Find(name));
        EngineLoop.Step();
    }

    /// <summary>Start page -> game mode -> pilot selection, where the keyboard has joined as player 1.</summary>
    private void ToPilotSelection(string gameMode)
    {
        // The first submit leaves the start page; then the mode is selected and submitted with the
        // keyboard, which makes it player 1.
        Press(RewiredActions.UISubmit);
        Select(gameMode);
        Press(RewiredActions.UISubmit);
        EngineLoop.Step();
    }

    /// <summary>
    /// The expected record follows from the defaults shown in RandomTrackPlaysABundledTrackAtOnce
    /// (3 laps, 3 CPUs, difficulty 1). One click each gives laps 3+1=4, CPUs 3-1=2 and difficulty
    /// 1+1=2. The ships are {0, 1}: player 1 keeps Comet and player 2 switched to Arrow.
    /// </summary>
    [Fact]
    public void QuickRaceTakesTwoPilotsThroughCustomizationAndTrackSelectionToPlayTrack()
    {
        ShowMainMenu();
        Assert.Equal("StartPage", Page());
        ToPilotSelection("QuickRace");
        Assert.Equal("PilotSelection", Page());
        Assert.Equal("Player 1", Label("PilotSelection/Player1/Title"));

        // Joystick 0 joins as the second player while the keyboard stays player 1.
        Press(RewiredActions.Join, ControllerType.Joystick, 0);
        Assert.Equal("Player 2", Label("PilotSelection/Player2/Title"));
        Press(RewiredActions.ChangeShip, ControllerType.Joystick, 0);
        Assert.Equal("Arrow", Label("PilotSelection/Player2/ShipSelection/ShipName"));
        Press(RewiredActions.UISubmit, ControllerType.Joystick, 0);
        Assert.True(Find("PilotSelection/Player2/Ready").activeSelf);
        // Player 2 is ready, and the keyboard submit moves on to race customization.
        Press(RewiredActions.UISubmit);

        Assert.Equal("RaceCustomization", Page());
        Click("LapsNext");
        Click("CPUsPrevious");
        Click("DifficultyNext");
        Assert.Equal("4", Label("RaceCustomization/Laps/LapsValue/Text"));
        Press(RewiredActions.UISubmit);

        Assert.Equal("TrackSelection", Page());
        string[] bundled = m_trackManager.ListTrackNames(m_bundle);
        Assert.Equal(bundled, ListedTracks());
        Select(bundled[1]);
        // A joined pad's submit is enough to start the chosen track, here the second bundled one.
        Press(RewiredActions.UISubmit, ControllerType.Joystick, 0);
        object[] played = Assert.Single(m_played);
        Assert.Equal(new object[] { bundled[1], m_bundle, new[] { 0, 1 }, 4, 2, 2, false, true }, played);
    }

    /// <summary>
    /// Time attack allows a single pilot. The expected record has 3 laps, 0 CPUs, difficulty 0,
    /// ghost on and track selection on.
    /// </summary>
    [Fact]
    public void TimeAttackTakesOnePilotToTrackSelectionWithGhostAndThreeLaps()
    {
        ShowMainMenu();
        Press(RewiredActions.UISubmit);
        Click("TimeAttack");
        Assert.Equal("PilotSelection", Page());
        Assert.False(Find("PilotSelection/Player2").activeSelf);

        // Neither the keyboard, already player 1, nor a pad can join, and the refusal is logged.
        Press(RewiredActions.Join);
        Press(RewiredActions.Join, ControllerType.Joystick, 0);
        Assert.Contains("Max player limit already reached!", m_logs);
        Press(RewiredActions.UISubmit);
        Assert.Equal("TrackSelection", Page());

        // Cancel on track selection returns straight to pilot selection in this mode. The two
        // submits that follow go back to track selection and play its first listed track.
        Press(RewiredActions.UICancel);
        Assert.Equal("PilotSelection", Page());
        EngineLoop.Step();
        Press(RewiredActions.UISubmit);
        Press(RewiredActions.UISubmit);
        object[] played = Assert.Single(m_played);
        Assert.Equal(new object[] { m_trackManager.ListTrackNames(m_bundle)[0], m_bundle, new[] { 0 }, 3, 0, 0, true, true }, played);
    }

    [Fact]
    public void StartPageOffersCreateOnlyWithTheEditorAndOpensItsLinks()
    {
        ShowMainMenu(false);
        // With the editor disabled, the Create entry on the start page is inactive.
        Assert.False(Find("StartPage/Create").activeSelf);
        Click("Exit");
        Click("Feedback");
        Click("Website");
        // Quit and the two link openings show up in the log in click order; the addresses are
        // compared literally.
        Assert.Equal(new[] { "Application.Quit", "OpenURL: https://example.com/feedback", "OpenURL: https://example.com" }, m_logs.ToArray());

        m_menu.EnableEditor = true;
        Click("Create");
        Assert.Equal(1, m_editorStarts);
        // Starting the editor calls back once and leaves no menu page active.
        Assert.Equal("", Page());
    }

    [Fact]
    public void ChampionshipStaysAndCancelStepsBackPageByPage()
    {
        ShowMainMenu();
        Press(RewiredActions.UISubmit);
        // Championship does not leave game mode selection.
        Click("Championship");
        Assert.Equal("GameModeSelection", Page());

        Select("QuickRace");
        Press(RewiredActions.UISubmit);
        EngineLoop.Step();
        Press(RewiredActions.UISubmit);
        Press(RewiredActions.UISubmit);
        Assert.Equal("TrackSelection", Page());
        // From track selection, each cancel steps back one page, with an extra frame after each,
        // down to the start page, and nothing is played on the way.
        foreach (string page in new[] { "RaceCustomization", "PilotSelection", "GameModeSelection", "StartPage" })
        {
            Press(RewiredActions.UICancel);
            EngineLoop.Step();
            Assert.Equal(page, Page());
        }
        Assert.Empty(m_played);
    }

    [Fact]
    public void PilotsStepThroughShipsWithNameIconAndGauges()
    {
        ShowMainMenu();
        ToPilotSelection("QuickRace");
        ShipDefinitionList ships = MenuPrefabs.CreateShipDefinitions();
        Assert.Equal("Comet", Label("PilotSelection/Player1/ShipSelection/ShipName"));
        Assert.Equal(ships[0].speed, LitDots("Player1/ShipSelection/Speed"));

        Press(RewiredActions.ChangeShip);
        Assert.Equal("Arrow", Label("PilotSelection/Player1/ShipSelection/ShipName"));
        Assert.Equal(new[] { ships[1].speed, ships[1].accel, ships[1].body, ships[1].grip },
            new[] { "Speed", "Accel", "Body", "Grip" }.Select(g => LitDots("Player1/ShipSelection/" + g)).ToArray());
        Sprite icon = Find("PilotSelection/Player1/ShipSelection/ShipIcon").GetComponent<Image>().sprite;

        // The positive direction of 10 steps on (and stays after release), the negative one back.
        Press(RewiredActions.ChangeShip);
        Assert.Equal("Viper", Label("PilotSelection/Player1/ShipSelection/ShipName"));
        Assert.NotSame(icon, Find("PilotSelection/Player1/ShipSelection/ShipIcon").GetComponent<Image>().sprite);
        // A negative push on the ship axis steps one ship back, from Viper to Arrow.
        PressAxis(RewiredActions.ChangeShip, -1f, 1);
        Assert.Equal("Arrow", Label("PilotSelection/Player1/ShipSelection/ShipName"));

        Press(RewiredActions.UISubmit);
        Press(RewiredActions.UISubmit);
        Press(RewiredActions.UISubmit);
        // Three submits: player 1 ready, race customization, track selection.
        Assert.Equal(new[] { 1 }, (int[])Assert.Single(m_played)[2]);
    }

    /// <summary>
    /// Counts the dots under a gauge whose Image shows the dot's private on-sprite, read through
    /// Fields.Get; a lit dot is one whose sprite is that same object.
    /// </summary>
    private int LitDots(string gauge)
    {
        return Find("PilotSelection/" + gauge).GetComponentsInChildren<MenuDot>()
            .Count(dot => dot.GetComponent<Image>().sprite == (Sprite)Fields.Get(dot, "m_onSprite"));
    }

    [Fact]
    public void ReadyIsTakenBackByCancelAndCancelWithNobodyReadyLeaves()
    {
        ShowMainMenu();
        ToPilotSelection("QuickRace");
        Press(RewiredActions.Join, ControllerType.Joystick, 0);
        Press(RewiredActions.UISubmit, ControllerType.Joystick, 0);
        Assert.True(Find("PilotSelection/Player2/Ready").activeSelf);

        // Cancel from the pad that is ready takes back only its ready state: the ship selection
        // shows again and the page stays.
        Press(RewiredActions.UICancel, ControllerType.Joystick, 0);
        Assert.Equal("PilotSelection", Page());
        Assert.True(Find("PilotSelection/Player2/ShipSelection").activeSelf);

        // With nobody ready, the keyboard's cancel leaves pilot selection.
        Press(RewiredActions.UICancel);
        Assert.Equal("GameModeSelection", Page());
    }

    [Fact]
    public void UnpluggingAPadFreesItsPanelAndPlayerOnesPadGoesBack()
    {
        ShowMainMenu();
        Press(RewiredActions.UISubmit);
        Select("QuickRace");
        InputDevices.SetButton(ControllerType.Keyboard, 0, RewiredActions.UISubmit, true);
        InputDevices.MarkActive(ControllerType.Joystick, 0);
        EngineLoop.Step();
        Hold(RewiredActions.UISubmit, false);
        Assert.Equal("Player 1", Label("PilotSelection/Player1/Title"));
        Press(RewiredActions.Join, ControllerType.Joystick, 1);
        Assert.True(Find("PilotSelection/Player2/ShipSelection").activeSelf);

        // Unplugging the second player's pad frees panel 2 (back to its PressStart prompt) but
        // keeps the page.
        InputDevices.DisconnectJoystick(1);
        EngineLoop.Step();
        Assert.Equal("PilotSelection", Page());
        Assert.True(Find("PilotSelection/Player2/PressStart").activeSelf);

        InputDevices.DisconnectJoystick(0);
        EngineLoop.Step();
        Assert.Equal("GameModeSelection", Page());
    }

    /// <summary>
    /// Keyboard is player 1, pad 0 player 2 and pad 1 player 3 with ship 1. Pad 0 is unplugged and
    /// plugged in again, rejoins in the freed panel 2 and steps twice to ship 2. The record
    /// therefore lists ships by panel: {0, 2, 1}.
    /// </summary>
    [Fact]
    public void APadJoiningAfterAMiddlePlayersPadIsUnpluggedTakesTheFreedPanel()
    {
        ShowMainMenu();
        ToPilotSelection("QuickRace");
        Press(RewiredActions.Join, ControllerType.Joystick, 0);
        Press(RewiredActions.Join, ControllerType.Joystick, 1);
        Press(RewiredActions.ChangeShip, ControllerType.Joystick, 1);

        InputDevices.DisconnectJoystick(0);
        EngineLoop.Step();
        Assert.True(Find("PilotSelection/Player2/PressStart").activeSelf);
        InputDevices.ConnectJoystick();
        EngineLoop.Step();
        Press(RewiredActions.Join, ControllerType.Joystick, 0);
        Assert.True(Find("PilotSelection/Player2/ShipSelection").activeSelf);
        Press(RewiredActions.ChangeShip, ControllerType.Joystick, 0);
        Press(RewiredActions.ChangeShip, ControllerType.Joystick, 0);

        // Both pads ready up. The keyboard's three submits then leave pilot selection, race
        // customization and track selection.
        Press(RewiredActions.UISubmit, ControllerType.Joystick, 0);
        Press(RewiredActions.UISubmit, ControllerType.Joystick, 1);
        Press(RewiredActions.UISubmit);
        Press(RewiredActions.UISubmit);
        Press(RewiredActions.UISubmit);
        Assert.Equal(new[] { 0, 2, 1 }, (int[])Assert.Single(m_played)[2]);
    }

    [Fact]
    public void StartPageHandsAPadPluggedInWithAnotherIdToTheSystemPlayer()
    {
        ShowMainMenu();
        InputDevices.DisconnectJoystick(0);
        // A pad arriving with id 2 while the start page shows ends up among the system player's
        // controllers.
        InputDevices.ConnectJoystick(null, 2);
        EngineLoop.Step();
        Assert.True(SystemPlayer.controllers.ContainsController(ControllerType.Joystick, 2));
    }

    [Fact]
    public void APageIgnoringTheKeyboardStillSwitchesToTheMouseAfterAKeyPress()
    {
        ShowMainMenu();
        // Sets the private flag on the game mode page's input handler through reflection.
        Fields.Set(Find("GameModeSelection").GetComponent<MenuInputHandler>(), "m_ignoreKeyboard", true);
        Press(RewiredActions.UISubmit);
        // A keyboard submit still opens game mode selection, with TimeAttack selected.
        Assert.Equal("TimeAttack", EventSystem.current.currentSelectedGameObject.name);

        InputDevices.MarkActive(ControllerType.Mouse);
        EngineLoop.Step();
        // When the mouse becomes active, the selection is cleared even on a page ignoring the
        // keyboard.
        Assert.Null(EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void RandomTrackPlaysABundledTrackAtOnce()
    {
        ShowMainMenu();
        ToPilotSelection("QuickRace");
        Press(RewiredActions.UISubmit);
        // The random-track button on race customization plays a bundled track at once with the
        // defaults: 3 laps, 3 CPUs, difficulty 1, no ghost. The page stays on race customization.
        Click("RandomTrackNext");
        Press(RewiredActions.UISubmit);

        object[] played = Assert.Single(m_played);
        Assert.Contains((string)played[0], m_trackManager.ListTrackNames(m_bundle));
        Assert.Same(m_bundle, played[1]);
        Assert.Equal(new object[] { new[] { 0 }, 3, 3, 1, false, true }, played.Skip(2).ToArray());
        Assert.Equal("RaceCustomization", Page());
    }

    [Fact]
    public void UserTabListsSavedTracksAndPlaysThemFromTheSaveFolder()
    {
        ShowMainMenu();
        // The save writes a user track that the user tab should list.
        Assert.Equal(SaveFileObject.EResultCode.Success, m_trackManager.SaveTrack("MyOval"));
        ToPilotSelection("TimeAttack");
        Press(RewiredActions.UISubmit);
        Assert.Equal(m_trackManager.ListTrackNames(m_bundle), ListedTracks());

        // The next tab lists only saved tracks. Playing one passes a null bundle, so it is loaded
        // from the save folder; the previous tab brings back the bundled list.
        Press(RewiredActions.UITabNext);
        Assert.Equal(new[] { "MyOval" }, ListedTracks());
        Press(RewiredActions.UISubmit);
        object[] played = Assert.Single(m_played);
        Assert.Equal("MyOval", played[0]);
        Assert.Null(played[1]);

        Press(RewiredActions.UITabPrevious);
        Assert.Equal(m_trackManager.ListTrackNames(m_bundle), ListedTracks());
    }

    [Fact]
    public void TheMenusDownActionScrollsTheTrackListToKeepTheSelectionInView()
    {
        ShowMainMenu();
        // Twelve user tracks, Track00 to Track11, so the list is taller than its view.
        for (int i = 0; i < 12; i++)
        {
            m_trackManager.SaveTrack("Track" + i.ToString("00"));
        }
        ToPilotSelection("TimeAttack");
        Press(RewiredActions.UISubmit);
        Press(RewiredActions.UITabNext);
        RectTransform list = Find("TrackSelection/ScrollView/List").GetComponent<RectTransform>();

        // 8 rows of 40 + 10 fit the 400 high view: the 9th row scrolls the list by one row.
        PressAxis(GamepadActions.MenuMoveVertical, -1f, 8);
        Assert.Equal(ListedTracks()[8], EventSystem.current.currentSelectedGameObject.name);
        // Eight moves down from row 0 select row 8, the ninth row. The list scrolls by one row of
        // 40 + 10 = 50.
        Assert.Equal(50f, list.anchoredPosition.y);
        PressAxis(GamepadActions.MenuMoveVertical, -1f, 3);
        // Three more moves select row 11. The list then scrolls by the rows beyond the eight that
        // fit: (11 + 1 - 8) × 50 = 200.
        Assert.Equal((11 + 1 - 8) * 50f, list.anchoredPosition.y);
        PressAxis(GamepadActions.MenuMoveVertical, 1f, 8);
        Assert.Equal(ListedTracks()[3], EventSystem.current.currentSelectedGameObject.name);
        // Eight moves up reach row 3. The list scrolls so that row is at the top: 3 × 50 = 150.
        Assert.Equal(3 * 50f, list.anchoredPosition.y);
    }

    // ---- the dialogs ----

    private static Player SystemPlayer
    {
        // The dialogs in these tests are opened for the system player.
        get { return ReInput.players.GetSystemPlayer(); }
    }

    [Fact]
    public void MessageBoxCallsBackTheAnswerOfKeyActionOrClick()
    {
        MenuPrefabs.CreateEventSystem();
        UiManager ui = MenuPrefabs.CreateUiManager();
        List<string> answers = new List<string>();
        EngineLoop.Step();

        MessageBox box = UiManager.Instance.ShowMessageBox(SystemPlayer, "Sure?", MessageBox.EButtonMode.YesNo, MessageBox.EMessageType.Warning, () => answers.Add("yes"), () => answers.Add("no"));
        EngineLoop.Step();
        Assert.Equal("Sure?", box.transform.Find("Panel/Text").GetComponent<Text>().text);
        // A YesNo box shows only the Yes and No buttons.
        Assert.Equal(new[] { true, true, false, false }, new[] { "Yes", "No", "Ok", "Cancel" }.Select(b => box.transform.Find("Panel/" + b).gameObject.activeSelf).ToArray());
        Press(RewiredActions.DialogCancel);
        // Dialog cancel on a YesNo box answers "no" and destroys the box; the == null check relies
        // on Unity's equality for destroyed objects.
        Assert.True(box == null);

        UiManager.Instance.ShowMessageBox(SystemPlayer, "Save?", MessageBox.EButtonMode.YesNoCancel, MessageBox.EMessageType.Info, () => answers.Add("yes"), () => answers.Add("no"), () => answers.Add("cancel"));
        EngineLoop.Step();
        // DialogX on a YesNoCancel box answers "no", the second entry.
        Press(RewiredActions.DialogX);

        UiManager.Instance.ShowMessageBox(SystemPlayer, "Done", MessageBox.EButtonMode.Ok, MessageBox.EMessageType.Info, () => answers.Add("ok"));
        EngineLoop.Step();
        // Return on an Ok box answers "ok" through the legacy key input, with no action mapping
        // involved.
        Input.PressKey(KeyCode.Return);
        EngineLoop.Step();

        UiManager.Instance.ShowMessageBox(SystemPlayer, "Sure?", MessageBox.EButtonMode.OkCancel, MessageBox.EMessageType.Error, () => answers.Add("ok"), null, () => answers.Add("cancel"));
        EngineLoop.Step();
        Click("Cancel");
        Assert.Equal(new[] { "no", "no", "ok", "cancel" }, answers.ToArray());
        // Every answered box has been destroyed, none remains in the scene.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<MessageBox>());
    }

    [Fact]
    public void MessageBoxHiddenAndShownAgainInOneFrameStillAnswers()
    {
        MenuPrefabs.CreateEventSystem();
        MenuPrefabs.CreateUiManager();
        List<string> answers = new List<string>();
        EngineLoop.Step();

        MessageBox box = UiManager.Instance.ShowMessageBox(SystemPlayer, "Sure?", MessageBox.EButtonMode.YesNo, MessageBox.EMessageType.Warning, () => answers.Add("yes"), () => answers.Add("no"));
        EngineLoop.Step();
        // The box is deactivated and activated again within one frame before the submit, and it
        // still answers "yes".
        box.gameObject.SetActive(false);
        box.gameObject.SetActive(true);
        EngineLoop.Step();
        Press(RewiredActions.DialogSubmit);
        Assert.Equal(new[] { "yes" }, answers.ToArray());
    }

    [Fact]
    public void ItemListBoxCallsBackWithTheChosenItem()
    {
        MenuPrefabs.CreateEventSystem();
        MenuPrefabs.CreateUiManager();
        EngineLoop.Step();
        List<string> answers = new List<string>();

        // The box starts as null so the callback can capture it before ShowItemListBox returns it;
        // SelectedItem is read only when an answer comes.
        ItemListBox box = null;
        box = UiManager.Instance.ShowItemListBox(SystemPlayer, "Choose", null, () => answers.Add(box.SelectedItem), () => answers.Add("cancel"), new[] { "Oval", "Eight", "Loop" }, "None");
        EngineLoop.Step();
        InputDevices.MarkActive(ControllerType.Mouse);
        // With the mouse active, clicking a row only selects it, and Ok sends the answer.
        EventSystem.current.Click(Row(box, "Eight"));
        Click("Ok");
        Assert.Equal(new[] { "Eight" }, answers.ToArray());

        box = UiManager.Instance.ShowItemListBox(SystemPlayer, "Choose", null, () => answers.Add(box.SelectedItem), () => answers.Add("cancel"), new[] { "Oval", "Eight" }, "None");
        EngineLoop.Step();
        InputDevices.MarkActive(ControllerType.Keyboard);
        EngineLoop.Step();
        // With the keyboard active, clicking a row answers at once, without Ok.
        EventSystem.current.Click(Row(box, "Oval"));
        EngineLoop.Step();
        Assert.Equal(new[] { "Eight", "Oval" }, answers.ToArray());

        box = UiManager.Instance.ShowItemListBox(SystemPlayer, "Choose", null, () => answers.Add(box.SelectedItem), () => answers.Add("cancel"), new string[0], "No tracks found!");
        EngineLoop.Step();
        // An empty item list shows the given placeholder text in the list, and cancel still
        // answers "cancel".
        Assert.Equal("No tracks found!", box.transform.Find("Panel/ScrollView/List").GetComponentInChildren<Text>().text);
        Press(RewiredActions.DialogCancel);
        Assert.Equal(new[] { "Eight", "Oval", "cancel" }, answers.ToArray());
    }

    /// <summary>The list row showing text (rows are all named after the item prefab).</summary>
    private static GameObject Row(ItemListBox box, string text)
    {
        // Picks the first row whose text matches, and fails with an exception if no row shows it.
        return box.GetComponentsInChildren<ItemListButton>().First(row => row.GetComponentInChildren<Text>().text == text).gameObject;
    }

    [Fact]
    public void TextInputBoxCallsBackWithTheTypedText()
    {
        MenuPrefabs.CreateEventSystem();
        MenuPrefabs.CreateUiManager();
        EngineLoop.Step();
        List<string> answers = new List<string>();

        TextInputBox box = null;
        box = UiManager.Instance.ShowTextInputBox(SystemPlayer, "Name?", null, () => answers.Add(box.Text), () => answers.Add("cancel"), "My");
        EngineLoop.Step();
        // The typed backspace removes the trailing "x", so the initial "My" becomes "My Oval".
        Input.TypeText(" Ovalx\b");
        EngineLoop.Step();
        Assert.Equal("My Oval", box.transform.Find("Panel/Input").GetComponent<Text>().text);
        Input.PressKey(KeyCode.Return);
        EngineLoop.Step();

        // Without an initial text, cancel answers "cancel" and destroys the box.
        box = UiManager.Instance.ShowTextInputBox(SystemPlayer, "Name?", null, () => answers.Add(box.Text), () => answers.Add("cancel"));
        EngineLoop.Step();
        Press(RewiredActions.DialogCancel);
        Assert.Equal(new[] { "My Oval", "cancel" }, answers.ToArray());
        Assert.True(box == null);
    }

    // ---- the splash screen ----

    [Fact]
    public void SplashFadesInAndLoadsTheMainSceneOnStart()
    {
        List<string> loaded = new List<string>();
        // Scene loads are recorded by name instead of performed; Dispose clears the hook again.
        SceneManager.SceneLoader = loaded.Add;
        SplashScene.Build();
        EngineLoop.Step();
        Image image = UnityEngine.Object.FindObjectOfType<SplashScreen>().GetComponentInChildren<Image>();
        Assert.Equal(1f, image.canvasRenderer.GetAlpha());

        Press(RewiredActions.Start);
        // Start drives the image alpha from 1 to 0 within the press's two frames. No scene loads
        // yet.
        Assert.Equal(0f, image.canvasRenderer.GetAlpha());
        Assert.Empty(loaded);
        // Within thirty further frames, "main" is loaded once and the splash screen is gone.
        EngineLoop.Step(30);
        Assert.Equal(new[] { "main" }, loaded.ToArray());
        Assert.Null(UnityEngine.Object.FindObjectOfType<SplashScreen>());
    }
}
