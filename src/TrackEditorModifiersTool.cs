/*
 * Places, selects, moves and deletes track modifiers on spline sections. Each update,
 * UpdateSelecting raycasts for a modifier under the cursor or mouse and highlights it, falling
 * back to the base spline selection when none is found. OnSelect then selects the highlighted
 * modifier, or otherwise runs the base selection and rebuilds the two-slot section pair. Holding a
 * direction unbakes the selected modifier, each DoUpdate steps its ratio coordinates by 0.01 and
 * repositions it, and releasing the button bakes it back. The section pair lets a modifier cross
 * from one section into the section joined to it at a helper point. On leave, modifiers flagged
 * Invalid are unbaked and destroyed.
 */
using UnityEngine;
using Rewired;

public class TrackEditorModifiersTool : TrackEditorSplinePointSelectTool
{
    #region Private enums
    private enum EDirection
    {
        /// <summary>
        /// None means no move button is held, and DoUpdate skips moving.
        /// </summary>
        None,
        Left,
        Right,
        Up,
        Down
    }
    #endregion

    #region Private serialized members

    /// <summary>
    /// Used both for the obstruction check when adding a pad and for the raycasts that find
    /// modifiers.
    /// </summary>
    [SerializeField]
    private LayerMask m_modifiersLayerMask = 0;
    [SerializeField]
    private TrackEditorTrackModifier m_modifierEditorPrefab;
    [SerializeField]
    private TrackModifier m_boostPadPrefab;

    #endregion

