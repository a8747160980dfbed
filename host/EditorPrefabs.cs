/*
 * Builds in code the track editor prefab that a scene would otherwise hold, and turns a running
 * editor into one line of text. CreateTrackEditorPrefab makes the preset database and the shared
 * boost-pad prefab first, then three tool groups that point at each other, then the root editor
 * with its cameras, grid, spline, canvas and validator. Every reference is written into fields by
 * name through Fields.Set. Small helpers build tools, buttons, legend lines and UI children and
 * place them in screen pixels, and PresetPath generates each preset's spline from straight and arc
 * steps. Describe reads the spline, selection, frozen points and boost pads and projects their
 * positions through the current camera.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The track editor prefab as the main scene holds it (SceneDirector.m_trackEditorPrefab): cameras,
/// grid, spline, canvas, tool groups with their tools and buttons, validator and preset database.
/// </summary>
public static class EditorPrefabs
{
    /// <summary>Layer of the spline's points and sections (TrackEditor.m_editorSelectablesLayerMask).</summary>
    public const int SelectablesLayer = 9;
    /// <summary>Layer of the grid plane collider (TrackEditor.m_gridPlaneLayerMask).</summary>
    public const int GridPlaneLayer = 10;
    /// <summary>Layer of the boost pad modifiers (TrackEditorModifiersTool.m_modifiersLayerMask).</summary>
    public const int ModifiersLayer = 11;
    /// <summary>Height of the drawing plane (TrackEditor.m_defaultTrackHeight).</summary>
    public const float TrackHeight = 200.0f;

    /// <summary>
    /// Steps are ordered by reference: anything a field names is created before that field is set,
    /// and ButtonOn runs only after SetupGroup has stored a group's buttons. Returns the
    /// TrackEditor component on the root object.
    /// </summary>
    public static TrackEditor CreateTrackEditorPrefab()
    {
        // One database serves both the editor's m_presetDatabase and the canvas's preset browser,
        // so it is built first and handed to both.
        TrackEditorPresetDatabase presets = CreatePresetDatabase();
        // The same boost-pad prefab goes to the modifiers tool and to the spline.
        TrackEditorTrackModifier modifier = CreateModifierPrefab();

        // All three groups exist, empty, before any is set up, because each names another as its
        // next group: draw hands over to select, select points back to draw, and the sub-spline
        // group returns to select.
        TrackEditorToolGroup draw = GameObject.CreatePrefab("DrawToolGroup").AddComponent<TrackEditorToolGroup>();
        TrackEditorToolGroup select = GameObject.CreatePrefab("SelectToolGroup").AddComponent<TrackEditorToolGroup>();
        // Held as the base group type, but the component added is the sub-spline subclass.
        TrackEditorToolGroup subSpline = GameObject.CreatePrefab("SubSplineToolGroup").AddComponent<TrackEditorToolGroup_SubSpline>();

        // This options tool object is passed to both the draw and the select group, so one prefab
        // backs both buttons. Legend strings become the lines shown while the tool is active.
        TrackEditorTool options = Tool<TrackEditorOptionsTool>("OptionsTool", "Load, save, new track, exit");
        // The preset tool is likewise shared, by the draw group and the sub-spline group.
        TrackEditorTool preset = Tool<TrackEditorPresetTool>("PresetTool", "Append", "Scale", "Mirror", "Undo", "Back");

        // Drawing: the sample tool starts the track; closing the loop hands over to the select tools.
        SetupGroup(draw, true, select, false, true, true,
            Tool<TrackEditorSplineSampleTool>("SampleTool", "Add point", "Raise / lower", "Snap to start plane", "Undo"), preset, options);
        // Turns on the first button of the draw group, the sample tool's.
        ButtonOn(draw);

        TrackEditorModifiersTool modifiers = Tool<TrackEditorModifiersTool>("ModifiersTool", "Select", "Add boost pad", "Move boost pad", "Delete boost pad");
        // 1 << 11 = 2048, a mask holding only the layer that CreateModifierPrefab puts the editor
        // boost pad on.
        Fields.Set(modifiers, "m_modifiersLayerMask", (LayerMask)(1 << ModifiersLayer));
        Fields.Set(modifiers, "m_modifierEditorPrefab", modifier);
        Fields.Set(modifiers, "m_boostPadPrefab", TrackPrefabs.CreateBoostPadPrefab());
        TrackEditorEditTool edit = Tool<TrackEditorEditTool>("EditTool", "Select", "Delete point", "Split section", "Break section");
        // Breaking a section hands over to the sub-spline group, which is why that group had to
        // exist before this assignment.
        Fields.Set(edit, "m_breakToolGroupPrefab", subSpline);
        // Select group: not the startup group, next group draw, with play, new and load all
        // allowed. Buttons are placed in tool order at x = 70 + 110 * i, so MoveTool sits at 70,
        // PlayTool (index 6) at 730 and OptionsTool (index 7) at 800, all at y 680.
        SetupGroup(select, false, draw, true, true, true,
            Tool<TrackEditorMoveTool>("MoveTool", "Select", "Move", "Raise / lower"),
            Tool<TrackEditorRotateTool>("RotateTool", "Select", "Turn", "Slope"),
            Tool<TrackEditorWidthTool>("WidthTool", "Select", "Wider / narrower"),
            Tool<TrackEditorDistortTool>("DistortTool", "Select", "Curve", "Twist"),
            edit, modifiers,
            Tool<TrackEditorPlayTool>("PlayTool", "Play"), options);
        // Its first tool, MoveTool, starts with its button on.
        ButtonOn(select);

        // Redrawing a broken section: sampled up to the section's end, or with presets.
        SetupGroup(subSpline, false, select, false, false, false,
            Tool<TrackEditorSectionSampleTool>("SectionSampleTool", "Add point", "Raise / lower", "Undo"), preset);
        // The sub-spline group allows none of play, new or load; its first button is the section
        // sample tool's.
        ButtonOn(subSpline);

        GameObject root = GameObject.CreatePrefab("TrackEditor");
        TrackEditor editor = root.AddComponent<TrackEditor>();
        // One camera per view type, all aimed at (0, 200, 0) on the drawing plane: the orthogonal
        // one from 300 above and 250 back, the flat one from 450 straight above with forward as
        // its normal, the follow one from 60 to the side and 30 up.
        Fields.Set(editor, "m_cameraPrefabs", new TrackEditorCamera[]
        {
            CreateCamera("OrthogonalCamera", TrackEditorCamera.EViewType.Orthogonal, new Vector3(0, TrackHeight + 300, -250), new Vector3(0, TrackHeight, 0), Vector3.up),
            CreateCamera("FlatCamera", TrackEditorCamera.EViewType.Flat, new Vector3(0, TrackHeight + 450, 0), new Vector3(0, TrackHeight, 0), Vector3.forward),
            CreateCamera("TrackFollowCamera", TrackEditorCamera.EViewType.TrackFollow, new Vector3(-60, TrackHeight + 30, 0), new Vector3(0, TrackHeight, 0), Vector3.up)
        });
        TrackEditorGrid grid = GameObject.CreatePrefab("TrackEditorGrid").AddComponent<TrackEditorGrid>();
        // Layer 10 on the grid must stay in step with the editor's grid mask set below, 1 << 10 =
        // 1024.
        Fields.Set(grid, "m_gridPlaneLayer", GridPlaneLayer);
        Fields.Set(editor, "m_gridPlanePrefab", grid);
        TrackEditorSpline spline = GameObject.CreatePrefab("TrackEditorSpline").AddComponent<TrackEditorSpline>();
        // Layer 9 for points and sections, matched by the selectables mask 1 << 9 = 512 set below.
        Fields.Set(spline, "m_selectablesLayer", SelectablesLayer);
        // A plain Standard-shader material with no texture or colour set.
        Fields.Set(spline, "m_previewMaterial", new Material(Shader.Find("Standard")));
        Fields.Set(spline, "m_modifierPrefab", modifier);
        Fields.Set(editor, "m_splinePrefab", spline);
        Fields.Set(editor, "m_canvasPrefab", CreateCanvas(presets));
        Fields.Set(editor, "m_drawToolGroupPrefab", draw);
        Fields.Set(editor, "m_selectToolGroupPrefab", select);
        TrackValidator validator = GameObject.CreatePrefab("TrackValidator").AddComponent<TrackValidator>();
        // The warning icon over an invalid section, with a caption so that the screen shows it.
        Image warningIcon = GameObject.CreatePrefab("WarningIcon").AddComponent<Image>();
        // The caption is a UI child with its own RectTransform, built by Child<Text>.
        Child<Text>(warningIcon.gameObject, "Caption").text = "Invalid section";
        Fields.Set(validator, "m_warningIconMenu", warningIcon);
        // The out-of-bounds icon is a bare Image with no caption.
        Fields.Set(validator, "m_outOfBoundsIconMenu", GameObject.CreatePrefab("OutOfBoundsIcon").AddComponent<Image>());
        Fields.Set(editor, "m_trackValidatorPrefab", validator);
        Fields.Set(editor, "m_presetDatabase", presets);
        Fields.Set(editor, "m_editorSelectablesLayerMask", (LayerMask)(1 << SelectablesLayer));
        Fields.Set(editor, "m_gridPlaneLayerMask", (LayerMask)(1 << GridPlaneLayer));
        // The same 200 that the camera defaults are offset from, so every view is centred on the
        // drawing plane.
        Fields.Set(editor, "m_defaultTrackHeight", TrackHeight);

        // The views button (inspector-wired in a scene): a canvas of the editor's own, so the
        // listener reaches the live editor once the prefab is instantiated.
        GameObject viewCanvas = Child<RectTransform>(root, "ViewCanvas").gameObject;
        // Child<RectTransform> returns the new RectTransform; the Canvas is added to its object.
        viewCanvas.AddComponent<Canvas>();
        Image viewImage = Child<Image>(viewCanvas, "ViewButton");
        // Top right of the 1280 x 720 screen, on the same row (y 680) as the tool buttons.
        Place(viewImage, 1220, 680, 100, 40);
        viewImage.gameObject.AddComponent<Button>().onClick.AddPersistentListener(editor, "ChangeCamera");
        // The label carries the shown text; the console's click by text finds the enclosing
        // Selectable through a label like this one.
        Child<Text>(viewImage.gameObject, "Label").text = "View";
        return editor;
    }

    /// <summary>
    /// The editor as the screen shows it: view, tool, spline (user points with their screen place),
    /// selected and highlighted points and sections, boost pads.
    /// </summary>
    public static string Describe(TrackEditor editor)
    {
        // Found by scene search rather than through the editor, so the first TrackEditorSpline
        // found is the one described.
        TrackEditorSpline spline = Object.FindObjectOfType<TrackEditorSpline>();
        TrackEditorTool tool = editor.CurrentTool;
        // Until spline, tool and camera all exist there is nothing to project, so the bare word
        // editor is returned.
        if (spline == null || tool == null || editor.CurrentCamera == null)
        {
            return "editor";
        }
        List<string> points = new List<string>();
        List<string> sections = new List<string>();
        List<string> selected = new List<string>();
        List<string> highlighted = new List<string>();
        // One pass covers points and sections: index k also names section k while k <
        // Sections.Count; control points past that add no section.
        for (int k = 0; k < spline.ControlPoints.Count; ++k)
        {
            // Helpers are skipped, so points.Count in the summary counts user points only.
            if (!spline.ControlPoints[k].IsHelper)
            {
                points.Add(Name(spline.ControlPoints[k]) + " " + OnScreen(editor, spline.ControlPoints[k].transform.position));
            }
            if (k < spline.Sections.Count)
            {
                // The midpoint is the curve value at 0.5 from index 2 * k, the same doubled
                // indexing that Name undoes by halving PointIndex; it is taken to world space
                // through the spline's transform before projection.
                sections.Add(Name(spline.Sections[k]) + " " + OnScreen(editor, spline.BezierSpline.transform.TransformPoint(spline.BezierSpline.GetPoint(2 * k, 0.5f))));
            }
        }
        // Selection and highlight are read from points and sections alike; only selected user
        // points get the Shape suffix.
        foreach (TrackEditorSelectable item in spline.ControlPoints.Concat(spline.Sections))
        {
            if (item.Selected)
            {
                selected.Add(Name(item) + (item is TrackEditorSplinePoint && !item.IsHelper ? Shape(spline, (TrackEditorSplinePoint)item) : ""));
            }
            if (item.Highlighted)
            {
                highlighted.Add(Name(item));
            }
        }
        List<string> frozen = new List<string>();
        // Background selectables count as frozen track only when they are user points with an
        // enabled collider; helpers and sections are left out.
        foreach (TrackEditorSelectable point in spline.BackgroundSelectables)
        {
            if (point is TrackEditorSplinePoint && !point.IsHelper && point.GetComponent<Collider>().enabled)
            {
                frozen.Add(Name(point) + " " + OnScreen(editor, point.transform.position));
            }
        }
        List<string> pads = new List<string>();
        foreach (TrackEditorTrackModifier pad in Object.FindObjectsOfType<TrackEditorTrackModifier>())
        {
            // Coordinates print with invariant culture and two decimals, e.g. "section 2 at 0.50
            // across -0.25 (invalid)"; a pad with no section reads "off track".
            pads.Add((pad.Section != null ? "section " + pad.Section.SectionIndex : "off track") + " at " + pad.Coordinates.x.ToString("0.00", CultureInfo.InvariantCulture) + " across " + pad.Coordinates.y.ToString("0.00", CultureInfo.InvariantCulture) + (pad.Invalid ? " (invalid)" : ""));
        }
        TrackEditorCursorTool cursorTool = tool as TrackEditorCursorTool;
        // The cursor object is read by name from the cursor tool's m_cursor field; any other tool
        // leaves it null and the pad cursor part is dropped.
        GameObject cursor = cursorTool != null ? (GameObject)Fields.Get(cursorTool, "m_cursor") : null;
        // Parts join with " | " in a fixed order: view and tool, counts (", closed" for a loop),
        // pad cursor while its object is active, selected, highlighted, boost pads when any,
        // on-screen points, section midpoints, frozen track when any. Lists join with ", " and may
        // be empty.
        return "editor: " + editor.CurrentCamera.ViewType + " view, " + tool.ToolName + " | " + points.Count + " points, " + spline.Sections.Count + " sections" + (spline.Loop ? ", closed" : "")
            + (cursor != null && cursor.activeSelf ? " | pad cursor " + Mathf.RoundToInt(cursor.transform.position.x) + "," + Mathf.RoundToInt(cursor.transform.position.y) : "")
            + " | selected: " + string.Join(", ", selected) + " | highlighted: " + string.Join(", ", highlighted)
            + (pads.Count > 0 ? " | boost pads: " + string.Join(", ", pads) : "") + " | on screen: " + string.Join(", ", points) + " | " + string.Join(", ", sections) + (frozen.Count > 0 ? " | frozen track: " + string.Join(", ", frozen) : "");
    }

    /// <summary>Width and heading, slope and bank (degrees) of the track at a point.</summary>
    private static string Shape(TrackEditorSpline spline, TrackEditorSplinePoint point)
    {
        Vector3 dir = point.Direction;
        // Bank is the signed angle about the travel direction from world up, flattened onto the
        // plane across that direction, to the point's normal; level track with a normal equal to
        // world up gives 0.
        float bank = Utils.VectorHelper.SignedAngle(Vector3.ProjectOnPlane(Vector3.up, dir), point.Normal, dir);
        // Heading is atan2(x, z), so +z reads 0 and +x reads 90; slope is the asin of the
        // direction's height, clamped to [-1, 1] so rounding just past 1 cannot make Asin return
        // NaN. E.g. direction (0, 0.5, 0.866) gives slope 30. Width is looked up at PointIndex /
        // 2.
        return " (width " + spline.BezierSpline.GetWidth(point.PointIndex / 2).ToString("0.0", CultureInfo.InvariantCulture) + ", heading " + Mathf.RoundToInt(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg)
            + ", slope " + Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp(dir.y, -1, 1)) * Mathf.Rad2Deg) + ", bank " + Mathf.RoundToInt(bank) + ")";
    }

    private static string OnScreen(TrackEditor editor, Vector3 world)
    {
        // WorldToScreenPoint gives pixels in x and y and depth in z; z <= 0 means behind the
        // camera.
        Vector3 screen = editor.CurrentCamera.Camera.WorldToScreenPoint(world);
        // The bounds are inclusive, so a point exactly on the right or top edge still counts as
        // seen; e.g. (640.4, 360.6, 50) prints 640,361.
        bool seen = screen.z > 0 && screen.x >= 0 && screen.x <= Screen.width && screen.y >= 0 && screen.y <= Screen.height;
        return seen ? Mathf.RoundToInt(screen.x) + "," + Mathf.RoundToInt(screen.y) : "off screen";
    }

    private static string Name(TrackEditorSelectable item)
    {
        TrackEditorSplineSection section = item as TrackEditorSplineSection;
        TrackEditorSplinePoint point = item as TrackEditorSplinePoint;
        // PointIndex is halved with integer division, so indices 6 and 7 both print as 3, with
        // helper or point chosen by IsHelper. Any other selectable falls back to its object name.
        return section != null ? "section " + section.SectionIndex : point != null ? (point.IsHelper ? "helper " : "point ") + point.PointIndex / 2 : item.name;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // worldPositionStays false keeps the child's local transform as created, so it sits at the
        // parent's origin.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>A UI child (with a RectTransform) holding a T.</summary>
    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = Child(parent, name);
        RectTransform rect = child.AddComponent<RectTransform>();
        // When T is RectTransform the new rect is returned itself; for any other T the cast gives
        // null and T is added beside the rect, e.g. Child<Text> yields a Text on an object that
        // already has a RectTransform.
        return rect as T ?? child.AddComponent<T>();
    }

    /// <summary>A menu's serialized lists of input-specific elements exist, empty, as in a scene file.</summary>
    private static T Menu<T>(T menu) where T : MenuBase
    {
        Fields.Set(menu, "m_mouseSpecificElements", new List<UIBehaviour>());
        Fields.Set(menu, "m_gamepadSpecificElements", new List<UIBehaviour>());
        return menu;
    }

    private static List<TrackEditorLegendBlock.SLegendItemData> Legend(string[] texts)
    {
        List<TrackEditorLegendBlock.SLegendItemData> items = new List<TrackEditorLegendBlock.SLegendItemData>();
        foreach (string text in texts)
        {
            // Each global legend line gets an empty separator string.
            items.Add(new TrackEditorLegendBlock.SLegendItemData { m_text = text, m_separator = "" });
        }
        return items;
    }

    private static TrackEditorCamera CreateCamera(string name, TrackEditorCamera.EViewType viewType, Vector3 position, Vector3 target, Vector3 normal)
    {
        GameObject go = GameObject.CreatePrefab(name);
        go.AddComponent<Camera>().farClipPlane = 5000.0f;
        TrackEditorCamera camera = go.AddComponent<TrackEditorCamera>();
        Fields.Set(camera, "m_defaultPosition", position);
        Fields.Set(camera, "m_defaultTarget", target);
        Fields.Set(camera, "m_defaultNormal", normal);
        Fields.Set(camera, "m_viewType", viewType);
        // View changes take 0.25 along an ease-in-out curve from (0, 0) to (1, 1).
        Fields.Set(camera, "m_viewTransitionLength", 0.25f);
        Fields.Set(camera, "m_viewTransitionCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
        Fields.Set(camera, "m_gridMaterial", new Material(Shader.Find("Standard")));
        Fields.Set(camera, "m_gridSide", 1000);
        Fields.Set(camera, "m_gridStep", 10);
        return camera;
    }

    /// <summary>A tool prefab with its brush or cursor and the legend block it shows while active.</summary>
    private static T Tool<T>(string name, params string[] legend) where T : TrackEditorTool
    {
        GameObject go = GameObject.CreatePrefab(name);
        T tool = go.AddComponent<T>();
        // The brush and cursor checks are independent, so a tool of both kinds gets both prefabs.
        if (tool is TrackEditorBrushTool)
        {
            Fields.Set(tool, "m_brushPrefab", GameObject.CreatePrefab("Brush"));
        }
        if (tool is TrackEditorCursorTool)
        {
            Image cursor = GameObject.CreatePrefab("Cursor").AddComponent<Image>();
            // raycastTarget false keeps the cursor image out of UI raycasts, so it does not catch
            // clicks meant for what lies under it.
            cursor.raycastTarget = false;
            Fields.Set(tool, "m_cursorPrefab", cursor.gameObject);
        }
        GameObject block = GameObject.CreatePrefab(name + "Legend");
        // Every tool's legend block takes the same place, 1120,300, at 300 x 120.
        Place(block.AddComponent<RectTransform>(), 1120, 300, 300, 120);
        block.AddComponent<TrackEditorLegendBlock>();
        foreach (string text in legend)
        {
            // Each legend string becomes a child named after it and a legend item whose Setup gets
            // the string as its last argument, with no icons.
            LegendItem(Child(block, text)).Setup(null, null, "", null, null, text);
        }
        Fields.Set(tool, "m_legendPrefab", block.GetComponent<TrackEditorLegendBlock>());
        return tool;
    }

    /// <summary>A group with one toggle button per tool (the button carries the tool's tooltip).</summary>
    private static void SetupGroup(TrackEditorToolGroup group, bool startup, TrackEditorToolGroup next, bool allowPlay, bool allowNew, bool allowLoad, params TrackEditorTool[] tools)
    {
        TrackEditorToolButton[] buttons = new TrackEditorToolButton[tools.Length];
        for (int i = 0; i < tools.Length; ++i)
        {
            GameObject go = GameObject.CreatePrefab(tools[i].name + "Button");
            // Buttons line up left to right: index 0 at x 70, index 1 at 180, index 2 at 290, each
            // 100 wide with 10 between.
            Place(go.AddComponent<Image>(), 70 + 110 * i, 680, 100, 40);
            Toggle toggle = go.AddComponent<Toggle>();
            buttons[i] = go.AddComponent<TrackEditorToolButton>();
            // The toggle reaches its tool button through a persistent listener bound by method
            // name.
            toggle.onValueChanged.AddPersistentListener(buttons[i], "OnToggleChanged");
            TrackEditorGlobalTooltip tooltip = go.AddComponent<TrackEditorGlobalTooltip>();
            // The tooltip text is the tool's object name, the same as the button's label.
            Fields.Set(tooltip, "m_tooltipText", tools[i].name);
            Fields.Set(tooltip, "m_onSelect", true);
            Child<Text>(go, "Label").text = tools[i].name;
        }
        // The tool and button arrays are parallel: button i belongs to tool i.
        Fields.Set(group, "m_isStartupGroup", startup);
        Fields.Set(group, "m_toolPrefabs", tools);
        Fields.Set(group, "m_toolButtonPrefabs", buttons);
        Fields.Set(group, "m_nextToolGroupPrefab", next);
        Fields.Set(group, "m_allowPlay", allowPlay);
        Fields.Set(group, "m_allowNew", allowNew);
        Fields.Set(group, "m_allowLoad", allowLoad);
    }

    /// <summary>The button of the group's default tool (the first) starts on.</summary>
    private static void ButtonOn(TrackEditorToolGroup group)
    {
        // Reads back the array SetupGroup stored, so it must run after it; buttons[0] needs at
        // least one tool, and each group here has two or more.
        TrackEditorToolButton[] buttons = (TrackEditorToolButton[])Fields.Get(group, "m_toolButtonPrefabs");
        // The on state is written straight into the toggle's m_isOn field, as a scene file stores
        // it.
        Fields.Set(buttons[0].GetComponent<Toggle>(), "m_isOn", true);
    }

    /// <summary>Screen place of a UI element (pixels of the 1280 x 720 screen; no layout engine).</summary>
    private static void Place(Component ui, float x, float y, float width, float height)
    {
        // localPosition carries the pixel place directly and sizeDelta the size; the object must
        // already have a RectTransform or GetComponent returns null.
        ui.transform.localPosition = new Vector3(x, y, 0);
        ui.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    /// <summary>A legend line: its text, the mouse and pad icons and their alternates.</summary>
    private static TrackEditorLegendItem LegendItem(GameObject go)
    {
        // The RectTransform comes first so the item and its children are UI objects.
        go.AddComponent<RectTransform>();
        TrackEditorLegendItem item = Menu(go.AddComponent<TrackEditorLegendItem>());
        Fields.Set(item, "m_text", Child<Text>(go, "Text"));
        Fields.Set(item, "m_mouseImage", Child<Image>(go, "MouseIcon"));
        Fields.Set(item, "m_gamepadImage", Child<Image>(go, "GamepadIcon"));
        Fields.Set(item, "m_separatorText", Child<Text>(go, "Separator"));
        Fields.Set(item, "m_altMouseImage", Child<Image>(go, "AltMouseIcon"));
        Fields.Set(item, "m_altGamepadImage", Child<Image>(go, "AltGamepadIcon"));
        return item;
    }

    private static TrackEditorMainCanvas CreateCanvas(TrackEditorPresetDatabase presets)
    {
        GameObject root = GameObject.CreatePrefab("TrackEditorCanvas");
        root.AddComponent<RectTransform>();
        root.AddComponent<Canvas>();
        TrackEditorMainCanvas canvas = root.AddComponent<TrackEditorMainCanvas>();
        GameObject editorPanel = Child<RectTransform>(Child<RectTransform>(root, "Panel").gameObject, "EditorPanel").gameObject;
        // The editor panel, nested under Panel in the canvas root, carries a global legend of
        // three fixed lines.
        Fields.Set(editorPanel.AddComponent<TrackEditorGlobalLegend>(), "m_items", Legend(new string[] { "Rotate camera", "Zoom", "Previous / next tool" }));
        Fields.Set(canvas, "m_editorPanel", editorPanel);

        TrackEditorLegendBlock legend = Child<TrackEditorLegendBlock>(editorPanel, "Legend");
        Place(legend, 1120, 150, 300, 120);
        TrackEditorLegendItem legendItem = LegendItem(GameObject.CreatePrefab("LegendItem"));
        // The legend block and the legend item prefab it is given both sit at 1120,150; the item
        // is one 20-pixel line high.
        Place(legendItem, 1120, 150, 300, 20);
        Fields.Set(legend, "m_legendItemPrefab", legendItem);
        Fields.Set(canvas, "m_legendPanel", legend);

        // The tool buttons panel carries a ToggleGroup.
        Fields.Set(canvas, "m_toolButtonsPanel", Child<ToggleGroup>(editorPanel, "ToolButtons").gameObject);
        Text tooltip = Child<Text>(editorPanel, "Tooltip");
        // 640 is the middle of the 1280-wide screen; the tooltip is a 600 x 30 line near the top.
        Place(tooltip, 640, 630, 600, 30);
        Fields.Set(canvas, "m_tooltipText", tooltip);

        // Both panels wait hidden until their tool shows them.
        TrackEditorPresetBrowser browser = Menu(Child<TrackEditorPresetBrowser>(editorPanel, "PresetBrowser"));
        browser.gameObject.SetActive(false);
        Place(browser, 1120, 450, 300, 300);
        Text hierarchy = Child<Text>(browser.gameObject, "Hierarchy");
        // In the browser's own space the hierarchy line sits 130 above its centre and the 200-high
        // list at the centre.
        Place(hierarchy, 0, 130, 300, 30);
        Fields.Set(browser, "m_hierarchyText", hierarchy);
        RectTransform list = Child<RectTransform>(browser.gameObject, "List");
        Place(list, 0, 0, 300, 200);
        Fields.Set(browser, "m_listPanel", list.gameObject);
        Fields.Set(browser, "m_itemPrefab", CreateListItem());
        Fields.Set(browser, "m_presetDatabase", presets);
        Fields.Set(canvas, "m_presetBrowser", browser);

        TrackEditorOptionsPanel optionsPanel = Menu(Child<TrackEditorOptionsPanel>(editorPanel, "OptionsPanel"));
        optionsPanel.gameObject.SetActive(false);
        Place(optionsPanel, 1120, 450, 300, 300);
        // y starts at 100 and drops 50 per button: Play 100, Load 50, Save 0, New -50, Exit -100.
        float y = 100;
        // The load and save icons are empty sprites.
        Fields.Set(optionsPanel, "m_loadIcon", new Sprite());
        Fields.Set(optionsPanel, "m_saveIcon", new Sprite());
        foreach (string action in new string[] { "Play", "Load", "Save", "New", "Exit" })
        {
            Image image = Child<Image>(optionsPanel.gameObject, action + "Button");
            Place(image, 0, y, 200, 40);
            y -= 50;
            Button button = image.gameObject.AddComponent<Button>();
            // New is wired to OnClick_Clear; every other action to OnClick_ plus its name, e.g.
            // OnClick_Save.
            button.onClick.AddPersistentListener(optionsPanel, action == "New" ? "OnClick_Clear" : "OnClick_" + action);
            Child<Text>(button.gameObject, "Label").text = action;
            // The field name is the action in lower case, e.g. m_newButton for New.
            Fields.Set(optionsPanel, "m_" + action.ToLowerInvariant() + "Button", button);
        }
        Fields.Set(canvas, "m_optionsPanel", optionsPanel);
        return canvas;
    }

    /// <summary>
    /// A row of the preset browser: a click (mouse) previews, a second click or a submit validates;
    /// moving onto it with the keys or a pad previews it too.
    /// </summary>
    private static ItemListButton CreateListItem()
    {
        GameObject go = GameObject.CreatePrefab("PresetListItem");
        // Each row is 280 x 30, narrower than the 300-wide list.
        go.AddComponent<Image>().GetComponent<RectTransform>().sizeDelta = new Vector2(280, 30);
        Button button = go.AddComponent<Button>();
        ItemListButton item = go.AddComponent<ItemListButton>();
        button.onClick.AddPersistentListener(item, "OnClick");
        // The Select trigger calls the item's Select when navigation moves onto the row, beside
        // the click handler.
        EventTrigger.Entry onSelect = new EventTrigger.Entry { eventID = EventTriggerType.Select };
        onSelect.callback.AddPersistentListener(item, "Select");
        go.AddComponent<EventTrigger>().triggers.Add(onSelect);
        // The label child gets no text here.
        Child<Text>(go, "Label");
        return item;
    }

    /// <summary>The editor boost pad: a trigger box on the modifiers layer, shared by the spline and the modifiers tool.</summary>
    private static TrackEditorTrackModifier CreateModifierPrefab()
    {
        GameObject go = GameObject.CreatePrefab("EditorBoostPad");
        go.layer = ModifiersLayer;
        Mesh mesh = new Mesh();
        // The four corners span 8 x 8 in x and z, rising from height 0 at z = -4 to height 1 at z
        // = 4; the two triangles share vertices 0 and 2.
        mesh.vertices = new Vector3[] { new Vector3(-4, 0, -4), new Vector3(4, 0, -4), new Vector3(4, 1, 4), new Vector3(-4, 1, 4) };
        mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
        // Bounds are recomputed after the vertices are set so they cover the new corners.
        mesh.RecalculateBounds();
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        BoxCollider box = go.AddComponent<BoxCollider>();
        // The trigger box takes the mesh's 8 x 1 x 8 extent; as a trigger it reports overlaps
        // without blocking.
        box.size = new Vector3(8, 1, 8);
        box.isTrigger = true;
        TrackEditorTrackModifier modifier = go.AddComponent<TrackEditorTrackModifier>();
        Fields.Set(modifier, "m_invalidColor", Color.red);
        Fields.Set(modifier, "m_highlightedColor", Color.yellow);
        Fields.Set(modifier, "m_selectedColor", Color.green);
        TrackEditorGlobalLegend legend = go.AddComponent<TrackEditorGlobalLegend>();
        Fields.Set(legend, "m_items", Legend(new string[] { "Move boost pad", "Delete boost pad" }));
        // The pad's own two-line legend starts disabled.
        legend.enabled = false;
        return modifier;
    }

    // ---- presets ----

    private static TrackEditorPresetDatabase CreatePresetDatabase()
    {
        GameObject root = GameObject.CreatePrefab("TrackEditorPresets");
        TrackEditorPresetDatabase database = root.AddComponent<TrackEditorPresetDatabase>();
        // Presets list in browser order, and their arcs add up: Turn 45 is two 22.5° arcs, Turn 90
        // two 45° arcs, Hairpin four 45° arcs (180°), S-bend 45° right then 45° left.
        Fields.Set(database, "m_categories", new List<TrackEditorPresetCategory>
        {
            Category("Straights",
                Preset(root, "Straight", new PresetPath().Straight(30).Straight(30)),
                Preset(root, "Long straight", new PresetPath().Straight(30).Straight(30).Straight(30).Straight(30))),
            Category("Turns",
                Preset(root, "Turn 45", new PresetPath().Arc(22.5f, 80).Arc(22.5f, 80)),
                Preset(root, "Turn 90", new PresetPath().Arc(45, 60).Arc(45, 60)),
                Preset(root, "Hairpin", new PresetPath().Arc(45, 50).Arc(45, 50).Arc(45, 50).Arc(45, 50)),
                Preset(root, "S-bend", new PresetPath().Arc(22.5f, 42.43f).Arc(22.5f, 42.43f).Arc(-22.5f, 42.43f).Arc(-22.5f, 42.43f))),
            Category("Loops",
                Preset(root, "Loop", new PresetPath().Loop(8, 40, 24)))
        });
        // The stub, a 40-unit straight of two curves, is kept apart from the categories in its own
        // field.
        Fields.Set(database, "m_stubPreset", Preset(root, "Stub", new PresetPath().Straight(20).Straight(20)));
        return database;
    }

    private static TrackEditorPresetCategory Category(string displayName, params TrackEditorPreset[] presets)
    {
        TrackEditorPresetCategory category = new TrackEditorPresetCategory();
        Fields.Set(category, "m_displayName", displayName);
        Fields.Set(category, "m_presets", new List<TrackEditorPreset>(presets));
        return category;
    }

    private static TrackEditorPreset Preset(GameObject database, string displayName, PresetPath path)
    {
        // Each preset's spline lives on a child of the database object named after the preset.
        QuadraticBezier bezier = Child(database, displayName).AddComponent<QuadraticBezier>();
        bezier.SetFromSaveData(path.SaveData());
        TrackEditorPreset preset = new TrackEditorPreset();
        Fields.Set(preset, "m_displayName", displayName);
        Fields.Set(preset, "m_bezier", bezier);
        return preset;
    }

    /// <summary>
    /// A preset's quadratic spline, curve by curve, starting at the origin heading +z with +y up:
    /// each curve is a straight or an arc whose control point is where its end tangents meet.
    /// </summary>
    private sealed class PresetPath
    {
        /// <summary>
        /// After n curves this holds 2n + 1 points: the start, then a control and an end per curve.
        /// </summary>
        private readonly List<Vector3> m_points = new List<Vector3> { Vector3.zero };
        /// <summary>
        /// After n curves this holds n + 1 normals, one per curve end.
        /// </summary>
        private readonly List<Vector3> m_normals = new List<Vector3> { Vector3.up };
        /// <summary>
        /// Heading and up are the frame at the last end; each curve rotates both.
        /// </summary>
        private Vector3 m_heading = Vector3.forward;
        private Vector3 m_up = Vector3.up;

        public PresetPath Straight(float length)
        {
            // Half the length goes on each side of the control point, so Straight(30) moves the
            // end 30 along the heading.
            return Curve(Quaternion.identity, length * 0.5f, Vector3.zero);
        }

        /// <summary>Turns by angle degrees (right when positive) on a circle of the given radius.</summary>
        public PresetPath Arc(float angle, float radius)
        {
            // The tangent length r * tan(|a| / 2) puts the control where a circular arc's end
            // tangents meet; e.g. a 45° arc of radius 60 has tangents of about 24.85. Turning
            // about the current up vector goes right for positive angles.
            return Curve(Quaternion.AngleAxis(angle, m_up), radius * Mathf.Tan(Mathf.Abs(angle) * 0.5f * Mathf.Deg2Rad), Vector3.zero);
        }

        /// <summary>A full vertical loop in curves arcs, drifting sideways by drift so it does not meet itself.</summary>
        public PresetPath Loop(int curves, float radius, float drift)
        {
            // With 8 curves each turns 45°, and radius 40 gives tangents of about 16.57.
            float angle = 360.0f / curves;
            for (int i = 0; i < curves; ++i)
            {
                // As heading and up both turn about this same axis, right stays fixed through the
                // loop.
                Vector3 right = Vector3.Cross(m_up, m_heading);
                // The negative angle about right pitches the heading upward. The drift is split
                // over the curves along world +x: 24 over 8 curves moves each end by 3.
                Curve(Quaternion.AngleAxis(-angle, right), radius * Mathf.Tan(angle * 0.5f * Mathf.Deg2Rad), Vector3.right * (drift / curves));
            }
            return this;
        }

        private PresetPath Curve(Quaternion turn, float tangent, Vector3 shift)
        {
            Vector3 start = m_points[m_points.Count - 1];
            // Half the shift goes on the control and half again on the end, so each curve's end
            // moves by the whole shift.
            Vector3 control = start + m_heading * tangent + shift * 0.5f;
            m_heading = turn * m_heading;
            m_up = turn * m_up;
            m_points.Add(control);
            m_points.Add(control + m_heading * tangent + shift * 0.5f);
            // One normal per curve end, the up vector after the turn: unchanged by flat arcs,
            // rolled by loop curves.
            m_normals.Add(m_up);
            return this;
        }

        public Bezier.BezierSaveData SaveData()
        {
            Bezier.BezierSaveData data = new Bezier.BezierSaveData();
            data.m_points = m_points.ToArray();
            data.m_normals = m_normals.ToArray();
            // Curvatures, widths and modes are sized by the normals, one entry per curve end;
            // curvatures stay 0, widths are 16 and modes Aligned. E.g. Straight(30).Straight(30)
            // gives 5 points and 3 of each.
            data.m_curvatures = new float[m_normals.Count];
            data.m_widths = new float[m_normals.Count];
            data.m_modes = new Bezier.ControlPointMode[m_normals.Count];
            for (int i = 0; i < m_normals.Count; ++i)
            {
                data.m_widths[i] = 16.0f;
                data.m_modes[i] = Bezier.ControlPointMode.Aligned;
            }
            return data;
        }
    }
}
