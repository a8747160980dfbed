/*
 * Lays out a row of TrackEditorLegendItem children from a list of SLegendItemData, reusing a fixed
 * pool of item instances. RefreshItems detaches every pooled item, then reparents and fills one
 * item per data entry, creating missing instances from the prefab. The Player set on the block is
 * handed to each item before its Setup.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class TrackEditorLegendBlock : MonoBehaviour
{
    #region serializable structs
    [System.Serializable]
    public struct SLegendItemData
    {
        public Sprite m_mouseIcon;
        public Sprite m_gamepadIcon;
        public string m_separator;
        public Sprite m_altMouseIcon;
        public Sprite m_altGamepadIcon;
        public string m_text;
    }
    #endregion

    #region Serialized
    [SerializeField]
    private TrackEditorLegendItem m_legendItemPrefab;
    #endregion

    #region Private fields
    /// <summary>
    /// Pool slots are filled lazily; itemsData.Count must not exceed this length of 10.
    /// </summary>
    private TrackEditorLegendItem[] m_items = new TrackEditorLegendItem[10];
    #endregion

    #region Non-serialized properties
    public Player Player
    {
        private get;
        set;
    }
    #endregion

    #region Public methods
    public void RefreshItems(List<SLegendItemData> itemsData)
    {
        foreach (TrackEditorLegendItem item in m_items)
        {
            // Detaching first means items beyond the new count drop out of the layout without
            // being destroyed, so they can be reused by a later refresh.
            if (item != null) item.GetComponent<RectTransform>().SetParent(null);
        }

        for (int i = 0; i < itemsData.Count; i++)
        {
            if (m_items[i] == null)
            {
                m_items[i] = GameObject.Instantiate<TrackEditorLegendItem>(m_legendItemPrefab);
            }

            m_items[i].GetComponent<RectTransform>().SetParent(this.transform);
            // SetParent keeps the world-space scale by default, so the local scale is reset to one
            // under this block.
            m_items[i].transform.localScale = Vector3.one;
            // Player first: Setup picks the icons from its last active controller.
            m_items[i].Player = Player;
            m_items[i].Setup(itemsData[i].m_mouseIcon, itemsData[i].m_gamepadIcon, itemsData[i].m_separator, itemsData[i].m_altMouseIcon,
                itemsData[i].m_altGamepadIcon, itemsData[i].m_text);
        }
        
        // Delete if no items ere found
        if (itemsData.Count == 0)
        {
            // Only an empty list destroys the pooled items and clears their slots.
            for (int i = 0; i < m_items.Length; i++)
            {
                if (m_items[i] != null)
                {
                    Destroy(m_items[i].gameObject);
                    m_items[i] = null;
                }
            }
        }
    }
    #endregion
}
