using System.Collections.Generic;

using UnityEngine;

public class TrackDecorationCondition_IsTurn : ITrackDecorationCondition {
    [SerializeField]
    [Tooltip("The direction of the turn")]
    EDirection m_direction;

    [SerializeField]
    [Tooltip("The minimum angle value to search for on the spline")]
    float m_minTrackAngle = 45.0f;

    const float m_angleOverLengthRatio = 0.35f; // control how much importance to give to the length of a spline when computing intersection between two splines (a very small spline will have less value, meaning the next turn will be taken as main angle of the spline)
    const int m_minNumSectionForward = 1;
    const float m_maxDistanceForward = 200.0f;
    enum EDirection { Both, Left, Right }

    /// <summary>
    /// Accumulates the weighted heading change forward, at least one section and up to 200 units,
    /// until the turn reaches m_minTrackAngle in the wanted direction.
    /// </summary>
    public override bool Evaluate(Track track, int startSectionIndex, ref List<TrackSection> sections) {
        bool match = false;

        // Initialization
        float computedDistance = 0.0f;
        float totalAngle = 0.0f;
        int i = 0;
        while (computedDistance < m_maxDistanceForward || i < m_minNumSectionForward) {
            // Check direction from current section
            int currentSectionIndex = startSectionIndex + i;
            int sectionControlPointOffset = track.ComputeSectionIndex(currentSectionIndex) * (track.TrackSpline.ControlPointsPerCurveCount - 1);
            Vector3 startPoint = track.TrackSpline.GetControlPoint(sectionControlPointOffset);
            Vector3 startDirection = track.TrackSpline.GetControlPoint(sectionControlPointOffset + 1) - startPoint;
            Vector3 startUp = track.TrackSpline.GetNormal(track.ComputeSectionIndex(currentSectionIndex) * (track.TrackSpline.ControlPointsPerCurveCount - 1));

            // Check direction with spline next section
            int nextSectionIndex = startSectionIndex + i + 1;
            sectionControlPointOffset = track.ComputeSectionIndex(nextSectionIndex) * (track.TrackSpline.ControlPointsPerCurveCount - 1);
            Vector3 endPoint = track.TrackSpline.GetControlPoint(sectionControlPointOffset);
            Vector3 endDirection = endPoint - track.TrackSpline.GetControlPoint(sectionControlPointOffset - 1);
            Vector3 endUp = track.TrackSpline.GetNormal(track.ComputeSectionIndex(nextSectionIndex) * (track.TrackSpline.ControlPointsPerCurveCount - 1));

            // Angles are projected on the spline normal at mid section, so banked or sloped track
            // still gives the turn relative to its surface.
            Vector3 projectionUp = track.TrackSpline.GetNormal(track.ComputeSectionIndex(currentSectionIndex) * (track.TrackSpline.ControlPointsPerCurveCount - 1), 0.5f);

            // Compute angle
            float currentDistance = track.TrackSpline.GetCurvePointsDistance(track.ComputeSectionIndex(currentSectionIndex));
            computedDistance += currentDistance;
            float angleSign = Mathf.Sign(Vector3.Dot(Vector3.Cross(endDirection, startDirection), projectionUp));
            float newAngle = Vector3.Angle(Vector3.ProjectOnPlane(startDirection, projectionUp), Vector3.ProjectOnPlane(endDirection, projectionUp)) * angleSign;
            // Exactly opposite directions give a zero cross product and therefore no usable sign,
            // so the sign is taken from the chord instead.
            if (Mathf.Abs(newAngle) == 180) {
                // When we have a U turn, the sign is not given properly, due to the lack of Y variation in the results
                newAngle = 180f * Mathf.Sign(Vector3.Cross(endPoint - startPoint, startDirection).y);
            }

            newAngle *= Mathf.Min(1.0f, Mathf.Abs(newAngle) / currentDistance * m_angleOverLengthRatio); // control how much we take the spline's length into account to get detect a maximum angle

            bool isLeft = newAngle > 0.0f;
            // After the first section, stop when the turn goes the wrong way, when the new step
            // adds under a quarter of the total, or when the total is still under a quarter of the
            // minimum angle.
            if (i >= m_minNumSectionForward && ((isLeft && m_direction == EDirection.Right) || (!isLeft && m_direction == EDirection.Left) || (totalAngle != 0.0f && Mathf.Abs(newAngle / totalAngle) < 0.25f) || Mathf.Abs(totalAngle) < m_minTrackAngle * 0.25f)) {
                // We are switching to the other side before our turn is fully complete (shortcut). Choose the lesser evil, return what we have right now
                break;
            }

            totalAngle += newAngle;
            isLeft = totalAngle > 0.0f;

            // Only on success are the sections from the start through the current one added, so a
            // failed search leaves the list untouched.
            if (((isLeft && m_direction == EDirection.Left) || (!isLeft && m_direction == EDirection.Right) || m_direction == EDirection.Both) && Mathf.Abs(totalAngle) >= m_minTrackAngle) {
                for (int s = 0; s <= i; ++s) {
                    sections.Add(track.Sections[track.ComputeSectionIndex(startSectionIndex + s)]);
                }
                match = true;
                break;
            }

            ++i;
        }

        return match;
    }
}
