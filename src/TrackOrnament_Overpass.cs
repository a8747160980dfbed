/*
 * Places an overpass across the track at a section time or distance: the root goes to the
 * centreline point, the two anchors to the left and right border projections, and the middle group
 * is centred and stretched between them. The two entry points differ only in how they query the
 * track, and both return true. Orientation follows the track normal when m_followTrackTwist is
 * set, otherwise world up.
 */
using UnityEngine;

public class TrackOrnament_Overpass : ITrackOrnament
{

    [SerializeField]
    GameObject m_leftAnchor = null;
    [SerializeField]
    GameObject m_rightAnchor = null;
    [SerializeField]
    GameObject m_middleGroup = null;

    /// <summary>
    /// World distance between the anchors; after placement it is the span between the two border
    /// projections.
    /// </summary>
    public float Span { get { return Vector3.Distance( m_leftAnchor.transform.position, m_rightAnchor.transform.position ); } }

    public override bool ComputeTransformAtTime( Track track, TrackSection section, float t, TrackSectionMesh.ETrackSide trackSide, EnvironmentManager environmentManager )
    {
        TrackProceduralData.TrackData center = new TrackProceduralData.TrackData();
        track.GetProceduralCenterData_Time( section.LocalToGlobalT( t ), ref center );
        TransformCenter( section, center.CenterPosition, center.CenterDirection, center.TrackNormal );

        TrackProceduralData.TrackData left = new TrackProceduralData.TrackData();
        track.GetProceduralBorderData_Time( section.LocalToGlobalT( t ), TrackSectionMesh.ETrackSide.Left, ref left );

        TrackProceduralData.TrackData right = new TrackProceduralData.TrackData();
        track.GetProceduralBorderData_Time( section.LocalToGlobalT( t ), TrackSectionMesh.ETrackSide.Right, ref right );

        TransformElements( left.ClosestBorderProjection, right.ClosestBorderProjection, center.CenterDirection, center.TrackNormal );

        return true;
    }

    public override bool ComputeTransformAtDistance( Track track, TrackSection section, float distance, TrackSectionMesh.ETrackSide trackSide, EnvironmentManager environmentManager )
    {
        TrackProceduralData.TrackData center = new TrackProceduralData.TrackData();
        track.GetProceduralCenterData_Distance( section.LocalToGlobalDistance( distance ), ref center );
        TransformCenter( section, center.CenterPosition, center.CenterDirection, center.TrackNormal );

        TrackProceduralData.TrackData left = new TrackProceduralData.TrackData();
        track.GetProceduralBorderData_Distance( section.LocalToGlobalDistance( distance ), TrackSectionMesh.ETrackSide.Left, ref left );

        TrackProceduralData.TrackData right = new TrackProceduralData.TrackData();
        track.GetProceduralBorderData_Distance( section.LocalToGlobalDistance( distance ), TrackSectionMesh.ETrackSide.Right, ref right );

        TransformElements( left.ClosestBorderProjection, right.ClosestBorderProjection, center.CenterDirection, center.TrackNormal );

        return true;
    }

    private void TransformCenter( TrackSection section, Vector3 pos, Vector3 dir, Vector3 normal )
    {
        // The ornament is parented to the section before its world position and rotation are set.
        transform.parent = section.transform;
        transform.position = pos;
        Quaternion rot = new Quaternion();
        rot.SetLookRotation( dir, m_followTrackTwist ? normal : Vector3.up );
        transform.rotation = rot;
    }

    private void TransformElements( Vector3 leftAnchorPos, Vector3 rightAnchorPos, Vector3 dir, Vector3 normal )
    {
        // Measured before the anchors move, because the middle group's x scale is the new spacing
        // divided by this one: anchors 10 apart placed 15 apart give a scale of 1.5.
        float initialDistance = Vector3.Distance( m_leftAnchor.transform.position, m_rightAnchor.transform.position );

        m_leftAnchor.transform.position = leftAnchorPos;
        m_rightAnchor.transform.position = rightAnchorPos;

        Quaternion rot = new Quaternion();
        rot.SetLookRotation( dir, m_followTrackTwist ? normal : Vector3.up );
        m_leftAnchor.transform.rotation = rot;
        rot = new Quaternion();
        rot.SetLookRotation( dir, m_followTrackTwist ? normal : Vector3.up );
        m_rightAnchor.transform.rotation = rot;

        Vector3 middlePoint = ( leftAnchorPos + rightAnchorPos ) * 0.5f;
        // Only x and z move to the midpoint; the group keeps its current height.
        m_middleGroup.transform.position = new Vector3( middlePoint.x, m_middleGroup.transform.position.y, middlePoint.z );

        float scale = Vector3.Distance( m_leftAnchor.transform.position, m_rightAnchor.transform.position ) / initialDistance;
        m_middleGroup.transform.localScale = new Vector3( scale, 1, 1 );
        rot = new Quaternion();
        // Forward is the left-to-right span crossed with the up vector, which puts the group's
        // local x along the span, the axis that was scaled.
        rot.SetLookRotation( Vector3.Cross( ( rightAnchorPos - leftAnchorPos ), m_followTrackTwist ? normal : Vector3.up ), m_followTrackTwist ? normal : Vector3.up );
        m_middleGroup.transform.rotation = rot;
    }
}
