/// <summary>
/// Rewired action ids used by the menus and the track editor tools that have no id in RewiredActions.
/// They start at 100 so they stay clear of the ids in RewiredActions (0 to 99).
/// </summary>
public static class GamepadActions
{
    /// <summary>Horizontal axis of the editor cursor (and menus).</summary>
    public const int MenuMoveHorizontal = 100;
    /// <summary>Vertical axis of the editor cursor (and menus).</summary>
    public const int MenuMoveVertical = 101;
    /// <summary>Distort tool: bend the selected sections up.</summary>
    public const int TrackEditorDistortCurveUp = 102;
    /// <summary>Distort tool: bend the selected sections down.</summary>
    public const int TrackEditorDistortCurveDown = 103;
    /// <summary>Distort tool: roll the selection to the left.</summary>
    public const int TrackEditorDistortTwistLeft = 104;
    /// <summary>Distort tool: roll the selection to the right.</summary>
    public const int TrackEditorDistortTwistRight = 105;
    /// <summary>Edit tool: delete the selected point; modifiers tool: delete the selected modifier.</summary>
    public const int TrackEditorDeletePoint = 106;
    /// <summary>Edit tool: split the selected section.</summary>
    public const int TrackEditorSplitSection = 107;
    /// <summary>Edit tool: break the selected section and redraw it.</summary>
    public const int TrackEditorBreakSection = 108;
    /// <summary>Modifiers tool: move the selected modifier forward along the track.</summary>
    public const int TrackEditorMoveModifierUp = 109;
    /// <summary>Modifiers tool: move the selected modifier backward along the track.</summary>
    public const int TrackEditorMoveModifierDown = 110;
    /// <summary>Modifiers tool: move the selected modifier to the left.</summary>
    public const int TrackEditorMoveModifierLeft = 111;
    /// <summary>Modifiers tool: move the selected modifier to the right.</summary>
    public const int TrackEditorMoveModifierRight = 112;
    /// <summary>Modifiers tool: add a boost pad on the selected sections.</summary>
    public const int TrackEditorAddBoostPad = 113;
}
