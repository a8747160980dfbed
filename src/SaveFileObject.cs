using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// One kind of save file: a folder under the persistent data path, a file extension, and the
/// extension of the same files when bundled. A file is one binary stream: the file version, then
/// the data of each registered container in registration order.
/// </summary>
public class SaveFileObject
{
    public enum EResultCode
    {
        Success,
        Error_FileNotFound,
        Error_InvalidPath,
        Error_UnauthorizedAccess,
        Error_FileCorrupted
    }

    private string m_saveFolder;
    private string m_saveFileExtension;
    private string m_bundledFileExtension;
    private int m_version;
    private List<ISaveDataContainer> m_serializables = new List<ISaveDataContainer>();

    public SaveFileObject(string saveFolder, string saveFileExtension, string bundledFileExtension)
    {
        m_saveFolder = saveFolder;
        m_saveFileExtension = saveFileExtension;
        m_bundledFileExtension = bundledFileExtension;
    }

    /// <summary>
    /// Version written at the head of the next saved file.
    /// </summary>
    public int Version
    {
        set { m_version = value; }
    }

    /// <summary>
    /// Full path of the save folder, ending with a separator.
    /// </summary>
    public string SaveFolderFullPath
    {
        get { return Path.Combine(Application.persistentDataPath, m_saveFolder) + Path.DirectorySeparatorChar; }
    }

    public string SaveFileExtension
    {
        get { return m_saveFileExtension; }
    }

    public string BundledFileExtension
    {
        get { return m_bundledFileExtension; }
    }

    public void RegisterSerializable(ISaveDataContainer serializable)
    {
        m_serializables.Add(serializable);
    }

    public void ClearSerializables()
    {
        m_serializables.Clear();
    }

    public bool FileExists(string fileName)
    {
        return File.Exists(GetFilePath(fileName));
    }

    /// <summary>
    /// Full paths of the save files in the folder; none when the folder doesn't exist.
    /// </summary>
    public string[] ListSaveFiles()
    {
        if (!Directory.Exists(SaveFolderFullPath))
        {
            return new string[0];
        }
        return Directory.GetFiles(SaveFolderFullPath, "*." + m_saveFileExtension);
    }

    public EResultCode Save(string fileName)
    {
        try
        {
            Directory.CreateDirectory(SaveFolderFullPath);
            using (FileStream stream = File.Create(GetFilePath(fileName)))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, m_version);
                foreach (ISaveDataContainer serializable in m_serializables)
                {
                    serializable.Serialize(bf, stream);
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            return EResultCode.Error_UnauthorizedAccess;
        }
        catch (Exception e) when (e is IOException || e is ArgumentException || e is NotSupportedException)
        {
            return EResultCode.Error_InvalidPath;
        }
        return EResultCode.Success;
    }

    public EResultCode Load(string fileName)
    {
        try
        {
            using (FileStream stream = File.OpenRead(GetFilePath(fileName)))
            {
                return Read(stream);
            }
        }
        catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
        {
            return EResultCode.Error_FileNotFound;
        }
        catch (UnauthorizedAccessException)
        {
            return EResultCode.Error_UnauthorizedAccess;
        }
        catch (Exception e) when (e is IOException || e is ArgumentException || e is NotSupportedException)
        {
            return EResultCode.Error_InvalidPath;
        }
    }

    /// <summary>
    /// Loads a file stored as a bundled asset (fileName is the asset's name).
    /// </summary>
    public EResultCode LoadBundled(string fileName, AssetBundle bundle)
    {
        TextAsset asset = bundle.LoadAsset<TextAsset>(fileName);
        if (asset == null)
        {
            return EResultCode.Error_FileNotFound;
        }
        using (MemoryStream stream = new MemoryStream(asset.bytes))
        {
            return Read(stream);
        }
    }

    private EResultCode Read(Stream stream)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            int version = (int)bf.Deserialize(stream);
            foreach (ISaveDataContainer serializable in m_serializables)
            {
                serializable.Deserialize(bf, stream, version);
            }
        }
        catch (Exception e) when (e is SerializationException || e is EndOfStreamException || e is InvalidCastException)
        {
            return EResultCode.Error_FileCorrupted;
        }
        return EResultCode.Success;
    }

    private string GetFilePath(string fileName)
    {
        return SaveFolderFullPath + fileName + "." + m_saveFileExtension;
    }
}
