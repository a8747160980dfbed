using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Race driver, the GymDirector of N players and CPUs: steps through one init state per frame
/// (ships, cameras, HUDs, game), then runs the intro and the countdown, the laps, the rankings and
/// the finish, and raises the exit events from the pause menu and from the results. What it
/// creates lives under it, so destroying it (the first handler of each exit event does) ends the
/// race.
/// </summary>
[RequireComponent(typeof(RaceAudio))]
public class RaceManager : MonoBehaviour
{
    // State
    private enum State
    {
        InitShips,
        InitCameras,
        InitHUD,
        InitGame,
        Countdown,
        Race,
        Results,
    }

    // Track race info
    private class ShipRaceInfo
    {
        public ShipRaceInfo(ShipBehavior ship, int playerIndex)
        {
            Ship = ship;
            PlayerIndex = playerIndex;
        }

        public ShipBehavior Ship { get; private set; }
        // Rewired player index, -1 for a CPU
        public int PlayerIndex { get; private set; }
        public CameraManager CameraManager { get; set; }
        public ShipHUD HUD { get; set; }
        public float CurrentLapTime { get; set; }
        public float BestLapTime { get; set; }
        public float RaceTime { get; set; }
        public List<float> LapTimes = new List<float>();
        public int MaxSpeed { get; set; }
        // Finishing position, 0 while racing
        public int Ranking { get; set; }
    }

    [SerializeField]
    [Range(1, 100)]
    [Header("Race")]
    private int m_unlockBoostLap = 2;
    [SerializeField]
    [Range(0f, 10f)]
    private float m_introDuration = 2f;
    [SerializeField]
    [Range(1, 9)]
    private int m_countdownStart = 3;
    [SerializeField]
    private float m_gridRowSpacing = 6f;
    [SerializeField]
    private Vector2 m_hudCanvasSize = new Vector2(1280, 720);

    [Header("Prefabs")]
    [SerializeField]
    private ShipBehavior[] m_shipPrefabs;
    [SerializeField]
    private GameObjectTracker m_objectTrackerPrefab;
    [SerializeField]
    private CameraManager m_cameraManagerPrefab;
    [SerializeField]
    private ShipHUD m_hudPrefab;
    [SerializeField]
    private Canvas m_hudCanvasPrefab;
    [SerializeField]
    private PauseMenu m_pauseMenuPrefab;

    // Res
    private RaceAudio m_raceAudio;
    private Transform m_raceRoot;
    private GameObjectTracker m_objectTracker;
    private List<ShipRaceInfo> m_ships = new List<ShipRaceInfo>();
    private List<ShipRaceInfo> m_ranking = new List<ShipRaceInfo>();
    private Canvas m_canvas;
    private PauseMenu m_pauseMenu;

    // Race info
    private State m_state;
    private float m_stateTimer;
    private int m_countdownNumber;
    private int m_finishedCount;
    private bool m_paused;

    /// <summary>
    /// Raised by the pause menu's main menu button.
    /// </summary>
    public event Action OnExitToMainMenu;
    /// <summary>
    /// Raised by the pause menu's select track button.
    /// </summary>
    public event Action OnExitToTrackSelection;
    /// <summary>
    /// Raised by player 1's start button on the results of a race from the menus.
    /// </summary>
    public event Action OnExitToPilotSelection;
    /// <summary>
    /// Raised by the pause menu's editor button and on the results of a race from the editor.
    /// </summary>
    public event Action OnExitToEditor;

