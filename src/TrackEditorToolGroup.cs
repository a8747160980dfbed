using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

/// <summary>
/// A group owns a set of tool prefabs with matching buttons; only one tool instance exists at a
/// time, and grid and selection carry over when switching.
/// </summary>
public class TrackEditorToolGroup : MonoBehaviour
{
    [SerializeField]
    private bool m_isStartupGroup = false;
    [SerializeField]
    private TrackEditorTool[] m_toolPrefabs = null;
    [SerializeField]
    private TrackEditorToolButton[] m_toolButtonPrefabs = null;             // These tool button prefabs are arranged in the same order as the tool prefabs
    [SerializeField]
    private int m_defaultPrefabIndex = 0;
    [SerializeField]
    private TrackEditorToolGroup m_nextToolGroupPrefab = null;
    [SerializeField]
    private bool m_allowPlay = false;
    [SerializeField]
    private bool m_allowNew = false;
    [SerializeField]
    private bool m_allowLoad = false;

    /// <summary>
    /// Stays -1 until a tool prefab found in m_toolPrefabs is instantiated; OnToolLeft and
    /// OnToolRight index buttons from it.
    /// </summary>
    protected int m_currentButtonIndex = -1;
    /// <summary>
    /// Passed to the tool's OnEnter as !m_initialized, so only the first tool entered in this group
    /// sees it as the first entry.
    /// </summary>
    protected bool m_initialized = false;
    protected TrackEditorToolButton[] m_toolButtons = null;        
    protected TrackEditorTool m_currentTool = null;
    protected TrackEditorTool m_currentToolPrefab = null;
    protected LayerMask m_editorSelectablesLayerMask = 0;
    protected LayerMask m_gridPlaneLayerMask = 0;
    protected Player m_player = null;
    protected TrackEditorSpline m_trackSpline = null;
    protected TrackEditorCamera m_camera = null;
    protected TrackEditorGrid m_grid = null;
    protected float m_trackHeight = 0;
    protected TrackEditorMainCanvas m_canvas = null;
    protected TrackEditorPresetDatabase m_presetsDb = null;
    protected TrackEditor m_trackEditor = null;

    public TrackEditorTool.GridDescription GridDesc
    {
        get { return m_currentTool ? m_currentTool.GridDesc : null; }
        // Unlike the getter, this does not guard against a missing current tool.
        set { m_currentTool.GridDesc = value; }
    }

    public TrackEditorSplinePoint CameraTarget
    {
        set 
        { 
            m_currentTool.CameraTarget = value;
            m_currentTool.ChangeCamera(m_currentTool.Camera);           // Camera must be refreshed if a new target point was set
        }
    }

    public List<TrackEditorSelectable> SelectedItems
    {
        get { return m_currentTool ? m_currentTool.SelectedItems : null; }
    }

    public TrackEditorTool CurrentTool
    {
        get { return m_currentTool; }
    }

    public int CurrentToolIndex
    {
        get { return m_currentButtonIndex; }
    }

    public bool IsDone
    {
        get; set;
    }

    public bool IsStartupGroup
    {
        get { return m_isStartupGroup; }
    }

    public bool AllowPlay
    {
        get { return m_allowPlay; }
    }

    public bool AllowNew
    {
        get { return m_allowNew; }
    }

    public bool AllowLoad
    {
        get { return m_allowLoad; }
    }

    /// <summary>
    /// Copied from the serialized field in Setup, so tools can change it without touching the
    /// prefab's own value.
    /// </summary>
    public TrackEditorToolGroup NextToolGroupPrefab
    {
        get; set;
    }

    public TrackEditorToolGroup NextToolGroupInstance
    {
        get; set; 
    }

    //
    //  Checks that the tool prefabs, the tool button prefabs and the default index are set up consistently
    //
    protected virtual void Start()
    {
        // Only logs; OnEnter and Reset still guard the default index themselves, but a length
        // mismatch can still break OnEnter's loop.
        if (m_toolPrefabs.Length != m_toolButtonPrefabs.Length || m_defaultPrefabIndex < 0 || m_defaultPrefabIndex >= m_toolPrefabs.Length)
        {
            Debug.LogError("Wrong ToolGroup setup!");
        }
    }

    private void Update()
    {
        // Reads m_currentTool without a null check, so this runs only while a tool is active.
        if (m_currentTool.IsDone)
        {
            IsDone = true;

            // A tool may finish without naming a next group, in which case the group's own value
            // is kept.
            if (m_currentTool.NextToolGroupInstance != null)
            {
                NextToolGroupInstance = m_currentTool.NextToolGroupInstance;
            }
        }
    }

