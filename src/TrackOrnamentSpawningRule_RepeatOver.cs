/*
 * Places ornaments in left-right pairs every m_repeatDistance, as distance offsets within each
 * section mesh. The running offset m_distance carries over between sections and between calls, so
 * Reset must seed it first.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackOrnamentSpawningRule_RepeatOver : ITrackOrnamentSpawningRule {
    [SerializeField]
    float m_repeatDistance = 10.0f;

    [SerializeField]
    bool m_skipFirst = false;

    float m_distance;

    public override void ComputeSpawnInfo(ref List<SSpawnInfo> spawnInfo, List<TrackSection> sections, bool skipIfNoBorder) {
        TrackSectionMesh.ETrackSide trackSide = TrackSectionMesh.ETrackSide.Left;
        foreach (TrackSection section in sections) {
            trackSide = TrackSectionMesh.ETrackSide.Left;
            bool spawn = true;
            while (spawn) {
                // The offset only advances after a right spot, so pairs always stay whole. For
                // example, length 25, repeat 10 and offset 0 give pairs at 0, 10 and 20. Then 30
                // exceeds 25, which leaves 5 for the next section.
                if (m_distance > section.SectionMesh.Length) {
                    m_distance -= section.SectionMesh.Length;
                    spawn = false;
                }

                if (spawn) {
                    AddSpawnInfo(ref spawnInfo, section, SSpawnInfo.ELocationType.DistanceBased, m_distance, trackSide, skipIfNoBorder);
                }

                if (trackSide == TrackSectionMesh.ETrackSide.Right) {
                    m_distance += m_repeatDistance;
                }

                trackSide = (trackSide == TrackSectionMesh.ETrackSide.Left) ? TrackSectionMesh.ETrackSide.Right : TrackSectionMesh.ETrackSide.Left;
            }
        }
    }

    public override void Reset() {
        base.Reset();
        // With m_skipFirst set, the first pair is at m_repeatDistance instead of 0.
        m_distance = m_skipFirst ? m_repeatDistance : 0.0f;
    }
}
