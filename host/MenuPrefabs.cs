using System;
using System.Collections;
using System.Collections.Generic;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menu, the dialogs and the EventSystem as the main scene holds them. Screen positions
/// are pixels of a 1280 x 720 screen (the stand-in UI has no layout engine).
/// </summary>
public static class MenuPrefabs
{
    /// <summary>The scene's EventSystem (selection, pointer raycasts) and its input module, which moves the selection on the menu's vertical action.</summary>
    public static EventSystem CreateEventSystem()
    {
        GameObject go = new GameObject("EventSystem");
        // The input module moves the selection on the menu's vertical action.
        go.AddComponent<RewiredStandaloneInputModule>().verticalActionId = GamepadActions.MenuMoveVertical;
        return go.AddComponent<EventSystem>();
    }

    /// <summary>
    /// Live MainMenuManager (+ StateEngine, MainMenuAudio) with its five pages, each with a
    /// MenuInputHandler and a MenuNavigation whose submit and cancel listeners carry the flow. Its
    /// Awake shows the start page; SceneDirector sets the callbacks, bundle and TrackManager.
    /// </summary>
    public static MainMenuManager CreateMainMenuManager()
    {
        GameObject root = new GameObject("MainMenu");
        // The root stays inactive while it is built, so MainMenuManager's Awake waits until every
        // page field is set. Awake runs at the SetActive(true) below.
        root.SetActive(false);
        root.AddComponent<Canvas>();
        MainMenuManager manager = root.AddComponent<MainMenuManager>();
        root.AddComponent<MainMenuAudio>();

        // One glyph map and one navigation panel prefab serve all five pages.
        ActionGlyphMap glyphs = CreateGlyphMap();
        MenuNavigationPanel navigationPanel = CreateNavigationPanelPrefab();
        Fields.Set(manager, "m_startPage", CreateStartPage(root, manager, navigationPanel, glyphs));
        Fields.Set(manager, "m_gameModeSelectionPage", CreateGameModePage(root, manager, navigationPanel, glyphs));
        Fields.Set(manager, "m_pilotSelectionPage", CreatePilotPage(root, navigationPanel, glyphs));
        Fields.Set(manager, "m_raceCustomizationPage", CreateRaceCustomizationPage(root, manager, navigationPanel, glyphs));
        Fields.Set(manager, "m_trackSelectionPage", CreateTrackSelectionPage(root, manager, navigationPanel, glyphs));
        root.SetActive(true);
        return manager;
    }

    /// <summary>Live UiManager with its MessageBox, TextInputBox and ItemListBox prefabs.</summary>
    public static UiManager CreateUiManager()
    {
        UiManager uiManager = new GameObject("UiManager").AddComponent<UiManager>();
        Fields.Set(uiManager, "m_messageBoxPrefab", CreateMessageBoxPrefab());
        Fields.Set(uiManager, "m_textInputBoxPrefab", CreateTextInputBoxPrefab());
        Fields.Set(uiManager, "m_itemListBoxPrefab", CreateItemListBoxPrefab());
        return uiManager;
    }

    /// <summary>
    /// The ships the pilot selection offers (speed, accel, body, grip in dots of four), in the
    /// order of ShipPrefabs' definitions (balanced, fast, agile) that RaceManager instantiates.
    /// </summary>
    public static ShipDefinitionList CreateShipDefinitions()
    {
        ShipDefinitionList list = new ShipDefinitionList();
        List<ShipDefinitionList.ShipDefinition> ships = (List<ShipDefinitionList.ShipDefinition>)Fields.Get(list, "m_ships");
        ships.Add(Ship("Comet", 3, 3, 3, 3));
        ships.Add(Ship("Arrow", 4, 2, 2, 2));
        ships.Add(Ship("Viper", 2, 4, 3, 4));
        return list;
    }

    private static ShipDefinitionList.ShipDefinition Ship(string name, int speed, int accel, int body, int grip)
    {
        return new ShipDefinitionList.ShipDefinition { name = name, icon = new Sprite(), speed = speed, accel = accel, body = body, grip = grip };
    }

    // ---- pages ----

