using UnityEngine;

/// <summary>
/// Something of the editor spline the tools can pick with a raycast (a point or a section). It carries
/// the editor state flags and the editing operations; points and sections give them their meaning.
/// </summary>
public class TrackEditorSelectable : MonoBehaviour
{
    /// <summary>
    /// Constraint of a move (the move tool reads it to filter the cursor motion).
    /// </summary>
    public enum EMoveDirection
    {
        All2D,
        Left,
        Right,
        Up,
        Down,
        ElevationUp,
        ElevationDown
    }

    /// <summary>
    /// Rotation axis, relative to the track at the point: yaw turns around the normal, pitch around the
    /// transversal axis, roll around the direction.
    /// </summary>
    public enum ERotationAxis
    {
        Yaw,
        Pitch,
        Roll
    }

    private bool m_enabled = true;
    private bool m_visible = true;

    /// <summary>Part of the selection of the current tool.</summary>
    public bool Selected { get; set; }

    /// <summary>Under the cursor (or about to be operated on).</summary>
    public bool Highlighted { get; set; }

    /// <summary>Selection display paused (during camera moves and drags).</summary>
    public bool Suspended { get; set; }

    /// <summary>
    /// Whether the tools can pick it; a disabled selectable has its collider off.
    /// </summary>
    public bool Enabled
    {
        get { return m_enabled; }
        set { m_enabled = value; RefreshCollider(); }
    }

    /// <summary>
    /// Shows or hides it; a hidden selectable cannot be picked either.
    /// </summary>
    public bool Visible
    {
        set { m_visible = value; OnVisibilityChanged(value); RefreshCollider(); }
    }

    /// <summary>
    /// True for the automatic points placed between two user points.
    /// </summary>
    public virtual bool IsHelper
    {
        get { return false; }
    }

    /// <summary>Previous selectable of the same kind along the spline (wraps on a loop).</summary>
    public TrackEditorSelectable LeftNeighbour { get; internal set; }

    /// <summary>Next selectable of the same kind along the spline (wraps on a loop).</summary>
    public TrackEditorSelectable RightNeighbour { get; internal set; }

    /// <summary>Owning editor spline.</summary>
    internal TrackEditorSpline Spline { get; set; }

    /// <summary>Position in the owner's point or section list.</summary>
    internal int Index { get; set; }

    /// <summary>True while it belongs to the frozen background spline.</summary>
    internal bool IsBackground { get; set; }

    /// <summary>True once the spline dropped it (a tool may still hold it in its selection).</summary>
    internal bool IsRemoved { get; set; }

    /// <summary>Part of the edited spline: neither background nor removed.</summary>
    internal bool IsEditable
    {
        get { return !IsBackground && !IsRemoved; }
    }

    /// <summary>
    /// Start of a move, rotation, width change or curve.
    /// </summary>
    public virtual void StartMove()
    {
    }

    /// <summary>
    /// End of a move: the neighbouring sections refresh their lines, colliders and previews.
    /// </summary>
    public virtual void StopMove()
    {
        RefreshRenderPointsAround(false, true, false);
    }

    /// <summary>
    /// Moves it by delta (world units).
    /// </summary>
    public virtual void Move(Vector3 delta)
    {
    }

    /// <summary>
    /// Shortens dir so the move keeps it inside the global edit zone.
    /// </summary>
    public virtual void ApplyDirGlobalLimitsConstraints(ref Vector3 dir)
    {
    }

    /// <summary>
    /// Rotates it by angle degrees around axis; refresh also refreshes the sections around at once.
    /// </summary>
    public virtual void Rotate(float angle, ERotationAxis axis, bool refresh)
    {
    }

    /// <summary>
    /// Bends it by angle degrees.
    /// </summary>
    public virtual void Curve(float angle)
    {
    }

    /// <summary>
    /// Whether Curve does anything on it.
    /// </summary>
    public virtual bool CanBeCurved()
    {
        return false;
    }

    /// <summary>
    /// Whether RemoveFromSpline may be called.
    /// </summary>
    public virtual bool CanBeDeleted()
    {
        return false;
    }

    /// <summary>
    /// Deletes it from the spline.
    /// </summary>
    public virtual void RemoveFromSpline()
    {
    }

    /// <summary>
    /// Changes the track width by step.
    /// </summary>
    public virtual void ChangeWidth(float step)
    {
    }

    /// <summary>
    /// Places the on-screen icons after a camera change (icons are not drawn here).
    /// </summary>
    public virtual void RefreshIconsPos()
    {
    }

    /// <summary>
    /// Refreshes the sections around it: lines, colliders (at once when updateColliders) and track
    /// previews (prioritized when prioritize, not requested when skipPreview).
    /// </summary>
    public virtual void RefreshRenderPointsAround(bool prioritize = false, bool updateColliders = false, bool skipPreview = false)
    {
    }

    /// <summary>
    /// Called when Visible changes.
    /// </summary>
    protected virtual void OnVisibilityChanged(bool visible)
    {
    }

    /// <summary>
    /// The tools pick it through its collider: on while enabled and visible; never for a helper,
    /// which only follows the user points around it (a click there picks the sections).
    /// </summary>
    protected void RefreshCollider()
    {
        Collider pickCollider = GetComponent<Collider>();
        if (pickCollider != null)
        {
            pickCollider.enabled = m_enabled && m_visible && !IsHelper;
        }
    }
}
