using UnityEngine;

/// <summary>
/// The editor's drawing plane. Tools place it on the current point with Transform; its child named
/// "GridPlane" carries the flat box collider the tools raycast against (grid plane layer mask).
/// </summary>
public class TrackEditorGrid : MonoBehaviour
{
    [SerializeField] private int m_cellSize = 10;
    [SerializeField] private float m_planeSize = 4000.0f;
    [SerializeField] private int m_gridPlaneLayer = 0;

    /// <summary>
    /// Size of one grid cell in world units (minimum spacing of sampled points).
    /// </summary>
    public int CellSize
    {
        get { return m_cellSize; }
    }

    private void Awake()
    {
        // A prefab that already holds its plane keeps it; otherwise a flat collider is made here.
        foreach (UnityEngine.Transform child in transform)
        {
            if (child.gameObject.name.Contains("GridPlane"))
            {
                return;
            }
        }

        GameObject plane = new GameObject("GridPlane");
        plane.layer = m_gridPlaneLayer;
        plane.transform.SetParent(transform, false);
        plane.AddComponent<BoxCollider>().size = new Vector3(m_planeSize, 0.0f, m_planeSize);
    }

    /// <summary>
    /// Places the grid at origin, with rot's up axis as the plane normal.
    /// </summary>
    public void Transform(Vector3 origin, Quaternion rot)
    {
        transform.position = origin;
        transform.rotation = rot;
    }
}
