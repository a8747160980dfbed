/*
 * Keeps a player's camera choices and per-race best lap, best race time and top speed, and moves
 * them to and from a PlayerProfileSaveData. SubmitRaceRecords merges a finished race into the
 * in-memory dictionary. BuildSaveData hands that dictionary and the camera array to the save data,
 * and SetFromSaveData replaces both on load. Instantiate builds the profile on a new GameObject
 * and is the one place the flush callback is attached, so Flush only reaches a handler on profiles
 * made that way.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerProfile : SaveDataContainer<PlayerProfile.PlayerProfileSaveData>
{
    #region Data Format
    [System.Serializable]
    public class PlayerProfileSaveData : SaveableObject
    {
        /// <summary>
        /// Keyed by race name; after BuildSaveData it is the same dictionary object the profile
        /// works on.
        /// </summary>
        public Dictionary<string, SRaceRecords> RaceRecords = new Dictionary<string, SRaceRecords>();
        public override int GetCurrentVersionNumber() { return 0; }
        public int[] CameraIndex { get; set; }        
    }
    #endregion

    [System.Serializable]
    public struct SRaceRecords
    {
        public SRaceRecords(float bestLapTime, float bestRaceTime, int maxSpeed)
        {
            BestLapTime = bestLapTime;
            BestRaceTime = bestRaceTime;
            MaxSpeed = maxSpeed;
        }

        public float BestLapTime
        {
            get; set;
        }

        public float BestRaceTime
        {
            get; set;
        }

        public int MaxSpeed
        {
            get; set;
        }
    }

    public delegate void PlayerProfileEvent();
    private event PlayerProfileEvent OnFlush;

    [SerializeField]
    private int[] m_cameraIndex = new int[4];

    private Dictionary<string, SRaceRecords> m_savedRaceRecords = new Dictionary<string, SRaceRecords>();
    /// <summary>
    /// Working copy of one race's record. As a struct it is a value copy, so changes reach the
    /// dictionary only through the write-back at the end of SubmitRaceRecords.
    /// </summary>
    private SRaceRecords m_unsavedRaceRecords = new SRaceRecords();

    /// <summary>
    /// Make sure your array has at least max player number entries
    /// </summary>
    public int[] CameraIndex
    {
        get { return m_cameraIndex; }
        set { m_cameraIndex = value; }
    }

    public override int GetFileCompatibilityVersion() { return 0; }

    #region SaveDataContainer<PlayerProfileSaveData>
    public override void BuildSaveData(ref PlayerProfileSaveData saveData)
    {
        // Assigns references, so the save data shares the live array and dictionary rather than
        // holding snapshots.
        saveData.CameraIndex = m_cameraIndex;
        saveData.RaceRecords = m_savedRaceRecords;
    }

    public override void SetFromSaveData(PlayerProfileSaveData saveData)
    {
        if (saveData != null)
        {
            m_cameraIndex = saveData.CameraIndex;
            m_savedRaceRecords = saveData.RaceRecords;
            m_unsavedRaceRecords = new SRaceRecords();
        }
        else
        {
            // No save data: fall back to four camera slots at zero and no race records.
            m_cameraIndex = new int[4];
            m_savedRaceRecords = new Dictionary<string, SRaceRecords>();
            m_unsavedRaceRecords = new SRaceRecords();
        }
    }
    #endregion

    public void Flush()
    {
        if (OnFlush != null)
        {
            OnFlush();
        }
        else
        {
            Debug.LogWarning("Warning: Player profile flush callback is not set.");
        }
    }

    /// <summary>
    /// Merges one race result into the stored record for raceName and returns the merged record,
    /// and the ref flags report which values beat the old record. Example: stored lap 62.5, race
    /// 190, speed 410, then a submit of 60, 195, 400 gives newBestLap true with lap 60, newBestRace
    /// false keeping 190, and newMaxSpeed false keeping 410.
    /// </summary>
    public SRaceRecords SubmitRaceRecords(string raceName, float bestLapTime, float bestRaceTime, int maxSpeed, ref bool newBestLap, ref bool newBestRace, ref bool newMaxSpeed)
    {
        if (raceName != null && m_savedRaceRecords.ContainsKey(raceName))
        {
            m_unsavedRaceRecords = m_savedRaceRecords[raceName];
        }
        else if (raceName != null)
        {
            m_unsavedRaceRecords = new SRaceRecords();
        }

        newBestLap = true;
        newBestRace = true;
        newMaxSpeed = true;

        // A MaxSpeed of zero marks an empty record, so a first result, or one stored with a top
        // speed of zero, is taken as is with all three flags left true.
        if (m_unsavedRaceRecords.MaxSpeed > 0)
        {
            newBestLap = (bestLapTime < m_unsavedRaceRecords.BestLapTime);
            m_unsavedRaceRecords.BestLapTime = Mathf.Min(m_unsavedRaceRecords.BestLapTime, bestLapTime);

            newBestRace = (bestRaceTime < m_unsavedRaceRecords.BestRaceTime);
            m_unsavedRaceRecords.BestRaceTime = Mathf.Min(m_unsavedRaceRecords.BestRaceTime, bestRaceTime);

            newMaxSpeed = (maxSpeed > m_unsavedRaceRecords.MaxSpeed);
            m_unsavedRaceRecords.MaxSpeed = Mathf.Max(m_unsavedRaceRecords.MaxSpeed, maxSpeed);
        }
        else
        {
            m_unsavedRaceRecords.BestLapTime = bestLapTime;
            m_unsavedRaceRecords.BestRaceTime = bestRaceTime;
            m_unsavedRaceRecords.MaxSpeed = maxSpeed;
        }

        // With a null raceName nothing is stored, and the comparison above ran against the record
        // left by the previous call.
        if (raceName != null)
        {
            m_savedRaceRecords[raceName] = m_unsavedRaceRecords;
        }

        return m_unsavedRaceRecords;
    }

    public static PlayerProfile Instantiate(PlayerProfileEvent onFlushCallback, int defaultCameraIndex = 0)
    {
        GameObject go = new GameObject();
        go.name = "PlayerProfile";
        go.AddComponent<PlayerProfile>();
        PlayerProfile profile = go.GetComponent<PlayerProfile>();
        for (int i = 0; i < profile.CameraIndex.Length; ++i)
        {
            profile.CameraIndex[i] = defaultCameraIndex;
        }

        if (onFlushCallback != null)
        {
            profile.OnFlush += onFlushCallback;
        }

        return profile;
    }
}
