/*
 * Gives a track section a trigger collider and reports objects that enter it. BeginGenerate
 * matches the section mesh's transform and creates a named empty Mesh, and EndGenerate assigns it
 * to the MeshCollider on this object. OnTriggerEnter forwards the section index and the entering
 * object to subscribers.
 */
using UnityEngine;

public class TrackSectionTrigger : MonoBehaviour
{
    public delegate void OnSectionTriggerEnterAction(int sectionIndex, GameObject gameObject);
    public event OnSectionTriggerEnterAction OnSectionTriggerEnter;


    public int                 SectionIndex             { private get; set; }
    public TrackSectionMesh    SectionMesh              { private get; set; }

    private Mesh m_colliderMesh;
    private Vector3[] m_colliderVertices;
    private int[] m_colliderTriangles;

    public bool BeginGenerate()
    {
        if (SectionMesh == null)
        {
            Debug.LogError("Invalid member in TrackSectionTrigger instance.");
            return false;
        }

        transform.position = SectionMesh.transform.position;
        transform.rotation = SectionMesh.transform.rotation;

        m_colliderMesh = new Mesh();
        m_colliderMesh.name = string.Format("TrackSection_Collider_{0}", SectionIndex);

        return true;
    }
    public void EndGenerate()
    {
        MeshCollider collider = GetComponent<MeshCollider>();

        collider.sharedMesh = m_colliderMesh;

        m_colliderVertices   = null;
        m_colliderTriangles  = null;
    }
    private void OnTriggerEnter(Collider other)
    {
        // Raising an event with no subscribers would throw, so it is checked first.
        if(OnSectionTriggerEnter != null)
        {
            OnSectionTriggerEnter(SectionIndex, other.gameObject);
        }
    }
}
