using UnityEngine;
using System.Collections.Generic;  // Use always generics rather than casting

/// <summary>
/// A procedurally generated section of the track.
/// </summary>
public class TrackSection : MonoBehaviour
{
    #region Serialized members

    /// <summary>
    /// The mesh to use for the section.
    /// </summary>
    [SerializeField]
    private TrackSectionMesh m_meshPrefab = null;

    /// <summary>
    /// The trigger to use for the section.
    /// </summary>
    [SerializeField]
    private TrackSectionTrigger m_triggerPrefab = null;

    /// <summary>
    /// The border of the section.
    /// </summary>
    [SerializeField]
    private TrackSectionBorder m_borderPrefab = null;

    /// <summary>
    /// The boost pad prefab.
    /// </summary>
    [SerializeField]
    private TrackModifierBoostPad m_boostPadPrefab = null;

    /// <summary>
    /// Should we use left border ?
    /// </summary>
    [SerializeField]
    private bool m_useLeftBorder = true;

    /// <summary>
    /// Should we use right border ?
    /// </summary>
    [SerializeField]
    private bool m_useRightBorder = true;

    #endregion // Serialized members

    #region Private members

    /// <summary>
    /// The mesh instance of this section.
    /// </summary>
    private TrackSectionMesh m_meshInstance;

    /// <summary>
    /// The trigger instance of this section.
    /// </summary>
    private TrackSectionTrigger m_triggerInstance;

    /// <summary>
    /// The left border instance of this section.
    /// </summary>
    private TrackSectionBorder m_leftBorder;

    /// <summary>
    /// The right border instance of this section.
    /// </summary>
    private TrackSectionBorder m_rightBorder;

    /// <summary>
    /// The delegate called when the trigger is entered.
    /// </summary>
    private TrackSectionTrigger.OnSectionTriggerEnterAction m_triggerEnterDelegate;

    /// <summary>
    /// The original material of the section mesh.
    /// </summary>
    private Material m_originalMaterial;

    /// <summary>
    /// The editor material of the section mesh.
    /// </summary>
    private Material m_editorMaterial;

    /// <summary>
    /// Should this section use LODs?
    /// </summary>
    private bool m_useLOD;

    /// <summary>
    /// The previous section.
    /// </summary>
    private TrackSection m_previousSection;

    /// <summary>
    /// The next section.
    /// </summary>
    private TrackSection m_nextSection;

    /// <summary>
    /// The modifiers spawned on this section.
    /// </summary>
    private TrackModifier[] m_modifiers;

    #endregion // Private members

    #region Nested types

    /// <summary>
    /// Delegate for the OnDestroyEvent.
    /// </summary>
    /// <param name="section">The section being destroyed.</param>
    public delegate void OnDestroyAction(TrackSection section);

    #endregion // Nested types

    #region Public interface

    /// <summary>
    /// Spline for this section.
    /// </summary>
    public Bezier TrackSpline { get; set; }

    /// <summary>
    /// The index of this section.
    /// </summary>
    public int SectionIndex { get; set; }

    /// <summary>
    /// Mesh of this section.
    /// </summary>
    public TrackSectionMesh SectionMesh
    {
        get
        {
            return m_meshInstance;
        }
    }

    /// <summary>
    /// Left border of this section.
    /// </summary>
    public TrackSectionBorder SectionLeftBorder
    {
        get
        {
            return m_leftBorder;
        }
    }

    /// <summary>
    /// Right border of this section.
    /// </summary>
    public TrackSectionBorder SectionRightBorder
    {
        get
        {
            return m_rightBorder;
        }
    }

    /// <summary>
    /// Getter on the editor material.
    /// </summary>
    public Material EditorMaterial
    {
        get
        {
            return m_editorMaterial;
        }
    }

    /// <summary>
    /// Getter on the current section material.
    /// </summary>
    public Material CurrentMaterial
    {
        get
        {
            return m_meshInstance ? m_meshInstance.LOD0Material : null;
        }
    }

    /// <summary>
    /// Getter on the length of this section.
    /// </summary>
    public float Length
    {
        get
        {
            return m_meshInstance ? m_meshInstance.Length : 0.0f;
        }
    }