    /// <summary>
    /// Started from the track editor: the pause menu offers the way back and the results lead to it.
    /// </summary>
    public bool FromEditor { private get; set; }
    /// <summary>
    /// Shows the pause menu's marketing button (HUDs off) and the cameras' track-side view.
    /// </summary>
    public bool EnableMarketingMode { private get; set; }
    /// <summary>
    /// Time attack flag; the game has no ghost ship yet, so it changes nothing.
    /// </summary>
    public bool GhostMode { private get; set; }
    /// <summary>
    /// The pause menu offers track selection and the results lead to pilot selection.
    /// </summary>
    public bool EnableTrackSelection { private get; set; }
    /// <summary>
    /// The generated track to race on.
    /// </summary>
    public TrackManager TrackManager { private get; set; }
    /// <summary>
    /// Gives the camera index of each player and takes the players' records.
    /// </summary>
    public PlayerProfile PlayerProfile { private get; set; }
    /// <summary>
    /// Laps to finish the race.
    /// </summary>
    public int LapNumber { private get; set; }
    /// <summary>
    /// Players 1 to 4, each with a ship, a camera and a HUD in the split screen.
    /// </summary>
    public int PlayerNumber { private get; set; }
    /// <summary>
    /// Ships driven by the AI.
    /// </summary>
    public int CPUNumber { private get; set; }
    /// <summary>
    /// AI difficulty: 0 easy, 1 medium, 2 hard.
    /// </summary>
    public int DifficultyIndex { private get; set; }
    /// <summary>
    /// Lap from which the boost is available (1: from the start); the prefab holds the default.
    /// </summary>
    public int UnlockBoostLap { set { m_unlockBoostLap = value; } }
    /// <summary>
    /// Ship definition of each player, one entry per player.
    /// </summary>
    public List<int> PlayerShipDefinitionIndex { private get; set; }

    // Monobehaviour
    private void Awake()
    {
        m_raceAudio = GetComponent<RaceAudio>();
    }

    private void Start()
    {
        m_raceAudio.OnIntroEnter();
    }

    private void Update()
    {
        // Each init step advances the state, so setup is spread across consecutive frames in enum
        // order.
        switch (m_state)
        {
            case State.InitShips:
                InitShips();
                break;
            case State.InitCameras:
                InitCameras();
                break;
            case State.InitHUD:
                InitHUD();
                break;
            case State.InitGame:
                InitGame();
                break;
            case State.Countdown:
                Countdown();
                break;
            case State.Race:
                Race();
                break;
            case State.Results:
                Results();
                break;
        }
    }

    // Gameplay
    private void Countdown()
    {
        m_stateTimer += Time.deltaTime;
        if (m_stateTimer < m_introDuration)
        {
            return;
        }

        // After the intro one number a second (3, 2, 1), then GO.
        int number = m_countdownStart - Mathf.FloorToInt(m_stateTimer - m_introDuration);
        if (number == m_countdownNumber)
        {
            return;
        }

        // The first number ends the intro.
        if (m_countdownNumber > m_countdownStart)
        {
            for (int p = 0; p < PlayerNumber; ++p)
            {
                m_ships[p].CameraManager.SwitchToGameplay();
                m_ships[p].CameraManager.GameplayCameraIndex = PlayerProfile.CameraIndex[p];
            }
        }

        m_countdownNumber = number;
        if (number > 0)
        {
            SetCountdownText(number.ToString());
            m_raceAudio.OnCountdownNumber();
        }
        else
        {
            SetCountdownText("GO");
            m_raceAudio.OnCountdownGo();
            foreach (ShipRaceInfo info in m_ships)
            {
                info.Ship.SetState(ShipBehavior.EShipState.Racing);
            }
            Invoke("HideCountdown", 1f);
            m_state = State.Race;
        }
    }

    private void Race()
    {
        foreach (ShipRaceInfo info in m_ships)
        {
            if (info.Ranking > 0)
            {
                continue;
            }

            info.CurrentLapTime += Time.deltaTime;
            info.RaceTime += Time.deltaTime;
            info.MaxSpeed = Mathf.Max(info.MaxSpeed, info.Ship.DisplaySpeed);

            // Update HUD
            if (info.HUD != null)
            {
                info.HUD.UpdateLapTime(info.CurrentLapTime);
                info.HUD.UpdateRaceTime(info.RaceTime);
                info.HUD.UpdateSpeed(info.Ship.DisplaySpeed);
                info.HUD.UpdateEnergy(info.Ship.Energy);
                info.HUD.DisplayWrongWay(info.Ship.WrongWay);
            }
        }

        // Finished ships in finishing order, then the others by laps and track completion.
        m_ranking.Clear();
        m_ranking.AddRange(m_ships);
        m_ranking.Sort(CompareRanking);
        for (int i = 0; i < m_ranking.Count; ++i)
        {
            if (m_ranking[i].HUD != null && m_ranking[i].Ranking == 0)
            {
                m_ranking[i].HUD.UpdateRanking(i + 1, m_ranking.Count);
            }
        }
    }

