using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;

using Rewired;


// Track editor preset browser, allowing users to add large pre-made segments to the current track.
public class TrackEditorPresetBrowser : MenuBase
{
    [SerializeField]
    Text m_hierarchyText                    = null;             // Text displaying the current hierarchy in the explorer (top=>down = left=>right)
    [SerializeField]
    GameObject                  m_listPanel                 = null;             // Game object holding the content panel.
    [SerializeField]
    ItemListButton              m_itemPrefab                = null;             // Button prefab holding different presets/categories. The prefab will have to be added manually to the scene.
    [SerializeField]
    TrackEditorPresetDatabase   m_presetDatabase            = null;             // Global database holding all preset data.

    /// <summary>
    /// Set once categories are populated; the shown code never reads it back.
    /// </summary>
    private bool                        m_presetsPopulated;             // Internal - Flag indicating if the main category has already been populated
    private ItemListButton              m_backToCategoriesButton;       // Internal - Button to allow the users to go back to their last category
    private TrackEditorPreset           m_pendingPreset;                // Internal - Preset waiting for validation from the user.
    private ItemListButton              m_currentItem;                  // Internal - Current list item, with either a preset selected for preview or the 'back' button.
    /// <summary>
    /// Captured in ApplyPreset before the preset is appended, so it is the point the preset grows
    /// from; cleared whenever the pending preset is cancelled or reset.
    /// </summary>
    private TrackEditorSplinePoint      m_prevPoint;                    // Internal - Spline's last point prior to applying the preset.
    private int                         m_currentLevel;                 // Internal - Current level in the category hierarchy tree.
    private float                       m_currentTwist;                 // Internal - Current twist added to the preset.
    private bool                        m_currentMirror;                // Internal - Current state of the mirror flag.
    /// <summary>
    /// While set, scale, twist, mirror and undo inputs are ignored so the closed loop cannot be
    /// edited by the preview controls.
    /// </summary>
    private bool                        m_trackFinalized;               // Internal - Flag to indicate if the track has already closed back on itself.

    /// <summary>
    /// These scale limits are not consulted by the scale handlers, which clamp to a fixed 0.5 to 5
    /// range instead.
    /// </summary>
    [SerializeField, Range(0.0f, 100.0f)]
    float   m_minScale  = 0.1f;         // Minimum scale limit for track presets.
    [SerializeField, Range(0.0f, 100.0f)]
    float   m_maxScale  = 10.0f;        // Maximum scale limit for track presets.

    [SerializeField, Range(0f, 1.0f)]
    float   m_scaleStep = 0.1f;         // Scale increment for a preset vs. map scale change.

    [SerializeField, Range(0f, 180f)]
    float   m_twistStep = 1.0f;         // Twist angle increment for preset vs. map twist.

    /// <summary>
    /// Reset to 1 on every new selection, so each preview starts at the preset's authored size.
    /// </summary>
    float   m_currentScale      = 1.0f; // Internal - Current scale factor for the pending preset.

    public delegate void OnCloseAction(bool validated);
    public delegate void OnEndInteractionAction();
    public delegate void OnPresetAction(TrackEditorPreset preset);
    public delegate void OnUndoAction();

    public OnCloseAction OnClose
    {
        get;
        set;
    }
    public OnEndInteractionAction OnEndInteraction
    {
        get;
        set;
    }
    public OnPresetAction OnPreviewPreset
    {
        get;
        set;
    }
    public OnPresetAction OnAppendPreset
    {
        get;
        set;
    }
    public OnUndoAction OnUndo
    {
        get;
        set;
    }

    /// <summary>
    /// Write-only from outside; the browser assumes it is assigned before OnEnable, which already
    /// edits the spline.
    /// </summary>
    public TrackEditorSpline TrackSpline
    {
        private get;
        set;
    }

    public bool Suspended
    {
        get;
        set;
    }

    /// <summary>
    /// Read as a TrackEditorSplinePoint when checking for circuit closure, so it must be one
    /// whenever a preset is selected or finalized.
    /// </summary>
    public TrackEditorSelectable EndPoint
    {
        get;
        set;
    }

    /// <summary>
    /// When set, the browser edits a section ending at EndPoint instead of closing the whole
    /// circuit into a loop.
    /// </summary>
    public bool UseSubSpline
    {
        get;
        set;
    }


