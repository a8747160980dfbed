/*
 * Provides the shared base for track editor tools: input wiring, camera control, cursor and grid
 * raycasting, and selection and highlight bookkeeping, leaving per-frame work and the display name
 * to subclasses. Setup stores the collaborators. OnEnter registers Rewired delegates, shows the
 * legend, resets the grid, creates a per-visit camera spline object and then calls DoOnEnter.
 * Update runs DoUpdate unless the tool is suspended or done, and also handles mouse-drag camera
 * rotation. OnLeave undoes OnEnter. Every camera move runs the begin, transition and end
 * callbacks, which suspend the tool, realign the grid and refresh icons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

/// <summary>
/// Subclasses implement DoUpdate and GetToolName. Setup must run before OnEnter, because OnEnter,
/// Update and the camera handlers dereference Player, Camera, Grid and TrackSpline; OnEnter only
/// logs an error for null members and carries on.
/// </summary>
public abstract class TrackEditorTool : MonoBehaviour
{
    public string ToolName { get { return GetToolName(); } }

    /// <summary>
    /// Cleared by OnEnter. While true, Update skips DoUpdate, but mouse-drag camera rotation still
    /// runs.
    /// </summary>
    public bool IsDone { get; set; }

    public Player Player { get; set; }

    public TrackEditorCamera Camera { get; set; }

    /// <summary>
    /// Write-only. ChangeCamera reads the target this sets; RefreshCamera also overwrites it.
    /// </summary>
    public TrackEditorSplinePoint CameraTarget { set { m_currentCameraTarget = value; } }

    public List<TrackEditorSelectable> SelectedItems { get { return m_selectedItems; } set { m_selectedItems = value; } }

    /// <summary>
    /// MinHeight, MaxHeight, SideLength and Origin are static, so every tool instance shares the
    /// same limits used by ApplyGlobalLimitsConstraints.
    /// </summary>
    public static float MinHeight { get; set; }

    public static float MaxHeight { get; set; }

    public static float SideLength { get; set; }

    /// <summary>
    /// Half the side length, e.g. SideLength 1000 gives 500, so x and z clamp to Origin ± 500.
    /// </summary>
    public static float SideRadius { get { return SideLength * 0.5f; } }

    public static Vector3 Origin { get; set; }

    public TrackEditorToolGroup NextToolGroupInstance { get; set; }

    /// <summary>
    /// The setter pushes the flag only to items that are in SelectedItems at the moment of
    /// assignment.
    /// </summary>
    public bool Suspended
    {
        get
        {
            return m_suspended;
        }
        set
        {
            m_suspended = value;

            for (int i = 0; i < SelectedItems.Count; ++i)
            {
                SelectedItems[i].Suspended = value;
            }
        }
    }

    /// <summary>
    /// Each get builds a new GridDescription, so changing the returned object does not affect the
    /// tool until it is assigned back through the setter.
    /// </summary>
    public GridDescription GridDesc
    {
        get
        {
            GridDescription desc = new GridDescription();

            desc.Origin = m_gridPlaneOrigin;
            desc.Direction = m_gridPlaneDir;
            desc.Normal = m_gridPlaneNormal;

            return desc;
        }
        set
        {
            m_gridPlaneOrigin = value.Origin;
            m_gridPlaneDir = value.Direction;
            m_gridPlaneNormal = value.Normal;
        }
    }

    protected TrackEditorSpline TrackSpline { get; set; }
    protected TrackEditorGrid Grid { get; set; }
    protected TrackEditorMainCanvas Canvas { get; set; }
    protected List<TrackEditorSelectable> HighlightedItems { get { return m_highlightedItems; } }

    protected bool OperateOnSelected { get; set; }

    protected TrackEditorPresetDatabase PresetDatabase { get; private set; }
    protected TrackEditor TrackEditor { get; private set; }

    [SerializeField]
    TrackEditorLegendBlock m_legendPrefab;
    /// <summary>
    /// Set by CameraTarget or RefreshCamera. While it is null, ChangeCamera only swaps the camera
    /// reference.
    /// </summary>
    protected TrackEditorSplinePoint m_currentCameraTarget;
    /// <summary>
    /// Created in OnEnter and destroyed in OnLeave. m_cameraSpline is its QuadraticBezier, into
    /// which RefreshCamera copies track curves.
    /// </summary>
    protected GameObject m_cameraSplineObject;
    protected Bezier m_cameraSpline;
    private bool m_suspended = false;
    private TrackEditorLegendBlock m_legend;
    /// <summary>
    /// Overwritten by Setup. It is the grid height on entry and the y forced by
    /// Get2DViewCursorWorldPos.
    /// </summary>
    protected float m_defaultTrackHeight = 200;

    /// <summary>
    /// Origin, in-plane direction and normal form the grid frame. OnCameraTransitionBegin orients
    /// the Grid from them, the orthogonal view derives its direction from the normal, and
    /// GetCursorScreenPos uses the origin for depth.
    /// </summary>
    protected Vector3 m_gridPlaneNormal = Vector3.up;
    protected Vector3 m_gridPlaneDir = Vector3.left;
    protected Vector3 m_gridPlaneOrigin = Vector3.zero;

    private List<TrackEditorSelectable> m_selectedItems = new List<TrackEditorSelectable>();
    private List<TrackEditorSelectable> m_highlightedItems = new List<TrackEditorSelectable>();

    /// <summary>
    /// Shared by GetCursorScreenPos, which stores screen coordinates with depth, and
    /// Get2DViewCursorWorldPos, which stores a world point, so its meaning depends on which ran
    /// last.
    /// </summary>
    private Vector3 m_lastCursorPos = Vector3.zero;

    /// <summary>
    /// Both masks start at 0, so raycasts made before Setup hit nothing.
    /// </summary>
    private LayerMask m_editorSelectablesLayerMask = 0;
    private LayerMask m_gridPlaneLayerMask = 0;

    /// <summary>
    /// Set by the mouse-rotate press and cleared on release; m_prevScreenPos is the anchor for the
    /// drag deltas in Update.
    /// </summary>
    private bool m_isMouseRotatingCamera = false;
    private Vector3 m_prevScreenPos = Vector3.zero;


    protected abstract void DoUpdate();
    protected abstract string GetToolName();

    protected virtual void DoOnEnter(bool isStartupTool, bool isFirstToolWithinGroup) { }
    protected virtual void DoOnLeave() { }

    /// <summary>
    /// Overrides that add bindings should call the base and remove the same delegates in
    /// UnregisterInputs, because removal is done by delegate identity.
    /// </summary>
    protected virtual void RegisterInputs()
    {
        RegisterButtonInput(RewiredActions.TrackEditorCameraRotateHorizontal, InputActionEventType.AxisActive, OnRotateCamera_Horizontal);
        RegisterButtonInput(RewiredActions.TrackEditorCameraRotateVertical, InputActionEventType.AxisActive, OnRotateCamera_Vertical);

        RegisterButtonInput(RewiredActions.TrackEditorCameraMouseRotate, InputActionEventType.ButtonJustPressed, OnStartRotatingCamera);
        RegisterButtonInput(RewiredActions.TrackEditorCameraMouseRotate, InputActionEventType.ButtonJustReleased, OnStopRotatingCamera);
        RegisterButtonInput(RewiredActions.TrackEditorCameraZoomIn, InputActionEventType.AxisActive, OnZoomIn);
        RegisterButtonInput(RewiredActions.TrackEditorCameraZoomOut, InputActionEventType.AxisActive, OnZoomOut);
        RegisterButtonInput(RewiredActions.TrackEditorCameraZoomWheel, InputActionEventType.AxisActive, OnZoomWithMouse);
    }

    /// <summary>
    /// Runs from both OnLeave and OnDestroy, so it can be called twice for the same tool.
    /// </summary>
    protected virtual void UnregisterInputs()
    {
        UnregisterButtonInput(OnRotateCamera_Horizontal);
        UnregisterButtonInput(OnRotateCamera_Vertical);
        UnregisterButtonInput(OnStartRotatingCamera);
        UnregisterButtonInput(OnStopRotatingCamera);
        UnregisterButtonInput(OnZoomIn);
        UnregisterButtonInput(OnZoomOut);
        UnregisterButtonInput(OnZoomWithMouse);
    }

    /// <summary>
    /// Removes the delegates from Player if the tool is destroyed while it is still active.
    /// </summary>
    void OnDestroy()
    {
        UnregisterInputs();
    }

    public void Setup(Player player, TrackEditorSpline trackSpline, TrackEditorCamera camera, TrackEditorGrid grid,
                      float trackHeight, LayerMask editorSelectablesLayerMask, LayerMask gridPlaneLayerMask, TrackEditorMainCanvas canvas,
                      TrackEditorPresetDatabase presetDb, TrackEditor trackEditor)
    {
        Player = player;
        TrackSpline = trackSpline;
        Camera = camera;
        m_defaultTrackHeight = trackHeight;
        m_editorSelectablesLayerMask = editorSelectablesLayerMask;
        m_gridPlaneLayerMask = gridPlaneLayerMask;
        Canvas = canvas;
        Grid = grid;
        PresetDatabase = presetDb;
        TrackEditor = trackEditor;
    }

    public void OnEnter(bool isStartupTool, bool isFirstToolWithinGroup)
    {
        if (Player == null || TrackSpline == null || Camera == null)
        {
            Debug.LogError("Invalid member in tool!");
        }

        RegisterInputs();

        ShowLegend(true);

        // Clears the EventSystem's currently selected UI object on every tool entry.
        EventSystem.current.SetSelectedGameObject(null, null);

        // Places the grid at world origin raised by the default height, facing forward. The
        // m_gridPlane fields are not touched, so the next OnCameraTransitionBegin realigns the
        // grid from them.
        Grid.Transform(Vector3.zero + Vector3.up * m_defaultTrackHeight, Quaternion.LookRotation(Vector3.forward, Vector3.up));

        IsDone = false;

        // A new spline object is created on every enter and parented to the tool. OnLeave destroys
        // it.
        m_cameraSplineObject = new GameObject();
        m_cameraSplineObject.name = "3DTool_CameraSplineObject";
        m_cameraSplineObject.transform.parent = transform;
        m_cameraSplineObject.transform.position = Vector3.zero;
        m_cameraSpline = m_cameraSplineObject.AddComponent<QuadraticBezier>();

        // Runs last, so subclasses see inputs registered, the legend shown and the camera spline
        // ready.
        DoOnEnter(isStartupTool, isFirstToolWithinGroup);
    }

    public void OnLeave()
    {
        // Clears selection and highlights before DoOnLeave, so subclasses leave with nothing
        // selected.
        ClearManipulated();
        ShowLegend(false);

        DoOnLeave();
        UnregisterInputs();
        Destroy(m_cameraSplineObject);
    }

    public void Update()
    {
        if (!Suspended && !IsDone)
        {
            DoUpdate();
        }

        // Outside the suspend check, so dragging still rotates the camera during transitions or
        // after IsDone.
        if(m_isMouseRotatingCamera)
        {
            Vector3 curScreenPos = GetCursorScreenPos();
            Vector3 delta = curScreenPos - m_prevScreenPos;

            // A squared threshold of 0.01 equals a 0.1-pixel move. m_prevScreenPos advances only
            // on accepted moves, so tiny motions accumulate. Example: a 10-pixel drag right
            // rotates horizontally by -2.
            if (delta.sqrMagnitude > 0.01f)
            {
                Camera.RotateAroundTarget_Horizontal(-delta.x * 0.2f);
                Camera.RotateAroundTarget_Vertical(delta.y * 0.2f);

                // Called back to back, so a manual rotation suspends and resumes the tool within
                // the same frame.
                OnCameraTransitionBegin();
                OnCameraTransition();
                OnCameraTransitionEnd();

                m_prevScreenPos = curScreenPos;
            }
        }

    }

    protected void RegisterButtonInput(int inputId, InputActionEventType inputType, System.Action<InputActionEventData> action)
    {
        // Every overload binds in the Update loop; the string overload looks up the action by name
        // instead of id.
        Player.AddInputEventDelegate(action, UpdateLoopType.Update, inputType, inputId);
    }

    protected void RegisterButtonInput(int inputId, InputActionEventType inputType, System.Action<InputActionEventData> action, params object[] args)
    {
        Player.AddInputEventDelegate(action, UpdateLoopType.Update, inputType, inputId, args);
    }

    protected void RegisterButtonInput(string inputName, InputActionEventType inputType, System.Action<InputActionEventData> action, params object[] args)
    {
        Player.AddInputEventDelegate(action, UpdateLoopType.Update, inputType, inputName, args);
    }

    protected void UnregisterButtonInput(System.Action<InputActionEventData> action)
    {
        Player.RemoveInputEventDelegate(action);
    }

    /// <summary>
    /// The z value is the distance from the camera to the grid origin, so ScreenToWorldPoint lands
    /// at roughly grid depth. With no camera it returns the last stored position.
    /// </summary>
    protected virtual Vector3 GetCursorScreenPos()
    {
        if(Camera == null)
        {
            return m_lastCursorPos;
        }

        Vector3 position = Input.mousePosition;

        position.z = Vector3.Distance(m_gridPlaneOrigin, Camera.transform.position);

        m_lastCursorPos = position;

        return m_lastCursorPos;
    }

    /// <summary>
    /// Needs a non-null Camera. After projecting, y is pinned to the default track height, so the
    /// point lies on the flat track level.
    /// </summary>
    protected Vector3 Get2DViewCursorWorldPos()
    {
        m_lastCursorPos = Camera.Camera.ScreenToWorldPoint(GetCursorScreenPos());
        m_lastCursorPos.y = m_defaultTrackHeight;

        return m_lastCursorPos;
    }

    protected Vector3 GetSnappedPos(Vector3 pos)
    {
        return pos;
    }

    protected TrackEditorSelectable GetSelectableUnderCursor()
    {
        // Passes the raw mouse position; only x and y matter to ScreenPointToRay.
        return GetSelectableUnderPos(Input.mousePosition);
    }

    protected TrackEditorSelectable GetSelectableUnderPos(Vector3 pos)
    {
        Ray ray = Camera.Camera.ScreenPointToRay(pos);

        RaycastHit hit;
        // Returns null when nothing on the selectables layers is hit.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, m_editorSelectablesLayerMask))
        {
            return hit.transform.gameObject.GetComponent<TrackEditorSelectable>();
        }

        return null;
    }

    /// <summary>
    /// hitPoint is written only on a hit; on a miss the caller's value stays unchanged.
    /// </summary>
    protected bool GetSelectableHitPointUnderPos(Vector3 pos, ref Vector3 hitPoint)
    {
        Ray ray = Camera.Camera.ScreenPointToRay(pos);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, m_editorSelectablesLayerMask))
        {
            hitPoint = hit.point;
            return true;
        }

        return false;
    }

    /// <summary>
    /// pos goes in as a screen position and comes out as the world hit point. On a miss it keeps
    /// the screen value. Among hits whose object name contains "GridPlane", the last one in the
    /// array wins, and RaycastAll does not sort its results by distance.
    /// </summary>
    protected bool GetGridPositionUnderPos(ref Vector3 pos) 
    {
        bool gridHit = false;

        Ray ray = Camera.Camera.ScreenPointToRay(pos);
        RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, m_gridPlaneLayerMask);

        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].transform.gameObject.name.Contains("GridPlane"))
            {
                pos = hits[i].point;

                gridHit = true;
            }
        }

        return gridHit;
    }

    protected bool GetGridPositionUnderCursor(ref Vector3 pos)
    {
        // pos is overwritten with the mouse position first, so on a miss the caller gets screen
        // coordinates back, not its old value.
        pos = Input.mousePosition;

        return GetGridPositionUnderPos(ref pos); 
    }

    /// <summary>
    /// pos1 and pos2 are passed by value, so the caller's vectors stay unchanged. dir is the world
    /// offset from pos1 to pos2, written only when both points hit the grid.
    /// </summary>
    protected bool GetGridDirection(ref Vector3 dir, Vector3 pos1, Vector3 pos2)
    {
        if (GetGridPositionUnderPos(ref pos1) && GetGridPositionUnderPos(ref pos2))
        {
            dir = pos2-pos1;

            return true;
        }

        return false;
    }

    /// <summary>
    /// normal stays zero on a miss; with several GridPlane hits, the last in the array supplies it.
    /// </summary>
    protected bool GetGridNormalUnderPos(Vector3 pos, out Vector3 normal) 
    {
        bool gridHit = false;
        normal = Vector3.zero;

        Ray ray = Camera.Camera.ScreenPointToRay(pos);
        RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, m_gridPlaneLayerMask);

        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].transform.gameObject.name.Contains("GridPlane"))
            {
                normal = hits[i].normal;

                gridHit = true;
            }
        }

        return gridHit;
    }

    protected bool GetVerticalDirection(ref Vector3 dir, Vector3 pos1, Vector3 pos2)
    {
        // The grid hits are only used as a gate here; pos1 and pos2 keep the screen positions
        // that ScreenToWorldPoint below needs.
        Vector3 hit1 = pos1, hit2 = pos2;
        if (GetGridPositionUnderPos(ref hit1) && GetGridPositionUnderPos(ref hit2))
        {
            Vector3 realPos1 = Camera.Camera.ScreenToWorldPoint(pos1);
            Vector3 realPos2 = Camera.Camera.ScreenToWorldPoint(pos2);

            // Subtracts in the opposite order to GetGridDirection (first minus second), then keeps
            // only the y component. pos1 and pos2 need a z depth, such as the one
            // GetCursorScreenPos supplies.
            dir = realPos1 - realPos2;

            dir.x = 0;
            dir.z = 0;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Rounds cursorPos to the nearest multiple of cellSize from center. Exact halves round away
    /// from center on the positive side and toward it on the negative side. Example with center 0
    /// and cellSize 10: 14 → 10, 15 → 20, -15 → -10, -16 → -20.
    /// </summary>
    private float Compute2DSnappedPos(float cursorPos, float center, float cellSize)
    {
        float res = cursorPos;
        float posDiff = cursorPos - center;
        float cellDiffUnsigned = Mathf.Abs(posDiff / cellSize);

        if(posDiff >= 0)
        {
            if (cellDiffUnsigned - (int)cellDiffUnsigned < 0.5f)
            {
                res = center + (int)cellDiffUnsigned * cellSize;
            }
            else
            {
                res = center + ((int)cellDiffUnsigned + 1) * cellSize;
            }
        }
        else
        {
            if (cellDiffUnsigned - (int)cellDiffUnsigned > 0.5f)
            {
                res = center - ((int)cellDiffUnsigned + 1) * cellSize;
            }
            else
            {
                res = center - (int)cellDiffUnsigned * cellSize;
            }
        }

        return res;
    }

    private void ShowLegend(bool show)
    {
        // Each show creates a new legend instance under the canvas's Panel/EditorPanel; a hide
        // destroys the current one.
        if (show && m_legendPrefab != null)
        {
            m_legend = Instantiate<TrackEditorLegendBlock>(m_legendPrefab);
            m_legend.GetComponent<RectTransform>().SetParent(Canvas.transform.Find("Panel/EditorPanel"));
        }
        else if (!show && m_legend != null)
        {
            Destroy(m_legend.gameObject); 
        }
    }

    /// <summary>
    /// Moves the camera at once (the false flag) without firing the transition callbacks, then
    /// refreshes the icons directly.
    /// </summary>
    public virtual void ChangeCamera(TrackEditorCamera camera)
    {
        Camera = camera;

        if (m_currentCameraTarget != null)
        {
            switch (Camera.ViewType)
            {
                case TrackEditorCamera.EViewType.Flat:
                    Camera.MoveTo(m_currentCameraTarget.transform.position, Vector3.zero, false);
                    break;
                case TrackEditorCamera.EViewType.Orthogonal:
                    {
                        // The normal is flipped to point downward when its y is positive, then
                        // projected onto a plane with normal (1, 1.5, 1). Example: an up normal
                        // gives (0,-1,0), which projects to about (0.353, -0.471, 0.353), a
                        // diagonal view looking down.
                        Vector3 viewDir = Vector3.ProjectOnPlane(m_gridPlaneNormal.y > 0.0f ? -m_gridPlaneNormal : m_gridPlaneNormal, new Vector3(1, 1.5f, 1));

                        Camera.MoveTo(m_currentCameraTarget.transform.position, viewDir, false);
                    }
                    break;
                case TrackEditorCamera.EViewType.TrackFollow:
                    {
                        // Looks from the target control point toward the next one, so PointIndex +
                        // 1 must be a valid control point.
                        int idx = m_currentCameraTarget.PointIndex;
                        Vector3 pos0 = TrackSpline.BezierSpline.GetControlPoint(idx);
                        Vector3 dir = TrackSpline.BezierSpline.GetControlPoint(idx + 1) - pos0;

                        Camera.MoveTo(pos0, dir, true);
                    }
                    break;
            }

            for (int cpIdx = 0; cpIdx < TrackSpline.ControlPoints.Count; ++cpIdx)
            {
                TrackSpline.ControlPoints[cpIdx].RefreshIconsPos();
            }

            for (int sIdx = 0; sIdx < TrackSpline.Sections.Count; ++sIdx)
            {
                TrackSpline.Sections[sIdx].RefreshIconsPos();
            }

            for (int bIdx = 0; bIdx < TrackSpline.BackgroundSelectables.Count; ++bIdx)
            {
                TrackSpline.BackgroundSelectables[bIdx].RefreshIconsPos();
            }
        }
    }

    /// <summary>
    /// The animated counterpart of ChangeCamera. It requires a non-null point and Camera, and hands
    /// the transition callbacks to the camera.
    /// </summary>
    public void RefreshCamera(TrackEditorSplinePoint point)
    {
        m_currentCameraTarget = point;

        switch (Camera.ViewType)
        {
            case TrackEditorCamera.EViewType.Flat:
                Camera.StartMoveTo(m_currentCameraTarget.transform.position, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                break;
            case TrackEditorCamera.EViewType.Orthogonal:
                {
                    Vector3 viewDir = Vector3.ProjectOnPlane(m_gridPlaneNormal.y > 0.0f ? -m_gridPlaneNormal : m_gridPlaneNormal, new Vector3(1, 1.5f, 1));
                    Camera.StartRotateTo(m_currentCameraTarget.transform.position, viewDir, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                }
                break;
            case TrackEditorCamera.EViewType.TrackFollow:
                // Copies the curves ending at the target. For quadratic curves, (3 - 1) * 2 = 4,
                // so indices PointIndex-4 through PointIndex are copied, and the camera travels
                // along them.
                TrackSpline.BezierSpline.CopyTo(ref m_cameraSpline, m_currentCameraTarget.PointIndex - (TrackSpline.BezierSpline.ControlPointsPerCurveCount - 1) * 2, m_currentCameraTarget.PointIndex);
                Camera.StartMoveAlong(m_cameraSpline, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                break;
        }

    }

    //camera input events
    protected void OnRotateCamera_Horizontal(InputActionEventData inputData)
    {
        // Axis values under 0.1 in magnitude are treated as noise and ignored.
        if (Mathf.Abs(inputData.GetAxis()) < 0.1f)
        {
            return;
        }

        // The horizontal axis is negated, matching the negated x delta used for mouse drags.
        Camera.RotateAroundTarget_Horizontal(-1.0f * inputData.GetAxis());

        OnCameraTransitionBegin();
        OnCameraTransition();
        OnCameraTransitionEnd();
    }

    protected void OnRotateCamera_Vertical(InputActionEventData inputData)
    {
        if (Mathf.Abs(inputData.GetAxis()) < 0.1f)
        {
            return;
        }

        Camera.RotateAroundTarget_Vertical(1.0f * inputData.GetAxis());

        OnCameraTransitionBegin();
        OnCameraTransition();
        OnCameraTransitionEnd();
    }

    protected void OnZoomIn(InputActionEventData inputData)
    {
        if (Mathf.Abs(inputData.GetAxis()) < 0.1f)
        {
            return;
        }

        // Zooms by a fixed step of -1 whatever the axis magnitude; OnZoomOut uses +1.
        Camera.Zoom(-1.0f);

        OnCameraTransitionBegin();
        OnCameraTransition();
        OnCameraTransitionEnd();
    }

    protected void OnZoomOut(InputActionEventData inputData)
    {
        if (Mathf.Abs(inputData.GetAxis()) < 0.1f)
        {
            return;
        }

        Camera.Zoom(1.0f);

        OnCameraTransitionBegin();
        OnCameraTransition();
        OnCameraTransitionEnd();
    }

    protected void OnZoomWithMouse(InputActionEventData inputData)
    {
        // Has no dead zone. The wheel value is negated and scaled by 5, so +1 gives Zoom(-5), the
        // same direction as OnZoomIn.
        Camera.Zoom(-inputData.GetAxis()*5.0f);

        OnCameraTransitionBegin();
        OnCameraTransition();
        OnCameraTransitionEnd();
    }

    public void OnStartRotatingCamera(InputActionEventData inputData)
    {
        m_isMouseRotatingCamera = true;
        // Stores the starting anchor, so the first drag delta in Update is relative to the press
        // point.
        m_prevScreenPos = GetCursorScreenPos();
    }

    public void OnStopRotatingCamera(InputActionEventData inputData)
    {
        m_isMouseRotatingCamera = false;
    }

    //camera transition events
    protected virtual void OnCameraTransitionBegin()
    {
        // Suspends the preset browser and the tool, then realigns the grid. Forward is direction ×
        // normal and up is the normal; the default left direction and up normal give forward
        // (0,0,-1).
        Canvas.SuspendPresetBrowser(true);
        Suspended = true;

        Grid.Transform(m_gridPlaneOrigin, Quaternion.LookRotation(Vector3.Cross(m_gridPlaneDir, m_gridPlaneNormal), m_gridPlaneNormal));
    }

    /// <summary>
    /// Repositions the icons of control points, sections and background selectables after the view
    /// changes.
    /// </summary>
    protected virtual void OnCameraTransition()
    {
        for (int cpIdx = 0; cpIdx < TrackSpline.ControlPoints.Count; ++cpIdx)
        {
            TrackSpline.ControlPoints[cpIdx].RefreshIconsPos();
        }

        for (int sIdx = 0; sIdx < TrackSpline.Sections.Count; ++sIdx)
        {
            TrackSpline.Sections[sIdx].RefreshIconsPos();
        }

        for (int bIdx = 0; bIdx < TrackSpline.BackgroundSelectables.Count; ++bIdx)
        {
            TrackSpline.BackgroundSelectables[bIdx].RefreshIconsPos();
        }
    }

    /// <summary>
    /// Resumes in the reverse order of OnCameraTransitionBegin.
    /// </summary>
    protected virtual void OnCameraTransitionEnd()
    {
        Suspended = false;
        Canvas.SuspendPresetBrowser(false);
    }

    public void AddItemToSelection(TrackEditorSelectable item)
    {
        // Returns early only if the item is both listed and flagged. Otherwise it sets the flag
        // and adds the item if absent, so the list never holds duplicates.
        if (m_selectedItems.Contains(item) && item.Selected)
        {
            return;
        }

        item.Selected = true;

        if(!m_selectedItems.Contains(item))
        {
            m_selectedItems.Add(item);
        }
    }

    protected void RemoveItemFromSelection(TrackEditorSelectable item)
    {
        // The flag is cleared even when the item was not in the list.
        item.Selected = false;

        if (m_selectedItems.Contains(item))
        {
            m_selectedItems.Remove(item);
        }
    }

    public void ClearSelection()
    {
        // Only items in the list are unflagged; items flagged elsewhere stay selected.
        for (int i = 0; i < m_selectedItems.Count; ++i)
        {
            m_selectedItems[i].Selected = false;
        }

        m_selectedItems.Clear();
    }

    /// <summary>
    /// Resets flags on every control point and section of the spline, whether or not they are
    /// listed, then empties both lists. Background selectables are not reset here.
    /// </summary>
    public void ClearManipulated()
    {
        for (int i = 0; i < TrackSpline.ControlPoints.Count; ++i)
        {
            TrackSpline.ControlPoints[i].Highlighted = false;
            TrackSpline.ControlPoints[i].Selected = false;
        }

        for (int i = 0; i < TrackSpline.Sections.Count; ++i)
        {
            TrackSpline.Sections[i].Highlighted = false;
            TrackSpline.Sections[i].Selected = false;
        }

        m_selectedItems.Clear();
        m_highlightedItems.Clear();
    }

    /// <summary>
    /// Does nothing when the new list has the same items as the current one and all of them are
    /// still highlighted. Otherwise it unhighlights the old items and highlights the non-null new
    /// ones. A list with a null entry always counts as different, and an empty list clears every
    /// highlight.
    /// </summary>
    public void HighlightItems(List<TrackEditorSelectable> items)
    {
        bool bDifferentItems = false;

        if (items.Count != m_highlightedItems.Count)
        {
            bDifferentItems = true;
        }
        else
        {
            for (int i = 0; i < items.Count; ++i)
            {
                if (!m_highlightedItems.Contains(items[i]) || !items[i].Highlighted)
                {
                    bDifferentItems = true;
                    break;
                }
            }
        }

        if (bDifferentItems)
        {
            for (int i = 0; i < m_highlightedItems.Count; ++i)
            {
                m_highlightedItems[i].Highlighted = false;
            }

            m_highlightedItems.Clear();

            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i] != null)
                {
                    items[i].Highlighted = true;
                    m_highlightedItems.Add(items[i]);
                }
            }
        }
    }

    public void RefreshGridParameters(Vector3 point, Vector3 prevPoint, Vector3 prevNormal)
    {
        // Direction runs from prevPoint to point and is normalized; equal points give a zero
        // direction. Example: prevPoint (0,0,0) and point (0,0,5) give (0,0,1).
        m_gridPlaneDir = (point - prevPoint).normalized;
        m_gridPlaneNormal = prevNormal;

        m_gridPlaneOrigin = point;
    }

    /// <summary>
    /// Clamps each axis separately. Example with Origin zero, SideLength 1000, MinHeight 0 and
    /// MaxHeight 500: (700, -20, 100) becomes (500, 0, 100). If MinHeight exceeds MaxHeight, y
    /// becomes MinHeight.
    /// </summary>
    protected void ApplyGlobalLimitsConstraints(ref Vector3 pos)
    {
        pos.x = Mathf.Max(Origin.x - SideRadius, Mathf.Min(Origin.x + SideRadius, pos.x));
        pos.y = Mathf.Max(MinHeight, Mathf.Min(MaxHeight, pos.y));
        pos.z = Mathf.Max(Origin.z - SideRadius, Mathf.Min(Origin.z + SideRadius, pos.z));
    }

    /// <summary>
    /// A mutable reference type used to carry the grid frame through GridDesc; the getter always
    /// returns a new instance.
    /// </summary>
    public class GridDescription
    {
        public Vector3 Origin { get; set; }

        public Vector3 Direction { get; set; }

        public Vector3 Normal { get; set; }
    };
}