    private void Results()
    {
        // The players' ships are driven by the AI now, so player 1's start button is read here.
        if (Rewired.ReInput.players.GetPlayer(0).GetButtonDown(RewiredActions.Start))
        {
            Exit(FromEditor ? OnExitToEditor : EnableTrackSelection ? OnExitToPilotSelection : OnExitToMainMenu);
        }
    }

    private int CompareRanking(ShipRaceInfo a, ShipRaceInfo b)
    {
        if (a.Ranking > 0 || b.Ranking > 0)
        {
            return (a.Ranking > 0 ? a.Ranking : int.MaxValue).CompareTo(b.Ranking > 0 ? b.Ranking : int.MaxValue);
        }
        return Progress(b).CompareTo(Progress(a));
    }

    private float Progress(ShipRaceInfo info)
    {
        return info.Ship.LapCount + m_objectTracker.GetCompletion(info.Ship.gameObject);
    }

    private void Finish(ShipRaceInfo info)
    {
        info.Ranking = ++m_finishedCount;
        // Finished_Enter hands the ship to the AI_RaceFinished controller.
        info.Ship.SetState(ShipBehavior.EShipState.Finished);

        if (info.HUD == null)
        {
            return;
        }

        // Alone on the track there is no position, only "FINISHED".
        info.HUD.UpdateFinished(m_ships.Count > 1 ? info.Ranking : 0);
        info.HUD.ShowFinished = true;
        info.HUD.DisplayWrongWay(false);

        bool newBestLap = false;
        bool newBestRace = false;
        bool newMaxSpeed = false;
        PlayerProfile.SubmitRaceRecords(TrackManager.TrackName, info.BestLapTime, info.RaceTime, info.MaxSpeed, ref newBestLap, ref newBestRace, ref newMaxSpeed);
        PlayerProfile.Flush();

        if (!m_ships.Exists(other => other.HUD != null && other.Ranking == 0))
        {
            m_raceAudio.OnRaceFinish();
            m_state = State.Results;
        }
    }

    private void SetCountdownText(string text)
    {
        for (int p = 0; p < PlayerNumber; ++p)
        {
            m_ships[p].HUD.ShowCountdown = true;
            m_ships[p].HUD.UpdateCountdown(text);
        }
    }

    private void HideCountdown()
    {
        for (int p = 0; p < PlayerNumber; ++p)
        {
            m_ships[p].HUD.ShowCountdown = false;
        }
    }

    /// <summary>
    /// Viewport of a player, from the bottom left: one player full screen, two one above the
    /// other, three or four in quarters (player 1 top left).
    /// </summary>
    private Rect GetViewport(int player)
    {
        int columns = PlayerNumber > 2 ? 2 : 1;
        int rows = PlayerNumber > 1 ? 2 : 1;
        return new Rect((player % columns) / (float)columns, 1f - (player / columns + 1) / (float)rows, 1f / columns, 1f / rows);
    }

    private ShipRaceInfo FindInfo(ShipBehavior ship)
    {
        return m_ships.Find(info => info.Ship == ship);
    }

