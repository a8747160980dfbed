/*
 * Pressing width up or width down calls StartMove once on each selected item and stores a step of
 * +0.1 or -0.1; while the flag is set, each DoUpdate passes that step to ChangeWidth on every
 * selected item until a width button is released. Input registration chains to the base tool
 * first, so its own inputs stay active.
 */
using Rewired;

// This tool changes the width of the selected spline points while a width button is held.
public class TrackEditorWidthTool : TrackEditorSplinePointSelectTool
{
    private bool m_isChangingWidth;
    private float m_widthStep;

    protected override void RegisterInputs()
    {
        base.RegisterInputs();

        RegisterButtonInput(RewiredActions.TrackEditorWidthUp, InputActionEventType.ButtonJustPressed, OnStartIncreaseWidth);
        RegisterButtonInput(RewiredActions.TrackEditorWidthDown, InputActionEventType.ButtonJustPressed, OnStartDecreaseWidth);
        RegisterButtonInput(RewiredActions.TrackEditorWidthUp, InputActionEventType.ButtonJustReleased, OnStopChangingWidth);
        RegisterButtonInput(RewiredActions.TrackEditorWidthDown, InputActionEventType.ButtonJustReleased, OnStopChangingWidth);
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();

        UnregisterButtonInput(OnStartIncreaseWidth);
        UnregisterButtonInput(OnStartDecreaseWidth);
        UnregisterButtonInput(OnStopChangingWidth);
    }

    protected override string GetToolName()
    {
        return "WidthTool";
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        if (m_isChangingWidth)
        {
            UpdateWidth();
        }
    }

    private void UpdateWidth()
    {
        if (m_isChangingWidth)
        {
            foreach (TrackEditorSelectable selectable in SelectedItems)
            {
                // The step is applied once per DoUpdate with no frame-time scaling, so 30 updates
                // change each width by 3.0 (30 × 0.1).
                selectable.ChangeWidth(m_widthStep);
            }
        }
    }

    private void OnStartIncreaseWidth(InputActionEventData inputData)
    {
        // A press while a change is running is ignored, so the first direction wins, and releasing
        // either button stops the change.
        if (m_isChangingWidth)
            return;

        m_isChangingWidth = true;
        m_widthStep = 0.1f;
        foreach (TrackEditorSelectable selectable in SelectedItems)
        {
            selectable.StartMove();
        }
    }

    private void OnStartDecreaseWidth(InputActionEventData inputData)
    {
        if (m_isChangingWidth)
            return;

        m_isChangingWidth = true;
        m_widthStep = -0.1f;
        foreach (TrackEditorSelectable selectable in SelectedItems)
        {
            selectable.StartMove();
        }
    }

    private void OnStopChangingWidth(InputActionEventData inputData)
    {
        m_isChangingWidth = false;
    }
}
