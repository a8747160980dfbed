using UnityEngine;
using Utils;

/// <summary>
/// Base class for track ornaments.
/// </summary>
public abstract class ITrackOrnament : MonoBehaviour {

    /// <summary>
    /// Checks whether or not the ornament should be set using its meshes (only available for the none procedural ornaments).
    /// </summary>
    [SerializeField]
    protected bool m_placeWithGeometry = false;

    /// <summary>
    /// Checks whether or not the ornament should be oriented so the up vector matches the track normal vector.
    /// </summary>
    [SerializeField]
    protected bool m_followTrackTwist;

    /// <summary>
    /// Checks whether or not the track twist should be adjusted if misplaced by the user.
    /// </summary>
    [SerializeField]
    protected bool m_adjustIfMisplaced = false;

    /// <summary>
    /// Places the ornament at a curve parameter along the section; returns false when the placement
    /// should be rejected.
    /// </summary>
    public abstract bool ComputeTransformAtTime( Track track, TrackSection section, float t, TrackSectionMesh.ETrackSide trackSide, EnvironmentManager environmentManager );
    /// <summary>
    /// Same as ComputeTransformAtTime but positions by distance along the section, converted to a
    /// global distance before sampling.
    /// </summary>
    public abstract bool ComputeTransformAtDistance( Track track, TrackSection section, float distance, TrackSectionMesh.ETrackSide trackSide, EnvironmentManager environmentManager );
}
