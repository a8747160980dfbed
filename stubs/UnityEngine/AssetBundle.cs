// Stand-in for UnityEngine.AssetBundle and TextAsset (engine): a bundle file is a zip archive whose
// entries are the assets; entry names are listed lower-cased like the engine's asset paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> m_entries = new Dictionary<string, byte[]>();

        private AssetBundle()
        {
        }

        /// <summary>Reads the zip archive at path; null (and an error log) when it is missing or unreadable.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            try
            {
                AssetBundle bundle = new AssetBundle();
                bundle.name = Path.GetFileName(path);
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/"))
                        {
                            continue;
                        }
                        using (Stream s = entry.Open())
                        using (MemoryStream m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.m_entries[entry.FullName.Replace('\\', '/').ToLowerInvariant()] = m.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + path + "': " + e.Message);
                return null;
            }
        }

        /// <summary>Releases the archive's data; assets already loaded stay (the flag is not used here).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            m_entries.Clear();
        }

        public string[] GetAllAssetNames()
        {
            return new List<string>(m_entries.Keys).ToArray();
        }

        /// <summary>Matches the full entry name, the file name, or the file name without extension (case-insensitive).</summary>
        private string Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string lower = name.Replace('\\', '/').ToLowerInvariant();
            if (m_entries.ContainsKey(lower))
            {
                return lower;
            }
            foreach (string key in m_entries.Keys)
            {
                string file = key.Substring(key.LastIndexOf('/') + 1);
                if (file == lower || Path.GetFileNameWithoutExtension(file) == lower)
                {
                    return key;
                }
            }
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            string key = Find(name);
            if (key == null || !type.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            TextAsset asset = new TextAsset(m_entries[key]);
            asset.name = Path.GetFileNameWithoutExtension(key);
            return asset;
        }
    }
}
