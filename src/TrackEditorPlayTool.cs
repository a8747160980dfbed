/*
 * Starts play mode for the edited track when the Submit2 button is pressed, but only if the track
 * passes validation.
 */
using UnityEngine;
using Vectrosity;
using Rewired;
using UnityEngine.Events;

public class TrackEditorPlayTool : TrackEditorTool
{
    protected override string GetToolName()
    {
        return "PlayTool";
    }

    protected override void DoUpdate()
    {
    }

    protected override void RegisterInputs()
    {
        base.RegisterInputs();
        RegisterButtonInput("Submit2", InputActionEventType.ButtonJustPressed, OnPlay);
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();
        UnregisterButtonInput(OnPlay);
    }

    /// <summary>
    /// On an invalid track, the first invalid section is shown and a warning box opens with an Ok
    /// button. Its callback, OnCancel, does nothing, and the track is not played.
    /// </summary>
    private void OnPlay(InputActionEventData inputData)
    {
        if (!TrackEditor.IsTrackValid()) {
            TrackEditor.ShowFirstInvalidSection();
            UiManager.Instance.ShowMessageBox(Player, "Some invalid turns or intersections need to be fixed before the track can be played.", MessageBox.EButtonMode.Ok, MessageBox.EMessageType.Warning,
                new UnityAction(OnCancel), null, null);
        } else {
            TrackEditor.Play();
        }
    }

    private void OnCancel() {
    }
}