    /// <summary>
    /// Get the vertices generation info.
    /// </summary>
    public List<TrackSectionMesh.VertexGenerationInfo> VerticesGenerationInfo
    {
        get
        {
            return m_meshInstance ? m_meshInstance.VerticesGenerationInfo : null;
        }
        set
        {
            m_meshInstance.VerticesGenerationInfo = value;
        }
    }

    /// <summary>
    /// Get the vertices generation info.
    /// </summary>
    public List<TrackSectionMesh.VertexGenerationInfo> RawVerticesGenerationInfo
    {
        get
        {
            return m_meshInstance ? m_meshInstance.RawVerticesGenerationInfo : null;
        }
        set
        {
            m_meshInstance.RawVerticesGenerationInfo = value;
        }
    }

    /// <summary>
    /// Get the transversal subdivision for this section.
    /// </summary>
    public int NumTransversalSubdivisions
    {
        get
        {
            return m_meshInstance ? m_meshInstance.LOD0NumTransversalSubdivisions : 0;
        }
    }

    /// <summary>
    /// Setter on the previous section.
    /// </summary>
    public TrackSection PreviousSection
    {
        get
        {
            return m_previousSection;
        }
        set
        {
            // Only a change in value updates the mesh link. If the mesh does not exist yet,
            // BeginGenerate sets the link later.
            if (m_previousSection != value)
            {
                m_previousSection = value;

                if (m_meshInstance != null)
                    m_meshInstance.PrevSection = m_previousSection ? m_previousSection.m_meshInstance : null;
            }
        }
    }

    /// <summary>
    /// Setter on the next section.
    /// </summary>
    public TrackSection NextSection
    {
        get
        {
            return m_nextSection;
        }
        set
        {
            if (m_nextSection != value)
            {
                m_nextSection = value;

                if (m_meshInstance != null)
                    m_meshInstance.NextSection = m_nextSection ? m_nextSection.m_meshInstance : null;
            }
        }
    }

    /// <summary>
    /// Should this section use LODs?
    /// </summary>
    public bool UseLODs
    {
        set
        {
            if (m_useLOD != value)
            {
                m_useLOD = value;

                if (m_meshInstance != null)
                    m_meshInstance.UseLODs = value;
            }
        }
    }

    /// <summary>
    /// Setter on the trigger delegate.
    /// </summary>
    public TrackSectionTrigger.OnSectionTriggerEnterAction TriggerDelegate
    {
        set
        {
            // The old delegate is unsubscribed before being replaced; setting null simply detaches
            // the current one.
            if (m_triggerEnterDelegate != null && m_triggerInstance != null)
                m_triggerInstance.OnSectionTriggerEnter -= m_triggerEnterDelegate;

            m_triggerEnterDelegate = value;
    
            if (m_triggerEnterDelegate != null && m_triggerInstance != null)
                m_triggerInstance.OnSectionTriggerEnter += m_triggerEnterDelegate;
        }
    }

    /// <summary>
    /// Raised on destroy events.
    /// </summary>
    public OnDestroyAction OnDestroyEvent { get; set; }

    /// <summary>
    /// Unity's OnDestroy override stuff.
    /// </summary>
    private void OnDestroy()
    {
        if(OnDestroyEvent != null)
            OnDestroyEvent(this);
    }

