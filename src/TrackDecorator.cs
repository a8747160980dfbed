using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TrackDecorator : MonoBehaviour {
    [System.Serializable]
    struct SRuleGroupCombination {
        public List<TrackDecorationRuleGroup> m_ruleGroups;
    }

    [SerializeField]
    [Tooltip("List of rules to use for spawning ornaments")]
    List<SRuleGroupCombination> m_ruleSet = new List<SRuleGroupCombination>();

    /// <summary>
    /// Each rule set goes over the whole track on its own; inside a set the first matching rule
    /// group claims the sections, and adjacent matches of the same group are merged before
    /// spawning.
    /// </summary>
    public void DecorateTrack(Track track, EnvironmentManager environmentManager) {
        // Make sure this track can be modified efficiently
        track.BeginDecorate();

        List<TrackSection> currentValidSections = new List<TrackSection>();
        List<ITrackOrnament> currentOrnaments = new List<ITrackOrnament>();
        List<ITrackOrnament> currentLeftSideOrnaments = new List<ITrackOrnament>();
        List<ITrackOrnament> currentRightSideOrnaments = new List<ITrackOrnament>();
        TrackDecorationRuleGroup currentRuleGroup = null;

        List<GameObject> combinedGameObject = new List<GameObject>();

        foreach (SRuleGroupCombination ruleSet in m_ruleSet) {
            if (ruleSet.m_ruleGroups != null && ruleSet.m_ruleGroups.Count > 0) {
                // Reset the state of all the rules
                foreach (TrackDecorationRuleGroup rule in ruleSet.m_ruleGroups) {
                    rule.Reset();
                }

                // Reset variables
                currentValidSections.Clear();
                currentOrnaments.Clear();
                currentLeftSideOrnaments.Clear();
                currentRightSideOrnaments.Clear();
                combinedGameObject.Clear();
                currentRuleGroup = null;

                // Go over each section in the track
                int i = 0;
                while (i < track.Sections.Count) {
                    int startSectionIndex = i;
                    TrackSection section = track.Sections[i];

                    bool canSkipThisSection = false;
                    // Go over the list of rules. The first to return Apply true will be the one to decorate the track for this section
                    foreach (TrackDecorationRuleGroup rule in ruleSet.m_ruleGroups) {
                        List<TrackSection> candidateSections = new List<TrackSection>();
                        List<ITrackOrnament> candidateOrnaments = new List<ITrackOrnament>();
                        List<ITrackOrnament> candidateLeftSideOrnaments = new List<ITrackOrnament>();
                        List<ITrackOrnament> candidateRightSideOrnaments = new List<ITrackOrnament>();
                        List<ITrackOrnament> ornaments = new List<ITrackOrnament>();

                        // The rule receives the real index of the section, which the loop then
                        // uses to jump past the matched run.
                        if (rule.Apply(this, track, section.SectionIndex, environmentManager, ref candidateSections, ref candidateOrnaments, ref candidateLeftSideOrnaments, ref candidateRightSideOrnaments)) {                            
                            // Parts of combination? If so, decorate the previous ones before continuing
                            if (currentValidSections.Count == 0 || candidateSections[0].SectionIndex != currentValidSections[currentValidSections.Count - 1].SectionIndex + 1 || currentRuleGroup != rule) {
                                // If this is a new group, add the decoration for the previews one. Also we are a new group, hence the last section iteration should stop - numbers might be different
                                if (currentValidSections.Count > 0) {
                                    // Proceed to the decoration first
                                    currentRuleGroup.SpawnOrnaments(this, track, currentOrnaments, currentLeftSideOrnaments, currentRightSideOrnaments, currentValidSections, environmentManager, ref ornaments);
                                    currentValidSections.Clear();
                                }
                                currentOrnaments = candidateOrnaments;
                                currentLeftSideOrnaments = candidateLeftSideOrnaments;
                                currentRightSideOrnaments = candidateRightSideOrnaments;
                                currentRuleGroup = rule;

                                foreach (ITrackOrnament currOrnament in ornaments) {
                                    // Mesh objects from spawned ornaments are gathered for static
                                    // batching at the end of the rule set.
                                    combinedGameObject.AddRange(currOrnament.GetComponentsInChildren<MeshFilter>().Select(mesh => mesh.gameObject));
                                }
                            }

                            // Add the sections
                            currentValidSections.AddRange(candidateSections);

                            canSkipThisSection = true;                           
                            break;
                        }
                    }

                    if (!canSkipThisSection) {
                        ++i;
                    } else {
                        // Continue after the last matched section so sections already claimed are
                        // not checked again.
                        i = currentValidSections[currentValidSections.Count - 1].SectionIndex + 1;

                        // A match can wrap past the track end to a lower index, which would loop
                        // forever, so the pass stops.
                        if (i <= startSectionIndex) {
                            // Do not allow the track to go back to a previous section. This might invalidate the entire code.
                            break;
                        }
                    }
                }

                // The last pending run has no following match to trigger its spawn, so it is
                // spawned here.
                if (currentValidSections.Count > 0) {
                    List<ITrackOrnament> ornaments = new List<ITrackOrnament>();
                    currentRuleGroup.SpawnOrnaments(this, track, currentOrnaments, currentLeftSideOrnaments, currentRightSideOrnaments, currentValidSections, environmentManager, ref ornaments);
                    foreach (ITrackOrnament currOrnament in ornaments) {
                        combinedGameObject.AddRange(currOrnament.GetComponentsInChildren<MeshFilter>().Select(mesh => mesh.gameObject));
                    }
                }

                // Batched objects are rooted under this decorator; the list is cleared for each
                // rule set, so every set is combined separately.
                StaticBatchingUtility.Combine(combinedGameObject.ToArray(), gameObject);
            } else {
                Debug.LogWarning("A track decoration rule is not setup properly.");
            }
        }

        // Reset the optimization state - the track is update-to-date at this point
        track.EndDecorate();
    }

    /// <summary>
    /// Destroys every child, including all placed ornaments; Destroy takes effect at the end of the
    /// frame.
    /// </summary>
    public void Clear() {
        List<GameObject> children = new List<GameObject>();

        foreach (Transform child in transform) {
            children.Add(child.gameObject);
        }

        children.ForEach(child => Destroy(child));
    }
}
