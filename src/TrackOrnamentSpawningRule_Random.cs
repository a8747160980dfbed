/*
 * Adds m_numOccurrences time-based spots, each in a uniformly picked section at a random fraction
 * on a coin-flip side. Sections must be non-empty, and border filtering may drop some spots.
 */
using System.Collections.Generic;

using UnityEngine;

public class TrackOrnamentSpawningRule_Random : ITrackOrnamentSpawningRule {
    [SerializeField]
    [Tooltip("The side of the track to spawn the ornament at")]
    int m_numOccurrences = 1;

    public override void ComputeSpawnInfo(ref List<SSpawnInfo> spawnInfo, List<TrackSection> sections, bool skipIfNoBorder) {
        for (int i = 0; i < m_numOccurrences; ++i) {
            TrackSection spawnSection = sections[Random.Range(0, sections.Count)];
            AddSpawnInfo(ref spawnInfo, spawnSection, SSpawnInfo.ELocationType.TimeBased, Random.value, (Random.value < 0.5f) ? TrackSectionMesh.ETrackSide.Left : TrackSectionMesh.ETrackSide.Right, skipIfNoBorder);
        }
    }
}
