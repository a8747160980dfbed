/*
 * Builds a race track from a Bezier spline as a chain of TrackSection objects, one per spline
 * curve, linked through PreviousSection/NextSection and closed into a ring when the spline loops.
 * The editor preview path queues section requests in m_sectionsPendingRefresh, and Update rebuilds
 * a capped number of them each frame. The full build path (Generate or FinalizeEditorTrack) runs
 * the shared per-section generation steps with whole-track normal smoothing. It then fills
 * m_trackData for the procedural query methods, spawns modifiers from the per-section save data,
 * places start and finish lines and static-batches the meshes. Sections must exist, through
 * RefreshSections(true), Generate or InsertSection, and TrackSpline must be set before most other
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// The only persisted state is the per-section modifier array in m_sectionsSaveData; geometry is
/// rebuilt from the spline on each generation.
/// </summary>
public class Track : SaveDataContainer<Track.TrackSaveData> {

    /// <summary>
    /// m_sectionIndex stays -1 unless RegisterModifierSaveData creates the entry, which sets it to
    /// the entry's array position; Generate and FinalizeEditorTrack look entries up by position,
    /// not by this field.
    /// </summary>
    [Serializable]
    public class SectionSaveData {
        public int m_sectionIndex = -1;
        public TrackModifier.ModifierSaveData[] m_modifiers;
    }

    [Serializable]
    public class TrackSaveData : SaveableObject {
        public SectionSaveData[] m_sections;

        /// <summary>
        /// Versions the save-data layout; this is separate from the file compatibility version of 1
        /// returned by the container.
        /// </summary>
        public override int GetCurrentVersionNumber() {
            return 0;
        }
    }

    #region Private Members

    //--- Unity inspector

    [Header("Prefabs")]
    [SerializeField]
    private TrackSection m_sectionPrefab = null;
    [SerializeField]
    private TrackOrnament_ExtremityLine m_startLinePrefab = null;
    [SerializeField]
    private TrackOrnament_ExtremityLine m_finishLinePrefab = null;
    [SerializeField]
    private TrackModifier.TrackModifierEntry[] m_modifierPrefabs = null;

    /// <summary>
    /// Scales the bank angle in InflexTrackNormals, which is divided by the distance between
    /// consecutive samples and then multiplied by this ratio.
    /// </summary>
    [SerializeField]
    [Range(0.0f,10.0f)]
    [Header("Auto-Twisting")]
    private float m_twistAngleRatio = 5.0f;
    /// <summary>
    /// When false, both InflexTrackNormals and SmoothTrackNormals write a YOffset of 0 instead of
    /// the computed lift.
    /// </summary>
    [SerializeField]
    private bool m_applyTwistOffset = false;

    /// <summary>
    /// Copied onto each section when it is created and pushed to existing sections through UseLODs.
    /// </summary>
    [Header("Perfs")]
    [SerializeField]
    private bool m_useLOD = true;


    //--- Internal data

    List<TrackSection> m_trackSections = null;
    TrackOrnament_ExtremityLine m_startLine = null;
    TrackOrnament_ExtremityLine m_finishLine = null;
    /// <summary>
    /// Pending preview requests. Entries are added so that an entry's list position equals its
    /// m_sectionIndex, and GenerateEditorPreview writes the processed flag back using
    /// m_sectionIndex as the list position.
    /// </summary>
    private List<SSectionEditorInfo> m_sectionsPendingRefresh = new List<SSectionEditorInfo>();
    /// <summary>
    /// Start position for the preview walks. -1 means no priority and 0 both give a single pass
    /// from the start; a value above 0 makes the walk wrap from the end back to 0.
    /// </summary>
    private int m_refreshPriorityIndex = 0;
    /// <summary>
    /// Filled by ExtractProceduralData on the full build paths and read by every GetProcedural*
    /// method; each generation clears it first.
    /// </summary>
    private TrackProceduralData m_trackData = new TrackProceduralData();
    /// <summary>
    /// Per-Update cap on rebuilt previews. ForceEditorPreviews_Async raises it to 1000 for one
    /// Update, after which Update restores the regular value of 8.
    /// </summary>
    private int m_currentMaxEditorPreviews = m_regularMaxEditorPreviews;
    private const int m_regularMaxEditorPreviews = 8;
    /// <summary>
    /// One entry per section, indexed by section position. It is reused by BuildSaveData and
    /// dropped by ClearInGameOnlyData and ClearModifierSaveData.
    /// </summary>
    private SectionSaveData[] m_sectionsSaveData = null;
    /// <summary>
    /// Holds the sections chosen for one preview pass, kept sorted by SectionIndex.
    /// </summary>
    private List<TrackSection> m_editorPreviewsList = new List<TrackSection>(m_regularMaxEditorPreviews);
    /// <summary>
    /// Pooled flat arrays of per-sample generation info. They are reallocated only when the
    /// required length changes and are returned to the pool in OnDestroy.
    /// </summary>
    private SGenerationInfo[] m_generationInfoCache = null;
    private SGenerationInfo[] m_rawGenerationInfoCache = null;
    private ArrayPool<SGenerationInfo> m_generationInfoPool = new ArrayPool<SGenerationInfo>();
    #endregion

    #region Public Members

    /// <summary>
    /// Its Loop flag and CurveCount decide how many sections exist and whether the chain closes
    /// into a ring.
    /// </summary>
    public Bezier TrackSpline { get; set; }
    public List<TrackSection> Sections { get { return m_trackSections; } }
    public float TrackLength { get { return m_trackData.TrackLength; } }
    /// <summary>
    /// Reciprocal of the first section's transversal subdivision count, for example 4 subdivisions
    /// give 0.25; it throws if there are no sections.
    /// </summary>
    public float SamplingRatio { get { return 1.0f / m_trackSections[0].NumTransversalSubdivisions; } }

    /// <summary>
    /// Setting the same value does nothing; a new value is forwarded to every existing section.
    /// </summary>
    public bool UseLODs {
        get { return m_useLOD; }
        set {
            if (m_useLOD != value) {

                m_useLOD = value;

                if (m_trackSections != null) {
                    for (int i = 0; i < m_trackSections.Count; ++i) {
                        m_trackSections[i].UseLODs = value;
                    }
                }
            }
        }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Treats two requests as equal when their section indices match, ignoring the material and the
    /// processed flag.
    /// </summary>
    private class SectionInfoComparer : IEqualityComparer<SSectionEditorInfo> {

        public bool Equals(SSectionEditorInfo info1, SSectionEditorInfo info2) {
            return info1.m_sectionIndex == info2.m_sectionIndex;
        }

        public int GetHashCode(SSectionEditorInfo obj) {
            return obj.m_sectionIndex.GetHashCode();
        }
    }

    /// <summary>
    /// Pairs a sample with its owning section, so that after smoothing the flat array can be split
    /// back into per-section lists.
    /// </summary>
    private class SGenerationInfo  {

        public TrackSectionMesh.VertexGenerationInfo Info;

        public TrackSection Section { get; set; }

        public void SetNormal(Vector3 normal) {
            Info.Normal = normal;
        }

        public void SetYOffset(float yOffset) {
            Info.YOffset = yOffset;
        }
    }
    #endregion

    #region Unity API

    /// <summary>
    /// Rebuilds pending previews at most m_currentMaxEditorPreviews per frame, then clears the
    /// priority and restores the regular cap. Handled entries stay in the list with m_processed
    /// set.
    /// </summary>
    void Update() {

        if (m_sectionsPendingRefresh.Count > 0) {
            GenerateEditorPreview(m_sectionsPendingRefresh, null, m_currentMaxEditorPreviews);
            m_refreshPriorityIndex = -1;
            m_currentMaxEditorPreviews = m_regularMaxEditorPreviews;
        }
    }

    /// <summary>
    /// Draws a small red sphere at every curvature center stored in the procedural data.
    /// </summary>
    void OnDrawGizmos() {

        foreach (TrackProceduralData.DataEntry dataEntry in m_trackData.m_data) {

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(dataEntry.CurvatureCenter, 0.05f);
        }
    }

    /// <summary>
    /// Returns both pooled caches so the pool can hand them out again.
    /// </summary>
    void OnDestroy() {
        m_generationInfoPool.FreeArray(m_generationInfoCache);
        m_generationInfoCache = null;
        m_generationInfoPool.FreeArray(m_rawGenerationInfoCache);
        m_rawGenerationInfoCache = null;
    }

    #endregion

    #region SaveDataContainer API

    public override int GetFileCompatibilityVersion() {
        return 1;
    }

    /// <summary>
    /// Stores the array reference itself, so later edits to entries, such as ClearModifierSaveData
    /// nulling m_modifiers, are visible through saveData.
    /// </summary>
    public override void BuildSaveData(ref TrackSaveData saveData) {
        saveData.m_sections = m_sectionsSaveData;
    }

    /// <summary>
    /// Only stores the data. Modifiers are spawned from it on the next Generate or
    /// FinalizeEditorTrack, and a null save clears any previous data.
    /// </summary>
    public override void SetFromSaveData(TrackSaveData saveData) {

        if (saveData != null) {
            m_sectionsSaveData = saveData.m_sections;
        }
        else {
            m_sectionsSaveData = null;
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// Handles up to 1000 pending entries right away in a single pass from position 0, because a
    /// priority of 0 disables wrapping.
    /// </summary>
    public void ForceEditorPreviews_Sync() {

        m_refreshPriorityIndex = 0;
        GenerateEditorPreview(m_sectionsPendingRefresh, null, 1000);
    }

    /// <summary>
    /// Defers the work to the next Update but lifts that frame's cap to 1000.
    /// </summary>
    public void ForceEditorPreviews_Async() {
        m_refreshPriorityIndex = 0;
        m_currentMaxEditorPreviews = 1000;
    }

    /// <summary>
    /// Queues every section with its current material and no priority; m_trackSections must not be
    /// null.
    /// </summary>
    public void RegenerateAllPreviews() {
        for (int i = 0; i < m_trackSections.Count; ++i) {
            RequestSectionEditorPreview(m_trackSections[i].SectionIndex, m_trackSections[i].CurrentMaterial, false);
        }
    }

    /// <summary>
    /// Full in-game build. GenerateTrack creates fresh section instances and computes their
    /// geometry, and extremity lines are spawned only when that succeeds. EndGenerate and modifier
    /// spawning then run for every section regardless.
    /// </summary>
    public void Generate() {

        if (TrackSpline == null || m_sectionPrefab == null || m_startLinePrefab == null || m_finishLinePrefab == null) {
            Debug.LogError("Invalid member in TrackMesh instance.");
            return;
        }

        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        // Generates colliders, immutable data and extremity lines.
        if (GenerateTrack()) {
            SpawnExtremityLines();
        }

        // Running start distance of each section's modifiers: with section lengths 30 and 50, the
        // third section's modifiers start at 80.
        float currentModifierSpawnDistance = 0.0f;

        // Send section data to modifier container, spawn the modifiers.
        for (int i = 0; i < m_trackSections.Count; ++i) {

            TrackSection currentSection = m_trackSections[i];
            currentSection.EndGenerate(true, this);
            if (m_sectionsSaveData != null) {
                // Indexes the save data by list position i, so the array must have at least as
                // many entries as there are sections.
                currentSection.SpawnModifiers(this, currentModifierSpawnDistance, m_sectionsSaveData[i].m_modifiers, m_modifierPrefabs);
            }
            currentModifierSpawnDistance += currentSection.Length;
        }

        GC.Collect();

        BuildStaticBatches();
    }

    /// <summary>
    /// Turns the current editor sections into the in-game track without recreating them. It
    /// restores original materials, regenerates all sections with smoothed normals, runs both post
    /// passes and extracts procedural data. It then spawns modifiers and extremity lines and
    /// static-batches. The extremity lines are spawned whatever GenerateSectionsBaseData returns.
    /// </summary>
    public void FinalizeEditorTrack() {

        if (TrackSpline == null || m_sectionPrefab == null || m_startLinePrefab == null || m_finishLinePrefab == null) {
            Debug.LogError("Invalid member in TrackMesh instance.");
            return;
        }

        m_trackData.Clear();

        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].RestoreOriginalMaterial();
        }

        GenerateSectionsBaseData(m_trackSections, true);

        ApplyPostGenerationPasses();
        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].EndGenerate(false, this);
        }

        // The sampling ratio must be set before sections write their samples into m_trackData.
        m_trackData.TrackSamplingRatio = SamplingRatio;
        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].ExtractProceduralData(ref m_trackData);
        }

        if (m_sectionsSaveData != null) {
            float currentModifierSpawnDistance = 0.0f;

            for (int i = 0; i < m_trackSections.Count; ++i) {
                if (m_sectionsSaveData != null) {
                    m_trackSections[i].SpawnModifiers(this, currentModifierSpawnDistance, m_sectionsSaveData[i].m_modifiers, m_modifierPrefabs);
                }
                currentModifierSpawnDistance += m_trackSections[i].Length;
            }
        }

        SpawnExtremityLines();

        GC.Collect();

        BuildStaticBatches();
    }

    /// <summary>
    /// Switches back to editing. It puts editor materials back and queues prioritized rebuilds of
    /// the first and last sections. It then destroys the extremity lines and drops
    /// m_sectionsSaveData, so modifier data should be read first if it is still needed.
    /// </summary>
    public void RevertToEditorPreview() {

        if (TrackSpline == null || m_sectionPrefab == null || m_startLinePrefab == null || m_finishLinePrefab == null) {
            Debug.LogError("Invalid member in TrackMesh instance.");
            return;
        }

        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].RestoreEditorMaterial();
        }

        RequestSectionEditorPreview(0, m_trackSections[0].EditorMaterial, true);
        RequestSectionEditorPreview(m_trackSections.Count - 1, m_trackSections[m_trackSections.Count - 1].EditorMaterial, true);

        ClearInGameOnlyData();
    }

    /// <summary>
    /// Two-stage preview rebuild. The bool overload computes geometry for the chosen entries, then
    /// this loop walks the same entries in the same order, calls EndGenerate on each and marks it
    /// processed. With 10 unprocessed entries, priority 7 and a cap of 8, the walk visits positions
    /// 7, 8, 9, 0, 1, 2, 3, 4.
    /// </summary>
    private void GenerateEditorPreview(List<SSectionEditorInfo> sectionInfos, Material material, int maxCount) {

        if (TrackSpline == null || m_sectionPrefab == null || m_startLinePrefab == null || m_finishLinePrefab == null) {
            Debug.LogError("Invalid member in TrackMesh instance.");
            return;
        }

        if (GenerateEditorPreview(sectionInfos, maxCount)) {

            int count = 0;

            // Counts the entries waiting before any is handled, so the loop can stop once every
            // one of them has been handled, even when fewer than maxCount remain.
            int countLeft = 0;

            for (int j = 0; j < sectionInfos.Count; ++j) {

                if (!sectionInfos[j].m_processed) {
                    countLeft++;
                }
            }

            for (int i = m_refreshPriorityIndex >= 0 ? m_refreshPriorityIndex : 0; i < sectionInfos.Count; ++i) {

                SSectionEditorInfo curInfo = sectionInfos[i];

                if (!curInfo.m_processed) {

                    // Entries whose index is out of range still count toward the cap but are not
                    // marked processed.
                    if (curInfo.m_sectionIndex >= 0 && curInfo.m_sectionIndex < m_trackSections.Count) {
                        TrackSection currentSection = m_trackSections[curInfo.m_sectionIndex];

                        currentSection.EndGenerate(false, this);

                        // The entry is a struct, so it is replaced with a processed copy rather
                        // than edited in place through the list indexer.
                        m_sectionsPendingRefresh[curInfo.m_sectionIndex] = new SSectionEditorInfo(m_sectionsPendingRefresh[curInfo.m_sectionIndex].m_sectionIndex, m_sectionsPendingRefresh[curInfo.m_sectionIndex].m_meshMaterial, true);
                    }

                    count++;
                }

                if (count >= maxCount) {
                    break;
                }

                if (count >= countLeft) {
                    break;
                }

                // Wrapping happens only for a priority above 0: setting i to -1 makes the next
                // iteration start at position 0.
                if (m_refreshPriorityIndex > 0) {
                    if (i == sectionInfos.Count - 1) {
                        i = -1;
                    }
                }
            }

            GC.Collect();
        }
    }

    /// <summary>
    /// Does nothing when there are no sections or the index is out of range.
    /// </summary>
    public void SetSectionMaterial(int sectionIndex, Material material) {
        if (m_trackSections != null && sectionIndex >= 0 && sectionIndex < m_trackSections.Count) {
            m_trackSections[sectionIndex].SetMaterial(material);
        }
    }

    /// <summary>
    /// Hides or shows the section by toggling its GameObject's active state.
    /// </summary>
    public void SetSectionVisible(int sectionIndex, bool visible) {
        if (m_trackSections != null && sectionIndex >= 0 && sectionIndex < m_trackSections.Count) {
            m_trackSections[sectionIndex].gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Queues one section for a preview rebuild. An existing entry is reset to unprocessed with the
    /// new material. A prioritized request moves the priority to it only when none is set, or when
    /// it sits directly before the current priority, extending the run backwards. On a looped
    /// spline, the last curve can also take over from priority 0. For example, with priority 5, a
    /// request for 4 sets priority 4, while a request for 7 leaves it at 5.
    /// </summary>
    public void RequestSectionEditorPreview(int sectionIndex, Material meshMaterial, bool prioritize) {
        bool alreadyPending = false;
        for (int i = 0; i < m_sectionsPendingRefresh.Count; ++i) {
            if (m_sectionsPendingRefresh[i].m_sectionIndex == sectionIndex) {

                // Replaced as a whole struct value, since a struct element of a List cannot be
                // changed in place.
                m_sectionsPendingRefresh[i] = new SSectionEditorInfo(m_sectionsPendingRefresh[i].m_sectionIndex, meshMaterial, false);

                if (prioritize) {
                    if (m_refreshPriorityIndex == -1 || i == m_refreshPriorityIndex - 1 || (TrackSpline.Loop && m_refreshPriorityIndex == 0 && i == TrackSpline.CurveCount - 1)) {
                        m_refreshPriorityIndex = i;
                    }
                }

                alreadyPending = true;
                break;
            }
        }

        // A new request first pads the list with unprocessed entries for every missing lower
        // index, using the same material, so positions keep matching indices. With entries 0 to 2,
        // a request for 6 adds 3, 4 and 5, then inserts 6 at position 6, so sections 3 to 5 are
        // queued as well.
        if (!alreadyPending) {
            int nextIndex = m_sectionsPendingRefresh.Count;
            while (m_sectionsPendingRefresh.Count < sectionIndex) {
                m_sectionsPendingRefresh.Add(new SSectionEditorInfo(nextIndex, meshMaterial));
                ++nextIndex;
            }
            m_sectionsPendingRefresh.Insert(sectionIndex, new SSectionEditorInfo(sectionIndex, meshMaterial));

            // Only a brand-new entry with no priority set becomes the priority; its list position
            // is the last one.
            if (prioritize && m_refreshPriorityIndex == -1) {
                m_refreshPriorityIndex = m_sectionsPendingRefresh.Count - 1;
            }
        }
    }

    public void ClearEditorPreviewRequests() {
        m_sectionsPendingRefresh.Clear();
        m_refreshPriorityIndex = -1;
    }

    /// <summary>
    /// Forgets the pending requests and the section list without destroying the old section
    /// GameObjects; ClearProcedural is what destroys children. With regen set, a fresh set of
    /// sections is created from the spline.
    /// </summary>
    public void RefreshSections(bool regen) {
        m_sectionsPendingRefresh.Clear();
        m_trackSections = null;
        if (regen) {
            CreateSections();
        }
    }

    /// <summary>
    /// Relinks the removed section's neighbours to each other, which also keeps a ring closed, then
    /// renumbers the later sections down by one.
    /// </summary>
    public void RemoveSection(int sectionIndex, bool destroy=true) {

        if (m_trackSections == null || sectionIndex < 0 || sectionIndex >= m_trackSections.Count) {
            return;
        }

        TrackSection section = m_trackSections[sectionIndex];

        if (section.NextSection != null) {
            section.NextSection.PreviousSection = section.PreviousSection;
        }
        if (section.PreviousSection != null) {
            section.PreviousSection.NextSection = section.NextSection;
        }

        if (destroy) {
            GameObject.Destroy(section.gameObject);
        }

        m_trackSections.RemoveAt(sectionIndex);

        for (int i = sectionIndex; i < m_trackSections.Count; ++i) {
            m_trackSections[i].SectionIndex -= 1;
        }

        // The track is now one section shorter, so a trailing request at or past the removed index
        // is dropped. For example, with 5 sections, pending 0 to 4 and section 2 removed, sections
        // become 0 to 3 and request 4 goes. Remaining requests are not reset to unprocessed.
        if (m_sectionsPendingRefresh.Count > 0) {
            if (m_sectionsPendingRefresh[m_sectionsPendingRefresh.Count - 1].m_sectionIndex >= sectionIndex) {
                m_sectionsPendingRefresh.RemoveAt(m_sectionsPendingRefresh.Count - 1);
            }
        }
    }

    /// <summary>
    /// Creates a section at the given position; a negative index is ignored and an index past the
    /// end appends. Neighbours are found through ComputeSectionIndex, so on a looped spline the
    /// ends wrap.
    /// </summary>
    public void InsertSection(int sectionIndex) {
        if (sectionIndex < 0) {
            return;
        }

        if (m_trackSections == null) {
            m_trackSections = new List<TrackSection>();
        }

        if (sectionIndex > m_trackSections.Count) {
            sectionIndex = m_trackSections.Count;
        }

        TrackSection newSection = Instantiate<TrackSection>(m_sectionPrefab);
        newSection.transform.parent = this.transform;

        newSection.SectionIndex = sectionIndex;
        newSection.TrackSpline = TrackSpline;
        newSection.UseLODs = m_useLOD;

        m_trackSections.Insert(sectionIndex, newSection);

        int prevSectionIndex = ComputeSectionIndex(sectionIndex - 1);
        if (prevSectionIndex >= 0 && prevSectionIndex < m_trackSections.Count) {
            newSection.PreviousSection = m_trackSections[prevSectionIndex];
            m_trackSections[prevSectionIndex].NextSection = newSection;
        }
        int nextSectionIndex = ComputeSectionIndex(sectionIndex + 1);
        if (nextSectionIndex >= 0 && nextSectionIndex < m_trackSections.Count) {
            newSection.NextSection = m_trackSections[nextSectionIndex];
            m_trackSections[nextSectionIndex].PreviousSection = newSection;
        }

        // Re-closes or re-opens the chain's ends, since an insert at either end changes which
        // sections are first and last.
        m_trackSections[0].PreviousSection = TrackSpline.Loop ? m_trackSections[m_trackSections.Count - 1] : null;
        m_trackSections[m_trackSections.Count - 1].NextSection = TrackSpline.Loop ? m_trackSections[0] : null;

        // Each later section is queued at its old index before being renumbered, which queues the
        // new section's position and the shifted ones. With 4 sections and an insert at 1, old
        // indices 1, 2 and 3 are requested and renumbered to 2, 3 and 4. An append requests
        // nothing here.
        for (int i = sectionIndex + 1; i < m_trackSections.Count; ++i) {
            RequestSectionEditorPreview(m_trackSections[i].SectionIndex, m_trackSections[i].CurrentMaterial, false);
            m_trackSections[i].SectionIndex += 1;
        }

        // Adds one more request past the last pending one, covering the index the shifted final
        // section now holds; in the example above, this queues 4.
        if (m_sectionsPendingRefresh.Count > 0) {
            if (m_sectionsPendingRefresh[m_sectionsPendingRefresh.Count - 1].m_sectionIndex > sectionIndex) {
                RequestSectionEditorPreview(m_sectionsPendingRefresh[m_sectionsPendingRefresh.Count - 1].m_sectionIndex + 1, m_sectionsPendingRefresh[m_sectionsPendingRefresh.Count - 1].m_meshMaterial, false);
            }
        }
    }

    /// <summary>
    /// Maps an index onto the section list. On a looped spline it wraps: with 5 sections, -1 maps
    /// to 4 and 7 maps to 2. An open spline gives -1 when the index is out of range, and an empty
    /// list always gives -1.
    /// </summary>
    public int ComputeSectionIndex(int index) {
        if (m_trackSections.Count == 0) {
            return -1;
        }
        if (index < m_trackSections.Count && index >= 0) {
            return index;
        }
        else {
            if (TrackSpline.Loop) {
                return index >= m_trackSections.Count ? index % m_trackSections.Count : m_trackSections.Count + index;
            }
            else {
                return -1;
            }
        }
    }

    /// <summary>
    /// Sets only this section's backward link, to null when the wrapped index is -1; the other
    /// section's forward link is not touched.
    /// </summary>
    public void SetPreviousSection(int sectionIndex, int prevSectionIndex) {
        if (m_trackSections != null && sectionIndex >= 0 && sectionIndex < m_trackSections.Count) {
            prevSectionIndex = ComputeSectionIndex(prevSectionIndex);
            m_trackSections[sectionIndex].PreviousSection = prevSectionIndex >= 0 ? m_trackSections[prevSectionIndex] : null;
        }
    }

    /// <summary>
    /// Sets only this section's forward link, to null when the wrapped index is -1; the other
    /// section's backward link is not touched.
    /// </summary>
    public void SetNextSection(int sectionIndex, int nextSectionIndex) {
        if (m_trackSections != null && sectionIndex >= 0 && sectionIndex < m_trackSections.Count) {
            nextSectionIndex = ComputeSectionIndex(nextSectionIndex);
            m_trackSections[sectionIndex].NextSection = nextSectionIndex >= 0 ? m_trackSections[nextSectionIndex] : null;
        }
    }

    /// <summary>
    /// Builds two static batches under this GameObject: one from every section's left and right
    /// borders, and one from every section's mesh.
    /// </summary>
    void BuildStaticBatches() {

        // Combine all the borders
        List<GameObject> borderGameObjects = new List<GameObject>();
        for (int i = 0; i < m_trackSections.Count; ++i) {
            TrackSection section = m_trackSections[i];
            if (section.SectionLeftBorder != null) {
                borderGameObjects.Add(section.SectionLeftBorder.gameObject);
            }
            if (section.SectionRightBorder != null) {
                borderGameObjects.Add(section.SectionRightBorder.gameObject);
            }
        }
        StaticBatchingUtility.Combine(borderGameObjects.ToArray(), this.gameObject);

        // Combine all the meshes
        List<GameObject> meshGameObjects = new List<GameObject>();
        for (int i = 0; i < m_trackSections.Count; ++i) {
            TrackSection section = m_trackSections[i];
            if (section.SectionMesh != null) {
                meshGameObjects.Add(section.SectionMesh.gameObject);
            }
        }
        StaticBatchingUtility.Combine(meshGameObjects.ToArray(), this.gameObject);
    }

    /// <summary>
    /// Instantiates one section per spline curve as a child, chains each to the one before it and,
    /// for a looped spline, joins the last back to the first. Sections already in the old list are
    /// not destroyed here.
    /// </summary>
    void CreateSections() {

        TrackSection prevSection = null;
        m_trackSections = new List<TrackSection>();

        for (int i = 0; i < TrackSpline.CurveCount; ++i) {
            TrackSection curSection = Instantiate<TrackSection>(m_sectionPrefab);
            curSection.transform.parent = this.transform;

            curSection.SectionIndex = i;
            curSection.TrackSpline = TrackSpline;
            curSection.PreviousSection = prevSection;
            curSection.UseLODs = m_useLOD;

            if (prevSection != null) {
                prevSection.NextSection = curSection;
            }

            m_trackSections.Add(curSection);

            prevSection = curSection;
        }

        if (TrackSpline.Loop && m_trackSections.Count > 0) {
            m_trackSections[0].PreviousSection = m_trackSections[m_trackSections.Count - 1];
            m_trackSections[m_trackSections.Count - 1].NextSection = m_trackSections[0];
        }
    }

    /// <summary>
    /// Rebuilds sections from scratch and computes their geometry. Post passes run only on success,
    /// but procedural data is extracted either way, and the success flag is returned to Generate.
    /// </summary>
    bool GenerateTrack() {

        m_trackData.Clear();

        CreateSections();

        bool success = GenerateSectionsBaseData(m_trackSections, true);
        if (success) {
            ApplyPostGenerationPasses();
        }

        m_trackData.TrackSamplingRatio = SamplingRatio;
        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].ExtractProceduralData(ref m_trackData);
        }

        return success;
    }

    /// <summary>
    /// Collects the sections to rebuild in the same walk order as the outer overload and computes
    /// their geometry. It then generates UVs with each entry's material and restitches the whole
    /// track. m_trackData is cleared here and not refilled on this path.
    /// </summary>
    bool GenerateEditorPreview(List<SSectionEditorInfo> sections, int maxCount) {

        m_trackData.Clear();
        m_editorPreviewsList.Clear();

        int count = 0;

        for (int i = m_refreshPriorityIndex >= 0 ? m_refreshPriorityIndex : 0; i < sections.Count; ++i) {

            SSectionEditorInfo curInfo = sections[i];
            if (!curInfo.m_processed) {

                if (curInfo.m_sectionIndex >= 0 && curInfo.m_sectionIndex < m_trackSections.Count) {

                    // Counts listed sections with smaller indices, which gives the sorted insert
                    // position: inserting 4 into [2, 5] lands at position 1.
                    int indexInList = 0;
                    bool alreadyContained = false;

                    for (int j = 0; j < m_editorPreviewsList.Count; ++j) {

                        if (m_editorPreviewsList[j].SectionIndex == curInfo.m_sectionIndex) {
                            alreadyContained = true;
                            break;
                        }
                        else if (m_editorPreviewsList[j].SectionIndex < curInfo.m_sectionIndex) {
                            indexInList++;
                        }
                    }

                    if (!alreadyContained) {
                        m_editorPreviewsList.Insert(indexInList, m_trackSections[curInfo.m_sectionIndex]);
                    }
                }

                count++;
            }

            if (count >= maxCount) {
                break;
            }

            if (count >= sections.Count) {
                break;
            }

            if (m_refreshPriorityIndex > 0) {
                if (i == sections.Count - 1) {
                    i = -1;
                }
            }
        }

        // Normal smoothing inside this call still reads samples from every section; only the
        // selected range is smoothed.
        bool successfulEditorPreviewsGeneration = GenerateSectionsBaseData(m_editorPreviewsList, true);
        if (successfulEditorPreviewsGeneration) {

            // Applying UV last, as it need neightbors direction for better consistency between sections.
            count = 0;
            for (int i = m_refreshPriorityIndex >= 0 ? m_refreshPriorityIndex : 0; i < sections.Count; ++i) {

                SSectionEditorInfo cur = sections[i];
                if (!cur.m_processed) {

                    if (cur.m_sectionIndex >= 0 && cur.m_sectionIndex < m_trackSections.Count) {
                        m_trackSections[cur.m_sectionIndex].GenerateEditorUV(cur.m_meshMaterial);
                    }
                    count++;
                }

                if (count >= maxCount) {
                    break;
                }

                if (count >= sections.Count) {
                    break;
                }

                if (m_refreshPriorityIndex > 0) {
                    if (i == sections.Count - 1) {
                        i = -1;
                    }
                }
            }

            // Stitches every section, not only the rebuilt ones, so the neighbours of a rebuilt
            // section meet its new edges.
            for (int i = 0; i < m_trackSections.Count; ++i) {
                m_trackSections[i].StitchToPreviousSection();
            }
        }

        return successfulEditorPreviewsGeneration;
    }

    /// <summary>
    /// Shared geometry pipeline. BeginGenerate is called on each section and stops at the first
    /// failure, leaving earlier sections begun. Then PreComputeVertices runs for all sections,
    /// whole-track normal smoothing follows when requested, and GenerateVertices and stitching come
    /// last. Each stage runs on every section before the next stage starts.
    /// </summary>
    bool GenerateSectionsBaseData(List<TrackSection> sections, bool processNormals) {

        bool success = true;
        for (int i = 0; i < sections.Count; ++i) {

            success &= sections[i].BeginGenerate();

            if (!success) {
                return false;
            }
        }

        // Call pre computes vertices for each section
        if (success) {

            for (int i = 0; i < sections.Count; ++i) {
                sections[i].PreComputeVertices(processNormals);
            }

            // ProcessTrackNormals reads each section's RawVerticesGenerationInfo and rewrites its
            // VerticesGenerationInfo, so it must sit between the PreComputeVertices and
            // GenerateVertices loops.
            if (processNormals) {
                if (sections.Count > 0) {
                    ProcessTrackNormals(sections);
                }
            }

            for (int i = 0; i < sections.Count; ++i) {
                sections[i].GenerateVertices();
            }

            for (int i = 0; i < sections.Count; ++i) {
                sections[i].StitchToPreviousSection();
            }
        }

        return success;
    }

    /// <summary>
    /// Banks each sample's normal about its direction according to how much the track turns between
    /// consecutive samples. Previous samples are read from a copy, so values already written in
    /// this pass do not affect later angles.
    /// </summary>
    void InflexTrackNormals(ref SGenerationInfo[] generationInfo) {

        int index = 0;
        SGenerationInfo[] generationInfoCopy = new SGenerationInfo[generationInfo.Length];
        foreach (SGenerationInfo info in generationInfo) {

            generationInfoCopy[index] = new SGenerationInfo { Section = info.Section, Info = new TrackSectionMesh.VertexGenerationInfo(info.Info) };

            index++;
        }

        // The array is walked twice: the first pass only warms up prevCurveAngle, so the rate
        // limit at the start of the second pass continues from the end of the track.
        bool firstRun = true;
        
        float prevCurveAngle = 0;

        for (int i = 0; i < generationInfoCopy.Length; ++i) {

            if (i == 0) {
                if (!TrackSpline.Loop) {
                    continue;
                }
            }

            TrackSectionMesh.VertexGenerationInfo curInfo = generationInfoCopy[i].Info;
            TrackSectionMesh.VertexGenerationInfo prevInfo = generationInfoCopy[i >= 1 ? (i - 1) : (generationInfoCopy.Length - 1)].Info;

            Vector3 curTransverse = Vector3.Cross(curInfo.Direction, curInfo.Normal);
            Vector3 prevTransverse = Vector3.Cross(prevInfo.Direction, prevInfo.Normal);

            float curveAngle = 0;

            if (curTransverse.sqrMagnitude > 0 && prevTransverse.sqrMagnitude > 0) {
                // Signed angle between the previous and current transverse axes, with the sign
                // taken from the current normal.
                curveAngle = Vector3.Angle(curTransverse, prevTransverse) * Mathf.Sign(Vector3.Dot(Vector3.Cross(curTransverse, prevTransverse), curInfo.Normal));

                // The angle is made per unit of distance and scaled: a 2 degree turn over 0.5
                // units with ratio 5 gives 2 × (1 / 0.5) × 5 = 20.
                float normalization = 1.0f / Vector3.Distance(curInfo.Position, prevInfo.Position) * m_twistAngleRatio;
                curveAngle = curveAngle * normalization;

                // Angles of 2 degrees or less become 0, and the result is eased toward a 30 degree
                // maximum: 20 gives t = 18/30 = 0.6, which becomes 0.648 and then about 19.4
                // degrees.
                curveAngle = Mathf.SmoothStep(0, 30, Mathf.Max(0, Mathf.Abs(curveAngle) - 2) / 30) * Mathf.Sign(curveAngle);

                // Limits the change between consecutive samples to 5 degrees, so 19.4 after 10
                // becomes 15.
                if (Mathf.Abs(curveAngle - prevCurveAngle) > 5) {
                    curveAngle = prevCurveAngle + Mathf.Sign(curveAngle - prevCurveAngle) * 5;
                }
            }
            
            Vector3 newNormal = Quaternion.AngleAxis(curveAngle, curInfo.Direction) * curInfo.Normal;
            // Height lift from banking: a width of 10 at 15 degrees gives about 10 × 0.259 × 0.5 ≈
            // 1.29.
            float yOffset = Mathf.Abs(curInfo.Width * Mathf.Sin(curveAngle * Mathf.Deg2Rad) * 0.5f);

            generationInfo[i].SetNormal(newNormal);
            generationInfo[i].SetYOffset(m_applyTwistOffset ? yOffset : 0);

            prevCurveAngle = curveAngle;

            if (firstRun) {
                if (i == generationInfoCopy.Length - 1) {
                    i = -1;
                    firstRun = false;
                }
            }
        }
    }

    /// <summary>
    /// Weighted average of normals, y offsets, widths and curvature angles over up to smoothDepth -
    /// 1 samples on each side of each sample. Weights fall with accumulated distance: with depth
    /// 16, a neighbour 3 units away weighs 13/16. Only the window starting at startIndex with
    /// maxCount samples is written, and maxCount -1 means the whole array. Nothing happens when
    /// smoothDepth is 0 or the array is not longer than it.
    /// </summary>
    void SmoothTrackNormals(ref SGenerationInfo[] generationInfo, int smoothDepth, int startIndex=0, int maxCount=-1) {
        
        if (smoothDepth == 0 || generationInfo.Length <= smoothDepth) {
            return;
        }
        
        if (maxCount == -1) {
            maxCount = generationInfo.Length;
        }

        // Snapshots the input into the pooled raw cache, so every sample averages unsmoothed
        // neighbours no matter which samples have already been written.
        if (m_rawGenerationInfoCache == null || m_rawGenerationInfoCache.Length != generationInfo.Length) {
            m_generationInfoPool.FreeArray(m_rawGenerationInfoCache);
            m_rawGenerationInfoCache = m_generationInfoPool.GetOrCreateArray(generationInfo.Length);
        }

        for (int i = 0; i < m_rawGenerationInfoCache.Length; ++i) {
            if (m_rawGenerationInfoCache[i] == null) {
                m_rawGenerationInfoCache[i] = new SGenerationInfo() { Section = generationInfo[i].Section, Info = new TrackSectionMesh.VertexGenerationInfo(generationInfo[i].Info) };
            }
            else {
                m_rawGenerationInfoCache[i].Section = generationInfo[i].Section;
                m_rawGenerationInfoCache[i].Info.CopyFrom(generationInfo[i].Info);
            }
        }

        // The window can run past the end and continue from 0: with 100 samples, start 90 and
        // count 20, it covers 90 to 99 and then 0 to 9.
        for (int i = startIndex, count = 0; i < generationInfo.Length && count < maxCount; ++i, ++count) {

            TrackSectionMesh.VertexGenerationInfo info = m_rawGenerationInfoCache[i].Info;

            float curSmoothDepth = smoothDepth;

            // On an open track the depth shrinks to the distance to the nearest end, so sample 3
            // uses depth 3 and the end samples use 0 and are left unchanged.
            if (TrackSpline.Loop == false) {

                bool mustReduce = i < smoothDepth || (generationInfo.Length - 1 - i < smoothDepth);

                if (mustReduce) {

                    if (i < smoothDepth) {
                        curSmoothDepth = i;
                    }
                    else if (generationInfo.Length - 1 - i < smoothDepth) {
                        curSmoothDepth = generationInfo.Length - 1 - i;
                    }
                }
            }

            if (curSmoothDepth == 0) {
                continue;
            }

            float depthMaxDist = curSmoothDepth;

            Vector3 avgNormal = info.Normal;
            float avgYOffset = info.YOffset;
            float avgWidth = info.Width;
            float normalcount = 1.0f;

            Vector3 avgCurveChange = info.Normal;
            float curveAngle = info.CurvatureAngle;
            float curveAngleCount = 1.0f;

            float distCount = 0;
            float distCount2 = 0;
            TrackSectionMesh.VertexGenerationInfo prevInfo = info;
            TrackSectionMesh.VertexGenerationInfo altPrevInfo = info;
            for (int j = 1; j < curSmoothDepth; ++j) {

                // Neighbour indices wrap around the array, so on a loop the samples before index 0
                // come from the end.
                TrackSectionMesh.VertexGenerationInfo newInfo = m_rawGenerationInfoCache[i >= j ? i - j : m_rawGenerationInfoCache.Length - (j - i)].Info;
                distCount += Vector3.Distance(prevInfo.Position, newInfo.Position);
                float lerpParam = Mathf.Abs(depthMaxDist - distCount) / depthMaxDist;

                avgCurveChange += newInfo.Normal * lerpParam;
                avgYOffset += newInfo.YOffset * lerpParam;
                avgWidth += newInfo.Width * lerpParam;
                normalcount += lerpParam;

                if (Mathf.Abs(newInfo.CurvatureAngle) == 180) {
                    lerpParam *= 4;  // Nasty little trick to overvalue the curvature angle on the inner side of a barrel roll,
                                     // and prevent surface self intersections.
                }
                curveAngle += newInfo.CurvatureAngle * lerpParam;
                curveAngleCount += lerpParam;

                prevInfo = newInfo;

                TrackSectionMesh.VertexGenerationInfo altNewInfo = m_rawGenerationInfoCache[i + j < m_rawGenerationInfoCache.Length ? i + j : i + j - m_rawGenerationInfoCache.Length].Info;
                distCount2 += Vector3.Distance(altPrevInfo.Position, altNewInfo.Position);
                float lerpParam2 = Mathf.Abs(depthMaxDist - distCount2) / depthMaxDist;

                avgCurveChange += altNewInfo.Normal * lerpParam2;
                avgYOffset += altNewInfo.YOffset * lerpParam2;
                avgWidth += altNewInfo.Width * lerpParam2;
                normalcount += lerpParam2;

                if (Mathf.Abs(altNewInfo.CurvatureAngle) == 180) {
                    lerpParam2 *= 4;  // Nasty little trick to overvalue the curvature angle on the inner side of a barrel roll,
                                      // and prevent surface self intersections.
                }
                curveAngle += altNewInfo.CurvatureAngle * lerpParam2;
                curveAngleCount += lerpParam2;

                altPrevInfo = altNewInfo;
            }

            avgNormal = avgCurveChange / normalcount;
            avgYOffset = avgYOffset / normalcount;
            avgWidth = avgWidth / normalcount;

            // Re-project on normal perpendicular to the curve direction
            avgNormal = Vector3.ProjectOnPlane(avgNormal, info.Direction);

            curveAngle = curveAngle / curveAngleCount;
            // Averaged curvature angles under 0.1 degree are treated as straight.
            if (Mathf.Abs(curveAngle) < 0.1f) {
                curveAngle = 0;
            }

            // The time, position and direction are kept from the raw sample; only the normal,
            // curvature angle, width and y offset are replaced.
            generationInfo[i].Info.Setup(info.Time, info.Position, info.Direction, avgNormal.normalized, curveAngle, avgWidth, m_applyTwistOffset ? avgYOffset : 0.0f, SamplingRatio);

            if (i == generationInfo.Length - 1) {
                if (count < maxCount) {
                    i = -1;
                }
            }
        }
    }

    /// <summary>
    /// Flattens the raw samples of every track section, in track order, into the shared cache. It
    /// smooths only the array range covering the requested sections, from the first to the last
    /// SectionIndex, using depth 16. For example, with 20 samples per section and sections 2 to 3
    /// requested, it smooths from 40 for 40 samples, while neighbours outside the range still feed
    /// the averages.
    /// </summary>
    void ProcessTrackNormals(List<TrackSection> sections) {

        int sampleCount = 0, firstSectionIndex = sections.Count > 0 ? sections[0].SectionIndex : 0, lastSectionIndex = sections.Count > 0 ? sections[sections.Count - 1].SectionIndex : 0;
        // A count of -1, kept when the first requested section is not found, makes
        // SmoothTrackNormals cover the whole array.
        int startSectionArrayIndex = 0, sectionArrayCount = -1;

        for (int i = 0; i < m_trackSections.Count; ++i) {

            TrackSection section = m_trackSections[i];

            if (sections.Count > 0) {
                if (section.SectionIndex == firstSectionIndex) {
                    startSectionArrayIndex = sampleCount;
                    sectionArrayCount = 0;
                }
            }

            if (section.RawVerticesGenerationInfo != null) {
                sampleCount += section.RawVerticesGenerationInfo.Count;
            }

            if (sections.Count > 0) {
                if (section.SectionIndex >= firstSectionIndex && section.SectionIndex <= lastSectionIndex) {
                    sectionArrayCount += section.RawVerticesGenerationInfo.Count;
                }
            }
            
        }

        // Reuses the pooled array when its length still matches the total sample count; slots are
        // filled in place or created when empty.
        if (m_generationInfoCache == null || m_generationInfoCache.Length != sampleCount) {
            m_generationInfoPool.FreeArray(m_generationInfoCache);
            m_generationInfoCache = m_generationInfoPool.GetOrCreateArray(sampleCount);
        }

        int arrayIndex = 0;

        for (int i = 0; i < m_trackSections.Count; ++i) {

            TrackSection section = m_trackSections[i];
            if (section.RawVerticesGenerationInfo != null) {

                for (int j = 0; j < section.RawVerticesGenerationInfo.Count; ++j) {

                    if (m_generationInfoCache[arrayIndex] == null) {
                        m_generationInfoCache[arrayIndex] = new SGenerationInfo() { Section = section, Info = new TrackSectionMesh.VertexGenerationInfo(section.RawVerticesGenerationInfo[j]) };
                    }
                    else {
                        m_generationInfoCache[arrayIndex].Section = section;
                        m_generationInfoCache[arrayIndex].Info.CopyFrom(section.RawVerticesGenerationInfo[j]);
                    }
                    arrayIndex++;
                }  
            }
        }

        SmoothTrackNormals(ref m_generationInfoCache, 16, startSectionArrayIndex, sectionArrayCount);

        // Samples of one section are contiguous in the cache, so each section's
        // VerticesGenerationInfo is cleared once when its first sample appears and then refilled
        // in order. Every section with raw samples is rewritten, not only the requested ones.
        TrackSection prevSection = null;
        for (int i = 0; i < m_generationInfoCache.Length; ++i) {

            SGenerationInfo genInfo = m_generationInfoCache[i];

            if (prevSection != genInfo.Section) {
                prevSection = genInfo.Section;
                prevSection.VerticesGenerationInfo.Clear();
            }

            prevSection.VerticesGenerationInfo.Add(genInfo.Info);
        }
    }

    /// <summary>
    /// Every section finishes pass 1 before any section starts pass 2.
    /// </summary>
    void ApplyPostGenerationPasses() {
        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].PostComputeVerticesPass1();
        }

        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].PostComputeVerticesPass2();
        }
    }

    /// <summary>
    /// Places the start line on the first section, at distance 0 on a looped track and 10 on an
    /// open one. An open track also gets a finish line at time 1.0 of the last section. New
    /// instances are created on every call.
    /// </summary>
    void SpawnExtremityLines() {

        m_startLine = Instantiate<TrackOrnament_ExtremityLine>(m_startLinePrefab);
        m_startLine.ComputeTransformAtDistance(this, m_trackSections[0], TrackSpline.Loop ? 0 : 10, TrackSectionMesh.ETrackSide.None, null);
        m_startLine.UpdateColliderSize();

        if (!TrackSpline.Loop) {
            m_finishLine = Instantiate<TrackOrnament_ExtremityLine>(m_finishLinePrefab);
            m_finishLine.ComputeTransformAtTime(this, m_trackSections[m_trackSections.Count - 1], 1.0f, TrackSectionMesh.ETrackSide.None, null);
            m_finishLine.UpdateColliderSize();
        }
    }

    /// <summary>
    /// Destroys every child GameObject, collected into a list first, and forgets the section list,
    /// the extremity line references and the pending requests.
    /// </summary>
    public void ClearProcedural() {

        List<GameObject> toDestroyList = new List<GameObject>();
        foreach (Transform child in transform) {
            toDestroyList.Add(child.gameObject);
        };

        toDestroyList.ForEach(child => GameObject.Destroy(child));

        if (m_trackSections != null) {
            m_trackSections.Clear();
            m_trackSections = null;
        }

        m_startLine = null;
        m_finishLine = null;

        m_sectionsPendingRefresh.Clear();
    }

    /// <summary>
    /// Expects a start line to exist, since it is dereferenced without a check; the finish line is
    /// optional because looped tracks have none.
    /// </summary>
    void ClearInGameOnlyData() {

        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].ClearInGameOnlyData();
        }

        GameObject.Destroy(m_startLine.gameObject);
        if (m_finishLine != null) {
            GameObject.Destroy(m_finishLine.gameObject);
        }

        m_startLine = null;
        m_finishLine = null;

        m_sectionsSaveData = null;
    }

    /// <summary>
    /// Returns true as soon as any section reports an intersection with the renderer.
    /// </summary>
    public bool Intersects(Renderer geom) {

        for (int i = 0; i < m_trackSections.Count; ++i) {

            if (m_trackSections[i].Intersects(geom)) {
                return true;
            }
        }

        return false;
    }

    public void BeginDecorate() {

        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].BeginDecorate();
        }
    }

    /// <summary>
    /// A full garbage collection follows the end of decoration.
    /// </summary>
    public void EndDecorate() {

        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].EndDecorate();
        }

        GC.Collect();
    }

    /// <summary>
    /// Sections write in list order, so a later section writes after an earlier one on the same
    /// heightmap.
    /// </summary>
    public void WriteToHeightmap(ref Heightmap heightmap) {
        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].WriteToHeightmap(ref heightmap);
        }
    }

    /// <summary>
    /// These queries read m_trackData, which holds data only after Generate or FinalizeEditorTrack;
    /// the preview path leaves it cleared.
    /// </summary>
    public void GetProceduralData(float t, Vector3 pos, ref TrackProceduralData.TrackData data) {

        m_trackData.GetData(t, pos, false, ref data);
    }

    public void GetProceduralData(float trackDistance, float transversalRatio, ref TrackProceduralData.TrackData data) {

        m_trackData.GetData(trackDistance, transversalRatio, ref data);
    }

    public void GetProceduralData(float trackDistance, float trackCenterTransversalRatio, float areaWidth, float areaLength, ref List<TrackProceduralData.TrackData> data, ref int numLongitudinalSubdivisions, ref int numTransversalSubdivisions) {

        m_trackData.GetData(trackDistance, trackCenterTransversalRatio, areaWidth, areaLength, ref data, ref numLongitudinalSubdivisions, ref numTransversalSubdivisions);
    }

    public void GetOffsetProceduralData(TrackProceduralData.TrackData inData, int indexOffset, float transversalRatio, ref TrackProceduralData.TrackData outData) {

        m_trackData.GetOffsetData(inData, indexOffset, transversalRatio, ref outData);
    }

    public void GetProceduralCenterData_Time(float t, ref TrackProceduralData.TrackData data) {

        m_trackData.GetCenterData_Time(t, ref data);
    }

    public void GetProceduralCenterData_Distance(float dist, ref TrackProceduralData.TrackData data) {

        m_trackData.GetCenterData_Distance(dist, ref data);
    }

    public void GetProceduralBorderData_Time(float t, TrackSectionMesh.ETrackSide borderSide, ref TrackProceduralData.TrackData data) {

        m_trackData.GetBorderData_Time(t, borderSide, ref data);
    }

    public void GetProceduralBorderData_Distance(float dist, TrackSectionMesh.ETrackSide borderSide, ref TrackProceduralData.TrackData data) {

        m_trackData.GetBorderData_Distance(dist, borderSide, ref data);
    }

    public float GetDistanceAtTime(float t) {

        return m_trackData.GetDistanceAtTime(t);
    }

    /// <summary>
    /// Returns the live array, which may be null, not a copy.
    /// </summary>
    public void GetSectionSaveData(out SectionSaveData[] sectionData) {
        sectionData = m_sectionsSaveData;
    }

    /// <summary>
    /// Nulls each entry's modifiers before dropping the array, which also empties the entries for
    /// anyone still holding the array from BuildSaveData or GetSectionSaveData.
    /// </summary>
    public void ClearModifierSaveData() {

        if (m_sectionsSaveData != null) {

            for (int i = 0; i < m_sectionsSaveData.Length; ++i) {
                m_sectionsSaveData[i].m_modifiers = null;
            }

            m_sectionsSaveData = null;
        }
    }

    /// <summary>
    /// Does nothing when no save data exists.
    /// </summary>
    public void ClearModifierSaveData(int sectionIndex) {
        if (m_sectionsSaveData != null) {
            m_sectionsSaveData[sectionIndex].m_modifiers = null;
        }
    }

    /// <summary>
    /// Creates the array on first use, with one entry per section existing at that moment, numbered
    /// by position; the array is not resized by later section inserts or removals.
    /// </summary>
    public void RegisterModifierSaveData(int sectionIndex, TrackModifier.ModifierSaveData[] modifierData) {
        
        if (m_sectionsSaveData == null) {
            
            m_sectionsSaveData = new SectionSaveData[m_trackSections.Count];
            for (int i = 0; i < m_sectionsSaveData.Length; ++i) {
                m_sectionsSaveData[i] = new SectionSaveData() { m_sectionIndex = i };
            }
        }

        m_sectionsSaveData[sectionIndex].m_modifiers = modifierData;
    }

    /// <summary>
    /// Forwards to the section at the given position, with no range check.
    /// </summary>
    public void ApplyModifiers(TrackProceduralData.TrackData trackData, ShipBehavior ship, int sectionIndex) {
        m_trackSections[sectionIndex].ApplyModifiers(trackData, ship);
    }

    public void InvalidateModifiersTracking() {
        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].InvalidateModifiersTracking();
        }
    }

    public void CleanupModifiersTracking() {
        for (int i = 0; i < m_trackSections.Count; ++i) {
            m_trackSections[i].CleanupModifiersTracking();
        }
    }
    #endregion

    /// <summary>
    /// Value type, so list entries are always replaced with a new value instead of being modified
    /// in place.
    /// </summary>
    private struct SSectionEditorInfo {
        public int m_sectionIndex;
        public Material m_meshMaterial;
        public bool m_processed;

        /// <summary>
        /// New requests start unprocessed.
        /// </summary>
        public SSectionEditorInfo(int index, Material material) {
            m_sectionIndex = index;
            m_meshMaterial = material;
            m_processed = false;
        }

        public SSectionEditorInfo(int index, Material material, bool processed) {
            m_sectionIndex = index;
            m_meshMaterial = material;
            m_processed = processed;
        }
    }
}
