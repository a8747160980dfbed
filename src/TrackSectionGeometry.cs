/*
 * Builds one track section's mesh from a list of per-sample frames (position, direction, normal,
 * width, curvature). Each kept sample becomes a ring: a row of top-surface points across the
 * width, flat or bent on a circular arc, followed by the same points in reverse order pushed down
 * by Thickness, with the last sample added as a closing ring. Longitudinal and transversal ratios
 * thin the samples and the cross-section points. Callers run BeginGenerate first, then
 * GenerateVertices (which also builds triangles) before GenerateUV and GenerateNormals, and finish
 * with EndGenerate. EndGenerate returns the working arrays to a static pool shared by every
 * instance unless told to keep them, so that neighbouring sections can stitch to this section's
 * first ring or continue V from its last UV.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TrackSectionGeometry : MonoBehaviour
{
    /// <summary>
    /// Selects which entry of PrevSection.LODs and NextSection.LODs is read when stitching and
    /// continuing UVs, so neighbours must hold a matching level at this index.
    /// </summary>
    public int LODIndex
    {
        private get; set;
    }
    /// <summary>
    /// Only whether it is above zero matters here: GenerateUV continues V from PrevSection only
    /// when it is.
    /// </summary>
    public int SectionIndex
    {
        private get; set;
    }
    public TrackSectionMesh PrevSection
    {
        private get; set;
    }
    public TrackSectionMesh NextSection
    {
        private get; set;
    }
    public Vector3[] MeshVertices
    {
        get
        {
            return m_mesh.vertices;
        }
    }
    public int MeshVertexCount
    {
        get { return m_mesh.vertexCount; }
    }
    /// <summary>
    /// Distance the bottom row sits below the top one, along the sample normal on flat rows and
    /// along each top point's rotated normal on curved rows.
    /// </summary>
    public float Thickness
    {
        private get; set;
    }
    /// <summary>
    /// Cross-section subdivision count before transversal simplification; the reduced count must
    /// come out even (see BeginGenerate).
    /// </summary>
    public int BaseNumTransversalSubdivisions
    {
        get; set;
    }
    /// <summary>
    /// Working array, not the mesh's data: null before GenerateVertices and after EndGenerate with
    /// clearing, so a neighbour stitching to it needs this section's arrays kept.
    /// </summary>
    public Vector3[] Vertices
    {
        get
        {
            return m_vertices;
        }
    }
    private Vector2[] UV
    {
        get
        {
            return m_uv;
        }
    }
    /// <summary>
    /// Vertices per ring, top row plus bottom row of count + 1 points each; with 4 subdivisions a
    /// ring has 10.
    /// </summary>
    private int NumVertexPerSubdivision
    {
        get
        {
            return NumTopVertexPerSubdivision * 2;  //top & bottom part of track;
        }
    }
    private int NumTopVertexPerSubdivision
    {
        get
        {
            return NumTransversalSubdivisions + 1;
        }
    }
    /// <summary>
    /// Base count divided by the transversal ratio, rounded up: 10 with ratio 3 gives 4, and 10
    /// with ratio 4 gives 3.
    /// </summary>
    private int NumTransversalSubdivisions
    {
        get
        {
            return BaseNumTransversalSubdivisions % m_transversalSimplificationRatio == 0 ?
                BaseNumTransversalSubdivisions / m_transversalSimplificationRatio :
                BaseNumTransversalSubdivisions / m_transversalSimplificationRatio + 1;
        }
    }

    /// <summary>
    /// Hands the buffers back to the shared static pool and destroys the mesh made in BeginGenerate.
    /// </summary>
    void OnDestroy()
    {
        m_geometryDataPool.FreeVertexBuffer(m_vertices);
        m_geometryDataPool.FreeIndexBuffer(m_triangles);
        m_geometryDataPool.FreeUVBuffer(m_uv);
        Destroy(m_mesh);
    }

    /// <summary>
    /// Must run first, since it creates the mesh every later step writes to. An odd reduced count
    /// is refused because each row is built outward from a middle point at offset count / 2, which
    /// needs equal halves; base 10 with ratio 4 gives 3 and fails.
    /// </summary>
    public bool BeginGenerate()
    {
        if (NumTransversalSubdivisions % 2 > 0)
        {
            Debug.LogError("NumTransversalSubdivisions needs to be even!");
            return false;
        }

        if (m_mesh == null)
        {
            m_mesh = new Mesh();
            m_mesh.name = "TrackSection_Mesh";
        }

        // Clearing drops the previous triangles so that assigning a vertex array of another length
        // next does not clash with old indices.
        m_mesh.Clear();
        return true;
    }
    /// <summary>
    /// Finalizes the mesh and hands it to the MeshFilter. Pass false to keep the working vertex and
    /// UV arrays when a neighbouring section still has to stitch to this section's first ring or
    /// continue V from its last UV.
    /// </summary>
    public void EndGenerate(bool clearProcedural = true)
    {
        m_mesh.Optimize();
        m_mesh.RecalculateBounds();

        MeshFilter filter = GetComponent<MeshFilter>();
        filter.mesh = m_mesh;

        if ( clearProcedural )
        {
            m_geometryDataPool.FreeVertexBuffer(m_vertices);
            m_vertices = null;
            m_geometryDataPool.FreeIndexBuffer(m_triangles);
            m_triangles = null;
            m_geometryDataPool.FreeUVBuffer(m_uv);
            m_uv = null;
        }
    }
    /// <summary>
    /// Triangles come after the vertex array because their count is derived from its length.
    /// </summary>
    public void GenerateVertices( List<TrackSectionMesh.VertexGenerationInfo> generationInfo )
    {
        Generatevertices(ref m_vertices, generationInfo);
        m_mesh.vertices = this.m_vertices;

        GenerateTriangles(ref m_triangles, m_vertices, NumTransversalSubdivisions);
        m_mesh.triangles = this.m_triangles;
    }
    /// <summary>
    /// Copies the first ring of NextSection at the same LOD over this section's last ring so both
    /// share exact positions at the seam. The copy runs one ring's length, so both sides need the
    /// same ring size; nothing happens if either working array has been released.
    /// </summary>
    public void StitchToPreviousSection()
    {
        if ( m_vertices != null && NextSection != null && NextSection.LODs != null )
        {
            Vector3[] nextSectionVertices = NextSection.LODs[LODIndex].Vertices;
            if ( nextSectionVertices != null )
            {
                int curIndex = m_vertices.Length - NumVertexPerSubdivision;
                int nextIndex = 0;
                while (curIndex < m_vertices.Length)
                {
                    m_vertices[curIndex] = nextSectionVertices[nextIndex];
                    ++curIndex;
                    ++nextIndex;
                }
                // The mesh only sees the edited positions once the array is assigned again.
                m_mesh.vertices = m_vertices;
            }
        }
    }

    public enum EUVWrapMode
    {
        Mirror, //Mirror track texture from left to right
        Half    //Identical on left and right part of track
    }
    /// <summary>
    /// Needs GenerateVertices first, since the UV array is sized from the working vertex array.
    /// </summary>
    public void GenerateUV(EUVWrapMode wrapMode, List<TrackSectionMesh.VertexGenerationInfo> generationInfo)
    {
        GenerateUV(ref m_uv, wrapMode, generationInfo);
        m_mesh.uv = this.m_uv;
    }

    /// <summary>
    /// Relies on the triangles set by GenerateVertices.
    /// </summary>
    public void GenerateNormals()
    {
        m_mesh.RecalculateNormals();
    }

    private void Generatevertices(ref Vector3[] vertices, List<TrackSectionMesh.VertexGenerationInfo> generationInfo)
    {
        // One row per kept sample plus a closing row from the last sample. With 9 samples and
        // ratio 3 this gives 9 / 3 + 1 = 4 rows: samples 0, 3 and 6 from the loop, and sample 8
        // after it. With ratio 1 every sample is a row and the loop fills them all.
        int numVertices = NumVertexPerSubdivision * (generationInfo.Count / m_longitudinalSimplificationRatio + (m_longitudinalSimplificationRatio == 1 ? 0 : 1));
        if (generationInfo.Count % m_longitudinalSimplificationRatio != 0)
        {
            numVertices += NumVertexPerSubdivision;
        }
        // A pooled buffer is reused only when its length already matches; otherwise it goes back
        // to the pool and one of the right size is taken.
        if ( vertices == null || vertices.Length != numVertices )
        {
            m_geometryDataPool.FreeVertexBuffer(vertices);
            vertices = m_geometryDataPool.GetVertexBuffer(numVertices);
        }

        int infoIndex = 0;
        int vertexIndex = 0;

        while (infoIndex < generationInfo.Count)
        {
            GenerateVertices(ref vertices, generationInfo, infoIndex, vertexIndex);
            infoIndex += m_longitudinalSimplificationRatio;
            vertexIndex += NumVertexPerSubdivision;
        }

        // Writes the closing row from the last sample when the stepping loop has passed it.
        if ( vertexIndex < numVertices )
        {
            GenerateVertices(ref vertices, generationInfo, generationInfo.Count - 1 , vertexIndex);
        }
    }
    /// <summary>
    /// Fills one ring at vertexIndex: the top points first to last, then the bottom points in
    /// reverse, so bottom entry j lies under top entry count - j and the ring runs round the
    /// section's outline.
    /// </summary>
    private void GenerateVertices(ref Vector3[] vertices, List<TrackSectionMesh.VertexGenerationInfo> generationInfo, int infoIndex, int vertexIndex)
    {
        TrackSectionMesh.VertexGenerationInfo info = generationInfo[infoIndex];
        Vector3 position = info.Position;
        // Cross-section direction; the first top point is placed on its positive side and the last
        // on its negative side.
        Vector3 right = Vector3.Cross(info.Direction, info.Normal).normalized;
        float width = info.Width;

        int numTransversalSubdivisions = NumTransversalSubdivisions;
        int numTopVertexPerSubdivision = NumTopVertexPerSubdivision;
        float transversalStep = width / numTransversalSubdivisions;
        // Middle top point; with 4 subdivisions the top row uses offsets 0 to 4 and the middle is
        // offset 2.
        int baseIndex = vertexIndex + ( numTransversalSubdivisions >> 1 );
        vertices[baseIndex] = position + info.YOffset * info.Normal;
        // Flat row: points step width / count outward from the middle, so width 10 with 4
        // subdivisions puts them 2.5 apart across the full width.
        if ( info.CurvatureAngle == 0 )
        {
            for (int j = baseIndex - 1; j >= vertexIndex; --j)
            {
                vertices[j] = vertices[j + 1] + right * transversalStep;
            }
            for (int j = baseIndex + 1; j < vertexIndex + numTopVertexPerSubdivision; ++j)
            {
                vertices[j] = vertices[j - 1] - right * transversalStep;
            }
            for (int j = 0; j < numTopVertexPerSubdivision; ++j)
            {
                vertices[vertexIndex + numTopVertexPerSubdivision + j] = vertices[vertexIndex + numTopVertexPerSubdivision - 1 - j] - info.Normal * Thickness;
            }
        }
        else
        {
            // Curved row: top points lie on a circular arc around the track direction, the
            // outermost turned CurvatureAngle degrees either side of the middle. Below 90 degrees
            // the radius puts the arc ends width / 2 to the side: width 10 at 30 degrees gives
            // radius 5 / sin 30° = 10, and 10 · sin 30° = 5.
            float externalCurvatureAngle = ( info.CurvatureAngle > 90.0f ? ( Mathf.PI - info.CurvatureAngle * Mathf.Deg2Rad ) : ( info.CurvatureAngle * Mathf.Deg2Rad ) );
            float radius = ( Mathf.Abs( info.CurvatureAngle ) < 90.0f ? Mathf.Abs( (info.Width * 0.5f)/ Mathf.Sin( externalCurvatureAngle ) ) : info.Width * 0.5f );
            float circleCircumference = radius * info.CurvatureAngle * Mathf.Deg2Rad * 2;
            transversalStep = circleCircumference / numTransversalSubdivisions;
            

            // Angle between neighbouring points; at 30 degrees with 4 subdivisions the step is 15,
            // placing the top row at -30, -15, 0, 15, 30.
            float dA = info.CurvatureAngle / (numTransversalSubdivisions >> 1);
            float curveSign = Mathf.Sign(info.CurvatureAngle);
            float dLenghtFromNormal = radius * curveSign;
            // The arc centre lies radius away from the middle point along the normal, on the side
            // given by the angle's sign; rotating the normal around Direction and stepping back
            // from this centre keeps each point at that radius.
            Vector3 centerPoint = ( vertices[baseIndex] + info.Normal.normalized * dLenghtFromNormal );
            float angle = -dA;
            for (int j = baseIndex - 1; j >= vertexIndex; --j)
            {
                vertices[j] = centerPoint - Quaternion.AngleAxis( angle, info.Direction ) * info.Normal * dLenghtFromNormal;
                angle -= dA;
            }
            angle = dA;
            for (int j = baseIndex + 1; j < vertexIndex + numTopVertexPerSubdivision; ++j)
            {
                vertices[j] = centerPoint - Quaternion.AngleAxis( angle, info.Direction ) * info.Normal * dLenghtFromNormal;
                angle += dA;
            }
            // Bottom points run in reverse from the full angle, so each is pushed by Thickness
            // along the rotated normal of the top point it mirrors.
            angle = info.CurvatureAngle;
            for (int j = 0; j < numTopVertexPerSubdivision; ++j)
            {
                vertices[vertexIndex + numTopVertexPerSubdivision + j] = vertices[vertexIndex + numTopVertexPerSubdivision - 1 - j] - Quaternion.AngleAxis(angle, info.Direction) * info.Normal * Thickness;
                angle -= dA;
            }
        }
    }
    /// <summary>
    /// Joins each ring to the next with one quad per ring vertex, two triangles and six indices
    /// each. The ring's last vertex pairs with its first, closing the outline; with 2 subdivisions
    /// a ring has 6 vertices and each gap between rings takes 36 indices.
    /// </summary>
    private void GenerateTriangles(ref int[] triangles, Vector3[] vertices, int numTransversalSubdivisions)
    {
        int numVertices = (numTransversalSubdivisions + 1) * 2; //two parts of the track separated by finite thickness
        
        int numTracks = vertices.Length / numVertices - 1;
        // An index count, not a triangle count: ring-to-ring gaps times six per ring vertex.
        int numTriangles = (numTransversalSubdivisions+1) * 2 * 6 * numTracks; //2 part of  track with (numTransversalSubdivisions+1) * 2 quads that needs filling
        
        if (triangles == null || triangles.Length != numTriangles )
        {
            m_geometryDataPool.FreeIndexBuffer(triangles);
            triangles = m_geometryDataPool.GetIndexBuffer(numTriangles);
        }

        int vertexIndex = 0;
        int trianglesArrayIndex = 0;
        while (vertexIndex < vertices.Length - ( numTransversalSubdivisions + 1 ) * 2)
        {
            int j = 0;
            for (int i = vertexIndex; j < ( numTransversalSubdivisions + 1) * 2 * 6; ++i, j += 6 )
            {
                triangles[trianglesArrayIndex + j] = i;
                triangles[trianglesArrayIndex + j + 1] = i + numVertices;
                // Triangles are (i, i + ring, i + 1) and (i + ring, i + ring + 1, i + 1); for the
                // ring's last vertex both next indices wrap to the ring's start.
                triangles[trianglesArrayIndex + j + 2] = (i < vertexIndex + numVertices - 1 ? i + 1 : vertexIndex);
                triangles[trianglesArrayIndex + j + 3] = triangles[trianglesArrayIndex + j + 1];
                triangles[trianglesArrayIndex + j + 4] = (i < vertexIndex + numVertices - 1 ? i + numVertices + 1 : vertexIndex + numVertices);
                triangles[trianglesArrayIndex + j + 5] = (i < vertexIndex + numVertices - 1 ? triangles[trianglesArrayIndex + j + 2] : vertexIndex);
            }
            vertexIndex += numVertices;
            trianglesArrayIndex += (numTransversalSubdivisions + 1) * 2 * 6;
        }
    }
    private void GenerateUV(ref Vector2[] uv, EUVWrapMode wrapMode, List<TrackSectionMesh.VertexGenerationInfo> generationInfo)
    {
        int numVertices = m_vertices.Length;
        if (uv == null || uv.Length != numVertices)
        {
            m_geometryDataPool.FreeUVBuffer(uv);
            uv = m_geometryDataPool.GetUVBuffer(numVertices);
        }

        // V starts from the previous section's last V so the texture continues across the seam; it
        // needs that section's UV array kept and SectionIndex above zero, else V starts at 0.
        float distance = PrevSection != null && PrevSection.LODs != null && PrevSection.LODs[LODIndex].UV != null && SectionIndex > 0 ? PrevSection.LODs[LODIndex].UV[PrevSection.LODs[LODIndex].UV.Length - 1].y : 0;

        int curInfoIndex = 0;
        int curVertexIndex = 0;
        while (curInfoIndex < generationInfo.Count)
        {
            if (curInfoIndex > 0)
            {
                // V grows by the straight distance between the samples actually used, so a
                // simplified row measures across the skipped samples.
                distance += (generationInfo[curInfoIndex].Position - generationInfo[curInfoIndex - m_longitudinalSimplificationRatio].Position).magnitude;
            }
            GenerateUV(ref uv, wrapMode, generationInfo, curInfoIndex, curVertexIndex, distance);

            curInfoIndex += m_longitudinalSimplificationRatio;
            curVertexIndex += NumVertexPerSubdivision;
        }
        if (curVertexIndex < numVertices)
        {
            // The closing row measures from the last sample the loop used to the final sample,
            // matching the closing row in the vertex array.
            int savedInfoIndex = curInfoIndex - m_longitudinalSimplificationRatio;
            curInfoIndex = generationInfo.Count - 1;
            distance += (generationInfo[curInfoIndex].Position - generationInfo[savedInfoIndex].Position).magnitude;
            GenerateUV(ref uv, wrapMode, generationInfo, curInfoIndex, curVertexIndex, distance);
        }

    }
    private void GenerateUV(ref Vector2[] uv, EUVWrapMode wrapMode, List<TrackSectionMesh.VertexGenerationInfo> generationInfo, int infoIndex, int vertexIndex, float distance)
    {
        //Right part of track
        int numTransversalSubdivisions = NumTransversalSubdivisions;
        // Every point in the ring gets V equal to the distance so far; only U varies across the
        // ring.
        float transveralStep = (wrapMode == EUVWrapMode.Half ? 0.5f : 1.0f) / numTransversalSubdivisions;
        for (int j = 0; j < numTransversalSubdivisions + 1; ++j)
        {
            uv[vertexIndex + j].x = transveralStep * j;
            uv[vertexIndex + j].y = distance;
        }

        switch ( wrapMode )
        {
            // Top U runs 0 to 1 and each bottom point takes the U of the top point above it: with
            // 4 subdivisions top is 0, .25, .5, .75, 1 and bottom 1, .75, .5, .25, 0.
            case EUVWrapMode.Mirror:
                //Left part of track
                for (int j = 0; j < numTransversalSubdivisions + 1; ++j)
                {
                    uv[vertexIndex + numTransversalSubdivisions + 1 + j].x = uv[vertexIndex + numTransversalSubdivisions - j].x;
                    uv[vertexIndex + numTransversalSubdivisions + 1 + j].y = distance;
                }
                break;
            // Top U covers 0 to 0.5 and the bottom carries on from 0.5 to 1; with 4 subdivisions
            // the step is 0.125.
            case EUVWrapMode.Half:
                for (int j = 0; j < numTransversalSubdivisions + 1; ++j)
                {
                    uv[vertexIndex + numTransversalSubdivisions + 1 + j].x = transveralStep * (numTransversalSubdivisions + j);
                    uv[vertexIndex + numTransversalSubdivisions + 1 + j].y = distance;
                }
                break;
        }
    }

    /// <summary>
    /// Builds a four-point border profile per ring along one edge of the top surface, reading the
    /// finished mesh so it works after the working arrays are released. It steps through samples
    /// like the vertex generation, closing row included, so sample k·ratio pairs with ring k.
    /// </summary>
    public void GenerateBorderVertices(out Vector3[] vertices, List<TrackSectionMesh.VertexGenerationInfo> generationInfo, float borderWidth, float borderHeight, float borderAngle, float edgeOffset, TrackSectionMesh.ETrackSide trackSide)
    {
        Vector3[] allVertices = m_mesh.vertices;

        int numVertices = allVertices.Length;
        int numTrackSections = numVertices / NumVertexPerSubdivision - 1;
        // Sideways lean of the raised points: a 30 degree border angle gives dx = -0.5, added to
        // both upper points along the across-track direction.
        float dx = -Mathf.Sin(borderAngle * Mathf.Deg2Rad);

        //note : vertices are already simplified here
        vertices = new Vector3[(numTrackSections+1) * 4]; //4 vertices per border point

        // Left takes each ring's first top point and Right its last.
        int trackSideBaseIndex = 0;
        switch ( trackSide )
        {
            case TrackSectionMesh.ETrackSide.Left:
                trackSideBaseIndex = 0;
                break;
            case TrackSectionMesh.ETrackSide.Right:
                trackSideBaseIndex = NumTopVertexPerSubdivision - 1;
                break;
        }

        //Generate border vertices
        {
            int curInfoIndex = 0;
            int curVertexIndex = trackSideBaseIndex;
            int localVertexIndex = 0;
            while (curInfoIndex < generationInfo.Count)
            {
                Vector3 baseVert = allVertices[curVertexIndex];
                TrackSectionMesh.VertexGenerationInfo info = generationInfo[curInfoIndex];
                // Flat rows use the part of Normal at right angles to Direction, which equals
                // Normal when both are unit and perpendicular. Curved rows use the line between
                // the point and CurvatureCenter, toward it for positive angles and away for
                // negative.
                Vector3 outDir = info.CurvatureAngle == 0 ? Vector3.Cross( info.Direction, -Vector3.Cross( info.Direction, info.Normal) ) : ( info.CurvatureAngle > 0 ? (info.CurvatureCenter - allVertices[curVertexIndex]).normalized : (allVertices[curVertexIndex] - info.CurvatureCenter).normalized );
                switch ( trackSide )
                {
                    case TrackSectionMesh.ETrackSide.Left:
                        {
                            // Points from the edge point to its neighbour, across the surface.
                            // Output order is edge point, two raised points, then a lowered point
                            // whose drop is borderHeight times borderWidth.
                            Vector3 rightDir = (allVertices[curVertexIndex + 1] - allVertices[curVertexIndex]).normalized;
                            vertices[localVertexIndex++] = baseVert + rightDir * edgeOffset;
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * ( dx + edgeOffset );
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * ( borderWidth + dx + edgeOffset );
                            vertices[localVertexIndex++] = baseVert + rightDir * ( borderWidth + edgeOffset ) - outDir * borderHeight * borderWidth;
                        }
                        break;
                    case TrackSectionMesh.ETrackSide.Right:
                        {
                            // Uses the neighbour before the edge point and writes the same four
                            // points in reverse order.
                            Vector3 rightDir = (allVertices[curVertexIndex - 1] - allVertices[curVertexIndex]).normalized;
                            vertices[localVertexIndex++] = baseVert + rightDir * ( borderWidth + edgeOffset ) - outDir * borderHeight * borderWidth;
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * ( borderWidth + dx + edgeOffset );
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * ( dx + edgeOffset );
                            vertices[localVertexIndex++] = baseVert + rightDir * edgeOffset;
                        }
                        break;
                }

                curInfoIndex += m_longitudinalSimplificationRatio;
                curVertexIndex += NumVertexPerSubdivision;
            }
            // Closing ring from the final sample, as in the vertex generation.
            if ( curVertexIndex < numVertices )
            {
                Vector3 baseVert = allVertices[curVertexIndex];
                TrackSectionMesh.VertexGenerationInfo info = generationInfo[generationInfo.Count - 1];
                Vector3 outDir = info.CurvatureAngle == 0 ? Vector3.Cross(info.Direction, -Vector3.Cross(info.Direction, info.Normal)) : (info.CurvatureAngle > 0 ? (info.CurvatureCenter - allVertices[curVertexIndex]).normalized : (allVertices[curVertexIndex] - info.CurvatureCenter).normalized);
                switch (trackSide)
                {
                    case TrackSectionMesh.ETrackSide.Left:
                        {
                            Vector3 rightDir = (allVertices[curVertexIndex + 1] - allVertices[curVertexIndex]).normalized;
                            vertices[localVertexIndex++] = baseVert + rightDir * edgeOffset;
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * (dx + edgeOffset);
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * ( borderWidth + dx + edgeOffset );
                            vertices[localVertexIndex++] = baseVert + rightDir * (borderWidth + edgeOffset) - outDir * borderHeight * borderWidth;
                        }
                        break;
                    case TrackSectionMesh.ETrackSide.Right:
                        {
                            Vector3 rightDir = (allVertices[curVertexIndex - 1] - allVertices[curVertexIndex]).normalized;
                            vertices[localVertexIndex++] = baseVert + rightDir * (borderWidth + edgeOffset) - outDir * borderHeight * borderWidth;
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * (borderWidth + dx + edgeOffset);
                            vertices[localVertexIndex++] = baseVert + outDir * borderHeight + rightDir * (dx + edgeOffset);
                            vertices[localVertexIndex++] = baseVert + rightDir * edgeOffset;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Reused on every regeneration; only BeginGenerate creates it.
    /// </summary>
    private Mesh m_mesh;

    /// <summary>
    /// Pooled working arrays; they survive EndGenerate(false) and return to the pool on clearing or
    /// destruction.
    /// </summary>
    private Vector3[] m_vertices;
    private int[] m_triangles;
    private Vector2[] m_uv;

    /// <summary>
    /// Static, so one pool serves every section, and a buffer freed by one instance can be handed
    /// to another.
    /// </summary>
    static GeometryDataPool m_geometryDataPool = new GeometryDataPool();

    /// <summary>
    /// Keeps one sample in every this many along the track; 1 keeps them all.
    /// </summary>
    [SerializeField]
    [Range(1, 10)]
    private int m_longitudinalSimplificationRatio = 1;
    /// <summary>
    /// Divides the cross-section subdivisions, rounding up.
    /// </summary>
    [SerializeField]
    [Range(1, 10)]
    private int m_transversalSimplificationRatio = 1;
}
