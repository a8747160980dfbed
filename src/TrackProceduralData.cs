using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Physics description of a generated track: one entry per spline sample, in section order, each
/// with its transversal profile from the left edge (Centers[0]) to the right edge (Centers[1]),
/// straight, or an arc around CurvatureCenter when CurvatureAngle is not 0; plus the border of each
/// section side. Queries interpolate between samples by spline time (0..1 over the whole spline) or
/// by distance along the centre line (0..TrackLength). A transversal ratio is 0 on the left edge,
/// 0.5 on the centre and 1 on the right edge. When the last sample lies within two sample steps of
/// the first, the track is closed: times and distances wrap around (distance -1 is TrackLength - 1);
/// otherwise they are clamped to the ends, and the open end is extended along the last direction up
/// to time 1.
/// </summary>
public class TrackProceduralData
{
    /// <summary>
    /// Result of a query: a point of the track profile and the track frame there.
    /// </summary>
    public class TrackData
    {
        /// <summary>Point of the profile at TransversalRatio (the projection of the query point).</summary>
        public Vector3 TrackProjection;
        /// <summary>Track direction of travel.</summary>
        public Vector3 TrackDirection;
        /// <summary>Surface normal at TrackProjection (turned along the arc on curved profiles).</summary>
        public Vector3 TrackNormal;
        /// <summary>Centre-line sample position.</summary>
        public Vector3 CenterPosition;
        /// <summary>Centre-line direction.</summary>
        public Vector3 CenterDirection;
        /// <summary>Edge point of the side nearest TrackProjection (left below ratio 0.5).</summary>
        public Vector3 ClosestBorderProjection;
        /// <summary>Border of that side, null when the section has none there.</summary>
        public BorderData ClosestBorder;
        /// <summary>Global spline time, 0..1.</summary>
        public float Time;
        /// <summary>Distance along the centre line from the start.</summary>
        public float Distance;
        /// <summary>0 left edge, 1 right edge; beyond that range outside the track.</summary>
        public float TransversalRatio;
        /// <summary>Half angle of the curved profile in degrees, 0 when flat.</summary>
        public float CurvatureAngle;
        /// <summary>Index of the sample just before the point.</summary>
        public int SampleIndex;
        /// <summary>Section of that sample.</summary>
        public int SectionIndex;
    }

    /// <summary>
    /// One sample as given to AddData, with its running distance from the first sample.
    /// </summary>
    public class DataEntry
    {
        /// <summary>Section the sample belongs to.</summary>
        public int Section;
        /// <summary>Global spline time.</summary>
        public float Time;
        /// <summary>Track width.</summary>
        public float Width;
        /// <summary>Direction of travel.</summary>
        public Vector3 Direction;
        /// <summary>Centre-line position.</summary>
        public Vector3 Position;
        /// <summary>Left and right edge points.</summary>
        public Vector3[] Centers;
        /// <summary>Track normal at the centre.</summary>
        public Vector3 Normal;
        /// <summary>Half angle of the curved profile in degrees, 0 when flat.</summary>
        public float CurvatureAngle;
        /// <summary>Centre of the curved profile.</summary>
        public Vector3 CurvatureCenter;
        /// <summary>Distance along the centre line from the first sample.</summary>
        public float Distance;
    }

    /// <summary>
    /// Border of one side of a section.
    /// </summary>
    public class BorderData
    {
        /// <summary>Id of the border object.</summary>
        public int Id;
        /// <summary>Share of the speed lost on contact.</summary>
        public float Friction;
    }

    /// <summary>Samples in order of addition.</summary>
    public List<DataEntry> m_data = new List<DataEntry>();

    private Dictionary<int, BorderData> m_borders = new Dictionary<int, BorderData>();
    private float m_samplingRatio;
    private bool m_dirty = true;
    private bool m_closed;
    private DataEntry m_end;

