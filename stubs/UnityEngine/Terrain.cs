// Stand-in for UnityEngine.Terrain, TerrainData, TerrainCollider and SplatPrototype (engine): heights and
// splat maps kept as set; SampleHeight interpolates the heightmap bilinearly; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        private int m_heightmapResolution = 33;
        private float[,] m_heights = new float[33, 33];
        private int m_alphamapResolution = 16;
        private float[,,] m_alphamaps = new float[16, 16, 1];
        private Vector3 m_size = new Vector3(1000f, 600f, 1000f);

        public TerrainData()
        {
        }

        /// <summary>Samples per side of the heightmap (kept as set; resets the heights).</summary>
        public int heightmapResolution
        {
            // This property has no getter here, unlike Unity's read-write heightmapResolution.
            set
            {
                m_heightmapResolution = Math.Max(2, value);
                m_heights = new float[m_heightmapResolution, m_heightmapResolution];
            }
        }

        public Vector3 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public int baseMapResolution { get; set; } = 1024;

        public int alphamapResolution
        {
            // This property has no getter here, unlike Unity's read-write alphamapResolution.
            set
            {
                m_alphamapResolution = Math.Max(1, value);
                m_alphamaps = new float[m_alphamapResolution, m_alphamapResolution, Math.Max(1, m_alphamaps.GetLength(2))];
            }
        }

        public int alphamapWidth { get { return m_alphamapResolution; } }
        public int alphamapHeight { get { return m_alphamapResolution; } }

        public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];

        public void RefreshPrototypes()
        {
        }

        /// <summary>Heights indexed [z, x], values 0..1 scaled by size.y, written at (xBase, yBase).</summary>
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            int rows = heights.GetLength(0);
            int cols = heights.GetLength(1);
            for (int z = 0; z < rows; z++)
            {
                for (int x = 0; x < cols; x++)
                {
                    int tz = yBase + z;
                    int tx = xBase + x;
                    // Cells outside the heightmap are skipped silently, whereas Unity rejects a
                    // block that does not fit.
                    if (tz >= 0 && tx >= 0 && tz < m_heightmapResolution && tx < m_heightmapResolution)
                    {
                        m_heights[tz, tx] = Mathf.Clamp01(heights[z, x]);
                    }
                }
            }
        }

        /// <summary>Bilinear height in world units at normalized coordinates (0..1).</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (m_heightmapResolution - 1);
            float fz = Mathf.Clamp01(y) * (m_heightmapResolution - 1);
            int x0 = Math.Min((int)Math.Floor(fx), m_heightmapResolution - 2);
            int z0 = Math.Min((int)Math.Floor(fz), m_heightmapResolution - 2);
            float tx = fx - x0;
            float tz = fz - z0;
            float h0 = m_heights[z0, x0] + (m_heights[z0, x0 + 1] - m_heights[z0, x0]) * tx;
            float h1 = m_heights[z0 + 1, x0] + (m_heights[z0 + 1, x0 + 1] - m_heights[z0 + 1, x0]) * tx;
            return (h0 + (h1 - h0) * tz) * m_size.y;
        }

        /// <summary>Splat weights indexed [y, x, layer], written at (x, y); kept as set.</summary>
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int layers = map.GetLength(2);
            if (layers != m_alphamaps.GetLength(2))
            {
                m_alphamaps = new float[m_alphamapResolution, m_alphamapResolution, layers];
            }
            for (int j = 0; j < map.GetLength(0); j++)
            {
                for (int i = 0; i < map.GetLength(1); i++)
                {
                    if (y + j < m_alphamapResolution && x + i < m_alphamapResolution)
                    {
                        for (int l = 0; l < layers; l++)
                        {
                            m_alphamaps[y + j, x + i, l] = map[j, i, l];
                        }
                    }
                }
            }
        }
    }

    public sealed class SplatPrototype
    {
        public Texture2D texture { get; set; }
    }

    public sealed class Terrain : Behaviour
    {
        public enum MaterialType
        {
            Custom = 3
        }

        public TerrainData terrainData { get; set; }
        public float heightmapPixelError { get; set; } = 5f;
        public MaterialType materialType { get; set; }
        public bool drawTreesAndFoliage { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }

        public Terrain leftNeighbor { get; private set; }
        public Terrain topNeighbor { get; private set; }
        public Terrain rightNeighbor { get; private set; }
        public Terrain bottomNeighbor { get; private set; }

        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom)
        {
            leftNeighbor = left;
            topNeighbor = top;
            rightNeighbor = right;
            bottomNeighbor = bottom;
        }

        public void Flush()
        {
        }

        /// <summary>Height at a world position relative to the terrain's own Y (bilinear over the heightmap).</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null)
            {
                return 0f;
            }
            Vector3 local = worldPosition - transform.position;
            Vector3 size = terrainData.size;
            float u = size.x != 0f ? local.x / size.x : 0f;
            float v = size.z != 0f ? local.z / size.z : 0f;
            return terrainData.GetInterpolatedHeight(u, v);
        }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            GameObject go = new GameObject("Terrain");
            Terrain terrain = go.AddComponent<Terrain>();
            terrain.terrainData = assignTerrain;
            TerrainCollider collider = go.AddComponent<TerrainCollider>();
            collider.terrainData = assignTerrain;
            return go;
        }
    }

    public sealed class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }

        public override Bounds bounds
        {
            get
            {
                Vector3 size = terrainData != null ? terrainData.size : Vector3.zero;
                return new Bounds(transform.position + size * 0.5f, size);
            }
        }

        /// <summary>Queries ignore terrain colliders (the game reads heights through SampleHeight).</summary>
        internal override bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }
    }
}
