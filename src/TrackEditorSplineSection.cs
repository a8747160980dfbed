using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One curve of the editor spline, between two neighbouring points; it matches the track section of
/// the same index. It is picked through a ribbon collider along the curve and parents the boost pads
/// (modifiers) baked on it.
/// </summary>
public class TrackEditorSplineSection : TrackEditorSelectable
{
    private const int RenderSegments = 10;

    private class ModifierEntry
    {
        public TrackEditorTrackModifier Modifier;
        public TrackModifier.EModifierType Type;
        public Vector2 Coordinates;
    }

    private List<ModifierEntry> m_modifiers = new List<ModifierEntry>();
    private Vector3[] m_renderPoints = new Vector3[RenderSegments + 1];
    private float m_length;
    private bool m_suspendColliderUpdate;
    private bool m_colliderDirty;
    private bool m_previewRequested;
    private Vector3 m_previewP0, m_previewP1, m_previewP2, m_previewN0, m_previewN1;
    private float m_previewW0, m_previewW1;

    /// <summary>Point at the start of the curve.</summary>
    public TrackEditorSelectable FirstPoint { get; internal set; }

    /// <summary>Point at the end of the curve.</summary>
    public TrackEditorSelectable LastPoint { get; internal set; }

    /// <summary>Index of the curve (and of the track section).</summary>
    public int SectionIndex
    {
        get { return Index; }
    }

    /// <summary>Length along the curve, from the last refresh.</summary>
    public float Length
    {
        get { return m_length; }
    }

    /// <summary>
    /// While set, collider rebuilds wait for FixedUpdate instead of happening on every refresh.
    /// </summary>
    public bool SuspendColliderUpdate
    {
        set { m_suspendColliderUpdate = value; }
    }

    private void FixedUpdate()
    {
        if (m_colliderDirty)
        {
            RebuildCollider();
        }
    }

    /// <summary>
    /// Splits the pair of curves this section belongs to in two pairs; the former helper becomes a user
    /// point.
    /// </summary>
    public void Split()
    {
        if (IsEditable)
        {
            Spline.SplitPair(Index);
        }
    }

    /// <summary>
    /// Samples the curve again (line, length), rebuilds the collider (at once if updateCollider or not
    /// suspended, else in FixedUpdate), requests a track preview when the curve changed (unless
    /// skipPreview) and places the baked modifiers again (unless skipModifiers).
    /// </summary>
    public void RefreshRenderPoints(bool prioritize, bool updateCollider, bool skipPreview, bool skipModifiers)
    {
        Bezier bezier = Spline.BezierOf(this);
        int start = Index * 2;
        m_length = 0.0f;
        for (int i = 0; i <= RenderSegments; ++i)
        {
            m_renderPoints[i] = bezier.transform.TransformPoint(bezier.GetPoint(start, (float)i / RenderSegments));
            if (i > 0)
            {
                m_length += Vector3.Distance(m_renderPoints[i - 1], m_renderPoints[i]);
            }
        }

        m_colliderDirty = true;
        if (updateCollider || !m_suspendColliderUpdate)
        {
            RebuildCollider();
        }

        if (!skipPreview && IsEditable)
        {
            RequestPreviewIfChanged(bezier, start, prioritize);
        }

        if (!skipModifiers)
        {
            for (int i = 0; i < m_modifiers.Count; ++i)
            {
                RefreshModifierPosition(m_modifiers[i].Modifier, m_modifiers[i].Coordinates.x, m_modifiers[i].Coordinates.y);
            }
        }
    }

    /// <summary>
    /// Distance along the track from its start to the start of this section.
    /// </summary>
    public float ComputeStartDistance()
    {
        return Spline.ComputeSectionStartDistance(this);
    }

    /// <summary>
    /// Records a modifier placed on this section (coordinates: x along, y across the section, 0..1).
    /// </summary>
    public void BakeModifier(TrackEditorTrackModifier modifier, TrackModifier.EModifierType type, Vector2 coordinates)
    {
        UnbakeModifier(modifier);
        m_modifiers.Add(new ModifierEntry { Modifier = modifier, Type = type, Coordinates = coordinates });
    }