    /// <summary>
    /// Interpolated sample between entries Index and Index + 1.
    /// </summary>
    private struct Frame
    {
        public int Index;
        public int Section;
        public float Time;
        public float Distance;
        public float CurvatureAngle;
        public Vector3 Position;
        public Vector3 Direction;
        public Vector3 Normal;
        public Vector3 Left;
        public Vector3 Right;
        public Vector3 CurvatureCenter;
    }

    /// <summary>
    /// Length of the centre line, the closing segment included on a closed track.
    /// </summary>
    public float TrackLength
    {
        get
        {
            Prepare();
            return m_end != null ? m_end.Distance : 0f;
        }
    }

    /// <summary>
    /// Fraction of the track width covered by one transversal subdivision; sets the column width
    /// of the area query.
    /// </summary>
    public float TrackSamplingRatio
    {
        set { m_samplingRatio = value; }
    }

    /// <summary>
    /// Removes every sample and border.
    /// </summary>
    public void Clear()
    {
        m_data.Clear();
        m_borders.Clear();
        m_dirty = true;
    }

    /// <summary>
    /// Makes room for count more samples.
    /// </summary>
    public void EnsureDataCapacity(int count)
    {
        if (m_data.Capacity < m_data.Count + count)
        {
            m_data.Capacity = m_data.Count + count;
        }
    }

    /// <summary>
    /// Appends a sample after the previous one; centers (left and right edge) is copied.
    /// </summary>
    public void AddData(int section, float time, float width, Vector3 direction, Vector3 position, Vector3[] centers, Vector3 normal, float curvatureAngle, Vector3 curvatureCenter)
    {
        DataEntry previous = m_data.Count > 0 ? m_data[m_data.Count - 1] : null;
        m_data.Add(new DataEntry
        {
            Section = section,
            Time = time,
            Width = width,
            Direction = direction,
            Position = position,
            Centers = new Vector3[] { centers[0], centers[1] },
            Normal = normal,
            CurvatureAngle = curvatureAngle,
            CurvatureCenter = curvatureCenter,
            Distance = previous != null ? previous.Distance + Vector3.Distance(previous.Position, position) : 0f
        });
        m_dirty = true;
    }

    /// <summary>
    /// Records the border of one side of a section.
    /// </summary>
    public void SetBorderData(int section, TrackSectionMesh.ETrackSide side, BorderData border)
    {
        m_borders[section * 3 + (int)side] = border;
    }

    /// <summary>
    /// Projects pos on the transversal profile at spline time t. With clampToTrack the projection
    /// stops at the edges; otherwise the ratio leaves 0..1 when pos is outside the track.
    /// </summary>
    public void GetData(float t, Vector3 pos, bool clampToTrack, ref TrackData data)
    {
        if (!Prepare())
        {
            return;
        }

        Frame frame = FrameAtTime(t);
        float ratio = ProfileRatio(ref frame, pos);
        Fill(ref frame, clampToTrack ? Mathf.Clamp01(ratio) : ratio, ref data);
    }

    /// <summary>
    /// Point at distance along the track and at the given transversal ratio.
    /// </summary>
    public void GetData(float distance, float transversalRatio, ref TrackData data)
    {
        if (!Prepare())
        {
            return;
        }

        Frame frame = FrameAtDistance(distance);
        Fill(ref frame, transversalRatio, ref data);
    }

