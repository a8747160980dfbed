using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// A component that writes its state to a save file as one SaveableObject of type T, and reads it
/// back. Subclasses fill and apply the data; this class does the formatting.
/// </summary>
public abstract class SaveDataContainer<T> : MonoBehaviour, ISaveDataContainer where T : SaveableObject, new()
{
    /// <summary>
    /// Oldest file version that holds data for this container. Older files get
    /// SetFromSaveData(null).
    /// </summary>
    public abstract int GetFileCompatibilityVersion();

    public abstract void BuildSaveData(ref T saveData);

    /// <summary>
    /// Applies loaded data; null means the file holds no data for this container.
    /// </summary>
    public abstract void SetFromSaveData(T saveData);

    public void Serialize(BinaryFormatter bf, Stream stream)
    {
        T saveData = new T();
        BuildSaveData(ref saveData);
        bf.Serialize(stream, saveData);
    }

    public void Deserialize(BinaryFormatter bf, Stream stream, int fileVersion)
    {
        if (fileVersion >= GetFileCompatibilityVersion())
        {
            SetFromSaveData((T)bf.Deserialize(stream));
        }
        else
        {
            SetFromSaveData(null);
        }
    }
}