    // ******************************************************************************************************************
    // Initialization and clean-up methods
    // ******************************************************************************************************************
    protected override void Start()
    {
        base.Start();

        if ( m_hierarchyText == null || m_listPanel == null || m_itemPrefab == null || m_presetDatabase == null )
        {
            Debug.LogError( "Missing member in TrackEditorPresetBrowser" );
        }

        SetupOnFocus = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The back button is rebuilt on every enable because OnDisable destroys it.
        m_backToCategoriesButton = CreateBackToCategoriesButtton();
        m_backToCategoriesButton.Player = Player;

        // populate the categories once
        PopulateCategories();

        m_currentLevel = 0;

        // Removes the two stub sections (no preset pending yet) and appends a fresh stub, so the
        // spline always ends in exactly one stub while browsing.
        CancelToStubPreset();

        Reset();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // A looped main track means a preview closed the circuit without being validated; it is
        // reopened and the stub restored so the loop is not kept by accident.
        if ( TrackSpline.Loop && !UseSubSpline )
        {
            if ( m_pendingPreset != null )
            {   // don't want the loop happening if the user didn't properly finalized this
                TrackSpline.UnloopSpline();
                AppendStubPreset();
                CancelToStubPreset();
            }
        }
        else if ( !UseSubSpline || !IsPresetOverlappingEndPoint() )
        {
            // cancel all the pending preset points.
            CancelToStubPreset();
        }

        Reset();

        // remove the back button
        Destroy( m_backToCategoriesButton.gameObject );
        m_backToCategoriesButton = null;
    }

    protected override void OnSwitchToMouseInput()
    {
        base.OnSwitchToMouseInput();
    }

    protected override void OnSetPlayer()
    {
        if ( m_backToCategoriesButton != null )
        {
            m_backToCategoriesButton.Player = Player;
        }

        // route the player object to any item in the list
        ItemListButton[] items = GetComponentsInChildren<ItemListButton>();

        foreach( ItemListButton item in items )
        {
            item.Player = Player;
        }
    }


    // ******************************************************************************************************************
    // Inputs 
    // ******************************************************************************************************************
    public void RegisterInputs()
    {
        DoSetupInputs();

        // The map and action ids must match the Rewired input setup; UnregisterInputs has to
        // disable the same map id.
        Player.controllers.maps.SetMapsEnabled( true, 13 );                                                                                // 13: TrackEditor_InGame_PresetBrowser
        Player.AddInputEventDelegate( OnBack,                          UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.TrackEditorPromptExit);
        Player.AddInputEventDelegate( OnValidatePreset,                UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.TrackEditorValidate);
        // ButtonPressed fires every frame while held, so scaling changes by one step per frame,
        // unlike the just-pressed actions.
        Player.AddInputEventDelegate( OnScalePresetUp,                 UpdateLoopType.Update, InputActionEventType.ButtonPressed,     RewiredActions.TrackEditorZoomUp);
        Player.AddInputEventDelegate( OnScalePresetDown,               UpdateLoopType.Update, InputActionEventType.ButtonPressed,     RewiredActions.TrackEditorZoomDown);
        Player.AddInputEventDelegate( OnMirrorPreset,                  UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.TrackEditorMirror);
        Player.AddInputEventDelegate( OnUndoPreset,                    UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.TrackEditorUndo);
    }

    public void UnregisterInputs()
    {
        DoResetInputs();

        Player.controllers.maps.SetMapsEnabled( false, 13 );
        Player.RemoveInputEventDelegate( OnBack );
        Player.RemoveInputEventDelegate( OnValidatePreset );
        Player.RemoveInputEventDelegate( OnScalePresetUp );
        Player.RemoveInputEventDelegate( OnScalePresetDown );
        Player.RemoveInputEventDelegate( OnMirrorPreset );
        Player.RemoveInputEventDelegate( OnUndoPreset );
    }


    // ******************************************************************************************************************
    // Preset Interfaces
    // ******************************************************************************************************************
    private void OnValidatePrimaryCategory( ItemListButton item )
    {
        OpenCategory( item.AttachedObject as TrackEditorPresetCategory );
    }

