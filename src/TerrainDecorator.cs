using UnityEngine;


/// <summary>
/// Scatters prop prefabs on the generated terrain and floating props above it, kept off the track
/// by the track mask. Props are children of this object, so destroying it removes them. Call
/// SetupTrackMask, BeginGenerate, the Spawn methods, then EndGenerate.
/// </summary>
public class TerrainDecorator : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_terrainObjectPrefabs = new GameObject[0];
    [SerializeField]
    private int m_terrainObjectCount = 150;
    [SerializeField]
    private GameObject[] m_floatingObjectPrefabs = new GameObject[0];
    [SerializeField]
    private int m_floatingObjectCount = 30;
    [SerializeField]
    [Tooltip("Height range of floating props above the terrain")]
    private float m_floatingMinHeight = 30.0f;
    [SerializeField]
    private float m_floatingMaxHeight = 80.0f;
    [SerializeField]
    private float m_minScale = 0.8f;
    [SerializeField]
    private float m_maxScale = 1.5f;
    [SerializeField]
    [Tooltip("Side of the square around the origin where props are placed (inside the track mask)")]
    private float m_areaSize = 1200.0f;
    [SerializeField]
    [Tooltip("Mask cells around the track where no prop is placed")]
    private int m_trackClearanceCells = 6;
    [SerializeField]
    [Tooltip("Mask cells searched for a free spot when a pick lands near the track")]
    private int m_freeSpotSearchCells = 10;
    [SerializeField]
    private int m_seed = 1234;

    private TerrainGenerator m_terrainGenerator;
    private Heightmap m_occupancy;
    private System.Random m_random;

    /// <summary>
    /// The generated terrain the props are placed on.
    /// </summary>
    public TerrainGenerator TerrainGenerator { set { m_terrainGenerator = value; } }

    /// <summary>
    /// Keeps a copy of the mask (the caller's instance is left unchanged) with the track cells
    /// widened by the clearance; set cells are where no prop may go.
    /// </summary>
    public void SetupTrackMask(Heightmap trackMask)
    {
        trackMask.CopyTo(out m_occupancy);
        m_occupancy.DilateOccupied(m_trackClearanceCells);
    }

    /// <summary>
    /// Starts a placement pass from the fixed seed, so the same track gets the same props.
    /// </summary>
    public void BeginGenerate()
    {
        m_random = new System.Random(m_seed);
    }

    /// <summary>
    /// Places the terrain props on the terrain surface.
    /// </summary>
    public void SpawnTerrainObjects()
    {
        SpawnObjects(m_terrainObjectPrefabs, m_terrainObjectCount, 0.0f, 0.0f);
    }

    /// <summary>
    /// Places the floating props at a random height above the terrain.
    /// </summary>
    public void SpawnFloatingObjects()
    {
        SpawnObjects(m_floatingObjectPrefabs, m_floatingObjectCount, m_floatingMinHeight, m_floatingMaxHeight);
    }

    /// <summary>
    /// Releases the placement data; the props stay.
    /// </summary>
    public void EndGenerate()
    {
        m_occupancy = null;
        m_random = null;
    }

    private void SpawnObjects(GameObject[] prefabs, int count, float minHeight, float maxHeight)
    {
        if (prefabs == null || prefabs.Length == 0)
            return;

        for (int i = 0; i < count; i++)
        {
            Vector2 pos = new Vector2(Range(-0.5f, 0.5f) * m_areaSize, Range(-0.5f, 0.5f) * m_areaSize);
            // A pick on or near the track moves to a nearby free cell, or is dropped.
            if (m_occupancy.IsOccupied(pos) && !m_occupancy.GetClosestInoccupiedPos(ref pos, m_freeSpotSearchCells, false, Vector2.zero))
                continue;

            GameObject prefab = prefabs[m_random.Next(prefabs.Length)];
            if (prefab == null)
                continue;

            float y = m_terrainGenerator.GetHeight(pos.x, pos.y) + Range(minHeight, maxHeight);
            GameObject instance = Object.Instantiate(prefab);
            instance.transform.position = new Vector3(pos.x, y, pos.y);
            instance.transform.rotation = Quaternion.Euler(0.0f, Range(0.0f, 360.0f), 0.0f);
            instance.transform.localScale = Vector3.one * Range(m_minScale, m_maxScale);
            instance.transform.parent = transform;

            // The prop's cell becomes occupied, so two props never share a cell.
            m_occupancy.AddPosition(new Vector3(pos.x, y, pos.y));
        }
    }

    private float Range(float min, float max)
    {
        return min + (float)m_random.NextDouble() * (max - min);
    }
}
