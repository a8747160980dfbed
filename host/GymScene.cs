using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The practice gym scene: the GymDirector with its prefabs (ship 0, tracker, camera manager, HUD,
/// canvas) and the scene's TrackManager; the track CrazyLoops1 comes from the default-tracks bundle.
/// </summary>
public static class GymScene
{
    public static GymDirector Build()
    {
        TrackManager trackManager = TrackPrefabs.CreateTrackManager();
        GymDirector director = new GameObject("GymDirector").AddComponent<GymDirector>();
        Fields.Set(director, "m_shipBehaviorPrefab", ShipPrefabs.CreateShipPrefab(0));
        Fields.Set(director, "m_objectTrackerPrefab", ShipPrefabs.CreateTrackerPrefab());
        Fields.Set(director, "m_cameraManagerPrefab", ShipPrefabs.CreateCameraManagerPrefab());
        Fields.Set(director, "m_hudPrefab", ShipPrefabs.CreateHUDPrefab());
        Fields.Set(director, "m_hudCanvasPrefab", ShipPrefabs.CreateCanvasPrefab());
        Fields.Set(director, "m_trackManager", trackManager);
        Fields.Set(director, "m_defaultTracksBundleName", TrackPrefabs.DefaultTracksBundleName);
        Fields.Set(director, "m_trackName", "CrazyLoops1");
        Scenes.State = () => State(director);
        return director;
    }

    /// <summary>
    /// The ship's state for the screen: state, speed, lap count, energy, boost, wrong way,
    /// position, and the lap times the director recorded (the gym's HUD shows only the last
    /// relative time).
    /// </summary>
    private static string State(GymDirector director)
    {
        ShipBehavior ship = director != null ? (ShipBehavior)Fields.Get(director, "m_ship") : null;
        if (ship == null)
        {
            return "ship: not yet";
        }
        string state = System.Enum.GetValues(typeof(ShipBehavior.EShipState)).Cast<ShipBehavior.EShipState>().Where(s => ship.IsState(s)).Select(s => s.ToString()).FirstOrDefault() ?? "-";
        Vector3 p = ship.transform.position;
        string line = string.Format(CultureInfo.InvariantCulture, "ship {0}: {1} | speed {2} | lap {3} | energy {4:0.00} | boost {5} | wrong way {6} | pos ({7:0.0}, {8:0.0}, {9:0.0})",
            ship.name, state, ship.DisplaySpeed, ship.LapCount, ship.Energy, ship.IsBoostUnlocked ? "unlocked" : "locked", ship.WrongWay ? "yes" : "no", p.x, p.y, p.z);
        object info = Fields.Get(director, "m_shipRaceInfo");
        List<float> laps = info != null ? (List<float>)Fields.Get(info, "LapTimes") : null;
        if (laps != null && laps.Count > 0)
        {
            line += " | laps " + string.Join(" ", laps.Select(t => t.ToString("0.00", CultureInfo.InvariantCulture))) + " (best " + laps.Min().ToString("0.00", CultureInfo.InvariantCulture) + ")";
        }
        return line;
    }
}