    /// <summary>
    /// Grid of points covering an area of areaWidth by areaLength centred on (distance,
    /// centreRatio): numLongitudinal + 1 rows from back to front, each of numTransversal + 1 points
    /// from left to right. Rows are about one sample apart, columns one sampling ratio of the
    /// width apart; ratios are kept on the track.
    /// </summary>
    public void GetData(float distance, float centreRatio, float areaWidth, float areaLength, ref List<TrackData> data, ref int numLongitudinal, ref int numTransversal)
    {
        data.Clear();
        numLongitudinal = 0;
        numTransversal = 0;
        if (!Prepare() || m_data.Count < 2)
        {
            return;
        }

        Frame centre = FrameAtDistance(distance);
        float step = EntryAt(centre.Index + 1).Distance - EntryAt(centre.Index).Distance;
        float column = ProfileLength(ref centre) * m_samplingRatio;
        numLongitudinal = step > 0f ? Mathf.Max(1, Mathf.RoundToInt(areaLength / step)) : 1;
        numTransversal = column > 0f ? Mathf.Max(1, Mathf.RoundToInt(areaWidth / column)) : 1;

        for (int l = 0; l <= numLongitudinal; ++l)
        {
            Frame frame = FrameAtDistance(distance + areaLength * ((float)l / numLongitudinal - 0.5f));
            float length = ProfileLength(ref frame);
            float halfRatio = length > 0f ? areaWidth * 0.5f / length : 0f;
            for (int k = 0; k <= numTransversal; ++k)
            {
                TrackData point = new TrackData();
                Fill(ref frame, Mathf.Clamp01(centreRatio + halfRatio * (2f * k / numTransversal - 1f)), ref point);
                data.Add(point);
            }
        }
    }

    /// <summary>
    /// Point indexOffset samples after (before if negative) the sample of inData, at the given
    /// transversal ratio.
    /// </summary>
    public void GetOffsetData(TrackData inData, int indexOffset, float transversalRatio, ref TrackData outData)
    {
        if (!Prepare())
        {
            return;
        }

        int count = m_data.Count;
        int index = inData.SampleIndex + indexOffset;
        index = m_closed ? ((index % count) + count) % count : Mathf.Clamp(index, 0, count - 1);
        Frame frame = FrameAt(index, 0f);
        Fill(ref frame, transversalRatio, ref outData);
    }

    /// <summary>
    /// Centre of the track at spline time t.
    /// </summary>
    public void GetCenterData_Time(float t, ref TrackData data)
    {
        if (Prepare())
        {
            Frame frame = FrameAtTime(t);
            Fill(ref frame, 0.5f, ref data);
        }
    }

    /// <summary>
    /// Centre of the track at a distance along it.
    /// </summary>
    public void GetCenterData_Distance(float distance, ref TrackData data)
    {
        if (Prepare())
        {
            Frame frame = FrameAtDistance(distance);
            Fill(ref frame, 0.5f, ref data);
        }
    }

    /// <summary>
    /// Edge of the given side at spline time t (TrackProjection and ClosestBorderProjection).
    /// </summary>
    public void GetBorderData_Time(float t, TrackSectionMesh.ETrackSide side, ref TrackData data)
    {
        if (Prepare())
        {
            Frame frame = FrameAtTime(t);
            Fill(ref frame, SideRatio(side), ref data);
        }
    }

    /// <summary>
    /// Edge of the given side at a distance along the track.
    /// </summary>
    public void GetBorderData_Distance(float distance, TrackSectionMesh.ETrackSide side, ref TrackData data)
    {
        if (Prepare())
        {
            Frame frame = FrameAtDistance(distance);
            Fill(ref frame, SideRatio(side), ref data);
        }
    }

    /// <summary>
    /// Distance along the centre line at spline time t.
    /// </summary>
    public float GetDistanceAtTime(float t)
    {
        return Prepare() ? FrameAtTime(t).Distance : 0f;
    }

    // -------------------------------------------------------------

    /// <summary>
    /// After samples were added, decides whether the track is closed and builds the end entry
    /// (the first sample one lap later, or the last one extended to time 1). False when empty.
    /// </summary>
    private bool Prepare()
    {
        if (m_dirty)
        {
            m_dirty = false;
            m_end = null;
            int count = m_data.Count;
            if (count > 0)
            {
                DataEntry first = m_data[0];
                DataEntry last = m_data[count - 1];
                float maxStep = 0f;
                for (int i = 1; i < count; ++i)
                {
                    maxStep = Mathf.Max(maxStep, m_data[i].Distance - m_data[i - 1].Distance);
                }

                float gap = Vector3.Distance(first.Position, last.Position);
                m_closed = count > 2 && gap <= 2f * maxStep;
                if (m_closed)
                {
                    m_end = CopyEntry(first, first.Time + 1f, last.Distance + gap, Vector3.zero);
                }
                else
                {
                    DataEntry previous = count > 1 ? m_data[count - 2] : last;
                    float timeStep = last.Time - previous.Time;
                    float extra = timeStep > 0f && last.Time < 1f ? (1f - last.Time) * (last.Distance - previous.Distance) / timeStep : 0f;
                    m_end = CopyEntry(last, Mathf.Max(1f, last.Time), last.Distance + extra, last.Direction.normalized * extra);
                }
            }
        }
        return m_end != null;
    }

