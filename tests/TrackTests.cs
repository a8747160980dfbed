using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibNoise.Generator;
using UnityEngine;
using Xunit;

public class TrackTests : EngineFixture
{
    private TrackManager StartTrackManager()
    {
        TrackManager manager = TrackPrefabs.CreateTrackManager();
        EngineLoop.Step();
        return manager;
    }

    /// <summary>
    /// A closed circuit of four quarter turns inside a 200 m square, generated, with a boost pad
    /// registered in the middle of section 1 (as the editor hands its modifiers over).
    /// </summary>
    private static Bezier SetSquareCircuit(TrackManager manager)
    {
        QuadraticBezier spline = SquareSpline(true);
        for (int i = 0; i < spline.CurveCount; ++i)
        {
            spline.SetWidth(i, 20f);
        }

        manager.TrackSpline = spline;
        manager.GenerateTrack(false);
        manager.RegisterModifierSaveData(1, new[] { new TrackModifier.ModifierSaveData { m_type = TrackModifier.EModifierType.BoostPad, m_coordinates = new Vector2(0.5f, 0.5f) } });
        return spline;
    }

    /// <summary>
    /// Four quarter turns inside a 200 m square, closed; open, the first three of them.
    /// </summary>
    private static QuadraticBezier SquareSpline(bool loop)
    {
        QuadraticBezier spline = new GameObject("Square").AddComponent<QuadraticBezier>();
        spline.SetInitialCurve(new[] { new Vector3(0, 0, -100), new Vector3(100, 0, -100), new Vector3(100, 0, 0) });
        spline.AppendCurve(new[] { new Vector3(100, 0, 100), new Vector3(0, 0, 100) }, Vector3.up, 0f, 20f);
        spline.AppendCurve(new[] { new Vector3(-100, 0, 100), new Vector3(-100, 0, 0) }, Vector3.up, 0f, 20f);
        if (loop)
        {
            spline.Loop = true;
            spline.SetControlPoint(7, new Vector3(-100, 0, -100));
        }
        return spline;
    }

    private static AssetBundle LoadDefaultTracks()
    {
        string path = Path.Combine(TrackPrefabs.StreamingAssetsPath, TrackPrefabs.DefaultTracksBundleName);
        Assert.True(File.Exists(path), path);
        return AssetBundle.LoadFromFile(path);
    }

