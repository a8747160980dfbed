using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A zigzag is at least two turns of alternating direction, each found with the turn conditions,
/// tried first starting left and then starting right.
/// </summary>
public class TrackDecorationCondition_IsZigZag : ITrackDecorationCondition {
    [System.Serializable]
    struct STurnConditions {
        [Tooltip("The condition used to check left turns")]
        public TrackDecorationCondition_IsTurn m_leftTurnCondition;

        [Tooltip("The condition used to check right turns")]
        public TrackDecorationCondition_IsTurn m_rightTurnCondition;
    }

    [Tooltip("List of conditions used to check sharp turns")]
    [SerializeField]
    List<STurnConditions> m_turnConditions;
    const float m_angleOverLengthRatio = 0.35f; // control how much importance to give to the length of a spline when computing intersection between two splines (a very small spline will have less value, meaning the next turn will be taken as main angle of the spline)
    const int m_minNumSectionForward = 1;
    const float m_maxDistanceForward = 200.0f;
    enum EDirection { Left, Right }

    void Start() {
        foreach (STurnConditions tc in m_turnConditions) {
            if (tc.m_leftTurnCondition == null || tc.m_rightTurnCondition == null) {
                Debug.LogError("Missing member in TrackDecorationCondition_IsZigZag");
                break;
            }
        }
    }

    public override bool Evaluate(Track track, int startSectionIndex, ref List<TrackSection> sections) {
        bool match = IsZigZag(track, startSectionIndex, ref sections, EDirection.Left);

        if (!match) {
            match = IsZigZag(track, startSectionIndex, ref sections, EDirection.Right);
        }
        return match;
    }

    /// <summary>
    /// Each matched turn restarts the search right after its last section and flips the direction;
    /// sections from all the turns stay in the list, unless fewer than two turns matched.
    /// </summary>
    bool IsZigZag(Track track, int startSectionIndex, ref List<TrackSection> sections, EDirection startDirection) {
        int firstIndex = sections.Count;
        int numTurn = 0;
        EDirection currDirection = startDirection;
        bool match = true;
        while (match) {
            match = false;

            foreach (STurnConditions tc in m_turnConditions) {
                ITrackDecorationCondition currCondition = (currDirection == EDirection.Left) ? tc.m_leftTurnCondition : tc.m_rightTurnCondition;

                if (currCondition.Evaluate(track, startSectionIndex, ref sections)) {
                    match = true;

                    startSectionIndex = track.ComputeSectionIndex(sections[sections.Count - 1].SectionIndex + 1);
                    currDirection = (currDirection == EDirection.Left) ? EDirection.Right : EDirection.Left;
                    ++numTurn;
                    break;
                }
            }
        }
        // A single turn is not a zigzag: its sections are taken out again, so a right-start retry
        // after a failed left start does not append after them.
        if (numTurn < 2) {
            sections.RemoveRange(firstIndex, sections.Count - firstIndex);
        }
        return numTurn > 1;
    }
}
