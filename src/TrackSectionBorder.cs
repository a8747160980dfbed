using UnityEngine;

/// <summary>
/// Represents a track section border
/// </summary>
public class TrackSectionBorder : MonoBehaviour
{
    #region Public interface

    /// <summary>
    /// Friction for this border.
    /// </summary>
    public float Friction { get { return m_borderFriction; } }
    /// <summary>
    /// The index of this border.
    /// </summary>
    public int SectionIndex { private get; set; }

    /// <summary>
    /// Mesh to bind the border to.
    /// </summary>
    public TrackSectionMesh SectionMesh { private get; set; }

    /// <summary>
    /// Track side this border is associated with.
    /// </summary>
    public TrackSectionMesh.ETrackSide TrackSide { private get; set; }

    /// <summary>
    /// Previous section's border of the one associated with this instance.
    /// </summary>
    public TrackSectionBorder PrevBorder { private get; set; }

    /// <summary>
    /// Next section's border of the one associated with this instance.
    /// </summary>
    public TrackSectionBorder NextBorder { private get; set; }

    /// <summary>
    /// The vertices of this mesh.
    /// </summary>
    private Vector3[] Vertices
    {
        get { return m_vertices; }
    }

    /// <summary>
    /// The UV coordinates of this instance.
    /// </summary>
    private Vector2[] UV
    {
        get { return m_uv; }
    }

    #endregion

    #region Unity interface

    /// <summary>
    /// Mark the beginning of the generation process.
    /// </summary>
    /// <returns>True if the whole init is valid, false otherwise.</returns>
    public bool BeginGenerate()
    {
        if (SectionMesh == null)
        {
            Debug.LogError("Invalid member in TrackSectionBorder instance.");
            return false;
        }

        // The border copies the mesh's position and rotation, so the vertices, given relative to
        // the mesh, line up with the road.
        transform.position = SectionMesh.transform.position;
        transform.rotation = SectionMesh.transform.rotation;

        m_mesh = new Mesh();
        m_mesh.name = string.Format("TrackSection_Border_{0}", SectionIndex);
        return true;
    }

    /// <summary>
    /// Mark the end of the generation process.
    /// </summary>
    public void EndGenerate(bool clearProcedural = true)
    {
        m_mesh.RecalculateNormals();
        m_mesh.Optimize();
        m_mesh.RecalculateBounds();
        // GetComponent on the border object needs a MeshFilter there.
        GetComponent<MeshFilter>().mesh = m_mesh;
        if(clearProcedural)
        {
            // Vertices are always kept, while triangles and UVs are dropped. A later GenerateUV on
            // the next section reads this border's UV array, so it must be done before this clears
            // it.
            m_triangles = null;
            m_uv = null;
        }
    }

    public void GenerateVertices()
    {
        // The vertices are built with the serialized angle and go straight into the mesh. This
        // must run before FinalizeVisual, which sizes the triangles and UVs from them.
        GenerateVertices(out m_vertices, m_borderAngle);
        m_mesh.vertices = m_vertices;
    }

    /// <summary>
    /// Generate triangles and UVs.
    /// </summary>
    public void FinalizeVisual()
    {
        GenerateTriangles(out m_triangles);
        m_mesh.triangles = m_triangles;

        GenerateUV(out m_uv);
        m_mesh.uv = m_uv;
    }

    #region Generating data

    /// <summary>
    /// Generate vertices for this border.
    /// </summary>
    public void GenerateVertices(out Vector3[] vertices, float angle)
    {
        SectionMesh.GenerateBorderVertices(out vertices, m_borderWidth, m_borderHeight, angle, m_borderEdgeOffset, TrackSide);
    }

