/*
 * Places an ornament on one border of the track, facing along the track direction with the track
 * normal or world up as its up. The time variant uses the sample's track projection and the
 * distance variant uses its closest border projection. Right-side ornaments are turned half a
 * turn, ornaments with a terrain object are dropped to terrain height, and the result is false
 * exactly when m_placeWithGeometry is set.
 */
using UnityEngine;
using Utils;

public class TrackOrnament_Simple : ITrackOrnament {

    public override bool ComputeTransformAtTime( Track track, TrackSection section, float t, TrackSectionMesh.ETrackSide trackSide, EnvironmentManager environmentManager )
    {
        TrackProceduralData.TrackData trackData = new TrackProceduralData.TrackData();
        track.GetProceduralBorderData_Time( section.LocalToGlobalT( t ), trackSide, ref trackData );

        Quaternion rot = new Quaternion();
        rot.SetLookRotation( trackData.TrackDirection, m_followTrackTwist ? trackData.TrackNormal : Vector3.up );
        transform.rotation = rot;
        transform.position = trackData.TrackProjection;
        if ( trackSide == TrackSectionMesh.ETrackSide.Right )
        {
            // Rotate defaults to local space, so this turns the ornament about its own up axis to
            // face the other way.
            transform.Rotate( Vector3.up, 180 );
        }

        ComputeTerrainPosition( environmentManager );

        return ComputeGeometryPosition( track );
    }

    public override bool ComputeTransformAtDistance( Track track, TrackSection section, float distance, TrackSectionMesh.ETrackSide trackSide, EnvironmentManager environmentManager )
    {
        TrackProceduralData.TrackData trackData = new TrackProceduralData.TrackData();
        track.GetProceduralBorderData_Distance( section.LocalToGlobalDistance( distance ), trackSide, ref trackData );

        Quaternion rot = new Quaternion();
        rot.SetLookRotation( trackData.TrackDirection, m_followTrackTwist ? trackData.TrackNormal : Vector3.up );
        transform.rotation = rot;
        transform.position = trackData.ClosestBorderProjection;
        if ( trackSide == TrackSectionMesh.ETrackSide.Right )
        {
            transform.Rotate( Vector3.up, 180 );
        }

        ComputeTerrainPosition( environmentManager );

        return ComputeGeometryPosition( track );
    }

    /// <summary>
    /// Asks the track whether the first child MeshRenderer found intersects it.
    /// </summary>
    bool Intersects( Track track )
    {
        return track.Intersects( GetComponentInChildren< MeshRenderer >() );
    }

    bool ComputeGeometryPosition( Track track )
    {
        return !m_placeWithGeometry;
    }

    void ComputeTerrainPosition( EnvironmentManager environmentManager )
    {
        // Only ornaments with a TerrainObject child are moved, and only their height changes.
        if ( GetComponentInChildren<TerrainObject>() != null )
        {
            Vector3 pos = transform.position;
            pos.y = environmentManager.GetTerrainHeight( pos.x, pos.z );
            transform.position = pos;
        }
    }
}
