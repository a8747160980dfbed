// Stand-in for UnityEngine.Mesh, MeshFilter, Renderer, MeshRenderer, LOD, LODGroup,
// StaticBatchingUtility and Projector (engine): geometry data kept as set, nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0];
        private int[] m_triangles = new int[0];
        private Bounds m_bounds;

        public Mesh()
        {
        }

        /// <summary>Returns a copy; assign the array back to change the mesh.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public int[] triangles
        {
            set
            {
                int[] tris = value ?? new int[0];
                foreach (int index in tris)
                {
                    if (index < 0 || index >= m_vertices.Length)
                    {
                        Debug.LogError("Mesh.triangles is out of bounds.");
                        return;
                    }
                }
                m_triangles = (int[])tris.Clone();
                RecalculateBounds();
            }
        }

        public int vertexCount { get { return m_vertices.Length; } }

        public Bounds bounds
        {
            get { return m_bounds; }
        }

        /// <summary>Internal read-only access for physics (no copy).</summary>
        internal Vector3[] RawVertices { get { return m_vertices; } }
        internal int[] RawTriangles { get { return m_triangles; } }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored in this stub, which has no vertex layout to keep. In Unity,
        /// true keeps the mesh's vertex attribute layout through the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_uv = new Vector2[0];
            m_triangles = new int[0];
            m_bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds();
                return;
            }
            Vector3 min = m_vertices[0];
            Vector3 max = m_vertices[0];
            foreach (Vector3 v in m_vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted vertex normals from the triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i];
                int b = m_triangles[i + 1];
                int c = m_triangles[i + 2];
                Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            m_normals = normals;
        }

        /// <summary>
        /// Empty in this stub, so the mesh data stays as it was. In Unity, Optimize reorders the
        /// mesh's triangles and vertices to improve rendering performance.
        /// </summary>
        public void Optimize()
        {
        }

        /// <summary>World-space bounds of local bounds under a transform (AABB of the 8 corners).</summary>
        internal static Bounds TransformBounds(Bounds local, Transform t)
        {
            Vector3 c = local.center;
            Vector3 e = local.extents;
            Bounds result = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z));
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_mesh;

        public Mesh mesh
        {
            set
            {
                m_mesh = value;
            }
        }

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set
            {
                m_mesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        [NonSerialized] private bool m_ownsMaterial;

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                SetFirst(value);
                m_ownsMaterial = false;
            }
        }

        /// <summary>Like the engine: the first read copies the shared material so that this renderer owns it.</summary>
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!m_ownsMaterial && shared != null)
                {
                    Material copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    SetFirst(copy);
                    m_ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                SetFirst(value);
                m_ownsMaterial = true;
            }
        }

        private void SetFirst(Material value)
        {
            if (m_materials.Length == 0)
            {
                m_materials = new Material[1];
            }
            m_materials[0] = value;
        }

        /// <summary>World bounds of the MeshFilter's mesh under this transform.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return Mesh.TransformBounds(mesh.bounds, transform);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] m_lods = new LOD[0];

        public float size { get; set; } = 1f;
        public Vector3 localReferencePoint { get; set; }

        public void SetLODs(LOD[] lods)
        {
            m_lods = lods != null ? (LOD[])lods.Clone() : new LOD[0];
        }

        /// <summary>Fits size and reference point to the renderers' world bounds, in local space.</summary>
        public void RecalculateBounds()
        {
            bool any = false;
            Bounds b = new Bounds();
            foreach (LOD lod in m_lods)
            {
                if (lod.renderers == null)
                {
                    continue;
                }
                foreach (Renderer r in lod.renderers)
                {
                    if (r == null)
                    {
                        continue;
                    }
                    if (!any)
                    {
                        b = r.bounds;
                        any = true;
                    }
                    else
                    {
                        b.Encapsulate(r.bounds);
                    }
                }
            }
            if (any)
            {
                localReferencePoint = transform.InverseTransformPoint(b.center);
                Vector3 s = b.size;
                size = Math.Max(s.x, Math.Max(s.y, s.z));
            }
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Empty in this stub, so the objects stay separate and nothing is combined. In Unity,
        /// Combine merges the meshes of the given objects for static batching under
        /// staticBatchRoot.
        /// </summary>
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }

    public sealed class Projector : Behaviour
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage
    {
        Off = 0
    }
}
