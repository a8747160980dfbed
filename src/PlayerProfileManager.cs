/*
 * Owns the player's profile object and saves or loads it through one SaveFileObject under the
 * configured profile name. Start creates the profile with SavePlayerProfile as its flush callback,
 * so a Flush on the profile writes it to disk. Loading and saving both need that profile to exist
 * first.
 */
using UnityEngine;

public class PlayerProfileManager : MonoBehaviour
{
    [SerializeField]
    private string m_playerProfileName;

    [SerializeField]
    private int m_defaultCameraIndex;

    private PlayerProfile m_playerProfile;
    public PlayerProfile PlayerProfile
    {
        get { return m_playerProfile; }
    }

    SaveFileObject m_playerProfileSaveFile = new SaveFileObject("Profile", "sav", string.Empty);

    void Start()
    {
        m_playerProfile = global::PlayerProfile.Instantiate(SavePlayerProfile, m_defaultCameraIndex);
        m_playerProfile.transform.parent = transform;
    }

    public void SavePlayerProfile()
    {
        // The profile is registered only for the length of one call and cleared right after, so
        // the file object holds no registration between saves and loads.
        m_playerProfileSaveFile.RegisterSerializable(m_playerProfile);
        SaveFileObject.EResultCode error = m_playerProfileSaveFile.Save(m_playerProfileName);
        m_playerProfileSaveFile.ClearSerializables();
        if (error != SaveFileObject.EResultCode.Success)
        {
            HandleError(error);
        }
        else
        {
            Debug.Log("Player profile saved.");
        }
    }

    public SaveFileObject.EResultCode LoadPlayerProfile()
    {
        m_playerProfileSaveFile.RegisterSerializable(m_playerProfile);
        SaveFileObject.EResultCode error = m_playerProfileSaveFile.Load(m_playerProfileName);
        m_playerProfileSaveFile.ClearSerializables();
        // Returns the result code without logging it, leaving the caller to react, for example by
        // saving a new file when none was found.
        return error;
    }

    private void HandleError(SaveFileObject.EResultCode errorCode)
    {
        string errorStr = "An unknown error occurred while saving. Your profile could not be saved or may have been corrupted.";
        // Folder path, name and extension are joined with no separator added between folder and
        // name; codes other than the three handled below keep the generic message.
        string fullPath = m_playerProfileSaveFile.SaveFolderFullPath + m_playerProfileName + "." + m_playerProfileSaveFile.SaveFileExtension;
        switch (errorCode)
        {
            case SaveFileObject.EResultCode.Error_FileNotFound:
            case SaveFileObject.EResultCode.Error_InvalidPath:
                {
                    errorStr = string.Format("The file path could not be found: {0}", fullPath);
                    break;
                }
            case SaveFileObject.EResultCode.Error_UnauthorizedAccess:
                {
                    errorStr = string.Format("Could not save due to unauthorized access to the path {0}", fullPath);
                    break;
                }
        }

        Debug.Log(errorStr);
    }
}