    //
    //  Sets the managers needed by this group and its tools
    //
    public void Setup(Player player, TrackEditorSpline trackSpline, TrackEditorCamera camera, TrackEditorGrid grid, float trackHeight, 
                      LayerMask editorSelectablesLayerMask, LayerMask gridPlaneLayerMask, TrackEditorMainCanvas canvas, TrackEditorPresetDatabase presetDb,
                      TrackEditor trackEditor)
    {
        m_player = player;
        m_trackSpline = trackSpline;
        m_camera = camera;
        m_grid = grid;
        m_trackHeight = trackHeight;
        m_editorSelectablesLayerMask = editorSelectablesLayerMask;
        m_gridPlaneLayerMask = gridPlaneLayerMask;
        m_canvas = canvas;
        m_presetsDb = presetDb;
        m_trackEditor = trackEditor;

        NextToolGroupPrefab = m_nextToolGroupPrefab;            // This must be always passed on, as it may get overwritten by tools inside this group 
    }

    //
    //  Entering the group: creates the tool buttons and selects the default tool
    //  
    public virtual void OnEnter(bool isStartupTool, TrackEditorTool.GridDescription gridDesc, List<TrackEditorSelectable> selectedItems)
    {
        // Instantiate the buttons (from the prefabs that come in pairs with the tool prefabs)
        m_toolButtons = new TrackEditorToolButton[m_toolButtonPrefabs.Length];
        // Buttons get the tool prefab at the same index, which is how a toggle knows which tool to
        // create.
        for (int i = 0; i < m_toolButtonPrefabs.Length; ++i)
        {
            // Instantiate the prefab and set up their dependencies
            m_toolButtons[i] = m_canvas.InstantiateToolButton(m_toolButtonPrefabs[i]);
            m_toolButtons[i].Player = m_player;
            m_toolButtons[i].TrackEditor = m_trackEditor;
            m_toolButtons[i].ToolPrefab = m_toolPrefabs[i];
            m_toolButtons[i].OnToggleAction = OnToolButtonToggled;
        }

        // Set the current tool and add the selected items in the order as they were added (or null)
        if (m_defaultPrefabIndex >= 0 && m_defaultPrefabIndex < m_toolPrefabs.Length)
        {
            SetCurrentTool(m_toolPrefabs[m_defaultPrefabIndex], isStartupTool, gridDesc, selectedItems);
        }

        // Rewired delegates must be removed in OnLeave; otherwise a later OnEnter would register
        // them a second time.
        m_player.AddInputEventDelegate(OnToolLeft, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.TrackEditorPreviousTool);
        m_player.AddInputEventDelegate(OnToolRight, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.TrackEditorNextTool);

        // Cleared here so a group reused after finishing does not report done at once.
        IsDone = false;
        m_initialized = true;
    }

    //
    //  Leaving the group: removes the current tool and the tool buttons
    //
    public virtual void OnLeave()
    {
        m_player.RemoveInputEventDelegate(OnToolLeft);
        m_player.RemoveInputEventDelegate(OnToolRight);

        SetCurrentTool(null);
        m_currentToolPrefab = null;
        // After leaving, no button is current; the default index stays, so a later OnEnter or
        // Reset selects the default tool again.
        m_currentButtonIndex = -1;

        for (int i = 0; i < m_toolButtons.Length; ++i)
        {
            // Button GameObjects are destroyed; OnEnter creates a fresh set on the next entry.
            Destroy(m_toolButtons[i].gameObject);
        }
    }

    public void ShowPosition(Vector3 invalidPos)
    {
        m_currentTool.ClearManipulated();
        // Drops the tool's manipulated items first, then points the camera at the control point
        // nearest the given position.
        m_currentTool.RefreshCamera(m_trackSpline.FindClosestControlPoint(invalidPos));
    }

    public void ChangeCamera(TrackEditorCamera camera)
    {
        m_currentTool.ChangeCamera(camera);
    }

    public virtual void Reset(bool isStartupTool)
    {
        // Set the startup tool
        if (m_defaultPrefabIndex >= 0 && m_defaultPrefabIndex < m_toolPrefabs.Length)
        {
            SetCurrentTool(m_toolPrefabs[m_defaultPrefabIndex], isStartupTool);
            // Turning the toggle on also fires OnToolButtonToggled, but the prefab already matches
            // m_currentToolPrefab, so no second tool is created.
            m_toolButtons[m_defaultPrefabIndex].GetComponent<Toggle>().isOn = true;
        }

        IsDone = false;
        m_initialized = true;
    }