    /// <summary>
    /// Forgets a modifier of this section.
    /// </summary>
    public void UnbakeModifier(TrackEditorTrackModifier modifier)
    {
        m_modifiers.RemoveAll(entry => entry.Modifier == modifier);
    }

    /// <summary>
    /// Puts the modifier at the given place of this section and makes this section its own.
    /// </summary>
    public void RefreshModifierPosition(TrackEditorTrackModifier modifier, float position, float lateralPosition)
    {
        if (modifier == null)
        {
            return;
        }

        Vector3 pos;
        Quaternion rot;
        ComputeModifierPosition(position, lateralPosition, out pos, out rot);
        modifier.transform.position = pos;
        modifier.transform.rotation = rot;
        modifier.Section = this;
        modifier.Coordinates = new Vector2(position, lateralPosition);

        for (int i = 0; i < m_modifiers.Count; ++i)
        {
            if (m_modifiers[i].Modifier == modifier)
            {
                m_modifiers[i].Coordinates = modifier.Coordinates;
            }
        }
    }

    /// <summary>
    /// World pose of a point of the track surface: position goes 0..1 along the curve, lateralPosition
    /// 0..1 from the left border to the right one.
    /// </summary>
    public void ComputeModifierPosition(float position, float lateralPosition, out Vector3 pos, out Quaternion rot)
    {
        Bezier bezier = Spline.BezierOf(this);
        int start = Index * 2;
        float t = Mathf.Clamp01(position);
        Vector3 dir = bezier.GetDirection(start, t).normalized;
        Vector3 normal = bezier.transform.TransformDirection(bezier.GetNormal(start, t)).normalized;
        Vector3 right = Vector3.Cross(normal, dir).normalized;

        pos = bezier.transform.TransformPoint(bezier.GetPoint(start, t)) + right * ((lateralPosition - 0.5f) * bezier.GetWidth(start, t));
        rot = dir.sqrMagnitude > 0.0f ? Quaternion.LookRotation(dir, normal) : Quaternion.identity;
    }

    /// <summary>
    /// Rotates the user points at the ends of the section.
    /// </summary>
    public override void Rotate(float angle, ERotationAxis axis, bool refresh)
    {
        if (!FirstPoint.IsHelper)
        {
            FirstPoint.Rotate(angle, axis, refresh);
        }
        if (!LastPoint.IsHelper && LastPoint != FirstPoint)
        {
            LastPoint.Rotate(angle, axis, refresh);
        }
    }

    /// <summary>
    /// Moves the user points at the ends of the section.
    /// </summary>
    public override void Move(Vector3 delta)
    {
        if (!FirstPoint.IsHelper)
        {
            FirstPoint.Move(delta);
        }
        if (!LastPoint.IsHelper && LastPoint != FirstPoint)
        {
            LastPoint.Move(delta);
        }
    }

    /// <summary>
    /// Clamps dir so both user end points stay inside the edit zone.
    /// </summary>
    public override void ApplyDirGlobalLimitsConstraints(ref Vector3 dir)
    {
        if (!FirstPoint.IsHelper)
        {
            FirstPoint.ApplyDirGlobalLimitsConstraints(ref dir);
        }
        if (!LastPoint.IsHelper)
        {
            LastPoint.ApplyDirGlobalLimitsConstraints(ref dir);
        }
    }

    /// <summary>
    /// Changes the width at the user points at the ends of the section.
    /// </summary>
    public override void ChangeWidth(float step)
    {
        if (!FirstPoint.IsHelper)
        {
            FirstPoint.ChangeWidth(step);
        }
        if (!LastPoint.IsHelper && LastPoint != FirstPoint)
        {
            LastPoint.ChangeWidth(step);
        }
    }

    /// <summary>
    /// The first section of a pair (user point to helper) bends the whole pair.
    /// </summary>
    public override bool CanBeCurved()
    {
        return IsEditable && !FirstPoint.IsHelper && LastPoint.IsHelper && RightNeighbour != null;
    }

    /// <summary>
    /// Bends the pair: the start heading turns by angle and the end heading by -angle.
    /// </summary>
    public override void Curve(float angle)
    {
        if (CanBeCurved())
        {
            Spline.CurvePair(Index, angle);
        }
    }

