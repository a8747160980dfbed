using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the tests: a fresh engine world and an empty save root for each test.
/// </summary>
public abstract class EngineFixture : IDisposable
{
    protected readonly string DataPath;

    /// <summary>Exceptions, errors and failed asserts logged during the test.</summary>
    protected readonly List<string> Problems = new List<string>();

    protected EngineFixture()
    {
        EngineLoop.Reset();
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.SetPersistentDataPath(DataPath);
        Application.logMessageReceived += OnLog;
    }

    protected void AssertNoProblems()
    {
        Assert.True(Problems.Count == 0, string.Join("\n", Problems));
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
        Application.logMessageReceived -= OnLog;
        EngineLoop.Reset();
        Directory.Delete(DataPath, true);
    }
}
