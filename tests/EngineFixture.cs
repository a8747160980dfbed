using System;
using System.Collections.Generic;
using System.IO;
using Rewired;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Base of the tests: a fresh engine world and an empty save root for each test.
/// </summary>
public abstract class EngineFixture : IDisposable
{
    protected readonly string DataPath;

    /// <summary>Exceptions, errors and failed asserts logged during the test.</summary>
    protected readonly List<string> Problems = new List<string>();

    private readonly StringWriter m_output = new StringWriter();

    protected EngineFixture()
    {
        EngineLoop.Reset();
        // The same random draws every run (CPU ships, AI, props).
        UnityEngine.Random.InitState(1);
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.SetPersistentDataPath(DataPath);
        Application.logMessageReceived += OnLog;
    }

    /// <summary>Runs the start's typed commands, as a player types them; none may be refused.</summary>
    protected void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            int start = m_output.GetStringBuilder().Length;
            Assert.True(HostConsole.Execute(line, m_output));
            Assert.DoesNotContain("bad command", m_output.ToString().Substring(start));
        }
    }

    /// <summary>What the `screen` command prints now.</summary>
    protected string Screen()
    {
        m_output.GetStringBuilder().Clear();
        Run("screen");
        return m_output.ToString();
    }

    protected void AssertNoProblems()
    {
        Assert.True(Problems.Count == 0, string.Join("\n", Problems));
    }

    /// <summary>
    /// The turn axis of a player's joystick set towards the track centre a little ahead; the
    /// respawn button tapped while crashed.
    /// </summary>
    protected static void Steer(GameObjectTracker tracker, ShipBehavior ship, int joystick)
    {
        InputDevices.SetButton(ControllerType.Joystick, joystick, RewiredActions.Respawn, ship.IsState(ShipBehavior.EShipState.Crashed) && EngineLoop.FrameCount % 2 == 0);
        TrackProceduralData.TrackData target;
        if (!ship.Finished && tracker.GetOffsetTrackingData(ship.gameObject, 10, 0.5f, out target))
        {
            float angle = VectorHelper.SignedAngle(ship.transform.forward, target.TrackProjection - ship.transform.position, ship.transform.up);
            InputDevices.SetAxis(ControllerType.Joystick, joystick, RewiredActions.Turn, Mathf.Clamp(angle / 15f, -1f, 1f));
        }
    }

    private void OnLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
        {
            Problems.Add(type + ": " + message + "\n" + stackTrace);
        }
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        Application.logMessageReceived -= OnLog;
        Directory.Delete(DataPath, true);
    }
}
