/*
 * Runs an in-game track editor. Awake spawns the cameras, grid plane, canvas, spline and validator
 * from prefabs. Update then drives a chain of tool groups: it instantiates the draw group first
 * and swaps in each group's successor once that group reports IsDone. SetCurrentToolGroup passes
 * the outgoing group's grid description and selection to the incoming one before destroying it, so
 * editing context survives the switch. Assigning TrackManager after Awake wires the spline and
 * validator to it and turns the track's LODs off; Enable(false) restores the saved LOD flag. Save,
 * load, play and clear all go through the spline instance and the TrackManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rewired;

public class TrackEditor : MonoBehaviour
{
    [SerializeField][Header("Prefabs")] private TrackEditorCamera[] m_cameraPrefabs = null;
    [SerializeField] private TrackEditorGrid m_gridPlanePrefab = null;
    [SerializeField] private TrackEditorSpline m_splinePrefab = null;
    [SerializeField] private TrackEditorMainCanvas m_canvasPrefab = null;
    [SerializeField] private TrackEditorToolGroup m_drawToolGroupPrefab = null;
    [SerializeField] private TrackEditorToolGroup m_selectToolGroupPrefab = null;
    [SerializeField] private TrackValidator m_trackValidatorPrefab = null;
    [SerializeField] private TrackEditorPresetDatabase m_presetDatabase = null;
    /// <summary>
    /// Awake copies this value, the max height and the side length into TrackEditorTool's static
    /// fields, so every tool reads the same edit-zone bounds.
    /// </summary>
    [SerializeField][Range(-1000f, 1000f)] private float m_editZoneMinHeight = 0.0f;

    // Cameras snapshots
    private TrackEditorCamera[] m_cameraInstances = null;
    /// <summary>
    /// Once Awake has run SetCurrentCamera(0), this is an element of m_cameraInstances;
    /// ChangeCamera and Enable switch it through SetCurrentCamera.
    /// </summary>
    private TrackEditorCamera m_currentCamera = null;

    // Other instances
    private int m_currentCameraIndex = 0;
    private TrackEditorGrid m_gridPlaneInstance = null;
    private TrackEditorSpline m_splineInstance = null;
    private TrackEditorMainCanvas m_canvas = null;
    private TrackEditorToolGroup m_currentToolGroup = null;
    private TrackManager m_trackManager = null;
    private TrackValidator m_trackValidator = null;
    private Player m_player;

    // Saved values
    private bool m_useLodBkp = false;

    [SerializeField][Header("Layers")] private LayerMask m_editorSelectablesLayerMask = 0;
    [SerializeField] private LayerMask m_gridPlaneLayerMask = 0;

    /// <summary>
    /// Height of the grid plane and the y of TrackEditorTool.Origin; it is also handed to every
    /// tool group in Setup.
    /// </summary>
    [SerializeField][Range(0, 1000f)][Header("Dimensions & positions")] private float m_defaultTrackHeight = 200.0f;
    [SerializeField][Range(-1000.0f, 10000.0f)] private float m_editZoneMaxHeight = 1000.0f;
    [SerializeField][Range(100f, 10000f)] private float m_editZoneSideLength = 1000.0f;

    public enum EDrawMode
    {
        Trace,
        Sample
    }

    public delegate void TrackEditorEvent();
    public event TrackEditorEvent OnExit;

    /// <summary>
    /// These return null and -1 while no tool group exists, e.g. before the first Update or right
    /// after Exit.
    /// </summary>
    public TrackEditorTool CurrentTool { get { return m_currentToolGroup ? m_currentToolGroup.CurrentTool : null; } }
    public int CurrentToolIndex        { get { return m_currentToolGroup ? m_currentToolGroup.CurrentToolIndex : -1; } }
    public TrackEditorToolGroup CurrentToolGroup { get { return m_currentToolGroup; } }
    /// <summary>
    /// Only Play reads this, so it must be set before Play is called.
    /// </summary>
    public SceneDirector SceneDirector  { private get; set; }
    public TrackEditorCamera CurrentCamera { get { return m_currentCamera; } }
    public Player Player { get { return m_player; } }
    public TrackManager TrackManager    {
        get { return m_trackManager; }
        // The setter dereferences m_splineInstance and m_trackValidator, so it must run after
        // Awake has spawned them. It saves the track's UseLODs and turns LODs off while editing.
        set { m_trackManager = value;  m_splineInstance.TrackManager = m_trackManager; m_trackValidator.Track = m_trackManager.Track;
              m_useLodBkp = m_trackManager.Track.UseLODs; m_trackManager.Track.UseLODs = false; }
    }

    private void    Awake()
    {
        // When a required reference is missing, Awake returns before spawning anything, and the
        // rest of the class has no instances to work with.
        if (m_cameraPrefabs == null || m_cameraPrefabs.Length == 0 || m_gridPlanePrefab == null || m_splinePrefab == null || m_canvasPrefab == null || m_presetDatabase == null)
        {
            Debug.LogError("Invalid member in track editor manager.");
            return;
        }

        // Get the main rewired player
        m_player = ReInput.players.GetSystemPlayer ();
        // Enables the system player's maps in Rewired map category 4; Enable and Destroy toggle
        // the same category.
        m_player.controllers.maps.SetMapsEnabled (true, 4);

        // Spawn all of the track editor cameras, and deactivate them until we use them
        m_cameraInstances = new TrackEditorCamera[m_cameraPrefabs.Length];
        for (int i = 0; i < m_cameraPrefabs.Length; ++i)
        {
            // Each camera is parented to the editor and kept inactive until SetCurrentCamera
            // activates it, so only one renders at a time.
            m_cameraInstances [i] = Instantiate (m_cameraPrefabs [i]);
            m_cameraInstances [i].transform.parent = transform;
            m_cameraInstances [i].gameObject.SetActive (false);
        }

        // Spawn the grid plane
        m_gridPlaneInstance = Instantiate (m_gridPlanePrefab);
        m_gridPlaneInstance.transform.parent = transform;
        m_gridPlaneInstance.transform.position = Vector3.up * m_defaultTrackHeight;

        // Spawn the editor canvas
        m_canvas = Instantiate (m_canvasPrefab);
        m_canvas.Player = Player;

        // Assign ourselves to all of our canvas buttons
        TrackEditorToolButton[] buttons = m_canvas.GetComponentsInChildren<TrackEditorToolButton> (true);
        foreach (TrackEditorToolButton button in buttons)
        {
           button.TrackEditor = this;
           button.Player = m_player;
        }

        // Spawn the spline
        m_splineInstance = Instantiate (m_splinePrefab);
        m_splineInstance.CreateTrackSpline ();
        m_splineInstance.Canvas = m_canvas.GetComponent<Canvas> ();
        m_splineInstance.TrackEditor = this;
        // TrackManager may still be null here; the TrackManager setter pushes the manager to the
        // spline once it is assigned.
        m_splineInstance.TrackManager = TrackManager;

        // Spawn the track validator
        m_trackValidator = Instantiate (m_trackValidatorPrefab);
        m_trackValidator.Canvas = m_canvas.GetComponent<Canvas> ();

        // Same LOD save-and-disable as the setter, for a manager assigned before Awake.
        if (m_trackManager != null)
        {
            m_useLodBkp = m_trackManager.Track.UseLODs;
            m_trackManager.Track.UseLODs = false;
        }

        // Set our starting camera
        SetCurrentCamera (0);

        TrackEditorTool.MinHeight   = m_editZoneMinHeight;
        TrackEditorTool.MaxHeight   = m_editZoneMaxHeight;
        TrackEditorTool.SideLength  = m_editZoneSideLength;
        TrackEditorTool.Origin      = new Vector3 (0.0f, m_defaultTrackHeight, 0.0f);
    }

	private void	Update()
    {
        // If we have no active tool group, start with the first one we have.
        if (m_currentToolGroup == null)
        {
            var initialToolGroup = Instantiate(m_drawToolGroupPrefab);
            if (initialToolGroup != null)
            {
                // The first group is created lazily in Update; after Exit clears the group, the
                // next Update on an active editor starts a fresh draw group.
                initialToolGroup.Setup(m_player, m_splineInstance, m_currentCamera, m_gridPlaneInstance, m_defaultTrackHeight,
                    m_editorSelectablesLayerMask, m_gridPlaneLayerMask, m_canvas, m_presetDatabase, this);
                SetCurrentToolGroup(initialToolGroup);
            }
        }
        // If the current tool is done, select the next one
        else if (m_currentToolGroup.IsDone)
        {
            // A finished group either provides a ready instance or only a prefab to instantiate;
            // either way the new group gets the same shared editor objects in Setup.
            var nextGroupInstance = m_currentToolGroup.NextToolGroupInstance != null ?
                m_currentToolGroup.NextToolGroupInstance :
                Instantiate(m_currentToolGroup.NextToolGroupPrefab);

            nextGroupInstance.Setup(m_player, m_splineInstance, m_currentCamera, m_gridPlaneInstance, m_defaultTrackHeight,
                m_editorSelectablesLayerMask, m_gridPlaneLayerMask, m_canvas, m_presetDatabase, this);
            // SetCurrentToolGroup copies the finished group's grid and selection, then destroys
            // it.
            SetCurrentToolGroup(nextGroupInstance);
        }

        // This is not optimal, but pretty lightweight - we refresh the position of all control point icons when transitionning to a new camera
        if(m_currentCamera.IsTransitionning)
        {
		    for (int i = 0; i < m_splineInstance.ControlPoints.Count; ++i)
                m_splineInstance.ControlPoints [i].RefreshIconsPos ();

            for (int i = 0; i < m_splineInstance.Sections.Count; ++i)
                m_splineInstance.Sections [i].RefreshIconsPos ();
        }
    }

    /// <summary>
    /// Cameras and the grid are children of this object and go with it. The canvas, spline and
    /// validator are separate objects and are destroyed explicitly.
    /// </summary>
    public void Destroy()
    {
        m_player.controllers.maps.SetMapsEnabled (false, 4);

        if (m_canvas != null) Destroy (m_canvas.gameObject);
        if (m_splineInstance != null) Destroy (m_splineInstance.gameObject);
	    if (m_trackValidator != null) Destroy (m_trackValidator.gameObject);
        if (m_currentToolGroup != null) Destroy (m_currentToolGroup.gameObject);

        Destroy (gameObject);
    }

    private void    SetCurrentToolGroup(TrackEditorToolGroup toolGroup)
    {
        // True for the very first group (no previous group) or when the incoming group flags
        // itself as a startup group.
        var bIsStartupGroup = m_currentToolGroup == null || (toolGroup != null && toolGroup.IsStartupGroup);
        TrackEditorTool.GridDescription grid = null;
        List<TrackEditorSelectable> selected = null;

        if (m_currentToolGroup != null)
        {
            // Grid and selection are read before OnLeave and Destroy so the incoming group can
            // inherit them; they stay null when there was no previous group.
            grid = m_currentToolGroup.GridDesc;
            selected = m_currentToolGroup.SelectedItems;
            m_currentToolGroup.OnLeave ();
            Destroy (m_currentToolGroup.gameObject);
            m_currentToolGroup = null;
        }

        // Passing null, as Exit does, leaves the editor without a group until Update creates one.
        m_currentToolGroup = toolGroup;
        if (m_currentToolGroup != null)
        {
            m_currentToolGroup.transform.parent = transform;
            m_currentToolGroup.OnEnter (bIsStartupGroup, grid, selected);
        }
    }

    public void     Play()
    {
        // Previews are built synchronously so the track is complete before SceneDirector starts;
        // pending preview requests are then dropped.
        TrackManager.ForceEditorPreviews_Sync ();
        TrackManager.ClearEditorPreviewRequests ();
        m_splineInstance.OnPlay ();
        SceneDirector.PlayTrack (m_splineInstance.BezierSpline, true, null, 3, 0, 0, false, false);
    }

	public bool	IsTrackValid()
	{
		// With no validator, the track counts as valid.
		return m_trackValidator != null ? m_trackValidator.IsTrackValid () : true;
	}

	public void	Enable(bool enable)
    {
        // If other controllers have been added after us, add them
        if (enable)
        {
            // Joysticks connected after the editor started are added to the system player when it
            // is re-enabled.
            foreach (var joystick in ReInput.controllers.Joysticks)
            {
                m_player.controllers.AddController<Joystick> (joystick.id, false);
            }
        }

        m_player.controllers.maps.SetMapsEnabled (enable, 4);

        // Every camera is switched off, then SetCurrentCamera with the unchanged index takes its
        // early branch and reactivates only the current one.
        foreach (var camera in m_cameraInstances)
            camera.gameObject.SetActive(false);

        if (enable)
            SetCurrentCamera (m_currentCameraIndex);

        if (enable)
        {
            // Enabling saves the LOD flag and forces LODs off; disabling restores the saved value.
            m_useLodBkp = m_trackManager.Track.UseLODs;
            m_trackManager.Track.UseLODs = false;
        }
        else
        {
            m_trackManager.Track.UseLODs = m_useLodBkp;
        }

        m_canvas.gameObject.SetActive (enable);
        m_splineInstance.gameObject.SetActive (enable);
		m_trackValidator.gameObject.SetActive (enable);
        m_gridPlaneInstance.gameObject.SetActive (enable);
        // Deactivating the editor's own object last also stops its Update.
        gameObject.SetActive(enable);
    }

    public void ShowFirstInvalidSection()
	{
        Vector3 pos;
		// Returns without moving the view when the validator finds no invalid section.
		if (!m_trackValidator.GetFirstInvalidSectionPos (out pos))
			return;

        m_currentToolGroup.ShowPosition (pos);
	}

    public SaveFileObject.EResultCode SaveTrack(string trackName)
    {
        // The spline is finalised and copied into the manager first, so the saved file holds the
        // edited spline.
        m_splineInstance.OnSave ();
        TrackManager.TrackSpline = m_splineInstance.BezierSpline;
        return TrackManager.SaveTrack (trackName);
    }

    public SaveFileObject.EResultCode LoadTrack(string trackName)
    {
        // The spline is cleared before loading, so a failed load leaves the editor empty.
        m_splineInstance.ClearSpline (true);
        var result = TrackManager.LoadTrack (trackName, null);
        if (result == SaveFileObject.EResultCode.Success)
        {
            LoadTrack (TrackManager.TrackSpline);
        }

        // A failed load, or a spline of fewer than two points, leaves the emptied editor as it is:
        // the grid and camera below read control points 0 and 1.
        if (result != SaveFileObject.EResultCode.Success || TrackManager.TrackSpline.ControlPointCount < 2)
            return result;

        // Builds the grid frame from the first two control points: origin at point 0, direction
        // toward point 1, normal from the spline at 0. E.g. points (0,200,0) and (10,200,0) give
        // origin (0,200,0) and direction (10,0,0).
        TrackEditorTool.GridDescription desc = new TrackEditorTool.GridDescription ();
        desc.Origin = TrackManager.TrackSpline.GetControlPoint (0);
        desc.Direction = TrackManager.TrackSpline.GetControlPoint (1) - TrackManager.TrackSpline.GetControlPoint (0);
        desc.Normal = TrackManager.TrackSpline.GetNormal (0);

        // If LoadTrack(Bezier) just marked a startup group done, that group is still current.
        // SetCurrentToolGroup then hands this GridDesc to its successor on the next Update.
        m_currentToolGroup.GridDesc = desc;
        m_currentToolGroup.CameraTarget = m_splineInstance.ControlPoints [0] as TrackEditorSplinePoint;

        return result;
    }

    public void LoadTrack(Bezier trackSpline)
    {
        // Rebuilds the editor spline from the Bezier, then applies the manager's per-section save
        // data to it.
        m_splineInstance.SetFromSpline (trackSpline, true, -1, -1, false);

        Track.SectionSaveData[] serializedSections = null;
        TrackManager.GetSectionSaveData (out serializedSections);
        m_splineInstance.SetTrackData (serializedSections);

        // A startup group is marked done so Update advances to its successor. With no group at
        // all, a select group is created and installed immediately.
        if (m_currentToolGroup != null && m_currentToolGroup.IsStartupGroup)
        {
            m_currentToolGroup.IsDone = true;
        }
        else if (m_currentToolGroup == null)
        {
            TrackEditorToolGroup toolGroup = Instantiate (m_selectToolGroupPrefab);
            toolGroup.Setup (m_player, m_splineInstance, m_currentCamera, m_gridPlaneInstance, m_defaultTrackHeight, m_editorSelectablesLayerMask, m_gridPlaneLayerMask, m_canvas, m_presetDatabase, this);
            SetCurrentToolGroup (toolGroup);
        }

        // Previews here are requested asynchronously, unlike the synchronous build in Play.
        TrackManager.ForceEditorPreviews_Async ();
    }

    public bool TrackFileExists(string trackName)
    {
        return TrackManager.TrackFileExists (trackName);
    }

    public string[] ListTrackFiles()
    {
        return TrackManager.ListTrackFiles ();
    }

    public string GetTrackFilePath(string trackName)
    {
        return TrackManager.GetTrackFilePath (trackName);
    }

    public void ClearTrack()
    {
        m_splineInstance.ClearSpline (true);
        m_splineInstance.ClearBackgroundSpline (true);

        // A non-startup group is marked done so Update moves on to its next group; a startup group
        // is reset in place.
        if (m_currentToolGroup != null)
        {
            if (!m_currentToolGroup.IsStartupGroup)
                m_currentToolGroup.IsDone = true;
            else
                m_currentToolGroup.Reset (true);
        }
    }

    public void     Exit()
    {
        // Order matters: preview requests are dropped and the tool group is left and destroyed
        // before the spline is cleared. ClearTrack then finds no group and only empties the
        // spline.
        TrackManager.ClearEditorPreviewRequests ();
        SetCurrentToolGroup (null);
        ClearTrack();
        if (OnExit != null) OnExit ();
    }

    public bool     IsTrackEmpty()
    {
        return m_splineInstance.ControlPoints.Count == 0;
    }

    public void     ChangeCamera ()
    {
        // Cycles through the cameras and wraps around, e.g. with 3 cameras index 2 becomes 0.
        SetCurrentCamera ((m_currentCameraIndex + 1) % m_cameraInstances.Length);
    }

    private void    SetCurrentCamera(int index)
    {
        // Reselecting the current camera just reactivates it, which is the path Enable relies on.
        if (index == m_currentCameraIndex && m_currentCamera != null)
        {
            m_currentCamera.gameObject.SetActive (true);
            return;
        }

        // Deactivate the old camera
        if (m_currentCamera != null) m_currentCamera.gameObject.SetActive (false);

        // Edit
        m_currentCameraIndex = index;
        m_currentCamera = m_cameraInstances [index];

        // Activate the new one
        if (m_currentCamera != null)
        {
            m_currentCamera.gameObject.SetActive (true);
            // The canvas renders relative to the active camera, so it must follow each switch.
            m_canvas.GetComponent<Canvas> ().worldCamera = m_currentCamera.Camera;
        }

        // Notify the current tool
        if (m_currentToolGroup != null)
        {
            // Tools get the new camera so their picking and view logic use it.
            m_currentToolGroup.ChangeCamera (m_currentCamera);
        }
    }
}