    private static DataEntry CopyEntry(DataEntry source, float time, float distance, Vector3 offset)
    {
        return new DataEntry
        {
            Section = source.Section,
            Time = time,
            Width = source.Width,
            Direction = source.Direction,
            Position = source.Position + offset,
            Centers = new Vector3[] { source.Centers[0] + offset, source.Centers[1] + offset },
            Normal = source.Normal,
            CurvatureAngle = source.CurvatureAngle,
            CurvatureCenter = source.CurvatureCenter + offset,
            Distance = distance
        };
    }

    /// <summary>
    /// Entry i, where i == count is the end entry.
    /// </summary>
    private DataEntry EntryAt(int index)
    {
        return index < m_data.Count ? m_data[index] : m_end;
    }

    /// <summary>
    /// Index of the last entry whose time (or distance) is at most value, in 0..count-1.
    /// </summary>
    private int Search(float value, bool byTime)
    {
        int low = 0;
        int high = m_data.Count - 1;
        while (low < high)
        {
            int middle = (low + high + 1) / 2;
            if ((byTime ? m_data[middle].Time : m_data[middle].Distance) <= value)
            {
                low = middle;
            }
            else
            {
                high = middle - 1;
            }
        }
        return low;
    }

    private Frame FrameAtTime(float t)
    {
        float startTime = m_data[0].Time;
        if (m_closed)
        {
            t -= Mathf.Floor(t - startTime);
        }
        else
        {
            t = Mathf.Clamp(t, startTime, m_end.Time);
        }

        int index = Search(t, true);
        float span = EntryAt(index + 1).Time - m_data[index].Time;
        return FrameAt(index, span > 0f ? Mathf.Clamp01((t - m_data[index].Time) / span) : 0f);
    }

    private Frame FrameAtDistance(float distance)
    {
        float length = m_end.Distance;
        if (m_closed && length > 0f)
        {
            distance -= Mathf.Floor(distance / length) * length;
        }
        else
        {
            distance = Mathf.Clamp(distance, 0f, length);
        }

        int index = Search(distance, false);
        float span = EntryAt(index + 1).Distance - m_data[index].Distance;
        return FrameAt(index, span > 0f ? Mathf.Clamp01((distance - m_data[index].Distance) / span) : 0f);
    }

    /// <summary>
    /// Sample at fraction f between entry index and the next one. The curvature (angle and centre)
    /// is taken from the nearer entry, its centre moved with the interpolated position.
    /// </summary>
    private Frame FrameAt(int index, float f)
    {
        DataEntry a = EntryAt(index);
        DataEntry b = EntryAt(index + 1);
        DataEntry nearest = f < 0.5f ? a : b;

        Frame frame = new Frame();
        frame.Index = index;
        frame.Section = a.Section;
        frame.Time = a.Time + (b.Time - a.Time) * f;
        if (m_closed)
        {
            frame.Time -= Mathf.Floor(frame.Time);
        }
        frame.Distance = a.Distance + (b.Distance - a.Distance) * f;
        frame.Position = Vector3.Lerp(a.Position, b.Position, f);
        frame.Direction = Vector3.Lerp(a.Direction, b.Direction, f).normalized;
        if (frame.Direction.sqrMagnitude == 0f)
        {
            frame.Direction = a.Direction.normalized;
        }
        frame.Normal = Vector3.Lerp(a.Normal, b.Normal, f).normalized;
        frame.Left = Vector3.Lerp(a.Centers[0], b.Centers[0], f);
        frame.Right = Vector3.Lerp(a.Centers[1], b.Centers[1], f);
        frame.CurvatureAngle = nearest.CurvatureAngle;
        frame.CurvatureCenter = nearest.CurvatureCenter + (frame.Position - nearest.Position);
        return frame;
    }

