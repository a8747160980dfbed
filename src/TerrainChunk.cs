/*
 * Builds one Unity terrain tile at grid coordinate (X, Z) from a noise source and a shared track
 * mask. Calls go BeginGenerate, Generate, then EndGenerate. BeginGenerate creates the TerrainData,
 * Generate fills the heights and an optional single-texture splat map, and EndGenerate creates the
 * terrain object under the generator, sets up rendering, disables any collider and drops the data.
 * SetNeighbors and GetHeight use the Terrain made in EndGenerate.
 */
using UnityEngine;


public class TerrainChunk {
    public struct SChunkSettings {
        public int m_heightmapResolution;
        public int m_alphamapResolution;
        public float m_baseAltitude;
        public int m_sideLength;
        public int m_height;
        public Texture2D m_texture;
        public Heightmap m_trackMask;
        public float m_noiseScale;
    }
    
    public TerrainChunk(int x, int z, SChunkSettings settings, INoiseProvider noiseProvider, TerrainGenerator terrainGenerator) {
        X = x;
        Z = z;

        m_chunkSettings = settings;
        m_noiseProvider = noiseProvider;
        m_terrainGenerator = terrainGenerator;
    }

    public void BeginGenerate() {
        m_terrainData = new TerrainData();
        m_terrainData.heightmapResolution = m_chunkSettings.m_heightmapResolution;
        m_terrainData.alphamapResolution = m_chunkSettings.m_alphamapResolution;
    }

    public void EndGenerate() {
        m_terrainObject = Terrain.CreateTerrainGameObject(m_terrainData);
        m_terrainObject.name = "TerrainChunk" ;
        m_terrainObject.transform.parent = m_terrainGenerator.transform;
        // Chunk (2, 1) with sideLength 100 is placed at (200, baseAltitude, 100).
        m_terrainObject.transform.position = new Vector3(X * m_chunkSettings.m_sideLength, m_chunkSettings.m_baseAltitude, Z * m_chunkSettings.m_sideLength);
        m_terrainObject.isStatic = true;

        m_terrain = m_terrainObject.GetComponent<Terrain>();
        m_terrain.heightmapPixelError = 20.0f;
        m_terrain.materialType = Terrain.MaterialType.Custom;
        m_terrain.drawTreesAndFoliage = false;
        m_terrain.castShadows = false;
        m_terrain.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

        TerrainCollider collider = m_terrainObject.GetComponent<TerrainCollider>();
        if(collider != null)
            collider.enabled = false;
        m_terrain.Flush();
        m_terrainData = null;
    }

    public void Generate() {
        CreateTerrain();
    }

    public void SetNeighbors(TerrainChunk left, TerrainChunk top, TerrainChunk right, TerrainChunk bottom) {
        // Missing neighbours are passed as null, so edge chunks link only on the sides that exist.
        m_terrain.SetNeighbors(left != null ? left.Terrain : null, top != null ? top.Terrain : null, right != null ? right.Terrain : null, bottom != null ? bottom.Terrain : null);
        m_terrain.Flush();
    }

    public float GetHeight(float x, float z) {
        // SampleHeight takes a world position and returns height relative to the terrain object,
        // so the base altitude is added back.
        return m_chunkSettings.m_baseAltitude + m_terrain.SampleHeight(new Vector3(x, 0, z));
    }

    public int X { get; private set; }
    public int Z { get; private set; }
    public Terrain Terrain { get { return m_terrain; } }
    public GameObject TerrainObject { get { return m_terrainObject; } }

    private void CreateTerrain() {
        float[,] heights = ComputeHeightmap();
        m_terrainData.SetHeights(0, 0, heights);

        // Heights set above are normalized values from 0 to 1, and this size scales them by
        // m_height over a square of sideLength.
        m_terrainData.size = new Vector3(m_chunkSettings.m_sideLength, m_chunkSettings.m_height, m_chunkSettings.m_sideLength);
        m_terrainData.baseMapResolution = 33;

        if (m_chunkSettings.m_texture != null) {
            float[,,] splatMap = ComputeSplatMap(m_terrainData.alphamapWidth, m_terrainData.alphamapHeight);
            SplatPrototype splat = new SplatPrototype();
            splat.texture = m_chunkSettings.m_texture;
           
            m_terrainData.splatPrototypes = new SplatPrototype[] {
                splat
            };

            m_terrainData.RefreshPrototypes();
            m_terrainData.SetAlphamaps(0, 0, splatMap);
        }
    }

    private float[,] ComputeHeightmap() {
        float[,] heights = new float[m_chunkSettings.m_heightmapResolution, m_chunkSettings.m_heightmapResolution];
        for (int x = 0; x < m_chunkSettings.m_heightmapResolution; x++) {
            for (int y = 0; y < m_chunkSettings.m_heightmapResolution; y++) {
                // Positions are in chunk units, running from X to X + 1 inclusive, so neighbouring
                // chunks share edge samples. For example, resolution 33, X = 2 and x = 16 give
                // 2.5.
                float posX = X + (float)x / (m_chunkSettings.m_heightmapResolution - 1);
                float posZ = Z + (float)y / (m_chunkSettings.m_heightmapResolution - 1);
                
                float noise = m_noiseProvider.GetValue(m_chunkSettings.m_noiseScale * posX, m_chunkSettings.m_noiseScale * posZ);
                // The mask is read in world units and converted to the normalized height range by
                // subtracting 0.1 and the base altitude, then dividing by m_height. For example,
                // mask 50, base 10 and height 100 give 0.399.
                float trackMask = (m_chunkSettings.m_trackMask.GetHeight(new Vector2(posX * m_chunkSettings.m_sideLength, posZ * m_chunkSettings.m_sideLength)) - 0.1f - m_chunkSettings.m_baseAltitude) / m_chunkSettings.m_height;

                // SetHeights indexes as [z, x], hence the swapped indices. Taking the minimum lets
                // the track cut the noise terrain down but never raise it.
                heights[y, x] = Mathf.Min(trackMask, noise);
            }
        }
        return heights;
    }

    private float[,,] ComputeSplatMap(int alphamapWidth, int alphamapHeight) {
        // Every texel gets full weight on the single splat layer.
        float[,,] splatmapData = new float[m_chunkSettings.m_alphamapResolution, m_chunkSettings.m_alphamapResolution, 1];
        for (int y = 0; y < alphamapWidth; y++) {
            for (int x = 0; x < alphamapHeight; x++) {
                splatmapData[x, y, 0] = 1.0f;
            }
        }

        return splatmapData;
    }

    //Member variables.
    private Terrain m_terrain = null;
    private GameObject m_terrainObject = null;
    private TerrainChunk.SChunkSettings m_chunkSettings;
    private INoiseProvider m_noiseProvider;
    private TerrainGenerator m_terrainGenerator;
    /// <summary>
    /// Replaced in BeginGenerate and set to null at the end of EndGenerate.
    /// </summary>
    private TerrainData	m_terrainData = new TerrainData();
}