    // Ship events
    private void OnShipPassedStartLine(ShipBehavior ship)
    {
        ShipRaceInfo info = FindInfo(ship);
        if (info == null || info.Ranking > 0)
        {
            return;
        }

        // Boost unlocks exactly when the lap count equals the setting, as in the gym.
        if (ship.LapCount == m_unlockBoostLap)
        {
            ship.IsBoostUnlocked = true;
            if (info.HUD != null)
            {
                info.HUD.UnlockBoost(true);
            }
        }

        info.LapTimes.Add(info.CurrentLapTime);
        float relativeTime = 0.0f;
        if (info.LapTimes.Count == 1)
        {
            info.BestLapTime = info.CurrentLapTime;
        }
        else
        {
            // Against the previous best, so a new record shows a negative delta.
            relativeTime = info.CurrentLapTime - info.BestLapTime;
            info.BestLapTime = Mathf.Min(info.BestLapTime, info.CurrentLapTime);
        }
        info.CurrentLapTime = 0f;

        if (info.HUD != null)
        {
            info.HUD.UpdateBestLapTime(info.BestLapTime);
            if (info.LapTimes.Count > 1)
            {
                info.HUD.DisplayRelativeTimeText(relativeTime);
            }
            if (info.LapTimes.Count < LapNumber)
            {
                info.HUD.UpdateLaps(info.LapTimes, LapNumber);
            }
        }

        if (info.LapTimes.Count >= LapNumber)
        {
            Finish(info);
        }
    }

    private void OnShipJustCrashed(ShipBehavior ship)
    {
        ShipRaceInfo info = FindInfo(ship);
        if (info != null && info.HUD != null)
        {
            info.HUD.ShowCrashed = true;
        }
    }

    private void OnShipJustRespawned(ShipBehavior ship)
    {
        ShipRaceInfo info = FindInfo(ship);
        if (info != null && info.HUD != null)
        {
            info.HUD.ShowCrashed = false;
        }
    }

    private void OnShipCameraPressed(ShipBehavior ship)
    {
        ShipRaceInfo info = FindInfo(ship);
        if (info == null || info.CameraManager == null || m_paused)
        {
            return;
        }

        info.CameraManager.GameplayCameraIndex = info.CameraManager.GameplayCameraIndex + 1;
        PlayerProfile.CameraIndex[info.PlayerIndex] = info.CameraManager.GameplayCameraIndex;
        PlayerProfile.Flush();
    }

    private void OnShipStartPressed(ShipBehavior ship)
    {
        if (FindInfo(ship) == null || (m_state != State.Countdown && m_state != State.Race))
        {
            return;
        }

        // Start again while paused works as continue.
        if (m_paused)
        {
            m_pauseMenu.OnContinuePressed();
            return;
        }

        m_paused = true;
        Time.timeScale = 0f;
        m_raceAudio.PauseAll();
        foreach (ShipRaceInfo info in m_ships)
        {
            ShipAudio shipAudio = info.Ship.GetComponentInChildren<ShipAudio>();
            if (shipAudio != null)
            {
                shipAudio.PauseEngineSounds();
            }
        }
        m_pauseMenu.Show = true;
        Button firstButton = m_pauseMenu.GetComponentInChildren<Button>();
        if (firstButton != null)
        {
            firstButton.Select();
        }
    }

    // Pause menu events
    private void Resume()
    {
        if (!m_paused)
        {
            return;
        }

        m_paused = false;
        Time.timeScale = 1f;
        m_raceAudio.ResumeAll();
        foreach (ShipRaceInfo info in m_ships)
        {
            ShipAudio shipAudio = info.Ship.GetComponentInChildren<ShipAudio>();
            if (shipAudio != null)
            {
                shipAudio.ResumeEngineSounds();
            }
        }
    }

    /// <summary>
    /// Starts the race over: everything built for it is destroyed and the init states run again.
    /// </summary>
    private void Restart()
    {
        Resume();
        CancelInvoke();
        m_raceAudio.OnRestartEnter();
        TrackManager.InvalidateModifiersTracking();
        TrackManager.CleanupModifiersTracking();
        Destroy(m_raceRoot.gameObject);
        m_ships.Clear();
        m_state = State.InitShips;
    }

    /// <summary>
    /// Marketing mode hides the HUDs (the cameras add their track-side view) and resumes the race.
    /// </summary>
    private void SetMarketingMode(bool enable)
    {
        Resume();
        for (int p = 0; p < PlayerNumber; ++p)
        {
            m_ships[p].HUD.Show = !enable;
        }
    }

    private void Exit(Action exitEvent)
    {
        Time.timeScale = 1f;
        m_raceAudio.StopAll();
        TrackManager.InvalidateModifiersTracking();
        TrackManager.CleanupModifiersTracking();
        if (exitEvent != null)
        {
            exitEvent();
        }
    }

