using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The practice gym as the host builds it (GymDirector, ship 0, CrazyLoops1 from the default-tracks
/// bundle), driven with the host's typed commands; the steering is computed here from the track.
/// </summary>
public class GymTests : EngineFixture
{
    private readonly GymDirector m_director;
    private readonly ShipBehavior m_ship;
    private readonly TrackManager m_track;
    private readonly GameObjectTracker m_tracker;

    public GymTests()
    {
        Debug.EchoToConsole = false;
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        InputSetup.Configure(0);
        // The game's spark pool is static: emitters of the previous test's scene are gone.
        ShipAnimator.ClearCollisionSparksPool();
        m_director = GymScene.Build();
        // One init state a frame (track, player, camera, HUD, game), then play.
        EngineLoop.Step(6);
        m_ship = (ShipBehavior)Fields.Get(m_director, "m_ship");
        m_track = (TrackManager)Fields.Get(m_director, "m_trackManager");
        m_tracker = (GameObjectTracker)Fields.Get(m_director, "m_objectTracker");
    }

    public override void Dispose()
    {
        Debug.EchoToConsole = true;
        base.Dispose();
    }

    [Fact]
    public void DrivingALapCountsItWithItsTime()
    {
        Assert.True(m_ship.IsState(ShipBehavior.EShipState.Racing));
        Assert.Equal("0", Hud("Speed"));
        Assert.Equal("1", Hud("Lap"));

        Run("hold Accelerate", "wait 60");
        int speed = int.Parse(Hud("Speed"));
        Run("wait 60");
        Assert.InRange(speed, 1, int.Parse(Hud("Speed")) - 1);
        Assert.Equal(1, m_ship.LapCount);

        DriveUntil(() => m_ship.LapCount == 2, 0.5f, 15f, 6000);
        List<float> laps = LapTimes();
        Assert.Single(laps);
        // The lap ran from the start of play (frame 6) to the second crossing of the line.
        float played = (EngineLoop.FrameCount - 5) * EngineLoop.DeltaTime;
        Assert.InRange(laps[0], played - 0.2f, played + 0.01f);
        Assert.Equal(Utils.TextHelper.FormatTime(laps[0], "h ", "' ", "\"", "---"), Hud("BestLap"));
        Assert.Equal("2", Hud("Lap"));
        Assert.StartsWith("0.", Hud("LapTime"));
        AssertNoProblems();
    }

    [Fact]
    public void HittingTheWallCostsEnergyUntilTheShipCrashesAndRespawnBringsItBack()
    {
        Run("hold Accelerate", "wait 120");
        // Steer for a point beyond the right edge: the ship hits the wall, then keeps pressing it.
        DriveUntil(() => m_ship.Energy < 1f, 2f, 10f, 600);
        float energy = m_ship.Energy;
        Assert.InRange(energy, 0f, 0.99f);
        Assert.Null(Hud("Crashed"));

        DriveUntil(() => m_ship.IsState(ShipBehavior.EShipState.Crashed), 2f, 10f, 3000);
        Assert.Equal("CRASHED - RESPAWN TO GO ON", Hud("Crashed"));
        Assert.Equal("0", Hud("Speed"));

        Run("axis Turn 0", "press Respawn");
        Assert.True(m_ship.IsState(ShipBehavior.EShipState.Racing));
        Assert.Equal(0.5f, m_ship.Energy);
        Assert.Null(Hud("Crashed"));
        Run("wait 2");
        Assert.InRange(TrackData().TransversalRatio, 0.45f, 0.55f);
        Run("wait 60");
        Assert.NotEqual("0", Hud("Speed"));
        AssertNoProblems();
    }

    [Fact]
    public void BoostIsLockedUntilTheSetLapThenSpendsEnergyForSpeed()
    {
        Run("hold Accelerate", "wait 120", "press Boost", "wait 30");
        Assert.False(m_ship.IsBoostUnlocked);
        Assert.False(m_ship.IsBoosting);
        Assert.Equal(1f, m_ship.Energy);
        Assert.Equal(1, m_ship.LapCount);

        // Straight to the end of the lap: a jump is a placement, not a line crossing.
        PlaceShip(m_track.TrackLength - 40f);
        DriveUntil(() => m_ship.LapCount == 2, 0.5f, 15f, 600);
        Assert.True(m_ship.IsBoostUnlocked);
        Assert.Equal("BOOST UNLOCKED", Hud("BoostUnlocked"));

        int speed = m_ship.DisplaySpeed;
        Run("press Boost");
        Assert.True(m_ship.IsBoosting);
        DriveUntil(() => !m_ship.IsBoosting, 0.5f, 15f, 200);
        Assert.InRange(m_ship.Energy, 0.8f, 0.9f);
        Assert.True(m_ship.DisplaySpeed > speed);
        Assert.Null(Hud("BoostUnlocked"));
        AssertNoProblems();
    }

    [Fact]
    public void GoingTheWrongWayShowsTheSignAndCrossingBackTakesTheLapOff()
    {
        Run("hold Accelerate", "wait 90");
        Assert.Equal(1, m_ship.LapCount);
        Assert.Null(Hud("WrongWay"));

        Run("release Accelerate", "hold Brake", "axis Turn 1");
        DriveUntil(() => m_ship.WrongWay, -1f, 0f, 600);
        Assert.Equal("WRONG WAY", Hud("WrongWay"));

        Run("release Brake", "hold Accelerate");
        DriveUntil(() => m_ship.LapCount == 0, 0.5f, -15f, 600);
        Assert.Equal("WRONG WAY", Hud("WrongWay"));

        // Forward again: the sign goes, and the next crossing gives the lap back but records no time.
        Run("release Accelerate", "hold Brake", "axis Turn 1");
        DriveUntil(() => !m_ship.WrongWay, -1f, 0f, 600);
        Assert.Null(Hud("WrongWay"));
        Run("release Brake", "hold Accelerate");
        DriveUntil(() => m_ship.LapCount == 1, 0.5f, 15f, 600);
        Assert.Empty(LapTimes());
        AssertNoProblems();
    }

    [Fact]
    public void GrazingTheWallThenSteeringAwayLeavesItWithoutFurtherDrain()
    {
        PlaceShip(100f);
        Run("hold Accelerate", "wait 90");
        DriveUntil(() => m_ship.Energy < 1f, 0.93f, 30f, 600);
        float energy = m_ship.Energy;
        // Bounced off: back to the middle, the ship no longer rubs along the wall.
        DriveUntil(() => TrackData().TransversalRatio < 0.7f, 0.5f, 20f, 60);
        Assert.InRange(m_ship.Energy, energy - 0.02f, energy);
        AssertNoProblems();
    }

    [Fact]
    public void EffectSoundsGoWhenPlayedAndTheDriftSoundStopsWhilePaused()
    {
        ShipAudio audio = m_ship.GetComponentInChildren<ShipAudio>();
        AudioClip hit = new AudioClip { name = "Hit", length = 0.5f };
        AudioClip drift = new AudioClip { name = "Drift", length = 1f };
        Fields.Set(audio, "m_borderCollisionClip", hit);
        Fields.Set(audio, "m_driftClip", drift);

        // Each wall hit plays the hit clip on a source of its own, gone once the clip has played.
        Run("hold Accelerate", "wait 120");
        DriveUntil(() => m_ship.Energy < 1f, 2f, 10f, 600);
        Assert.Contains(audio.GetComponents<AudioSource>(), source => source.clip == hit);
        DriveUntil(() => TrackData().TransversalRatio < 0.6f, 0.5f, 20f, 120);
        Run("wait 60");
        Assert.All(audio.GetComponents<AudioSource>(), source => Assert.True(source.clip != hit || source.isPlaying));

        // A drift that ends while the sounds are paused (as the pause menu does) stays silent on resume.
        Run("axis Turn 1");
        DriveUntil(() => Array.Exists(audio.GetComponents<AudioSource>(), source => source.clip == drift && source.isPlaying), -1f, 0f, 300);
        audio.PauseEngineSounds();
        Run("axis Turn 0");
        DriveUntil(() => !m_ship.ShipAnimator.IsDrifting, -1f, 0f, 300);
        Run("wait 2");
        audio.ResumeEngineSounds();
        Run("wait 1");
        Assert.DoesNotContain(audio.GetComponents<AudioSource>(), source => source.clip == drift && source.isPlaying);
        AssertNoProblems();
    }

    [Fact]
    public void AShipAnimatorWithoutSmokeRuns()
    {
        ShipAnimator prefab = (ShipAnimator)Fields.Get(m_ship, "m_animatorPrefab");
        Fields.Set(prefab, "m_smokeParticleSystemPrefab", null);
        UnityEngine.Object.Instantiate(prefab);
        Run("wait 2");
        AssertNoProblems();
    }

    // -------------------------------------------------------------

    /// <summary>
    /// Steers every 5 frames for the track point `ahead` along the track at the transversal
    /// ratio; ratio -1 only waits (the turn axis as it is) until done.
    /// </summary>
    private void DriveUntil(Func<bool> done, float ratio, float ahead, int maxFrames)
    {
        for (int frames = 0; !done(); frames += 5)
        {
            Assert.True(frames < maxFrames, "not done after " + maxFrames + " frames: " + Scenes.State());
            if (ratio < 0f)
            {
                Run("wait 5");
                continue;
            }
            Vector3 point = Vector3.zero;
            Vector3 direction = Vector3.zero;
            Vector3 normal = Vector3.zero;
            m_track.FindTrackData(TrackData().Distance + ahead, ratio, ref point, ref direction, ref normal);
            Transform ship = m_ship.transform;
            float angle = Utils.VectorHelper.SignedAngle(ship.forward, Vector3.ProjectOnPlane(point - ship.position, ship.up), ship.up);
            Run("axis Turn " + Mathf.Clamp(angle / 15f, -1f, 1f).ToString(CultureInfo.InvariantCulture), "wait 4");
        }
    }

    private void PlaceShip(float distance)
    {
        Vector3 point = Vector3.zero;
        Vector3 direction = Vector3.zero;
        Vector3 normal = Vector3.zero;
        m_track.FindTrackData(distance, 0.5f, ref point, ref direction, ref normal);
        m_ship.transform.position = point + normal * m_ship.HoverHeight;
        m_ship.transform.LookAt(m_ship.transform.position + direction, normal);
        Run("wait 2");
    }

    private TrackProceduralData.TrackData TrackData()
    {
        TrackProceduralData.TrackData data;
        Assert.True(m_tracker.GetTrackingData(m_ship.gameObject, out data));
        return data;
    }

    private List<float> LapTimes()
    {
        return (List<float>)Fields.Get(Fields.Get(m_director, "m_shipRaceInfo"), "LapTimes");
    }

    private static Text Text(string name)
    {
        GameObject found = GameObject.Find(name);
        Assert.NotNull(found);
        return found.GetComponent<Text>();
    }

    /// <summary>The text of the named HUD text when it shows, else null.</summary>
    private static string Hud(string name)
    {
        GameObject found = GameObject.Find(name);
        Text text = found != null ? found.GetComponent<Text>() : null;
        return text != null && text.IsActive() ? text.text : null;
    }
}