    /// <summary>
    /// Profile point at a transversal ratio (extrapolated outside 0..1) and its surface normal.
    /// </summary>
    private static Vector3 ProfilePoint(ref Frame frame, float ratio, out Vector3 normal)
    {
        if (frame.CurvatureAngle == 0f)
        {
            normal = frame.Normal;
            return frame.Left + (frame.Right - frame.Left) * ratio;
        }

        // The right edge is the left one turned by twice the curvature angle around the direction.
        Vector3 point = frame.CurvatureCenter + Quaternion.AngleAxis(2f * frame.CurvatureAngle * ratio, frame.Direction) * (frame.Left - frame.CurvatureCenter);
        // The centre lies above a positive (concave) profile and below a negative one.
        normal = (frame.CurvatureCenter - point).normalized * Mathf.Sign(frame.CurvatureAngle);
        return point;
    }

    /// <summary>
    /// Transversal ratio of the profile point closest to pos.
    /// </summary>
    private static float ProfileRatio(ref Frame frame, Vector3 pos)
    {
        if (frame.CurvatureAngle == 0f)
        {
            Vector3 span = frame.Right - frame.Left;
            float sqrLength = span.sqrMagnitude;
            return sqrLength > 0f ? Vector3.Dot(pos - frame.Left, span) / sqrLength : 0.5f;
        }

        // Signed angle around the direction, measured from the middle of the arc.
        Vector3 middle = Quaternion.AngleAxis(frame.CurvatureAngle, frame.Direction) * (frame.Left - frame.CurvatureCenter);
        Vector3 toPos = Vector3.ProjectOnPlane(pos - frame.CurvatureCenter, frame.Direction);
        float angle = Mathf.Atan2(Vector3.Dot(Vector3.Cross(middle, toPos), frame.Direction), Vector3.Dot(middle, toPos)) * Mathf.Rad2Deg;
        return 0.5f + angle / (2f * frame.CurvatureAngle);
    }

    /// <summary>
    /// Length across the profile from edge to edge (arc length when curved).
    /// </summary>
    private static float ProfileLength(ref Frame frame)
    {
        if (frame.CurvatureAngle == 0f)
        {
            return Vector3.Distance(frame.Left, frame.Right);
        }
        return Vector3.Distance(frame.Left, frame.CurvatureCenter) * Mathf.Abs(2f * frame.CurvatureAngle * Mathf.Deg2Rad);
    }

    private static float SideRatio(TrackSectionMesh.ETrackSide side)
    {
        return side == TrackSectionMesh.ETrackSide.Right ? 1f : (side == TrackSectionMesh.ETrackSide.Left ? 0f : 0.5f);
    }

    private void Fill(ref Frame frame, float ratio, ref TrackData data)
    {
        if (data == null)
        {
            data = new TrackData();
        }

        Vector3 normal;
        bool right = ratio >= 0.5f;
        data.TrackProjection = ProfilePoint(ref frame, ratio, out normal);
        data.TrackNormal = normal;
        data.TrackDirection = frame.Direction;
        data.CenterPosition = frame.Position;
        data.CenterDirection = frame.Direction;
        data.ClosestBorderProjection = ProfilePoint(ref frame, right ? 1f : 0f, out normal);
        BorderData border;
        m_borders.TryGetValue(frame.Section * 3 + (int)(right ? TrackSectionMesh.ETrackSide.Right : TrackSectionMesh.ETrackSide.Left), out border);
        data.ClosestBorder = border;
        data.Time = frame.Time;
        data.Distance = frame.Distance;
        data.TransversalRatio = ratio;
        data.CurvatureAngle = frame.CurvatureAngle;
        data.SampleIndex = frame.Index;
        data.SectionIndex = frame.Section;
    }
}
