/// <summary>
/// Ids of the Rewired actions of the game's input setup, as shown by [ActionIdProperty] in the
/// inspector. Callers pass these constants; the editor tools that pass action names in strings use
/// the ids 29, 30, 32 and 95 to 99 below.
/// </summary>
public static class RewiredActions
{
    /// <summary>Ship throttle (players 0-3); held down while accelerating.</summary>
    public const int Accelerate = 0;
    /// <summary>Ship brake; held down while braking.</summary>
    public const int Brake = 1;
    /// <summary>Ship steering axis.</summary>
    public const int Turn = 2;
    /// <summary>Ship side-slide axis.</summary>
    public const int Slide = 3;
    /// <summary>Ship boost, on release.</summary>
    public const int Boost = 4;
    /// <summary>Next race camera, on release.</summary>
    public const int Camera = 5;
    /// <summary>Start on the splash screen, pause in the race.</summary>
    public const int Start = 6;
    /// <summary>Ship respawn, on release.</summary>
    public const int Respawn = 8;
    /// <summary>Pilot selection: press shows the next ship, release the previous one.</summary>
    public const int ChangeShip = 10;
    /// <summary>Menu confirm; also a pilot's ready.</summary>
    public const int UISubmit = 11;
    /// <summary>Menu back; also a pilot's un-ready.</summary>
    public const int UICancel = 12;
    /// <summary>Editor brush stick, vertical axis.</summary>
    public const int TrackEditorBrushVertical = 28;
    /// <summary>Editor select or add point; held, it is the move tool's "TrkEdMove".</summary>
    public const int TrackEditorSelect = 29;
    /// <summary>Editor raise while held ("TrkEdElevateUp").</summary>
    public const int TrackEditorElevateUp = 30;
    /// <summary>Editor lower while held ("TrkEdElevateDn").</summary>
    public const int TrackEditorElevateDown = 32;
    /// <summary>Sample tool: snap to the start plane.</summary>
    public const int TrackEditorSnapToPlane = 38;
    /// <summary>Editor brush stick, horizontal axis.</summary>
    public const int TrackEditorBrushHorizontal = 39;
    /// <summary>Probe of a menu's usable input sources (MenuBase).</summary>
    public const int UIInputCheck = 42;
    /// <summary>Dialog confirm (MessageBox, TextInputBox).</summary>
    public const int DialogSubmit = 47;
    /// <summary>Dialog cancel (MessageBox, ItemListBox, TextInputBox).</summary>
    public const int DialogCancel = 48;
    /// <summary>Dialog third button: No in a Yes/No/Cancel MessageBox.</summary>
    public const int DialogX = 49;
    /// <summary>Editor: previous tool.</summary>
    public const int TrackEditorPreviousTool = 51;
    /// <summary>Editor: next tool.</summary>
    public const int TrackEditorNextTool = 52;
    /// <summary>Join the game (system player, pilot selection).</summary>
    public const int Join = 57;
    /// <summary>Previous menu tab.</summary>
    public const int UITabPrevious = 59;
    /// <summary>Next menu tab.</summary>
    public const int UITabNext = 60;
    /// <summary>Preset browser: scale the preset up while held.</summary>
    public const int TrackEditorZoomUp = 64;
    /// <summary>Preset browser: mirror the preset.</summary>
    public const int TrackEditorMirror = 66;
    /// <summary>Preset browser: append the preset.</summary>
    public const int TrackEditorValidate = 69;
    /// <summary>Undo the last preset or drawn point.</summary>
    public const int TrackEditorUndo = 71;
    /// <summary>Preset browser: back.</summary>
    public const int TrackEditorPromptExit = 72;
    /// <summary>Editor camera rotation, horizontal axis.</summary>
    public const int TrackEditorCameraRotateHorizontal = 75;
    /// <summary>Editor camera rotation, vertical axis.</summary>
    public const int TrackEditorCameraRotateVertical = 76;
    /// <summary>Editor camera zoom in axis.</summary>
    public const int TrackEditorCameraZoomIn = 78;
    /// <summary>Editor camera zoom out axis.</summary>
    public const int TrackEditorCameraZoomOut = 79;
    /// <summary>Editor camera rotation with the mouse while held.</summary>
    public const int TrackEditorCameraMouseRotate = 80;
    /// <summary>Editor camera zoom from the mouse wheel.</summary>
    public const int TrackEditorCameraZoomWheel = 81;
    /// <summary>Preset browser: scale the preset down while held.</summary>
    public const int TrackEditorZoomDown = 83;
    /// <summary>Width tool: widen while held.</summary>
    public const int TrackEditorWidthUp = 93;
    /// <summary>Width tool: narrow while held.</summary>
    public const int TrackEditorWidthDown = 94;
    /// <summary>Rotate tool: yaw left while held ("TrkEdLeft").</summary>
    public const int TrackEditorRotateLeft = 95;
    /// <summary>Rotate tool: yaw right while held ("TrkEdRight").</summary>
    public const int TrackEditorRotateRight = 96;
    /// <summary>Rotate tool: pitch up while held ("TrkEdSlopeUp").</summary>
    public const int TrackEditorSlopeUp = 97;
    /// <summary>Rotate tool: pitch down while held ("TrkEdSlopeDown").</summary>
    public const int TrackEditorSlopeDown = 98;
    /// <summary>Play tool: test the track ("Submit2").</summary>
    public const int TrackEditorPlay = 99;
}
