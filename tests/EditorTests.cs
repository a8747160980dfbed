/*
 * The helpers drive the editor frame by frame. They turn world points into mouse positions through
 * the current camera, hold actions on InputDevices for a set number of frames, and click browser
 * rows through EventSystem.current. They step frames through Step, so AssertNoProblems runs after
 * each batch of frames. Settle waits until the camera has stopped gliding and a tool is active and
 * not suspended. The checks compare curve counts, point positions within a tolerance, tool types,
 * and whether the generated track sections match the spline's curves.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The track editor as SceneDirector.StartEditor makes it (the host's prefab, the scene's
/// TrackManager, EventSystem and UiManager), driven through the system player's actions and the mouse.
/// </summary>
public class EditorTests : EngineFixture
{
    /// <summary>
    /// Height of the drawing plane; every test point is placed at this y.
    /// </summary>
    private const float H = EditorPrefabs.TrackHeight;

    private readonly TrackManager m_trackManager;
    private readonly TrackEditor m_editor;

    public EditorTests()
    {
        // Input is static and shared by all tests, so it is cleared before this test's mouse
        // position and configuration.
        Input.Reset();
        Input.SetMousePosition(new Vector3(640, 360, 0));
        InputSetup.Configure(0);
        MenuPrefabs.CreateEventSystem();
        MenuPrefabs.CreateUiManager();
        m_trackManager = TrackPrefabs.CreateTrackManager();
        EngineLoop.Step();

        // As SceneDirector.StartEditor does.
        m_editor = UnityEngine.Object.Instantiate(EditorPrefabs.CreateTrackEditorPrefab());
        // Set before any frame is stepped, so the editor's first frame already has its
        // TrackManager.
        m_editor.TrackManager = m_trackManager;
        Step(1);
        Settle();
    }

    // ---- driving ----

    private TrackEditorSpline Spline
    {
        get { return UnityEngine.Object.FindObjectOfType<TrackEditorSpline>(); }
    }

    private Vector3 LastPoint
    {
        get { return Spline.LastPoint.transform.position; }
    }

    /// <summary>
    /// The helpers step frames through here, so AssertNoProblems runs after each batch and a
    /// failure shows at the step that caused it.
    /// </summary>
    private void Step(int frames)
    {
        EngineLoop.Step(frames);
        AssertNoProblems();
    }

    /// <summary>Waits for the camera glide to end (the tool is suspended meanwhile).</summary>
    private void Settle()
    {
        // Waits at most 90 frames; with a glide that ends after 40 frames, the loop runs 40 steps
        // and then one more frame follows.
        for (int i = 0; i < 90 && (m_editor.CurrentCamera.IsTransitionning || m_editor.CurrentTool == null || m_editor.CurrentTool.Suspended); ++i)
        {
            Step(1);
        }
        Step(1);
    }

    /// <summary>Moves the mouse onto a world point, as seen by the current camera.</summary>
    private void PointAt(Vector3 world)
    {
        // Projects the world point through the current camera, so the position follows any
        // rotation, zoom or view change.
        Input.SetMousePosition(m_editor.CurrentCamera.Camera.WorldToScreenPoint(world));
        InputDevices.MarkActive(ControllerType.Mouse);
        // Two frames let the editor pick up the new position before any click.
        Step(2);
    }

    /// <summary>An action pressed on the mouse (29 is its button).</summary>
    private void Click(int action = RewiredActions.TrackEditorSelect)
    {
        // The action is down for exactly one frame and up the next, a single press and release;
        // Settle then waits out any glide it starts.
        InputDevices.SetButton(ControllerType.Mouse, 0, action, true);
        Step(1);
        InputDevices.SetButton(ControllerType.Mouse, 0, action, false);
        Step(1);
        Settle();
    }

    /// <summary>A user point: point at it and click.</summary>
    private void AddPoint(float x, float z)
    {
        PointAt(new Vector3(x, H, z));
        Click();
    }

    private void Key(int action, int frames = 1)
    {
        // Holds the action for the given number of frames, then releases it for one;
        // Key(ElevateUp, 20) raises a point by 20 units at one a frame.
        InputDevices.Press(action);
        Step(frames);
        InputDevices.Release(action);
        Step(1);
    }

    private ItemListButton Item(string label)
    {
        // Single throws unless exactly one row carries the label.
        return UnityEngine.Object.FindObjectsOfType<ItemListButton>().Single(item => item.GetComponentInChildren<Text>().text == label);
    }

    private string[] Items()
    {
        // Rows without a parent are skipped, and the rest are sorted by sibling index to give the
        // list's order.
        return UnityEngine.Object.FindObjectsOfType<ItemListButton>().Where(item => item.transform.parent != null)
            .OrderBy(item => item.transform.GetSiblingIndex()).Select(item => item.GetComponentInChildren<Text>().text).ToArray();
    }

    /// <summary>A mouse click on a row of the browser (a click previews a preset; a double click opens).</summary>
    private void ClickItem(string label, int clicks = 1)
    {
        InputDevices.MarkActive(ControllerType.Mouse);
        Step(1);
        for (int i = 0; i < clicks; ++i)
        {
            // All clicks land in the same frame before stepping, so two of them count as a double
            // click.
            EventSystem.current.Click(Item(label).gameObject);
        }
        Step(2);
    }

    private void OpenPresetBrowser(string category)
    {
        Key(RewiredActions.TrackEditorNextTool);
        Assert.IsType<TrackEditorPresetTool>(m_editor.CurrentTool);
        // A double click on the category row opens it.
        ClickItem(category, 2);
    }

    private void AppendPreset(string preset, bool mirror = false, int scaleFrames = 0)
    {
        // A single click previews the preset.
        ClickItem(preset);
        if (mirror)
        {
            Key(RewiredActions.TrackEditorMirror);
        }
        // Scaling is held for scaleFrames frames at 0.1 a frame: 10 frames take the scale from 1
        // to 2.
        if (scaleFrames > 0)
        {
            Key(RewiredActions.TrackEditorZoomUp, scaleFrames);
        }
        // Validate appends the previewed piece, and Settle waits out the glide that follows.
        Key(RewiredActions.TrackEditorValidate);
        Settle();
    }

    /// <summary>The legend lines shown on the canvas (the editor's own and the current tool's).</summary>
    private static string[] LegendTexts(TrackEditorMainCanvas canvas)
    {
        return canvas.GetComponentsInChildren<TrackEditorLegendItem>().Select(item => item.GetComponentInChildren<Text>().text).ToArray();
    }

    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.5f)
    {
        // Passes when the distance is under the tolerance, 0.5 by default; the failure message
        // shows both vectors.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// The track shows the spline: one generated section per curve, as long as the curve (the last
    /// section of an open track reports no length yet: compared up to the one before).
    /// </summary>
    private void AssertPreviewFollowsSpline()
    {
        List<TrackSection> sections = m_trackManager.Track.Sections;
        // The track builds from the editor's own BezierSpline object, not a copy.
        Assert.Same(Spline.BezierSpline, m_trackManager.Track.TrackSpline);
        Assert.Equal(Spline.CurveCount, sections.Count);
        // An open track of 4 curves compares sections 0 to 2 only.
        int count = Spline.Loop ? sections.Count : sections.Count - 1;
        for (int i = 0; i < count; ++i)
        {
            float length = (Spline.Sections[i] as TrackEditorSplineSection).Length;
            // The lengths must agree within 5 percent: a 100-unit curve needs a section between 95
            // and 105 long.
            Assert.InRange(sections[i].Length, length * 0.95f, length * 1.05f);
        }
    }

    // ---- jobs ----

    [Fact]
    public void SampleTool_DrawsAClosedCircuitWithALivePreview_ThenHandsOverToTheSelectTools()
    {
        Assert.IsType<TrackEditorSplineSampleTool>(m_editor.CurrentTool);
        // The editor opens with two curves before any point is drawn.
        Assert.Equal(2, Spline.CurveCount);

        AddPoint(50, 86.6f);
        AddPoint(150, 86.6f);
        AddPoint(200, 0);
        AddPoint(150, -86.6f);
        // Each placed point adds two curves: 2 + 4 × 2 = 10.
        Assert.Equal(10, Spline.CurveCount);
        Near(new Vector3(150, H, -86.6f), Spline.PrevPoint.transform.position);

        // The trailing point follows the mouse, and the track preview with it.
        PointAt(new Vector3(50, H, -86.6f));
        Step(2);
        Near(new Vector3(50, H, -86.6f), LastPoint);
        AssertPreviewFollowsSpline();

        // Undo removes the last placed point and its two curves, going from 10 to 8.
        Key(RewiredActions.TrackEditorUndo);
        Settle();
        Assert.Equal(8, Spline.CurveCount);
        AddPoint(140, -90);
        AddPoint(50, -86.6f);
        // Two more points: 8 + 2 × 2 = 12.
        Assert.Equal(12, Spline.CurveCount);

        // Pointing at the first point closes the circuit; a click finishes the drawing.
        PointAt(new Vector3(0, H, 0));
        // Closing joins the trailing point to the first and adds no curves.
        Assert.True(Spline.Loop);
        Assert.Equal(12, Spline.CurveCount);
        Click();
        Step(2);
        Assert.IsType<TrackEditorMoveTool>(m_editor.CurrentTool);
        // Once the loop is closed, the current tool group allows play.
        Assert.True(m_editor.CurrentToolGroup.AllowPlay);
        Assert.True(Spline.Loop);
        Step(3);
        AssertPreviewFollowsSpline();
    }

    [Fact]
    public void PresetBrowser_AppendsPresetsUntilTheCircuitCloses()
    {
        OpenPresetBrowser("Turns");
        // The ".." row leads back up to the category list.
        Assert.Equal(new[] { "..", "Turn 45", "Turn 90", "Hairpin", "S-bend" }, Items());

        // S-bend mirrored (to the left), hairpin, straight at twice its size, hairpin, S-bend.
        AppendPreset("S-bend", mirror: true);
        Near(new Vector3(-24.85f, H, 60), Spline.ControlPoints[4].transform.position);
        AppendPreset("Hairpin");
        ClickItem("..", 2);
        ClickItem("Straights", 2);
        // Ten frames of ZoomUp at 0.1 a frame make the straight twice its size.
        AppendPreset("Straight", scaleFrames: 10);
        Near(new Vector3(75.15f, H, -60), Spline.ControlPoints[10].transform.position);
        ClickItem("..", 2);
        ClickItem("Turns", 2);
        AppendPreset("Hairpin");
        Assert.False(Spline.Loop);

        // The last S-bend ends on the first point: the preview closes the circuit.
        ClickItem("S-bend");
        Assert.True(Spline.Loop);
        Key(RewiredActions.TrackEditorValidate);
        Step(2);
        Assert.IsType<TrackEditorMoveTool>(m_editor.CurrentTool);
        Assert.True(Spline.Loop);
        Assert.Equal(18, Spline.CurveCount);
        Step(3);
        AssertPreviewFollowsSpline();
    }

    [Fact]
    public void Tools_SwitchWithNextAndPreviousActionsAndWithTheirButtons()
    {
        TrackEditorMainCanvas canvas = UnityEngine.Object.FindObjectOfType<TrackEditorMainCanvas>();
        Toggle[] buttons = canvas.GetComponentsInChildren<TrackEditorToolButton>().Select(button => button.GetComponent<Toggle>()).ToArray();
        // Three tool buttons, each a Toggle; only the current tool's is on.
        Assert.Equal(new[] { true, false, false }, buttons.Select(toggle => toggle.isOn));

        // This legend line belongs to the sample tool and goes away once the preset tool is
        // current.
        Assert.Contains("Snap to start plane", LegendTexts(canvas));

        Key(RewiredActions.TrackEditorNextTool);
        Assert.IsType<TrackEditorPresetTool>(m_editor.CurrentTool);
        Assert.True(canvas.IsPresetBrowserActive);
        Assert.Contains("Mirror", LegendTexts(canvas));
        Assert.DoesNotContain("Snap to start plane", LegendTexts(canvas));
        Key(RewiredActions.TrackEditorNextTool);
        Assert.IsType<TrackEditorOptionsTool>(m_editor.CurrentTool);
        Assert.False(canvas.IsPresetBrowserActive);
        Assert.True(UnityEngine.Object.FindObjectOfType<TrackEditorOptionsPanel>() != null);
        // Index 2 is current, so only the third toggle is on.
        Assert.Equal(new[] { false, false, true }, buttons.Select(toggle => toggle.isOn));
        Key(RewiredActions.TrackEditorPreviousTool);
        Assert.IsType<TrackEditorPresetTool>(m_editor.CurrentTool);

        // Clicking the first button's Toggle switches tools directly, hiding the browser and
        // leaving no active options panel to find.
        EventSystem.current.Click(buttons[0].gameObject);
        Step(2);
        Assert.IsType<TrackEditorSplineSampleTool>(m_editor.CurrentTool);
        Assert.False(canvas.IsPresetBrowserActive);
        Assert.Null(UnityEngine.Object.FindObjectOfType<TrackEditorOptionsPanel>());
        Assert.Equal(new[] { true, false, false }, buttons.Select(toggle => toggle.isOn));
    }

    [Fact]
    public void Camera_RotatesAroundItsTargetAndZooms_AndDrawingFollowsTheView()
    {
        TrackEditorCamera camera = m_editor.CurrentCamera;
        float distance = camera.ZoomValue;
        Vector3 position = camera.transform.position;

        InputDevices.Axis(RewiredActions.TrackEditorCameraRotateHorizontal, 1.0f);
        Step(30);
        InputDevices.Axis(RewiredActions.TrackEditorCameraRotateHorizontal, 0.0f);
        Step(1);
        // Thirty frames of horizontal rotation move the camera over 50 units while its distance to
        // the target and its height stay the same to two decimals, so it orbits about a vertical
        // axis.
        Assert.True(Vector3.Distance(position, camera.transform.position) > 50.0f);
        Assert.Equal(distance, camera.DistanceToTarget, 2);
        Assert.Equal(position.y, camera.transform.position.y, 2);

        InputDevices.Axis(RewiredActions.TrackEditorCameraZoomIn, 1.0f);
        Step(10);
        InputDevices.Axis(RewiredActions.TrackEditorCameraZoomIn, 0.0f);
        Step(1);
        // The zoom-in axis held at 1 for 10 frames shortens the distance by 10 units, one a frame.
        Assert.Equal(distance - 10.0f, camera.DistanceToTarget, 2);
        InputDevices.SetAxis(ControllerType.Mouse, 0, RewiredActions.TrackEditorCameraZoomWheel, -1.0f);
        Step(1);
        InputDevices.SetAxis(ControllerType.Mouse, 0, RewiredActions.TrackEditorCameraZoomWheel, 0.0f);
        Step(1);
        // One frame of the wheel at -1 moves back out 5 units: distance - 10 + 5.
        Assert.Equal(distance - 5.0f, camera.DistanceToTarget, 2);

        // Points still land where the mouse points from the new view.
        AddPoint(-60, 80);
        Near(new Vector3(-60, H, 80), Spline.PrevPoint.transform.position);
    }

    // ---- sample tool rules ----

    [Fact]
    public void SampleTool_TheStickMovesTheBrushOverTheGrid()
    {
        // The brush starts four grid cells right of the origin; the stick moves it a unit a frame,
        // up being where the view looks.
        Vector3 end = new Vector3(40, H, 0) + 60 * Vector3.ProjectOnPlane(m_editor.CurrentCamera.transform.forward, Vector3.up).normalized;
        // Held for 60 frames, then released, so the brush travels 60 units toward end.
        InputDevices.Axis(RewiredActions.TrackEditorBrushVertical, 1.0f);
        Step(60);
        InputDevices.Axis(RewiredActions.TrackEditorBrushVertical, 0.0f);
        Step(2);
        Near(end, LastPoint, 1.5f);

        Key(RewiredActions.TrackEditorSelect);
        Settle();
        // Select from the keyboard places the brush point like a click does: 2 + 2 = 4 curves.
        Assert.Equal(4, Spline.CurveCount);
        Near(end, Spline.PrevPoint.transform.position, 1.5f);
    }

    [Fact]
    public void SampleTool_UndoRemovesTheLastPointButNeverTheFirst()
    {
        AddPoint(0, 100);
        AddPoint(100, 150);
        Assert.Equal(6, Spline.CurveCount);

        Key(RewiredActions.TrackEditorUndo);
        Settle();
        // One undo removes (100, H, 150), going from 6 to 4 curves, and the last placed point is
        // (0, H, 100) again.
        Assert.Equal(4, Spline.CurveCount);
        Near(new Vector3(0, H, 100), Spline.PrevPoint.transform.position);
        Key(RewiredActions.TrackEditorUndo);
        Settle();
        Key(RewiredActions.TrackEditorUndo);
        Settle();
        // The second undo removes (0, H, 100); the third finds only the first point and keeps it,
        // so 2 curves remain.
        Assert.Equal(2, Spline.CurveCount);
        Near(new Vector3(0, H, 0), Spline.ControlPoints[0].transform.position);

        // Drawing goes on from the first point.
        AddPoint(0, 120);
        Assert.Equal(4, Spline.CurveCount);
        Near(new Vector3(0, H, 120), Spline.PrevPoint.transform.position);
    }

    [Fact]
    public void SampleTool_RaisesAndLowersThePointWhileHeld_AndSnapsBackToTheStartPlane()
    {
        PointAt(new Vector3(0, H, 100));
        Key(RewiredActions.TrackEditorElevateUp, 20);
        // Twenty frames held raise the point 20 units, one a frame; the 1 is the decimal precision
        // of the check.
        Assert.Equal(H + 20, LastPoint.y, 1);
        Step(5);
        // Five more frames without the key leave the point at H + 20.
        Assert.Equal(H + 20, LastPoint.y, 1);
        Key(RewiredActions.TrackEditorElevateDown, 5);
        // Five frames down: H + 20 - 5 = H + 15.
        Assert.Equal(H + 15, LastPoint.y, 1);

        // The next points are drawn on the plane of the raised point ...
        InputDevices.MarkActive(ControllerType.Mouse);
        Click();
        Assert.Equal(H + 15, Spline.PrevPoint.transform.position.y, 1);
        TrackEditorGrid grid = UnityEngine.Object.FindObjectOfType<TrackEditorGrid>();
        // The grid follows the raised point up to H + 15.
        Assert.Equal(H + 15, grid.transform.position.y, 1);
        PointAt(new Vector3(0, H + 15, 200));
        // Aiming at height H + 15 keeps the trailing point well above H, so drawing stays on the
        // raised plane.
        Assert.True(LastPoint.y > H + 5);

        // ... until the start plane is snapped to again.
        Key(RewiredActions.TrackEditorSnapToPlane);
        // Snap returns the grid to H, and points then land on the start plane again.
        Assert.Equal(H, grid.transform.position.y, 2);
        PointAt(new Vector3(0, H, 220));
        Near(new Vector3(0, H, 220), LastPoint);
    }

    [Fact]
    public void SampleTool_ClosesOnlyPastTheFirstPair_AndReopensWhenTheMouseMovesAway()
    {
        // With a single pair, pointing back at the first point does not close anything.
        PointAt(new Vector3(0, H, 100));
        PointAt(new Vector3(0, H, 0));
        Assert.False(Spline.Loop);

        AddPoint(0, 100);
        AddPoint(100, 100);
        PointAt(new Vector3(0, H, 0));
        // After two more points, pointing at the first one closes the loop without adding curves:
        // still 2 + 2 × 2 = 6.
        Assert.True(Spline.Loop);
        Assert.Equal(6, Spline.CurveCount);

        PointAt(new Vector3(100, H, 0));
        // Moving away opens the loop again; the trailing point follows the mouse and the count
        // stays 6.
        Assert.False(Spline.Loop);
        Step(2);
        Near(new Vector3(100, H, 0), LastPoint);
        Assert.Equal(6, Spline.CurveCount);
    }

    // ---- preset browser rules ----

    [Fact]
    public void PresetBrowser_MirrorScaleUndoAndBack()
    {
        OpenPresetBrowser("Turns");
        ClickItem("Turn 90");
        // Clicking Turn 90 once previews it from the end of the starting stub, ending at (60, H,
        // 60).
        Near(new Vector3(60, H, 60), LastPoint);
        Key(RewiredActions.TrackEditorMirror);
        // Mirroring negates x, and mirroring twice restores it.
        Near(new Vector3(-60, H, 60), LastPoint);
        Key(RewiredActions.TrackEditorMirror);
        Near(new Vector3(60, H, 60), LastPoint);

        // Scale steps by 0.1 a frame while held, down to 0.5.
        Key(RewiredActions.TrackEditorZoomUp, 5);
        // Five frames up take the scale from 1.0 to 1.5, so (60, 60) becomes (90, 90).
        Near(new Vector3(90, H, 90), LastPoint);
        Key(RewiredActions.TrackEditorZoomDown, 15);
        // Fifteen frames down would reach 0.0, but the scale stops at 0.5: (30, 30).
        Near(new Vector3(30, H, 30), LastPoint);

        // Undo first drops the preview (back to the stub), then the last appended piece.
        Click(RewiredActions.TrackEditorUndo);
        // This undo goes through Click, the mouse button path, which also settles; the spline is
        // back to its starting 2 curves.
        Assert.Equal(2, Spline.CurveCount);
        Near(new Vector3(0, H, 40), LastPoint);
        AppendPreset("Turn 90");
        Assert.Equal(4, Spline.CurveCount);
        // The appended Turn 90 ends at (60, H, 60) again, so the 0.5 scale of the dropped preview
        // was not kept.
        Near(new Vector3(60, H, 60), Spline.PrevPoint.transform.position);
        Click(RewiredActions.TrackEditorUndo);
        Assert.Equal(2, Spline.CurveCount);
        Near(new Vector3(0, H, 40), LastPoint);

        // Back (72) leaves the category, but not from the keyboard.
        Key(RewiredActions.TrackEditorPromptExit);
        Assert.Contains("Hairpin", Items());
        Click(RewiredActions.TrackEditorPromptExit);
        Assert.Equal(new[] { "Straights", "Turns", "Loops" }, Items());
    }

    [Fact]
    public void PresetBrowser_WithKeysTheSelectedRowIsPreviewedAndSubmitOpensOrAppends()
    {
        Key(RewiredActions.TrackEditorNextTool);
        Step(1);
        // Opening the preset tool selects the first category row.
        Assert.Equal("Straights", EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text);

        EventSystem.current.Submit();
        Step(2);
        // The first Submit opens Straights; the selection moves to its Straight row, which is
        // previewed at once and ends at (0, H, 60).
        Assert.Equal("Straight", EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text);
        Near(new Vector3(0, H, 60), LastPoint);

        EventSystem.current.Submit();
        Settle();
        // The second Submit appends the previewed Straight, adding two curves to the starting two.
        Assert.Equal(4, Spline.CurveCount);
        Near(new Vector3(0, H, 60), Spline.PrevPoint.transform.position);
    }

    [Fact]
    public void PresetBrowser_LeavingTheToolDropsThePreview()
    {
        OpenPresetBrowser("Loops");
        ClickItem("Loop");
        // While it is previewed, the Loop preset makes 8 curves and climbs over 70 units above the
        // plane before ending near (24, H, 0).
        Assert.Equal(8, Spline.CurveCount);
        Assert.True(Spline.ControlPoints.Max(point => point.transform.position.y) > H + 70);
        Near(new Vector3(24, H, 0), LastPoint, 3.0f);

        Key(RewiredActions.TrackEditorPreviousTool);
        Assert.IsType<TrackEditorSplineSampleTool>(m_editor.CurrentTool);
        // Leaving the tool drops the uncommitted preview, so the spline is back to 2 curves ending
        // at (0, H, 40).
        Assert.Equal(2, Spline.CurveCount);
        Near(new Vector3(0, H, 40), LastPoint);
        Assert.False(UnityEngine.Object.FindObjectOfType<TrackEditorMainCanvas>().IsPresetBrowserActive);
    }

    // ---- tools and camera rules ----

    [Fact]
    public void Tools_NextAndPreviousStopAtTheEndsOfTheGroup()
    {
        // Previous at the first tool (index 0) stays there, and three Nexts from it stop at the
        // last tool, index 2, without wrapping.
        Key(RewiredActions.TrackEditorPreviousTool);
        Assert.IsType<TrackEditorSplineSampleTool>(m_editor.CurrentTool);
        Key(RewiredActions.TrackEditorNextTool);
        Key(RewiredActions.TrackEditorNextTool);
        Key(RewiredActions.TrackEditorNextTool);
        Assert.IsType<TrackEditorOptionsTool>(m_editor.CurrentTool);
        Assert.Equal(2, m_editor.CurrentToolIndex);
    }

    [Fact]
    public void Camera_ZoomStopsTenUnitsFromTheTarget_AndTheViewsCycle()
    {
        TrackEditorCamera camera = m_editor.CurrentCamera;
        InputDevices.SetAxis(ControllerType.Mouse, 0, RewiredActions.TrackEditorCameraZoomWheel, 1.0f);
        Step(120);
        InputDevices.SetAxis(ControllerType.Mouse, 0, RewiredActions.TrackEditorCameraZoomWheel, 0.0f);
        Step(1);
        // The wheel at +1 for 120 frames would move in 5 units a frame, 600 in all, but the
        // distance stops at 10.
        Assert.Equal(10.0f, camera.DistanceToTarget, 2);

        // The next view (looking straight down) takes over the canvas and the drawing.
        m_editor.ChangeCamera();
        Settle();
        // The second view is Flat; the first camera's GameObject is switched off and the canvas's
        // worldCamera moves to the new camera, which then projects the clicks.
        Assert.Equal(TrackEditorCamera.EViewType.Flat, m_editor.CurrentCamera.ViewType);
        Assert.False(camera.gameObject.activeSelf);
        Assert.Same(m_editor.CurrentCamera.Camera, UnityEngine.Object.FindObjectOfType<TrackEditorMainCanvas>().GetComponent<Canvas>().worldCamera);
        AddPoint(80, 40);
        Near(new Vector3(80, H, 40), Spline.PrevPoint.transform.position);
        m_editor.ChangeCamera();
        m_editor.ChangeCamera();
        // After three changes in all, the first camera is current again, so the views cycle
        // through three.
        Assert.Same(camera, m_editor.CurrentCamera);
    }

    [Fact]
    public void Bezier_CopyAcrossTheStartOfALoopKeepsEachPointsValues()
    {
        QuadraticBezier loop = new GameObject("Loop").AddComponent<QuadraticBezier>();
        Bezier.BezierSaveData data = new Bezier.BezierSaveData();
        // Eight points along x, 0 to 7, with one normal, curvature, width and mode for every
        // second point, on a closed loop.
        data.m_points = Enumerable.Range(0, 8).Select(i => new Vector3(i, 0, 0)).ToArray();
        data.m_normals = Enumerable.Repeat(Vector3.up, 4).ToArray();
        data.m_curvatures = new float[4];
        data.m_widths = new float[] { 10, 11, 12, 13 };
        data.m_modes = new Bezier.ControlPointMode[4];
        data.m_loop = true;
        loop.SetFromSaveData(data);

        Bezier copy = new GameObject("Copy").AddComponent<QuadraticBezier>();
        loop.CopyTo(ref copy, 4, 2);
        // The copy begins at source point 4 and runs past the loop's end back to point 2, seven
        // points in all.
        Assert.Equal(new float[] { 4, 5, 6, 7, 0, 1, 2 }, Enumerable.Range(0, copy.ControlPointCount).Select(i => copy.GetControlPoint(i).x));
        // Widths move with their points: point 4 carries width index 2, which is 12, and the
        // widths then wrap round to 10 and 11.
        Assert.Equal(new float[] { 12, 13, 10, 11 }, Enumerable.Range(0, 4).Select(i => copy.GetWidth(i)));
    }

    // ---- camera turns ----

    [Fact]
    public void Camera_TheStartupToolTurnsTheOrthogonalViewToTheDirectionItAsks()
    {
        // The tool asks for the grid's downward normal projected off (1, 1.5, 1): the view looks
        // across x and z alike.
        Vector3 view = Vector3.ProjectOnPlane(m_editor.CurrentCamera.transform.forward, Vector3.up);
        // Vector3.Angle is unsigned, so this allows 5 degrees either side of the diagonal.
        Assert.True(Vector3.Angle(new Vector3(1, 0, 1), view) < 5.0f, "view " + view);
    }
}