    // State methods
    private void InitShips()
    {
        m_raceRoot = new GameObject("Race").transform;
        m_raceRoot.SetParent(transform, false);

        // Track object
        m_objectTracker = Instantiate(m_objectTrackerPrefab);
        m_objectTracker.TrackManager = TrackManager;
        m_objectTracker.transform.SetParent(m_raceRoot, false);

        // Players first, then CPUs; ShipIdx is the index in m_ships.
        int shipCount = PlayerNumber + CPUNumber;
        for (int i = 0; i < shipCount; ++i)
        {
            bool isPlayer = i < PlayerNumber;
            int definitionIndex = Mathf.Clamp(isPlayer ? PlayerShipDefinitionIndex[i] : UnityEngine.Random.Range(0, m_shipPrefabs.Length), 0, m_shipPrefabs.Length - 1);

            ShipBehavior ship = Instantiate(m_shipPrefabs[definitionIndex]);
            ship.transform.SetParent(m_raceRoot, false);
            ship.TrackManager = TrackManager;
            ship.ObjectTracker = m_objectTracker;
            ship.ShipIdx = i;
            ship.ShipDefinitionIndex = definitionIndex;
            ship.HueRatio = (float)i / shipCount;
            ship.ControllerType = isPlayer ? ShipBehavior.EShipControllerType.Player1 + i : ShipBehavior.EShipControllerType.AI_Easy + Mathf.Clamp(DifficultyIndex, 0, 2);
            ship.IsAudioEnabled = true;
            ship.StartLinePassed += OnShipPassedStartLine;
            ship.JustCrashed += OnShipJustCrashed;
            ship.JustRespawned += OnShipJustRespawned;
            ship.CameraPressed += OnShipCameraPressed;
            ship.StartPressed += OnShipStartPressed;
            // With an unlock lap of 1 the boost is available from the start.
            ship.IsBoostUnlocked = m_unlockBoostLap <= 1;
            ship.EnableProjector = true;
            ship.gameObject.name = isPlayer ? "Player" + (i + 1) : "CPU" + (i - PlayerNumber + 1);

            m_objectTracker.RegisterTrackingObject(ship);
            m_ships.Add(new ShipRaceInfo(ship, isPlayer ? i : -1));
        }

        m_finishedCount = 0;
        m_state = State.InitCameras;
    }

    private void InitCameras()
    {
        ShipBehavior[] ships = m_ships.ConvertAll(info => info.Ship).ToArray();
        for (int p = 0; p < PlayerNumber; ++p)
        {
            CameraManager cameraManager = Instantiate(m_cameraManagerPrefab);
            cameraManager.transform.SetParent(m_raceRoot, false);
            cameraManager.TrackManager = TrackManager;
            cameraManager.EnableMarketingMode = EnableMarketingMode;
            cameraManager.Ships = ships;
            cameraManager.CurrentShip = m_ships[p].Ship;
            cameraManager.CurrentCamera.rect = GetViewport(p);
            m_ships[p].CameraManager = cameraManager;
        }

        m_state = State.InitHUD;
    }