    #region TrackEditorTool overrides
    protected override void RegisterInputs()
    {
        base.RegisterInputs();
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierUp, InputActionEventType.ButtonJustPressed, OnStartMoveModifierUp );
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierUp, InputActionEventType.ButtonJustReleased, OnStopMoveModifier );
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierDown, InputActionEventType.ButtonJustPressed, OnStartMoveModifierDown );
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierDown, InputActionEventType.ButtonJustReleased, OnStopMoveModifier );
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierLeft, InputActionEventType.ButtonJustPressed, OnStartMoveModifierLeft );
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierLeft, InputActionEventType.ButtonJustReleased, OnStopMoveModifier );
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierRight, InputActionEventType.ButtonJustPressed, OnStartMoveModifierRight );
        RegisterButtonInput( GamepadActions.TrackEditorMoveModifierRight, InputActionEventType.ButtonJustReleased, OnStopMoveModifier );
        RegisterButtonInput( GamepadActions.TrackEditorAddBoostPad, InputActionEventType.ButtonJustPressed, OnAddBoostPad );
        // This uses the same action as point deletion in the edit tool.
        RegisterButtonInput( GamepadActions.TrackEditorDeletePoint, InputActionEventType.ButtonJustPressed, OnDeleteModifier );
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();
        UnregisterButtonInput( OnStartMoveModifierUp );
        UnregisterButtonInput( OnStartMoveModifierDown );
        UnregisterButtonInput( OnStartMoveModifierLeft );
        UnregisterButtonInput( OnStartMoveModifierRight );
        UnregisterButtonInput( OnStopMoveModifier );
        UnregisterButtonInput( OnAddBoostPad );
        UnregisterButtonInput( OnDeleteModifier );
    }

    protected override string GetToolName()
    {
        return "ModifiersTool";
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        if( m_currentDirection != EDirection.None )
        {
            UpdateMoving();
        }
    }

    protected override void DoOnEnter( bool firstTool, bool isFirstToolWithinGroup )
    {
        base.DoOnEnter( firstTool, isFirstToolWithinGroup );
        // Refreshing on enter fills the section slots from whatever selection already exists.
        RefreshCurrentSections();
    }

    protected override void DoOnLeave()
    {
        base.DoOnLeave();

        // Clearing both resets the Highlighted and Selected flags on modifiers before the tool is
        // left.
        HighlightModifier( null );
        SelectModifier( null );

        // FindObjectsOfType searches all active modifiers in the scene, not only this tool's
        // children.
        TrackEditorTrackModifier[] modifiers = GameObject.FindObjectsOfType<TrackEditorTrackModifier>();
        for( int i = 0; i < modifiers.Length; ++i )
        {
            if( modifiers[ i ].Invalid )
            {
                modifiers[ i ].UnbakeFromTrack();
                GameObject.Destroy( modifiers[ i ].gameObject );
            }
        }
    }

    public override void OnSelect( Rewired.InputActionEventData inputData )
    {
        if( Suspended || LockSelection )
        {
            return;
        }

        // A highlighted modifier takes priority over spline selection; clearing the highlight
        // afterwards avoids showing both states at once.
        if( m_highlightedModifier != null )
        {
            SelectModifier( m_highlightedModifier );
            HighlightModifier( null );
        }
        else
        {
            SelectModifier( null );
            base.OnSelect( inputData );
            // The slots are rebuilt because the base selection may have changed the selected
            // sections.
            RefreshCurrentSections();
        }
    }
    #endregion

    #region Input delegates
    private void OnStartMoveModifierUp( Rewired.InputActionEventData inputData )
    {
        // The last pressed direction wins; the modifier is unbaked so that it can move, and
        // OnStopMoveModifier bakes it again.
        m_currentDirection = EDirection.Up;
        if( m_selectedModifier != null )
        {
            m_selectedModifier.UnbakeFromTrack();
        }
    }

    private void OnStartMoveModifierDown( Rewired.InputActionEventData inputData )
    {
        m_currentDirection = EDirection.Down;
        if( m_selectedModifier != null )
        {
            m_selectedModifier.UnbakeFromTrack();
        }
    }

    private void OnStartMoveModifierLeft( Rewired.InputActionEventData inputData )
    {
        m_currentDirection = EDirection.Left;
        if( m_selectedModifier != null )
        {
            m_selectedModifier.UnbakeFromTrack();
        }
    }

    private void OnStartMoveModifierRight( Rewired.InputActionEventData inputData )
    {
        m_currentDirection = EDirection.Right;
        if( m_selectedModifier != null )
        {
            m_selectedModifier.UnbakeFromTrack();
        }
    }

    private void OnStopMoveModifier( Rewired.InputActionEventData inputData )
    {
        // Releasing any direction stops all movement, e.g. holding up and left and then releasing
        // left stops the upward motion too.
        m_currentDirection = EDirection.None;
        if( m_selectedModifier != null )
        {
            m_selectedModifier.BakeToTrack();
        }
    }

    private void OnAddBoostPad( Rewired.InputActionEventData inputData )
    {
        // A pad can only be added when both slots hold a section.
        if( m_selectedSections[ 0 ] == null || m_selectedSections[ 1 ] == null )
        {
            return;
        }

        float position = 1.0f;
        float lateralPosition = 0.5f;
        // The section whose first point is not a helper is chosen: if slot 0 starts at a helper,
        // slot 1 is used.
        TrackEditorSplineSection section = m_selectedSections[ 0 ].FirstPoint.IsHelper ? m_selectedSections[ 1 ] : m_selectedSections[ 0 ];
        if( position > 0 )
        {
            Vector3 boostPadPos;
            Quaternion boostPadRot;
            // The prefab renderer's half-size is the box used for the overlap test.
            Vector3 modifierExtents = m_modifierEditorPrefab.GetComponent<Renderer>().bounds.extents;
            section.ComputeModifierPosition( position, lateralPosition, out boostPadPos, out boostPadRot );

            // Check that new position isn't obstructed
            bool modifierValid = !Physics.CheckBox( boostPadPos, modifierExtents, boostPadRot, m_modifiersLayerMask );

            TrackEditorTrackModifier modifier = Object.Instantiate( m_modifierEditorPrefab );
            modifier.transform.parent = this.transform;
            modifier.TrackSpline = TrackSpline;
            modifier.Section = section;
            modifier.Coordinates = new Vector2( position, lateralPosition );
            // The obstruction result goes to SetValidity; modifiers whose Invalid flag is set are
            // removed in DoOnLeave.
            modifier.SetValidity( modifierValid );
            m_currentSection = section;
            m_currentSection.RefreshModifierPosition( modifier, position, lateralPosition );

            modifier.BakeToTrack( modifier.Section, TrackModifier.EModifierType.BoostPad, modifier.Coordinates );
            // Selecting the new pad copies its coordinates into the move ratios and moves the
            // camera to it.
            SelectModifier( modifier );
        }
    }

    private void OnDeleteModifier( Rewired.InputActionEventData inputData )
    {
        if( m_selectedModifier != null )
        {
            // DoDeleteModifier is handed to the message box as its callback and runs from there.
            UiManager.Instance.ShowMessageBox( Player, "This will delete the selected modifier. Are you sure?", MessageBox.EButtonMode.YesNo, MessageBox.EMessageType.Warning, DoDeleteModifier );
        }
    }

    private void DoDeleteModifier()
    {
        // Unbaking before Destroy removes the modifier from the track before its object goes away.
        m_selectedModifier.UnbakeFromTrack();
        GameObject.Destroy( m_selectedModifier.gameObject );
        SelectModifier( null );
    }
    #endregion

    #region Private members

    private void RefreshCurrentSections()
    {
        // Both slots are cleared and then filled in selection order. For a selection of [point, A,
        // B, C], the slots get A and B, and C is ignored once both are full.
        m_selectedSections[ 0 ] = m_selectedSections[ 1 ] = null;
        int currentSection = 0;
        for( int i = 0; i < SelectedItems.Count && currentSection < m_selectedSections.Length; ++i )
        {
            if( SelectedItems[ i ] is TrackEditorSplineSection )
            {
                // Only the first two selected sections are kept, one a slot.
                m_selectedSections[ currentSection ] = SelectedItems[ i ] as TrackEditorSplineSection;
                currentSection++;
            }
        }
    }

    private void UpdateMoving()
    {
        if( m_selectedModifier == null )
        {
            return;
        }

        float currentSectionLength = m_currentSection.Length;
        switch( m_currentDirection )
        {
            case EDirection.Up:
            {
                // The Y ratio runs along the section from 0 to 1 in steps of 0.01 per update. From
                // 0.995, Min gives exactly 1, and if the last point is a helper, the modifier
                // moves to the other slot's section at 0.
                m_currentYRatio = Mathf.Min( 1.0f, m_currentYRatio + m_yStep );
                if( m_currentSection.LastPoint.IsHelper && m_currentYRatio == 1 )
                {
                    m_currentSection = ( m_currentSection == m_selectedSections[ 0 ] ) ? m_selectedSections[ 1 ] : m_selectedSections[ 0 ];
                    m_currentYRatio = 0;
                }
                break;
            }
            case EDirection.Down:
            {
                // This mirrors the upward case: reaching 0 at a helper first point moves the
                // modifier to the other slot's section at 1.
                m_currentYRatio = Mathf.Max( 0.0f, m_currentYRatio - m_yStep );
                if( m_currentSection.FirstPoint.IsHelper && m_currentYRatio == 0 )
                {
                    m_currentSection = ( m_currentSection == m_selectedSections[ 0 ] ) ? m_selectedSections[ 1 ] : m_selectedSections[ 0 ];
                    m_currentYRatio = 1;
                }
                break;
            }
            case EDirection.Left:
            {
                // The X ratio is lateral and stays within 0.1 to 0.9; from 0.5 it reaches 0.1
                // after 40 updates.
                m_currentXRatio = Mathf.Max( 0.1f, m_currentXRatio - m_xStep );
                break;
            }
            case EDirection.Right:
            {
                m_currentXRatio = Mathf.Min( 0.9f, m_currentXRatio + m_xStep );
                break;
            }
        }
        // The modifier is repositioned on every update, including when the ratio is already at its
        // clamp.
        m_currentSection.RefreshModifierPosition( m_selectedModifier, m_currentYRatio, m_currentXRatio );
    }

    protected override void UpdateSelecting()
    {
        if( Suspended )
        {
            return;
        }

        // With a joystick the on-screen cursor is tested; otherwise the mouse position is used.
        TrackEditorTrackModifier modifier = ( Player.controllers.GetLastActiveController().type == Rewired.ControllerType.Joystick ) ? GetModifierUnderPos( CursorPosition ) : GetModifierUnderCursor();
        HighlightModifier( modifier );

        // The base spline selection update runs only when no modifier is under the pointer.
        if( modifier == null )
        {
            base.UpdateSelecting();   
        }
    }

    private void HighlightModifier( TrackEditorTrackModifier modifier )
    {
        // A repeated call with the same modifier does nothing; otherwise the old highlight is
        // cleared before the new one is set.
        if( m_highlightedModifier == modifier )
        {
            return;
        }

        if( m_highlightedModifier != null )
        {
            m_highlightedModifier.Highlighted = false;
        }
        
        m_highlightedModifier = modifier;

        if( m_highlightedModifier != null )
        {
            m_highlightedModifier.Highlighted = true;
        }
    }

    private void SelectModifier( TrackEditorTrackModifier modifier )
    {
        // As with highlighting, the old modifier is deselected before the new one is stored.
        if( m_selectedModifier == modifier )
        {
            return;
        }

        if( m_selectedModifier != null )
        {
            m_selectedModifier.Selected = false;
        }

        m_selectedModifier = modifier;

        if( m_selectedModifier != null )
        {
            m_selectedModifier.Selected = true;
            m_currentSection = m_selectedModifier.Section;
            // Coordinates holds (along, lateral), as set when a pad is added, so x feeds the Y
            // ratio and y feeds the X ratio.
            m_currentXRatio = m_selectedModifier.Coordinates.y;
            m_currentYRatio = m_selectedModifier.Coordinates.x;
            // The pair is rebuilt around a helper point: (left neighbour, this) when the first
            // point is a helper, or (this, right neighbour) when the last one is; otherwise the
            // slots stay as they were.
            if( m_currentSection.FirstPoint.IsHelper )
            {
                m_selectedSections[ 0 ] = m_currentSection.LeftNeighbour as TrackEditorSplineSection;
                m_selectedSections[ 1 ] = m_currentSection;
            }
            else if ( m_currentSection.LastPoint.IsHelper )
            {
                m_selectedSections[ 0 ] = m_currentSection;
                m_selectedSections[ 1 ] = m_currentSection.RightNeighbour as TrackEditorSplineSection;
            }

            // The camera move uses the cursor tool's transition callbacks, and the last argument
            // is 50 when ZoomValue exceeds 100 and -1 otherwise.
            Camera.StartMoveTo( m_selectedModifier.transform.position, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd, Camera.ZoomValue > 100.0f ? 50.0f : -1 );
        }
    }

    private TrackEditorTrackModifier GetModifierUnderCursor()
    {
        return GetModifierUnderPos( Input.mousePosition );
    }

    protected TrackEditorTrackModifier GetModifierUnderPos( Vector3 pos )
    {
        Ray ray = Camera.Camera.ScreenPointToRay( pos );
        RaycastHit hit;
        // The ray has unlimited length and is filtered by the modifier mask; the component lookup
        // returns null if the hit object has no modifier.
        if( Physics.Raycast( ray, out hit, Mathf.Infinity, m_modifiersLayerMask ) )
        {
            return hit.transform.gameObject.GetComponent<TrackEditorTrackModifier>();
        }
        return null;
    }
    #endregion

    #region Private members
    /// <summary>
    /// A pair of sections joined at a helper point, between which a moving modifier can pass.
    /// </summary>
    private TrackEditorSplineSection[] m_selectedSections = new TrackEditorSplineSection[ 2 ];

    private EDirection m_currentDirection;
    /// <summary>
    /// The lateral ratio, kept between 0.1 and 0.9.
    /// </summary>
    private float m_currentXRatio;
    /// <summary>
    /// The lengthwise ratio, from 0 to 1 within m_currentSection.
    /// </summary>
    private float m_currentYRatio;
    private TrackEditorSplineSection m_currentSection;

    private TrackEditorTrackModifier m_highlightedModifier;
    private TrackEditorTrackModifier m_selectedModifier;

    /// <summary>
    /// The amount added per update while a move button is held.
    /// </summary>
    private const float m_xStep = .01f;
    private const float m_yStep = .01f;
    #endregion
}
