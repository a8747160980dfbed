/*
 * Builds ship, camera, tracker and HUD prefab templates in code. Each one adds components to a
 * newly created prefab object and fills their serialized fields through Fields.Set by field name,
 * so every string must match a field on that component. CreateShipPrefab picks one Stats row and
 * nests the animator and audio templates inside the ship. The camera manager and the HUD fill
 * array and list fields whose element types are read from the existing field values at run time.
 * Child, Panel, Label and Widget put each new object under its parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prefab templates of the ships and of what follows and shows them, as GymDirector and
/// RaceManager use them: ship (animator, audio, pivot, curves, hover, stats per definition),
/// object tracker, camera manager, HUD and HUD canvas. Art is a blank placeholder where the code
/// dereferences it.
/// </summary>
public static class ShipPrefabs
{
    /// <summary>
    /// Handling of one ship definition (ShipBehavior's serialized stats). Speeds are in units per
    /// second, shown x3.6 (km/h); velocity changes are per physics step (0.02 s) over the mass.
    /// </summary>
    private class Stats
    {
        /// <summary>
        /// With the 3.6 display multiplier set on every ship, a SpeedMax of 50 shows as 180 km/h.
        /// </summary>
        public float SpeedMax;
        public float Thrust;
        public float Brake;
        public float Slide;
        public float Drag;
        public float Boost;
        public float TurnRateMax;
        public float Drift;
        public float Mass;
        public float EnergyHitCost;
    }

    /// <summary>
    /// The row position is the definition index. The second row has the highest top speed (56) but
    /// the slowest turning (95), and the third row has the reverse (46 and 130). Each row sets its
    /// own energy cost per hit.
    /// </summary>
    private static readonly Stats[] s_definitions =
    {
        new Stats { SpeedMax = 50f, Thrust = 2f, Brake = 4f, Slide = 1.5f, Drag = 2f, Boost = 1.5f, TurnRateMax = 110f, Drift = 2f, Mass = 12f, EnergyHitCost = 0.25f },
        new Stats { SpeedMax = 56f, Thrust = 1.8f, Brake = 3.5f, Slide = 1.2f, Drag = 2f, Boost = 1.5f, TurnRateMax = 95f, Drift = 1.5f, Mass = 13f, EnergyHitCost = 0.3f },
        new Stats { SpeedMax = 46f, Thrust = 2.4f, Brake = 4.5f, Slide = 2f, Drag = 2f, Boost = 1.4f, TurnRateMax = 130f, Drift = 2.5f, Mass = 11f, EnergyHitCost = 0.2f },
    };

    /// <summary>Number of ship definitions (balanced, fast, agile).</summary>
    public static int DefinitionCount
    {
        get { return s_definitions.Length; }
    }

    /// <summary>
    /// A ship of the given definition (clamped to the known ones): ShipBehavior with its state
    /// engine and TrackHover, a pivot child, and the animator and audio prefabs.
    /// </summary>
    public static ShipBehavior CreateShipPrefab(int definitionIndex)
    {
        // Out-of-range indices are clamped, so -1 uses row 0 and 5 uses row 2. The prefab name
        // still carries the raw index, which would give "Ship5" here.
        Stats stats = s_definitions[Mathf.Clamp(definitionIndex, 0, s_definitions.Length - 1)];
        GameObject root = GameObject.CreatePrefab("Ship" + definitionIndex);
        ShipBehavior ship = root.AddComponent<ShipBehavior>();
        Transform pivot = Child(root.transform, "Pivot");

        Fields.Set(ship, "m_animatorPrefab", CreateAnimatorPrefab());
        Fields.Set(ship, "m_audioPrefab", CreateAudioPrefab());
        Fields.Set(ship, "m_pivot", pivot);
        // Engine force falls off to nothing at top speed; the stick response is a little soft near
        // the centre.
        Fields.Set(ship, "m_thrustCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        // The start tangent is 0.5 and the end tangent is 1.5, so the curve rises slowly at first
        // and steeply near full input.
        Fields.Set(ship, "m_inputCurve", new AnimationCurve(new Keyframe(0f, 0f, 0.5f, 0.5f), new Keyframe(1f, 1f, 1.5f, 1.5f)));
        // The value falls in a straight line from 1 to 0.6 over 0..1; for example, 0.5 maps to
        // 0.8.
        Fields.Set(ship, "m_turnCurve", AnimationCurve.Linear(0f, 1f, 1f, 0.6f));
        Fields.Set(ship, "m_speedMax", stats.SpeedMax);
        Fields.Set(ship, "m_thrust", stats.Thrust);
        Fields.Set(ship, "m_brake", stats.Brake);
        Fields.Set(ship, "m_slide", stats.Slide);
        Fields.Set(ship, "m_drag", stats.Drag);
        Fields.Set(ship, "m_boost", stats.Boost);
        Fields.Set(ship, "m_turnRateMax", stats.TurnRateMax);
        // This value and the energy, crash and display values below are the same for all
        // definitions; only the Stats fields differ between ships.
        Fields.Set(ship, "m_turnRateSmoothness", 10f);
        Fields.Set(ship, "m_drift", stats.Drift);
        Fields.Set(ship, "m_mass", stats.Mass);
        Fields.Set(ship, "m_energyHitCost", stats.EnergyHitCost);
        Fields.Set(ship, "m_energyLapRefill", 0.15f);
        Fields.Set(ship, "m_energyRespawnRefill", 0.5f);
        Fields.Set(ship, "m_energyBoostCost", 0.15f);
        Fields.Set(ship, "m_energyBoostDuration", 1.5f);
        Fields.Set(ship, "m_crashDurationMin", 1f);
        Fields.Set(ship, "m_displaySpeedMultiplier", 3.6f);

        // TrackHover is fetched rather than added because it is expected to come with the
        // ShipBehavior added above. If it is missing, hover is null and the field writes below
        // fail.
        TrackHover hover = root.GetComponent<TrackHover>();
        Fields.Set(hover, "m_colliderRadius", 0.5f);
        Fields.Set(hover, "m_hoverHeight", 0.5f);
        Fields.Set(hover, "m_hoverHeightMin", 0.1f);
        Fields.Set(hover, "m_hoverHeightSmoothing", 10f);
        Fields.Set(hover, "m_hoverRotationSmoothing", 10f);
        return ship;
    }

    /// <summary>The object tracker (default friction and contact slop).</summary>
    public static GameObjectTracker CreateTrackerPrefab()
    {
        return GameObject.CreatePrefab("ObjectTracker").AddComponent<GameObjectTracker>();
    }

    /// <summary>
    /// The camera manager: a Camera child tagged MainCamera and two chase views (near, far).
    /// </summary>
    public static CameraManager CreateCameraManagerPrefab()
    {
        CameraManager manager = GameObject.CreatePrefab("CameraManager").AddComponent<CameraManager>();
        Transform view = Child(manager.transform, "Camera");
        // The MainCamera tag makes this camera the one Unity returns from Camera.main.
        view.gameObject.tag = "MainCamera";
        Fields.Set(manager, "m_camera", view.gameObject.AddComponent<Camera>());

        // The chase view type is taken from the element type of the array already held in
        // m_chaseViews, so that field must hold an array before this runs. A new two-element array
        // of the same type then replaces it.
        Type chaseViewType = Fields.Get(manager, "m_chaseViews").GetType().GetElementType();
        Array chaseViews = Array.CreateInstance(chaseViewType, 2);
        // Index 0 is the near view (distance 6, height 2, look-ahead 4) and index 1 is the far
        // view (10, 3.5, 8).
        chaseViews.SetValue(ChaseView(chaseViewType, 6f, 2f, 4f), 0);
        chaseViews.SetValue(ChaseView(chaseViewType, 10f, 3.5f, 8f), 1);
        Fields.Set(manager, "m_chaseViews", chaseViews);
        return manager;
    }

    /// <summary>
    /// The HUD of one player, with its GameObjectOverlayManager: a gameplay panel laid out in grid
    /// cells (speed and energy, lap and times, ranking), the countdown, wrong-way, boost-unlocked
    /// and relative-time texts, the finished and crashed panels, and the overlays panel.
    /// </summary>
    public static ShipHUD CreateHUDPrefab()
    {
        GameObject root = GameObject.CreatePrefab("HUD");
        root.AddComponent<RectTransform>();
        ShipHUD hud = root.AddComponent<ShipHUD>();

        Transform gameplay = Panel(root.transform, "GameplayPanel");
        // The grid layout arranges the speed, lap and ranking cells inside the gameplay panel.
        gameplay.gameObject.AddComponent<GridLayoutGroup>();
        Transform speedCell = Panel(gameplay, "SpeedCell");
        Transform lapCell = Panel(gameplay, "LapCell");
        // m_rankingPanel is the panel inside RankingCell, not the cell itself, so the ranking
        // number and total sit one level deeper than the other cells' labels.
        Transform rankingPanel = Panel(Panel(gameplay, "RankingCell"), "RankingPanel");
        Fields.Set(hud, "m_gameplayPanel", gameplay.gameObject);
        Fields.Set(hud, "m_speedText", Label(speedCell, "Speed", ""));
        Fields.Set(hud, "m_speedUnitText", Label(speedCell, "SpeedUnit", ""));
        Fields.Set(hud, "m_energyGauge", CreateEnergyGauge(speedCell));
        Fields.Set(hud, "m_lapNumberText", Label(lapCell, "Lap", ""));
        Fields.Set(hud, "m_lapTimeText", Label(lapCell, "LapTime", ""));
        Fields.Set(hud, "m_raceTimeText", Label(lapCell, "RaceTime", ""));
        // Only the fixed titles get text here; the other labels start empty and stay out of
        // ScreenText until the HUD fills them.
        Fields.Set(hud, "m_bestLapTimeTitleText", Label(lapCell, "BestLapTitle", "BEST LAP"));
        Fields.Set(hud, "m_bestLapTimeText", Label(lapCell, "BestLap", ""));
        Fields.Set(hud, "m_prevTimeText1", Label(lapCell, "PrevTime1", ""));
        Fields.Set(hud, "m_prevTimeText2", Label(lapCell, "PrevTime2", ""));
        Fields.Set(hud, "m_prevTimeText3", Label(lapCell, "PrevTime3", ""));
        Fields.Set(hud, "m_rankingPanel", rankingPanel.gameObject);
        Fields.Set(hud, "m_rankingNumberText", Label(rankingPanel, "RankingNumber", ""));
        Fields.Set(hud, "m_rankingTotalText", Label(rankingPanel, "RankingTotal", ""));

        Fields.Set(hud, "m_countdownText", Label(root.transform, "Countdown", ""));
        Fields.Set(hud, "m_wrongWayText", Label(root.transform, "WrongWay", "WRONG WAY"));
        Fields.Set(hud, "m_boostUnlockedText", Label(root.transform, "BoostUnlocked", "BOOST UNLOCKED"));
        Fields.Set(hud, "m_relativeTimeText", Label(root.transform, "RelativeTime", ""));
        Transform finished = Panel(root.transform, "FinishedPanel");
        Fields.Set(hud, "m_finishedPanel", finished.gameObject);
        Fields.Set(hud, "m_finishedRankingText", Label(finished, "FinishedRanking", ""));
        Transform crashed = Panel(root.transform, "CrashedPanel");
        // The Crashed label is not stored in any field; it shows or hides only with its panel.
        Label(crashed, "Crashed", "CRASHED - RESPAWN TO GO ON");
        Fields.Set(hud, "m_crashedPanel", crashed.gameObject);
        Fields.Set(hud, "m_textUnits", new Utils.TextUnits());

        // The overlay manager is fetched rather than added, because it is expected to come with
        // the ShipHUD added above.
        GameObjectOverlayManager overlays = root.GetComponent<GameObjectOverlayManager>();
        Fields.Set(overlays, "m_overlayPrefab", CreateOverlayPrefab());
        Fields.Set(overlays, "m_overlayPanel", Panel(root.transform, "Overlays"));
        // One label per ship index (RaceManager keys the other ships by ShipIdx).
        IList overlayData = (IList)Fields.Get(overlays, "m_overlayData");
        // m_overlayData must already hold a generic list; its item type is read from the list's
        // first generic argument.
        Type overlayDataType = overlayData.GetType().GetGenericArguments()[0];
        // This writes eight entries for indices 0 to 7, labelled "1" to "8". For example, ship
        // index 0 gets the label "1", and an index of 8 or more has no entry.
        for (int i = 0; i < 8; ++i)
        {
            object data = Activator.CreateInstance(overlayDataType);
            Fields.Set(data, "index", i);
            Fields.Set(data, "text", (i + 1).ToString());
            Fields.Set(data, "color", Color.white);
            overlayData.Add(data);
        }
        return hud;
    }

    /// <summary>The canvas the HUDs are put under.</summary>
    public static Canvas CreateCanvasPrefab()
    {
        GameObject root = GameObject.CreatePrefab("HUDCanvas");
        // The canvas size matches the 1280 x 720 screen that the host sets at startup.
        root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280f, 720f);
        return root.AddComponent<Canvas>();
    }

    // -------------------------------------------------------------

    private static ShipAnimator CreateAnimatorPrefab()
    {
        ShipAnimator animator = GameObject.CreatePrefab("ShipAnimator").AddComponent<ShipAnimator>();
        ShipWobbler wobbler = Child(animator.transform, "Wobbler").gameObject.AddComponent<ShipWobbler>();
        Fields.Set(wobbler, "m_pushAngleMax", 10f);
        Fields.Set(wobbler, "m_angularDamping", 0.2f);
        Fields.Set(wobbler, "m_angularSpringConstant", 0.1f);
        MeshRenderer model = Child(wobbler.transform, "Model").gameObject.AddComponent<MeshRenderer>();
        // A plain Standard-shader material gives the model renderer a material for the animator to
        // use.
        model.sharedMaterial = new Material(Shader.Find("Standard"));

        Fields.Set(animator, "m_model", model);
        Fields.Set(animator, "m_wobbler", wobbler);
        Fields.Set(animator, "m_shadowProjector", Child(animator.transform, "Shadow").gameObject.AddComponent<Projector>());
        Fields.Set(animator, "m_sparksParticleSystemPrefab", CreateParticlesPrefab("Sparks"));
        Fields.Set(animator, "m_smokeParticleSystemPrefab", CreateParticlesPrefab("Smoke"));
        Fields.Set(animator, "m_smokeOriginTransform", Child(animator.transform, "SmokeOrigin"));
        // The reactors list is empty, so the animator has no reactor transforms to drive.
        Fields.Set(animator, "m_reactorsTransform", new List<Transform>());
        Fields.Set(animator, "m_yawRotationSmoothing", 10f);
        Fields.Set(animator, "m_pitchRotationSmoothing", 5f);
        Fields.Set(animator, "m_rollRotationSmoothing", 8f);
        Fields.Set(animator, "m_yawMax", 15f);
        Fields.Set(animator, "m_pitchMax", 8f);
        Fields.Set(animator, "m_rollMax", 25f);
        // The blink rate and the beat variation count are passed as ints, which the matching
        // fields need for the by-name set.
        Fields.Set(animator, "m_collisionBlinkRate", 10);
        Fields.Set(animator, "m_collisionBlinkDuration", 0.3f);
        Fields.Set(animator, "m_energyAlarmThreshold", 0.25f);
        Fields.Set(animator, "m_energyAlarmBeatVariations", 2);
        return animator;
    }

    private static ShipAudio CreateAudioPrefab()
    {
        ShipAudio audio = GameObject.CreatePrefab("ShipAudio").AddComponent<ShipAudio>();
        // One engine loop (the simple mode); the effect clips are optional.
        Fields.Set(audio, "m_engineAudioType", Enum.Parse(Fields.Get(audio, "m_engineAudioType").GetType(), "Simple"));
        // The only engine clip is a two-second blank AudioClip named Engine.
        Fields.Set(audio, "m_highAccelClip", new AudioClip { name = "Engine", length = 2f });
        return audio;
    }

    private static ParticleSystem CreateParticlesPrefab(string name)
    {
        ParticleSystem particles = GameObject.CreatePrefab(name).AddComponent<ParticleSystem>();
        // With playOnAwake off, copies of these templates stay silent until the animator plays
        // them.
        particles.playOnAwake = false;
        return particles;
    }

    private static EnergyGauge CreateEnergyGauge(Transform parent)
    {
        Transform root = Panel(parent, "EnergyGauge");
        EnergyGauge gauge = root.gameObject.AddComponent<EnergyGauge>();
        Image bar = Widget<Image>(root, "Gauge");
        // The bar and its feedback image have the same 200 x 16 size and share the gauge as their
        // parent.
        bar.rectTransform.sizeDelta = new Vector2(200f, 16f);
        Image feedback = Widget<Image>(root, "GaugeFeedback");
        feedback.rectTransform.sizeDelta = new Vector2(200f, 16f);
        Fields.Set(gauge, "m_gaugeImage", bar);
        Fields.Set(gauge, "m_gaugeFeedbackImage", feedback);
        return gauge;
    }

    private static Overlay CreateOverlayPrefab()
    {
        GameObject root = GameObject.CreatePrefab("Overlay");
        root.AddComponent<RectTransform>();
        Overlay overlay = root.AddComponent<Overlay>();
        Text text = Label(root.transform, "Text", "");
        Fields.Set(overlay, "m_text", text);
        // The overlay's only text is also its only graphic to colour, so the colour given to each
        // overlay data entry ends up on this label.
        Fields.Set(overlay, "m_graphicsToColor", new List<Graphic> { text });
        return overlay;
    }

    private static object ChaseView(Type type, float distance, float height, float lookAhead)
    {
        // Passing true lets Activator use a non-public parameterless constructor of the chase view
        // type.
        object view = Activator.CreateInstance(type, true);
        Fields.Set(view, "Distance", distance);
        Fields.Set(view, "Height", height);
        Fields.Set(view, "LookAhead", lookAhead);
        return view;
    }

    private static Transform Child(Transform parent, string name)
    {
        Transform child = new GameObject(name).transform;
        // Passing false keeps the child's local position, rotation and scale unchanged rather than
        // keeping its world pose, so new children start at the parent's origin.
        child.SetParent(parent, false);
        return child;
    }

    private static Transform Panel(Transform parent, string name)
    {
        return Widget<RectTransform>(parent, name);
    }

    private static Text Label(Transform parent, string name, string text)
    {
        Text label = Widget<Text>(parent, name);
        label.text = text;
        return label;
    }

    /// <summary>A UI child: the component (and its RectTransform) first, then the parent.</summary>
    private static T Widget<T>(Transform parent, string name) where T : Component
    {
        T widget = new GameObject(name).AddComponent<T>();
        widget.transform.SetParent(parent, false);
        return widget;
    }
}