    private static MenuStart CreateStartPage(GameObject root, MainMenuManager manager, MenuNavigationPanel navigationPanel, ActionGlyphMap glyphs)
    {
        GameObject page = Page(root, "StartPage");
        MenuStart start = page.AddComponent<MenuStart>();
        // The three main buttons stack at x 640, 60 px apart: 420, 360, 300.
        Button play = AddButton(page, "Play", "PLAY", 640, 420);
        play.onClick.AddPersistentListener(manager, "OnStartPlay");
        Button create = AddButton(page, "Create", "CREATE", 640, 360);
        create.onClick.AddPersistentListener(manager, "OnStartMake");
        AddButton(page, "Exit", "EXIT", 640, 300).onClick.AddPersistentListener(manager, "OnStartExit");
        Button feedback = AddButton(page, "Feedback", "FEEDBACK", 160, 40);
        feedback.onClick.AddPersistentListener(start, "DisplayFeedbackForm");
        AddButton(page, "Website", "WEBSITE", 1120, 40).onClick.AddPersistentListener(start, "DisplayCompanyPage");
        Fields.Set(start, "m_createButton", create);
        Fields.Set(start, "m_feedbackButton", feedback);
        Fields.Set(start, "m_enableFeedback", true);
        Fields.Set(start, "m_feedbackFormUrl", "https://example.com/feedback");
        Fields.Set(start, "m_companyUrl", "https://example.com");
        // The start page's submit calls the same handler as the Play button. It has no title and
        // no cancel, and Play is selected first.
        AddNavigation(page, navigationPanel, glyphs, "", "PLAY", manager, "OnStartPlay", "", null, null, play);
        return start;
    }

    private static MenuGameModeSelection CreateGameModePage(GameObject root, MainMenuManager manager, MenuNavigationPanel navigationPanel, ActionGlyphMap glyphs)
    {
        GameObject page = Page(root, "GameModeSelection");
        MenuGameModeSelection gameMode = page.AddComponent<MenuGameModeSelection>();
        Button timeAttack = AddButton(page, "TimeAttack", "TIME ATTACK", 320, 400);
        Button championship = AddButton(page, "Championship", "CHAMPIONSHIP", 640, 400);
        Button quickRace = AddButton(page, "QuickRace", "QUICK RACE", 960, 400);
        foreach (Button button in new[] { timeAttack, championship, quickRace })
        {
            // All three mode buttons and the navigation's submit call the same OnValidate.
            button.onClick.AddPersistentListener(gameMode, "OnValidate");
        }
        Fields.Set(gameMode, "m_timeAttackSelectable", timeAttack);
        Fields.Set(gameMode, "m_championshipSelectable", championship);
        Fields.Set(gameMode, "m_quickRaceSelectable", quickRace);
        AddNavigation(page, navigationPanel, glyphs, "GAME MODE", "OK", gameMode, "OnValidate", "BACK", manager, "OnGameModeSelectionCancel", timeAttack);
        return gameMode;
    }

