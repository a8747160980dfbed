/*
 * Tests save-and-load round trips: a player profile written under DataPath/Profile and read back,
 * the error codes for a missing or damaged profile file, and a quadratic spline saved through a
 * SaveFileObject and loaded into a new component. Each test builds its state, saves, changes or
 * replaces that state, loads, then compares the values. The profile tests share
 * StartProfileManager, which sets private fields before one engine step.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests : EngineFixture
{
    private PlayerProfileManager StartProfileManager()
    {
        PlayerProfileManager manager = new GameObject("PlayerProfileManager").AddComponent<PlayerProfileManager>();
        Fields.Set(manager, "m_playerProfileName", "Pilot");
        Fields.Set(manager, "m_defaultCameraIndex", 1);
        // The fields are set before the single engine step, so the step sees them; the name
        // "Pilot" gives the file Pilot.sav checked below.
        EngineLoop.Step();
        return manager;
    }

    [Fact]
    public void ProfileSurvivesSaveAndLoad()
    {
        PlayerProfileManager manager = StartProfileManager();
        PlayerProfile profile = manager.PlayerProfile;
        // With a default camera index of 1, all four slots start at 1.
        Assert.Equal(new[] { 1, 1, 1, 1 }, profile.CameraIndex);
        profile.CameraIndex[2] = 3;
        bool lap = false, race = false, speed = false;
        profile.SubmitRaceRecords("Oval", 41.5f, 130f, 512, ref lap, ref race, ref speed);
        profile.Flush();
        Assert.True(File.Exists(Path.Combine(DataPath, "Profile", "Pilot.sav")));

        // These changes come after Flush, so loading must drop them and bring back slot 2 as 3
        // with the first records.
        profile.CameraIndex[2] = 0;
        profile.SubmitRaceRecords("Oval", 50f, 150f, 400, ref lap, ref race, ref speed);
        Assert.Equal(SaveFileObject.EResultCode.Success, manager.LoadPlayerProfile());

        Assert.Equal(new[] { 1, 1, 3, 1 }, profile.CameraIndex);
        // After the load the bests are 41.5, 130 and 512 again; this worse run (60, 200, 100)
        // beats none of them, so no flag is set.
        PlayerProfile.SRaceRecords records = profile.SubmitRaceRecords("Oval", 60f, 200f, 100, ref lap, ref race, ref speed);
        Assert.Equal(41.5f, records.BestLapTime);
        Assert.Equal(130f, records.BestRaceTime);
        Assert.Equal(512, records.MaxSpeed);
        Assert.False(lap || race || speed);
    }

    [Fact]
    public void LoadingAMissingOrDamagedProfileAnswersItsError()
    {
        PlayerProfileManager manager = StartProfileManager();
        Assert.Equal(SaveFileObject.EResultCode.Error_FileNotFound, manager.LoadPlayerProfile());

        Directory.CreateDirectory(Path.Combine(DataPath, "Profile"));
        // Once a file exists, the result changes from not found to corrupted.
        File.WriteAllBytes(Path.Combine(DataPath, "Profile", "Pilot.sav"), new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 });
        Assert.Equal(SaveFileObject.EResultCode.Error_FileCorrupted, manager.LoadPlayerProfile());
    }

    [Fact]
    public void SplineSurvivesSaveAndLoad()
    {
        QuadraticBezier spline = new GameObject("Spline").AddComponent<QuadraticBezier>();
        spline.SetInitialCurve(new[] { new Vector3(0, 0, 0), new Vector3(50, 0, 0), new Vector3(100, 0, 50) });
        spline.AppendCurve(new[] { new Vector3(100, 5, 100), new Vector3(0, 10, 100) }, Vector3.right, 0.5f, 20f);
        spline.SetNormal(0, new Vector3(0, 1, 1).normalized);
        spline.SetWidth(1, 24f);
        spline.Loop = true;

        SaveFileObject file = new SaveFileObject("Tracks", "trk", "bytes");
        file.RegisterSerializable(spline);
        Assert.Equal(SaveFileObject.EResultCode.Success, file.Save("Loop"));

        QuadraticBezier loaded = new GameObject("Loaded").AddComponent<QuadraticBezier>();
        // The registered objects are replaced so the load fills only the new component.
        file.ClearSerializables();
        file.RegisterSerializable(loaded);
        Assert.Equal(SaveFileObject.EResultCode.Success, file.Load("Loop"));

        Assert.True(loaded.Loop);
        Assert.Equal(spline.ControlPointCount, loaded.ControlPointCount);
        for (int i = 0; i < spline.ControlPointCount; ++i)
        {
            Assert.Equal(spline.GetControlPoint(i), loaded.GetControlPoint(i));
        }
        Assert.Equal(spline.GetNormal(0), loaded.GetNormal(0));
        Assert.Equal(24f, loaded.GetWidth(1));
        Assert.Equal(new[] { Path.Combine(DataPath, "Tracks", "Loop.trk") }, file.ListSaveFiles());
    }
}