    private void OnSelectPreset( ItemListButton item )
    {
        // Reselecting the previewed preset, selecting on a loop with nothing pending, or selecting
        // after a sub-spline already reached its end point does nothing.
        if ( Suspended || m_pendingPreset == item.AttachedObject as TrackEditorPreset
                       || (TrackSpline.Loop && m_pendingPreset == null)
                       || (UseSubSpline && IsPresetOverlappingEndPoint() ) )
        {   // ignore redundant events
            return;
        }

        // A loop closed by the previous preview is reopened and given a stub, because ApplyPreset
        // removes trailing sections before appending.
        if ( TrackSpline.Loop && !UseSubSpline )
        {
            TrackSpline.UnloopSpline();
            AppendStubPreset();
        }

        // reset the scale
        m_currentScale  = 1.0f;
        m_currentTwist  = 0.0f;
        m_trackFinalized = false;

        // show the preset
        ApplyPreset( item.AttachedObject as TrackEditorPreset, m_currentMirror ); 
        m_currentItem = item;

        // show the preset limit lines
        for ( int i = 0; i < ( item.AttachedObject as TrackEditorPreset).Bezier.CurveCount; ++i )
        {
            ( TrackSpline.ControlPoints[ TrackSpline.ControlPoints.Count - 1 - i] as TrackEditorSplinePoint ).ShowLimitLines = true;
        }

        if ( OnPreviewPreset != null )
        {
            OnPreviewPreset( item.AttachedObject as TrackEditorPreset);
        }

        // check if we reached the end -- finalize the spline if so
        const float    sqrDist  = 20 * 20;
        Vector3 lastPos  = TrackSpline.LastPoint.transform.position;

        // Index where this preset starts; if that equals EndPoint's index the preset starts right
        // at the end point, so the distance test below is skipped.
        float pointIndex = TrackSpline.LastPoint.PointIndex - ( ( item.AttachedObject as TrackEditorPreset ).Bezier.ControlPointCount - 1 );
        if (      ( EndPoint as TrackEditorSplinePoint ).PointIndex != pointIndex // EndPoint is 1 past the last point of the circuit
               && ( EndPoint.transform.position - lastPos ).sqrMagnitude < sqrDist
           )
        {   // we're back to the end of the circuit -- finalize the track
            FinalizeSpline();
        }
    }

    private void OnValidatePreset( ItemListButton item )
    {
        OnValidatePreset();
    }

    public void OnValidatePreset()
    {
        if ( Suspended || m_pendingPreset == null )
        {   // ignore redundant events
            return;
        }

        // check for spline validity first (each point has to be inside the global edit zone) (ignore helpers)
        for ( int i = 0; i < m_pendingPreset.Bezier.CurveCount; ++i )
        {
            if (   !TrackSpline.ControlPoints[ TrackSpline.ControlPoints.Count - 1 - i].IsHelper
                && !( TrackSpline.ControlPoints[ TrackSpline.ControlPoints.Count - 1 - i] as TrackEditorSplinePoint).IsWithinGlobalEditZone(Vector3.zero)
               )
            {   // at least one point is outside the global edit zone -- can't continue.
                return;
            }
        }

        {
            // mark the preset middle point
            TrackEditorSplinePoint point = TrackSpline.ControlPoints[ TrackSpline.ControlPoints.Count - 1 - ( ( m_pendingPreset.Bezier.ControlPointCount - 1 ) >> 1 )] as TrackEditorSplinePoint;
            point.ShowDirection             = false;
            point.ShowTransversal           = false;
            point.ShowRadiusHelper          = false;
        }

        // remove the limit lines
        for ( int i = 0; i < m_pendingPreset.Bezier.CurveCount; ++i )
        {
            ( TrackSpline.ControlPoints[ TrackSpline.ControlPoints.Count - 1 - i] as TrackEditorSplinePoint ).ShowLimitLines = false;
        }

        if ( OnAppendPreset != null )
        {
            OnAppendPreset( m_pendingPreset );
        }

        // Clears the pending preset after the append callback, so the appended sections become
        // permanent track.
        Reset();

        // highlight the default item in the list
        if ( Player.controllers.GetLastActiveController().type == ControllerType.Joystick )
        {
            SelectDefaultButton();
        }
    }

    private void OnHighlightBackToCategories( ItemListButton item )
    {
        if ( TrackSpline.Loop && !UseSubSpline )
        {
            TrackSpline.UnloopSpline();
            AppendStubPreset();
        }

        CancelToStubPreset();

        m_currentScale  = 1.0f;
        m_currentTwist  = 0.0f;
        m_currentItem   = m_backToCategoriesButton;
    }

