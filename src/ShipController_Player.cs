/*
 * Connects a Rewired player's input actions to the ship controls inherited from IShipController.
 * Setting PlayerIndex looks up the player, drops any delegates held by the previous player object
 * and registers one handler per action. Each handler is a thin overload that discards the Rewired
 * event data, except the turn and slide handlers, which forward the axis value. OnDestroy
 * unregisters every handler so the player object holds no callbacks into a destroyed component.
 */
using Rewired;

public class ShipController_Player : IShipController
{
    /// <summary>
    /// Clearing first keeps a reassignment from leaving the old player's delegates registered
    /// alongside the new ones.
    /// </summary>
    public int PlayerIndex { set { if (m_player != null) m_player.ClearInputEventDelegates(); m_player = ReInput.players.GetPlayer( value ); SetupInputs(); } }

    private Player m_player;

    private void OnDestroy()
    {
        // Rewired may already be shut down when the scene is torn down, and the index may never
        // have been set, so both are checked before unregistering.
        if (ReInput.isReady && m_player != null)
        {
            m_player.RemoveInputEventDelegate( Accel_Start );
            m_player.RemoveInputEventDelegate( Accel_Stop );
            m_player.RemoveInputEventDelegate( Brake_Start );
            m_player.RemoveInputEventDelegate( Brake_Stop );
            m_player.RemoveInputEventDelegate( Turn_Set );
            m_player.RemoveInputEventDelegate( Slide_Set );
            m_player.RemoveInputEventDelegate( Boost_Once );
            m_player.RemoveInputEventDelegate( Camera_Once );
            m_player.RemoveInputEventDelegate( Respawn_Once );
            m_player.RemoveInputEventDelegate( Start_Once );
        }
    }

    /// <summary>
    /// The action ids must match the actions set up in the Rewired input manager; id 7 is not bound
    /// here.
    /// </summary>
    private void SetupInputs()
    {
        // Acceleration and braking start on the press and stop through the unpressed event, so
        // they behave as held controls.
        m_player.AddInputEventDelegate( Accel_Start, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,   RewiredActions.Accelerate );
        m_player.AddInputEventDelegate( Accel_Stop,  UpdateLoopType.Update, InputActionEventType.ButtonUnpressed,     RewiredActions.Accelerate );
        m_player.AddInputEventDelegate( Brake_Start, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,   RewiredActions.Brake );
        m_player.AddInputEventDelegate( Brake_Stop,  UpdateLoopType.Update, InputActionEventType.ButtonUnpressed,     RewiredActions.Brake );
        // Turn and slide use the overload without an event type, and their handlers read the
        // current axis value from the event.
        m_player.AddInputEventDelegate( Turn_Set,    UpdateLoopType.Update, RewiredActions.Turn );
        m_player.AddInputEventDelegate( Slide_Set,   UpdateLoopType.Update, RewiredActions.Slide );
        // Boost, camera, respawn and start fire on release, once per press.
        m_player.AddInputEventDelegate( Boost_Once,  UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,   RewiredActions.Boost );
        m_player.AddInputEventDelegate( Camera_Once, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,   RewiredActions.Camera );
        m_player.AddInputEventDelegate( Respawn_Once,UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,   RewiredActions.Respawn );
        m_player.AddInputEventDelegate( Start_Once,  UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,   RewiredActions.Start );
    }

    /// <summary>
    /// These overloads keep the inherited method names so the same identifiers serve both
    /// registration here and removal in OnDestroy.
    /// </summary>
    private void Accel_Start( InputActionEventData inputData )
    {
        Accel_Start();
    }

    private void Accel_Stop( InputActionEventData inputData )
    {
        Accel_Stop();
    }

    private void Brake_Start( InputActionEventData inputData )
    {
        Brake_Start();
    }

    private void Brake_Stop( InputActionEventData inputData )
    {
        Brake_Stop();
    }

    private void Turn_Set( InputActionEventData inputData )
    {
        // The axis value is passed through unchanged; its range is whatever Rewired reports for
        // the Turn action.
        Turn_Set( inputData.GetAxis() );
    }

    private void Slide_Set( InputActionEventData inputData )
    {
        Slide_Set( inputData.GetAxis() );
    }

    private void Boost_Once( InputActionEventData inputData )
    {
        Boost_Once();
    }

    private void Start_Once( InputActionEventData inputData )
    {
        Start_Once();
    }

    private void Camera_Once( InputActionEventData inputData )
    {
        Camera_Once();
    }

    private void Respawn_Once( InputActionEventData inputData )
    {
        Respawn_Once();
    }


}
