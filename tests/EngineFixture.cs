using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of the tests: a fresh engine world and an empty save root for each test.
/// </summary>
public abstract class EngineFixture : IDisposable
{
    protected readonly string DataPath;

    protected EngineFixture()
    {
        EngineLoop.Reset();
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.SetPersistentDataPath(DataPath);
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        Directory.Delete(DataPath, true);
    }
}