    /// <summary>
    /// Four player panels (press start / ship selection / ready, title); the ship selection shows
    /// the ship's name, icon, preview and four dot gauges. Ready and back are the players' own
    /// actions (11, 12), so the navigation only submits (OnValidate completes once all are ready).
    /// </summary>
    private static MenuPilotSelection CreatePilotPage(GameObject root, MenuNavigationPanel navigationPanel, ActionGlyphMap glyphs)
    {
        GameObject page = Page(root, "PilotSelection");
        MenuPilotSelection pilotSelection = page.AddComponent<MenuPilotSelection>();
        ShipDefinitionList ships = CreateShipDefinitions();
        MenuDot dotPrefab = CreateDotPrefab();
        List<MenuPilotSelectionPlayerPanel> panels = new List<MenuPilotSelectionPlayerPanel>();
        for (int i = 0; i < 4; ++i)
        {
            // Four 300-wide panels centred 320 apart: x 160, 480, 800, 1120 across the 1280-wide
            // page.
            GameObject panelObject = Child(page, "Player" + (i + 1), 160 + 320 * i, 380, 300, 500);
            MenuPilotSelectionPlayerPanel panel = panelObject.AddComponent<MenuPilotSelectionPlayerPanel>();
            GameObject pressStart = Child(panelObject, "PressStart", 0, 0, 300, 60);
            AddText(pressStart, "Text", "PRESS START", 0, 0);
            GameObject shipSelection = Child(panelObject, "ShipSelection", 0, 0, 300, 400);
            GameObject readyPanel = Child(panelObject, "Ready", 0, 0, 300, 60);
            AddText(readyPanel, "Text", "READY", 0, 0);
            Text title = AddText(panelObject, "Title", "", 0, 220);

            MenuOptionList_ShipDefinition shipOption = shipSelection.AddComponent<MenuOptionList_ShipDefinition>();
            Fields.Set(shipOption, "m_options", ships);
            Fields.Set(shipOption, "m_loop", true);
            Fields.Set(shipOption, "m_shipNameText", new List<Text> { AddText(shipSelection, "ShipName", "", 0, 160) });
            Fields.Set(shipOption, "m_shipIcon", new List<Image> { AddImage(shipSelection, "ShipIcon", 0, 100, 64, 64) });
            Fields.Set(shipOption, "m_shipPreview", new List<Image> { AddImage(shipSelection, "ShipPreview", 0, 0, 200, 120) });
            string[] gauges = { "Speed", "Accel", "Body", "Grip" };
            for (int g = 0; g < gauges.Length; ++g)
            {
                // Gauge rows step down 30 px from y -80 (-80, -110, -140, -170). Each label sits
                // at x -100, left of its gauge at x 40.
                GameObject gaugeObject = Child(shipSelection, gauges[g], 40, -80 - 30 * g, 160, 20);
                AddText(shipSelection, gauges[g] + "Label", gauges[g].ToUpperInvariant(), -100, -80 - 30 * g);
                MenuDotGauge gauge = gaugeObject.AddComponent<MenuDotGauge>();
                Fields.Set(gauge, "m_dotPrefab", dotPrefab);
                // The field name comes from the gauge name: "Speed" sets m_shipSpeedGauge.
                Fields.Set(shipOption, "m_ship" + gauges[g] + "Gauge", gauge);
            }

            Fields.Set(panel, "m_pressStartPanel", pressStart);
            Fields.Set(panel, "m_shipSelectionPanel", shipSelection);
            Fields.Set(panel, "m_readyPanel", readyPanel);
            Fields.Set(panel, "m_titleText", title);
            Fields.Set(panel, "m_shipOption", shipOption);
            panels.Add(panel);
        }
        Fields.Set(pilotSelection, "m_playerPanel", panels);
        // This page sets no default item and no cancel; only submit is wired.
        AddNavigation(page, navigationPanel, glyphs, "PILOT SELECTION", "READY", pilotSelection, "OnValidate", "", null, null, null);
        return pilotSelection;
    }

    private static MenuRaceCustomization CreateRaceCustomizationPage(GameObject root, MainMenuManager manager, MenuNavigationPanel navigationPanel, ActionGlyphMap glyphs)
    {
        GameObject page = Page(root, "RaceCustomization");
        MenuRaceCustomization race = page.AddComponent<MenuRaceCustomization>();
        // Default indices count pairs, not array slots: laps index 2 is 3 laps, CPUs 3 is 3,
        // difficulty 1 is MEDIUM, random track 0 is NO.
        MenuOptionList_Text laps = AddOptionList(page, "Laps", "LAPS", 500, 2, new object[] { 1, "1", 2, "2", 3, "3", 4, "4", 5, "5" });
        AddOptionList(page, "CPUs", "CPUS", 440, 3, new object[] { 0, "0", 1, "1", 2, "2", 3, "3", 4, "4", 5, "5" });
        AddOptionList(page, "Difficulty", "DIFFICULTY", 380, 1, new object[] { 0, "EASY", 1, "MEDIUM", 2, "HARD" });
        AddOptionList(page, "RandomTrack", "RANDOM TRACK", 320, 0, new object[] { 0, "NO", 1, "YES" });
        Fields.Set(race, "m_lapCountOption", laps);
        // The other rows are found by the names given to AddOptionList, so a renamed row makes
        // Find return null and this line throws.
        Fields.Set(race, "m_numberOfCPUOption", page.transform.Find("CPUs").GetComponent<MenuOptionList_Text>());
        Fields.Set(race, "m_difficultyOption", page.transform.Find("Difficulty").GetComponent<MenuOptionList_Text>());
        Fields.Set(race, "m_randomTrackOption", page.transform.Find("RandomTrack").GetComponent<MenuOptionList_Text>());
        // The path follows AddOptionList's naming: the row "Laps" holds the value button
        // "LapsValue".
        Selectable first = page.transform.Find("Laps/LapsValue").GetComponent<Selectable>();
        AddNavigation(page, navigationPanel, glyphs, "RACE", "OK", race, "OnValidate", "BACK", manager, "OnRaceCustomizationCancel", first);
        return race;
    }

