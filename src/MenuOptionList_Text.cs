/*
 * Cycles through inspector-defined value and label pairs, showing the current label and exposing
 * its value. Next and Previous move focus first, then step one option, clamping at the ends or
 * wrapping when m_loop is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuOptionList_Text : MonoBehaviour
{
    [Serializable]
    private struct Option
    {
        public int value;
        public string text;
    }

    [SerializeField]
    private List<Option> m_options;

    [SerializeField]
    private int m_defaultOptionIndex;

    [SerializeField]
    private bool m_loop;

    [SerializeField]
    private Text m_valueText;

    [SerializeField]
    private Selectable m_selectableItem;

    private int m_optionIndex;

    /// <summary>
    /// Returns the stored value, not the index: with options (10, "Low") and (20, "High") at index
    /// 1, Value is 20.
    /// </summary>
    public int Value
    {
        get { return m_options[m_optionIndex].value; }
    }

    /// <summary>
    /// Set in Awake rather than Start, so Value is valid for other components reading it in their
    /// Start.
    /// </summary>
    void Awake()
    {
        m_optionIndex = m_defaultOptionIndex;
        RefreshContent();
    }

    public void Next()
    {
        if (m_selectableItem != null)
        {
            m_selectableItem.Select();
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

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
            // Previous at index 0 wraps to the last option, Count - 1, only when m_loop is set.
            m_optionIndex = m_options.Count - 1;
            RefreshContent();
        }
    }

    #region Functions

    private void RefreshContent()
    {
        if (m_valueText != null)
        {
            m_valueText.text = m_options[m_optionIndex].text;
        }
    }

    #endregion
}
