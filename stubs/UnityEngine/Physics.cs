// Stand-in for UnityEngine.Physics, Collider, BoxCollider, MeshCollider, RaycastHit and LayerMask
// (engine): real ray/box and ray/triangle queries, box overlap, and trigger messages from overlapping
// collider volumes at each FixedUpdate step. No rigid body simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> s_all = new List<Collider>();

        protected Collider()
        {
            s_all.Add(this);
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World axis-aligned bounds.</summary>
        public abstract Bounds bounds { get; }

        /// <summary>Enabled, live, not destroyed and active in the hierarchy.</summary>
        internal bool IsQueryable
        {
            get { return enabled && !m_destroyed && m_gameObject != null && m_gameObject.IsRunning; }
        }

        /// <summary>Ray test in world space; distance along the (unit) ray direction.</summary>
        internal abstract bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit);

        /// <summary>Oriented box of this collider in world space (bounds box for non-box colliders).</summary>
        internal virtual void GetBox(out Vector3 center, out Vector3[] axes, out Vector3 halfExtents)
        {
            Bounds b = bounds;
            center = b.center;
            axes = new Vector3[] { Vector3.right, Vector3.up, Vector3.forward };
            halfExtents = b.extents;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get { return Mesh.TransformBounds(new Bounds(center, size), transform); }
        }

        internal override void GetBox(out Vector3 worldCenter, out Vector3[] axes, out Vector3 halfExtents)
        {
            Transform t = transform;
            worldCenter = t.TransformPoint(center);
            Quaternion r = t.rotation;
            Vector3 s = t.lossyScale;
            axes = new Vector3[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            halfExtents = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
        }

        internal override bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin) - center;
            Vector3 d = t.InverseTransformVector(ray.direction);
            Vector3 half = size * 0.5f;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float h = Math.Abs(half[i]);
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -h || o[i] > h)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h - o[i]) / d[i];
                float t2 = (h - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = s;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (axis < 0 || tMin < 0f || tMin > maxDistance)
            {
                return false;
            }
            Vector3 localNormal = Vector3.zero;
            localNormal[axis] = sign;
            Vector3 s3 = t.lossyScale;
            Vector3 n = t.TransformDirection(new Vector3(localNormal.x / NonZero(s3.x), localNormal.y / NonZero(s3.y), localNormal.z / NonZero(s3.z)));
            hit = new RaycastHit(ray.GetPoint(tMin), n.normalized, tMin, this, -1);
            return true;
        }

        private static float NonZero(float f)
        {
            return Math.Abs(f) < 1e-12f ? 1e-12f : f;
        }
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get
            {
                return sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : Mesh.TransformBounds(sharedMesh.bounds, transform);
            }
        }

        /// <summary>Front faces only (clockwise seen from the front, like the engine's default queries).</summary>
        internal override bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                return false;
            }
            float enter;
            if (!bounds.IntersectRay(ray, out enter) || enter > maxDistance)
            {
                return false;
            }
            Transform t = transform;
            Vector3[] local = mesh.RawVertices;
            int[] tris = mesh.RawTriangles;
            Vector3[] world = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++)
            {
                world[i] = t.TransformPoint(local[i]);
            }
            Vector3 ls = t.lossyScale;
            bool mirrored = ls.x * ls.y * ls.z < 0f;
            float best = maxDistance;
            int bestTri = -1;
            Vector3 bestNormal = Vector3.zero;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = world[tris[i]];
                Vector3 b = world[tris[i + 1]];
                Vector3 c = world[tris[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                if (mirrored)
                {
                    n = -n;
                }
                if (Vector3.Dot(n, ray.direction) >= 0f)
                {
                    continue;
                }
                float dist;
                if (RayTriangle(ray, a, b, c, out dist) && dist <= best)
                {
                    best = dist;
                    bestTri = i / 3;
                    bestNormal = n;
                }
            }
            if (bestTri < 0)
            {
                return false;
            }
            hit = new RaycastHit(ray.GetPoint(best), bestNormal.normalized, best, this, bestTri);
            return true;
        }

        /// <summary>Möller-Trumbore, two-sided; distance must be >= 0.</summary>
        private static bool RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            Vector3 e1 = b - a;
            Vector3 e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            distance = Vector3.Dot(e2, q) * inv;
            return distance >= 0f;
        }
    }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;
        private int m_TriangleIndex;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider, int triangleIndex)
        {
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Collider = collider;
            m_TriangleIndex = triangleIndex;
        }

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly HashSet<(int, int)> s_ignoredLayers = new HashSet<(int, int)>();
        private static readonly Dictionary<(int, int), (Collider, Collider)> s_overlaps = new Dictionary<(int, int), (Collider, Collider)>();
        private static readonly Dictionary<Type, bool> s_listens = new Dictionary<Type, bool>();

        /// <summary>
        /// Fixed at true in this stub, with no setter, so Candidates always keeps trigger
        /// colliders. In Unity this property can also be set, and when it is false, queries skip
        /// triggers.
        /// </summary>
        public static bool queriesHitTriggers { get; } = true;

        private static List<Collider> Candidates(int layerMask)
        {
            List<Collider> result = new List<Collider>();
            Collider.s_all.RemoveAll(c => c.m_destroyed);
            foreach (Collider c in Collider.s_all)
            {
                if (c.IsQueryable && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger))
                {
                    result.Add(c);
                }
            }
            return result;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask))
            {
                RaycastHit hit;
                if (c.RaycastInternal(ray, maxDistance, out hit))
                {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        /// <summary>Nearest hit along the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit hit in RaycastAll(ray, maxDistance, layerMask))
            {
                if (!found || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>True when the oriented box overlaps a collider in the mask (mesh colliders by their bounds).</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers)
        {
            Vector3[] axes = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            foreach (Collider c in Candidates(layermask))
            {
                Vector3 oc;
                Vector3[] oa;
                Vector3 oh;
                c.GetBox(out oc, out oa, out oh);
                if (BoxesOverlap(center, axes, halfExtents, oc, oa, oh))
                {
                    return true;
                }
            }
            return false;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            IgnoreLayerCollision(layer1, layer2, true);
        }

        /// <summary>
        /// Here the pair is only stored in s_ignoredLayers, and neither ProcessTriggers nor the
        /// queries read that set. In Unity, colliders on an ignored pair of layers do not collide
        /// with each other or produce trigger events.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            (int, int) key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore)
            {
                s_ignoredLayers.Add(key);
            }
            else
            {
                s_ignoredLayers.Remove(key);
            }
        }

        /// <summary>Separating-axis test of two oriented boxes (strict overlap).</summary>
        internal static bool BoxesOverlap(Vector3 ca, Vector3[] aa, Vector3 ha, Vector3 cb, Vector3[] ab, Vector3 hb)
        {
            Vector3 d = cb - ca;
            List<Vector3> tests = new List<Vector3>(15);
            tests.AddRange(aa);
            tests.AddRange(ab);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Vector3 cross = Vector3.Cross(aa[i], ab[j]);
                    if (cross.sqrMagnitude > 1e-10f)
                    {
                        tests.Add(cross.normalized);
                    }
                }
            }
            foreach (Vector3 axis in tests)
            {
                float ra = ha.x * Math.Abs(Vector3.Dot(aa[0], axis)) + ha.y * Math.Abs(Vector3.Dot(aa[1], axis)) + ha.z * Math.Abs(Vector3.Dot(aa[2], axis));
                float rb = hb.x * Math.Abs(Vector3.Dot(ab[0], axis)) + hb.y * Math.Abs(Vector3.Dot(ab[1], axis)) + hb.z * Math.Abs(Vector3.Dot(ab[2], axis));
                if (Math.Abs(Vector3.Dot(d, axis)) >= ra + rb - 1e-5f)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Listens(GameObject go)
        {
            foreach (Component c in go.m_components)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null)
                {
                    continue;
                }
                Type type = b.GetType();
                bool listens;
                if (!s_listens.TryGetValue(type, out listens))
                {
                    listens = Lifecycle.HasMessage(type, "OnTriggerEnter", 1) || Lifecycle.HasMessage(type, "OnTriggerStay", 1) || Lifecycle.HasMessage(type, "OnTriggerExit", 1);
                    s_listens[type] = listens;
                }
                if (listens)
                {
                    return true;
                }
            }
            return false;
        }

        private static void SendTrigger(Collider self, Collider other, string message)
        {
            if (!self.IsQueryable)
            {
                return;
            }
            foreach (Component c in self.gameObject.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.m_destroyed && b.m_awakeCalled)
                {
                    Lifecycle.Send(b, message, other);
                }
            }
        }

        /// <summary>One FixedUpdate step of trigger detection: pairs with a trigger whose volumes overlap.</summary>
        internal static void ProcessTriggers()
        {
            // This stub needs no Rigidbody for a trigger pair to send messages. In Unity, trigger
            // messages for a pair are only sent when at least one of the two colliders has a
            // Rigidbody attached.
            List<Collider> all = Candidates(AllLayers);
            // A mesh collider without a mesh has no shape and touches nothing.
            all.RemoveAll(c => c is MeshCollider m && (m.sharedMesh == null || m.sharedMesh.vertexCount == 0));
            if (s_overlaps.Count == 0 && !all.Exists(c => c.isTrigger))
            {
                return;
            }
            int n = all.Count;
            Bounds[] bounds = new Bounds[n];
            bool[] listens = new bool[n];
            for (int i = 0; i < n; i++)
            {
                bounds[i] = all[i].bounds;
                listens[i] = Listens(all[i].gameObject);
            }
            Dictionary<(int, int), (Collider, Collider)> current = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < n; i++)
            {
                Collider a = all[i];
                if (!a.isTrigger)
                {
                    continue;
                }
                for (int j = 0; j < n; j++)
                {
                    Collider b = all[j];
                    if (j == i || (b.isTrigger && j < i) || (!listens[i] && !listens[j]) || a.gameObject == b.gameObject)
                    {
                        continue;
                    }
                    if (!bounds[i].Intersects(bounds[j]) || !Overlap(a, b))
                    {
                        continue;
                    }
                    int ia = a.GetInstanceID();
                    int ib = b.GetInstanceID();
                    current[(Math.Min(ia, ib), Math.Max(ia, ib))] = ia < ib ? (a, b) : (b, a);
                }
            }
            List<KeyValuePair<(int, int), (Collider, Collider)>> exits = new List<KeyValuePair<(int, int), (Collider, Collider)>>();
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in s_overlaps)
            {
                if (!current.ContainsKey(pair.Key))
                {
                    exits.Add(pair);
                }
            }
            Dictionary<(int, int), (Collider, Collider)> previous = new Dictionary<(int, int), (Collider, Collider)>(s_overlaps);
            s_overlaps.Clear();
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in current)
            {
                s_overlaps[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in current)
            {
                string message = previous.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter";
                SendTrigger(pair.Value.Item1, pair.Value.Item2, message);
                SendTrigger(pair.Value.Item2, pair.Value.Item1, message);
            }
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in exits)
            {
                Collider a = pair.Value.Item1;
                Collider b = pair.Value.Item2;
                if (a.IsQueryable && b.IsQueryable)
                {
                    SendTrigger(a, b, "OnTriggerExit");
                    SendTrigger(b, a, "OnTriggerExit");
                }
            }
        }

        private static bool Overlap(Collider a, Collider b)
        {
            Vector3 ca;
            Vector3[] aa;
            Vector3 ha;
            Vector3 cb;
            Vector3[] ab;
            Vector3 hb;
            a.GetBox(out ca, out aa, out ha);
            b.GetBox(out cb, out ab, out hb);
            return BoxesOverlap(ca, aa, ha, cb, ab, hb);
        }

        internal static void ResetState()
        {
            s_ignoredLayers.Clear();
            s_overlaps.Clear();
            Collider.s_all.RemoveAll(c => c.m_destroyed);
        }
    }
}