    //
    //  Tool toggling methods
    //
    private void SetCurrentTool(TrackEditorTool toolPrefab, bool isStartupTool = false, TrackEditorTool.GridDescription gridDesc = null, List<TrackEditorSelectable> selectedItems = null)
    {
        // First remove the current tool, if any
        Vector3 cursorPos = Vector3.zero;
        // Only a cursor tool has a cursor position; this flag keeps a zero vector from being
        // restored into the next tool.
        bool hasCursorPos = false;
        if (m_currentTool != null)
        {
            // Store the two params that must be passed to the next tool(if they are not passed explicitly)
            gridDesc = m_currentTool.GridDesc;
            // A copy, so destroying the old tool leaves the list given to the new tool intact.
            selectedItems = new List<TrackEditorSelectable>(m_currentTool.SelectedItems);

            // In the cursor tool also the cursor position
            if (m_currentTool as TrackEditorCursorTool)
            {
                cursorPos = (m_currentTool as TrackEditorCursorTool).CursorPosition;
                hasCursorPos = true;
            }

            // The old tool leaves before it is destroyed, so it can undo its own state while the
            // object still exists.
            OnLeaveTool(m_currentTool);
            Destroy(m_currentTool.gameObject);
            m_currentTool = null;
        }

        // Set the new current tool, if any
        m_currentTool = null;
        if (toolPrefab != null)
        {
            // Select the tool
            m_currentTool = Instantiate(toolPrefab);
            if (m_currentTool != null)
            {
                m_currentToolPrefab = toolPrefab;

                // Possibly refresh the current button index
                for (int i = 0; i < m_toolButtonPrefabs.Length; ++i)
                {
                    // A prefab not in m_toolPrefabs leaves the previous button index unchanged.
                    if (m_toolPrefabs[i] == toolPrefab)
                    {
                        m_currentButtonIndex = i;
                        break;
                    }
                }

                // Managers needed by the editor tool
                m_currentTool.Setup(m_player, m_trackSpline, m_camera, m_grid, m_trackHeight, m_editorSelectablesLayerMask, m_gridPlaneLayerMask,
                                    m_canvas, m_presetsDb, m_trackEditor);
                // Parented to the group, so the tool lives in the group's hierarchy.
                m_currentTool.transform.parent = transform;

                // Refresh the Tool's parameters using the one stored from the previous tool
                if (gridDesc != null)
                {
                    m_currentTool.GridDesc = gridDesc;
                }

                // Restore the selection from the previous tool
                if (selectedItems != null)
                {
                    // Assigned before OnEnterTool so the tool enters with the carried selection
                    // already in place.
                    m_currentTool.SelectedItems = selectedItems;
                }

                // Now enter in the tool
                OnEnterTool(m_currentTool, isStartupTool);

                // Mark the restored selection as selected
                if (selectedItems != null)
                {
                    // Flags are set after OnEnterTool, so they hold even if entering the tool
                    // changes item state.
                    for (int i = 0; i < selectedItems.Count; ++i)
                    {
                        selectedItems[i].Selected = true;
                    }
                }

                // Restore other special attributes
                if (m_currentTool as TrackEditorCursorTool && hasCursorPos)
                {
                    (m_currentTool as TrackEditorCursorTool).CursorPosition = cursorPos;
                }
            }
        }

        // Refresh the buttons' interactability if needed
        if (toolPrefab as TrackEditorOptionsTool)
        {
            // Only options tools trigger a refresh of which canvas buttons can be used.
            m_canvas.RefreshInteractableButtons(this);
        }
    }

    //
    //  "Virtual protected" methods, intended to be overridden by children
    //
    protected virtual void OnEnterTool(TrackEditorTool tool, bool isStartupTool)
    {
        SetupTool(tool);

        // Now enter in the tool
        tool.OnEnter(isStartupTool, !m_initialized);
    }

    protected virtual void OnLeaveTool(TrackEditorTool tool)
    {
        tool.OnLeave();
    }

    //
    //  Sets up the group specific parameters of a tool. Can be overridden.
    //
    protected virtual void SetupTool(TrackEditorTool tool)
    {
        // Set the end point in preset tools, if this is not a subspline tool group
        if (tool as TrackEditorPresetTool && !(this is TrackEditorToolGroup_SubSpline))
        {
            TrackEditorPresetTool preset = tool as TrackEditorPresetTool;
            // Outside a subspline group, preset tools end at the first control point of the main
            // spline.
            preset.EndPoint = m_trackSpline.ControlPoints[0];
            preset.UseSubSpline = false;
        }
    }

    //
    //  Event delegate methods
    //
    private void OnToolButtonToggled(bool value, TrackEditorTool toolPrefab)
    {
        // Toggle events fire for buttons turning off too; only a newly turned-on, different tool
        // causes a switch.
        if (value && toolPrefab != m_currentToolPrefab)
        {
            SetCurrentTool(toolPrefab);
        }
    }

    //
    //  Managers methods
    //
    protected void InitializeCurrentIndex()
    {
        if (m_defaultPrefabIndex >= 0 && m_defaultPrefabIndex < m_toolPrefabs.Length)
        {
            m_currentToolPrefab = m_toolPrefabs[m_defaultPrefabIndex];
            m_currentButtonIndex = m_defaultPrefabIndex;
        }
    }

    private void OnToolLeft(InputActionEventData inputData)
    {
        // Ignore it if the tool unable to respond
        if (m_currentTool.Suspended)
            return;
                    
        // Select the previous tool's button
        if (m_currentButtonIndex > 0)
        {
            // At the first button this does nothing; there is no wrap-around.
            m_toolButtons[m_currentButtonIndex - 1].GetComponent<Toggle>().isOn = true;
        }
    }

    private void OnToolRight(InputActionEventData inputData)
    {
        // Ignore it if the tool unable to respond
        if (m_currentTool.Suspended)
            return;

        // Select the next tool's button
        if (m_currentButtonIndex < m_toolButtons.Length - 1)
        {
            // At the last button this does nothing; there is no wrap-around.
            m_toolButtons[m_currentButtonIndex + 1].GetComponent<Toggle>().isOn = true;
        }
    }
}