    private void OnBackToCategories( ItemListButton item )
    {
        // cancel all the pending preset points.
        if ( TrackSpline.Loop && !UseSubSpline )
        {
            TrackSpline.UnloopSpline();
            AppendStubPreset();
        }

        CancelToStubPreset();

        Reset();

        PopulateCategories();

        // Categories are the only level below presets, so leaving a preset list always returns to
        // level 0.
        --m_currentLevel;
    }

    public void OnCancelPreset()    // only for usage with scripted events
    {
        if ( m_pendingPreset == null )
        {   // ignore redundant events
            return;
        }

        CancelToStubPreset();

        Reset();
    }

    public void OnMirrorPreset()    // only for usage with scripted events
    {
        if ( m_pendingPreset == null )
        {   // ignore redundant events
            return;
        }

        // toggle mirror on pending preset
        m_currentMirror = !m_currentMirror;

        RefreshPreset();
    }

    protected void OnValidatePreset(InputActionEventData inputData )
    {
        OnValidatePreset();
    }

    protected void OnBack(InputActionEventData inputData )
    {
        // Back is ignored at the top level, on keyboard, and while editing a sub-spline.
        if ( m_currentLevel > 0 && Player.controllers.GetLastActiveController().type != ControllerType.Keyboard  // do not cancel from preset selection on keyboard input
                                && !UseSubSpline )                                                           // or from sub-spline editing
        {   // go back one step in the explorer
            OnBackToCategories( null );
        }
    }

    public void OnScalePresetUp( InputActionEventData inputData )
    {
        if ( m_pendingPreset == null || m_trackFinalized )
        {   // ignore redundant events
            return;
        }

        // Once the preview already overlaps the end point, a scale input snaps and finalizes
        // instead of scaling.
        if ( IsPresetOverlappingEndPoint() )
        {   // return to point of interest in the editor
            FinalizeSpline();
            return;
        }

        // With a step of 0.1 starting from 1, holding scale up reaches the cap of 5 after 40
        // frames.
        m_currentScale = Mathf.Min( 5.0f, m_currentScale + m_scaleStep );

        // refresh the spline
        RefreshPreset();
    }

    public void OnScalePresetDown( InputActionEventData inputData )
    {
        if ( m_pendingPreset == null || m_trackFinalized )
        {   // ignore redundant events
            return;
        }

        if ( IsPresetOverlappingEndPoint() )
        {   // return to point of interest in the editor
            FinalizeSpline();
            return;
        }

        m_currentScale = Mathf.Max( 0.5f, m_currentScale - m_scaleStep );

        // refresh the spline
        RefreshPreset();
    }

    protected void OnTwistPresetLeft( InputActionEventData inputData )
    {
        if ( m_pendingPreset == null || m_trackFinalized )
        {   // ignore redundant events
            return;
        }

        // can't twist way too far
        m_currentTwist = Mathf.Max( -179.0f, m_currentTwist - m_twistStep );

        // refresh the spline
        RefreshPreset();
    }

    protected void OnTwistPresetRight( InputActionEventData inputData )
    {
        if ( m_pendingPreset == null || m_trackFinalized )
        {   // ignore redundant events
            return;
        }

        // can't twist way too far
        m_currentTwist = Mathf.Min( 179.0f, m_currentTwist + m_twistStep );

        // refresh the spline
        RefreshPreset();
    }
    
    protected void OnMirrorPreset( InputActionEventData inputData )
    {
        if ( m_trackFinalized )
        {
            return;
        }

        OnMirrorPreset();
    }

    protected virtual void OnUndoPreset( InputActionEventData inputData )
    {
        if ( m_trackFinalized )
        {
            return;
        }

        // Undo first drops the previewed preset; only with nothing pending does it undo the last
        // drawn point via OnUndo, then restore a stub.
        if ( m_pendingPreset != null )
        {   // just cancel the previously added pre-made segment
            CancelToStubPreset();
            Reset();
        }
        else if ( OnUndo != null )
        {   // otherwise, cancel the last drawn point.
            OnUndo();
            CancelToStubPreset();
        }

        SelectDefaultButton();
    }

