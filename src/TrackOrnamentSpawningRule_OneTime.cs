/*
 * Produces one time-based spawn spot per call. The position type picks the first, middle or last
 * section and a fraction along it. The side setting gives either a fixed side or a coin flip.
 * Sections must be non-empty.
 */
using System.Collections.Generic;

using UnityEngine;

public class TrackOrnamentSpawningRule_OneTime : ITrackOrnamentSpawningRule {
    public enum ETrackSide { Random, Left, Right }
    public enum EPositionType { BeforeSection, WithinSection, AfterSection }

    [Tooltip("The side of the track to spawn the ornament at")]
    [SerializeField]
    ETrackSide m_trackSide;

    [SerializeField]
    [Tooltip("The direction of the turn")]
    EPositionType m_posType;

    public override void ComputeSpawnInfo(ref List<SSpawnInfo> spawnInfo, List<TrackSection> sections, bool skipIfNoBorder) {
        TrackSection spawnSection = null;
        float sectionSpawnValue = 0.0f;
        switch (m_posType) {
            case EPositionType.BeforeSection:
                spawnSection = sections[0];
                sectionSpawnValue = 0.0f;
                break;

            case EPositionType.WithinSection:
                // Halving picks the middle. With 4 sections, index 2 at 0.0 is the boundary
                // between the two halves. With 3 sections, index 1 at 0.5 is the centre of the
                // middle section.
                spawnSection = sections[sections.Count >> 1];
                sectionSpawnValue = (sections.Count % 2 == 0) ? 0.0f : 0.5f;
                break;

            case EPositionType.AfterSection:
                spawnSection = sections[sections.Count - 1];
                sectionSpawnValue = 1.0f;
                break;
        }

        TrackSectionMesh.ETrackSide trackSide = TrackSectionMesh.ETrackSide.Left;
        switch (m_trackSide) {
            case ETrackSide.Left:
                trackSide = TrackSectionMesh.ETrackSide.Left;
                break;
            case ETrackSide.Right:
                trackSide = TrackSectionMesh.ETrackSide.Right;
                break;
            case ETrackSide.Random:
                // A value above 0.5 gives left, otherwise right.
                trackSide = Random.value > 0.5f ? TrackSectionMesh.ETrackSide.Left : TrackSectionMesh.ETrackSide.Right;
                break;
        }

        // This spot may still be dropped when skipIfNoBorder is set and the chosen side has no
        // border.
        AddSpawnInfo(ref spawnInfo, spawnSection, SSpawnInfo.ELocationType.TimeBased, sectionSpawnValue, trackSide, skipIfNoBorder);
    }
}