    private void InitHUD()
    {
        // HUD
        m_canvas = Instantiate(m_hudCanvasPrefab);
        m_canvas.transform.SetParent(m_raceRoot, false);
        for (int p = 0; p < PlayerNumber; ++p)
        {
            ShipRaceInfo info = m_ships[p];
            Rect viewport = GetViewport(p);
            ShipHUD hud = Instantiate(m_hudPrefab);
            hud.UnlockBoost(info.Ship.IsBoostUnlocked);
            hud.GameObjectOverlayManager.CameraManager = info.CameraManager;
            // Four cells per viewport: 640 x 360 for one player on 1280 x 720, as in the gym.
            hud.GridCellWidth = m_hudCanvasSize.x * viewport.width * 0.5f;
            hud.GridCellHeight = m_hudCanvasSize.y * viewport.height * 0.5f;
            hud.ShowRaceInfo = true;
            hud.ShowFinished = false;
            hud.ShowCountdown = true;
            hud.ShowCrashed = false;
            hud.transform.SetParent(m_canvas.transform, false);
            // The HUD covers its player's viewport.
            RectTransform rectTransform = hud.GetComponent<RectTransform>();
            rectTransform.anchorMin = viewport.min;
            rectTransform.anchorMax = viewport.max;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;

            // Must run after the HUD is parented to the canvas and its flags are set.
            hud.Init(LapNumber);

            // Labels over the other ships, keyed by ShipIdx in the overlay data.
            foreach (ShipRaceInfo other in m_ships)
            {
                if (other != info)
                {
                    hud.GameObjectOverlayManager.TrackedObjectsIndex[other.Ship.gameObject] = other.Ship.ShipIdx;
                }
            }

            info.Ship.ShipAnimator.EnergyAlarmUpdate += hud.UpdateEnergyAlarm;
            info.HUD = hud;
        }

        // Pause menu, over the HUDs; its buttons call its own handlers, which call back here.
        m_pauseMenu = Instantiate(m_pauseMenuPrefab);
        m_pauseMenu.transform.SetParent(m_canvas.transform, false);
        m_pauseMenu.EnableBackToEditor = FromEditor;
        m_pauseMenu.EnableSelectTrack = EnableTrackSelection;
        m_pauseMenu.EnableMarketingMode = EnableMarketingMode;
        m_pauseMenu.OnClose = Resume;
        m_pauseMenu.OnRestart = Restart;
        m_pauseMenu.OnExitToSelectTrack = () => Exit(OnExitToTrackSelection);
        m_pauseMenu.OnExitToEditor = () => Exit(OnExitToEditor);
        m_pauseMenu.OnExitToMainMenu = () => Exit(OnExitToMainMenu);
        m_pauseMenu.OnMarketingModeEnter = () => SetMarketingMode(true);
        m_pauseMenu.OnMarketingModeExit = () => SetMarketingMode(false);

        m_state = State.InitGame;
    }

    private void InitGame()
    {
        // Gameplay maps (categories 0 and 2 on, 3 off) as in the gym: a lone player takes every
        // joystick and drives with any device, in split screen each keeps the device it joined with.
        for (int p = 0; p < PlayerNumber; ++p)
        {
            Rewired.Player player = Rewired.ReInput.players.GetPlayer(p);
            if (PlayerNumber == 1)
            {
                foreach (Rewired.Joystick joystick in Rewired.ReInput.controllers.Joysticks)
                {
                    player.controllers.AddController<Rewired.Joystick>(joystick.id, true);
                }
            }

            foreach (Rewired.ControllerType type in new[] { Rewired.ControllerType.Keyboard, Rewired.ControllerType.Joystick })
            {
                bool enable = PlayerNumber == 1 || (type == Rewired.ControllerType.Joystick) == (player.controllers.joystickCount > 0);
                player.controllers.maps.SetMapsEnabled(enable, type, 0);
                player.controllers.maps.SetMapsEnabled(enable, type, 2);
                player.controllers.maps.SetMapsEnabled(false, type, 3);
            }
        }

        // Start grid: two columns, CPUs in front, players behind.
        for (int i = 0; i < m_ships.Count; ++i)
        {
            ShipBehavior ship = m_ships[i].Ship;
            int slot = i < PlayerNumber ? CPUNumber + i : i - PlayerNumber;
            Vector3 position = Vector3.zero;
            Vector3 tangent = Vector3.zero;
            Vector3 normal = Vector3.zero;
            TrackManager.FindTrackData(-1f - m_gridRowSpacing * (slot / 2), m_ships.Count > 1 ? 0.3f + 0.4f * (slot % 2) : 0.5f, ref position, ref tangent, ref normal);
            ship.transform.position = position + Vector3.up * ship.HoverHeight;
            ship.transform.LookAt(ship.transform.position + tangent, normal);
            ship.SetState(ShipBehavior.EShipState.Ready);
        }

        m_stateTimer = 0f;
        m_countdownNumber = m_countdownStart + 1;
        m_state = State.Countdown;
    }
}
