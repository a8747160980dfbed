/*
 * Builds the geometry of one section of a rollercoaster track from a Bezier spline at several
 * levels of detail. BeginGenerate checks the settings, aligns the section with the spline and
 * creates and configures one TrackSectionGeometry per LOD prefab, which GenerateVertices,
 * StitchToPreviousSection, GenerateUV, GenerateNormals and EndGenerate then iterate.
 * ComputeVerticesGenerationInfo samples the section's spline curve into VertexGenerationInfo
 * records. All LODs share these records, and the records also give the section's length and height
 * range, the procedural track data, the border vertices and the border checks. PrevSection and
 * NextSection link neighbouring sections for stitching.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates the mesh of a section of a 3D rails rollercoaster track
/// </summary>
[RequireComponent(typeof(LODGroup))]
public class TrackSectionMesh : MonoBehaviour
{
    /// <summary>
    /// Chosen by m_generationMode in ComputeVerticesGenerationInfo.
    /// </summary>
    private enum EGenerationMode
    {
        TimeBased,      ///< Vertices are created maintaining a fixed number of subdivisions per curve (variable spacing)
        PositionBased,  ///< Vertices are created maintaining a fixed distance between them (variable number of subdivisions)
    }

    public TrackSectionMesh()
    {
        
    }

    public Bezier              TrackSpline              { private get; set; }
    public int                 SectionIndex             { private get; set; }
    /// <summary>
    /// Recomputed from SectionIndex on each access, so it follows the current spline.
    /// </summary>
    public int                 FirstPointIndex          { get { return TrackSpline.ComputePointIndexFromSection(SectionIndex); } }
    [SerializeField]
    private EGenerationMode    m_generationMode         = EGenerationMode.PositionBased;
    [SerializeField]
    [Range(0, 100)]
    private int                m_numSectionsPerCurveForTimeBased = 10;
    [SerializeField]
    [Range(0.1f, 10.0f)]
    private float              m_stepSizeForPositionBased = 0.5f;
    [SerializeField]
    private TrackSectionGeometry[] m_geomPrefabLOD;
    /// <summary>
    /// Created in BeginGenerate with one entry per prefab and reused by later regenerations.
    /// </summary>
    private TrackSectionGeometry[] m_geomLODs;
    private bool                   m_useLODs = false;
    /// <summary>
    /// Cached LOD array; null makes the next BuildLODGroup rebuild it, and EndGenerate(true) clears
    /// it.
    /// </summary>
    private LOD[]                  m_lods;
    [Range(2, 32)]
    [SerializeField]
    private int                m_numTransversalSubdivisions = 2;
    [Range(0.01f, 10.0f)]
    [SerializeField]
    private float              m_thickness = 0.5f;
    /// <summary>
    /// All per-LOD passes, dimensions and procedural data read this list; the raw list is only
    /// written when ComputeVerticesGenerationInfo is asked for raw output.
    /// </summary>
    private List<VertexGenerationInfo>  m_verticesGenerationInfo = new List<VertexGenerationInfo>(30);
    private List<VertexGenerationInfo>  m_rawVerticesGenerationInfo = new List<VertexGenerationInfo>(30);
    private float              m_length;
    private float              m_minHeight;
    private float              m_maxHeight;
    private Vector3[]          m_decorationVertices;
    private int[]              m_decorationTriangles;

    private List<Ray> debugRays = new List<Ray>();

    private TrackSectionMesh m_prevSection;
    /// <summary>
    /// Setting a neighbour also pushes it to the LODs that already exist; BeginGenerate copies it
    /// to any created later.
    /// </summary>
    public TrackSectionMesh PrevSection
    {
        private get
        {
            return m_prevSection;
        }
        set
        {
            m_prevSection = value;
            if (m_geomLODs != null)
            {
                foreach (TrackSectionGeometry geom in m_geomLODs)
                {
                    geom.PrevSection = m_prevSection;
                }
            }
        }
    }

    private TrackSectionMesh m_nextSection;
    public TrackSectionMesh NextSection
    {
        private get
        {
            return m_nextSection;
        }
        set
        {
            m_nextSection = value;
            if (m_geomLODs != null)
            {
                foreach (TrackSectionGeometry geom in m_geomLODs)
                {
                    geom.NextSection = m_nextSection;
                }
            }
        }
    }

    public float Length
    {
        get
        {
            return m_length;
        }
    }
    public float MinHeight
    {
        get
        {
            return m_minHeight;
        }
    }
    public float MaxHeight
    {
        get
        {
            return m_maxHeight;
        }
    }
    public float Elevation
    {
        get
        {
            // Height range divided by polyline length: heights 2 and 7 over length 50 give 0.1.
            // With fewer than two samples Length is 0 and the result is not finite.
            return Mathf.Abs(m_maxHeight - m_minHeight)/Length;
        }
    }
    public List<VertexGenerationInfo> VerticesGenerationInfo
    {
        get
        {
            return m_verticesGenerationInfo;
        }
        set
        {
            m_verticesGenerationInfo = value;
        }
    }
    public List<VertexGenerationInfo> RawVerticesGenerationInfo
    {
        get
        {
            return m_rawVerticesGenerationInfo;
        }
        set
        {
            m_rawVerticesGenerationInfo = value;
        }
    }
    public TrackSectionGeometry[] LODs
    {
        get
        {
            return m_geomLODs;
        }
    }
    public Material OriginalMaterial
    {
        get
        {
            // Reads the prefab's shared material. LOD0Material uses Renderer.material, which gives
            // that renderer its own material instance.
            return m_geomPrefabLOD[0].GetComponent<Renderer>().sharedMaterial;
        }
    }
    public Material LOD0Material
    {
        get
        {
            return m_geomLODs[0].GetComponent<Renderer>().material;
        }
        set
        {
            m_geomLODs[0].GetComponent<Renderer>().material = value;
        }
    }
    public int LOD0NumTransversalSubdivisions
    {
        get
        {
            return m_geomLODs[0].BaseNumTransversalSubdivisions;
        }
    }
    public float SamplingRatio
    {
        get
        {
            // Reads LOD 0, so it is only valid after BeginGenerate; 2 base subdivisions give 0.5.
            return 1.0f / LOD0NumTransversalSubdivisions;
        }
    }
    public enum ETrackSide
    {
        None,
        Left,
        Right
    }
    public bool UseLODs
    {
        set
        {
            if (m_useLODs != value)
            {
                m_useLODs = value;
                // Rebuilds only on a real change, with a forced refresh so the cached array is
                // replaced.
                BuildLODGroup(true);
            }
        }
    }
    private int NumVertexPerSubdivision
    {
        get
        {
            // ValidateBorderVertices walks LOD 0's vertex array in strides of this count: 2
            // subdivisions give 3 top vertices and 6 per cross-section.
            return NumTopVertexPerSubdivision * 2;
        }
    }
    private int NumTopVertexPerSubdivision
    {
        get
        {
            return m_numTransversalSubdivisions + 1;
        }
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (Ray r in debugRays)
        {
            Gizmos.DrawRay(r);
        }

        if (m_decorationTriangles != null)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < m_decorationTriangles.Length; i+=3)
            {
                Gizmos.DrawLine(m_decorationVertices[m_decorationTriangles[i]], m_decorationVertices[m_decorationTriangles[i+1]]);
                Gizmos.DrawLine(m_decorationVertices[m_decorationTriangles[i + 1]], m_decorationVertices[m_decorationTriangles[i + 2]]);
                Gizmos.DrawLine(m_decorationVertices[m_decorationTriangles[i + 2]], m_decorationVertices[m_decorationTriangles[i ]]);
            }
        }

        Gizmos.color = Color.green;

        Vector3 normal = TrackSpline.GetNormal(SectionIndex);
        // Draws a 10-unit normal at the section's first control point.
        Gizmos.DrawLine(TrackSpline.GetPoint(SectionIndex * (TrackSpline.ControlPointsPerCurveCount - 1), 0.0f), TrackSpline.GetPoint(SectionIndex * (TrackSpline.ControlPointsPerCurveCount - 1), 0.0f) + normal * 10.0f);
    }
    /// <summary>
    /// Returns false on bad settings or an odd subdivision count. Otherwise it returns whether
    /// every LOD's BeginGenerate succeeded, though every LOD is still configured.
    /// </summary>
    public bool BeginGenerate()
    {
        if (TrackSpline == null || m_geomPrefabLOD == null || m_geomPrefabLOD.Length == 0)
        {
            Debug.LogError("Invalid member in TrackSectionMesh instance.");
            return false;
        }
        if ((m_numTransversalSubdivisions % 2) > 0)
        {
            Debug.LogError("m_numTransversalSubdivisions needs to be even!");
            return false;
        }
        // Makes this object's local space match the spline's.
        transform.position = TrackSpline.transform.position;
        transform.rotation = TrackSpline.transform.rotation;

        if (m_geomLODs == null)
        {
            m_geomLODs = new TrackSectionGeometry[m_geomPrefabLOD.Length];
        }

        bool success = true;
        for (int lodIndex = 0; lodIndex < m_geomPrefabLOD.Length; lodIndex ++)
        {
            if (m_geomLODs[lodIndex] == null)
            {
                m_geomLODs[lodIndex] = TrackSectionGeometry.Instantiate(m_geomPrefabLOD[lodIndex]);
            }
            m_geomLODs[lodIndex].transform.parent = transform;
            m_geomLODs[lodIndex].LODIndex = lodIndex;
            m_geomLODs[lodIndex].SectionIndex = SectionIndex;
            m_geomLODs[lodIndex].PrevSection = PrevSection;
            m_geomLODs[lodIndex].NextSection = NextSection;
            m_geomLODs[lodIndex].Thickness = m_thickness;
            m_geomLODs[lodIndex].BaseNumTransversalSubdivisions = m_numTransversalSubdivisions;
            // Using &= keeps one LOD's failure from stopping the others' setup.
            success &= m_geomLODs[lodIndex].BeginGenerate();
        }

        // Without forcing, an existing cached LOD array is kept.
        BuildLODGroup(false);

        return success;
    }
    public void EndGenerate(bool clearProcedural = true)
    {
        foreach (TrackSectionGeometry geom in m_geomLODs)
        {
            geom.EndGenerate(clearProcedural);
        }

        LODGroup lodGroup = GetComponent<LODGroup>();
        // Bounds are recomputed because the LOD meshes changed.
        lodGroup.RecalculateBounds();

        if (clearProcedural)
        {
            // Dropping the cache makes the next BeginGenerate rebuild the LODGroup.
            m_lods = null;
        }
    }
    public void ComputeVerticesGenerationInfo(bool outputInRawInfo)
    {
        switch(m_generationMode)
        {
            case EGenerationMode.TimeBased:
                if (outputInRawInfo)
                {
                    ComputeVerticesGenerationInfo_TimeBased(ref m_rawVerticesGenerationInfo);
                }
                else
                {
                    ComputeVerticesGenerationInfo_TimeBased(ref m_verticesGenerationInfo);
                }
                break;
            case EGenerationMode.PositionBased:
                if (outputInRawInfo)
                {
                    ComputeVerticesGenerationInfo_PositionBased(ref m_rawVerticesGenerationInfo);
                } 
                else
                {
                    ComputeVerticesGenerationInfo_PositionBased(ref m_verticesGenerationInfo);
                }
                break;
            default:
                break;
        }
        // Dimensions always come from m_verticesGenerationInfo, even when the raw list was
        // written.
        ComputeSectionDimensions(out m_length, out m_minHeight, out m_maxHeight);
    }
    public void GenerateVertices()
    {
        foreach (TrackSectionGeometry geom in m_geomLODs)
        {
            geom.GenerateVertices(m_verticesGenerationInfo);
        }
    }
    /// <summary>
    /// Returns early before BeginGenerate. After stitching the LODs, it overwrites this section's
    /// last sample with a copy of the next section's first sample. The seam then shares one sample,
    /// and length and heights are recomputed.
    /// </summary>
    public void StitchToPreviousSection()
    {
        if(m_geomLODs == null)
        {
            return;
        }
        foreach (TrackSectionGeometry geom in m_geomLODs)
        {
            geom.StitchToPreviousSection();
        }

        if (NextSection != null && NextSection.VerticesGenerationInfo != null && NextSection.VerticesGenerationInfo.Count > 0)
        {
            m_verticesGenerationInfo[m_verticesGenerationInfo.Count - 1].CopyFrom(NextSection.VerticesGenerationInfo[0]);
            ComputeSectionDimensions(out m_length, out m_minHeight, out m_maxHeight);
        }
    }
    public void GenerateUV(TrackSectionGeometry.EUVWrapMode wrapMode)
    {
        foreach (TrackSectionGeometry geom in m_geomLODs)
        {
            geom.GenerateUV(wrapMode, m_verticesGenerationInfo);
        }
    }
    public void GenerateNormals()
    {
        foreach (TrackSectionGeometry geom in m_geomLODs)
        {
            geom.GenerateNormals();
        }
    }
    /// <summary>
    /// Rebuilds the list from scratch at t = 0, 1/n, 2/n and so on. Since t stays below 1, the
    /// curve's end is not sampled. Only the direction goes through InverseTransformDirection.
    /// </summary>
    private void ComputeVerticesGenerationInfo_TimeBased(ref List<VertexGenerationInfo> generationInfo)
    {
        int pointIndex = FirstPointIndex;

        int numSubdivisions = m_numSectionsPerCurveForTimeBased;

        generationInfo.Clear();
        float tStep = 1.0f / numSubdivisions;
        for (float t = 0.0f; t < 1.0f; t += tStep)
        {
            Vector3 pos = TrackSpline.GetPoint(pointIndex, t);
            Vector3 dir = transform.InverseTransformDirection(TrackSpline.GetDirection(pointIndex, t));
            Vector3 normal = TrackSpline.GetNormal(pointIndex, t);
            float curvature = TrackSpline.GetCurvature(pointIndex, t);
            float width = TrackSpline.GetWidth(pointIndex, t);
            generationInfo.Add(new VertexGenerationInfo(TrackSpline.LocalToGlobalT(pointIndex, t), pos, dir.normalized, normal.normalized, curvature, width, 0.0f, SamplingRatio));
        }
    }
    /// <summary>
    /// Reuses existing records through Setup, appends only when the list is too short and trims
    /// leftovers at the end. Each step moves one step size along the current direction, then
    /// projects back onto the spline. It stops once the projection lands on another curve, which is
    /// not recorded, or within 1% of a step from an earlier sample.
    /// </summary>
    private void ComputeVerticesGenerationInfo_PositionBased(ref List<VertexGenerationInfo> generationInfo)
    {
        int pointIndex = FirstPointIndex;

        // Compute first generation info

        Vector3  pos    = TrackSpline.GetPoint(pointIndex, 0.0f);
        Vector3  dir    = transform.InverseTransformDirection(TrackSpline.GetDirection(pointIndex, 0.0f).normalized);
        Vector3  normal = transform.InverseTransformDirection(TrackSpline.GetNormal(pointIndex, 0.0f).normalized);
        float    curvature = TrackSpline.GetCurvature(pointIndex, 0.0f);
        float    width = TrackSpline.GetWidth(pointIndex, 0.0f);

        int generationInfoIter = 0;
        // Becomes false once anything is appended, since then no stale records remain at the end.
        bool removeExtraInfos = true;
        if(generationInfoIter < generationInfo.Count)
        {
            generationInfo[generationInfoIter].Setup(TrackSpline.LocalToGlobalT(pointIndex, 0.0f), pos, dir, normal, curvature, width, 0.0f, SamplingRatio);
            generationInfoIter++;
        } 
        else
        {
            generationInfo.Add(new VertexGenerationInfo(TrackSpline.LocalToGlobalT(pointIndex, 0.0f), pos, dir, normal, curvature, width, 0.0f, SamplingRatio));
            removeExtraInfos = false;
            generationInfoIter++;
        }

        bool notBackAtBeginning = true;
        int currentPointIndex = pointIndex;
        Vector3 currentPos = pos;
        Vector3 currentDir = dir;
        Vector3 currentNormal = normal;
        float currentCurvature = curvature;
        float currentWidth = width;
        while(currentPointIndex == pointIndex && notBackAtBeginning)
        {
            Vector3 prevPos = currentPos;

            // Next position is found by stepping forward along the current direction and projecting back onto the spline
            Vector3 rayOrigin = transform.TransformPoint(currentPos + currentDir * m_stepSizeForPositionBased);
            float t = TrackSpline.FindClosestSplineData(rayOrigin, ref currentPointIndex, ref currentPos, ref currentDir, ref currentNormal, ref currentCurvature, ref currentWidth);

            // The projection works in world space, so position and direction are brought back into
            // local space.
            currentPos = transform.InverseTransformPoint(currentPos);
            currentDir = transform.InverseTransformDirection(currentDir);

            if (currentPointIndex == pointIndex)
            {
                // Check if we've reach the beginning of the section
                for (int i = 0; i < generationInfoIter; i++)
                {
                    // With step 0.5 the threshold is 0.005 units, which catches a closed curve
                    // returning to its start.
                    if ((Vector3.Distance(generationInfo[i].Position, currentPos) < m_stepSizeForPositionBased * 0.01f))
                    {
                        // The matching sample is still recorded below; the loop then ends.
                        notBackAtBeginning = false;
                    }
                    
                }

                if (generationInfoIter < generationInfo.Count)
                {
                    generationInfo[generationInfoIter].Setup(t, currentPos, currentDir.normalized, currentNormal.normalized, currentCurvature, currentWidth, 0.0f, SamplingRatio);
                    generationInfoIter++;
                }
                else
                {
                    generationInfo.Add(new VertexGenerationInfo(t, currentPos, currentDir.normalized, currentNormal.normalized, currentCurvature, currentWidth, 0.0f, SamplingRatio));
                    removeExtraInfos = false;
                    generationInfoIter++;
                }
            }
        }

        // Example: 40 records from an earlier run and 30 written now remove the last 10.
        removeExtraInfos &= generationInfoIter < generationInfo.Count;

        if (removeExtraInfos)
        {
            generationInfo.RemoveRange(generationInfoIter, generationInfo.Count - generationInfoIter);
        }
    }
    /// <summary>
    /// Length is the polyline length through the sample positions; heights are their local y
    /// values.
    /// </summary>
    private void ComputeSectionDimensions(out float length, out float minHeight, out float maxHeight)
    {
        length = 0.0f;
        minHeight = float.MaxValue;
        maxHeight = float.MinValue;
        // The length adds up from the second sample on. With fewer than two samples, length is 0,
        // and with none min and max stay at float.MaxValue and float.MinValue.
        for (int i = 0; i < m_verticesGenerationInfo.Count; i++)
        {
            if (i > 0)
                length = length + Vector3.Distance(m_verticesGenerationInfo[i].Position, m_verticesGenerationInfo[i - 1].Position);
            if (m_verticesGenerationInfo[i].Position.y < minHeight)
            {
                minHeight = m_verticesGenerationInfo[i].Position.y;
            }
            if (m_verticesGenerationInfo[i].Position.y > maxHeight)
            {
                maxHeight = m_verticesGenerationInfo[i].Position.y;
            }
        }
    }
    /// <summary>
    /// Returns early when no LODs exist yet, or when a cached array exists and no refresh is
    /// forced.
    /// </summary>
    private void BuildLODGroup(bool forceRefresh)
    {
        if (m_geomLODs == null || (m_lods != null && !forceRefresh))
        {
            return;
        }

        if (m_useLODs)
        {
            m_lods = new LOD[m_geomPrefabLOD.Length + 1];
            for (int i = 0; i < m_geomPrefabLOD.Length; i++)
            {
                m_geomLODs[i].gameObject.SetActive(true);
                // Transition heights run 1, 1/2, 1/3 and so on; with 3 prefabs they are 1, 0.5,
                // 0.333.
                m_lods[i] = new LOD(1.0f / (i+1), new Renderer[] { m_geomLODs[i].GetComponent<MeshRenderer>() }); 
            }
            // An extra final entry at 0 reuses the last geometry's renderer, so it stays drawn at
            // any distance.
            m_lods[m_lods.Length-1] = new LOD(0.0f, new Renderer[] { m_geomLODs[m_geomPrefabLOD.Length-1].GetComponent<MeshRenderer>() });
        }
        else
        {
            // Without LODs only LOD 0 stays active, in a single entry at height 0.
            for (int i = 1; i < m_geomPrefabLOD.Length; i++)
            {
                m_geomLODs[i].gameObject.SetActive(false); 
            }
            m_lods = new LOD[1];
            m_lods[0] = new LOD(0.0f, new Renderer[] { m_geomLODs[0].GetComponent<MeshRenderer>() });
        }
        LODGroup lodGroup = GetComponent<LODGroup>();
        lodGroup.SetLODs(m_lods);
        lodGroup.RecalculateBounds();
    }

    /// <summary>
    /// Extract appropriate mesh data to be used in procedural computation (eg. speed)
    /// </summary>
    /// <param name="trackData">Output parameter where mesh data will be filled in</param>
    public void ExtractProceduralData(ref TrackProceduralData trackData)
    {
        trackData.EnsureDataCapacity(m_verticesGenerationInfo.Count);
        Vector3[] centers = new Vector3[2];
        // The last sample is not emitted; after StitchToPreviousSection it is a copy of the next
        // section's first sample.
        for (int i = 0; i < m_verticesGenerationInfo.Count - 1; i++)
        {
            VertexGenerationInfo info = m_verticesGenerationInfo[i];
            Vector3 pos = info.Position + info.YOffset * info.Normal;
            // Direction crossed with normal gives the lateral axis across the track.
            Vector3 leftToRightDir = Vector3.Cross(info.Direction, info.Normal).normalized;
            if (info.CurvatureAngle == 0.0f)
            {
                // On a flat sample, the two centers sit half the width to either side.
                centers[0] = transform.TransformPoint(pos + leftToRightDir * info.Width * 0.5f);
                centers[1] = transform.TransformPoint(pos - leftToRightDir * info.Width * 0.5f);
            }
            else
            {
                // Since the curvature center is ro along the normal (flipped for negative angles),
                // rotating back by the angle in degrees about the direction places the two centers
                // on the circle around it, either side of the position. Setup's radius makes their
                // lateral gap equal the width.
                centers[0] = transform.TransformPoint(info.CurvatureCenter - Quaternion.AngleAxis(-info.CurvatureAngle, info.Direction) * (info.CurvatureAngle > 0.0f ? info.Normal : -info.Normal) * Vector3.Distance(info.CurvatureCenter, info.Position));
                centers[1] = transform.TransformPoint(info.CurvatureCenter - Quaternion.AngleAxis(info.CurvatureAngle, info.Direction) * (info.CurvatureAngle > 0.0f ? info.Normal : -info.Normal) * Vector3.Distance(info.CurvatureCenter, info.Position));
            }
            trackData.AddData(SectionIndex, info.Time, info.Width, info.Direction, transform.TransformPoint(info.Position) + info.YOffset * info.Normal, centers, info.Normal, info.CurvatureAngle, transform.TransformPoint(info.CurvatureCenter));
        }
    }
    /// <summary>
    /// Skips the first and last cross-section. In each other one it checks the two edge top
    /// vertices, at offsets 0 and m_numTransversalSubdivisions, against the middle top vertex (3
    /// &gt;&gt; 1 = 1 for 2 subdivisions). Failing vertices are added to the list, and any failure
    /// makes the result false.
    /// </summary>
    public bool ValidateBorderVertices(ref List<Vector3> invalidVertices)
    {
        bool validatedSection = true;

        Vector3[] meshVertices = m_geomLODs[0].Vertices;

        int vertexCounter = 0;
        while (vertexCounter < meshVertices.Length)
        {
            Vector3 middlePoint = meshVertices[vertexCounter + (NumTopVertexPerSubdivision >> 1)];

            if (vertexCounter < meshVertices.Length - NumVertexPerSubdivision && vertexCounter >= NumVertexPerSubdivision)
            {
                if (!IsPointValid(meshVertices[vertexCounter], middlePoint))
                {
                    invalidVertices.Add(meshVertices[vertexCounter]);
                    validatedSection = false;
                }

                if (!IsPointValid(meshVertices[vertexCounter + m_numTransversalSubdivisions], middlePoint))
                {
                    invalidVertices.Add(meshVertices[vertexCounter + m_numTransversalSubdivisions]);
                    validatedSection = false;
                }
            }

            vertexCounter += NumVertexPerSubdivision;
        }

        return validatedSection;
    }

    private bool IsPointValid(Vector3 point, Vector3 middlePoint)
    {
        int closestPointIndex = FirstPointIndex;
        Vector3 closestPos     = Vector3.zero,
                closestDir     = Vector3.zero,
                closestNormal  = Vector3.up;
        float   closestCurvature = 0.0f,
                closestWidth = 0.0f;
        TrackSpline.FindClosestSplineData_Global(point, ref closestPointIndex, ref closestPos, ref closestDir, ref closestNormal, ref closestCurvature, ref closestWidth, 40.0f);

        if (!TrackSpline.Loop)
        {
            // On an open track, a closest index or this section's first index that is negative or
            // within the last two control points is accepted without a check.
            if (closestPointIndex >= TrackSpline.ControlPointCount - 2 || closestPointIndex < 0 || FirstPointIndex >= TrackSpline.ControlPointCount - 2 || FirstPointIndex < 0)
            {
                return true;
            }
        }
        
        // Converts a control point index to a curve index: 4 points per curve give a divisor of 3,
        // so index 7 is curve 2.
        int closestCurveIndex = (closestPointIndex / (TrackSpline.ControlPointsPerCurveCount-1));
        float distToMiddle = TrackSpline.ComputeCurveDistance(closestPos, closestCurveIndex, middlePoint, SectionIndex, closestWidth);
        // A curve distance of 5 or more from the middle point marks the vertex invalid.
        if (distToMiddle >= 5.0f)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void GenerateBorderVertices(out Vector3[] vertices, float borderWidth, float borderHeight, float borderAngle, float edgeOffset, ETrackSide trackSide)
    {
        // Only LOD 0 produces border vertices.
        m_geomLODs[0].GenerateBorderVertices(out vertices, m_verticesGenerationInfo, borderWidth, borderHeight, borderAngle, edgeOffset, trackSide);
    }
    public void WriteToHeightmap(ref Heightmap heightmap)
    {
        Vector3[] meshVertices = m_geomLODs[0].MeshVertices;
        foreach (Vector3 localPos in meshVertices)
        {
            // Each LOD 0 mesh vertex goes to the heightmap in world space.
            heightmap.AddPosition(transform.TransformPoint(localPos));
        }
    }
    public void BeginDecorate()
    {

    }
    public void EndDecorate()
    {
        // Clearing these stops the decoration wireframe in OnDrawGizmos.
        m_decorationVertices = null;
        m_decorationTriangles = null;
    }
    public bool Intersects(Renderer geom)
    {
        return false;
    }

    /// <summary>
    /// A mutable spline sample, so the position-based pass can overwrite records in place.
    /// </summary>
    public class VertexGenerationInfo
    {
        public float   Time;
        public Vector3 Position;
        public Vector3 Direction;
        public Vector3 Normal;
        public float CurvatureAngle;
        public Vector3 CurvatureCenter;
        public float   Width;
        public float   YOffset;
        public VertexGenerationInfo(float time, Vector3 pos, Vector3 dir, Vector3 normal, float curvature, float width, float yOffset, float samplingRatio)
        {
            Setup(time, pos, dir, normal, curvature, width, yOffset, samplingRatio);
        }
        public VertexGenerationInfo(VertexGenerationInfo info)
        {
            CopyFrom(info);
        }
        public void Setup(float time, Vector3 pos, Vector3 dir, Vector3 normal, float curvature, float width, float yOffset, float samplingRatio)
        {
            Time = time;
            Position = pos;
            Direction = dir;
            Normal = normal;
            Width = width;
            YOffset = yOffset;
            CurvatureAngle = curvature;

            if (CurvatureAngle != 0.0f)
            {
                // Curvature is in degrees; angles of 90 or more use half the width as the radius.
                float curvatureAngleRad = curvature > 90.0f ? (180.0f - curvature) * Mathf.Deg2Rad : curvature * Mathf.Deg2Rad;
                float ro = Mathf.Abs(curvature) < 90.0f ? Mathf.Abs(width * 0.5f / Mathf.Sin(curvatureAngleRad)) : width * 0.5f;
                float radSign = Mathf.Sign(curvature);
                // Example: width 4 and curvature 30 give ro = 2 / sin 30° = 4, so the center sits
                // 4 units along the normal; -30 puts it 4 units the other way.
                CurvatureCenter = Position + Normal.normalized * (ro * radSign);
            }
            else
            {
                // A zero center marks a flat sample; ExtractProceduralData checks the angle before
                // using it.
                CurvatureCenter = Vector3.zero;
            }
        }
        public void CopyFrom(VertexGenerationInfo info)
        {
            Time = info.Time;
            Position = info.Position;
            Direction = info.Direction;
            Normal = info.Normal;
            CurvatureAngle = info.CurvatureAngle;
            // The stored center is copied, not recomputed.
            CurvatureCenter = info.CurvatureCenter;
            Width = info.Width;
            YOffset = info.YOffset;
        }
    }
}
