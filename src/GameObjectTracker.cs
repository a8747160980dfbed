using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows the registered objects along the track of TrackManager. Each physics step it projects
/// every object on the track, keeps it inside the borders (pushed back and told through
/// OnBorderCollide), separates overlapping objects (OnObjectCollide), tells ships when they cross
/// the start or finish line and applies the track modifiers (boost pads) under them. Ships in Init
/// or Ready are projected only.
/// </summary>
public class GameObjectTracker : MonoBehaviour
{
    /// <summary>
    /// An object the tracker follows: a sphere of GetRadius around its GameObject's position.
    /// </summary>
    public interface ITrackingObject
    {
        /// <summary>The object followed.</summary>
        GameObject GetGameObject();
        /// <summary>Radius of its contact sphere.</summary>
        float GetRadius();
        /// <summary>Contact with a track border; the normal points back into the track.</summary>
        void OnBorderCollide(int colliderId, Vector3 contactPoint, Vector3 contactNormal, ECollisionState collisionState, float friction);
        /// <summary>Contact with another tracked object (its id and velocity); the normal points towards this one.</summary>
        void OnObjectCollide(int colliderId, Vector3 contactPoint, Vector3 contactNormal, Vector3 contactVelocity, ECollisionState collisionState, float friction);
    }

    /// <summary>
    /// Phase of a contact: first step, following steps, first step without it.
    /// </summary>
    public enum ECollisionState
    {
        Enter,
        Stay,
        Exit
    }

    private class Entry
    {
        public ITrackingObject Object;
        public GameObject GameObject;
        public TrackProceduralData.TrackData Data = new TrackProceduralData.TrackData();
        public TrackProceduralData.TrackData OffsetData = new TrackProceduralData.TrackData();
        public bool Tracked;
        public bool Active;
        public int Curve;
        public float Distance;
        public Vector3 LastPosition;
        public Vector3 Velocity;
        public bool BorderContact;
        public int BorderId;
        public float BorderFriction;
        public Vector3 BorderPoint;
        public Vector3 BorderNormal;
        public List<int> Contacts = new List<int>();
    }

    /// <summary>
    /// Friction passed with object contacts (share of the other object's velocity taken).
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    private float m_objectFriction = 0.5f;

    /// <summary>
    /// A contact lasts while the gap stays under this, so sliding along a wall is one contact.
    /// </summary>
    [SerializeField]
    private float m_contactSlop = 0.05f;

    // Open tracks have their start line this far along the first section (Track.SpawnExtremityLines).
    private const float m_openTrackStartDistance = 10f;
    // A line crossing counts only if the move along the track is within the ship's speed plus this;
    // larger jumps are placements.
    private const float m_crossingTolerance = 0.5f;
    // Transversal step used to find the inward direction at a border.
    private const float m_borderProbeRatio = 0.05f;

    private List<Entry> m_entries = new List<Entry>();
    private TrackProceduralData.TrackData m_probe = new TrackProceduralData.TrackData();

    /// <summary>
    /// Track the objects are followed on.
    /// </summary>
    public TrackManager TrackManager { private get; set; }

    /// <summary>
    /// Starts following an object; registering it again does nothing.
    /// </summary>
    public void RegisterTrackingObject(ITrackingObject trackingObject)
    {
        if (trackingObject != null && Find(trackingObject.GetGameObject()) == null)
        {
            GameObject owner = trackingObject.GetGameObject();
            m_entries.Add(new Entry { Object = trackingObject, GameObject = owner, LastPosition = owner.transform.position });
        }
    }

    /// <summary>
    /// Projection of the object on the track from the last physics step. False (and an empty
    /// result) when the object is not tracked yet.
    /// </summary>
    public bool GetTrackingData(GameObject trackedObject, out TrackProceduralData.TrackData trackData)
    {
        Entry entry = Find(trackedObject);
        if (entry == null || !entry.Tracked)
        {
            trackData = new TrackProceduralData.TrackData();
            return false;
        }

        trackData = entry.Data;
        return true;
    }