    /// <summary>
    /// Generate triangles for this border.
    /// </summary>
    public void GenerateTriangles(out int[] triangles)
    {
        int vertexCount = m_vertices.Length;
        // Vertices come in rings of 4 per cross-section, so N rings give N - 1 segments. For
        // example, 40 vertices give 10 rings and (40 - 4) >> 2 = 9 segments.
        int segmentCount = (vertexCount - 4) >> 2;

        // Each segment joins two rings with 3 side strips, each strip being 2 triangles of 3
        // indices, so 18 indices per segment.
        triangles = new int[segmentCount * 2 * 3 * 3];

        int elemIndex = 0;
        for (int i = 0; i < vertexCount - 4; i += 4)
        {
            for(int j = 0; j < 3; j++)
            {
                // Index i + j + 4 is the same corner on the next ring. The two triangles cover the
                // quad between corners j and j + 1.
                triangles[elemIndex++] = i + j;
                triangles[elemIndex++] = i + j + 4;
                triangles[elemIndex++] = i + j + 1;
                triangles[elemIndex++] = i + j + 1;
                triangles[elemIndex++] = i + j + 4;
                triangles[elemIndex++] = i + j + 5;
            }
        }
    }

    /// <summary>
    /// Generate UVs for the vertices.
    /// </summary>
    /// <param name="uv">The uv reference array to output into.</param>
    public void GenerateUV(out Vector2[] uv)
    {
        int vertexCount = m_vertices.Length;
        uv = new Vector2[vertexCount];

        // Init the distance offset to the one from the previous section.
        float distanceOffset = PrevBorder != null && SectionIndex > 0 ? PrevBorder.UV[PrevBorder.UV.Length - 1].y : 0.0f;

        // Generate UVs along the big axis.
        for (int i = 0; i < vertexCount; i += 4)
        {
            // For all but the first ring we increment the distance to be covered.
            if (i > 0)
                distanceOffset += Vector3.Distance(m_vertices[i], m_vertices[i - 4]);

            for(int j = 0; j < 4; j++)
            {
                uv[i + j].x = j / 3.0f;
                uv[i + j].y = distanceOffset;
            }
        }
    }
    #endregion // Data generation

    /// <summary>
    /// Extract procedural data for physic.
    /// </summary>
    /// <param name="trackData">The track data to fill in.</param>
    public void ExtractProceduralData(ref TrackProceduralData trackData)
    {
        // Border data is stored per section and side. The instance ID identifies the barrier, and
        // the friction value comes from the serialized field.
        trackData.SetBorderData(SectionIndex, TrackSide, new TrackProceduralData.BorderData
        {
            Id = gameObject.GetInstanceID(),
            Friction = m_borderFriction
        });
    }

    #endregion // Unity interface
    #region Serialized member

    /// <summary>
    /// Border's angle (in degrees).
    /// </summary>
    [Range(0.0f, 90.0f)]
    [SerializeField]
    private float m_borderAngle;

    /// <summary>
    /// Position on the border on the outside or inside of the track.
    /// [-1.0f -> 0.0f] Inside the track.
    /// [0.0f -> 1.0f] Outside the track.
    /// </summary>
    [Range(-1.0f, 1.0f)]
    [SerializeField]
    private float m_borderEdgeOffset;

    /// <summary>
    /// Border's width (in meters).
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_borderWidth = 0.5f;

    /// <summary>
    /// Border's height (in meters).
    /// </summary>
    [Range(0.0f, 10.0f)]
    [SerializeField]
    private float m_borderHeight = 0.5f;

    /// <summary>
    /// Friction of the border.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_borderFriction = 0.15f;

    #endregion // Serialized member

    #region Private

    /// <summary>
    /// Mesh for this instance.
    /// </summary>
    private Mesh m_mesh;

    /// <summary>
    /// The vertices of this border.
    /// </summary>
    private Vector3[] m_vertices;

    /// <summary>
    /// The triangles of this border.
    /// </summary>
    private int[] m_triangles;

    /// <summary>
    /// The UVs of this border.
    /// </summary>
    private Vector2[] m_uv;

    #endregion // Private
}
