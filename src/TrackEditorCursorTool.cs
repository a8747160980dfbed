/*
 * Drives an on-screen cursor for gamepad play in the track editor. The cursor is made from a
 * prefab under the editor panel on enter and destroyed on leave. Each update first applies the
 * screen-pixel offset that the move-button callbacks summed, clamped to the camera's pixel rect,
 * and then clears it. It then turns the stick axes into a world-space move direction relative to
 * the camera, flipped when the grid under the cursor faces away. Input-device switch events show
 * or hide the cursor, and camera transitions can pin it over a stored world point.
 */
using UnityEngine;
using Rewired;

/// <summary>
/// Unity adds a MenuInputHandler next to this component; DoOnEnter fetches it and subscribes to its
/// device-switch events.
/// </summary>
[RequireComponent(typeof(MenuInputHandler))]
public abstract class TrackEditorCursorTool : TrackEditorTool
{
    #region Public members
    /// <summary>
    /// A one-shot flag: if set when a camera transition begins, the cursor follows
    /// CursorWorldPosition for that transition, and OnCameraTransitionEnd resets it to false.
    /// </summary>
    public bool KeepCursorWorldPos
    {
        get; set;
    }

    /// <summary>
    /// Read only by OnCameraTransitionBegin, which copies it into m_cursorWorldPos when
    /// KeepCursorWorldPos is set.
    /// </summary>
    public Vector3 CursorWorldPosition
    {
        get; set;
    }

    /// <summary>
    /// Screen-pixel position of the cursor object; it goes through m_cursor, which exists only
    /// between DoOnEnter and DoOnLeave.
    /// </summary>
    public Vector3 CursorPosition
    {
        get
        {
            return m_cursor.transform.position;
        }
        set
        {
            m_cursor.transform.position = value;
        }
    }

    protected TrackEditorCursorTool()
    {
        m_gamepadMoveCameraDirection = Vector3.zero;
        m_gamepadMoveWorldDirection = Vector3.zero;
        m_cursorWorldPos = Vector3.zero;
    }
    #endregion

    #region TrackEditorTool overrides

    protected override string GetToolName()
    {
        return "CursorTool";
    }

    protected override void DoOnEnter( bool isStartupTool, bool isFirstToolWithinGroup )
    {
        m_inputHandler = GetComponent<MenuInputHandler>();

        // On this early return no cursor is created and no switch handlers are added.
        if( m_cursorPrefab == null || m_inputHandler == null )
        {
            Debug.LogError( "Invalid member in cursor tool." );
            return;
        }

        m_cursor = Instantiate( m_cursorPrefab );
        // Parenting under Canvas "Panel/EditorPanel" draws the cursor in the editor UI; the start
        // position is the screen centre, e.g. (960, 540) on a 1920x1080 screen.
        m_cursor.GetComponent<RectTransform>().SetParent( Canvas.transform.Find( "Panel/EditorPanel" ) );
        m_cursor.transform.position = new Vector3( Screen.width * 0.5f, Screen.height * 0.5f, 0.0f );
        // The cursor starts visible only when the last active controller is a joystick.
        m_cursor.gameObject.SetActive( Player.controllers.GetLastActiveController().type == ControllerType.Joystick );
        // These handlers are added on each enter and removed again in DoOnLeave.
        m_inputHandler.OnSwitchToJoystick += OnSwitchToGamepadInput;
        m_inputHandler.OnSwitchToMouse += OnSwitchToMouseInput;
    }

    protected override void DoOnLeave()
    {
        // Unsubscribing before Destroy keeps switch events from reaching a cursor that no longer
        // exists.
        m_inputHandler.OnSwitchToJoystick -= OnSwitchToGamepadInput;
        m_inputHandler.OnSwitchToMouse -= OnSwitchToMouseInput;
        Destroy( m_cursor );
        m_cursor = null;
    }

    protected override void DoUpdate()
    {
        // This must run before the reset below, because it consumes the offset that the button
        // callbacks summed since the last update.
        UpdateCursorPosition();

        // Reset movements
        m_gamepadMoveCameraDirection = Vector3.zero;
        m_gamepadMoveWorldDirection = Vector3.zero;

        if( !Suspended )
        {
            Vector2 movement = Player.GetAxis2D( GamepadActions.MenuMoveHorizontal, GamepadActions.MenuMoveVertical );

            Vector3 planeNormal;
            // This is false when no grid is found under the cursor; otherwise it is true only when
            // that grid's normal points against m_gridPlaneNormal (dot product below zero).
            bool planeFlipped = GetGridNormalUnderPos( CursorPosition, out planeNormal ) && Vector3.Dot( planeNormal, m_gridPlaneNormal ) < 0;

            // Flip camera direction if on the back side of the board
            Vector3 forwardCameraDirection = Camera.transform.TransformDirection( planeFlipped ? Vector3.back : Vector3.forward );
            // Zeroing y and renormalizing keeps movement on the horizontal plane, e.g. a camera
            // forward of (0, -0.707, 0.707) becomes (0, 0, 1).
            forwardCameraDirection.y = 0;
            forwardCameraDirection = forwardCameraDirection.normalized;

            // Unflipped, right is forward turned 90 degrees about Y: forward (0,0,1) gives
            // (1,0,0). Flipped, forward becomes (0,0,-1) and (-z,0,x) still gives (1,0,0), so only
            // the vertical stick axis reverses.
            Vector3 rightCameraDirection = new Vector3( planeFlipped ? -forwardCameraDirection.z : forwardCameraDirection.z, 0.0f, planeFlipped ? forwardCameraDirection.x : -forwardCameraDirection.x );
            // Normalizing then scaling gives length 2 for any nonzero stick input, e.g. stick
            // (0.3, 0) yields 2 units along right; zero input stays zero.
            m_gamepadMoveWorldDirection = ( movement.x * rightCameraDirection + movement.y * forwardCameraDirection ).normalized * 2.0f;
        }
    }

