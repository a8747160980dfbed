/*
 * Runs a single-ship practice session on one track. Update moves through a one-way chain of setup
 * steps, one step per frame: load and build the track, spawn the tracker and player ship, create
 * the camera, create the HUD, then bind input and place the ship. After that, every frame runs
 * Play. Each step uses objects made by the earlier steps, so the order of State must not change.
 * Ship events keep the lap records in a single ShipRaceInfo, and both Play and those events push
 * timings, speed and energy to the HUD.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class GymDirector : MonoBehaviour
{
    // State
    private enum State
    {
        /// <summary>
        /// m_initState starts at the first member, so setup begins with InitTrack on the first
        /// Update. Later members must stay in run order.
        /// </summary>
        InitTrack,
        InitPlayer,
        InitCamera,
        InitHUD,
        InitGame,
        Play,
    }

    // Track race info
    private class ShipRaceInfo
    {
        /// <summary>
        /// Timing record for one ship. Times are seconds summed from Time.deltaTime, and MaxSpeed
        /// holds the highest DisplaySpeed seen.
        /// </summary>
        public ShipRaceInfo(int ranking)
        {
            CurrentLapTime = 0f;
            BestLapTime = 0f;
            LapTimes = new List<float>();
            MaxSpeed = 0;
            Ranking = ranking;
        }

        public float CurrentLapTime { get; set; }
        public float BestLapTime { get; set; }
        public List<float> LapTimes = new List<float>();
        public int MaxSpeed { get; set; }
        public int Ranking { get; set; }
    }

    [SerializeField]
    private string m_trackName = "CrazyLoops1";
    [SerializeField]
    private bool m_trackFromDefaultTracksBundle = true;

    /// <summary>
    /// Boost unlocks on the start-line pass where LapCount equals this value. A value of 1 or less
    /// unlocks it from the start in InitPlayer.
    /// </summary>
    [SerializeField]
    [Range(1, 100)]
    [Header("Race")]
    private int m_unlockBoostLap = 2;
    [SerializeField]
    private ShipBehavior.EShipControllerType m_shipControllerType = ShipBehavior.EShipControllerType.Player1;

    [Header("Prefabs")]
    [SerializeField]
    private ShipBehavior m_shipBehaviorPrefab;
    [SerializeField]
    private GameObjectTracker m_objectTrackerPrefab;
    [SerializeField]
    private CameraManager m_cameraManagerPrefab;
    [SerializeField]
    private ShipHUD m_hudPrefab;
    [SerializeField]
    private Canvas m_hudCanvasPrefab;

    [SerializeField]
    [Header("Track")]
    private TrackManager m_trackManager;
    /// <summary>
    /// File name under StreamingAssets. If it is empty, no bundle is loaded and LoadTrack receives
    /// null.
    /// </summary>
    [SerializeField]
    private string m_defaultTracksBundleName;

    private AssetBundle m_defaultTracksBundle;

    // Res
    private ShipBehavior m_ship;
    private ShipRaceInfo m_shipRaceInfo;

    private GameObjectTracker m_objectTracker;
    private CameraManager m_cameraManager;
    private ShipHUD m_HUD;
    private Canvas m_canvas;

    // Race info
    private State m_initState;
    /// <summary>
    /// Total seconds of play. It is zeroed in InitTrack and never reset at the start line.
    /// </summary>
    private float m_raceTimer;

    // Monobehaviour
    private void Update()
    {
        // Each Init method sets m_initState to the next step before returning. The gym is
        // therefore ready after five frames and stays in Play from then on.
        switch(m_initState)
        {
            case State.InitTrack:
                InitTrack();
                break;
            case State.InitPlayer:
                InitPlayer();
                break;
            case State.InitCamera:
                InitCamera();
                break;
            case State.InitHUD:
                InitHUD();
                break;
            case State.InitGame:
                InitGame();
                break;
            case State.Play:
                Play();
                break;
            default:
                break;
        }
    }

    // Gameplay
    private void Play()
    {
        // Both timers advance by frame time. CurrentLapTime is zeroed at every start-line pass,
        // while m_raceTimer keeps running.
        m_raceTimer += Time.deltaTime;
        m_shipRaceInfo.CurrentLapTime += Time.deltaTime;
        // Keeps the peak speed over the whole session, not per lap.
        m_shipRaceInfo.MaxSpeed = Mathf.Max(m_shipRaceInfo.MaxSpeed, m_ship.DisplaySpeed);

        // Update HUD
        m_HUD.UpdateLapTime(m_shipRaceInfo.CurrentLapTime);
        m_HUD.UpdateRaceTime(m_raceTimer);
        m_HUD.UpdateSpeed(m_ship.DisplaySpeed);
        m_HUD.UpdateEnergy(m_ship.Energy);
        m_HUD.DisplayWrongWay(m_ship.WrongWay);
    }

    // Ship events
    private void OnShipPassedStartLine(ShipBehavior ship)
    {
        // Because this is an equality check and not >=, the branch fires only on the pass where
        // LapCount reaches the configured lap.
        if(ship.LapCount == m_unlockBoostLap)
        {
            ship.IsBoostUnlocked = true;
            m_HUD.UnlockBoost(true);
        }

        // The finished lap is stored before CurrentLapTime is reset at the end of this method.
        m_shipRaceInfo.LapTimes.Add(m_shipRaceInfo.CurrentLapTime);
        m_HUD.UpdateLaps(m_shipRaceInfo.LapTimes, 0);
        float relativeTime = 0.0f;
        // The first recorded lap has nothing to compare with, so it becomes the best time and
        // relativeTime stays 0. On later laps, a best of 62.0 and a current of 60.5 give
        // relativeTime -1.5 and a new best of 60.5. A current of 63.0 gives +1.0 and the best
        // stays 62.0.
        if(m_shipRaceInfo.LapTimes.Count == 1)
        {
            m_shipRaceInfo.BestLapTime = m_shipRaceInfo.CurrentLapTime;
        }
        else
        {
            relativeTime = m_shipRaceInfo.CurrentLapTime - m_shipRaceInfo.BestLapTime;
            m_shipRaceInfo.BestLapTime = Mathf.Min(m_shipRaceInfo.BestLapTime, m_shipRaceInfo.CurrentLapTime);
        }

        m_HUD.UpdateBestLapTime(m_shipRaceInfo.BestLapTime);

        // The delta is shown only from the second lap on, matching the branch above.
        if(m_shipRaceInfo.LapTimes.Count > 1)
        {
            m_HUD.DisplayRelativeTimeText(relativeTime);
        }

        m_shipRaceInfo.CurrentLapTime = 0f;
    }

    private void OnShipJustCrashed(ShipBehavior ship)
    {
        m_HUD.ShowCrashed = true;
    }

    private void OnShipJustRespawned(ShipBehavior ship)
    {
        m_HUD.ShowCrashed = false;
    }

    // State methods
    private void InitTrack()
    {
        // Load track
        if (m_trackFromDefaultTracksBundle && !string.IsNullOrEmpty(m_defaultTracksBundleName))
        {
            // The bundle is loaded only when the flag is set, a name is given and the file exists.
            // Otherwise m_defaultTracksBundle stays null and LoadTrack receives null.
            string path = System.IO.Path.Combine(Application.streamingAssetsPath, m_defaultTracksBundleName);
            if (File.Exists(path))
            {
                m_defaultTracksBundle = AssetBundle.LoadFromFile(path);
            }
        }
        m_trackManager.LoadTrack(m_trackName, m_defaultTracksBundle);
        // Unloaded once the track is read, so loading the gym again can open the bundle again.
        if (m_defaultTracksBundle != null)
        {
            // Unload(false) releases the bundle but leaves assets already loaded from it in
            // memory.
            m_defaultTracksBundle.Unload(false);
        }
        m_trackManager.GenerateTrack(false);

        m_initState = State.InitPlayer;
        m_raceTimer = 0;
    }

    /// <summary>
    /// The tracker is created first because the ship is given it and then registered with it.
    /// </summary>
    private void InitPlayer()
    {
        // Track object
        m_objectTracker = Instantiate(m_objectTrackerPrefab);
        m_objectTracker.TrackManager = m_trackManager;

        // Player
        m_ship = Instantiate(m_shipBehaviorPrefab);
        m_ship.TrackManager = m_trackManager;
        m_ship.ObjectTracker = m_objectTracker;
        m_ship.ControllerType = m_shipControllerType;
        m_ship.IsAudioEnabled = true;
        // Handlers are attached before InitGame puts the ship into its racing state.
        m_ship.StartLinePassed += OnShipPassedStartLine;
        m_ship.JustCrashed += OnShipJustCrashed;
        m_ship.JustRespawned += OnShipJustRespawned;
        // A lap setting of 1 or less counts as unlocked from the start.
        m_ship.IsBoostUnlocked = m_unlockBoostLap <= 1;
        m_ship.EnableProjector = true;
        m_ship.gameObject.name = "Player";

        m_objectTracker.RegisterTrackingObject(m_ship);

        // Create ranking
        m_shipRaceInfo = new ShipRaceInfo(1);

        // The single ship gets ranking 1. The ShipRaceInfo must exist before Play runs, because
        // Play writes to it every frame.
        m_initState = State.InitCamera;
    }

    /// <summary>
    /// The camera follows the one player ship, which is passed both as the only entry of Ships and
    /// as CurrentShip.
    /// </summary>
    private void InitCamera()
    {
        // Camera
        CameraManager cameraManager = Instantiate(m_cameraManagerPrefab);
        cameraManager.TrackManager = m_trackManager;
        cameraManager.EnableMarketingMode = false;
        ShipBehavior[] ships = new ShipBehavior[1];
        ships[0] = m_ship;
        cameraManager.Ships = ships;
        cameraManager.CurrentShip = m_ship;

        m_cameraManager = cameraManager;

        m_initState = State.InitHUD;
    }

    /// <summary>
    /// Needs m_ship and m_cameraManager from the two previous steps.
    /// </summary>
    private void InitHUD()
    {
        // HUD
        m_canvas = GameObject.Instantiate(m_hudCanvasPrefab);
        m_HUD = GameObject.Instantiate(m_hudPrefab);
        // Shows the boost state decided in InitPlayer.
        m_HUD.UnlockBoost(m_ship.IsBoostUnlocked);
        m_HUD.GameObjectOverlayManager.CameraManager = m_cameraManager;
        m_HUD.GridCellWidth = 640;
        m_HUD.GridCellHeight = 360;
        m_HUD.ShowRaceInfo = true;
        m_HUD.ShowFinished = false;
        m_HUD.ShowCountdown = false;
        m_HUD.ShowCrashed = false;
        // Passing false keeps the HUD's local layout under the canvas instead of preserving its
        // world placement.
        m_HUD.transform.SetParent(m_canvas.transform, false);

        m_HUD.Init(0);

        // Subscribes the HUD to the ship animator's energy alarm. This can only happen once both
        // the ship and the HUD exist.
        m_ship.ShipAnimator.EnergyAlarmUpdate += m_HUD.UpdateEnergyAlarm;

        m_initState = State.InitGame;
    }

    private void InitGame()
    {
        // Add player joysticks
        foreach (Rewired.Joystick joystick in Rewired.ReInput.controllers.Joysticks)
        {
            // Every connected joystick is assigned to Rewired player 0. The true argument removes
            // it from any other player that holds it.
            Rewired.ReInput.players.GetPlayer(0).controllers.AddController<Rewired.Joystick>(joystick.id, true);
        }

        // Maps
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
        // Map categories 0 and 2 are enabled and 3 is disabled for one controller type only. The
        // type is Joystick when player 0 has any joystick, otherwise Keyboard. With a joystick
        // present, the keyboard maps are left as they were.
        player.controllers.maps.SetMapsEnabled(true, player.controllers.joystickCount > 0 ? Rewired.ControllerType.Joystick : Rewired.ControllerType.Keyboard, 0);
        player.controllers.maps.SetMapsEnabled(true, player.controllers.joystickCount > 0 ? Rewired.ControllerType.Joystick : Rewired.ControllerType.Keyboard, 2);
        player.controllers.maps.SetMapsEnabled(false, player.controllers.joystickCount > 0 ? Rewired.ControllerType.Joystick : Rewired.ControllerType.Keyboard, 3);

        // Start position
        Vector3 position = Vector3.zero;
        Vector3 tangent = Vector3.zero;
        Vector3 normal = Vector3.zero;
        // FindTrackData fills position, tangent and normal through the ref arguments. The ship is
        // lifted by its HoverHeight along world up and faces the tangent, with the track normal as
        // up.
        m_trackManager.FindTrackData(-1, 0.5f, ref position, ref tangent, ref normal);
        m_ship.transform.position = position + Vector3.up * m_ship.HoverHeight;
        m_ship.transform.LookAt(m_ship.transform.position + tangent, normal);

        // Start
        m_ship.SetState(ShipBehavior.EShipState.Racing);
        m_cameraManager.SwitchToGameplay();
        m_cameraManager.GameplayCameraIndex = 1;
        // Play runs from the next frame on, once the ship, camera and HUD all exist.
        m_initState = State.Play;
    }
}
