/*
 * Builds a mesh patch lying on the track and applies an effect to ships that are over it.
 * ComputeMesh places the object at SectionCoordinates inside a section, turns the grid of track
 * samples into vertices, triangles and UVs, and records the first and last sample's time and
 * transversal ratio. Apply compares a ship's track data with those bounds and calls DoApply. With
 * OnEnter scope the tracked-ship list makes DoApply fire once per entry: InvalidateTracking clears
 * every flag, Apply sets it again for ships still inside, and CleanupTracking drops the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using Utils;

public abstract class TrackModifier : MonoBehaviour {

    public enum EModifierType
    {
        BoostPad
    }

    public enum EScope
    {
        OnEnter,
        Hover
    }

    [System.Serializable]
    public class ModifierSaveData
    {
        public EModifierType m_type;
        public Vector2 m_coordinates = Vector2.zero;
    }

    [System.Serializable]
    public class TrackModifierEntry
    {
        public EModifierType m_type;
        public TrackModifier m_prefab;
    }

    public enum EUVMapType
    {
        Tile,
        Stretch
    }

    /// <summary>
    /// Ship identified by instance ID, flagged while it is still inside the patch.
    /// </summary>
    private class TrackingEntry
    {
        public int InstanceID { get; set; }
        public bool Tracked { get; set; }
    }

    /// <summary>
    /// x is a fraction of the section length added to its start distance; y is passed to the track
    /// unchanged as the second coordinate.
    /// </summary>
    public Vector2 SectionCoordinates { get; set; }

    [SerializeField]
    [Range( 0.1f, 10 )]
    private float m_width = 2;
    [Range( 0.1f, 10 )]
    [SerializeField]
    private float m_length = 2;
    [SerializeField]
    private EUVMapType m_uvMapType = EUVMapType.Tile;
    [SerializeField]
    private EScope m_scope = EScope.OnEnter;

    /// <summary>
    /// Lift along the track normal so the patch sits just above the track surface.
    /// </summary>
    private const float m_yOffset = 0.01f;

    private Mesh m_mesh;
    private Vector3[] m_vertices;
    private int[] m_triangles;
    private Vector2[] m_uv;
    /// <summary>
    /// Set when the track returns fewer than two samples; Apply then does nothing and the object is
    /// deactivated.
    /// </summary>
    private bool m_geomInvalid = false;

    public void ComputeMesh( Track track, float sectionStartDistance, float sectionLength )
    {
        // Get Real position
        TrackProceduralData.TrackData trackData = new TrackProceduralData.TrackData();
        // The object is placed and oriented first because vertices are stored relative to this
        // transform through InverseTransformPoint.
        track.GetProceduralData( sectionStartDistance + SectionCoordinates.x * sectionLength, SectionCoordinates.y, ref trackData );
        transform.position = trackData.TrackProjection;
        transform.rotation = Quaternion.LookRotation( trackData.TrackDirection, trackData.TrackNormal );

        // Reset
        m_mesh = new Mesh();
        m_mesh.name = "TrackModifier";

        // Generate Vertices
        float distance = sectionStartDistance + SectionCoordinates.x * sectionLength;
        int lDiv = 0, rDiv = 0;
        List<TrackProceduralData.TrackData> points = new List<TrackProceduralData.TrackData>( 12 );
        track.GetProceduralData( distance, SectionCoordinates.y, m_width, m_length, ref points, ref rDiv, ref lDiv );
        m_geomInvalid = points.Count <= 1;

        if ( !m_geomInvalid )
        {
            // The first and last samples bound the patch in track time and transversal ratio;
            // Apply tests ships against these bounds.
            m_beginTime = points[ 0 ].Time;
            m_endTime = points[ points.Count - 1 ].Time;
            m_beginTransversalRatio = points[ 0 ].TransversalRatio;
            m_endTransversalRatio = points[ points.Count - 1 ].TransversalRatio;

            // Vertices
            int verticesAmount = points.Count;
            m_vertices = new Vector3[ verticesAmount ];
            for ( int v = 0; v < verticesAmount; ++v )
            {
                m_vertices[ v ] = transform.InverseTransformPoint( points[ v ].TrackProjection + m_yOffset*points[v].TrackNormal.normalized );
            }
            m_mesh.vertices = m_vertices;

            // Triangles
            int vertLeft = ( lDiv + 1 );
            m_triangles = new int[ lDiv * rDiv * 6 ];
            int vIt = 0, tIt = 0;
            // Each pair of adjacent rows gives lDiv quads of two triangles, (v, v+row, v+1) and
            // (v+row, v+row+1, v+1). With lDiv = 2, rows 0,1,2 and 3,4,5 give (0,3,1), (3,4,1),
            // (1,4,2) and (4,5,2).
            while ( vIt < verticesAmount - vertLeft )
            {
                int tTemp = 0, vTemp = vIt;
                while ( tTemp < lDiv*6 )
                {
                    m_triangles[ tIt + tTemp + 0 ] = vTemp;
                    m_triangles[ tIt + tTemp + 1 ] = vTemp + vertLeft;
                    m_triangles[ tIt + tTemp + 2 ] = ( vTemp < vIt + vertLeft - 1 ? vTemp + 1 : vIt );
                    m_triangles[ tIt + tTemp + 3 ] = m_triangles[ tIt + tTemp + 1 ];
                    m_triangles[ tIt + tTemp + 4 ] = ( vTemp < vIt + vertLeft - 1 ? vTemp + vertLeft + 1 : vIt + vertLeft );
                    m_triangles[ tIt + tTemp + 5 ] = ( vTemp < vIt + vertLeft - 1 ? m_triangles[ tIt + tTemp + 2 ] : vIt );

                    tTemp += 6;
                    ++vTemp;
                }
                vIt += vertLeft;
                tIt += ( lDiv * 6 );
            }
            m_mesh.triangles = m_triangles;

            // UV
            float  ylen = 0;
            { // Compute y max
                int rowStart = vertLeft;
                while ( rowStart < verticesAmount )
                {
                    ylen += Vector3.Distance( m_vertices[ rowStart ], m_vertices[ rowStart - vertLeft ] );
                    rowStart += vertLeft;
                }
            }

            m_uv = new Vector2[ verticesAmount ];
            float yIt = 0, xIt = 0;
            { // First line bottom
                m_uv[ 0 ] = new Vector2( 0, 0 );
                int col = 1;
                while ( col < vertLeft )
                {
                    xIt += Vector3.Distance( m_vertices[ col - 1 ], m_vertices[ col ] );
                    m_uv[ col ] = new Vector2( m_uvMapType == EUVMapType.Tile ? xIt : xIt / m_width, 0 );
                    ++col;
                }
            }
            { // Other lines
                int rowStart = vertLeft;
                while ( rowStart < verticesAmount )
                {
                    yIt += Vector3.Distance( m_vertices[ rowStart ], m_vertices[ rowStart - vertLeft ] );
                    xIt = 0;
                    m_uv[ rowStart ] = new Vector2( 0, m_uvMapType == EUVMapType.Tile ? yIt : yIt / ylen );

                    int col = 1;
                    while ( col < vertLeft )
                    {
                        xIt += Vector3.Distance( m_vertices[ rowStart + col - 1 ], m_vertices[ rowStart + col ] );
                        m_uv[ rowStart + col ] = new Vector2( m_uvMapType == EUVMapType.Tile ? xIt : xIt / m_width, m_uvMapType == EUVMapType.Tile ? yIt : yIt / ylen );
                        ++col;
                    }

                    rowStart += vertLeft;
                }
            }
            m_mesh.uv = m_uv;

            // Prepare Displaying
            m_mesh.RecalculateNormals();
            m_mesh.Optimize();
            m_mesh.RecalculateBounds();
            MeshFilter mf = GetComponent< MeshFilter >();
            mf.mesh = m_mesh;

            // The mesh already holds its own copy of the data, so the working arrays are released.
            m_vertices = null;
            m_triangles = null;
            m_uv = null;
        }

        if ( m_geomInvalid )
        {
            gameObject.SetActive( false );
        }
    }



    public void InvalidateTracking()
    {
        for ( int s = 0; s < m_trackedShips.Count; ++s )
        {
            m_trackedShips[ s ].Tracked = false;
        }
    }

    public void CleanupTracking()
    {
        int i = 0;
        while ( i < m_trackedShips.Count )
        {
            if ( m_trackedShips[ i ].Tracked == false )
            {
                m_trackedShips.RemoveAt( i );
            }
            else
            {
                ++i;
            }
        }
    }

    /// <summary>
    /// These bounds stay at -1 until ComputeMesh succeeds.
    /// </summary>
    protected float m_beginTime = -1;
    protected float m_endTime = -1;
    protected float m_beginTransversalRatio = -1;
    protected float m_endTransversalRatio = -1;

    public void Apply( TrackProceduralData.TrackData trackData, ShipBehavior ship )
    {
        if ( m_geomInvalid )
        {
            return;
        }

        bool inTime = trackData.Time >= m_beginTime && trackData.Time <= m_endTime;
        // Begin after end covers a patch across the point where track time wraps: with begin 0.95
        // and end 0.05, a ship at 0.02 counts as inside.
        if ( m_beginTime > m_endTime )
        {
            inTime = trackData.Time >= m_beginTime || trackData.Time <= m_endTime;
        }

        bool inRange = inTime && trackData.TransversalRatio >= m_beginTransversalRatio && trackData.TransversalRatio <= m_endTransversalRatio;

        switch ( m_scope )
        {
            case EScope.Hover:
                if ( inRange )
                {
                    DoApply( ship );
                }
                break;
            // A ship with no entry that is in range gets DoApply and a new entry. A ship that
            // already has an entry only has its flag updated, so staying inside or re-entering
            // fires nothing until CleanupTracking has removed the entry of a ship that was out of
            // range.
            case EScope.OnEnter:
                bool found = false;
                for ( int i = 0; i < m_trackedShips.Count; ++i )
                {
                    if ( m_trackedShips[i].InstanceID == ship.GetInstanceID() )
                    {
                        found = true;
                        m_trackedShips[ i ].Tracked = inRange;
                        break;
                    }
                }

                if ( !found && inRange )
                {
                    DoApply( ship );
                    m_trackedShips.Add( new TrackingEntry() { InstanceID = ship.GetInstanceID(), Tracked = true } );
                }
                break;
        }
    }

    public abstract void DoApply( ShipBehavior ship );

    List< TrackingEntry > m_trackedShips = new List< TrackingEntry >( 2 );
}
