/*
 * Keeps one ArrayPool per element type for vertex, uv and index buffers: each Get method passes
 * the length to its pool's GetOrCreateArray, and each Free method hands the array back to that
 * same pool.
 */
using UnityEngine;

/// <summary>
/// Reusable vertex, uv and index buffers for the track geometry.
/// </summary>
public class GeometryDataPool
{
    private ArrayPool<Vector3> m_vertexPool = new ArrayPool<Vector3>();
    private ArrayPool<Vector2> m_uvPool = new ArrayPool<Vector2>();
    private ArrayPool<int> m_indexPool = new ArrayPool<int>();

    public Vector3[] GetVertexBuffer(int length)
    {
        return m_vertexPool.GetOrCreateArray(length);
    }

    public Vector2[] GetUVBuffer(int length)
    {
        return m_uvPool.GetOrCreateArray(length);
    }

    public int[] GetIndexBuffer(int length)
    {
        return m_indexPool.GetOrCreateArray(length);
    }

    /// <summary>
    /// Return a buffer through the Free method of its own type, so it goes back to the pool it came
    /// from.
    /// </summary>
    public void FreeVertexBuffer(Vector3[] buffer)
    {
        m_vertexPool.FreeArray(buffer);
    }

    public void FreeUVBuffer(Vector2[] buffer)
    {
        m_uvPool.FreeArray(buffer);
    }

    public void FreeIndexBuffer(int[] buffer)
    {
        m_indexPool.FreeArray(buffer);
    }
}
