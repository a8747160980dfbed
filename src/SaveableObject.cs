using System;

/// <summary>
/// Base of every object written to a save file. The version number is taken from
/// GetCurrentVersionNumber when the object is created and travels with it in the file, so that a
/// loader can tell which fields an older file holds.
/// </summary>
[Serializable]
public abstract class SaveableObject
{
    private int m_versionNumber;

    protected SaveableObject()
    {
        m_versionNumber = GetCurrentVersionNumber();
    }

    /// <summary>
    /// Version of the data layout written by this build.
    /// </summary>
    public abstract int GetCurrentVersionNumber();

    /// <summary>
    /// Version of the data layout this object was written with.
    /// </summary>
    public int GetSerializedVersionNumber()
    {
        return m_versionNumber;
    }
}
