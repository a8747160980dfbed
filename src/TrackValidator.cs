/*
 * Repeatedly checks every track section's border vertices and shows a warning icon over each
 * cluster of invalid sections. The Validate coroutine visits one section per frame, groups invalid
 * vertices into ValidationRegion objects by proximity, and marks regions for removal once their
 * sections become valid or are destroyed. Update advances each region every frame; a region
 * creates its icon after a short delay and is dropped once its removal delay has passed.
 * IsTrackValid and GetFirstInvalidSectionPos read the current regions, counting only those that
 * still hold sections and are not marked for removal.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class TrackValidator : MonoBehaviour
{
    #region Static
    /// <summary>
    /// m_validationRadius is not read anywhere.
    /// </summary>
    private const float m_validationRadius = 10.0f;
    #endregion

    #region Serialized
    [SerializeField]
    private UIBehaviour m_warningIconMenu;
    [SerializeField]
    private UIBehaviour m_outOfBoundsIconMenu;
    #endregion

    #region LifeValidation
    /// <summary>
    /// One warning cluster: invalid vertex lists keyed by section, plus a screen-space icon that
    /// follows their average position. The owner calls Update every frame and OnDestroy before
    /// discarding the region.
    /// </summary>
    private class ValidationRegion
    {
        /// <summary>
        /// A region must exist this many seconds before its icon appears, and must stay marked for
        /// m_destroyDelay seconds before it reports ReadyForDestroy.
        /// </summary>
        private const float m_iconDelay = 0.8f;
        private const float m_destroyDelay = 0.1f;
        private float m_lifeTime;
        private UIBehaviour m_warningIcon;

        private float m_markedForDestroyTime;
        private bool m_markedForDestroy;

        /// <summary>
        /// Vertices are treated as local to Transform, which ComputeIconWorldPos uses to bring them
        /// into world space.
        /// </summary>
        public Dictionary<TrackSection, List<Vector3>> SectionVertices { get; set; }
        public Transform Transform { get; set; }
        public Canvas Canvas { get; set; }
        public UIBehaviour WarningIconPrefab { get; set; }
        public bool ReadyForDestroy { get; private set; }
        public Vector3 WarningIconPos
        {
            get { return m_warningIcon != null ? m_warningIcon.transform.position : Vector3.zero; }
            set
            {
                m_warningIcon.transform.position = value;
                
            }
        }

        public bool MarkedForDestroy
        {
            get { return m_markedForDestroy; }
            // The timer restarts only on a change to true, so re-marking an already marked region
            // does not postpone its removal.
            set { if (m_markedForDestroy != value)
                {
                    m_markedForDestroy = value;
                    if (m_markedForDestroy)
                    {
                        m_markedForDestroyTime = 0;
                    }
                } }
        }


        public void Update(float delta)
        {
            m_lifeTime += delta;

            if (MarkedForDestroy)
            {
                m_markedForDestroyTime += delta;

                // For example, with 0.04 s frames a newly marked region reaches 0.08 s on the
                // second frame and 0.12 s on the third, which passes the 0.1 s delay.
                if (m_markedForDestroyTime > m_destroyDelay)
                {
                    ReadyForDestroy = true;
                }
            }
            else if (m_warningIcon == null && m_lifeTime > m_iconDelay)
            {
                CreateWarningMenu();
            }

            // The icon follows the average vertex position each frame only while the region still
            // holds vertices.
            if (m_warningIcon != null && SectionVertices != null && SectionVertices.Count > 0)
            {
                m_warningIcon.transform.position = ComputeIconScreenPos();
                RefreshIconVisibility();
            }
        }


        public void OnDestroy()
        {
            if (m_warningIcon != null)
            {
                GameObject.Destroy(m_warningIcon.gameObject);
            }

           
        }

        public bool IsNearby(List<Vector3> vertices)
        {
            foreach (var sectionInfo in SectionVertices)
            {
                for (int k = 0; k < sectionInfo.Value.Count; k++)
                {
                    Vector3 oldVertex = sectionInfo.Value[k];

                    for (int i = 0; i < vertices.Count; i++)
                    {
                        Vector3 vertexDelta = vertices[i] - oldVertex;

                        // A squared distance under 4 means any new vertex within 2 units of any
                        // stored vertex makes the region count as near; every pair is compared.
                        if (vertexDelta.sqrMagnitude < 4.0f)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void CreateWarningMenu()
        {
            m_warningIcon = GameObject.Instantiate(WarningIconPrefab);
            m_warningIcon.GetComponent<RectTransform>().SetParent(Canvas.transform.Find("Panel/EditorPanel"));

            m_warningIcon.transform.position = ComputeIconScreenPos();

            RefreshIconVisibility();
        }

        public Vector3 ComputeIconScreenPos()
        {
            // Offsets the projected average 20 pixels upward in screen space.
            return Canvas.worldCamera.WorldToScreenPoint(ComputeIconWorldPos()) + Vector3.up * 20;
        }

        public Vector3 ComputeIconWorldPos()
        {
            Vector3 avgPos = Vector3.zero;
            int count = 0;

            foreach (var sectionVertice in SectionVertices)
            {
                for (int i = 0; i < sectionVertice.Value.Count; i++)
                {
                    avgPos += Transform.TransformPoint(sectionVertice.Value[i]);
                    count++;
                }
            }

            avgPos /= count;

            return avgPos;
        }

        void RefreshIconVisibility()
        {
            Vector3 screenPos = ComputeIconScreenPos();

            Image img = m_warningIcon.GetComponent<Image>();
            // WorldToScreenPoint gives a z of zero or less for points behind the camera, so the
            // icon is hidden by alpha there rather than moved.
            img.color = new Color(img.color.r, img.color.g, img.color.b, screenPos.z > 0 ? 1 : 0);
        }
    }
 #endregion

    #region Private fields

    private Track m_track;
    private List<ValidationRegion> m_invalidRegions = new List<ValidationRegion>();
    /// <summary>
    /// These scratch lists are reused on every frame or pass; their contents only mean something
    /// inside the method that fills them.
    /// </summary>
    private List<ValidationRegion> m_toDestroyCache = new List<ValidationRegion>(4);
    private IEnumerator m_validationCoroutine;
    private List<int> m_invalidSectionsCache = new List<int>(4);
    private List<Vector3> m_invalidVerticesCache = new List<Vector3>(20);
    private List<TrackSection> m_validationSections = new List<TrackSection>(20);
    private List<TrackSection> m_toDestroySectionsCache = new List<TrackSection>(4);
    #endregion

    #region Non-serialized properties
    public Canvas Canvas
    {
        protected get;
        set;
    }

    public Track Track
    {
        private get { return m_track;  }
        // Setting Track starts the coroutine only if none is running; a running one picks up the
        // new track because it reads the Track property on every pass.
        set { m_track = value; StartValidation(); }
    }
    #endregion

    /// <summary>
    /// Each region's icon is parented under the canvas panel, so every region destroys its own icon
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        StopValidation();

        for (int i = 0; i < m_invalidRegions.Count; i++)
        {
            m_invalidRegions[i].OnDestroy();
        }
    }

    private void OnEnable()
    {
        StartValidation();
    }

    private void OnDisable()
    {

        StopValidation();
    }

    private void Update()
    {
        // Finished regions are collected first and removed after the loop, because removing from
        // m_invalidRegions while indexing it would skip the next region.
        m_toDestroyCache.Clear();

        for (int i = 0; i < m_invalidRegions.Count; i++)
        {
            ValidationRegion region = m_invalidRegions[i];
            region.Update(Time.deltaTime);

            if (region.ReadyForDestroy)
            {
                m_toDestroyCache.Add(region);
            }
        }

        for (int i = 0; i < m_toDestroyCache.Count; i++)
        {
            var toDestroyRegion = m_toDestroyCache[i];
            toDestroyRegion.OnDestroy();
            m_invalidRegions.Remove(toDestroyRegion);
        }

    }
    #region Private functions
    /// <summary>
    /// Runs until stopped. Each pass copies Track.Sections, checks one section per frame, then
    /// yields once more before the next pass; while there is no track, it yields every frame. The
    /// copy keeps the loop independent of changes to the section list between frames.
    /// </summary>
    public IEnumerator Validate(Track track)
    {
        while (true)
        {
            if (Track != null && Track.Sections != null)
            {
                m_invalidSectionsCache.Clear();

                // We'll check sections one by one
                m_validationSections.Clear();
                m_validationSections.AddRange(Track.Sections);

                for (int i = 0; i < m_validationSections.Count; i++)
                {
                    TrackSection section = m_validationSections[i];

                    bool validSection = true;
                    m_invalidVerticesCache.Clear();
                    // A failing section fills m_invalidVerticesCache with its offending vertices,
                    // which a region copies before the cache is cleared for the next section.
                    if (!section.ValidateBorderVertices(ref m_invalidVerticesCache))
                    {
                        CreateOrRefreshInvalidSection(section, m_invalidVerticesCache);

                        validSection = false;

                        m_invalidSectionsCache.Add(section.SectionIndex);
                        
                    }

                    if (validSection)
                    {
                        
                        // Find the old corresponding region and mark it for removal
                        ValidationRegion curRegion = null;
                        // A section that now passes is taken out of the first region holding it; a
                        // region left with no sections starts its removal delay.
                        for (int k = 0; k < m_invalidRegions.Count; k++)
                        {
                            ValidationRegion region = m_invalidRegions[k];

                            if (region.SectionVertices.ContainsKey(section))
                            {
                                curRegion = region;
                                break;
                            }
                        }

                        if (curRegion != null)
                        {
                            curRegion.SectionVertices.Remove(section);

                            if (curRegion.SectionVertices.Count == 0)
                            {
                                curRegion.MarkedForDestroy = true;
                            }
                        }
                    }

                    // After each section, every region is swept for destroyed or inactive
                    // sections. Unity's overloaded null check catches destroyed ones. Keys are
                    // removed after the foreach because changing a Dictionary while enumerating it
                    // throws. A region with no live sections, including an already empty one, is
                    // cleared and marked. For example, a region holding two sections where one was
                    // destroyed loses only that key and stays alive.
                    for (int k = 0; k < m_invalidRegions.Count; k++)
                    {
                        ValidationRegion region = m_invalidRegions[k];

                        bool forceDestroy = true; // All previously created regions must be destroyed together with the track, so it won't try to access deleted sections
                        m_toDestroySectionsCache.Clear();
                        foreach (var sectionVertices in region.SectionVertices)
                        {
                            if (sectionVertices.Key == null || !sectionVertices.Key.isActiveAndEnabled)
                            {
                                // Section was destroyed, mark for cleanup
                                m_toDestroySectionsCache.Add(sectionVertices.Key);
                            }
                            else
                            {
                                forceDestroy = false;
                            }
                        }

                        if (forceDestroy)
                        {
                            region.SectionVertices.Clear(); // Clear all sections - will be destroyed
                        }
                        else
                        {
                            for (int j = 0; j < m_toDestroySectionsCache.Count; j++)
                            {
                                region.SectionVertices.Remove(m_toDestroySectionsCache[j]);
                            }
                        }

                        if (region.SectionVertices.Count == 0 || forceDestroy)
                        {
                            region.MarkedForDestroy = true;
                        }
                    }



                    yield return null;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// An empty region list, or one where every region is empty or marked, counts as valid.
    /// </summary>
    public bool IsTrackValid()
    {
        for (int i = 0; i < m_invalidRegions.Count; i++)
        {
            ValidationRegion region = m_invalidRegions[i];
            // Only regions that are actually not empty and are not marked for destruction count
            if (region.SectionVertices.Count > 0 && !region.MarkedForDestroy)
            {
                return false;
            }
        }
        return true;
    }

    public bool GetFirstInvalidSectionPos(out Vector3 pos) 
    {
        // When IsTrackValid is false, at least one counting region exists, so the Find below
        // always finds a region.
        if (m_invalidRegions.Count == 0 || IsTrackValid())
        {
            pos = Vector3.zero;
            return false;
        }
        // Returns the first region that still counts, as IsTrackValid does.
        pos = m_invalidRegions.Find(region => region.SectionVertices.Count > 0 && !region.MarkedForDestroy).ComputeIconWorldPos();
        return true;
    }

    /// <summary>
    /// Moves a section's invalid vertices into the right region. It first removes the section from
    /// the region that held it, then joins the first region with a vertex within 2 units and clears
    /// that region's removal mark. Only if no region is near does it restore the section to its old
    /// region or, failing that, create a new region and subscribe to the section's destroy event. A
    /// region emptied by a move is marked on the next sweep in Validate.
    /// </summary>
    private void CreateOrRefreshInvalidSection(TrackSection section, List<Vector3> invalidVertices)
    {
        // Remove the old one
        // Find the old corresponding region
        ValidationRegion curRegion = null;
        for (int i = 0; i < m_invalidRegions.Count; i++)
        {
            ValidationRegion region = m_invalidRegions[i];

            if (region.SectionVertices.ContainsKey(section))
            {
                // Remove section, but will refresh it so not by markedForDestroy
                region.SectionVertices.Remove(section);
                curRegion = region;
                break;


            }
        }

        // Let's see if there is some region close by
        bool addedToNearby = false;
        for (int i = 0; i < m_invalidRegions.Count; i++)
        {
            ValidationRegion nearbyRegion = m_invalidRegions[i];

            if (nearbyRegion.IsNearby(invalidVertices))
            {
                // The old region can still match here through its other sections, in which case
                // the section simply returns to it.
                nearbyRegion.SectionVertices[section] = new List<Vector3>(invalidVertices);
                // not Marked for destroy anymore!
                nearbyRegion.MarkedForDestroy = false;
                addedToNearby = true;
                break;
            }
        }

        if (!addedToNearby)
        {
            // We figured out that old region is the valid one, no need to create new
            if (curRegion != null)
            {
                curRegion.SectionVertices[section] = new List<Vector3>(invalidVertices);
            }
            else
            {
                ValidationRegion region = new ValidationRegion()
                {
                    Transform = Track.transform,
                    Canvas = Canvas,
                    WarningIconPrefab = m_warningIconMenu,
                    SectionVertices = new Dictionary<TrackSection, List<Vector3>>()
                };
                region.SectionVertices[section] = new List<Vector3>(invalidVertices);
                section.OnDestroyEvent += OnDestroySection;
                m_invalidRegions.Add(region);
            }
        }
    }

    /// <summary>
    /// Handles a section's destroy event the same way a newly valid section is handled, but across
    /// every region rather than only the first match.
    /// </summary>
    void OnDestroySection(TrackSection section)
    {
        // Remove the section from every region that holds it and mark emptied regions for removal
        for (int k = 0; k < m_invalidRegions.Count; k++)
        {
            ValidationRegion region = m_invalidRegions[k];

            if (region.SectionVertices.ContainsKey(section))
            {
                region.SectionVertices.Remove(section);

                if (region.SectionVertices.Count == 0)
                {
                    region.MarkedForDestroy = true;
                }
            }
        }
    }


    private void StartValidation()
    {
        // The null check keeps OnEnable and the Track setter from starting a second coroutine;
        // StopValidation clears the reference so a later enable can restart it.
        if (m_validationCoroutine == null)
        {
            m_validationCoroutine = Validate(Track);

            StartCoroutine(m_validationCoroutine);
        }
    }

    private void StopValidation()
    {
        if (m_validationCoroutine != null)
        {
            // StopCoroutine takes the same IEnumerator that was started, which is why it is kept
            // in m_validationCoroutine.
            StopCoroutine(m_validationCoroutine);
            m_validationCoroutine = null;
        }
    }
    #endregion
}
