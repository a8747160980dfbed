using UnityEngine;



using System.Runtime.Serialization.Formatters.Binary;
using System.IO;


// Interface for all classes that holds save/load informations
public interface ISaveDataContainer {

    void Serialize( BinaryFormatter bf, Stream stream );

    /// <summary>
    /// fileVersion lets implementers read data written by older save formats.
    /// </summary>
    void Deserialize( BinaryFormatter bf, Stream stream, int fileVersion );
}
