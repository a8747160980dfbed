/*
 * Each test loads the main scene and drives it with command strings given to Run: mouse moves,
 * action presses, clicks on named objects, typed text and frame waits. It then checks the text
 * from Screen(), objects found in the scene and files under DataPath. The constructor sets the
 * streaming assets path, the input setup and the mouse position, and clears the collision sparks
 * pool before the scene loads and one frame runs. Draw opens the editor and selects a polygon's
 * corners in order, projecting each through whichever camera is current once its glide has
 * stopped. Every test ends with AssertNoProblems.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The editor's options panel, validator and play-test from the main start: Create on the main
/// menu, then typed commands (mouse, actions, clicks on the panel and the dialogs' buttons).
/// </summary>
public class EditorOptionsTests : EngineFixture
{
    /// <summary>
    /// Height of the drawing plane; Draw turns each 2D corner (x, y) into the world point (x, H,
    /// y).
    /// </summary>
    private const float H = EditorPrefabs.TrackHeight;

    /// <summary>A circuit of six 100 m sides (valid).</summary>
    private static readonly Vector2[] s_hexagon = { new Vector2(50, 86.6f), new Vector2(150, 86.6f), new Vector2(200, 0), new Vector2(150, -86.6f), new Vector2(50, -86.6f), Vector2.zero };

    /// <summary>A circuit whose loop crosses its first straight (invalid there).</summary>
    private static readonly Vector2[] s_crossed = { new Vector2(0, 100), new Vector2(0, 200), new Vector2(-100, 200), new Vector2(-100, 150), new Vector2(0, 150), new Vector2(100, 150), new Vector2(100, 50), Vector2.zero };

    /// <summary>
    /// xUnit builds a new instance for every test, so this setup runs before each one.
    /// </summary>
    public EditorOptionsTests()
    {
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        InputSetup.Configure(0);
        Input.SetMousePosition(new Vector3(640, 360, 0));
        ShipAnimator.ClearCollisionSparksPool();
        Scenes.Load("main");
        // One frame runs so the loaded scene starts before any test command.
        Run("wait 1");
    }

    /// <summary>
    /// Looked up on every read, so it gives null once the editor is closed; the exit test checks
    /// that.
    /// </summary>
    private static TrackEditor Editor
    {
        get { return Object.FindObjectOfType<TrackEditor>(); }
    }

    private static TrackEditorSpline Spline
    {
        get { return Object.FindObjectOfType<TrackEditorSpline>(); }
    }

    /// <summary>
    /// Create, then the sample tool's points clicked where the screen shows them, each once the
    /// camera has glided to the last one; the last point closes the loop.
    /// </summary>
    private void Draw(Vector2[] points)
    {
        Run("click Create", "wait 30");
        foreach (Vector2 point in points)
        {
            // Projected through the camera that is current at this moment, because the camera
            // glides after each point and a projection made earlier would land elsewhere.
            Vector3 screen = Editor.CurrentCamera.Camera.WorldToScreenPoint(new Vector3(point.x, H, point.y));
            // Coordinates are written with the invariant culture, so the decimal separator is a
            // dot whatever the machine's culture; 640 becomes "640.0".
            Run("mouse " + screen.x.ToString("0.0", CultureInfo.InvariantCulture) + " " + screen.y.ToString("0.0", CultureInfo.InvariantCulture), "wait 2", "press TrackEditorSelect mouse", "wait 2");
            // Waits at most 60 frames for the glide to stop, so the next corner is projected
            // through a camera at rest.
            for (int i = 0; i < 60 && Editor.CurrentCamera.IsTransitionning; ++i)
            {
                EngineLoop.Step();
            }
        }
        // Both shapes end on Vector2.zero, the first point, so the last selection closes the loop
        // and the move tool takes over.
        Assert.True(Spline.Loop);
        Assert.IsType<TrackEditorMoveTool>(Editor.CurrentTool);
    }

    /// <summary>
    /// Names of the menu's active child pages, those carrying a MenuInputHandler, joined by commas,
    /// such as "StartPage"; "" when there is no MainMenuManager or no page is active.
    /// </summary>
    private static string Page()
    {
        MainMenuManager menu = Object.FindObjectOfType<MainMenuManager>();
        return menu == null ? "" : string.Join(",", menu.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.GetComponent<MenuInputHandler>() != null).Select(t => t.name));
    }

    // ---- options panel ----

    [Fact]
    public void CreateOpensTheEditor_AndExitAfterConfirmationReturnsToTheMainMenu()
    {
        // With the confirmation dialog up, Page gives "" whether the menu is absent or all its
        // pages are hidden.
        Run("click Create", "wait 30", "click OptionsToolButton(Clone)", "click ExitButton");
        Assert.Equal("", Page());
        Assert.Contains("Any unsaved change will be lost. Are you sure you want to quit?", Screen());

        Run("press DialogCancel");
        Assert.NotNull(Editor);
        Run("click ExitButton", "press DialogSubmit", "wait 2");
        // After the confirmed exit, the editor and its spline are both gone, and the start page is
        // active again.
        Assert.Null(Editor);
        Assert.Null(Spline);
        Assert.Equal("StartPage", Page());

        // The editor opens again, new.
        Run("click Create", "wait 30");
        // A reopened editor starts over with the sample tool.
        Assert.IsType<TrackEditorSplineSampleTool>(Editor.CurrentTool);
        AssertNoProblems();
    }

    [Fact]
    public void NewErasesTheTrackAfterConfirmation()
    {
        Draw(s_hexagon);
        Run("click OptionsToolButton(Clone)", "click NewButton");
        Assert.Contains("This will erase the whole track. Are you sure?", Screen());
        Run("press DialogCancel", "wait 2");
        // Cancelling keeps the hexagon: 2 starting curves plus 2 for each of its five corners
        // before the closing one make 12.
        Assert.Equal(12, Spline.CurveCount);

        Run("click NewButton", "press DialogSubmit", "wait 30");
        Assert.False(Spline.Loop);
        // The erased track is back to the open 2-curve start.
        Assert.Equal(2, Spline.CurveCount);
        Assert.IsType<TrackEditorSplineSampleTool>(Editor.CurrentTool);
        AssertNoProblems();
    }

    [Fact]
    public void SaveWithANameAskingBeforeOverwriting_ThenLoadBackFromTheList()
    {
        Draw(s_hexagon);
        Run("click OptionsToolButton(Clone)", "click SaveButton");
        Assert.Contains("Enter a name for your track:", Screen());
        Run("type hexagon");
        // Typed text is echoed on the dialog after "Input: ".
        Assert.Contains("Input: hexagon", Screen());
        Run("press DialogSubmit");
        Assert.Contains("Save successful!", Screen());
        Run("press DialogSubmit");
        // The name becomes a file under DataPath/Tracks with the .trk extension.
        Assert.True(File.Exists(Path.Combine(DataPath, "Tracks", "hexagon.trk")));

        // The same name asks first; declined, the box comes back with the name, and a new name saves.
        Run("click SaveButton", "type hexagon", "press DialogSubmit");
        Assert.Contains("A track file with the same name already exists. Do you want to overwrite it?", Screen());
        Run("press DialogCancel");
        Assert.Contains("Input: hexagon", Screen());
        // The declined box kept "hexagon", so typing 2 appends to it and the save writes
        // hexagon2.trk.
        Run("type 2", "press DialogSubmit");
        Assert.Contains("Save successful!", Screen());
        Run("press DialogSubmit");
        Assert.True(File.Exists(Path.Combine(DataPath, "Tracks", "hexagon2.trk")));

        // A new track, then the saved one picked from the list (the start line counts: it asks).
        Run("click NewButton", "press DialogSubmit", "wait 30", "click OptionsToolButton(Clone)", "click LoadButton");
        string screen = Screen();
        Assert.Contains("Choose a track to load", screen);
        // The one screen line for the list's items; a second such line would make Single throw.
        string rows = screen.Split('\n').Single(line => line.StartsWith("[ItemListBox/Panel/ScrollView/List/Item]"));
        // Text after "] " is split on " | " and each "Text: " prefix is dropped, so "Text:
        // hexagon2 | Text: hexagon" gives hexagon and hexagon2; sorting makes the list's order
        // irrelevant.
        Assert.Equal(new[] { "hexagon", "hexagon2" }, rows.Substring(rows.IndexOf(']') + 2).Split(" | ").Select(row => row.Replace("Text: ", "").Trim()).OrderBy(row => row));
        Run("click hexagon", "click Ok");
        Assert.Contains("Any unsaved changes to your current track will be lost. Are you sure?", Screen());
        Run("press DialogSubmit", "wait 30");
        Assert.True(Spline.Loop);
        Assert.Equal(12, Spline.CurveCount);
        // The hexagon's corner (200, 0) must come back as a control point within 1 unit of (200,
        // H, 0).
        Assert.Contains(Spline.ControlPoints, point => Vector3.Distance(point.transform.position, new Vector3(200, H, 0)) < 1.0f);
        AssertNoProblems();
    }

    // ---- validator and play-test ----

    [Fact]
    public void TheValidatorMarksACrossing_AndPlayShowsItWithAWarning()
    {
        Draw(s_crossed);
        Run("wait 30");
        // The crossing makes IsTrackValid false and brings up the invalid-section warning.
        Assert.False(Editor.IsTrackValid());
        Assert.Contains("WarningIcon] Caption: Invalid section", Screen());
        // Recorded before Play, to check afterwards that the camera moved more than 20 units.
        Vector3 camera = Editor.CurrentCamera.transform.position;

        Run("click PlayToolButton(Clone)", "press Submit2", "wait 40");
        Assert.Contains("Some invalid turns or intersections need to be fixed before the track can be played.", Screen());
        // No race starts for an invalid track.
        Assert.Null(Object.FindObjectOfType<RaceManager>());
        Assert.True(Vector3.Distance(camera, Editor.CurrentCamera.transform.position) > 20.0f);
        Run("press DialogSubmit");
        Assert.DoesNotContain("Some invalid turns", Screen());
        AssertNoProblems();
    }

    [Fact]
    public void PlayStartsAOnePlayerTestRace_WhosePauseMenuGoesBackToTheEditorWithTheTrack()
    {
        Draw(s_hexagon);
        // Kept in a local because the editor's GameObject is switched off during the race, and
        // Unity's FindObjectOfType does not return inactive objects.
        TrackEditor editor = Editor;
        Run("click PlayToolButton(Clone)", "press Submit2", "wait 5");
        RaceManager race = Object.FindObjectOfType<RaceManager>();
        Assert.NotNull(race);
        ShipBehavior ship = Assert.Single(Object.FindObjectsOfType<ShipBehavior>());
        // The test race has one ship, of definition 0, with boost unlocked.
        Assert.Equal(0, ship.ShipDefinitionIndex);
        Assert.True(ship.IsBoostUnlocked);
        Assert.Contains("Lap: 1/3", Screen());
        Assert.False(editor.gameObject.activeSelf);

        Run("wait 60", "press Start", "click BackToEditor", "wait 30");
        // Compared with == rather than Assert.Null: under Unity's ==, a destroyed object equals
        // null while the reference itself stays non-null.
        Assert.True(race == null);
        Assert.Empty(Object.FindObjectsOfType<ShipBehavior>());
        Assert.True(editor.gameObject.activeSelf);
        Assert.IsType<TrackEditorPlayTool>(editor.CurrentTool);
        Assert.True(Spline.Loop);
        Assert.Equal(12, Spline.CurveCount);
        // The rebuilt track has one section per curve, 12 for the hexagon.
        Assert.Equal(12, Object.FindObjectOfType<TrackManager>().Track.Sections.Count);
        AssertNoProblems();
    }

    [Fact]
    public void ATrackSavedInTheEditorIsInTheUserTabAndRaces()
    {
        Draw(s_hexagon);
        // Saves the track as "mine" and leaves the editor, then sets up a quick race from the main
        // menu and opens the User tab of the track list.
        Run("click OptionsToolButton(Clone)", "click SaveButton", "type mine", "press DialogSubmit", "press DialogSubmit",
            "click ExitButton", "press DialogSubmit", "wait 2",
            "click Play", "click QuickRace", "press Join", "press UISubmit", "click CPUsPrevious", "click CPUsPrevious", "press UISubmit", "click User", "wait 2");
        Assert.Contains("List/mine] Text: mine", Screen());

        Run("click mine", "wait 5");
        Assert.NotNull(Object.FindObjectOfType<RaceManager>());
        Assert.Equal(12, Object.FindObjectOfType<TrackManager>().Track.Sections.Count);
        // Single requires exactly one ship whose name starts with CPU.
        ShipBehavior cpu = Object.FindObjectsOfType<ShipBehavior>().Single(s => s.name.StartsWith("CPU"));
        Run("wait 900");
        // After 900 more frames, the CPU must have completed at least one lap of the saved track.
        Assert.True(cpu.LapCount >= 1);
        AssertNoProblems();
    }

    // ---- panel buttons and load errors ----

    [Fact]
    public void ThePanelsPlayButtonPlaysTheClosedTrack()
    {
        Draw(s_hexagon);
        // The panel's Play button starts the race directly, without the extra press the play tool
        // needed.
        Run("click OptionsToolButton(Clone)", "click PlayButton", "wait 5");
        Assert.NotNull(Object.FindObjectOfType<RaceManager>());
        Assert.Contains("Lap: 1/3", Screen());
        AssertNoProblems();
    }

    [Fact]
    public void LoadingACorruptedTrackFileShowsItsError()
    {
        // The Tracks folder may not exist yet, and File.WriteAllText throws
        // DirectoryNotFoundException when it is missing.
        Directory.CreateDirectory(Path.Combine(DataPath, "Tracks"));
        File.WriteAllText(Path.Combine(DataPath, "Tracks", "bad.trk"), "not a track");
        // The list shows the file as "bad", without .trk; the final DialogSubmit answers the
        // unsaved-changes question that Load asks.
        Run("click Create", "wait 30", "click OptionsToolButton(Clone)", "click LoadButton", "click bad", "click Ok", "press DialogSubmit");
        Assert.Contains("Track file has been corrupted and cannot be loaded.", Screen());
        AssertNoProblems();
    }
}
