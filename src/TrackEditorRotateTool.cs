/*
 * Rotates the selected items while a rotate or slope button is held: left and right turn about the
 * yaw axis, and slope up and down turn about pitch. Each press sets the step and axis, then
 * StartRotate begins a move on every selected item and suspends collider updates. DoUpdate applies
 * the step each frame. The release ends the move, resumes collider updates and rebuilds render
 * points.
 */
using UnityEngine;
using Rewired;

public class TrackEditorRotateTool : TrackEditorSplinePointSelectTool
{
    protected TrackEditorSelectable.ERotationAxis m_rotationAxis;
    protected bool m_isRotating;
    protected float m_rotationAngle;
    /// <summary>
    /// Per-frame step of ±2 passed to Rotate; its sign picks the direction.
    /// </summary>
    protected float m_rotationAngleStep;

    protected override void RegisterInputs()
    {
        base.RegisterInputs();

        // Both buttons of a pair share one release handler.
        RegisterButtonInput("TrkEdLeft", InputActionEventType.ButtonJustPressed, OnStartRotateLeft);
        RegisterButtonInput("TrkEdLeft", InputActionEventType.ButtonJustReleased, OnStopRotate);

        RegisterButtonInput("TrkEdRight", InputActionEventType.ButtonJustPressed, OnStartRotateRight);
        RegisterButtonInput("TrkEdRight", InputActionEventType.ButtonJustReleased, OnStopRotate);

        RegisterButtonInput("TrkEdSlopeUp", InputActionEventType.ButtonJustPressed, OnStartSlopeUp);
        RegisterButtonInput("TrkEdSlopeUp", InputActionEventType.ButtonJustReleased, OnStopSlope);

        RegisterButtonInput("TrkEdSlopeDown", InputActionEventType.ButtonJustPressed, OnStartSlopeDown);
        RegisterButtonInput("TrkEdSlopeDown", InputActionEventType.ButtonJustReleased, OnStopSlope);
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();

        UnregisterButtonInput(OnStartRotateLeft);
        UnregisterButtonInput(OnStartRotateRight);
        UnregisterButtonInput(OnStopRotate);
        UnregisterButtonInput(OnStartSlopeUp);
        UnregisterButtonInput(OnStartSlopeDown);
        UnregisterButtonInput(OnStopSlope);
    }

    protected override string GetToolName()
    {
        return "RotateTool";
    }

    protected override void DoOnEnter(bool firstTool, bool isFirstToolWithinGroup)
    {
        base.DoOnEnter(firstTool, isFirstToolWithinGroup );
    }

    protected override void DoOnLeave()
    {
        base.DoOnLeave();
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        if (m_isRotating) {
            UpdateRotating();
        }
    }

    /// <summary>
    /// Applies the step every frame, so the total turn grows with hold time and frame rate; holding
    /// for 30 frames turns items by 60 in Rotate's units.
    /// </summary>
    private void UpdateRotating()
    {
        if (m_isRotating) {
            foreach (TrackEditorSelectable item in SelectedItems) {
                item.Rotate(m_rotationAngleStep, m_rotationAxis, true);
            }
        }
    }

    /// <summary>
    /// StartMove runs on each item before any Rotate step, and StopMove runs after the last one.
    /// </summary>
    private void StartRotate() {
        m_isRotating = true;
        foreach (TrackEditorSelectable item in SelectedItems) {
            item.StartMove();
        }

        // Turn off collider updates during the rotate to save performance (updating in FixedUpdate())
        foreach (TrackEditorSplineSection section in TrackSpline.Sections) {
            section.SuspendColliderUpdate = true;
        }
    }

    /// <summary>
    /// Collider updates resume, and every section rebuilds its render points once, after the
    /// rotation ends.
    /// </summary>
    private void StopRotate() {
        m_isRotating = false;

        foreach (TrackEditorSelectable item in SelectedItems) {
            item.StopMove();
        }

        foreach (TrackEditorSplineSection section in TrackSpline.Sections) {
            section.SuspendColliderUpdate = false;
            section.RefreshRenderPoints(false, true, false, false);
        }
    }

    private void OnStartRotateLeft(InputActionEventData inputData) {
        m_rotationAngleStep = -2;
        m_rotationAxis = TrackEditorSelectable.ERotationAxis.Yaw;
        StartRotate();
    }

    private void OnStartRotateRight(InputActionEventData inputData) {
        m_rotationAngleStep = 2;
        m_rotationAxis = TrackEditorSelectable.ERotationAxis.Yaw;
        StartRotate();
    }

    private void OnStopRotate( InputActionEventData inputData) {
        StopRotate();
	}

    /// <summary>
    /// Slope up uses a negative pitch step, and slope down uses a positive one.
    /// </summary>
    private void OnStartSlopeUp(InputActionEventData inputData) {
        m_rotationAngleStep = -2;
        m_rotationAxis = TrackEditorSelectable.ERotationAxis.Pitch;
        StartRotate();
    }

    private void OnStartSlopeDown(InputActionEventData inputData) {
        m_rotationAngleStep = 2;
        m_rotationAxis = TrackEditorSelectable.ERotationAxis.Pitch;
        StartRotate();
    }

    private void OnStopSlope(InputActionEventData inputData) {
        StopRotate();
	}
}
