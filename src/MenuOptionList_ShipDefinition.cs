/*
 * Steps through a ship definition list by index and copies the chosen entry's name, icon, preview
 * and four stats onto every assigned text, image and gauge. Next and Previous move one step,
 * stopping at either end or wrapping when m_loop is set, and both redraw only when the index
 * changes. Value is the index itself, not an entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuOptionList_ShipDefinition : MonoBehaviour
{
    [SerializeField]
    private ShipDefinitionList m_options;

    [SerializeField]
    private int m_defaultOptionIndex;

    [SerializeField]
    private bool m_loop;

    [SerializeField]
    private List<Text> m_shipNameText;

    [SerializeField]
    private List<Image> m_shipIcon;

    [SerializeField]
    private List<Image> m_shipPreview;

    [SerializeField]
    private MenuDotGauge m_shipSpeedGauge;

    [SerializeField]
    private MenuDotGauge m_shipAccelGauge;

    [SerializeField]
    private MenuDotGauge m_shipBodyGauge;

    [SerializeField]
    private MenuDotGauge m_shipGripGauge;

    [SerializeField]
    private Selectable m_selectableItem;

    private int m_optionIndex;

    public int Value
    {
        get { return m_optionIndex; }
    }

    void Start()
    {
        // The default index is not range-checked; RefreshContent reads m_options at it at once, so
        // it must lie within the list. Until Start runs, Value reads 0.
        m_optionIndex = m_defaultOptionIndex;
        RefreshContent();
    }

    public void Next()
    {
        // Selection moves to m_selectableItem, or is cleared, before the index check, so it
        // happens even at an end with m_loop off.
        if (m_selectableItem != null)
        {
            m_selectableItem.Select();
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        // With 3 options at index 2, 3 < 3 fails, so the index wraps to 0 when m_loop is set and
        // otherwise stays at 2 with no redraw.
        if (m_optionIndex + 1 < m_options.Count)
        {
            m_optionIndex++;
            RefreshContent();
        }
        else if (m_loop)
        {
            m_optionIndex = 0;
            RefreshContent();
        }
    }

    public void Previous()
    {
        if (m_selectableItem != null)
        {
            m_selectableItem.Select();
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        if (m_optionIndex > 0)
        {
            m_optionIndex--;
            RefreshContent();
        }
        else if (m_loop)
        {
            m_optionIndex = m_options.Count - 1;
            RefreshContent();
        }
    }

    #region Functions

    private void RefreshContent()
    {
        // Every element of a list gets the same entry field; the lists themselves may be null but
        // their elements may not.
        if (m_shipNameText != null)
        {
            foreach (var text in m_shipNameText)
            {
                text.text = m_options[m_optionIndex].name;
            }
        }

        if (m_shipIcon != null)
        {
            foreach (var image in m_shipIcon)
            {
                image.sprite = m_options[m_optionIndex].icon;
            }
        }

        if (m_shipPreview != null)
        {
            foreach (var image in m_shipPreview)
            {
                image.sprite = m_options[m_optionIndex].preview;
            }
        }

        if (m_shipSpeedGauge != null)
        {
            m_shipSpeedGauge.Value = m_options[m_optionIndex].speed;
        }

        if (m_shipAccelGauge != null)
        {
            m_shipAccelGauge.Value = m_options[m_optionIndex].accel;
        }

        if (m_shipBodyGauge != null)
        {
            m_shipBodyGauge.Value = m_options[m_optionIndex].body;
        }

        if (m_shipGripGauge != null)
        {
            m_shipGripGauge.Value = m_options[m_optionIndex].grip;
        }
    }

    #endregion
}
