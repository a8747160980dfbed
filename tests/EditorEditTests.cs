/*
 * Builds one closed four-point circuit in the constructor, then each fact drives the editor with
 * typed commands through Run and checks the spline, the selection and the Screen() text. The
 * helpers share the static engine world: Editor and Spline look up live scene objects, and MouseAt
 * converts a world point with whatever camera is current, so a test must call Settle after a
 * camera or tool change before aiming the mouse again. User points sit at even control-point
 * indices and helpers at odd ones, which is why Point(3) and Point(5) are asserted to be helpers.
 * Clicks, holds and waits advance real frames, so each assertion reads the state after those
 * frames.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// The editor's edit jobs from the main start: Create on the main menu, a circuit drawn with the
/// mouse, then the select tools driven with typed commands (mouse, click, press, hold) as a user
/// types them to the host.
/// </summary>
public class EditorEditTests : EngineFixture
{
    /// <summary>
    /// Every click on the circuit is aimed at this height, so the world points fed to MouseAt lie
    /// on the track's plane.
    /// </summary>
    private const float H = EditorPrefabs.TrackHeight;

    // The circuit: four user points clicked at (0, 0), (80, 80), (160, 0), (80, -80), closed; where
    // they landed (the mouse goes by whole pixels).
    private readonly Vector3 m_p0, m_p2, m_p4, m_p6;

    /// <summary>
    /// The order matters: the asset path and input setup come before the scene loads, and the
    /// circuit is drawn only after Settle lets the editor's camera and tool become ready.
    /// </summary>
    public EditorEditTests()
    {
        // Set before Scenes.Load so the scene finds its track files.
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        // One pad beside the keyboard and the mouse, idle unless a test moves it.
        InputSetup.Configure(1);
        // A fixed mouse position, so the frames before the first MouseAt all see the same pointer.
        Input.SetMousePosition(new Vector3(640, 360, 0));
        Scenes.Load("main");
        // The first wait gives the loaded menu a frame, since a pressed input only counts from the
        // next frame.
        Run("wait 1", "click Create", "wait 1");
        Settle();
        Click(new Vector3(80, H, 80));
        Click(new Vector3(160, H, 0));
        Click(new Vector3(80, H, -80));
        // The fourth click goes back onto the origin, which closes the loop, as the Loop assertion
        // below checks.
        Click(new Vector3(0, H, 0));
        // Read back rather than taken from the clicked coordinates, because the mouse moves by
        // whole pixels and the points land slightly off.
        m_p0 = Point(0).transform.position;
        m_p2 = Point(2).transform.position;
        m_p4 = Point(4).transform.position;
        m_p6 = Point(6).transform.position;
        // Four user points closed into a loop give eight curves: each pair of neighbouring points
        // is two curves joined by a helper.
        Assert.IsType<TrackEditorMoveTool>(Editor.CurrentTool);
        Assert.True(Spline.Loop);
        Assert.Equal(8, Spline.CurveCount);
    }

    // ---- driving ----

    private static TrackEditor Editor
    {
        // Looked up on each access rather than cached, so it always returns the editor of the
        // scene now loaded.
        get { return Object.FindObjectOfType<TrackEditor>(); }
    }

    private static TrackEditorSpline Spline
    {
        get { return Object.FindObjectOfType<TrackEditorSpline>(); }
    }

    private static TrackEditorSplinePoint Point(int k)
    {
        // Even k gives a user point, odd k a helper; the cast throws if the entry is another type.
        return (TrackEditorSplinePoint)Spline.ControlPoints[k];
    }

    private static Vector3 SectionMiddle(int s)
    {
        // Passes 2 * s and 0.5 to GetPoint; SectionMiddle(2) asks for GetPoint(4, 0.5f), a point
        // the tests click to pick sections 2 and 3.
        return Spline.BezierSpline.GetPoint(2 * s, 0.5f);
    }

    /// <summary>The mouse command onto a world point, as the current camera shows it.</summary>
    private static string MouseAt(Vector3 world)
    {
        Vector3 screen = Editor.CurrentCamera.Camera.WorldToScreenPoint(world);
        // Rounded to whole pixels with the invariant culture, so a screen x of 412.6 becomes "413"
        // and the decimal separator never depends on the machine's locale.
        return "mouse " + screen.x.ToString("0", CultureInfo.InvariantCulture) + " " + screen.y.ToString("0", CultureInfo.InvariantCulture);
    }

    /// <summary>Waits for the camera glide to end (the tool ignores input meanwhile).</summary>
    private static void Settle()
    {
        // Steps up to 60 frames while the camera glides, no tool is set or the tool is suspended;
        // if it is still busy after 60, the loop stops anyway.
        for (int i = 0; i < 60 && (Editor.CurrentCamera.IsTransitionning || Editor.CurrentTool == null || Editor.CurrentTool.Suspended); ++i)
        {
            EngineLoop.Step();
        }
        // One more frame after the wait, so the first frame with a ready tool has run before the
        // caller goes on.
        EngineLoop.Step();
    }

    /// <summary>Points the mouse at a world point and clicks (action 29 on the mouse).</summary>
    private void Click(Vector3 world)
    {
        // The move and the press go in one Run, so the press happens with the mouse already over
        // the point.
        Run(MouseAt(world), "press TrackEditorSelect mouse");
        Settle();
    }

    private void Hold(string action, int frames)
    {
        // Keeps the action down for the given number of frames; Hold("TrkEdLeft", 10) at 2 degrees
        // a frame gives about 20 degrees.
        Run("hold " + action, "wait " + frames, "release " + action);
    }

    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 1.0f)
    {
        // The distance must be strictly below the tolerance; the message shows both vectors on
        // failure.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
    }

    /// <summary>The track shows the spline: one section per curve, each as long as its curve.</summary>
    private static void AssertTrackFollowsSpline()
    {
        // Two frames run first, so the track is compared after the last edit has had frames to
        // apply.
        EngineLoop.Step(2);
        Track track = Object.FindObjectOfType<TrackManager>().Track;
        Assert.Same(Spline.BezierSpline, track.TrackSpline);
        Assert.Equal(Spline.CurveCount, track.Sections.Count);
        for (int i = 0; i < track.Sections.Count; ++i)
        {
            float length = ((TrackEditorSplineSection)Spline.Sections[i]).Length;
            // Each section length may differ by 5 percent: a curve of 100 accepts 95 to 105.
            Assert.InRange(track.Sections[i].Length, length * 0.95f, length * 1.05f);
        }
    }

    // ---- jobs ----

    [Fact]
    public void MoveTool_SelectsThePointUnderTheMouse_DragsIt_AndRaisesIt()
    {
        Click(m_p4);
        Assert.True(Point(4).Selected);
        // The default width of 16.0 shown here is the base that the width test changes.
        Assert.Contains("selected: point 4 (width 16.0, heading ", Screen());

        // Held past 0.1 s, the select button drags the point under the mouse over the grid.
        Run(MouseAt(m_p4), "hold TrackEditorSelect mouse", "wait 8", MouseAt(m_p4 + new Vector3(20, 0, 0)), "release TrackEditorSelect mouse");
        Settle();
        // Tolerance 1.5 rather than 1, since both the start and end of the drag are rounded to
        // whole pixels.
        Near(m_p4 + new Vector3(20, 0, 0), Point(4).transform.position, 1.5f);
        Assert.True(Point(4).Selected);

        Hold("TrkEdElevateUp", 10);
        // Ten held frames must raise the point between 9 and 12 above the track height.
        Assert.InRange(Point(4).transform.position.y, H + 9, H + 12);
        // A click on another point while raising changes nothing: the raised point stays the one
        // selected until the release.
        Run("hold TrkEdElevateUp", "wait 5");
        // Clicked while the raise is still held, to check the selection does not switch mid-raise.
        Click(m_p2);
        Run("release TrkEdElevateUp");
        Assert.True(Point(4).Selected);
        Assert.False(Point(2).Selected);
        Near(m_p2, Point(2).transform.position);
        AssertTrackFollowsSpline();
        AssertNoProblems();
    }

    [Fact]
    public void RotateTool_TurnsAndSlopesTheSelectedPoint()
    {
        Click(m_p4);
        Run("click RotateTool");
        Assert.IsType<TrackEditorRotateTool>(Editor.CurrentTool);
        // The count is of user points, not of the eight control points.
        Assert.Contains("RotateTool | 4 points", Screen());
        Vector3 heading = Point(4).Direction;

        // 2 degrees a frame while held: left turns counterclockwise seen from above.
        Hold("TrkEdLeft", 10);
        Assert.InRange(VectorHelper.SignedAngle(heading, Point(4).Direction, Vector3.up), -24.5f, -19.5f);
        Hold("TrkEdSlopeUp", 5);
        // The arcsine of the heading's y component gives its slope in degrees.
        Assert.InRange(Mathf.Asin(Point(4).Direction.y) * Mathf.Rad2Deg, 9.5f, 14.5f);
        // A tight tolerance: turning and sloping must leave the point where it was.
        Near(m_p4, Point(4).transform.position, 0.01f);
        AssertTrackFollowsSpline();
        AssertNoProblems();
    }

    [Fact]
    public void WidthTool_WidensAndNarrowsTheTrackAtTheSelectedPoint()
    {
        Click(m_p4);
        Run("click WidthTool");
        Hold("TrackEditorWidthUp", 20);
        float wider = Spline.BezierSpline.GetWidth(4);
        // Twenty frames from the default 16.0 must end between 18.0 and 18.3.
        Assert.InRange(wider, 18.0f, 18.3f);
        Assert.Contains("selected: point 4 (width " + wider.ToString("0.0", CultureInfo.InvariantCulture) + ",", Screen());
        // The helpers on both sides take the mean of their points.
        Assert.Equal((16.0f + wider) * 0.5f, Spline.BezierSpline.GetWidth(3), 3);
        Assert.Equal((16.0f + wider) * 0.5f, Spline.BezierSpline.GetWidth(5), 3);

        Hold("TrackEditorWidthDown", 10);
        // Ten frames of narrowing must take off between 0.95 and 1.25, and point 2 keeps exactly
        // 16.0.
        Assert.InRange(Spline.BezierSpline.GetWidth(4), wider - 1.25f, wider - 0.95f);
        Assert.Equal(16.0f, Spline.BezierSpline.GetWidth(2));
        AssertTrackFollowsSpline();
        AssertNoProblems();
    }

    [Fact]
    public void DistortTool_CurvesTheSelectedPair_AndTwistsTheSelectedPoint()
    {
        // A section is picked with the one it shares its helper with: the pair between two points.
        Click(SectionMiddle(2));
        Assert.Contains("selected: section 2, section 3 |", Screen());
        Run("click DistortTool");
        Vector3 helper = Point(3).transform.position;
        // The helper's distance from the midpoint of its two user points measures how far the pair
        // bows out.
        float bulge = Vector3.Distance(helper, (m_p2 + m_p4) * 0.5f);

        // Curve up turns the pair's start heading one way and its end heading the other: flatter.
        Hold("TrackEditorDistortCurveUp", 10);
        // The bow must shrink by more than 5 units while both end points stay put.
        Assert.True(Vector3.Distance(Point(3).transform.position, (m_p2 + m_p4) * 0.5f) < bulge - 5.0f);
        Near(m_p2, Point(2).transform.position, 0.01f);
        Near(m_p4, Point(4).transform.position, 0.01f);

        Click(m_p4);
        Hold("TrackEditorDistortTwistLeft", 10);
        // Ten frames of twist must tilt the normal at point 4 between 19.5 and 24.5 degrees from
        // straight up.
        Assert.InRange(Vector3.Angle(Vector3.up, Spline.BezierSpline.GetNormal(4)), 19.5f, 24.5f);
        AssertTrackFollowsSpline();
        AssertNoProblems();
    }

    [Fact]
    public void EditTool_DeletesTheSelectedPointOnlyOnceConfirmed()
    {
        Click(m_p4);
        Run("click EditTool", "press TrackEditorDeletePoint");
        Assert.Contains("This will delete the selected pointt. Are you sure?", Screen());

        Run("click No", "wait 1");
        // Answering No leaves all eight curves and closes the question.
        Assert.Equal(8, Spline.CurveCount);
        Assert.DoesNotContain("Are you sure?", Screen());

        Run("press TrackEditorDeletePoint", "click Yes", "wait 1");
        Assert.Equal(6, Spline.CurveCount);
        Assert.True(Spline.Loop);
        // Removing point 4 shifts the later points down two indices, so the old sixth point is now
        // Point(4).
        Near(m_p6, Point(4).transform.position, 0.01f);
        Assert.Contains("3 points, 6 sections, closed", Screen());
        AssertTrackFollowsSpline();
        AssertNoProblems();
    }

    [Fact]
    public void EditTool_SplitsTheSelectedPair_ItsHelperBecomingAPoint()
    {
        Click(SectionMiddle(2));
        Vector3 helper = Point(3).transform.position;
        Run("click EditTool", "press TrackEditorSplitSection", "wait 1");

        // Splitting adds a user point and two curves: the old helper becomes Point(4), new helpers
        // sit at 3 and 5, and the old Point(4) moves to 6.
        Assert.Equal(10, Spline.CurveCount);
        Assert.False(Point(4).IsHelper);
        Near(helper, Point(4).transform.position, 0.01f);
        Assert.True(Point(3).IsHelper && Point(5).IsHelper);
        Near(m_p4, Point(6).transform.position, 0.01f);
        // The selection is empty after the split.
        Assert.Contains("5 points, 10 sections, closed | selected:  |", Screen());
        AssertTrackFollowsSpline();
        AssertNoProblems();
    }

    [Fact]
    public void EditTool_BreaksASection_TheStretchRedrawnBetweenItsFixedEndsIsMergedBack()
    {
        Click(SectionMiddle(2));
        // The heading at the stretch's end is kept to check that the redrawn stretch meets it.
        Vector3 heading = Point(4).Direction;
        Run("click EditTool", "press TrackEditorBreakSection");
        Settle();

        // The sub-spline group: the stretch from m_p2 is drawn anew up to m_p4, the rest is frozen.
        Assert.IsType<TrackEditorSectionSampleTool>(Editor.CurrentTool);
        string screen = Screen();
        Assert.Contains("[TrackEditorCanvas/Panel/EditorPanel/ToolButtons/SectionSampleToolButton] Label: SectionSampleTool", screen);
        Assert.Contains("frozen track: point 2", screen);
        Assert.NotNull(Spline.BackgroundSpline);

        Vector3 middle = new Vector3(130, H, 70);
        Click(middle);
        Click(m_p4);

        Assert.IsType<TrackEditorMoveTool>(Editor.CurrentTool);
        Assert.True(Spline.Loop);
        Assert.Equal(10, Spline.CurveCount);
        Near(m_p2, Point(2).transform.position);
        // The new point is checked with a looser 2.0, as it comes from a whole-pixel click rather
        // than an existing point.
        Near(middle, Point(4).transform.position, 2.0f);
        Near(m_p4, Point(6).transform.position);
        Near(m_p6, Point(8).transform.position);
        // The redrawn stretch reaches m_p4 along its old heading.
        Assert.True(Vector3.Angle(heading, Point(6).Direction) < 1.0f);
        // Once merged, nothing of the frozen track is left to select.
        Assert.Empty(Spline.BackgroundSelectables);
        Assert.DoesNotContain("frozen track", Screen());
        AssertTrackFollowsSpline();
        AssertNoProblems();
    }

    [Fact]
    public void ModifiersTool_AddsMovesAndDeletesABoostPad()
    {
        Click(SectionMiddle(2));
        Run("click ModifiersTool", "press TrackEditorAddBoostPad");
        Settle();
        Assert.Contains("boost pads: section 2 at 1.00 across 0.50", Screen());
        Assert.Contains("Text: Delete boost pad", Screen());

        // Moved along a hundredth of the section a frame, over the helper into the next section.
        Hold("TrackEditorMoveModifierUp", 10);
        Hold("TrackEditorMoveModifierRight", 5);
        TrackEditorTrackModifier pad = Object.FindObjectOfType<TrackEditorTrackModifier>();
        Assert.Same(Spline.Sections[3], pad.Section);
        // After ten steps up and five right the pad is in section 3, near its start and a little
        // off centre.
        Assert.InRange(pad.Coordinates.x, 0.09f, 0.12f);
        Assert.InRange(pad.Coordinates.y, 0.55f, 0.57f);
        Vector3 position;
        Quaternion rotation;
        // Recomputes where these coordinates should place a pad, so the pad's transform is checked
        // against the section's own placement.
        pad.Section.ComputeModifierPosition(pad.Coordinates.x, pad.Coordinates.y, out position, out rotation);
        Near(position, pad.transform.position, 0.01f);

        Run("press TrackEditorDeletePoint");
        Assert.Contains("This will delete the selected modifier. Are you sure?", Screen());
        Run("click Yes", "wait 1");
        // Confirming deletes the pad itself, not a spline point, though the same delete action is
        // pressed.
        Assert.Empty(Object.FindObjectsOfType<TrackEditorTrackModifier>());
        Assert.DoesNotContain("boost pads", Screen());
        AssertNoProblems();
    }

    [Fact]
    public void ViewButton_CyclesTheCameraViews_AndPointsArePickedInEach()
    {
        // From a tool entered after the group's first one, which starts with no selection of its own.
        Run("click RotateTool");
        // The canvas's world camera is checked against the current camera after each switch.
        Canvas canvas = Object.FindObjectOfType<TrackEditorMainCanvas>().GetComponent<Canvas>();
        TrackEditorCamera first = Editor.CurrentCamera;
        Run("click View");
        Settle();
        Assert.Contains("editor: Flat view, RotateTool", Screen());
        Assert.False(first.gameObject.activeSelf);
        Assert.Same(Editor.CurrentCamera.Camera, canvas.worldCamera);
        // Looking straight down.
        Assert.True(Vector3.Angle(Vector3.down, Editor.CurrentCamera.transform.forward) < 1.0f);

        // Following the track.
        Run("click View");
        Settle();
        Assert.Contains("editor: TrackFollow view", Screen());
        Assert.Same(Editor.CurrentCamera.Camera, canvas.worldCamera);
        // Picks the first user point whose label is shown and not marked off screen; PointIndex /
        // 2 forms the number searched for, so index 6 looks for "point 3 ". First throws if no
        // point is visible.
        TrackEditorSplinePoint seen = new[] { 0, 2, 4, 6 }.Select(Point).First(point => Screen().Contains("point " + point.PointIndex / 2 + " ") && !Screen().Contains("point " + point.PointIndex / 2 + " off screen"));
        Click(seen.transform.position);
        Assert.True(seen.Selected);

        Run("click View");
        Settle();
        // The third press returns to the first camera, so the views cycle through three.
        Assert.Same(first, Editor.CurrentCamera);
        Click(m_p2);
        Assert.True(Point(2).Selected);
        Run("click View");
        Settle();
        Click(m_p4);
        Assert.True(Point(4).Selected);
        AssertNoProblems();
    }

    [Fact]
    public void GamepadCursor_MovesAllFourWays_AndSelectsThePointUnderIt()
    {
        // A pad touch shows the cursor; the mouse then moving onto point 4 brings it there.
        Run("axis MenuMoveHorizontal 1 joy0", "axis MenuMoveHorizontal 0 joy0", MouseAt(m_p4), "wait 1");
        TrackEditorCursorTool tool = (TrackEditorCursorTool)Editor.CurrentTool;
        Vector3 start = tool.CursorPosition;

        Run("axis MenuMoveHorizontal 1 joy0", "wait 20", "axis MenuMoveHorizontal 0 joy0");
        // Twenty frames of full right input must move the cursor 90 to 120 pixels.
        Assert.InRange(tool.CursorPosition.x, start.x + 90, start.x + 120);
        Run("axis MenuMoveVertical 1 joy0", "wait 20", "axis MenuMoveVertical 0 joy0");
        Assert.InRange(tool.CursorPosition.y, start.y + 90, start.y + 120);
        Assert.DoesNotContain("highlighted: point 4", Screen());

        Run("axis MenuMoveHorizontal -1 joy0", "wait 20", "axis MenuMoveHorizontal 0 joy0", "axis MenuMoveVertical -1 joy0", "wait 20", "axis MenuMoveVertical 0 joy0");
        // Going left and down for the same frames brings the cursor back within a pixel, and the
        // point is highlighted again.
        Near(start, tool.CursorPosition);
        Assert.Contains("highlighted: point 4", Screen());
        Run("press TrackEditorSelect joy0");
        Assert.True(Point(4).Selected);
        AssertNoProblems();
    }

    // ---- rules ----

    [Fact]
    public void Delete_IsOfferedForAUserPointOfALoopOfEightCurvesOrMore_NotTheStart_NorAPointAlreadyGone()
    {
        Run("click EditTool");
        Click(m_p0);
        Run("press TrackEditorDeletePoint");
        // The start point is never offered for deletion.
        Assert.DoesNotContain("Are you sure?", Screen());

        Click(m_p4);
        Run("press TrackEditorDeletePoint", "click Yes", "wait 1");
        // Eight curves drop to six, below the eight this rule needs, so no further point may be
        // deleted.
        Assert.Equal(6, Spline.CurveCount);

        // The deleted point stays in the tool's selection: pressing again must not delete another.
        Run("press TrackEditorDeletePoint");
        Assert.DoesNotContain("Are you sure?", Screen());
        Click(m_p6);
        // The old sixth point is now Point(4), so clicking its spot selects that index.
        Assert.True(Point(4).Selected);
        Run("press TrackEditorDeletePoint");
        Assert.DoesNotContain("Are you sure?", Screen());
        Assert.Equal(6, Spline.CurveCount);
        AssertNoProblems();
    }

    [Fact]
    public void Selection_ATapSelectsWithoutMoving_ADragMovesThePairUnderTheMouse_HelpersPickTheirPair_NothingClears()
    {
        Click(m_p4);
        Near(m_p4, Point(4).transform.position, 0.01f);

        // Dragging a section moves the two user points of its pair, not the selected point.
        Vector3 middle = SectionMiddle(2);
        // Dragging from a section's middle moves both user points of its pair by the same 10 units
        // in z.
        Run(MouseAt(middle), "wait 1", "hold TrackEditorSelect mouse", "wait 8", MouseAt(middle + new Vector3(0, 0, 10)), "release TrackEditorSelect mouse");
        Settle();
        Near(m_p2 + new Vector3(0, 0, 10), Point(2).transform.position, 1.0f);
        Near(m_p4 + new Vector3(0, 0, 10), Point(4).transform.position, 1.0f);
        // The point outside the pair keeps its place exactly.
        Near(m_p6, Point(6).transform.position, 0.01f);
        Assert.Contains("selected: section 2, section 3 |", Screen());

        // A helper is not picked: a click on it picks its pair.
        Click(m_p0);
        Click(Point(3).transform.position);
        Assert.Contains("selected: section 2, section 3 |", Screen());

        // The centre of the circuit hits nothing, and a click there leaves no selection.
        Click(new Vector3(80, H, 0));
        Assert.Contains("selected:  |", Screen());
        AssertNoProblems();
    }

    [Fact]
    public void BoostPads_NeedASelectedPair_AnOverlappingOneIsInvalidAndDroppedWithTheTool()
    {
        Run("click ModifiersTool", "press TrackEditorAddBoostPad");
        // With no pair selected the add command creates no pad.
        Assert.Empty(Object.FindObjectsOfType<TrackEditorTrackModifier>());

        Click(SectionMiddle(4));
        Run("press TrackEditorAddBoostPad");
        Settle();
        Run("press TrackEditorAddBoostPad", "wait 1");
        Assert.Contains("section 4 at 1.00 across 0.50 (invalid)", Screen());
        // A second pad added at the same spot exists but is marked invalid.
        Assert.Equal(2, Object.FindObjectsOfType<TrackEditorTrackModifier>().Length);
        Run("click EditTool", "wait 1");
        TrackEditorTrackModifier pad = Object.FindObjectOfType<TrackEditorTrackModifier>();
        Assert.False(pad.Invalid);
        // Leaving the modifiers tool drops the invalid pad and keeps the valid one.
        Assert.Single(Object.FindObjectsOfType<TrackEditorTrackModifier>());
        AssertNoProblems();
    }

    [Fact]
    public void BoostPads_KeepTheirDistanceAlongTheTrackWhenTheirStretchIsRedrawn()
    {
        Click(SectionMiddle(2));
        Run("click ModifiersTool", "press TrackEditorAddBoostPad");
        Settle();
        Hold("TrackEditorMoveModifierUp", 20);
        TrackEditorTrackModifier pad = Object.FindObjectOfType<TrackEditorTrackModifier>();
        // The pad's distance along the track is its section's start distance plus its fraction of
        // the section's length.
        float distance = pad.Section.ComputeStartDistance() + pad.Coordinates.x * pad.Section.Length;

        // The camera is zoomed with the wheel for 50 frames before the section is broken.
        Run("click EditTool", "axis TrackEditorCameraZoomWheel -1 mouse", "wait 50", "axis TrackEditorCameraZoomWheel 0 mouse", "press TrackEditorBreakSection");
        Settle();
        Click(new Vector3(120, H, 60));
        Click(m_p4);

        Assert.Equal(10, Spline.CurveCount);
        Assert.Same(pad, Object.FindObjectOfType<TrackEditorTrackModifier>());
        Assert.Contains(pad.Section, Spline.Sections);
        // After the redraw the pad must sit at the same distance along the track, to one decimal
        // place.
        Assert.Equal(distance, pad.Section.ComputeStartDistance() + pad.Coordinates.x * pad.Section.Length, 1);
        AssertNoProblems();
    }
}