    protected override void RegisterInputs()
    {
        base.RegisterInputs();
        // ButtonPressed (up, right) and NegativeButtonPressed (down, left) fire every frame while
        // held, so the screen offset builds up until DoUpdate clears it.
        RegisterButtonInput( GamepadActions.MenuMoveVertical, InputActionEventType.ButtonPressed, OnGamepadMoveVertical );
        RegisterButtonInput( GamepadActions.MenuMoveVertical, InputActionEventType.NegativeButtonPressed, OnGamepadMoveVertical );
        RegisterButtonInput( GamepadActions.MenuMoveHorizontal, InputActionEventType.ButtonPressed, OnGamepadMoveHorizontal );
        RegisterButtonInput( GamepadActions.MenuMoveHorizontal, InputActionEventType.NegativeButtonPressed, OnGamepadMoveHorizontal );
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();
        UnregisterButtonInput( OnGamepadMoveVertical );
        UnregisterButtonInput( OnGamepadMoveHorizontal );
    }

    protected override Vector3 GetCursorScreenPos()
    {
        // With a joystick the cursor object supplies the screen position; otherwise the base class
        // decides.
        if( Player.controllers.GetLastActiveController().type == ControllerType.Joystick )
        {
            return m_cursor.transform.position;
        }

        return base.GetCursorScreenPos();
    }

    #endregion

    #region Input delegates
    private void OnGamepadMoveVertical( InputActionEventData inputData )
    {
        if( !Suspended )
        {
            // Each call adds 5 pixels times the signed axis value, so the negative button moves
            // the cursor down, e.g. a full up press adds (0, 5, 0).
            m_gamepadMoveCameraDirection += Vector3.up * 5.0f * inputData.GetAxis();
        }
    }

    private void OnGamepadMoveHorizontal( InputActionEventData inputData )
    {
        if( !Suspended )
        {
            m_gamepadMoveCameraDirection += Vector3.right * 5.0f * inputData.GetAxis();
        }
    }

    protected virtual void OnSwitchToMouseInput()
    {
        // The hidden cursor is parked at the mouse so that a later switch to gamepad resumes from
        // there.
        m_cursor.transform.position = Input.mousePosition;
        m_cursor.gameObject.SetActive( false );
    }

    protected virtual void OnSwitchToGamepadInput()
    {
        m_cursor.gameObject.SetActive( true );
    }
    #endregion

    #region Private members
    /// <summary>
    /// For any non-mouse controller the offset is added and then clamped into the camera's pixel
    /// rect, e.g. with rect (0,0,1920,1080) an x of 1918 plus 5 becomes 1920; z is kept.
    /// </summary>
    private void UpdateCursorPosition()
    {
        if( Player.controllers.GetLastActiveController().type != ControllerType.Mouse )
        {
            m_cursor.transform.position += m_gamepadMoveCameraDirection;
            m_cursor.transform.position = new Vector3( Mathf.Clamp( m_cursor.transform.position.x, Camera.Camera.pixelRect.x, Camera.Camera.pixelRect.x + Camera.Camera.pixelRect.width ),
                                                       Mathf.Clamp( m_cursor.transform.position.y, Camera.Camera.pixelRect.y, Camera.Camera.pixelRect.y + Camera.Camera.pixelRect.height ),
                                                       m_cursor.transform.position.z );
        }
    }

    protected override void OnCameraTransitionBegin()
    {
        base.OnCameraTransitionBegin();
        if( KeepCursorWorldPos )
        {
            // The world point is captured once at the start so that each transition step can
            // reproject it.
            m_cursorWorldPos = CursorWorldPosition;
        }
    }

    protected override void OnCameraTransition()
    {
        base.OnCameraTransition();
        if( KeepCursorWorldPos )
        {
            // Reprojecting through the moving camera keeps the cursor over the same world point
            // throughout the transition.
            m_cursor.transform.position = Camera.Camera.WorldToScreenPoint( m_cursorWorldPos );
        }
    }

    protected override void OnCameraTransitionEnd()
    {
        base.OnCameraTransitionEnd();
        if( KeepCursorWorldPos )
        {
            // Clearing the flag limits the pinning to this single transition.
            KeepCursorWorldPos = false;
        }
    }
    #endregion

    #region Private serialized members
    [SerializeField]
    private GameObject m_cursorPrefab;
    #endregion

    #region Private members
    private GameObject m_cursor;
    private MenuInputHandler m_inputHandler;
    /// <summary>
    /// Screen-pixel offset summed by the move-button callbacks, and applied and zeroed once per
    /// DoUpdate.
    /// </summary>
    protected Vector3 m_gamepadMoveCameraDirection;
    /// <summary>
    /// Recomputed on each update; its length is either 0 or 2.
    /// </summary>
    protected Vector3 m_gamepadMoveWorldDirection;
    protected Vector3 m_cursorWorldPos;
    #endregion
}