    /// <summary>
    /// Mark the beginning of the generation.
    /// </summary>
    /// <returns>True if the generation can proceed.</returns>
    public bool BeginGenerate()
    {
        // All three members are required before any instance is created; on failure nothing is
        // instantiated and the caller should not continue generating.
        if (TrackSpline == null || m_meshPrefab == null || m_triggerPrefab == null)
        {
            Debug.LogError("Invalid member in TrackSection instance.");
            return false;
        }

        if (m_meshInstance == null)
        {
            // Runs only on the first call, so the original material is captured before any editor
            // or custom material can replace LOD0Material.
            m_meshInstance      = Instantiate(m_meshPrefab);
            m_originalMaterial  = m_meshInstance.OriginalMaterial;
        }

        m_meshInstance.transform.parent = transform;
        m_meshInstance.TrackSpline      = TrackSpline;
        m_meshInstance.SectionIndex     = SectionIndex;
        m_meshInstance.UseLODs          = m_useLOD;

        // The previous section's mesh is created here if it does not exist yet, so both sides of
        // the link are set even when sections are generated out of order.
        if (PreviousSection != null)
        {
            if (PreviousSection.m_meshInstance == null)
            {
                PreviousSection.m_meshInstance      = Instantiate(m_meshPrefab);
                // The previous section gets this section's original material, not its own, because
                // its mesh instance was just created here from the same prefab.
                PreviousSection.m_originalMaterial  = m_originalMaterial;
            }

            m_meshInstance.PrevSection = PreviousSection.m_meshInstance;
            PreviousSection.m_meshInstance.NextSection = m_meshInstance;
        }

        // Only the mesh decides the result; trigger and borders are created later, in
        // PostComputeVerticesPass1.
        return m_meshInstance.BeginGenerate();
    }

    /// <summary>
    /// Mark the end of the generation.
    /// </summary>
    public void EndGenerate(bool clearProcedural, Track track)
    {
        m_meshInstance.EndGenerate(clearProcedural);

        if(m_triggerInstance != null)
            m_triggerInstance.EndGenerate();

        if (m_leftBorder != null)
            m_leftBorder.EndGenerate(clearProcedural);

        if (m_rightBorder != null)
            m_rightBorder.EndGenerate(clearProcedural);
    }

    /// <summary>
    /// Compute vertices for this section.
    /// </summary>
    /// <param name="outputInRawInfo">Should we output vertices info into the raw info buffer?</param>
    public void PreComputeVertices(bool outputInRawInfo)
    {
        m_meshInstance.ComputeVerticesGenerationInfo(outputInRawInfo);
    }

    /// <summary>
    /// Synchronize the generated data with the mesh object.
    /// </summary>
    public void GenerateVertices()
    {
        m_meshInstance.GenerateVertices();
    }

    /// <summary>
    /// Stitch previous section's mesh to this one.
    /// </summary>
    public void StitchToPreviousSection()
    {
        if (m_meshInstance != null)
            m_meshInstance.StitchToPreviousSection();
    }

    /// <summary>
    /// Generate UVs for the editor material.
    /// </summary>
    /// <param name="material">The material to use.</param>
    public void GenerateEditorUV(Material material)
    {
        if (material != null)
        {
            m_meshInstance.LOD0Material = material;
            m_editorMaterial = material;
        }
        m_meshInstance.GenerateUV(TrackSectionGeometry.EUVWrapMode.Half);
    }

    /// <summary>
    /// Set back the original material on this section.
    /// </summary>
    public void RestoreOriginalMaterial()
    {
        if (m_originalMaterial != null)
        {
            m_meshInstance.LOD0Material = m_originalMaterial;
        }
    }

    /// <summary>
    /// Set back the editor material on this section.
    /// </summary>
    public void RestoreEditorMaterial()
    {
        if (m_editorMaterial != null)
        {
            m_meshInstance.LOD0Material = m_editorMaterial;
        }
    }

    /// <summary>
    /// Set the specified material on this section.
    /// </summary>
    /// <param name="material">The material to use.</param>
    public void SetMaterial(Material material)
    {
        m_meshInstance.LOD0Material = material;
    }

