/*
 * Base for ornament spawning rules. Subclasses override ComputeSpawnInfo to list spawn spots.
 * SpawnOrnaments caps that list, instantiates a randomly picked prefab for each spot under the
 * decorator, places it by distance or time along the spot's section, and keeps only the ornaments
 * that were placed. AddSpawnInfo is the helper subclasses use to append spots; it drops spots on a
 * side that has no border.
 */
using System.Collections.Generic;

using UnityEngine;

public abstract class ITrackOrnamentSpawningRule : MonoBehaviour {
    public struct SSpawnInfo {
        public enum ELocationType {
            TimeBased,
            DistanceBased
        }

        public TrackSection m_section;
        public ELocationType m_locationType;
        public float m_spawnValue;
        public TrackSectionMesh.ETrackSide m_trackSide;
    }

    public Track Track { protected get; set; }

    protected int m_currentSection = 0;

    public virtual bool GetNextSpawn(ref SSpawnInfo spawnInfo) {
        return false;
    }

    public virtual void Reset() { }

    /// <summary>
    /// The default adds nothing, so a rule that does not override this spawns no ornaments.
    /// </summary>
    public virtual void ComputeSpawnInfo(ref List<SSpawnInfo> spawnInfo, List<TrackSection> sections, bool skipIfNoBorder) { }

    public int SpawnOrnaments(TrackDecorator decorator, Track track, List<ITrackOrnament> ornaments, List<ITrackOrnament> leftSideOrnaments, List<ITrackOrnament> rightSideOrnaments, List<TrackSection> sections, EnvironmentManager environmentManager, bool skipIfNoBorder, int maxNumber, ref List<ITrackOrnament> spawnedOrnaments) {
        int numSpawned = 0;

        // Take care of the size of the ornament + padding between other elements + proximity of other blocks (to avoid being generated on the side)
        List<SSpawnInfo> spawnInfo = new List<SSpawnInfo>();
        ComputeSpawnInfo(ref spawnInfo, sections, skipIfNoBorder);

        // A negative maxNumber means no cap. The cap is applied before placement, so spots that
        // later fail still use up quota. For example, maxNumber 2 with 5 spots keeps only the
        // first 2.
        if (maxNumber >= 0 && spawnInfo.Count > maxNumber) {
            spawnInfo.RemoveRange(maxNumber, spawnInfo.Count - maxNumber);
        }

        foreach (SSpawnInfo info in spawnInfo) {
            // The shared list is the default. A side list replaces it only when that list is
            // non-empty and the spot is on that side. The chosen list must be non-empty, because
            // the integer Random.Range excludes its upper bound.
            List<ITrackOrnament> currentOrnaments = ornaments;
            if (leftSideOrnaments.Count > 0 && info.m_trackSide == TrackSectionMesh.ETrackSide.Left) {
                currentOrnaments = leftSideOrnaments;
            }

            if (rightSideOrnaments.Count > 0 && info.m_trackSide == TrackSectionMesh.ETrackSide.Right) {
                currentOrnaments = rightSideOrnaments;
            }

            // Instantiate the ornament
            ITrackOrnament currOrnament = Instantiate(currentOrnaments[Random.Range(0, currentOrnaments.Count)]);
            currOrnament.transform.parent = decorator.transform;

            bool worked = false;
            if (info.m_locationType == SSpawnInfo.ELocationType.DistanceBased) {
                worked = currOrnament.ComputeTransformAtDistance(track, info.m_section, info.m_spawnValue, info.m_trackSide, environmentManager);
            } else {
                worked = currOrnament.ComputeTransformAtTime(track, info.m_section, info.m_spawnValue, info.m_trackSide, environmentManager);
            }

            // A failed placement is destroyed so no unplaced object stays under the decorator.
            // Only successful placements are counted and returned.
            if (!worked) {
                Destroy(currOrnament.gameObject);
            } else {
                spawnedOrnaments.Add(currOrnament);
                ++numSpawned;
            }
        }

        return numSpawned;
    }

    protected void AddSpawnInfo(ref List<SSpawnInfo> spawnInfo, TrackSection section, SSpawnInfo.ELocationType locationType, float spawnValue, TrackSectionMesh.ETrackSide trackSide, bool skipIfNoBorder) {
        // When skipIfNoBorder is set, a spot on a side whose section border is null is dropped
        // without notice. Callers can therefore get fewer spots than they asked for.
        if (skipIfNoBorder) {
            if ((trackSide == TrackSectionMesh.ETrackSide.Left && section.SectionLeftBorder == null) || (trackSide == TrackSectionMesh.ETrackSide.Right && section.SectionRightBorder == null)) {
                return;
            }
        }

        spawnInfo.Add(new SSpawnInfo() {
            m_section = section,
            m_locationType = locationType,
            m_spawnValue = spawnValue,
            m_trackSide = trackSide
        });
    }
}