    private void PopulateCategories()
    {
        ClearList();

        m_hierarchyText.text = "Categories";

        int index = 0;
        Button previousButton = null;

        foreach ( TrackEditorPresetCategory category in m_presetDatabase.Categories )
        {
            ItemListButton item = Instantiate( m_itemPrefab );

            item.transform.SetParent( m_listPanel.transform, false );

            item.GetComponentInChildren<Text>().text    = category.DisplayName;
            item.AttachedObject                         = category;
            item.OnValidated                            = OnValidatePrimaryCategory;
            item.Player                                 = Player;

            if ( index == 0 )
            {
                BaseDefaultButton       = item.GetComponent<Button>();
                CurrentDefaultButton    = BaseDefaultButton;

                SelectDefaultButton();
            }

            Navigation nav      = new Navigation();
            nav.mode            = Navigation.Mode.Explicit;
            nav.selectOnUp      = previousButton;

            item.GetComponent<Button>().navigation = nav;

            if ( previousButton != null )
            {   // can't go down if there is no button on the previous line
                Navigation prevNav  = previousButton.navigation;
                prevNav.selectOnDown = item.GetComponent<Button>();

                previousButton.navigation = prevNav;
            }

            previousButton = item.GetComponent<Button>();
            ++index;
        }
        
        m_presetsPopulated = true;
    }

    private void ClearList()
    {
        // The back button is detached before clearing so it survives the destroy loop over the
        // panel's children.
        m_backToCategoriesButton.transform.SetParent( null, false );

        List<GameObject> children = new List<GameObject>();
        // Children are collected first because destroying while iterating the transform would
        // alter the collection.
        foreach ( Transform child in m_listPanel.transform )
        {
            children.Add( child.gameObject );
        }

        children.ForEach( child => Destroy( child ) );
    }

    private void OpenCategory( TrackEditorPresetCategory category )
    {
        ClearList();

        m_hierarchyText.text = category.DisplayName;

        // The back button goes first in a category list and is the up target of the first preset.
        m_backToCategoriesButton.transform.SetParent( m_listPanel.transform, false );

        Button previousButton = m_backToCategoriesButton.GetComponent<Button>();

        int index = 0;
        foreach ( TrackEditorPreset preset in category.Presets )
        {
            ItemListButton item = Instantiate(m_itemPrefab);

            item.transform.SetParent( m_listPanel.transform, false );

            item.GetComponentInChildren<Text>().text    = preset.DisplayName;
            item.AttachedObject                         = preset;
            item.OnValidated                            = OnValidatePreset;
            item.OnSelected                             = OnSelectPreset;
            item.Player                                 = Player;

            if ( index == 0 )
            {
                BaseDefaultButton       = item.GetComponent<Button>();
                CurrentDefaultButton    = BaseDefaultButton;

                SelectDefaultButton();
            }

            Navigation nav      = new Navigation();
            nav.mode            = Navigation.Mode.Explicit;
            nav.selectOnUp      = previousButton;

            item.GetComponent<Button>().navigation = nav;

            if ( previousButton != null )
            {   // can't go down if there is no button on the previous line
                Navigation prevNav  = previousButton.navigation;
                prevNav.selectOnDown = item.GetComponent<Button>();

                previousButton.navigation = prevNav;
            }

            previousButton = item.GetComponent<Button>();
            ++index;
        }

        ++m_currentLevel;
    }

    private void ApplyPreset( TrackEditorPreset preset, bool mirror )
    {
        // Two sections are removed when nothing is pending, matching the stub's section count.
        int count = m_pendingPreset != null ? m_pendingPreset.Bezier.CurveCount : 2;
        // pop out pending preset or first sections
        for ( int i = 0 ; i < count; ++i )
        {
            TrackSpline.RemoveLastSection();
        }

        m_prevPoint = TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count-1] as TrackEditorSplinePoint;

        m_pendingPreset = preset;