    /// <summary>
    /// Set this section visible.
    /// </summary>
    /// <param name="visible">The visible state.</param>
    public void SetVisible(bool visible)
    {
        m_meshInstance.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Clear data only used in-game.
    /// </summary>
    public void ClearInGameOnlyData()
    {
        if (m_triggerInstance != null)
            Destroy(m_triggerInstance.gameObject);

        // Deletion follows the use flags, not null checks, so a section that uses a border must
        // have created it in PostComputeVerticesPass1 before this runs.
        if (m_useLeftBorder)
            Destroy(m_leftBorder.gameObject);

        if (m_useRightBorder)
            Destroy(m_rightBorder.gameObject);

        if (m_modifiers != null)
            for (int i = 0, count = m_modifiers.Length; i < count; i++)
            {
                Destroy(m_modifiers[i].gameObject);
                // The slots are set to null and the array is dropped below, so a section that
                // spawns no modifiers next time holds none.
                m_modifiers[i] = null;
            }
        m_modifiers = null;
    }

    /// <summary>
    /// Used during pass1 of the generation process.
    /// </summary>
    public void PostComputeVerticesPass1()
    {
        m_meshInstance.GenerateNormals();
        m_meshInstance.GenerateUV(TrackSectionGeometry.EUVWrapMode.Mirror);
        bool success = true;


        if (m_triggerInstance != null)
            Destroy(m_triggerInstance.gameObject);

        m_triggerInstance = Instantiate(m_triggerPrefab);
        m_triggerInstance.transform.parent = transform;
        m_triggerInstance.SectionMesh = m_meshInstance;
        m_triggerInstance.SectionIndex = SectionIndex;
        // The delegate is added straight to the new trigger. A later TriggerDelegate set removes
        // this same delegate before adding the new one, so it is never registered twice.
        m_triggerInstance.OnSectionTriggerEnter += m_triggerEnterDelegate;
        success &= m_triggerInstance.BeginGenerate();


        // When the curvature at both ends of the section has an absolute value of exactly 180,
        // borders are turned off for this section, and borders made in an earlier pass are
        // destroyed. The flags are serialized fields, so they stay off for every later call and
        // for ClearInGameOnlyData.
        if (Mathf.Abs(TrackSpline.GetCurvature(SectionIndex)) == 180 && Mathf.Abs(TrackSpline.GetCurvature(SectionIndex + 1)) == 180)
        {
            m_useLeftBorder     = false;
            m_useRightBorder    = false;

            if (m_leftBorder != null)
                Destroy(m_leftBorder.gameObject);
            if (m_rightBorder != null)
                Destroy(m_rightBorder.gameObject);
        }

        if (m_useLeftBorder)
        {
            if (m_leftBorder == null)
                m_leftBorder = Instantiate(m_borderPrefab);

            m_leftBorder.transform.parent   = transform;
            m_leftBorder.SectionMesh        = m_meshInstance;
            m_leftBorder.SectionIndex       = SectionIndex;
            m_leftBorder.TrackSide          = TrackSectionMesh.ETrackSide.Left;
            m_leftBorder.PrevBorder        = null;

            // A border links back only if the previous section also uses that side. When the
            // previous section keeps no border, this border starts a new chain with PrevBorder
            // null, and its UVs restart at zero.
            if (PreviousSection != null && PreviousSection.m_useLeftBorder)
            {
                // The previous section's border is created early when it is missing, so the
                // two-way link can be set before that section runs its own pass.
                if (PreviousSection.m_leftBorder == null)
                    PreviousSection.m_leftBorder = Instantiate(m_borderPrefab);

                m_leftBorder.PrevBorder = PreviousSection.m_leftBorder;
                PreviousSection.m_leftBorder.NextBorder = m_leftBorder;
            }

            success &= m_leftBorder.BeginGenerate();
        }


        if (m_useRightBorder)
        {
            if (m_rightBorder == null)
                m_rightBorder = Instantiate(m_borderPrefab);

            m_rightBorder.transform.parent  = transform;
            m_rightBorder.SectionMesh       = m_meshInstance;
            m_rightBorder.SectionIndex      = SectionIndex;
            m_rightBorder.TrackSide         = TrackSectionMesh.ETrackSide.Right;
            m_rightBorder.PrevBorder       = null;

            if (PreviousSection != null && PreviousSection.m_useRightBorder)
            {
                if (PreviousSection.m_rightBorder == null)
                    PreviousSection.m_rightBorder = Instantiate(m_borderPrefab);
                
                m_rightBorder.PrevBorder = PreviousSection.m_rightBorder;
                PreviousSection.m_rightBorder.NextBorder = m_rightBorder;
                
            }

            success &= m_rightBorder.BeginGenerate();
        }


        // Border vertices are generated only when the trigger and every enabled border began
        // successfully. Otherwise the borders keep no vertices, and PostComputeVerticesPass2
        // depends on them.
        if(success)
        {
            if(m_useLeftBorder)
                m_leftBorder.GenerateVertices();
            if(m_useRightBorder)
                m_rightBorder.GenerateVertices();
        }
    }

    /// <summary>
    /// Used during pass2 of the generation process.
    /// </summary>
    public void PostComputeVerticesPass2()
    {
        if (m_useLeftBorder)
            m_leftBorder.FinalizeVisual();

        if(m_useRightBorder)
            m_rightBorder.FinalizeVisual();
    }

    /// <summary>
    /// Extract procedural data from this section.
    /// </summary>
    /// <param name="trackData">The track data to fill in.</param>
    public void ExtractProceduralData(ref TrackProceduralData trackData)
    {
        m_meshInstance.ExtractProceduralData(ref trackData);

        if(m_useLeftBorder)
            m_leftBorder.ExtractProceduralData(ref trackData);
        if(m_useRightBorder)
            m_rightBorder.ExtractProceduralData(ref trackData);
    }

    /// <summary>
    /// Prepare this section for decoration.
    /// </summary>
    public void BeginDecorate()
    {
        m_meshInstance.BeginDecorate();
    }

    /// <summary>
    /// End the decoration process for this section.
    /// </summary>
    public void EndDecorate()
    {
        m_meshInstance.EndDecorate();
    }

    /// <summary>
    /// Check if this section intersects a certain geometry within its bounds.
    /// </summary>
    /// <param name="geom">The geometry box to check with.</param>
    /// <returns>True if it intersects, false otherwise.</returns>
    public bool Intersects(Renderer geom)
    {
        return m_meshInstance.Intersects(geom);
    }

    /// <summary>
    /// Tranform this section's local t coordinate to the global spline t coordinate.
    /// </summary>
    /// <param name="t">The t to convert.</param>
    /// <returns>The converted t.</returns>
    public float LocalToGlobalT(float t)
    {
        // Each section covers ControlPointsPerCurveCount - 1 control points of the spline. For
        // example, with 4 points per curve, section 2 begins at control point 6.
        return TrackSpline.LocalToGlobalT(SectionIndex * (TrackSpline.ControlPointsPerCurveCount - 1), t);
    }

    /// <summary>
    /// Tranform this section's local distance coordinate to the global spline distance coordinate.
    /// </summary>
    /// <param name="dist">The distanceto convert.</param>
    /// <returns>The converted distance.</returns>
    public float LocalToGlobalDistance(float dist)
    {
        float length = 0.0f;
        TrackSection prevSection = this;

        // Walks back through the chain, adding the length of each earlier section. It stops at
        // index 0 so a looped chain never cycles forever. Cost grows with the section index.
        while(prevSection.PreviousSection != null && prevSection.SectionIndex > 0)
        {
            length += prevSection.PreviousSection.Length;
            prevSection = prevSection.PreviousSection;
        }

        return length + dist;
    }

    /// <summary>
    /// Write this section to the specified heightmap.
    /// </summary>
    /// <param name="heightmap">The Heightmap to write into.</param>
    public void WriteToHeightmap(ref Heightmap heightmap)
    {
        m_meshInstance.WriteToHeightmap(ref heightmap);
    }

    /// <summary>
    /// Validate if the extremities of this infn section matches the extremities of the next one.
    /// </summary>
    /// <param name="invalidVertices">This list will contains offending vertices.</param>
    /// <returns>True if all the vertices are valid, false otherwize.</returns>
    public bool ValidateBorderVertices(ref List<Vector3> invalidVertices)
    {
        // A section without a mesh is counted as valid.
        return m_meshInstance != null ? m_meshInstance.ValidateBorderVertices(ref invalidVertices) : true;
    }

    /// <summary>
    /// Spawn and init the modifiers for this section.
    /// </summary>
    /// <param name="track">The track this section belongs to.</param>
    /// <param name="sectionStartDistance">The distance (in meters) from the start of the track to the start of this section.</param>
    /// <param name="modifiersData">The modifiers description for this section.</param>
    /// <param name="modifierPrefabs">The array of reference prefabs for modifiers type.</param>
    public void SpawnModifiers(Track track, float sectionStartDistance, TrackModifier.ModifierSaveData[] modifiersData, TrackModifier.TrackModifierEntry[] modifierPrefabs)
    {
        if (modifiersData == null)
            return;

        // Modifiers are kept unique by their section coordinates. When several entries share the
        // same coordinates, only the first one counts.
        List<Vector2> assignedModifierCoordinates = new List<Vector2>(modifiersData.Length);

        // Some modifiers are like handicaps that effect the whole section, we only need to spawn
        // this kind of modifiers once per section, no more.
        // So we first count the number of unique modifiers
        int count = 0;
        // The first pass counts distinct coordinates, and that count sets the array size.
        for (int i = 0; i < modifiersData.Length; i++)
        {
            bool coordinatedAlreadyModified = false;
            for (int j = 0; j < assignedModifierCoordinates.Count; j++)
            {
                if (modifiersData[i].m_coordinates == assignedModifierCoordinates[j])
                {
                    coordinatedAlreadyModified = true;
                    break;
                }
            }

            if (coordinatedAlreadyModified)
                continue;

            ++count;
            assignedModifierCoordinates.Add(modifiersData[i].m_coordinates);
        }

        // We then reserve the array
        assignedModifierCoordinates.Clear();
        m_modifiers = new TrackModifier[count];

        // And finally instantiate out modifiers
        for (int i = 0, j = 0; i < modifiersData.Length; i++)
        {
            bool coordinatedAlreadyModified = false;
            for (int k = 0; k < assignedModifierCoordinates.Count; k++)
            {
                if (modifiersData[i].m_coordinates == assignedModifierCoordinates[k])
                {
                    coordinatedAlreadyModified = true;
                    break;
                }
            }

            if (coordinatedAlreadyModified)
                continue;

            // An entry whose type matches no prefab adds no instance but still claims its
            // coordinates. The array is cut to the spawned instances after the loop.
            for (int k = 0; k < modifierPrefabs.Length; k++)
            {
                if (modifierPrefabs[k].m_type == modifiersData[i].m_type)
                {
                    m_modifiers[j] = Instantiate(modifierPrefabs[k].m_prefab);
                    m_modifiers[j].transform.parent = transform;
                    m_modifiers[j].SectionCoordinates = modifiersData[i].m_coordinates;
                    // Length comes from the mesh, so the mesh must already be generated before
                    // modifiers are spawned.
                    m_modifiers[j].ComputeMesh(track, sectionStartDistance, Length);
                    assignedModifierCoordinates.Add(modifiersData[i].m_coordinates);
                    ++j;
                    break;
                }
            }
            // Adds the coordinates again after a successful spawn. The duplicate entry does not
            // change any later match.
            assignedModifierCoordinates.Add(modifiersData[i].m_coordinates);
        }
        m_modifiers = System.Array.FindAll(m_modifiers, modifier => modifier != null);
    }

    /// <summary>
    /// Apply the modifiers to the specified physic track data if intersecting with the specified ship.
    /// </summary>
    /// <param name="trackData">The track data to update.</param>
    /// <param name="ship">The ship to check intersection with.</param>
    public void ApplyModifiers(TrackProceduralData.TrackData trackData, ShipBehavior ship)
    {
        // Returns without doing anything when there is no ship or when modifiers were never
        // spawned.
        if (ship == null || m_modifiers == null)
            return;

        for (int i = 0; i < m_modifiers.Length; i++)
        {
            m_modifiers[i].Apply(trackData, ship);
        }
    }

    /// <summary>
    /// Invalidate the modifiers tracking resources.
    /// </summary>
    public void InvalidateModifiersTracking()
    {
        if (m_modifiers == null)
            return;

        for (int i = 0; i < m_modifiers.Length; i++)
        {
            m_modifiers[i].InvalidateTracking();
        }
    }
    
    /// <summary>
    /// Clean the modifiers tracking resources.
    /// </summary>
    public void CleanupModifiersTracking()
    {
        if (m_modifiers == null)
            return;

        for (int i = 0; i < m_modifiers.Length; i++)
        {
            m_modifiers[i].CleanupTracking();
        }
    }

    #endregion
}