    /// <summary>
    /// Tabs (bundled, user), a scroll view holding the list panel, and the item prefab (Button,
    /// Text, EventTrigger) whose click validates the track it selects.
    /// </summary>
    private static MenuTrackSelection CreateTrackSelectionPage(GameObject root, MainMenuManager manager, MenuNavigationPanel navigationPanel, ActionGlyphMap glyphs)
    {
        GameObject page = Page(root, "TrackSelection");
        MenuTrackSelection trackSelection = page.AddComponent<MenuTrackSelection>();
        // Navigation is added first because the tabs below need its input handler. No default item
        // is given.
        MenuInputHandler inputHandler = AddNavigation(page, navigationPanel, glyphs, "TRACK SELECTION", "PLAY", trackSelection, "OnValidate", "BACK", manager, "OnTrackSelectionCancel", null);

        GameObject scrollView = Child(page, "ScrollView", 640, 330, 600, 400);
        scrollView.AddComponent<ScrollRect>();
        GameObject listPanel = Child(scrollView, "List", 0, 0, 600, 400);
        listPanel.AddComponent<VerticalLayoutGroup>().spacing = 10f;

        GameObject item = GameObject.CreatePrefab("TrackItem");
        item.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(560, 40);
        Button itemButton = item.AddComponent<Button>();
        item.AddComponent<EventTrigger>();
        AddText(item, "Text", "", 0, 0);
        itemButton.onClick.AddPersistentListener(trackSelection, "OnValidate");

        GameObject tabsObject = Child(page, "Tabs", 640, 570, 600, 50);
        MenuTabs tabs = tabsObject.AddComponent<MenuTabs>();
        // TabButton is a non-public nested type, so it is made by reflection. The list is built as
        // List<TabButton> so it fits the m_tabs field's type.
        Type tabType = typeof(MenuTabs).GetNestedType("TabButton", System.Reflection.BindingFlags.NonPublic);
        IList tabList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(tabType));
        string[] tabNames = { "Bundled", "User" };
        string[] tabHandlers = { "OnBundledTracks", "OnUserTracks" };
        for (int i = 0; i < tabNames.Length; ++i)
        {
            Button tabButton = AddButton(tabsObject, tabNames[i], tabNames[i].ToUpperInvariant() + " TRACKS", -150 + 300 * i, 0);
            // The tab's index goes with the listener: 0 selects bundled tracks, 1 user tracks.
            tabButton.onClick.AddPersistentListener(tabs, "SelectTab", i);
            Button.ButtonClickedEvent onSelect = new Button.ButtonClickedEvent();
            onSelect.AddPersistentListener(trackSelection, tabHandlers[i]);
            object tab = Activator.CreateInstance(tabType);
            Fields.Set(tab, "selectable", tabButton);
            Fields.Set(tab, "onSelect", onSelect);
            tabList.Add(tab);
        }
        Fields.Set(tabs, "m_tabs", tabList);
        Fields.Set(tabs, "m_menuInputHandler", inputHandler);
        Fields.Set(tabs, "m_actionGlyphMapAsset", glyphs);
        Fields.Set(tabs, "m_previousIcon", AddImage(tabsObject, "PreviousIcon", -320, 0, 32, 32));
        Fields.Set(tabs, "m_nextIcon", AddImage(tabsObject, "NextIcon", 320, 0, 32, 32));