        TrackSpline.AppendPreset( m_pendingPreset, mirror, m_currentScale );
    }

    private void CancelToStubPreset()
    {
        int count = m_pendingPreset != null ? m_pendingPreset.Bezier.CurveCount : 2;
        // pop out pending preset or first sections
        for ( int i = 0 ; i < count; ++i )
        {
            TrackSpline.RemoveLastSection();
        }

        AppendStubPreset();

        m_pendingPreset = null;
        m_prevPoint     = null;
    }

    private void AppendStubPreset()
    {
        TrackSpline.AppendPreset( m_presetDatabase.StubPreset, false, 1.0f );
    }

    private void RefreshPreset()
    {
        TrackSpline.RefreshPreset( m_pendingPreset, m_currentMirror, m_currentScale, m_currentTwist );
    }

    public void CancelPreset( bool removeAll )  // only for usage with scripted events
    {
        if ( m_pendingPreset != null )
        {   // remove the last curve sections
            // Keeping two sections leaves the preset's last two as the new trailing pair in place
            // of a stub.
            int count = removeAll ? m_pendingPreset.Bezier.CurveCount : m_pendingPreset.Bezier.CurveCount -2;
            for ( int i = 0 ; i < count; ++i )
            {
                TrackSpline.RemoveLastSection();
            }

            // put back the arrow back on the current last point
            TrackSpline.PrevPoint.ShowDirection   = true;
            TrackSpline.PrevPoint.ShowTransversal = true;

            // reset our state members
            m_pendingPreset = null;
            m_prevPoint     = null;
            m_currentItem   = null;

            EventSystem.current.SetSelectedGameObject( null, null );
        }
    }

    private ItemListButton CreateBackToCategoriesButtton()
    {
        ItemListButton item = Instantiate( m_itemPrefab );
        item.transform.SetParent( m_listPanel.transform, false );

        item.GetComponentInChildren<Text>().text    = "..";
        item.OnSelected                             = OnHighlightBackToCategories;
        item.OnValidated                            = OnBackToCategories;
        item.Player                                 = Player;

        return item;
    }

    private void Close( bool validated )
    {
        // Deactivating runs OnDisable, which cancels or keeps the preview before OnClose is
        // raised.
        gameObject.SetActive( false );

        if ( OnClose != null )
        {
            OnClose( validated );
        }
    }

    private void EndInteraction()
    {
        CancelPreset( false );
        Reset();

        if ( OnEndInteraction != null )
        {
            OnEndInteraction();
        }
    }

    private void Reset()
    {
        m_currentScale              = 1.0f;
        m_currentTwist              = 0.0f;
        m_currentMirror             = false;
        m_pendingPreset             = null;
        m_prevPoint                 = null;
        m_trackFinalized            = false;
        m_currentItem               = null;

        EventSystem.current.SetSelectedGameObject( null, null );
    }

    private bool IsPresetOverlappingEndPoint()
    {
        // A looped spline always counts as reaching the end point.
        if ( TrackSpline.Loop )
        {
            return true;
        }

        if ( UseSubSpline )
        {
            // check if we reached the end -- finalize the spline if so
            const float    sqrDist  = 20 * 20;
            Vector3 lastPos  = TrackSpline.LastPoint.transform.position;

            return ( EndPoint.transform.position - lastPos ).sqrMagnitude < sqrDist;
        }

        return false;
    }

    private void FinalizeSpline()
    {
        if ( UseSubSpline )
        {
            // snap the last point to the end point
            int     endIndex            = ( EndPoint as TrackEditorSplinePoint ).PointIndex;
            // The background spline's tangent offset at the end point is reused so the snapped end
            // joins it with the same direction.
            Vector3 finalTangentDelta   = TrackSpline.BackgroundSpline.GetControlPoint( endIndex+1) - TrackSpline.BackgroundSpline.GetControlPoint( endIndex);

            TrackSpline.UpdateControlPoint( TrackSpline.LastPoint.PointIndex, EndPoint.transform.position, false, false );
            TrackSpline.UpdateTangentPoint( TrackSpline.LastPoint.PointIndex-1, EndPoint.transform.position - finalTangentDelta );
        }
        else if ( !TrackSpline.Loop )
        {
            // remove the current stub
            TrackSpline.PrevPoint.ShowDirection     = false;
            TrackSpline.PrevPoint.ShowTransversal   = false;
            TrackSpline.LastPoint.ShowLimitLines    = false;

            // remove the control points of the last preset/stub
            TrackSpline.RemoveLastSection();
            TrackSpline.RemoveLastSection();

            // close current track
            TrackSpline.LoopSpline();
        }

        // do not allow cancelling this preset anymore, the track is now looping
        m_trackFinalized = true;
    }
}
