using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The track side of the scenes as their files would hold it: TrackManager with its spline, track
/// (sections, start and finish lines, boost pad) and decorator prefabs; EnvironmentManager with its
/// terrain generator and terrain decorator prefabs. Art is left out except where the code reads it.
/// </summary>
public static class TrackPrefabs
{
    public const string DefaultTracksBundleName = "defaulttracks";

    /// <summary>
    /// Layer of the track geometry, triggers and borders (TrackManager.m_trackMeshLayer).
    /// </summary>
    public const int TrackMeshLayer = 8;

    /// <summary>
    /// The repo's shipped streaming assets: the first data/StreamingAssets found from the program's
    /// folder upward.
    /// </summary>
    public static string StreamingAssetsPath
    {
        get
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "data", "StreamingAssets");
                if (Directory.Exists(path))
                {
                    return path;
                }
            }
            return Path.Combine(AppContext.BaseDirectory, "data", "StreamingAssets");
        }
    }

    /// <summary>
    /// The scene's TrackManager with its spline, track and decorator prefabs; its Start (first
    /// frame) makes the instances.
    /// </summary>
    public static TrackManager CreateTrackManager()
    {
        GameObject spline = GameObject.CreatePrefab("TrackSpline");
        spline.AddComponent<QuadraticBezier>();

        TrackManager manager = new GameObject("TrackManager").AddComponent<TrackManager>();
        Fields.Set(manager, "m_splinePrefab", spline.GetComponent<QuadraticBezier>());
        Fields.Set(manager, "m_trackPrefab", CreateTrackPrefab());
        Fields.Set(manager, "m_trackDecoratorPrefab", CreateDecoratorPrefab());
        Fields.Set(manager, "m_trackMeshLayer", TrackMeshLayer);
        return manager;
    }

    /// <summary>
    /// The scene's environment; it works on the given track manager, or on the scene's one.
    /// </summary>
    public static EnvironmentManager CreateEnvironmentManager(TrackManager trackManager = null)
    {
        TerrainGenerator generator = Prefab<TerrainGenerator>("TerrainGenerator");
        // A coarser heightmap and a narrower flat band along the track than the defaults keep
        // generation quick (the track mask is 600 x 600 cells).
        Fields.Set(generator, "m_heightmapResolution", 33);
        Fields.Set(generator, "m_trackMaskFlatCells", 8);

        GameObject rock = GameObject.CreatePrefab("Rock");
        rock.AddComponent<TerrainObject>();
        GameObject floatingRock = GameObject.CreatePrefab("FloatingRock");
        floatingRock.AddComponent<TerrainObject>();
        TerrainDecorator decorator = Prefab<TerrainDecorator>("TerrainDecorator");
        Fields.Set(decorator, "m_terrainObjectPrefabs", new[] { rock });
        Fields.Set(decorator, "m_floatingObjectPrefabs", new[] { floatingRock });

        EnvironmentManager manager = new GameObject("EnvironmentManager").AddComponent<EnvironmentManager>();
        Fields.Set(manager, "m_terrainGeneratorPrefab", generator);
        Fields.Set(manager, "m_terrainDecoratorPrefab", decorator);
        Fields.Set(manager, "m_trackManager", trackManager != null ? trackManager : UnityEngine.Object.FindObjectOfType<TrackManager>());
        return manager;
    }

    /// <summary>
    /// The boost pad modifier: its mesh is built on the track when the track is generated.
    /// </summary>
    public static TrackModifier CreateBoostPadPrefab()
    {
        TrackModifierBoostPad pad = Prefab<TrackModifierBoostPad>("BoostPad");
        pad.gameObject.AddComponent<MeshFilter>();
        pad.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Blank("BoostPad");
        return pad;
    }

    // -------------------------------------------------------------

    private static Track CreateTrackPrefab()
    {
        TrackModifier boostPad = CreateBoostPadPrefab();

        TrackSectionGeometry geometry = Prefab<TrackSectionGeometry>("TrackSectionGeometry", TrackMeshLayer);
        geometry.GetComponent<MeshRenderer>().sharedMaterial = Blank("Road");
        TrackSectionMesh mesh = Prefab<TrackSectionMesh>("TrackSectionMesh");
        Fields.Set(mesh, "m_geomPrefabLOD", new[] { geometry });

        TrackSectionTrigger trigger = Prefab<TrackSectionTrigger>("TrackSectionTrigger", TrackMeshLayer);
        trigger.gameObject.AddComponent<MeshCollider>().isTrigger = true;

        TrackSectionBorder border = Prefab<TrackSectionBorder>("TrackSectionBorder", TrackMeshLayer);
        border.gameObject.AddComponent<MeshFilter>();
        border.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Blank("Border");

        TrackSection section = Prefab<TrackSection>("TrackSection");
        Fields.Set(section, "m_meshPrefab", mesh);
        Fields.Set(section, "m_triggerPrefab", trigger);
        Fields.Set(section, "m_borderPrefab", border);
        Fields.Set(section, "m_boostPadPrefab", boostPad);

        Track track = Prefab<Track>("Track");
        Fields.Set(track, "m_sectionPrefab", section);
        Fields.Set(track, "m_startLinePrefab", CreateLinePrefab("StartLine"));
        Fields.Set(track, "m_finishLinePrefab", CreateLinePrefab("FinishLine"));
        Fields.Set(track, "m_modifierPrefabs", new[] { new TrackModifier.TrackModifierEntry { m_type = TrackModifier.EModifierType.BoostPad, m_prefab = boostPad } });
        return track;
    }

    /// <summary>
    /// A line across the track: a trigger box stretched to the span, two anchors and a middle group.
    /// </summary>
    private static TrackOrnament_ExtremityLine CreateLinePrefab(string name)
    {
        TrackOrnament_ExtremityLine line = Prefab<TrackOrnament_ExtremityLine>(name);
        BoxCollider box = line.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0f, 5f, 0f);
        box.size = new Vector3(1f, 10f, 1f);
        AddSpan(line, 8f);
        return line;
    }

    /// <summary>
    /// Left and right anchors 20 apart and a middle group at the given height (TrackOrnament_Overpass).
    /// </summary>
    private static void AddSpan(TrackOrnament_Overpass ornament, float height)
    {
        Fields.Set(ornament, "m_leftAnchor", Child(ornament.gameObject, "LeftAnchor", new Vector3(-10f, 0f, 0f)));
        Fields.Set(ornament, "m_rightAnchor", Child(ornament.gameObject, "RightAnchor", new Vector3(10f, 0f, 0f)));
        Fields.Set(ornament, "m_middleGroup", Child(ornament.gameObject, "Middle", new Vector3(0f, height, 0f)));
    }

    /// <summary>
    /// Three passes: posts all along the bordered track; an arch over zigzags; then, first match
    /// wins, a sign in turns and rocks beside straights. The rule groups are prefabs of their own,
    /// since the decorator's Clear destroys its children.
    /// </summary>
    private static TrackDecorator CreateDecoratorPrefab()
    {
        TrackOrnament_Simple post = Prefab<TrackOrnament_Simple>("Post");
        TrackOrnament_Overpass arch = Prefab<TrackOrnament_Overpass>("Arch");
        AddSpan(arch, 12f);
        TrackOrnament_Simple sign = Prefab<TrackOrnament_Simple>("TurnSign");
        TrackOrnament_Simple rock = Prefab<TrackOrnament_Simple>("TrackRock");
        rock.gameObject.AddComponent<TerrainObject>();

        GameObject posts = GameObject.CreatePrefab("Posts");
        TrackOrnamentSpawningRule_RepeatOver repeat = posts.AddComponent<TrackOrnamentSpawningRule_RepeatOver>();
        Fields.Set(repeat, "m_repeatDistance", 50f);
        TrackDecorationRuleGroup postsGroup = RuleGroup(posts.AddComponent<TrackDecorationCondition_AllTrack>(), repeat, post);
        postsGroup.m_skipIfNoBorder = true;

        GameObject zigZags = GameObject.CreatePrefab("ZigZagArches");
        TrackDecorationCondition_IsZigZag zigZag = zigZags.AddComponent<TrackDecorationCondition_IsZigZag>();
        object turns = Nested(typeof(TrackDecorationCondition_IsZigZag), "STurnConditions");
        Fields.Set(turns, "m_leftTurnCondition", Turn(zigZags, 1, 20f));
        Fields.Set(turns, "m_rightTurnCondition", Turn(zigZags, 2, 20f));
        Fields.Set(zigZag, "m_turnConditions", ListOf(turns));
        TrackOrnamentSpawningRule_OneTime within = zigZags.AddComponent<TrackOrnamentSpawningRule_OneTime>();
        SetEnum(within, "m_posType", 1);
        TrackDecorationRuleGroup zigZagGroup = RuleGroup(zigZag, within, arch);

        GameObject turnSigns = GameObject.CreatePrefab("TurnSigns");
        TrackDecorationRuleGroup turnGroup = RuleGroup(Turn(turnSigns, 0, 25f), turnSigns.AddComponent<TrackOrnamentSpawningRule_OneTime>(), sign);

        GameObject straightRocks = GameObject.CreatePrefab("StraightRocks");
        TrackOrnamentSpawningRule_Random random = straightRocks.AddComponent<TrackOrnamentSpawningRule_Random>();
        Fields.Set(random, "m_numOccurrences", 2);
        TrackDecorationRuleGroup straightGroup = RuleGroup(straightRocks.AddComponent<TrackDecorationCondition_IsStraightLine>(), random, rock);

        TrackDecorator decorator = Prefab<TrackDecorator>("TrackDecorator");
        Fields.Set(decorator, "m_ruleSet", ListOf(RuleSet(postsGroup), RuleSet(zigZagGroup), RuleSet(turnGroup, straightGroup)));
        return decorator;
    }

    private static object RuleSet(params TrackDecorationRuleGroup[] groups)
    {
        object ruleSet = Nested(typeof(TrackDecorator), "SRuleGroupCombination");
        Fields.Set(ruleSet, "m_ruleGroups", new List<TrackDecorationRuleGroup>(groups));
        return ruleSet;
    }

    /// <summary>
    /// A rule group on the condition's prefab: one condition, one ornament, the spawning rule.
    /// </summary>
    private static TrackDecorationRuleGroup RuleGroup(ITrackDecorationCondition condition, ITrackOrnamentSpawningRule rule, ITrackOrnament ornament)
    {
        TrackDecorationRuleGroup group = condition.gameObject.AddComponent<TrackDecorationRuleGroup>();
        object entry = Nested(typeof(TrackDecorationRuleGroup), "SCondition");
        Fields.Set(entry, "m_condition", condition);
        Fields.Set(entry, "m_ornaments", new List<ITrackOrnament> { ornament });
        Fields.Set(group, "m_conditions", ListOf(entry));
        Fields.Set(group, "m_spawningRule", rule);
        return group;
    }

    /// <summary>
    /// A turn condition (direction 0 both, 1 left, 2 right) with its minimum angle.
    /// </summary>
    private static TrackDecorationCondition_IsTurn Turn(GameObject owner, int direction, float minAngle)
    {
        TrackDecorationCondition_IsTurn turn = owner.AddComponent<TrackDecorationCondition_IsTurn>();
        SetEnum(turn, "m_direction", direction);
        Fields.Set(turn, "m_minTrackAngle", minAngle);
        return turn;
    }

    private static T Prefab<T>(string name, int layer = 0) where T : Component
    {
        GameObject go = GameObject.CreatePrefab(name);
        go.layer = layer;
        return go.AddComponent<T>();
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    private static Material Blank(string name)
    {
        Material material = new Material(Shader.Find("Standard"));
        material.name = name;
        return material;
    }

    private static void SetEnum(object target, string field, int value)
    {
        Fields.Set(target, field, Enum.ToObject(Fields.Get(target, field).GetType(), value));
    }

    /// <summary>
    /// A new boxed value of a private serialized struct nested in owner.
    /// </summary>
    private static object Nested(Type owner, string name)
    {
        return Activator.CreateInstance(owner.GetNestedType(name, BindingFlags.NonPublic));
    }

    private static IList ListOf(params object[] items)
    {
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(items[0].GetType()));
        foreach (object item in items)
        {
            list.Add(item);
        }
        return list;
    }
}
