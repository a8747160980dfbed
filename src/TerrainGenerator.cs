using UnityEngine;
using LibNoise.Generator;


/// <summary>
/// Builds a square grid of terrain chunks centred on the world origin from Perlin noise, cut down
/// under the track by the track mask. Call SetupTrackMask, BeginGenerate, Generate, then
/// EndGenerate; GetHeight answers only after EndGenerate.
/// </summary>
public class TerrainGenerator : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Chunks per side; the grid runs from -count/2 to count/2 - 1 chunks on X and Z")]
    private int m_chunkCount = 6;
    [SerializeField]
    [Tooltip("World side length of one chunk")]
    private int m_chunkSideLength = 256;
    [SerializeField]
    [Tooltip("Heightmap samples per chunk side (2^n + 1)")]
    private int m_heightmapResolution = 65;
    [SerializeField]
    private int m_alphamapResolution = 64;
    [SerializeField]
    [Tooltip("World height of a normalized terrain height of 0")]
    private float m_baseAltitude = -30.0f;
    [SerializeField]
    [Tooltip("World height range of the terrain above the base altitude")]
    private int m_height = 100;
    [SerializeField]
    [Tooltip("Noise coordinates per chunk; keep it off whole numbers so chunk corners do not all land on the noise lattice")]
    private float m_noiseScale = 0.73f;
    [SerializeField]
    private Texture2D m_terrainTexture;
    [SerializeField]
    [Tooltip("Added to the track height when it is written into the track mask")]
    private float m_trackMaskHeightOffset = -1.0f;
    [SerializeField]
    [Tooltip("Mask cells around the track kept flat at track height")]
    private int m_trackMaskFlatCells = 16;
    [SerializeField]
    [Tooltip("Mask cells over which the terrain rises from the flat border back to the noise")]
    private int m_trackMaskBlurCells = 3;

    private Heightmap m_trackMask;
    private TerrainChunk[,] m_chunks;
    private int m_firstChunk;

    /// <summary>
    /// Offset added to the track height in the track mask; read from the prefab before the mask
    /// is built.
    /// </summary>
    public float TrackMaskHeightOffset { get { return m_trackMaskHeightOffset; } }

    /// <summary>
    /// Keeps a processed copy of the mask (the caller's instance is left unchanged): the track
    /// cells are widened, every other cell is set to the top of the terrain range, and the result
    /// is blurred, so the terrain slopes down to the track and stays noise elsewhere.
    /// </summary>
    public void SetupTrackMask(Heightmap trackMask)
    {
        trackMask.CopyTo(out m_trackMask);
        // The dilation reaches past the blur radius, so the blur does not lift the cells under
        // the track.
        m_trackMask.DilateOccupied(m_trackMaskFlatCells + m_trackMaskBlurCells);
        m_trackMask.Fill(m_baseAltitude + m_height);
        if (m_trackMaskBlurCells > 0)
            m_trackMask.LinearBlur(m_trackMaskBlurCells);
    }

    /// <summary>
    /// Creates the chunk grid and starts every chunk.
    /// </summary>
    public void BeginGenerate()
    {
        TerrainChunk.SChunkSettings settings = new TerrainChunk.SChunkSettings();
        settings.m_heightmapResolution = m_heightmapResolution;
        settings.m_alphamapResolution = m_alphamapResolution;
        settings.m_baseAltitude = m_baseAltitude;
        settings.m_sideLength = m_chunkSideLength;
        settings.m_height = m_height;
        settings.m_texture = m_terrainTexture;
        settings.m_trackMask = m_trackMask;
        settings.m_noiseScale = m_noiseScale;

        INoiseProvider noiseProvider = new NoiseProvider<Perlin>();

        m_firstChunk = -m_chunkCount / 2;
        m_chunks = new TerrainChunk[m_chunkCount, m_chunkCount];
        for (int i = 0; i < m_chunkCount; i++)
        {
            for (int j = 0; j < m_chunkCount; j++)
            {
                m_chunks[i, j] = new TerrainChunk(m_firstChunk + i, m_firstChunk + j, settings, noiseProvider, this);
                m_chunks[i, j].BeginGenerate();
            }
        }
    }

    /// <summary>
    /// Computes the heights of every chunk.
    /// </summary>
    public void Generate()
    {
        foreach (TerrainChunk chunk in m_chunks)
            chunk.Generate();
    }

    /// <summary>
    /// Creates the terrain objects (children of this object) and links neighbours.
    /// </summary>
    public void EndGenerate()
    {
        foreach (TerrainChunk chunk in m_chunks)
            chunk.EndGenerate();

        for (int i = 0; i < m_chunkCount; i++)
        {
            for (int j = 0; j < m_chunkCount; j++)
            {
                // Unity's top neighbour is the one towards +Z.
                m_chunks[i, j].SetNeighbors(GetChunk(i - 1, j), GetChunk(i, j + 1), GetChunk(i + 1, j), GetChunk(i, j - 1));
            }
        }
    }

    /// <summary>
    /// World terrain height at world x, z, from the chunk that covers it; the base altitude
    /// outside the grid.
    /// </summary>
    public float GetHeight(float x, float z)
    {
        TerrainChunk chunk = GetChunk(Mathf.FloorToInt(x / m_chunkSideLength) - m_firstChunk, Mathf.FloorToInt(z / m_chunkSideLength) - m_firstChunk);
        return chunk != null ? chunk.GetHeight(x, z) : m_baseAltitude;
    }

    private TerrainChunk GetChunk(int i, int j)
    {
        if (i < 0 || i >= m_chunkCount || j < 0 || j >= m_chunkCount)
            return null;
        return m_chunks[i, j];
    }
}