    /// <summary>
    /// Track point indexOffset samples ahead of the object, at the given transversal ratio (0 left
    /// edge, 0.5 centre, 1 right edge).
    /// </summary>
    public bool GetOffsetTrackingData(GameObject trackedObject, int indexOffset, float transversalRatio, out TrackProceduralData.TrackData trackData)
    {
        Entry entry = Find(trackedObject);
        if (entry == null || !entry.Tracked || TrackManager == null || TrackManager.Track == null)
        {
            trackData = new TrackProceduralData.TrackData();
            return false;
        }

        TrackManager.Track.GetOffsetProceduralData(entry.Data, indexOffset, transversalRatio, ref entry.OffsetData);
        trackData = entry.OffsetData;
        return true;
    }

    /// <summary>
    /// Share of the track length covered by the object, 0..1 (0 when not tracked).
    /// </summary>
    public float GetCompletion(GameObject trackedObject)
    {
        Entry entry = Find(trackedObject);
        if (entry == null || !entry.Tracked || TrackManager == null)
        {
            return 0f;
        }

        float length = TrackManager.TrackLength;
        float distance = TrackManager.TrackSpline.Loop ? entry.Distance - Mathf.Floor(entry.Distance / length) * length : entry.Distance;
        return length > 0f ? Mathf.Clamp01(distance / length) : 0f;
    }

    // -------------------------------------------------------------

    private void FixedUpdate()
    {
        if (TrackManager == null || TrackManager.Track == null || TrackManager.TrackSpline == null || TrackManager.TrackLength <= 0f)
        {
            return;
        }

        m_entries.RemoveAll(entry => entry.GameObject == null);

        for (int i = 0; i < m_entries.Count; ++i)
        {
            UpdateTracking(m_entries[i]);
        }

        // Mark and sweep of the modifiers: ships still on a pad are marked again by Apply.
        TrackManager.InvalidateModifiersTracking();
        for (int i = 0; i < m_entries.Count; ++i)
        {
            Entry entry = m_entries[i];
            if (entry.Active)
            {
                UpdateBorderContact(entry);

                ShipBehavior ship = entry.Object as ShipBehavior;
                if (ship != null)
                {
                    TrackManager.ApplyTrackModifiers(entry.Data, ship, entry.Data.SectionIndex);
                }
            }
        }
        TrackManager.CleanupModifiersTracking();

        UpdateObjectContacts();

        for (int i = 0; i < m_entries.Count; ++i)
        {
            m_entries[i].LastPosition = m_entries[i].GameObject.transform.position;
        }
    }

