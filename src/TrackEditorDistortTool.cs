/*
 * Adds hold-to-distort actions to spline selection. Pressing a curve or twist button sets a mode
 * flag and a signed step of 2. After the base update, each DoUpdate applies that step to the
 * selected items for as long as the flag stays set, and releasing the button clears it. Curving
 * and twisting exclude each other, because a start press is ignored while either mode is active.
 * Starting a curve also calls StartMove on each selected item, while starting a twist does not.
 */
using UnityEngine;
using Rewired;

public class TrackEditorDistortTool : TrackEditorSplinePointSelectTool
{
    #region TrackEditorTool overrides
    protected override void RegisterInputs()
    {
        base.RegisterInputs();
        // Presses start a mode and releases stop it; both curve buttons share OnStopCurve, and
        // both twist buttons share OnStopTwist.
        RegisterButtonInput( GamepadActions.TrackEditorDistortCurveUp, InputActionEventType.ButtonJustPressed, OnStartCurveUp );
        RegisterButtonInput( GamepadActions.TrackEditorDistortCurveDown, InputActionEventType.ButtonJustPressed, OnStartCurveDown );
        RegisterButtonInput( GamepadActions.TrackEditorDistortCurveUp, InputActionEventType.ButtonJustReleased, OnStopCurve );
        RegisterButtonInput( GamepadActions.TrackEditorDistortCurveDown, InputActionEventType.ButtonJustReleased, OnStopCurve );
        RegisterButtonInput( GamepadActions.TrackEditorDistortTwistLeft, InputActionEventType.ButtonJustPressed, OnStartTwistLeft );
        RegisterButtonInput( GamepadActions.TrackEditorDistortTwistLeft, InputActionEventType.ButtonJustReleased, OnStopTwist );
        RegisterButtonInput( GamepadActions.TrackEditorDistortTwistRight, InputActionEventType.ButtonJustPressed, OnStartTwistRight );
        RegisterButtonInput( GamepadActions.TrackEditorDistortTwistRight, InputActionEventType.ButtonJustReleased, OnStopTwist );
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();
        UnregisterButtonInput( OnStartCurveUp );
        UnregisterButtonInput( OnStartCurveDown );
        UnregisterButtonInput( OnStopCurve );
        UnregisterButtonInput( OnStartTwistLeft );
        UnregisterButtonInput( OnStartTwistRight );
        UnregisterButtonInput( OnStopTwist );
    }

    protected override string GetToolName()
    {
        return "DistortTool";
    }

    protected override void DoUpdate()
    {
        // The base update runs first, so selection and cursor state are current before the
        // distortion step is applied.
        base.DoUpdate();

        // The start guards keep both flags from being set together, so the else branch only
        // changes which update runs.
        if( m_isCurving )
        {
            UpdateCurving();
        }
        else if( m_isTwisting )
        {
            UpdateTwisting();
        }
    }

    #endregion

    #region Private members
    /// <summary>
    /// Only items whose CanBeCurved returns true receive the step, e.g. holding the button for 30
    /// updates makes 30 calls of Curve(2) or Curve(-2).
    /// </summary>
    private void UpdateCurving()
    {
        if( m_isCurving )
        {
            for( int i = 0; i < SelectedItems.Count; ++i )
            {
                if( SelectedItems[ i ].CanBeCurved() )
                {
                    SelectedItems[ i ].Curve( m_curveAngleStep );
                }
            }
        }
    }

    /// <summary>
    /// Unlike curving, every selected item is rotated about the roll axis with no per-item check.
    /// </summary>
    private void UpdateTwisting()
    {
        if( m_isTwisting )
        {
            foreach ( TrackEditorSelectable selectable in SelectedItems )
            {
                selectable.Rotate( m_twistAngleStep, TrackEditorSelectable.ERotationAxis.Roll, true );
            }
        }
    }
    #endregion

    #region Input delegates
    private void OnStartCurveUp( InputActionEventData inputData )
    {
        // A second start press during an active mode is ignored, so the step and the StartMove
        // calls are not repeated.
        if( m_isCurving || m_isTwisting )
        {
            return;
        }

        m_isCurving = true;
        // Up uses +2 and down uses -2.
        m_curveAngleStep = 2.0f;
        foreach( TrackEditorSelectable selectable in SelectedItems )
        {
            // StartMove runs once when curving begins, before any Curve calls from UpdateCurving.
            selectable.StartMove();
        }
    }

    private void OnStartCurveDown( InputActionEventData inputData )
    {
        if( m_isCurving || m_isTwisting )
        {
            return;
        }

        m_isCurving = true;
        m_curveAngleStep = -2.0f;
        foreach( TrackEditorSelectable selectable in SelectedItems )
        {
            selectable.StartMove();
        }
    }

    private void OnStopCurve( InputActionEventData inputData )
    {
        // Releasing either curve button ends curving, even if the other curve button is still
        // held.
        m_isCurving = false;
    }

    private void OnStartTwistLeft( InputActionEventData inputData )
    {
        if( m_isCurving || m_isTwisting )
        {
            return;
        }

        m_isTwisting = true;
        // Left uses -2 and right uses +2.
        m_twistAngleStep = -2.0f;
    }

    private void OnStartTwistRight( InputActionEventData inputData )
    {
        if( m_isCurving || m_isTwisting )
        {
            return;
        }

        m_isTwisting = true;
        m_twistAngleStep = 2.0f;
    }

    private void OnStopTwist( InputActionEventData inputData )
    {
        m_isTwisting = false;
    }
    #endregion

    #region Private members
    /// <summary>
    /// These flags are set only by the start handlers and cleared only by the stop handlers.
    /// </summary>
    private bool m_isCurving;
    private float m_curveAngleStep;
    private bool m_isTwisting;
    private float m_twistAngleStep;
    #endregion
}
