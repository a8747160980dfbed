using UnityEngine;


/// <summary>
/// Marker component: a track ornament with one in its hierarchy has its height snapped to the
/// terrain when it is placed (TrackOrnament_Simple).
/// </summary>
public class TerrainObject : MonoBehaviour
{
}