    /// <summary>
    /// Refreshes this section and its neighbours.
    /// </summary>
    public override void RefreshRenderPointsAround(bool prioritize = false, bool updateColliders = false, bool skipPreview = false)
    {
        if (IsEditable)
        {
            Spline.RefreshSectionsAround(Index, prioritize, updateColliders, skipPreview);
        }
    }

    protected override void OnVisibilityChanged(bool visible)
    {
        Spline.SetSectionMeshVisible(this, visible);
    }

    /// <summary>
    /// Forgets the last preview request, so the next refresh requests one again.
    /// </summary>
    internal void InvalidatePreview()
    {
        m_previewRequested = false;
    }

    /// <summary>
    /// True when modifiers are baked on this section.
    /// </summary>
    internal bool HasModifiers
    {
        get { return m_modifiers.Count > 0; }
    }

    /// <summary>
    /// Save data of the baked modifiers.
    /// </summary>
    internal TrackModifier.ModifierSaveData[] BuildModifierSaveData()
    {
        TrackModifier.ModifierSaveData[] data = new TrackModifier.ModifierSaveData[m_modifiers.Count];
        for (int i = 0; i < data.Length; ++i)
        {
            data[i] = new TrackModifier.ModifierSaveData { m_type = m_modifiers[i].Type, m_coordinates = m_modifiers[i].Coordinates };
        }
        return data;
    }

    /// <summary>
    /// The modifiers baked on this section (a copy).
    /// </summary>
    internal List<TrackEditorTrackModifier> GetModifiers()
    {
        return m_modifiers.ConvertAll(entry => entry.Modifier);
    }

    private void RequestPreviewIfChanged(Bezier bezier, int start, bool prioritize)
    {
        Vector3 p0 = bezier.GetControlPoint(start), p1 = bezier.GetControlPoint(start + 1), p2 = bezier.GetControlPoint(start + 2);
        Vector3 n0 = bezier.GetNormal(Index), n1 = bezier.GetNormal(Index + 1);
        float w0 = bezier.GetWidth(Index), w1 = bezier.GetWidth(Index + 1);

        bool unchanged = m_previewRequested && p0 == m_previewP0 && p1 == m_previewP1 && p2 == m_previewP2 &&
                         n0 == m_previewN0 && n1 == m_previewN1 && w0 == m_previewW0 && w1 == m_previewW1;
        // A curve with no length has no track to show yet (the point just appended by a draw tool).
        bool degenerate = (p1 - p0).sqrMagnitude < 1e-4f && (p2 - p1).sqrMagnitude < 1e-4f;
        if (unchanged || degenerate)
        {
            return;
        }

        m_previewRequested = true;
        m_previewP0 = p0;
        m_previewP1 = p1;
        m_previewP2 = p2;
        m_previewN0 = n0;
        m_previewN1 = n1;
        m_previewW0 = w0;
        m_previewW1 = w1;
        Spline.RequestPreview(Index, prioritize);
    }

    private void RebuildCollider()
    {
        m_colliderDirty = false;
        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (meshCollider == null)
        {
            return;
        }

        // A flat ribbon as wide as the track, with both windings so it can be picked from below too.
        Bezier bezier = Spline.BezierOf(this);
        int start = Index * 2;
        Vector3[] vertices = new Vector3[(RenderSegments + 1) * 2];
        int[] triangles = new int[RenderSegments * 12];
        for (int i = 0; i <= RenderSegments; ++i)
        {
            float t = (float)i / RenderSegments;
            Vector3 dir = bezier.GetDirection(start, t).normalized;
            Vector3 normal = bezier.transform.TransformDirection(bezier.GetNormal(start, t)).normalized;
            Vector3 side = Vector3.Cross(normal, dir).normalized * (bezier.GetWidth(start, t) * 0.5f);
            vertices[i * 2] = transform.InverseTransformPoint(m_renderPoints[i] - side);
            vertices[i * 2 + 1] = transform.InverseTransformPoint(m_renderPoints[i] + side);
        }
        for (int i = 0; i < RenderSegments; ++i)
        {
            int v = i * 2;
            int[] quad = { v, v + 2, v + 1, v + 1, v + 2, v + 3, v, v + 1, v + 2, v + 1, v + 3, v + 2 };
            quad.CopyTo(triangles, i * 12);
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        meshCollider.sharedMesh = mesh;
    }
}
