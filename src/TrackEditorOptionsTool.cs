/*
 * Shows the track editor's options panel on the canvas while this tool is active and hides it
 * again when the tool is left; the tool does nothing per frame.
 */
using UnityEngine;
using Vectrosity;
using Rewired;

public class TrackEditorOptionsTool : TrackEditorTool
{
    protected override string GetToolName()
    {
        return "OptionsTool";
    }

    protected override void DoOnEnter(bool firstTool, bool isFirstToolWithinGroup )
    {
        base.DoOnEnter(firstTool, isFirstToolWithinGroup);
       
        Canvas.ToggleOptions(true, TrackEditor);
    }

    protected override void DoOnLeave()
    {
        base.DoOnLeave();

        Canvas.ToggleOptions(false, TrackEditor);
    }

    protected override void DoUpdate()
    {
    }
}
