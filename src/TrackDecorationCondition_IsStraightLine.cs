using System.Collections.Generic;
using UnityEngine;

public class TrackDecorationCondition_IsStraightLine : ITrackDecorationCondition {
    [SerializeField]
    [Tooltip("The minimum angle value to search for on the spline")]
    float m_maxTrackAngle = 15.0f;
    const float m_angleOverLengthRatio = 0.35f; // control how much importance to give to the length of a spline when computing intersection between two splines (a very small spline will have less value, meaning the next turn will be taken as main angle of the spline)
    const int m_maxNumSectionForward = 10;

    /// <summary>
    /// Walks up to ten sections forward and keeps the leading run whose accumulated weighted
    /// heading change stays under m_maxTrackAngle.
    /// </summary>
    public override bool Evaluate(Track track, int startSectionIndex, ref List<TrackSection> sections) {
        // Initialization
        float totalAngle = 0.0f;
        List<float> sectionAngles = new List<float>();
        for (int i = 0; i < m_maxNumSectionForward; ++i) {
            // Check direction from current section
            int currentSectionIndex = startSectionIndex + i;
            // Section n starts at control point n * 3 for a cubic spline, because neighbouring
            // curves share an anchor.
            int sectionControlPointOffset = track.ComputeSectionIndex(currentSectionIndex) * (track.TrackSpline.ControlPointsPerCurveCount - 1);
            Vector3 startPoint = track.TrackSpline.GetControlPoint(sectionControlPointOffset);
            Vector3 startDirection = track.TrackSpline.GetControlPoint(sectionControlPointOffset + 1) - startPoint;

            // Check direction with spline next section
            int nextSectionIndex = startSectionIndex + i + 1;
            sectionControlPointOffset = track.ComputeSectionIndex(nextSectionIndex) * (track.TrackSpline.ControlPointsPerCurveCount - 1);
            Vector3 endPoint = track.TrackSpline.GetControlPoint(sectionControlPointOffset);
            // The incoming tangent at the next section's start anchor gives the heading at the end
            // of the current section.
            Vector3 endDirection = endPoint - track.TrackSpline.GetControlPoint(sectionControlPointOffset - 1);

            // Compute angle
            float currentDistance = track.TrackSpline.GetCurvePointsDistance(track.ComputeSectionIndex(currentSectionIndex));
            // Angles are measured on the horizontal plane, with the sign of the turn taken from
            // the vertical part of the cross product.
            float newSectionAngle = Vector3.Angle(Vector3.ProjectOnPlane(startDirection, Vector3.up), Vector3.ProjectOnPlane(endDirection, Vector3.up)) * Mathf.Sign(Vector3.Cross(endDirection, startDirection).y);
            // Damps turns that are small relative to length: a 10 degree bend over 100 units
            // becomes 10 * min(1, 10 / 100 * 0.35) = 0.35 degrees.
            newSectionAngle *= Mathf.Min(1.0f, Mathf.Abs(newSectionAngle) / currentDistance * m_angleOverLengthRatio); // control how much we take the spline's length into account to get detect a maximum angle
            totalAngle += newSectionAngle;
            if (Mathf.Abs(newSectionAngle) < m_maxTrackAngle) {
                // This isn't too much of a turn, let's add our section
                sections.Add(track.Sections[track.ComputeSectionIndex(currentSectionIndex)]);
                sectionAngles.Add(newSectionAngle);
            } else {
                // A sharp section ends the line: it is left out, and so is its angle
                totalAngle -= newSectionAngle;
                break;
            }
            if (Mathf.Abs(totalAngle) >= m_maxTrackAngle) {
                break;
            }
        }

        // Pops the latest sections until the total drops under the limit, so the sections that
        // caused the overflow are dropped.
        if (Mathf.Abs(totalAngle) >= m_maxTrackAngle) {
            while (Mathf.Abs(totalAngle) >= m_maxTrackAngle && sections.Count > 0) {
                // Remove from the stack any unwanted section
                totalAngle -= sectionAngles[sectionAngles.Count - 1];
                sections.RemoveAt(sections.Count - 1);
                sectionAngles.RemoveAt(sectionAngles.Count - 1);
            }
        }
        
        return sections.Count > 0;
    }
}
