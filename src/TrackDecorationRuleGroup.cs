/*
 * Pairs OR-combined conditions with one spawning rule and a spawn cap. Apply tries the conditions
 * in list order and stops at the first that matches, adding its sections and its ornament lists to
 * the caller's lists. SpawnOrnaments later passes those lists to the spawning rule along with the
 * remaining quota, and counts the spawned ornaments against m_maxNumber. Reset must run before a
 * new pass to clear the count and the rule and condition state.
 */
using System.Collections.Generic;

using UnityEngine;

public class TrackDecorationRuleGroup : MonoBehaviour {
    [System.Serializable]
    struct SCondition {
        [Tooltip("Condition to determine which type of track section should be affected")]
        public ITrackDecorationCondition m_condition;

        [Tooltip("Flag indicating whether a different set of ornaments should be used for left and right side - if false, m_ornaments will be used, otherwise m_leftSideOrnaments and m_rightSideOrnaments will be used")]
        public bool m_differentiateTrackSides;

        [Tooltip("Ornaments associated with this condition, if m_differentiateTrackSides == false - if several, one of them will be randomly picked for every spawn")]
        public List<ITrackOrnament> m_ornaments;

        [Tooltip("Ornaments associated with this condition for the left track side, if m_differentiateTrackSides == true - if several, one of them will be randomly picked for every spawn")]
        public List<ITrackOrnament> m_leftSideOrnaments;

        [Tooltip("Ornaments associated with this condition for the right track side, if m_differentiateTrackSides == true - if several, one of them will be randomly picked for every spawn")]
        public List<ITrackOrnament> m_rightSideOrnaments;
    }

    [Tooltip("Rule to use for spawning ornaments")]
    [SerializeField]
    ITrackOrnamentSpawningRule m_spawningRule;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    [Tooltip("The probability an object should be ignored if a valid spot is found for this rule")]
    float m_ignoreProbability = 0.0f;

    [Tooltip("Flag indicating if this rule group is for sections with border only")]
    public bool m_skipIfNoBorder;

    [SerializeField]
    [Tooltip("OR combination of conditions used to determine which part of the track should be affected")]
    List<SCondition> m_conditions;

    /// <summary>
    /// Any negative value disables the cap. With 0, SpawnOrnaments returns false before spawning
    /// anything.
    /// </summary>
    [SerializeField]
    [Range(-1, 10)]
    [Tooltip("Maximum number of objects to spawn using this rule. 0 means no maximum.")]
    int m_maxNumber = -1;
    /// <summary>
    /// Counts the ornaments spawned since the last Reset. It only advances while m_maxNumber is
    /// non-negative.
    /// </summary>
    int m_currentNumber = 0;

    public void Reset() {
        // The editor also calls Reset when the component is added, before a rule is assigned.
        if (m_spawningRule != null)
            m_spawningRule.Reset();

        // Each condition's state is reset too, so evaluation restarts from the first section on
        // the next pass.
        foreach (SCondition condition in m_conditions) {
            condition.m_condition.Reset();
        }

        m_currentNumber = 0;
    }

    public bool Apply(TrackDecorator decorator, Track track, int startSectionIndex, EnvironmentManager environmentManager, ref List<TrackSection> sections, ref List<ITrackOrnament> ornaments, ref List<ITrackOrnament> leftSideOrnaments, ref List<ITrackOrnament> rightSideOrnaments) {
        bool match = false;

        // Order matters: the first condition whose Evaluate returns true wins, and later
        // conditions are not evaluated.
        foreach (SCondition condition in m_conditions) {
            if (condition.m_condition.Evaluate(track, startSectionIndex, ref sections)) {
                match = true;
                // Side-specific lists go to the left and right outputs and the shared list goes to
                // the ornaments output. The spawning rule then falls back to the shared list for
                // any side whose list is empty.
                if (condition.m_differentiateTrackSides) {
                    leftSideOrnaments.AddRange(condition.m_leftSideOrnaments);
                    rightSideOrnaments.AddRange(condition.m_rightSideOrnaments);
                } else {
                    ornaments.AddRange(condition.m_ornaments);
                }
                break;
            }
        }

        return match;
    }

    public bool SpawnOrnaments(TrackDecorator decorator, Track track, List<ITrackOrnament> ornaments, List<ITrackOrnament> leftSideOrnaments, List<ITrackOrnament> rightSideOrnaments, List<TrackSection> validSections, EnvironmentManager environmentManager, ref List<ITrackOrnament> spawnedOrnaments) {
        // Random.value is in [0, 1], so with m_ignoreProbability 0.25 about a quarter of calls
        // skip. A value of 0 never skips.
        if ((m_maxNumber >= 0 && m_currentNumber >= m_maxNumber) || Random.value < m_ignoreProbability)
            return false;

        // Passes the remaining quota. For example, a max of 5 with 3 already spawned passes 2. A
        // negative max is passed through unchanged, which the rule treats as no cap.
        int numSpawned = m_spawningRule.SpawnOrnaments(decorator, track, ornaments, leftSideOrnaments, rightSideOrnaments, validSections, environmentManager, m_skipIfNoBorder, m_maxNumber >= 0 ? m_maxNumber - m_currentNumber : m_maxNumber, ref spawnedOrnaments);

        if (m_maxNumber >= 0) {
            m_currentNumber += numSpawned;
        }

        // True means a spawn attempt was made, even if zero ornaments were placed.
        return true;
    }
}
