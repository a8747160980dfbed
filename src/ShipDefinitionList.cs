using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ships a pilot can pick, in menu order; a pick is stored as an index into this list.
/// </summary>
[System.Serializable]
public class ShipDefinitionList
{
    /// <summary>
    /// What the pilot selection shows of one ship: its name, two images and four stats, each a
    /// number of lit gauge dots.
    /// </summary>
    [System.Serializable]
    public class ShipDefinition
    {
        public string name;
        public Sprite icon;
        public Sprite preview;
        public int speed;
        public int accel;
        public int body;
        public int grip;
    }

    [SerializeField]
    private List<ShipDefinition> m_ships = new List<ShipDefinition>();

    /// <summary>
    /// Number of ships.
    /// </summary>
    public int Count
    {
        get { return m_ships.Count; }
    }

    /// <summary>
    /// The ship at index, which must be below Count.
    /// </summary>
    public ShipDefinition this[int index]
    {
        get { return m_ships[index]; }
    }
}