        Fields.Set(trackSelection, "m_itemPrefab", itemButton);
        Fields.Set(trackSelection, "m_listPanel", listPanel);
        Fields.Set(trackSelection, "m_scrollView", scrollView.GetComponent<ScrollRect>());
        Fields.Set(trackSelection, "m_menuTabs", tabs);
        return trackSelection;
    }

    /// <summary>
    /// One option row: label, value (the row's selectable) and previous / next buttons wired to the
    /// list. options holds value, text pairs.
    /// </summary>
    private static MenuOptionList_Text AddOptionList(GameObject page, string name, string label, float y, int defaultIndex, object[] options)
    {
        GameObject row = Child(page, name, 640, y, 600, 50);
        MenuOptionList_Text optionList = row.AddComponent<MenuOptionList_Text>();
        AddText(row, "Label", label, -200, 0);
        // The value button, centred at x 100 and 200 wide, spans 0 to 200. The arrows sit just
        // outside that span, at -20 and 220.
        Button value = AddButton(row, name + "Value", "", 100, 0);
        AddButton(row, name + "Previous", "<", -20, 0).onClick.AddPersistentListener(optionList, "Previous");
        AddButton(row, name + "Next", ">", 220, 0).onClick.AddPersistentListener(optionList, "Next");

        Type optionType = typeof(MenuOptionList_Text).GetNestedType("Option", System.Reflection.BindingFlags.NonPublic);
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(optionType));
        // options is read in value, text pairs, so an odd length throws at options[i + 1].
        for (int i = 0; i < options.Length; i += 2)
        {
            object option = Activator.CreateInstance(optionType);
            Fields.Set(option, "value", options[i]);
            Fields.Set(option, "text", options[i + 1]);
            list.Add(option);
        }
        Fields.Set(optionList, "m_options", list);
        Fields.Set(optionList, "m_defaultOptionIndex", defaultIndex);
        // Including inactive children, this takes the value button's own label.
        Fields.Set(optionList, "m_valueText", value.GetComponentInChildren<Text>(true));
        Fields.Set(optionList, "m_selectableItem", value);
        return optionList;
    }

    /// <summary>
    /// The page's MenuInputHandler (default item) and MenuNavigation: the shared panel prefab and
    /// glyph map, texts, and persistent submit / cancel listeners (none: that button is hidden).
    /// </summary>
    private static MenuInputHandler AddNavigation(GameObject page, MenuNavigationPanel navigationPanel, ActionGlyphMap glyphs, string title,
        string submitText, UnityEngine.Object submitTarget, string submitMethod, string cancelText, UnityEngine.Object cancelTarget, string cancelMethod, Selectable defaultItem)
    {
        MenuInputHandler inputHandler = page.AddComponent<MenuInputHandler>();
        Fields.Set(inputHandler, "m_defaultItem", defaultItem);
        MenuNavigation navigation = page.AddComponent<MenuNavigation>();
        Fields.Set(navigation, "m_navigationPanelPrefab", navigationPanel);
        Fields.Set(navigation, "m_actionGlyphMapAsset", glyphs);
        Fields.Set(navigation, "m_titleText", title);
        Fields.Set(navigation, "m_submitText", submitText);
        Fields.Set(navigation, "m_cancelText", cancelText);
        Button.ButtonClickedEvent onSubmit = new Button.ButtonClickedEvent();
        // The method name is ignored when the target is null, which leaves that event with no
        // listener.
        if (submitTarget != null)
        {
            onSubmit.AddPersistentListener(submitTarget, submitMethod);
        }
        Button.ButtonClickedEvent onCancel = new Button.ButtonClickedEvent();
        if (cancelTarget != null)
        {
            onCancel.AddPersistentListener(cancelTarget, cancelMethod);
        }
        Fields.Set(navigation, "m_onSubmit", onSubmit);
        Fields.Set(navigation, "m_onCancel", onCancel);
        return inputHandler;
    }

    /// <summary>Prompt icons of submit (11), cancel (12) and the tabs (59, 60), pad and keyboard.</summary>
    private static ActionGlyphMap CreateGlyphMap()
    {
        ActionGlyphMap map = new ActionGlyphMap();
        List<ActionGlyphMap.ActionGlyph> entries = (List<ActionGlyphMap.ActionGlyph>)Fields.Get(map, "m_glyphs");
        foreach (int action in new[] { RewiredActions.UISubmit, RewiredActions.UICancel, RewiredActions.UITabPrevious, RewiredActions.UITabNext })
        {
            entries.Add(new ActionGlyphMap.ActionGlyph { actionId = action, joystickGlyph = new Sprite(), keyboardGlyph = new Sprite() });
        }
        return map;
    }

    private static MenuNavigationPanel CreateNavigationPanelPrefab()
    {
        GameObject root = GameObject.CreatePrefab("NavigationPanel");
        root.AddComponent<RectTransform>();
        MenuNavigationPanel panel = root.AddComponent<MenuNavigationPanel>();
        // Cancel sits left of submit (900 and 1120), with each icon 70 px left of its label.
        Button submit = AddButton(root, "Submit", "", 1120, 100);
        Button cancel = AddButton(root, "Cancel", "", 900, 100);
        Fields.Set(panel, "m_submitButton", submit);
        Fields.Set(panel, "m_submitText", submit.GetComponentInChildren<Text>());
        Fields.Set(panel, "m_submitIcon", AddImage(submit.gameObject, "Icon", -70, 0, 32, 32));
        Fields.Set(panel, "m_cancelButton", cancel);
        Fields.Set(panel, "m_cancelText", cancel.GetComponentInChildren<Text>());
        Fields.Set(panel, "m_cancelIcon", AddImage(cancel.gameObject, "Icon", -70, 0, 32, 32));
        Fields.Set(panel, "m_titleText", AddText(root, "Title", "", 640, 660));
        return panel;
    }

    private static MenuDot CreateDotPrefab()
    {
        GameObject root = GameObject.CreatePrefab("Dot");
        root.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(16, 16);
        MenuDot dot = root.AddComponent<MenuDot>();
        Fields.Set(dot, "m_onSprite", new Sprite());
        Fields.Set(dot, "m_offSprite", new Sprite());
        return dot;
    }

    // ---- dialogs ----

    /// <summary>
    /// Modal box: text, icon, buttons Yes / No / Ok / Cancel (mouse and keyboard) and the pad
    /// prompts shown instead of them.
    /// </summary>
    private static MessageBox CreateMessageBoxPrefab()
    {
        GameObject root = GameObject.CreatePrefab("MessageBox");
        root.AddComponent<RectTransform>();
        MessageBox box = root.AddComponent<MessageBox>();
        GameObject panel = DialogPanel(root, box);
        Fields.Set(box, "m_text", AddText(panel, "Text", "", 0, 60));
        Fields.Set(box, "m_icon", AddImage(panel, "Icon", -220, 60, 64, 64));
        string[] buttons = { "Yes", "No", "Ok", "Cancel" };
        for (int i = 0; i < buttons.Length; ++i)
        {
            // The numbered fields are 1-based in Yes, No, Ok, Cancel order at x -180, -60, 60,
            // 180. Each prompt text sits where its button does.
            Fields.Set(box, "m_button" + (i + 1), AddButton(panel, buttons[i], buttons[i].ToUpperInvariant(), -180 + 120 * i, -80));
            Fields.Set(box, "m_panel" + (i + 1), AddText(panel, buttons[i] + "Prompt", buttons[i].ToUpperInvariant(), -180 + 120 * i, -80));
        }
        return box;
    }

    /// <summary>Modal box: prompt, icon, the typed line, OK and Cancel.</summary>
    private static TextInputBox CreateTextInputBoxPrefab()
    {
        GameObject root = GameObject.CreatePrefab("TextInputBox");
        root.AddComponent<RectTransform>();
        TextInputBox box = root.AddComponent<TextInputBox>();
        GameObject panel = DialogPanel(root, box);
        Fields.Set(box, "m_text", AddText(panel, "Text", "", 0, 80));
        Fields.Set(box, "m_icon", AddImage(panel, "Icon", -220, 80, 64, 64));
        Fields.Set(box, "m_inputText", AddText(panel, "Input", "", 0, 0));
        Fields.Set(box, "m_okButton", AddButton(panel, "Ok", "OK", -80, -80));
        Fields.Set(box, "m_cancelButton", AddButton(panel, "Cancel", "CANCEL", 80, -80));
        return box;
    }

    /// <summary>
    /// Modal box: prompt, icon, a scroll view with the list panel, OK and Cancel; the item prefab is
    /// a Button (click -> ItemListButton.OnClick) with a Text.
    /// </summary>
    private static ItemListBox CreateItemListBoxPrefab()
    {
        GameObject root = GameObject.CreatePrefab("ItemListBox");
        root.AddComponent<RectTransform>();
        ItemListBox box = root.AddComponent<ItemListBox>();
        GameObject panel = DialogPanel(root, box);
        Fields.Set(box, "m_text", AddText(panel, "Text", "", 0, 160));
        Fields.Set(box, "m_icon", AddImage(panel, "Icon", -220, 160, 64, 64));
        GameObject scrollView = Child(panel, "ScrollView", 0, 0, 400, 250);
        GameObject listPanel = Child(scrollView, "List", 0, 0, 400, 250);
        listPanel.AddComponent<VerticalLayoutGroup>().spacing = 10f;
        Fields.Set(box, "m_scrollView", scrollView.AddComponent<ScrollRect>());
        Fields.Set(box, "m_listPanel", listPanel);
        Fields.Set(box, "m_okButton", AddButton(panel, "Ok", "OK", -80, -160));
        Fields.Set(box, "m_cancelButton", AddButton(panel, "Cancel", "CANCEL", 80, -160));

        GameObject item = GameObject.CreatePrefab("Item");
        item.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(380, 40);
        Button itemButton = item.AddComponent<Button>();
        ItemListButton itemListButton = item.AddComponent<ItemListButton>();
        itemButton.onClick.AddPersistentListener(itemListButton, "OnClick");
        AddText(item, "Text", "", 0, 0);
        Fields.Set(box, "m_itemPrefab", itemListButton);
        return box;
    }

    /// <summary>The dialog's panel, centred; the box is modal and shows no input-specific extras.</summary>
    private static GameObject DialogPanel(GameObject root, MenuBase box)
    {
        GameObject panel = Child(root, "Panel", 640, 360, 600, 400);
        panel.AddComponent<Image>();
        Fields.Set(box, "m_panel", panel);
        // Every dialog is modal and starts with empty input-specific element lists.
        Fields.Set(box, "m_isModal", true);
        Fields.Set(box, "m_mouseSpecificElements", new List<UIBehaviour>());
        Fields.Set(box, "m_gamepadSpecificElements", new List<UIBehaviour>());
        return panel;
    }

    // ---- elements ----

    /// <summary>An inactive page under the menu root, filling the screen.</summary>
    private static GameObject Page(GameObject root, string name)
    {
        GameObject page = Child(root, name, 0, 0, 1280, 720);
        // Pages start hidden; the manager decides which page shows.
        page.SetActive(false);
        return page;
    }

    /// <summary>A child with a RectTransform at (x, y) of size (width, height).</summary>
    private static GameObject Child(GameObject parent, string name, float x, float y, float width, float height)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false, the position set below is taken relative to the parent.
        go.transform.SetParent(parent.transform, false);
        RectTransform rectTransform = go.AddComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(x, y, 0);
        rectTransform.sizeDelta = new Vector2(width, height);
        return go;
    }

    private static Button AddButton(GameObject parent, string name, string label, float x, float y)
    {
        GameObject go = Child(parent, name, x, y, 200, 50);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        AddText(go, "Text", label, 0, 0).raycastTarget = false;
        return button;
    }

    private static Text AddText(GameObject parent, string name, string text, float x, float y)
    {
        Text label = Child(parent, name, x, y, 200, 30).AddComponent<Text>();
        label.text = text;
        // Text and images take no raycasts, so clicks pass through them to the button's Image
        // behind.
        label.raycastTarget = false;
        return label;
    }

    private static Image AddImage(GameObject parent, string name, float x, float y, float width, float height)
    {
        Image image = Child(parent, name, x, y, width, height).AddComponent<Image>();
        image.raycastTarget = false;
        return image;
    }
}
