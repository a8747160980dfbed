/*
 * Base for conditions whose Evaluate appends the matching track sections, starting at a given
 * section index, and reports a match; Reset zeroes the shared section counter.
 */
using System.Collections.Generic;

using UnityEngine;

public abstract class ITrackDecorationCondition : MonoBehaviour {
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

    protected int m_currentSection = 0;
    public abstract bool Evaluate(Track track, int startSectionIndex, ref List<TrackSection> sections);

    public virtual void Reset() {
        m_currentSection = 0;
    }
}