    [Fact]
    public void UserTrackSurvivesSaveAndLoadAndBadFilesAnswerTheirErrors()
    {
        TrackManager manager = StartTrackManager();
        Bezier saved = SetSquareCircuit(manager);

        Assert.Equal(SaveFileObject.EResultCode.Success, manager.SaveTrack("Square"));
        Assert.True(File.Exists(Path.Combine(DataPath, "Tracks", "Square.trk")));
        Assert.Equal(new[] { "Square" }, manager.ListTrackNames());

        manager.ClearProcedural();
        manager.ClearModifierSaveData();
        manager.TrackSpline.ClearPoints();
        Assert.Equal(SaveFileObject.EResultCode.Success, manager.LoadTrack("Square"));

        Bezier loaded = manager.TrackSpline;
        Assert.True(loaded.Loop);
        Assert.Equal(saved.ControlPointCount, loaded.ControlPointCount);
        for (int i = 0; i < saved.ControlPointCount; ++i)
        {
            Assert.Equal(saved.GetControlPoint(i), loaded.GetControlPoint(i));
        }
        for (int i = 0; i < saved.CurveCount; ++i)
        {
            Assert.Equal(saved.GetNormal(i), loaded.GetNormal(i));
            Assert.Equal(saved.GetWidth(i), loaded.GetWidth(i));
        }
        manager.GetSectionSaveData(out Track.SectionSaveData[] sections);
        Assert.Equal(4, sections.Length);
        Assert.Equal(new[] { null, "BoostPad (0.5, 0.5)", null, null },
            sections.Select(s => s.m_modifiers == null ? null : string.Join(" ", s.m_modifiers.Select(m => m.m_type + " " + m.m_coordinates))));

        Assert.Equal(SaveFileObject.EResultCode.Error_FileNotFound, manager.LoadTrack("Missing"));
        File.WriteAllBytes(Path.Combine(DataPath, "Tracks", "Damaged.trk"), new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 });
        Assert.Equal(SaveFileObject.EResultCode.Error_FileCorrupted, manager.LoadTrack("Damaged"));
        Assert.Equal(SaveFileObject.EResultCode.Error_FileNotFound, manager.LoadTrack("Missing", LoadDefaultTracks()));
        AssertNoProblems();
    }

    [Fact]
    public void BundledTracksAreListedAndLoadByName()
    {
        TrackManager manager = StartTrackManager();
        AssetBundle bundle = LoadDefaultTracks();

        string[] names = manager.ListTrackNames(bundle);
        Assert.Equal(new[] { "crazyloops1", "figure8", "oval" }, names.OrderBy(n => n).ToArray());
        Assert.Empty(manager.ListTrackNames());

        foreach (string name in new[] { "CrazyLoops1", "Figure8", "Oval" })
        {
            Assert.Equal(SaveFileObject.EResultCode.Success, manager.LoadTrack(name, bundle));
            Assert.Equal(name, manager.TrackName);
            Assert.True(manager.TrackSpline.Loop);
            Assert.True(manager.TrackSpline.CurveCount >= 18);
            manager.GetSectionSaveData(out Track.SectionSaveData[] sections);
            Assert.Equal(2, sections.Count(s => s.m_modifiers != null && s.m_modifiers[0].m_type == TrackModifier.EModifierType.BoostPad));
        }
        AssertNoProblems();
    }

    [Fact]
    public void GeneratedTrackFollowsTheSplineWithStartLineAndBoostPad()
    {
        TrackManager manager = StartTrackManager();
        Bezier spline = SetSquareCircuit(manager);
        manager.ClearProcedural();
        EngineLoop.Step();
        manager.GenerateTrack(false);

        Track track = manager.Track;
        Assert.Equal(4, track.Sections.Count);
        float length = 0f;
        foreach (TrackSection section in track.Sections)
        {
            Vector3[] vertices = section.SectionMesh.LODs[0].MeshVertices;
            List<TrackSectionMesh.VertexGenerationInfo> rows = section.VerticesGenerationInfo;
            // Rows of 3 top and 3 bottom vertices: the middle top one on the spline, the edges a
            // track width apart.
            Assert.Equal(rows.Count * 6, vertices.Length);
            for (int r = 0; r < rows.Count; ++r)
            {
                Assert.True(Vector3.Distance(spline.GetPoint(rows[r].Time), vertices[r * 6 + 1]) < 0.01f, "section " + section.SectionIndex + " row " + r);
                Assert.Equal(20f, Vector3.Distance(vertices[r * 6], vertices[r * 6 + 2]), 2);
            }
            Assert.NotNull(section.SectionLeftBorder);
            Assert.NotNull(section.SectionRightBorder);
            length += section.Length;
        }
        Assert.True(Mathf.Abs(length - manager.TrackLength) < 0.5f, length + " / " + manager.TrackLength);
        Assert.InRange(length, 550f, 650f);

        TrackOrnament_ExtremityLine[] lines = track.GetComponentsInChildren<TrackOrnament_ExtremityLine>();
        Assert.Single(lines);
        Assert.True(Vector3.Distance(spline.GetPoint(0f), lines[0].transform.position) < 0.01f);
        Assert.Equal(20f, lines[0].GetComponent<BoxCollider>().size.x, 2);

        TrackModifierBoostPad[] pads = track.GetComponentsInChildren<TrackModifierBoostPad>();
        Assert.Single(pads);
        Assert.Same(track.Sections[1].transform, pads[0].transform.parent);
        Vector3 point = Vector3.zero, direction = Vector3.zero, normal = Vector3.zero;
        manager.FindTrackDataAtDistance(track.Sections[0].Length + track.Sections[1].Length * 0.5f, ref point, ref direction, ref normal);
        Assert.True(Vector3.Distance(point, pads[0].transform.position) < 0.01f);
        Assert.True(pads[0].GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);

        // An object 4 m beside the first curve and 3 m above it projects onto the track surface.
        manager.FindTrackDataAtDistance(20f, ref point, ref direction, ref normal);
        Vector3 side = Vector3.Cross(direction, normal).normalized;
        GameObject beside = new GameObject("Beside");
        beside.transform.position = point + side * 4f + normal * 3f;
        Vector3 projection = beside.transform.position, projectionDirection = Vector3.zero, projectionNormal = Vector3.zero;
        manager.FindTrackData(beside, ref projection, ref projectionDirection, ref projectionNormal);
        Assert.True(Vector3.Distance(point + side * 4f, projection) < 0.05f, projection.ToString());
        Assert.True(Vector3.Angle(direction, projectionDirection) < 1f);
        Assert.True(Vector3.Angle(Vector3.up, projectionNormal) < 1f);

        // The start grid: one metre before the line, on the closing end of the loop.
        manager.FindTrackData(-1f, 0.5f, ref point, ref direction, ref normal);
        Assert.True(Vector3.Distance(spline.GetPoint(0f) - spline.GetDirection(0f), point) < 0.05f, point.ToString());
        AssertNoProblems();
    }

    [Fact]
    public void BundledTrackGetsItsEnvironmentAndDecorationThenClears()
    {
        TrackManager manager = StartTrackManager();
        EnvironmentManager environment = TrackPrefabs.CreateEnvironmentManager(manager);
        EngineLoop.Step();

        // As SceneDirector.PlayTrack and ExitInGame do.
        Assert.Equal(SaveFileObject.EResultCode.Success, manager.LoadTrack("CrazyLoops1", LoadDefaultTracks()));
        manager.TrackSpline = manager.TrackSpline;
        manager.GenerateTrack(false);
        environment.Generate();
        manager.DecorateTrack(environment);

        float length = manager.TrackLength;
        Assert.InRange(length, 1000f, 1600f);
        TrackDecorator decorator = manager.GetComponentInChildren<TrackDecorator>();

        // Terrain: 6 x 6 chunks of 256 m; away from the track the height is the noise, under the
        // track it is cut down below the road wherever the noise is higher.
        Terrain[] chunks = environment.GetComponentsInChildren<Terrain>();
        Assert.Equal(36, chunks.Length);
        NoiseProvider<Perlin> noise = new NoiseProvider<Perlin>();
        Func<float, float, float> noiseHeight = (x, z) => -30f + 100f * noise.GetValue(0.73f * x / 256f, 0.73f * z / 256f);
        Assert.Equal(noiseHeight(-704f, 640f), environment.GetTerrainHeight(-704f, 640f), 2);
        Assert.Equal(noiseHeight(512f, -96f), environment.GetTerrainHeight(512f, -96f), 2);
        int cut = 0;
        for (float d = 0f; d < length; d += 10f)
        {
            Vector3 point = Vector3.zero, direction = Vector3.zero, normal = Vector3.zero;
            manager.FindTrackDataAtDistance(d, ref point, ref direction, ref normal);
            Assert.True(environment.GetTerrainHeight(point.x, point.z) < point.y, "terrain over the track at " + d);
            cut += noiseHeight(point.x, point.z) > point.y ? 1 : 0;
        }
        Assert.True(cut > 10, cut.ToString());

        // Props: terrain ones on the ground, floating ones 30 to 80 m above it.
        TerrainObject[] props = environment.GetComponentsInChildren<TerrainObject>();
        Assert.Contains(props, p => p.name == "Rock(Clone)");
        Assert.Contains(props, p => p.name == "FloatingRock(Clone)");
        foreach (TerrainObject prop in props)
        {
            Vector3 p = prop.transform.position;
            float above = p.y - environment.GetTerrainHeight(p.x, p.z);
            if (prop.name == "Rock(Clone)")
            {
                Assert.Equal(0f, above, 2);
            }
            else
            {
                Assert.InRange(above, 29.9f, 80.1f);
            }
        }

        // Posts every 50 m on both borders, arches over the zigzag after the first turn (sections
        // 4 to 10), signs at turns on a border, rocks beside straights on the terrain.
        TrackOrnament_Simple[] ornaments = decorator.GetComponentsInChildren<TrackOrnament_Simple>();
        TrackOrnament_Simple[] posts = ornaments.Where(o => o.name == "Post(Clone)").ToArray();
        Assert.Equal(2 * Mathf.CeilToInt(length / 50f), posts.Length);
        Assert.All(posts.Concat(ornaments.Where(o => o.name == "TurnSign(Clone)")), o => Assert.InRange(Mathf.Abs(Transversal(manager, o.transform.position) - 0.5f), 0.49f, 0.51f));
        Assert.Contains(ornaments, o => o.name == "TurnSign(Clone)");
        TrackOrnament_Simple[] rocks = ornaments.Where(o => o.name == "TrackRock(Clone)").ToArray();
        Assert.NotEmpty(rocks);
        Assert.All(rocks, r => Assert.Equal(environment.GetTerrainHeight(r.transform.position.x, r.transform.position.z), r.transform.position.y, 2));
        TrackOrnament_Overpass[] arches = manager.Track.GetComponentsInChildren<TrackOrnament_Overpass>().Where(o => o.name == "Arch(Clone)").ToArray();
        Assert.Contains(arches, a => a.GetComponentInParent<TrackSection>().SectionIndex >= 4 && a.GetComponentInParent<TrackSection>().SectionIndex <= 10);
        Assert.All(arches, a => Assert.Equal(manager.TrackSpline.GetWidth(Time(manager, a.transform.position)), a.Span, 0));

        manager.ClearProcedural();
        environment.ClearProcedural();
        EngineLoop.Step();
        Assert.Equal(0, manager.Track.transform.childCount);
        Assert.Equal(0, decorator.transform.childCount);
        Assert.Equal(0, environment.transform.childCount);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Terrain>());
        Assert.Null(manager.TrackName);
        AssertNoProblems();
    }

    [Fact]
    public void ClosestTrackPointIsFoundOnAnOpenTrackAndOnAMovedOne()
    {
        TrackManager manager = StartTrackManager();
        manager.TrackSpline = SquareSpline(false);
        manager.GenerateTrack(false);

        // An object 4 m beside the open track, 20 m after its start, looked up for the first time.
        Vector3 point = Vector3.zero, direction = Vector3.zero, normal = Vector3.zero;
        manager.FindTrackDataAtDistance(20f, ref point, ref direction, ref normal);
        Vector3 side = Vector3.Cross(direction, normal).normalized;
        GameObject beside = new GameObject("Beside");
        beside.transform.position = point + side * 4f;
        Vector3 projection = beside.transform.position;
        manager.FindTrackData(beside, ref projection, ref direction, ref normal);
        Assert.True(Vector3.Distance(point + side * 4f, projection) < 0.05f, projection.ToString());

        // The track moved away from the origin: the search over every curve still finds a point
        // above it.
        manager.transform.position = new Vector3(500f, 0f, 300f);
        Assert.Equal(0.3f, Time(manager, manager.TrackSpline.GetPoint(0.3f) + Vector3.up), 3);
        AssertNoProblems();
    }

    [Fact]
    public void SplineEditsKeepEachCurvesPointsAndJunctionValues()
    {
        // A spline appended past the last curve: its curves follow the shared start, with the
        // values of their ends.
        QuadraticBezier spline = new GameObject("Spline").AddComponent<QuadraticBezier>();
        spline.SetInitialCurve(new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 0) });
        QuadraticBezier added = new GameObject("Added").AddComponent<QuadraticBezier>();
        added.SetInitialCurve(new[] { new Vector3(20, 0, 0), new Vector3(30, 0, 10), new Vector3(40, 0, 0) });
        added.AppendCurve(new[] { new Vector3(50, 0, -10), new Vector3(60, 0, 0) }, Vector3.up, 0f, 30f);
        spline.InsertSpline(spline.CurveCount, added);
        Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(30, 0, 10), new Vector3(40, 0, 0), new Vector3(50, 0, -10), new Vector3(60, 0, 0) },
            Enumerable.Range(0, spline.ControlPointCount).Select(i => spline.GetControlPoint(i)).ToArray());
        Assert.Equal(30f, spline.GetWidth(3));

        // Merging the first two curves drops the junction between them with its mode.
        spline.SetControlPointMode(1, Bezier.ControlPointMode.Free);
        spline.SetControlPointMode(3, Bezier.ControlPointMode.Mirrored);
        Assert.True(spline.MergeCurves(0, 1));
        Assert.Equal(Bezier.ControlPointMode.Aligned, spline.GetControlPointMode(0));
        Assert.Equal(Bezier.ControlPointMode.Mirrored, spline.GetControlPointMode(1));

        // A cubic curve whose first tangent sits on its start splits at time 0 into two whole
        // curves: the left one on the start, the right one the curve as it was.
        CubicBezier cubic = new GameObject("Cubic").AddComponent<CubicBezier>();
        Vector3[] curve = { new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(20, 0, 10), new Vector3(30, 0, 0) };
        cubic.SetInitialCurve(curve);
        Assert.True(cubic.SplitCurve(0, 0.5f));
        Assert.Equal(new Vector3[4].Concat(curve.Skip(1)).ToArray(), Enumerable.Range(0, cubic.ControlPointCount).Select(i => cubic.GetControlPoint(i)).ToArray());

        // Projected junctions on a loop: moving the first point, then the first tangent,
        // re-enforces every junction, the seam's too; the other end points stay and each
        // junction's tangents stay in line.
        QuadraticBezier square = SquareSpline(true);
        square.AutoEnforce = true;
        square.ChangeGlobalMode(Bezier.ControlPointMode.Projected);
        void AssertTangentsInLine()
        {
            for (int i = 0; i < 8; i += 2)
            {
                Vector3 middle = square.GetControlPoint(i);
                Assert.True(Vector3.Angle(middle - square.GetControlPoint(i - 1), square.GetControlPoint(i + 1) - middle) < 0.1f, "junction " + i);
            }
        }
        square.SetControlPoint(0, new Vector3(0, 0, -90), false, true);
        AssertTangentsInLine();
        square.SetControlPoint(1, new Vector3(80, 0, -110), false, true);
        AssertTangentsInLine();
        Assert.Equal(new[] { new Vector3(0, 0, -90), new Vector3(100, 0, 0), new Vector3(0, 0, 100), new Vector3(-100, 0, 0) },
            new[] { 0, 2, 4, 6 }.Select(i => square.GetControlPoint(i)).ToArray());
        AssertNoProblems();
    }

    [Fact]
    public void TrackMaskKeepsTheNearestLowerSampleAndWidensAndBlursEvenly()
    {
        // 2 m cells from -10 to 10 m on X and Z; cell (5, 5) covers 0 to 2 m on both.
        Heightmap mask = new Heightmap(20f, 20f, 10, 10, 0f);
        mask.AddPosition(new Vector3(1f, 0f, 1f));
        // Lower, but farther over the ground from the cell's corner: the first sample stays.
        mask.AddPosition(new Vector3(0.1f, -0.1f, 1.9f));
        Assert.Equal(0f, mask.GetHeight(new Vector2(1f, 1f)));
        // Lower and nearer: it takes the cell.
        mask.AddPosition(new Vector3(0.5f, -3f, 0.5f));
        Assert.Equal(-3f, mask.GetHeight(new Vector2(1f, 1f)));

        // One cell each way, up as well as down.
        mask.DilateOccupied(1);
        Assert.True(mask.IsOccupied(new Vector2(-1f, -1f)));
        Assert.True(mask.IsOccupied(new Vector2(3f, 3f)));
        Assert.False(mask.IsOccupied(new Vector2(5f, 5f)));
        Assert.Equal(-3f, mask.GetHeight(new Vector2(3f, 3f)));

        // A box of one cell each way: the 3 x 3 block at -3 gives -1 two cells off its centre on
        // every side.
        mask.LinearBlur(1);
        Assert.Equal(-3f, mask.GetHeight(new Vector2(1f, 1f)), 4);
        foreach (Vector2 cell in new[] { new Vector2(5f, 1f), new Vector2(-3f, 1f), new Vector2(1f, 5f), new Vector2(1f, -3f) })
        {
            Assert.Equal(-1f, mask.GetHeight(cell), 4);
        }
    }

    /// <summary>
    /// A loop of 13 sections: three straights along +x (0-2), a right turn of radius 70 and a left
    /// one of radius 30 (3-4), a left U-turn of radius 100 (5-6), four straights back (7-10) and a
    /// left U-turn of radius 50 (11-12).
    /// </summary>
    [Fact]
    public void DecorationFindsStraightsBeforeSharpTurnsAndTheZigZagAfterAFailedLeftStartWithinTheRuleLimit()
    {
        TrackManager manager = StartTrackManager();
        EnvironmentManager environment = TrackPrefabs.CreateEnvironmentManager(manager);
        EngineLoop.Step();
        Vector3[] points =
        {
            new Vector3(0, 0, 0), new Vector3(50, 0, 0), new Vector3(100, 0, 0), new Vector3(150, 0, 0), new Vector3(200, 0, 0),
            new Vector3(250, 0, 0), new Vector3(300, 0, 0), new Vector3(370, 0, 0), new Vector3(370, 0, -70), new Vector3(370, 0, -100),
            new Vector3(400, 0, -100), new Vector3(500, 0, -100), new Vector3(500, 0, 0), new Vector3(500, 0, 100), new Vector3(400, 0, 100),
            new Vector3(350, 0, 100), new Vector3(300, 0, 100), new Vector3(250, 0, 100), new Vector3(200, 0, 100), new Vector3(150, 0, 100),
            new Vector3(100, 0, 100), new Vector3(50, 0, 100), new Vector3(0, 0, 100), new Vector3(-50, 0, 100), new Vector3(-50, 0, 50),
        };
        QuadraticBezier spline = new GameObject("Wiggle").AddComponent<QuadraticBezier>();
        spline.SetInitialCurve(points.Take(3).ToArray());
        for (int i = 3; i < points.Length; i += 2)
        {
            spline.AppendCurve(new[] { points[i], points[i + 1] }, Vector3.up, 0f, 20f);
        }
        spline.Loop = true;
        spline.SetControlPoint(25, new Vector3(-50, 0, 0));
        for (int i = 0; i < spline.CurveCount; ++i)
        {
            spline.SetWidth(i, 20f);
        }
        manager.TrackSpline = spline;
        manager.GenerateTrack(false);
        environment.Generate();
        // At most three rocks over the track: two beside each of the two straights would be four.
        TrackDecorator decorator = manager.GetComponentInChildren<TrackDecorator>();
        Fields.Set(((List<TrackDecorationRuleGroup>)Fields.Get(((System.Collections.IList)Fields.Get(decorator, "m_ruleSet"))[2], "m_ruleGroups"))[1], "m_maxNumber", 3);
        manager.DecorateTrack(environment);

        // Rocks beside the first straights, though a sharp turn ends them.
        TrackOrnament_Simple[] rocks = decorator.GetComponentsInChildren<TrackOrnament_Simple>().Where(o => o.name == "TrackRock(Clone)").ToArray();
        Assert.Contains(rocks, o => o.transform.position.x > 0f && o.transform.position.x < 300f && Mathf.Abs(o.transform.position.z) < 15f);
        Assert.Equal(3, rocks.Length);
        // The left start takes both turns as one left turn, finds no right turn after it and
        // fails; the right start matches them as two turns, so the one arch stands between them.
        TrackOrnament_Overpass[] arches = manager.Track.GetComponentsInChildren<TrackOrnament_Overpass>().Where(o => o.name == "Arch(Clone)").ToArray();
        Assert.Equal(new[] { 4 }, arches.Select(a => a.GetComponentInParent<TrackSection>().SectionIndex));
        AssertNoProblems();
    }

    private static float Time(TrackManager manager, Vector3 position)
    {
        int index = 0;
        Vector3 point = Vector3.zero, direction = Vector3.zero, normal = Vector3.zero;
        float curvature = 0f, width = 0f;
        return manager.TrackSpline.FindClosestSplineData_Global(position, ref index, ref point, ref direction, ref normal, ref curvature, ref width, 100f);
    }

    private static float Transversal(TrackManager manager, Vector3 position)
    {
        TrackProceduralData.TrackData data = new TrackProceduralData.TrackData();
        manager.Track.GetProceduralData(Time(manager, position), position, ref data);
        return data.TransversalRatio;
    }

    [Fact]
    public void ForcedEditorPreviewBuildsEverySectionInOneFrame()
    {
        // As the editor does when it loads a track: new sections, every preview asked, forced.
        TrackManager manager = StartTrackManager();
        Assert.Equal(SaveFileObject.EResultCode.Success, manager.LoadTrack("Oval", LoadDefaultTracks()));
        manager.RefreshSpline(manager.TrackSpline, true);
        manager.RegenerateAllPreviews();
        manager.ForceEditorPreviews_Async();
        EngineLoop.Step();

        Assert.All(manager.Track.Sections, s => Assert.NotNull(s.SectionMesh.LODs[0].GetComponent<MeshFilter>().sharedMesh));
        AssertNoProblems();
    }

    [Fact]
    public void ModifiersSkipAnUnknownType_AndAPadLeftOutOfTheNextPlayTestIsGone()
    {
        TrackManager manager = StartTrackManager();
        SetSquareCircuit(manager);
        // A saved entry of a type this game has no prefab for, beside a pad on section 2.
        manager.RegisterModifierSaveData(2, new[]
        {
            new TrackModifier.ModifierSaveData { m_type = (TrackModifier.EModifierType)1, m_coordinates = new Vector2(0.5f, 0.5f) },
            new TrackModifier.ModifierSaveData { m_type = TrackModifier.EModifierType.BoostPad, m_coordinates = new Vector2(0.2f, 0.5f) },
        });
        manager.ClearProcedural();
        EngineLoop.Step();
        manager.GenerateTrack(false);
        manager.InvalidateModifiersTracking();
        manager.CleanupModifiersTracking();
        Assert.Equal(2, manager.Track.GetComponentsInChildren<TrackModifierBoostPad>().Length);

        // As the editor's play test, back to the editor, then played again with no pad.
        manager.RevertTrackToEditorPreview();
        EngineLoop.Step();
        manager.ClearModifierSaveData();
        manager.GenerateTrack(true);
        manager.InvalidateModifiersTracking();
        manager.CleanupModifiersTracking();
        Assert.Empty(manager.Track.GetComponentsInChildren<TrackModifierBoostPad>());
        AssertNoProblems();
    }

    [Fact]
    public void ASplineAwayFromTheOriginWithBankedCurvesGivesTrackDataOnItsCentre()
    {
        TrackManager manager = StartTrackManager();
        SetSquareCircuit(manager);
        Bezier spline = manager.TrackSpline;
        spline.transform.position = new Vector3(1000f, 0f, 0f);
        for (int i = 0; i < spline.CurveCount; ++i)
        {
            spline.SetCurvature(i, 30f);
        }
        manager.ClearProcedural();
        EngineLoop.Step();
        manager.GenerateTrack(false);

        for (float d = 10f; d < manager.TrackLength; d += 50f)
        {
            Vector3 point = Vector3.zero, direction = Vector3.zero, normal = Vector3.zero;
            manager.FindTrackDataAtDistance(d, ref point, ref direction, ref normal);
            Assert.True(Vector3.Distance(spline.GetPoint(Time(manager, point)), point) < 0.1f, d + ": " + point);
        }
        AssertNoProblems();
    }
}
