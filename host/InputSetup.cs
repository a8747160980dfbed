using System.Reflection;
using Rewired;

/// <summary>
/// The game's Rewired input setup, declared to the stand-in devices: the action names the editor
/// tools pass, the map categories (which actions each holds) and the joysticks. Every category is
/// mapped on the keyboard, the mouse and the joysticks; what enables and disables them is the game.
/// </summary>
public static class InputSetup
{
    /// <summary>
    /// Actions of each map category, as the callers of SetMapsEnabled imply:
    /// 0 default (start / pause; GymDirector and RaceManager turn it on, as the pilot selection's
    /// back does for the system player),
    /// 1 menus (pilot selection and menu navigation: change ship, submit, cancel, input probe, tabs,
    /// menu axes),
    /// 2 driving (accelerate, brake, turn, slide, boost, camera, respawn; on while racing),
    /// 3 menu submit and cancel on the driving keys (on by default, off while racing),
    /// 4 track editor (system player), 5 ItemListBox (cancel, list moves), 6 TextInputBox (47, 48),
    /// 7 MessageBox (47, 48, 49), 10 joining (57, system player), 13 preset browser.
    /// </summary>
    private static readonly int[][] s_categories =
    {
        new[] { 0, RewiredActions.Start },
        new[] { 1, RewiredActions.ChangeShip, RewiredActions.UISubmit, RewiredActions.UICancel, RewiredActions.UIInputCheck, RewiredActions.UITabPrevious, RewiredActions.UITabNext, GamepadActions.MenuMoveHorizontal, GamepadActions.MenuMoveVertical },
        new[] { 2, RewiredActions.Accelerate, RewiredActions.Brake, RewiredActions.Turn, RewiredActions.Slide, RewiredActions.Boost, RewiredActions.Camera, RewiredActions.Respawn },
        new[] { 3, RewiredActions.UISubmit, RewiredActions.UICancel },
        new[] { 4, RewiredActions.TrackEditorBrushVertical, RewiredActions.TrackEditorSelect, RewiredActions.TrackEditorElevateUp, RewiredActions.TrackEditorElevateDown, RewiredActions.TrackEditorSnapToPlane, RewiredActions.TrackEditorBrushHorizontal,
                RewiredActions.TrackEditorPreviousTool, RewiredActions.TrackEditorNextTool, RewiredActions.TrackEditorUndo, RewiredActions.TrackEditorCameraRotateHorizontal, RewiredActions.TrackEditorCameraRotateVertical,
                RewiredActions.TrackEditorCameraZoomIn, RewiredActions.TrackEditorCameraZoomOut, RewiredActions.TrackEditorCameraMouseRotate, RewiredActions.TrackEditorCameraZoomWheel, RewiredActions.TrackEditorWidthUp, RewiredActions.TrackEditorWidthDown,
                RewiredActions.TrackEditorRotateLeft, RewiredActions.TrackEditorRotateRight, RewiredActions.TrackEditorSlopeUp, RewiredActions.TrackEditorSlopeDown, RewiredActions.TrackEditorPlay,
                GamepadActions.MenuMoveHorizontal, GamepadActions.MenuMoveVertical, GamepadActions.TrackEditorDistortCurveUp, GamepadActions.TrackEditorDistortCurveDown, GamepadActions.TrackEditorDistortTwistLeft, GamepadActions.TrackEditorDistortTwistRight,
                GamepadActions.TrackEditorDeletePoint, GamepadActions.TrackEditorSplitSection, GamepadActions.TrackEditorBreakSection, GamepadActions.TrackEditorMoveModifierUp, GamepadActions.TrackEditorMoveModifierDown,
                GamepadActions.TrackEditorMoveModifierLeft, GamepadActions.TrackEditorMoveModifierRight, GamepadActions.TrackEditorAddBoostPad },
        new[] { 5, RewiredActions.DialogCancel, GamepadActions.MenuMoveVertical },
        new[] { 6, RewiredActions.DialogSubmit, RewiredActions.DialogCancel },
        new[] { 7, RewiredActions.DialogSubmit, RewiredActions.DialogCancel, RewiredActions.DialogX },
        new[] { 10, RewiredActions.Join },
        new[] { 13, RewiredActions.TrackEditorZoomUp, RewiredActions.TrackEditorMirror, RewiredActions.TrackEditorValidate, RewiredActions.TrackEditorUndo, RewiredActions.TrackEditorPromptExit, RewiredActions.TrackEditorZoomDown },
    };

    /// <summary>
    /// Fresh devices (keyboard, mouse and the given number of joysticks), the action names and the
    /// map categories.
    /// </summary>
    public static void Configure(int joysticks)
    {
        InputDevices.Reset();
        InputDevices.RegisterActionName("TrkEdMove", RewiredActions.TrackEditorSelect);
        InputDevices.RegisterActionName("TrkEdElevateUp", RewiredActions.TrackEditorElevateUp);
        InputDevices.RegisterActionName("TrkEdElevateDn", RewiredActions.TrackEditorElevateDown);
        InputDevices.RegisterActionName("TrkEdLeft", RewiredActions.TrackEditorRotateLeft);
        InputDevices.RegisterActionName("TrkEdRight", RewiredActions.TrackEditorRotateRight);
        InputDevices.RegisterActionName("TrkEdSlopeUp", RewiredActions.TrackEditorSlopeUp);
        InputDevices.RegisterActionName("TrkEdSlopeDown", RewiredActions.TrackEditorSlopeDown);
        InputDevices.RegisterActionName("Submit2", RewiredActions.TrackEditorPlay);
        foreach (int[] category in s_categories)
        {
            for (int i = 1; i < category.Length; ++i)
            {
                InputDevices.MapAction(category[0], category[i]);
            }
        }
        InputDevices.AddJoysticks(joysticks);
    }

    /// <summary>
    /// An action id from a number, a RewiredActions or GamepadActions constant name, or a Rewired
    /// action name ("TrkEdMove"); -1 when unknown.
    /// </summary>
    public static int ParseAction(string text)
    {
        int id;
        if (int.TryParse(text, out id))
        {
            return id;
        }
        foreach (System.Type type in new[] { typeof(RewiredActions), typeof(GamepadActions) })
        {
            FieldInfo field = type.GetField(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null && field.IsLiteral)
            {
                return (int)field.GetRawConstantValue();
            }
        }
        switch (text)
        {
            case "TrkEdMove":
            case "TrkEdElevateUp":
            case "TrkEdElevateDn":
            case "TrkEdLeft":
            case "TrkEdRight":
            case "TrkEdSlopeUp":
            case "TrkEdSlopeDown":
            case "Submit2":
                return InputDevices.ActionId(text);
        }
        return -1;
    }
}
