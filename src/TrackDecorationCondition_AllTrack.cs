/*
 * Always matches and appends only the section at startSectionIndex, so each call covers exactly
 * one section.
 */
using System.Collections.Generic;

using UnityEngine;

public class TrackDecorationCondition_AllTrack : ITrackDecorationCondition {
    public override bool Evaluate(Track track, int startSectionIndex, ref List<TrackSection> sections) {
        // Set the section
        sections.Add(track.Sections[startSectionIndex]);
        return true;
    }
}
