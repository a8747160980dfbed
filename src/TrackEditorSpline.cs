using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The spline being edited. It wraps a quadratic Bezier (3 control points per curve, consecutive curves
/// sharing their end points): on-curve control point 2k is the point object ControlPoints[k] and curve s
/// (control points 2s, 2s+1, 2s+2) is the section object Sections[s] and the track section s of the
/// TrackManager's track, whose previews it keeps up to date. User points alternate with helper points
/// (even and odd k): a helper sits halfway between the two tangent points around it, so one user step
/// is a pair of curves. The per-curve values of the Bezier (normal, curvature, width) are per point: entry
/// k belongs to point k. An open spline has n curves, 2n+1 control points and n+1 points; a loop has m
/// curves, 2m control points and m points, its last curve ending on point 0. A second Bezier holds a
/// frozen background copy while a stretch of the track is redrawn on its own.
/// </summary>
public class TrackEditorSpline : MonoBehaviour
{
    [SerializeField] private int m_selectablesLayer = 0;
    [SerializeField] private float m_pointColliderSize = 8.0f;
    [SerializeField] private float m_defaultWidth = 16.0f;
    [SerializeField] private float m_minWidth = 4.0f;
    [SerializeField] private float m_maxWidth = 64.0f;
    [SerializeField] private Material m_previewMaterial = null;
    [SerializeField] private TrackEditorTrackModifier m_modifierPrefab = null;

    /// <summary>
    /// Plain copy of a Bezier's arrays, for the edits that change the number of control points.
    /// </summary>
    private class SplineData
    {
        public List<Vector3> Points = new List<Vector3>();
        public List<Vector3> Normals = new List<Vector3>();
        public List<float> Curvatures = new List<float>();
        public List<float> Widths = new List<float>();
        public List<Bezier.ControlPointMode> Modes = new List<Bezier.ControlPointMode>();
        public bool Loop;
    }

    private Bezier m_bezier;
    private Bezier m_backgroundBezier;
    private List<TrackEditorSelectable> m_points = new List<TrackEditorSelectable>();
    private List<TrackEditorSelectable> m_sections = new List<TrackEditorSelectable>();
    private List<TrackEditorSelectable> m_backgroundPoints = new List<TrackEditorSelectable>();
    private List<TrackEditorSelectable> m_backgroundSections = new List<TrackEditorSelectable>();
    private List<TrackEditorSelectable> m_backgroundSelectables = new List<TrackEditorSelectable>();
    private List<TrackSection> m_backgroundTrackSections = new List<TrackSection>();
    private TrackManager m_trackManager;
    private Canvas m_canvas;
    private TrackEditor m_trackEditor;

    #region Properties

    /// <summary>The spline being edited.</summary>
    public Bezier BezierSpline
    {
        get { return m_bezier; }
    }

    /// <summary>The frozen copy of the whole track while a stretch is redrawn.</summary>
    public Bezier BackgroundSpline
    {
        get { return m_backgroundBezier; }
    }

    /// <summary>One point per on-curve control point, in order.</summary>
    public List<TrackEditorSelectable> ControlPoints
    {
        get { return m_points; }
    }

    /// <summary>One section per curve, in order.</summary>
    public List<TrackEditorSelectable> Sections
    {
        get { return m_sections; }
    }

    /// <summary>Points and sections of the background spline.</summary>
    public List<TrackEditorSelectable> BackgroundSelectables
    {
        get { return m_backgroundSelectables; }
    }

    /// <summary>The last point (the one being drawn while a draw tool runs).</summary>
    public TrackEditorSplinePoint LastPoint
    {
        get { return PointAt(m_points.Count - 1); }
    }

    /// <summary>The helper point before the last point.</summary>
    public TrackEditorSplinePoint LastHelper
    {
        get { return PointAt(m_points.Count - 2); }
    }

    /// <summary>The user point before the last one.</summary>
    public TrackEditorSplinePoint PrevPoint
    {
        get { return PointAt(m_points.Count >= 3 ? m_points.Count - 3 : 0); }
    }

    /// <summary>Number of curves (and sections).</summary>
    public int CurveCount
    {
        get { return m_bezier != null ? m_bezier.CurveCount : 0; }
    }

    /// <summary>Control points per curve of the Bezier (3).</summary>
    public int ControlPointsPerCurveCount
    {
        get { return m_bezier != null ? m_bezier.ControlPointsPerCurveCount : 3; }
    }

    /// <summary>Whether the track is closed.</summary>
    public bool Loop
    {
        get { return m_bezier != null && m_bezier.Loop; }
    }

    /// <summary>Editor canvas (for on-screen icons).</summary>
    public Canvas Canvas
    {
        set { m_canvas = value; }
    }

    /// <summary>Owning editor.</summary>
    public TrackEditor TrackEditor
    {
        set { m_trackEditor = value; }
    }

    /// <summary>
    /// The manager whose track shows the previews; setting it binds its track to this spline.
    /// </summary>
    public TrackManager TrackManager
    {
        get { return m_trackManager; }
        set { m_trackManager = value; SyncEditorPreviews(); }
    }

    #endregion

    #region Unity

    private void OnEnable()
    {
        // Playing or saving hands the manager's own spline to the track; editing goes on with ours.
        if (HasTrack && m_bezier != null)
        {
            m_trackManager.Track.TrackSpline = m_bezier;
        }
    }

    #endregion

    #region Building

    /// <summary>
    /// Creates the (empty) edited and background Beziers.
    /// </summary>
    public void CreateTrackSpline()
    {
        m_bezier = CreateBezier("TrackSpline");
        m_backgroundBezier = CreateBezier("BackgroundSpline");
    }

    /// <summary>
    /// Appends a user point at pos (the first call makes a first curve from pos to pos). dir, when not
    /// zero, points back from the new point along its incoming tangent. Returns false on a loop.
    /// </summary>
    public bool AppendPoint(Vector3 pos, Vector3 dir = default(Vector3))
    {
        if (m_bezier == null || Loop)
        {
            return false;
        }

        SyncEditorPreviews();
        SplineData data = Read(m_bezier);
        int count = m_points.Count;
        if (count == 0)
        {
            data.Points.AddRange(new Vector3[] { pos, pos, pos });
            AddEntry(data, data.Normals.Count, Vector3.up, 0.0f, m_defaultWidth);
            AddEntry(data, data.Normals.Count, Vector3.up, 0.0f, m_defaultWidth);
            Write(m_bezier, data);
            m_points.Add(CreatePoint(false));
            m_points.Add(CreatePoint(false));
        }
        else
        {
            Vector3 last = data.Points[data.Points.Count - 1];
            float half = Vector3.Distance(last, pos) * 0.5f;
            Vector3 tangent = dir.sqrMagnitude > 0.0f ? pos + dir.normalized * half : last + InDir(count - 1) * half;
            data.Points.Add(tangent);
            data.Points.Add(pos);
            AddEntry(data, data.Normals.Count, data.Normals[count - 1], data.Curvatures[count - 1], data.Widths[count - 1]);
            Write(m_bezier, data);
            m_points.Add(CreatePoint(false));
        }

        m_sections.Add(CreateSection());
        RelinkAll();
        TrackInsert(m_sections.Count - 1);
        RefreshAround(m_points.Count - 1, m_points.Count - 1);
        return true;
    }

    /// <summary>
    /// Splits section sectionIndex in its middle with a helper point (one user step is then two curves).
    /// </summary>
    public void InsertSectionHelperPoint(int sectionIndex)
    {
        if (sectionIndex < 0 || sectionIndex >= CurveCount)
        {
            return;
        }

        SyncEditorPreviews();
        SplineData data = Read(m_bezier);
        int start = sectionIndex * 2;
        Vector3 p0 = data.Points[start];
        Vector3 p1 = data.Points[start + 1];
        Vector3 p2 = data.Points[(start + 2) % data.Points.Count];
        data.Points[start + 1] = (p0 + p1) * 0.5f;
        data.Points.InsertRange(start + 2, new Vector3[] { (p0 + 2.0f * p1 + p2) * 0.25f, (p1 + p2) * 0.5f });

        int next = (sectionIndex + 1) % data.Normals.Count;
        AddEntry(data, sectionIndex + 1, Vector3.Slerp(data.Normals[sectionIndex], data.Normals[next], 0.5f),
                 Mathf.Lerp(data.Curvatures[sectionIndex], data.Curvatures[next], 0.5f), Mathf.Lerp(data.Widths[sectionIndex], data.Widths[next], 0.5f));
        Write(m_bezier, data);

        m_points.Insert(sectionIndex + 1, CreatePoint(true));
        m_sections.Insert(sectionIndex + 1, CreateSection());
        RelinkAll();
        TrackInsert(sectionIndex + 1);
        RefreshAround(sectionIndex + 1, sectionIndex + 1);
    }

    /// <summary>
    /// Removes the last curve with its end point; on a loop it removes the closing curve, opening the
    /// track.
    /// </summary>
    public void RemoveLastSection()
    {
        if (CurveCount == 0)
        {
            ClearSpline(false);
            return;
        }

        SyncEditorPreviews();
        SplineData data = Read(m_bezier);
        int section = m_sections.Count - 1;
        if (data.Loop)
        {
            data.Points.RemoveAt(data.Points.Count - 1);
            data.Loop = false;
        }
        else
        {
            data.Points.RemoveRange(data.Points.Count - 2, 2);
            RemoveEntry(data, data.Normals.Count - 1);
            DestroySelectable(m_points[m_points.Count - 1]);
            m_points.RemoveAt(m_points.Count - 1);
        }
        Write(m_bezier, data);

        DestroySelectable(m_sections[section]);
        m_sections.RemoveAt(section);
        RelinkAll();
        TrackRemove(section);
        RelinkTrackEnds();
        RefreshAround(m_points.Count - 1, m_points.Count - 1);
    }

    /// <summary>
    /// Removes the first curve with its start point.
    /// </summary>
    public void RemoveFirstSection()
    {
        if (CurveCount == 0)
        {
            return;
        }

        SyncEditorPreviews();
        SplineData data = Read(m_bezier);
        data.Points.RemoveRange(0, 2);
        RemoveEntry(data, 0);
        Write(m_bezier, data);

        DestroySelectable(m_points[0]);
        m_points.RemoveAt(0);
        DestroySelectable(m_sections[0]);
        m_sections.RemoveAt(0);
        RelinkAll();
        TrackRemove(0);
        RelinkTrackEnds();
        RefreshAround(0, 0);
    }

    /// <summary>
    /// Closes the track from its last point back to the first one with a new pair of curves.
    /// </summary>
    public void LoopSpline()
    {
        int count = m_points.Count;
        if (Loop || count < 2)
        {
            return;
        }

        SyncEditorPreviews();
        SplineData data = Read(m_bezier);
        Vector3 last = data.Points[data.Points.Count - 1];
        Vector3 first = data.Points[0];
        data.Points.AddRange(new Vector3[] { last, (last + first) * 0.5f, first });
        AddEntry(data, count, Vector3.Slerp(data.Normals[count - 1], data.Normals[0], 0.5f),
                 Mathf.Lerp(data.Curvatures[count - 1], data.Curvatures[0], 0.5f), Mathf.Lerp(data.Widths[count - 1], data.Widths[0], 0.5f));
        data.Loop = true;
        Write(m_bezier, data);

        m_points.Add(CreatePoint(true));
        m_sections.Add(CreateSection());
        m_sections.Add(CreateSection());
        RelinkAll();
        TrackInsert(count - 1);
        TrackInsert(count);
        RelinkTrackEnds();
        ShapePair(count - 1, Vector3.zero, Vector3.zero);
        RefreshAround(count - 1, count + 1);
    }

    /// <summary>
    /// Opens a closed track again, removing the pair of curves that closed it.
    /// </summary>
    public void UnloopSpline()
    {
        if (Loop)
        {
            RemoveLastSection();
            RemoveLastSection();
        }
    }

    /// <summary>
    /// Appends a preset at the end of the track, in the frame of the last point: mirrored left-right if
    /// mirror, its size multiplied by scale.
    /// </summary>
    public void AppendPreset(TrackEditorPreset preset, bool mirror, float scale)
    {
        if (preset == null || preset.Bezier == null || m_points.Count == 0 || Loop)
        {
            return;
        }

        int curves = preset.Bezier.CurveCount;
        if (curves == 0)
        {
            return;
        }

        SyncEditorPreviews();
        SplineData data = Read(m_bezier);
        int startPoint = m_points.Count - 1;
        for (int i = 0; i < curves; ++i)
        {
            data.Points.Add(data.Points[data.Points.Count - 1]);
            data.Points.Add(data.Points[data.Points.Count - 1]);
            AddEntry(data, data.Normals.Count, data.Normals[startPoint], data.Curvatures[startPoint], data.Widths[startPoint]);
        }
        Write(m_bezier, data);

        for (int i = 1; i <= curves; ++i)
        {
            m_points.Add(CreatePoint(i % 2 == 1));
            m_sections.Add(CreateSection());
        }
        RelinkAll();
        for (int i = 0; i < curves; ++i)
        {
            TrackInsert(startPoint + i);
        }
        WritePreset(preset, mirror, scale, 0.0f, startPoint);
    }

    /// <summary>
    /// Lays the preset that ends the track again with new mirror, scale and twist (degrees of roll
    /// reached at its end).
    /// </summary>
    public void RefreshPreset(TrackEditorPreset preset, bool mirror, float scale, float twist)
    {
        if (preset == null || preset.Bezier == null || Loop)
        {
            return;
        }

        int startPoint = m_points.Count - 1 - preset.Bezier.CurveCount;
        if (startPoint >= 0)
        {
            SyncEditorPreviews();
            WritePreset(preset, mirror, scale, twist, startPoint);
        }
    }

    /// <summary>
    /// Removes every point and section (and with clearTrack the track sections made for them).
    /// </summary>
    public void ClearSpline(bool clearTrack)
    {
        DestroyAll(m_points);
        DestroyAll(m_sections);
        if (m_bezier != null)
        {
            Write(m_bezier, new SplineData());
        }
        if (clearTrack && HasTrack)
        {
            DestroyTrackSections();
        }
    }

    /// <summary>
    /// Removes the background spline with its points and sections (and with clearTrack its frozen track).
    /// </summary>
    public void ClearBackgroundSpline(bool clearTrack)
    {
        DestroyAll(m_backgroundPoints);
        DestroyAll(m_backgroundSections);
        m_backgroundSelectables.Clear();
        if (m_backgroundBezier != null)
        {
            Write(m_backgroundBezier, new SplineData());
        }
        if (clearTrack)
        {
            ClearBackgroundTrack();
        }
    }

    /// <summary>
    /// Destroys the frozen track sections kept with the background spline.
    /// </summary>
    public void ClearBackgroundTrack()
    {
        foreach (TrackSection section in m_backgroundTrackSections)
        {
            if (section != null)
            {
                Destroy(section.gameObject);
            }
        }
        m_backgroundTrackSections.Clear();
    }

    /// <summary>
    /// Drops the pending track preview requests and shows and enables every point and section again.
    /// </summary>
    public void ClearEditorPreviewRequests()
    {
        if (HasTrack)
        {
            m_trackManager.ClearEditorPreviewRequests();
        }
        foreach (TrackEditorSelectable point in m_points)
        {
            point.Visible = true;
            point.Enabled = true;
        }
        foreach (TrackEditorSelectable section in m_sections)
        {
            (section as TrackEditorSplineSection).InvalidatePreview();
            section.Visible = true;
            section.Enabled = true;
        }
    }

    /// <summary>
    /// Copies a spline, or its control points first..last (-1, -1: all of it; a range is open and may
    /// wrap over the start of a loop), into the edited one and makes its points, sections and track
    /// previews. clearTrack rebuilds the track sections from scratch; keepBackground keeps the
    /// background spline (the copy comes from it), otherwise it is cleared too.
    /// </summary>
    public void SetFromSpline(Bezier spline, bool clearTrack, int firstIndex, int lastIndex, bool keepBackground)
    {
        if (!keepBackground)
        {
            ClearBackgroundSpline(true);
        }
        ClearSpline(clearTrack);

        SplineData source = Read(spline);
        bool whole = firstIndex == -1 && lastIndex == -1;
        SplineData data = whole ? source : ExtractRange(source, ref firstIndex, lastIndex);
        Write(m_bezier, data);

        int firstPoint = whole ? 0 : firstIndex / 2;
        for (int k = 0; k < data.Normals.Count; ++k)
        {
            m_points.Add(CreatePoint((firstPoint + k) % 2 == 1));
        }
        for (int s = 0; s < CurveCount; ++s)
        {
            m_sections.Add(CreateSection());
        }
        RelinkAll();

        SyncEditorPreviews();
        RefreshAllRenderPoints();
    }

    #endregion

    #region Point updates

    /// <summary>
    /// Moves control point index (with its tangents if moveNeighbourTangents); enforce also reshapes the
    /// curves on both sides, otherwise only the helpers around follow.
    /// </summary>
    public void UpdateControlPoint(int index, Vector3 pos, bool moveNeighbourTangents, bool enforce)
    {
        if (!HasControlPoint(index))
        {
            return;
        }

        SyncEditorPreviews();
        Vector3 delta = pos - P(index);
        if (moveNeighbourTangents && index % 2 == 0)
        {
            if (HasControlPoint(index - 1)) SetP(index - 1, P(index - 1) + delta);
            if (HasControlPoint(index + 1)) SetP(index + 1, P(index + 1) + delta);
        }
        SetP(index, pos);

        int k = index / 2;
        if (enforce && index % 2 == 0)
        {
            ReshapeAround(k);
        }
        else
        {
            PlaceHelper(k - 1);
            PlaceHelper(k);
            PlaceHelper(k + 1);
        }
        RefreshAround(k, k + 1);
    }

    /// <summary>
    /// Moves tangent control point index; the other tangent of the user point it belongs to is turned to
    /// stay aligned, and the helpers around follow.
    /// </summary>
    public void UpdateTangentPoint(int index, Vector3 pos)
    {
        if (index % 2 == 0 || !HasControlPoint(index))
        {
            return;
        }

        SyncEditorPreviews();
        SetP(index, pos);
        int before = (index - 1) / 2;
        int after = (index + 1) / 2;
        AlignOppositeTangent(before, index);
        AlignOppositeTangent(after, index);
        RefreshAround(before, after);
    }

    /// <summary>
    /// Sets the normal of the point at control point index (the helpers around follow).
    /// </summary>
    public void UpdateNormal(int index, Vector3 normal)
    {
        int k = index / 2;
        if (k < 0 || k >= m_points.Count)
        {
            return;
        }

        SyncEditorPreviews();
        m_bezier.SetNormal(k, normal.normalized);
        InterpolateHelpersAround(k);
        RefreshAround(k, k);
    }

    /// <summary>
    /// Rotates the normal of the point at control point index (the helpers around follow).
    /// </summary>
    public void RotateNormal(int index, Quaternion rotation)
    {
        int k = index / 2;
        if (k >= 0 && k < m_points.Count)
        {
            UpdateNormal(index, rotation * m_bezier.GetNormal(k));
        }
    }

    /// <summary>
    /// Recomputes the helper point at control point index from the user points around it (normal,
    /// curvature, width, and with updatePosition its place between its tangents).
    /// </summary>
    public void UpdateHelperPoint(int index, bool updatePosition)
    {
        int k = index / 2;
        if (k < 0 || k >= m_points.Count || !m_points[k].IsHelper)
        {
            return;
        }

        SyncEditorPreviews();
        InterpolateHelper(k);
        if (updatePosition)
        {
            PlaceHelper(k);
        }
        RefreshAround(k, k);
    }

    #endregion

    #region Background spline

    /// <summary>
    /// Makes the edited spline (with its points, sections and track sections) the frozen background and
    /// starts an empty edited spline.
    /// </summary>
    public void SendSplineToBackground()
    {
        SyncEditorPreviews();
        ClearBackgroundSpline(true);

        SwapBeziersAndSelectables();
        if (HasTrack)
        {
            if (m_trackManager.Track.Sections != null)
            {
                m_backgroundTrackSections.AddRange(m_trackManager.Track.Sections);
            }
            // The track keeps the background's sections as they are and starts an empty list.
            m_trackManager.RefreshSpline(m_bezier, false);
        }
        ClearSpline(false);
    }

    /// <summary>
    /// Swaps the edited and background splines with their points and sections (the track is rebuilt by
    /// the caller).
    /// </summary>
    public void SwitchBackgroundAndForegroundSplines()
    {
        SwapBeziersAndSelectables();
    }

    /// <summary>
    /// Replaces sections start .. start+count-1 of the edited spline by the whole background spline,
    /// whose ends lie on the replaced stretch's ends. The background is emptied; modifiers of the
    /// replaced sections are put back at the same distance along the track.
    /// </summary>
    public void MergeBackgroundIntoForeground(int start, int count)
    {
        SplineData fg = Read(m_bezier);
        SplineData bg = Read(m_backgroundBezier);
        int bgCurves = m_backgroundSections.Count;
        if (bgCurves == 0 || start < 0 || count <= 0 || start + count > m_sections.Count)
        {
            return;
        }

        List<TrackEditorTrackModifier> modifiers = DetachModifiers(start, count);

        SplineData merged = new SplineData();
        merged.Loop = fg.Loop;
        merged.Points.AddRange(fg.Points.GetRange(0, 2 * start + 1));
        merged.Points.AddRange(bg.Points.GetRange(1, bg.Points.Count - 2));
        merged.Points.AddRange(fg.Points.GetRange(2 * (start + count), fg.Points.Count - 2 * (start + count)));
        AppendEntries(merged, fg, 0, start + 1);
        AppendEntries(merged, bg, 1, bg.Normals.Count - 2);
        AppendEntries(merged, fg, start + count, fg.Normals.Count - start - count);
        Write(m_bezier, merged);
        Write(m_backgroundBezier, new SplineData());

        // Points strictly inside the replaced stretch and the background's two end points go away.
        for (int k = start + count - 1; k > start; --k)
        {
            DestroySelectable(m_points[k]);
            m_points.RemoveAt(k);
        }
        for (int s = start + count - 1; s >= start; --s)
        {
            DestroySelectable(m_sections[s]);
            m_sections.RemoveAt(s);
        }
        DestroySelectable(m_backgroundPoints[0]);
        DestroySelectable(m_backgroundPoints[m_backgroundPoints.Count - 1]);
        m_points.InsertRange(start + 1, m_backgroundPoints.GetRange(1, m_backgroundPoints.Count - 2));
        m_sections.InsertRange(start, m_backgroundSections);
        m_backgroundPoints = new List<TrackEditorSelectable>();
        m_backgroundSections = new List<TrackEditorSelectable>();
        m_backgroundSelectables.Clear();
        RelinkAll();

        ReattachModifiers(modifiers);
    }

    #endregion

    #region Track previews and save data

    /// <summary>
    /// Makes the manager's track follow this spline: its spline is this one and it has one track section
    /// per curve made from it; otherwise its sections are rebuilt and previews requested for all.
    /// </summary>
    public void SyncEditorPreviews()
    {
        if (!HasTrack || m_bezier == null)
        {
            return;
        }

        Track track = m_trackManager.Track;
        track.TrackSpline = m_bezier;
        List<TrackSection> trackSections = track.Sections;
        bool inSync = (trackSections != null ? trackSections.Count : 0) == CurveCount;
        for (int i = 0; inSync && trackSections != null && i < trackSections.Count; ++i)
        {
            inSync = trackSections[i] != null && trackSections[i].TrackSpline == m_bezier;
        }
        if (inSync)
        {
            return;
        }

        DestroyTrackSections();
        m_trackManager.RefreshSpline(m_bezier, true);
        foreach (TrackEditorSelectable section in m_sections)
        {
            (section as TrackEditorSplineSection).InvalidatePreview();
            (section as TrackEditorSplineSection).RefreshRenderPoints(false, false, false, true);
        }
    }

    /// <summary>
    /// Places every point again and refreshes every section (lines, colliders, modifiers) with a track
    /// preview request for each.
    /// </summary>
    public void RefreshAllRenderPoints()
    {
        SyncEditorPreviews();
        for (int k = 0; k < m_points.Count; ++k)
        {
            UpdatePointTransform(k);
        }
        foreach (TrackEditorSelectable section in m_sections)
        {
            (section as TrackEditorSplineSection).RefreshRenderPoints(false, true, false, false);
        }
    }

    /// <summary>
    /// Hands the modifiers to the track before a test race.
    /// </summary>
    public void OnPlay()
    {
        RegisterModifierSaveData();
    }

    /// <summary>
    /// Hands the modifiers to the track before it is saved.
    /// </summary>
    public void OnSave()
    {
        RegisterModifierSaveData();
    }

    /// <summary>
    /// Makes the editor modifiers of a loaded track (one entry per section) and takes them off the track,
    /// which gets them back in OnSave and OnPlay.
    /// </summary>
    public void SetTrackData(Track.SectionSaveData[] sectionData)
    {
        if (sectionData == null)
        {
            return;
        }

        for (int i = 0; i < sectionData.Length; ++i)
        {
            int index = sectionData[i].m_sectionIndex >= 0 ? sectionData[i].m_sectionIndex : i;
            if (sectionData[i].m_modifiers == null || index >= m_sections.Count)
            {
                continue;
            }
            if (m_modifierPrefab == null)
            {
                Debug.LogError("Missing modifier prefab in TrackEditorSpline.");
                break;
            }

            TrackEditorSplineSection section = m_sections[index] as TrackEditorSplineSection;
            foreach (TrackModifier.ModifierSaveData modifierData in sectionData[i].m_modifiers)
            {
                TrackEditorTrackModifier modifier = Instantiate(m_modifierPrefab);
                modifier.TrackSpline = this;
                modifier.SetValidity(true);
                section.RefreshModifierPosition(modifier, modifierData.m_coordinates.x, modifierData.m_coordinates.y);
                modifier.BakeToTrack(section, modifierData.m_type, modifierData.m_coordinates);
            }
        }

        if (HasTrack)
        {
            m_trackManager.ClearModifierSaveData();
        }
    }

    #endregion

    #region Lookups

    /// <summary>
    /// The user point nearest to position (any point if there is no user point).
    /// </summary>
    public TrackEditorSplinePoint FindClosestControlPoint(Vector3 position)
    {
        TrackEditorSplinePoint closest = null;
        float best = float.MaxValue;
        foreach (TrackEditorSelectable point in m_points)
        {
            float distance = (point.transform.position - position).sqrMagnitude;
            // A user point always wins over a helper.
            if (closest == null || (closest.IsHelper && !point.IsHelper) || (distance < best && point.IsHelper == closest.IsHelper))
            {
                best = distance;
                closest = point as TrackEditorSplinePoint;
            }
        }
        return closest;
    }

    /// <summary>
    /// The section covering the given distance along the track (the last one past the end).
    /// </summary>
    public TrackEditorSplineSection FindSectionAtDistance(float distance)
    {
        float start = 0.0f;
        foreach (TrackEditorSelectable selectable in m_sections)
        {
            TrackEditorSplineSection section = selectable as TrackEditorSplineSection;
            start += section.Length;
            if (distance < start)
            {
                return section;
            }
        }
        return m_sections.Count > 0 ? m_sections[m_sections.Count - 1] as TrackEditorSplineSection : null;
    }

    #endregion

    #region Internal interface of points and sections

    internal Bezier BezierOf(TrackEditorSelectable selectable)
    {
        return selectable.IsBackground ? m_backgroundBezier : m_bezier;
    }

    internal Vector3 GetPointNormal(TrackEditorSplinePoint point)
    {
        Bezier bezier = BezierOf(point);
        return bezier.ControlPointCount > 0 ? bezier.GetNormal(point.Index) : Vector3.up;
    }

    internal Vector3 GetPointDirection(TrackEditorSplinePoint point)
    {
        bool background = point.IsBackground;
        Bezier bezier = BezierOf(point);
        int count = background ? m_backgroundPoints.Count : m_points.Count;
        return HasOut(bezier, count, point.Index) ? Dir(bezier, count, point.Index, false) : Dir(bezier, count, point.Index, true);
    }

    internal void MovePoint(int k, Vector3 delta)
    {
        SyncEditorPreviews();
        int index = k * 2;
        if (HasControlPoint(index - 1)) SetP(index - 1, P(index - 1) + delta);
        if (HasControlPoint(index + 1)) SetP(index + 1, P(index + 1) + delta);
        SetP(index, P(index) + delta);
        ReshapeAround(k);
        RefreshAround(k, k);
    }

    internal void MovePointForSampling(int k, Vector3 delta, Vector3 direction, Vector3 normal)
    {
        SyncEditorPreviews();
        int index = k * 2;
        SetP(index, P(index) + delta);

        Vector3 up = Vector3.ProjectOnPlane(normal, DirOrForward(k)).normalized;
        if (up.sqrMagnitude > 0.0f)
        {
            m_bezier.SetNormal(k, up);
        }

        // The pair drawn towards this point: it leaves the previous user point along that point's
        // heading (the first point of an open track just faces the new point) and reaches this one
        // along direction, or as an arc.
        int start = Wrap(k - 2, m_points.Count);
        if (start >= 0)
        {
            Vector3 a = P(start * 2);
            Vector3 b = P(index);
            Vector3 chord = (b - a).normalized;
            Vector3 dirA = !Loop && start == 0 ? chord : OutDir(start);
            if (dirA.sqrMagnitude == 0.0f)
            {
                dirA = chord;
            }
            Vector3 dirB = direction.sqrMagnitude > 0.0f ? -direction.normalized : 2.0f * Vector3.Dot(dirA, chord) * chord - dirA;
            ShapePair(start, dirA, dirB);
        }
        ShapePair(k, Vector3.zero, Vector3.zero);
        RefreshAround(k, k, true);
    }

    internal void RotatePoint(int k, float angle, TrackEditorSelectable.ERotationAxis axis, bool refresh)
    {
        SyncEditorPreviews();
        Vector3 normal = m_bezier.GetNormal(k);
        Vector3 dir = DirOrForward(k);
        Vector3 axisVector = axis == TrackEditorSelectable.ERotationAxis.Yaw ? normal :
                             axis == TrackEditorSelectable.ERotationAxis.Pitch ? Vector3.Cross(normal, dir) : dir;
        Quaternion rotation = Quaternion.AngleAxis(angle, axisVector);

        m_bezier.SetNormal(k, (rotation * normal).normalized);
        if (axis == TrackEditorSelectable.ERotationAxis.Roll)
        {
            InterpolateHelpersAround(k);
        }
        else
        {
            RotateTangents(k, rotation);
            ReshapeAround(k);
        }

        if (refresh)
        {
            RefreshAround(k, k);
        }
        else
        {
            UpdatePointTransform(k);
        }
    }

    internal void ChangePointWidth(int k, float step)
    {
        SyncEditorPreviews();
        m_bezier.SetWidth(k, Mathf.Clamp(m_bezier.GetWidth(k) + step, m_minWidth, m_maxWidth));
        InterpolateHelpersAround(k);
        RefreshAround(k, k);
    }

    internal void CurvePair(int section, float angle)
    {
        SyncEditorPreviews();
        int a = section;
        int b = Wrap(section + 2, m_points.Count);
        RotateTangents(a, Quaternion.AngleAxis(angle, m_bezier.GetNormal(a)));
        RotateTangents(b, Quaternion.AngleAxis(-angle, m_bezier.GetNormal(b)));
        ReshapeAround(a);
        ReshapeAround(b);
        RefreshAround(a, a + 2);
    }

    internal bool CanDeletePoint(int k)
    {
        return Loop ? k != 0 && CurveCount >= 8 : CurveCount >= 4;
    }

    internal void DeletePoint(int k)
    {
        if (!Loop && k == 0)
        {
            RemoveFirstSection();
            RemoveFirstSection();
            return;
        }
        if (!Loop && k == m_points.Count - 1)
        {
            RemoveLastSection();
            RemoveLastSection();
            return;
        }

        // A(k-2) h1 P(k) h2 B(k+2) becomes A h2 B: h1, P, their tangents and the curves h1-P, P-h2 go.
        SyncEditorPreviews();
        List<TrackEditorTrackModifier> modifiers = DetachModifiers(k - 2, 4);
        SplineData data = Read(m_bezier);
        data.Points.RemoveRange(2 * k - 2, 4);
        RemoveEntry(data, k);
        RemoveEntry(data, k - 1);
        Write(m_bezier, data);

        for (int i = k; i >= k - 1; --i)
        {
            DestroySelectable(m_points[i]);
            m_points.RemoveAt(i);
            DestroySelectable(m_sections[i]);
            m_sections.RemoveAt(i);
            TrackRemove(i);
        }
        RelinkAll();
        ShapePair(k - 2, Vector3.zero, Vector3.zero);
        RefreshAround(k - 2, k - 1);
        ReattachModifiers(modifiers);
    }

    internal void SplitPair(int section)
    {
        int first = (m_sections[section] as TrackEditorSplineSection).FirstPoint.IsHelper ? Wrap(section - 1, m_sections.Count) : section;
        if (first < 0)
        {
            return;
        }
        bool pair = (m_sections[first] as TrackEditorSplineSection).LastPoint.IsHelper && m_sections[first].RightNeighbour != null;
        int count = pair ? 2 : 1;
        List<TrackEditorTrackModifier> modifiers = DetachModifiers(first, count);

        if (pair)
        {
            // A h B becomes A h' H h'' B: both curves are halved and the former helper is a user point.
            InsertSectionHelperPoint(Wrap(first + 1, m_sections.Count));
            InsertSectionHelperPoint(first);
            (m_points[first + 2] as TrackEditorSplinePoint).SetHelper(false);
        }
        else
        {
            InsertSectionHelperPoint(first);
        }
        ReattachModifiers(modifiers);
    }

    internal void RefreshSectionsAround(int index, bool prioritize, bool updateColliders, bool skipPreview)
    {
        SyncEditorPreviews();
        for (int i = index - 2; i <= index + 1; ++i)
        {
            int s = Wrap(i, m_sections.Count);
            if (s >= 0)
            {
                (m_sections[s] as TrackEditorSplineSection).RefreshRenderPoints(prioritize, updateColliders, skipPreview, false);
            }
        }
    }

    internal void RequestPreview(int section, bool prioritize)
    {
        if (HasTrack)
        {
            m_trackManager.GenerateSectionEditorPreview(section, m_previewMaterial, prioritize);
        }
    }

    internal void SetSectionMeshVisible(TrackEditorSplineSection section, bool visible)
    {
        if (section.IsBackground)
        {
            if (section.Index < m_backgroundTrackSections.Count && m_backgroundTrackSections[section.Index] != null)
            {
                m_backgroundTrackSections[section.Index].gameObject.SetActive(visible);
            }
        }
        else if (HasTrack)
        {
            m_trackManager.SetSectionVisible(section.Index, visible);
        }
    }

    internal float ComputeSectionStartDistance(TrackEditorSplineSection section)
    {
        List<TrackEditorSelectable> sections = section.IsBackground ? m_backgroundSections : m_sections;
        float distance = 0.0f;
        for (int i = 0; i < section.Index && i < sections.Count; ++i)
        {
            distance += (sections[i] as TrackEditorSplineSection).Length;
        }
        return distance;
    }

    #endregion

    #region Shape rules

    /// <summary>
    /// Shapes the pair of curves from user point a to user point a+2: the tangents leave a along dirA and
    /// reach a+2 along dirB (the current headings when zero), at lengths that make an arc of the angle
    /// between them, and the helper goes halfway between the tangents, with interpolated values.
    /// </summary>
    private void ShapePair(int a, Vector3 dirA, Vector3 dirB)
    {
        int count = m_points.Count;
        if (count < 3 || a < 0 || a >= count || (!Loop && a + 2 > count - 1) || !m_points[Wrap(a + 1, count)].IsHelper)
        {
            return;
        }

        int b = Wrap(a + 2, count);
        Vector3 pa = P(a * 2);
        Vector3 pb = P(a * 2 + 4);
        Vector3 chord = pb - pa;
        float length = chord.magnitude;
        dirA = dirA.sqrMagnitude > 0.0f ? dirA.normalized : OutDir(a);
        dirB = dirB.sqrMagnitude > 0.0f ? dirB.normalized : InDir(b);
        if (dirA.sqrMagnitude == 0.0f) dirA = chord.normalized;
        if (dirB.sqrMagnitude == 0.0f) dirB = chord.normalized;

        // A circular arc of angle theta made of two quadratic curves has its tangent points at
        // r.tan(theta/4) from its ends, r = chord / (2 sin(theta/2)).
        float theta = Mathf.Min(Vector3.Angle(dirA, dirB), 170.0f) * Mathf.Deg2Rad;
        float ratio = theta < 1e-3f ? 0.25f : Mathf.Tan(theta * 0.25f) / (2.0f * Mathf.Sin(theta * 0.5f));
        Vector3 t1 = pa + dirA * (ratio * length);
        Vector3 t2 = pb - dirB * (ratio * length);
        SetP(a * 2 + 1, t1);
        SetP(a * 2 + 3, t2);
        SetP(a * 2 + 2, (t1 + t2) * 0.5f);
        InterpolateHelper(Wrap(a + 1, count));
    }

    /// <summary>Shapes the pairs ending and starting at user point k.</summary>
    private void ReshapeAround(int k)
    {
        ShapePair(Wrap(k - 2, m_points.Count), Vector3.zero, Vector3.zero);
        ShapePair(k, Vector3.zero, Vector3.zero);
    }

    /// <summary>Gives helper h the mean normal, curvature and width of the points around it.</summary>
    private void InterpolateHelper(int h)
    {
        int count = m_points.Count;
        if (h < 0 || h >= count || !m_points[h].IsHelper || (!Loop && (h == 0 || h == count - 1)))
        {
            return;
        }

        int a = Wrap(h - 1, count);
        int b = Wrap(h + 1, count);
        m_bezier.SetNormal(h, Vector3.Slerp(m_bezier.GetNormal(a), m_bezier.GetNormal(b), 0.5f).normalized);
        m_bezier.SetCurvature(h, Mathf.Lerp(m_bezier.GetCurvature(a), m_bezier.GetCurvature(b), 0.5f));
        m_bezier.SetWidth(h, Mathf.Lerp(m_bezier.GetWidth(a), m_bezier.GetWidth(b), 0.5f));
    }

    private void InterpolateHelpersAround(int k)
    {
        InterpolateHelper(Wrap(k - 1, m_points.Count));
        InterpolateHelper(Wrap(k + 1, m_points.Count));
    }

    /// <summary>Puts helper h halfway between its two tangent points.</summary>
    private void PlaceHelper(int h)
    {
        h = Wrap(h, m_points.Count);
        if (h >= 0 && m_points[h].IsHelper && HasControlPoint(h * 2 - 1) && HasControlPoint(h * 2 + 1))
        {
            SetP(h * 2, (P(h * 2 - 1) + P(h * 2 + 1)) * 0.5f);
        }
    }

    /// <summary>Rotates both tangents of point k around it.</summary>
    private void RotateTangents(int k, Quaternion rotation)
    {
        int index = k * 2;
        Vector3 center = P(index);
        if (HasControlPoint(index - 1)) SetP(index - 1, center + rotation * (P(index - 1) - center));
        if (HasControlPoint(index + 1)) SetP(index + 1, center + rotation * (P(index + 1) - center));
    }

    /// <summary>
    /// After tangent control point tangentIndex moved: a user point k turns its other tangent to stay
    /// aligned; a helper k goes back halfway between its tangents. The helpers past them follow.
    /// </summary>
    private void AlignOppositeTangent(int k, int tangentIndex)
    {
        k = Wrap(k, m_points.Count);
        if (k < 0)
        {
            return;
        }
        if (m_points[k].IsHelper)
        {
            PlaceHelper(k);
            return;
        }

        int center = k * 2;
        int opposite = tangentIndex == Wrap(center - 1, m_bezier.ControlPointCount) ? center + 1 : center - 1;
        if (HasControlPoint(opposite))
        {
            Vector3 away = (P(center) - P(tangentIndex)).normalized;
            if (away.sqrMagnitude > 0.0f)
            {
                SetP(opposite, P(center) + away * (P(opposite) - P(center)).magnitude);
            }
            PlaceHelper(opposite > center ? k + 1 : k - 1);
        }
    }

    /// <summary>
    /// Lays a preset on the curves after point startPoint (see AppendPreset), rolled progressively up
    /// to twist degrees at its end.
    /// </summary>
    private void WritePreset(TrackEditorPreset preset, bool mirror, float scale, float twist, int startPoint)
    {
        SplineData source = Read(preset.Bezier);
        int curves = preset.Bezier.CurveCount;
        if (source.Points.Count < 2 * curves + 1 || m_points.Count < startPoint + curves + 1)
        {
            return;
        }

        Vector3 sourceDir = source.Points[1] - source.Points[0];
        if (sourceDir.sqrMagnitude < 1e-6f) sourceDir = source.Points[2] - source.Points[0];
        Quaternion toLocal = Quaternion.Inverse(Quaternion.LookRotation(sourceDir, source.Normals[0]));

        Vector3 origin = P(startPoint * 2);
        Vector3 startDir = InDir(startPoint);
        if (startDir.sqrMagnitude == 0.0f) startDir = Vector3.forward;
        Quaternion toWorld = Quaternion.LookRotation(startDir, m_bezier.GetNormal(startPoint));
        float widthRatio = source.Widths[0] > 0.0f ? m_bezier.GetWidth(startPoint) / source.Widths[0] : 1.0f;

        Vector3[] points = new Vector3[2 * curves + 1];
        for (int i = 0; i < points.Length; ++i)
        {
            Vector3 local = toLocal * (source.Points[i] - source.Points[0]);
            if (mirror) local.x = -local.x;
            points[i] = origin + toWorld * (local * scale);
        }
        for (int i = 1; i < points.Length; ++i)
        {
            SetP(startPoint * 2 + i, points[i]);
        }

        for (int j = 1; j <= curves; ++j)
        {
            Vector3 normal = toLocal * source.Normals[j];
            if (mirror) normal.x = -normal.x;
            normal = toWorld * normal;
            Vector3 dir = j < curves ? points[2 * j + 1] - points[2 * j - 1] : points[2 * j] - points[2 * j - 1];
            if (dir.sqrMagnitude > 0.0f)
            {
                normal = Quaternion.AngleAxis(twist * j / curves, dir.normalized) * normal;
            }
            m_bezier.SetNormal(startPoint + j, normal.normalized);
            m_bezier.SetCurvature(startPoint + j, source.Curvatures[j]);
            m_bezier.SetWidth(startPoint + j, source.Widths[j] * widthRatio);
        }
        RefreshAround(startPoint, startPoint + curves);
    }

    #endregion

    #region Helpers

    private bool HasTrack
    {
        get { return m_trackManager != null && m_trackManager.Track != null; }
    }

    private TrackEditorSplinePoint PointAt(int k)
    {
        return k >= 0 && k < m_points.Count ? m_points[k] as TrackEditorSplinePoint : null;
    }

    private Vector3 P(int index)
    {
        return m_bezier.GetControlPoint(index);
    }

    private void SetP(int index, Vector3 point)
    {
        m_bezier.SetControlPoint(index, point);
    }

    private bool HasControlPoint(int index)
    {
        int count = m_bezier != null ? m_bezier.ControlPointCount : 0;
        return count > 0 && (Loop || (index >= 0 && index < count));
    }

    /// <summary>Wraps k into 0..count-1 on a loop; -1 when out of range on an open spline.</summary>
    private int Wrap(int k, int count)
    {
        if (count <= 0)
        {
            return -1;
        }
        if (Loop)
        {
            return ((k % count) + count) % count;
        }
        return k >= 0 && k < count ? k : -1;
    }

    private static bool HasIn(Bezier bezier, int count, int k)
    {
        return count > 1 && (bezier.Loop || k > 0);
    }

    private static bool HasOut(Bezier bezier, int count, int k)
    {
        return count > 1 && (bezier.Loop || k < count - 1);
    }

    /// <summary>
    /// Heading at point k from its incoming tangent (incoming) or its outgoing one, falling back on the
    /// other when that one has no length; zero when neither has.
    /// </summary>
    private static Vector3 Dir(Bezier bezier, int count, int k, bool incoming)
    {
        Vector3 center = bezier.GetControlPoint(k * 2);
        Vector3 fromIn = HasIn(bezier, count, k) ? center - bezier.GetControlPoint(k * 2 - 1) : Vector3.zero;
        Vector3 fromOut = HasOut(bezier, count, k) ? bezier.GetControlPoint(k * 2 + 1) - center : Vector3.zero;
        Vector3 dir = incoming ? (fromIn.sqrMagnitude > 1e-8f ? fromIn : fromOut) : (fromOut.sqrMagnitude > 1e-8f ? fromOut : fromIn);
        return dir.normalized;
    }

    private Vector3 InDir(int k)
    {
        return Dir(m_bezier, m_points.Count, k, true);
    }

    private Vector3 OutDir(int k)
    {
        return Dir(m_bezier, m_points.Count, k, false);
    }

    private Vector3 DirOrForward(int k)
    {
        Vector3 dir = HasOut(m_bezier, m_points.Count, k) ? OutDir(k) : InDir(k);
        return dir.sqrMagnitude > 0.0f ? dir : Vector3.forward;
    }

    private Bezier CreateBezier(string objectName)
    {
        GameObject bezierObject = new GameObject(objectName);
        bezierObject.transform.parent = transform;
        bezierObject.transform.position = Vector3.zero;
        bezierObject.transform.rotation = Quaternion.identity;
        Bezier bezier = bezierObject.AddComponent<QuadraticBezier>();
        Write(bezier, new SplineData());
        return bezier;
    }

    private TrackEditorSplinePoint CreatePoint(bool isHelper)
    {
        GameObject pointObject = new GameObject();
        pointObject.layer = m_selectablesLayer;
        pointObject.transform.parent = transform;
        pointObject.AddComponent<BoxCollider>().size = Vector3.one * m_pointColliderSize;
        TrackEditorSplinePoint point = pointObject.AddComponent<TrackEditorSplinePoint>();
        point.Spline = this;
        point.SetHelper(isHelper);
        return point;
    }

    private TrackEditorSplineSection CreateSection()
    {
        GameObject sectionObject = new GameObject("SplineSection");
        sectionObject.layer = m_selectablesLayer;
        sectionObject.transform.parent = transform;
        sectionObject.transform.position = Vector3.zero;
        sectionObject.transform.rotation = Quaternion.identity;
        sectionObject.AddComponent<MeshCollider>();
        TrackEditorSplineSection section = sectionObject.AddComponent<TrackEditorSplineSection>();
        section.Spline = this;
        return section;
    }

    private static void DestroySelectable(TrackEditorSelectable selectable)
    {
        if (selectable != null)
        {
            selectable.IsRemoved = true;
            Destroy(selectable.gameObject);
        }
    }

    private static void DestroyAll(List<TrackEditorSelectable> selectables)
    {
        foreach (TrackEditorSelectable selectable in selectables)
        {
            DestroySelectable(selectable);
        }
        selectables.Clear();
    }

    /// <summary>Numbers points and sections by position and links neighbours and section ends.</summary>
    private void RelinkAll()
    {
        int count = m_points.Count;
        for (int k = 0; k < count; ++k)
        {
            m_points[k].Index = k;
            m_points[k].IsBackground = false;
            m_points[k].LeftNeighbour = Wrap(k - 1, count) >= 0 ? m_points[Wrap(k - 1, count)] : null;
            m_points[k].RightNeighbour = Wrap(k + 1, count) >= 0 ? m_points[Wrap(k + 1, count)] : null;
        }
        int sectionCount = m_sections.Count;
        for (int s = 0; s < sectionCount; ++s)
        {
            TrackEditorSplineSection section = m_sections[s] as TrackEditorSplineSection;
            section.Index = s;
            section.IsBackground = false;
            section.LeftNeighbour = Wrap(s - 1, sectionCount) >= 0 ? m_sections[Wrap(s - 1, sectionCount)] : null;
            section.RightNeighbour = Wrap(s + 1, sectionCount) >= 0 ? m_sections[Wrap(s + 1, sectionCount)] : null;
            section.FirstPoint = m_points[s];
            section.LastPoint = m_points[(s + 1) % count];
        }
    }

    private void SwapBeziersAndSelectables()
    {
        Bezier bezier = m_bezier;
        m_bezier = m_backgroundBezier;
        m_backgroundBezier = bezier;

        List<TrackEditorSelectable> points = m_points;
        List<TrackEditorSelectable> sections = m_sections;
        m_points = m_backgroundPoints;
        m_sections = m_backgroundSections;
        m_backgroundPoints = points;
        m_backgroundSections = sections;

        m_backgroundSelectables.Clear();
        m_backgroundSelectables.AddRange(m_backgroundPoints);
        m_backgroundSelectables.AddRange(m_backgroundSections);
        foreach (TrackEditorSelectable selectable in m_backgroundSelectables)
        {
            selectable.IsBackground = true;
        }
        RelinkAll();
    }

    private void UpdatePointTransform(int k)
    {
        Transform pointTransform = m_points[k].transform;
        pointTransform.position = m_bezier.transform.TransformPoint(P(k * 2));
        Vector3 dir = DirOrForward(k);
        Vector3 normal = m_bezier.GetNormal(k);
        if (Vector3.Cross(dir, normal).sqrMagnitude > 1e-6f)
        {
            pointTransform.rotation = Quaternion.LookRotation(dir, normal);
        }
    }

    /// <summary>
    /// Places points first-2 .. last+2 and refreshes sections first-2 .. last+1 (the pairs around).
    /// </summary>
    private void RefreshAround(int first, int last, bool prioritize = false)
    {
        int count = m_points.Count;
        for (int i = first - 2; i <= last + 2 && i - first < count; ++i)
        {
            int k = Wrap(i, count);
            if (k >= 0)
            {
                UpdatePointTransform(k);
            }
        }
        for (int i = first - 2; i <= last + 1 && i - first < m_sections.Count; ++i)
        {
            int s = Wrap(i, m_sections.Count);
            if (s >= 0)
            {
                (m_sections[s] as TrackEditorSplineSection).RefreshRenderPoints(prioritize, false, false, false);
            }
        }
    }

    private void TrackInsert(int section)
    {
        if (HasTrack)
        {
            m_trackManager.InsertTrackSection(section, m_previewMaterial);
        }
    }

    private void TrackRemove(int section)
    {
        if (HasTrack)
        {
            m_trackManager.RemoveTrackSection(section);
        }
    }

    /// <summary>Closes or opens the chain of track sections to match Loop.</summary>
    private void RelinkTrackEnds()
    {
        int count = m_sections.Count;
        if (HasTrack && count > 0)
        {
            m_trackManager.SetPreviousSection(0, -1);
            m_trackManager.SetNextSection(count - 1, count);
            RequestPreview(0, false);
            RequestPreview(count - 1, false);
        }
    }

    /// <summary>
    /// Destroys the track's sections except the frozen background ones and empties its section list.
    /// </summary>
    private void DestroyTrackSections()
    {
        foreach (TrackSection section in m_trackManager.Track.GetComponentsInChildren<TrackSection>(true))
        {
            if (!m_backgroundTrackSections.Contains(section))
            {
                Destroy(section.gameObject);
            }
        }
        m_trackManager.RefreshSpline(m_bezier, false);
        foreach (TrackEditorSelectable section in m_sections)
        {
            (section as TrackEditorSplineSection).InvalidatePreview();
        }
    }

    private void RegisterModifierSaveData()
    {
        if (!HasTrack)
        {
            return;
        }

        SyncEditorPreviews();
        m_trackManager.ClearModifierSaveData();
        foreach (TrackEditorSelectable selectable in m_sections)
        {
            TrackEditorSplineSection section = selectable as TrackEditorSplineSection;
            if (section.HasModifiers)
            {
                m_trackManager.RegisterModifierSaveData(section.SectionIndex, section.BuildModifierSaveData());
            }
        }
    }

    /// <summary>Takes the modifiers off sections first .. first+count-1 (wrapping), keeping their distance.</summary>
    private List<TrackEditorTrackModifier> DetachModifiers(int first, int count)
    {
        List<TrackEditorTrackModifier> modifiers = new List<TrackEditorTrackModifier>();
        for (int i = first; i < first + count; ++i)
        {
            int s = Wrap(i, m_sections.Count);
            if (s < 0)
            {
                continue;
            }
            foreach (TrackEditorTrackModifier modifier in (m_sections[s] as TrackEditorSplineSection).GetModifiers())
            {
                modifier.DetachFromTrack(true);
                modifiers.Add(modifier);
            }
        }
        return modifiers;
    }

    /// <summary>Bakes detached modifiers on the section now at their distance (destroyed if none).</summary>
    private void ReattachModifiers(List<TrackEditorTrackModifier> modifiers)
    {
        foreach (TrackEditorTrackModifier modifier in modifiers)
        {
            if (!modifier.ReattachToTrack())
            {
                Destroy(modifier.gameObject);
            }
        }
    }

    #endregion

    #region Spline data

    private static SplineData Read(Bezier bezier)
    {
        Bezier.BezierSaveData saveData = new Bezier.BezierSaveData();
        bezier.BuildSaveData(ref saveData);
        SplineData data = new SplineData();
        if (saveData.m_points != null)
        {
            data.Points.AddRange(saveData.m_points);
            data.Normals.AddRange(saveData.m_normals);
            data.Curvatures.AddRange(saveData.m_curvatures);
            data.Widths.AddRange(saveData.m_widths);
            data.Modes.AddRange(saveData.m_modes);
        }
        data.Loop = saveData.m_loop && data.Points.Count > 0;
        return data;
    }

    private static void Write(Bezier bezier, SplineData data)
    {
        Bezier.BezierSaveData saveData = new Bezier.BezierSaveData();
        saveData.m_points = data.Points.ToArray();
        saveData.m_normals = data.Normals.ToArray();
        saveData.m_curvatures = data.Curvatures.ToArray();
        saveData.m_widths = data.Widths.ToArray();
        saveData.m_modes = data.Modes.ToArray();
        saveData.m_loop = data.Loop;
        bezier.SetFromSaveData(saveData);
    }

    private static void AddEntry(SplineData data, int index, Vector3 normal, float curvature, float width)
    {
        data.Normals.Insert(index, normal);
        data.Curvatures.Insert(index, curvature);
        data.Widths.Insert(index, width);
        data.Modes.Insert(index, Bezier.ControlPointMode.Aligned);
    }

    private static void RemoveEntry(SplineData data, int index)
    {
        data.Normals.RemoveAt(index);
        data.Curvatures.RemoveAt(index);
        data.Widths.RemoveAt(index);
        data.Modes.RemoveAt(index);
    }

    private static void AppendEntries(SplineData target, SplineData source, int first, int count)
    {
        target.Normals.AddRange(source.Normals.GetRange(first, count));
        target.Curvatures.AddRange(source.Curvatures.GetRange(first, count));
        target.Widths.AddRange(source.Widths.GetRange(first, count));
        target.Modes.AddRange(source.Modes.GetRange(first, count));
    }

    /// <summary>
    /// Control points first..last of source (on-curve ends; last below first wraps over the start of a
    /// loop) as an open spline.
    /// </summary>
    private static SplineData ExtractRange(SplineData source, ref int first, int last)
    {
        int count = source.Points.Count;
        first = Mathf.Clamp(first - first % 2, 0, count - 1);
        last = Mathf.Clamp(last + last % 2, 0, count - 1);

        SplineData data = new SplineData();
        if (last >= first)
        {
            data.Points.AddRange(source.Points.GetRange(first, last - first + 1));
            AppendEntries(data, source, first / 2, last / 2 - first / 2 + 1);
        }
        else
        {
            data.Points.AddRange(source.Points.GetRange(first, count - first));
            data.Points.AddRange(source.Points.GetRange(0, last + 1));
            AppendEntries(data, source, first / 2, source.Normals.Count - first / 2);
            AppendEntries(data, source, 0, last / 2 + 1);
        }
        return data;
    }

    #endregion
}