    private Entry Find(GameObject trackedObject)
    {
        for (int i = 0; i < m_entries.Count; ++i)
        {
            if (m_entries[i].GameObject == trackedObject)
            {
                return m_entries[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Ships take part in contacts and line crossings from Racing on; other objects always do.
    /// </summary>
    private static bool IsActive(ITrackingObject trackingObject)
    {
        ShipBehavior ship = trackingObject as ShipBehavior;
        return ship == null || ship.IsState(ShipBehavior.EShipState.Racing) || ship.IsState(ShipBehavior.EShipState.Finished) || ship.IsState(ShipBehavior.EShipState.Crashing) || ship.IsState(ShipBehavior.EShipState.Crashed) || ship.IsState(ShipBehavior.EShipState.Respawning);
    }

    /// <summary>
    /// Projects the object on the track and checks the line crossings since the last step.
    /// </summary>
    private void UpdateTracking(Entry entry)
    {
        Track track = TrackManager.Track;
        Bezier spline = TrackManager.TrackSpline;
        Vector3 position = entry.GameObject.transform.position;

        entry.Active = IsActive(entry.Object);
        entry.Velocity = entry.Tracked ? (position - entry.LastPosition) / Time.fixedDeltaTime : Vector3.zero;

        // The search walks from the last curve; a first search, or a result more than a track
        // width off the track (a placement), searches every curve.
        if (entry.Tracked)
        {
            track.GetProceduralData(FindClosestTime(spline, position, ref entry.Curve), position, ref entry.Data);
        }
        if (!entry.Tracked || Mathf.Abs(entry.Data.TransversalRatio - 0.5f) > 1.5f)
        {
            track.GetProceduralData(FindClosestTimeGlobal(spline, position, out entry.Curve), position, ref entry.Data);
        }

        float distance = entry.Data.Distance + Vector3.Dot(position - entry.Data.CenterPosition, entry.Data.CenterDirection);
        if (entry.Tracked && entry.Active)
        {
            CheckLines(entry, distance);
        }
        entry.Distance = distance;
        entry.Tracked = true;
    }

    /// <summary>
    /// Closest spline time, walking curve by curve from the given one while the closest point is
    /// at a curve end. Returns the global time and leaves curve on the curve found.
    /// </summary>
    private static float FindClosestTime(Bezier spline, Vector3 position, ref int curve)
    {
        int count = spline.CurveCount;
        int step = spline.ControlPointsPerCurveCount - 1;
        curve = Mathf.Clamp(curve, 0, count - 1);
        int lastMove = 0;
        float t = 0f;
        for (int i = 0; i <= count; ++i)
        {
            int index = curve * step;
            t = spline.FindClosestTime(position, ref index);
            int move = index == curve * step ? 0 : (index > curve * step ? 1 : -1);
            // Inside this curve, or back towards the curve just left: the junction is the answer.
            if (move == 0 || move == -lastMove)
            {
                break;
            }

            int next = curve + move;
            if (spline.Loop)
            {
                next = (next + count) % count;
            }
            else if (next < 0 || next >= count)
            {
                break;
            }
            curve = next;
            lastMove = move;
        }
        return (curve + t) / count;
    }

    /// <summary>
    /// Closest spline time over every curve.
    /// </summary>
    private static float FindClosestTimeGlobal(Bezier spline, Vector3 position, out int curve)
    {
        int count = spline.CurveCount;
        int step = spline.ControlPointsPerCurveCount - 1;
        float bestSqrDistance = float.MaxValue;
        float bestTime = 0f;
        curve = 0;
        for (int c = 0; c < count; ++c)
        {
            int index = c * step;
            float t = spline.FindClosestTime(position, ref index);
            float sqrDistance = (spline.transform.TransformPoint(spline.GetPoint(c * step, t)) - position).sqrMagnitude;
            if (sqrDistance < bestSqrDistance)
            {
                bestSqrDistance = sqrDistance;
                bestTime = t;
                curve = c;
            }
        }
        return count > 0 ? (curve + bestTime) / count : 0f;
    }

    /// <summary>
    /// Calls OnCrossFinishLine(+1) when a ship passes a line going forward and (-1) going back. A
    /// closed track has one line at distance 0; an open one a start line and a finish line at its
    /// end.
    /// </summary>
    private void CheckLines(Entry entry, float distance)
    {
        ShipBehavior ship = entry.Object as ShipBehavior;
        if (ship == null)
        {
            return;
        }

        float length = TrackManager.TrackLength;
        bool loop = TrackManager.TrackSpline.Loop;
        float previous = entry.Distance;
        float delta = distance - previous;
        if (loop)
        {
            delta -= length * Mathf.Floor(delta / length + 0.5f);
        }

        if (Mathf.Abs(delta) > ship.WorldVelocity.magnitude * Time.fixedDeltaTime + m_crossingTolerance)
        {
            return;
        }

        int direction = 0;
        if (loop)
        {
            float start = previous - Mathf.Floor(previous / length) * length;
            direction = start + delta >= length ? 1 : (start + delta < 0f ? -1 : 0);
        }
        else
        {
            direction = CrossingDirection(previous, distance, length);
            if (length > m_openTrackStartDistance)
            {
                direction += CrossingDirection(previous, distance, m_openTrackStartDistance);
            }
        }

        if (direction != 0)
        {
            ship.OnCrossFinishLine(direction);
        }
    }

    private static int CrossingDirection(float from, float to, float line)
    {
        return from < line && to >= line ? 1 : (from >= line && to < line ? -1 : 0);
    }

    /// <summary>
    /// Contact with the border on the object's side: the object is pushed back until its sphere
    /// touches it, and the normal points back into the track.
    /// </summary>
    private void UpdateBorderContact(Entry entry)
    {
        TrackProceduralData.TrackData data = entry.Data;
        bool contact = false;

        if (data.ClosestBorder != null)
        {
            Vector3 position = entry.GameObject.transform.position;
            bool right = data.TransversalRatio >= 0.5f;
            TrackManager.Track.GetProceduralData(data.Distance, right ? 1f - m_borderProbeRatio : m_borderProbeRatio, ref m_probe);
            Vector3 inward = (m_probe.TrackProjection - data.ClosestBorderProjection).normalized;
            float penetration = entry.Object.GetRadius() - Vector3.Dot(position - data.ClosestBorderProjection, inward);

            if (penetration > 0f || (entry.BorderContact && penetration > -m_contactSlop))
            {
                contact = true;
                if (penetration > 0f)
                {
                    entry.GameObject.transform.position = position + inward * penetration;
                }

                ECollisionState state = entry.BorderContact ? ECollisionState.Stay : ECollisionState.Enter;
                entry.BorderId = data.ClosestBorder.Id;
                entry.BorderFriction = data.ClosestBorder.Friction;
                entry.BorderPoint = data.ClosestBorderProjection;
                entry.BorderNormal = inward;
                entry.Object.OnBorderCollide(entry.BorderId, entry.BorderPoint, inward, state, entry.BorderFriction);
            }
        }

        if (!contact && entry.BorderContact)
        {
            entry.Object.OnBorderCollide(entry.BorderId, entry.BorderPoint, entry.BorderNormal, ECollisionState.Exit, entry.BorderFriction);
        }
        entry.BorderContact = contact;
    }

    /// <summary>
    /// Sphere contacts between tracked objects: overlapping pairs are pushed apart, and each is
    /// given the other's id and velocity with a normal pointing towards itself.
    /// </summary>
    private void UpdateObjectContacts()
    {
        for (int i = 0; i < m_entries.Count; ++i)
        {
            Entry a = m_entries[i];
            for (int j = i + 1; j < m_entries.Count; ++j)
            {
                Entry b = m_entries[j];
                int idA = a.GameObject.GetInstanceID();
                int idB = b.GameObject.GetInstanceID();
                bool wasInContact = a.Contacts.Contains(idB);
                if (!a.Active || !b.Active)
                {
                    continue;
                }

                Vector3 positionA = a.GameObject.transform.position;
                Vector3 positionB = b.GameObject.transform.position;
                float radiusB = b.Object.GetRadius();
                float radii = a.Object.GetRadius() + radiusB;
                Vector3 offset = positionA - positionB;
                float distance = offset.magnitude;
                Vector3 normal = distance > 0f ? offset / distance : -a.Data.TrackDirection;

                if (distance < radii || (wasInContact && distance < radii + m_contactSlop))
                {
                    float push = Mathf.Max(0f, radii - distance) * 0.5f;
                    Vector3 point = positionB + normal * (radiusB - push);
                    a.GameObject.transform.position = positionA + normal * push;
                    b.GameObject.transform.position = positionB - normal * push;

                    ECollisionState state = wasInContact ? ECollisionState.Stay : ECollisionState.Enter;
                    if (!wasInContact)
                    {
                        a.Contacts.Add(idB);
                        b.Contacts.Add(idA);
                    }
                    a.Object.OnObjectCollide(idB, point, normal, b.Velocity, state, m_objectFriction);
                    b.Object.OnObjectCollide(idA, point, -normal, a.Velocity, state, m_objectFriction);
                }
                else if (wasInContact)
                {
                    a.Contacts.Remove(idB);
                    b.Contacts.Remove(idA);
                    Vector3 point = (positionA + positionB) * 0.5f;
                    a.Object.OnObjectCollide(idB, point, normal, b.Velocity, ECollisionState.Exit, m_objectFriction);
                    b.Object.OnObjectCollide(idA, point, -normal, a.Velocity, ECollisionState.Exit, m_objectFriction);
                }
            }
        }
    }
}
