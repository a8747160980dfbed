/*
 * Builds the procedural environment. Generate writes the track into a heightmap mask, then
 * instantiates a terrain generator and a decorator as children of this object. Both get the same
 * mask and run their begin, work and end steps in a fixed order. The decorator is handed the
 * finished generator before its own setup. ClearProcedural destroys every child and drops both
 * references, and GetTerrainHeight relies on the generator reference being set.
 */
using UnityEngine;


public class EnvironmentManager : MonoBehaviour
{
    [SerializeField]
    private TerrainGenerator m_terrainGeneratorPrefab;
    [SerializeField]
    private TerrainDecorator m_terrainDecoratorPrefab;
    [SerializeField]
    private TrackManager m_trackManager;

    private TerrainGenerator m_terrainGeneratorInstance;
    private TerrainDecorator m_decoratorInstance;
    private Heightmap m_trackMask = null;

    private void Start()
    {
        if(m_terrainGeneratorPrefab == null || 
            m_trackManager == null ||
            m_terrainDecoratorPrefab == null)
        {
            Debug.LogError("Invalid member in EnvironmentManager instance.");
            return;
        }
    }

    public void Generate()
    {
        float beginTime = Time.realtimeSinceStartup;

        float yOffsetTrackHeightmap = m_terrainGeneratorPrefab.TrackMaskHeightOffset;
        // The mask covers 1200 by 1200 world units with 600 by 600 cells, so each cell is 2 units
        // wide. Track heights written into it are shifted by the prefab's offset.
        Heightmap trackMask = new Heightmap(1200, 1200, 600, 600, yOffsetTrackHeightmap);
        m_trackManager.WriteTrackToHeightmap(ref trackMask);

        m_terrainGeneratorInstance = Object.Instantiate(m_terrainGeneratorPrefab);
        m_terrainGeneratorInstance.transform.parent = transform;

        m_terrainGeneratorInstance.SetupTrackMask(trackMask);
        m_terrainGeneratorInstance.BeginGenerate();
        m_terrainGeneratorInstance.Generate();
        m_terrainGeneratorInstance.EndGenerate();

        m_decoratorInstance = Object.Instantiate(m_terrainDecoratorPrefab);
        m_decoratorInstance.transform.parent = transform;
        m_decoratorInstance.TerrainGenerator = m_terrainGeneratorInstance;

        m_decoratorInstance.SetupTrackMask(trackMask);
        m_decoratorInstance.BeginGenerate();
        m_decoratorInstance.SpawnTerrainObjects();
        m_decoratorInstance.SpawnFloatingObjects();
        m_decoratorInstance.EndGenerate();

        System.GC.Collect();

        Debug.Log(string.Format("Terrain generation time: {0}", Time.realtimeSinceStartup - beginTime));
    }

    public void ClearProcedural()
    {
        System.Collections.Generic.List<GameObject> children = new System.Collections.Generic.List<GameObject>();
        // Children are collected first so that the loop over the transform finishes before any
        // Destroy call.
        foreach (Transform child in transform) children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));

        m_decoratorInstance = null;
        m_terrainGeneratorInstance = null;
    }

    public float GetTerrainHeight(float x, float z)
    {
        // This throws if called before Generate or after ClearProcedural, because the generator
        // reference is then null.
        return m_terrainGeneratorInstance.GetHeight(x, z);
    }
}
