/*
 * Keeps one set of legend items on the shared TrackEditorMainCanvas while this component is
 * enabled, pushing the list on activation and popping it on disable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TrackEditorGlobalLegend : MonoBehaviour
{
    #region Serialized
    [SerializeField]
    private List<TrackEditorLegendBlock.SLegendItemData> m_items;
    #endregion

    #region Private fields
    private TrackEditorMainCanvas m_canvas;
    private bool m_isLegendShown;
    #endregion

    #region Unity standard methods
    // Use this for initialization
    void Start()
    {
        m_canvas = FindObjectOfType<TrackEditorMainCanvas>();
        AddLegend();
    }

    void OnEnable()
    {
        m_canvas = FindObjectOfType<TrackEditorMainCanvas>();
        AddLegend();
    }

    void OnDisable()
    {
        RemoveLegend();
    }
    #endregion

    #region Private methods
    private void AddLegend()
    {
        // Unity calls OnEnable before Start, so both can reach here; the flag keeps it to one push
        // per pop, and Start retries if OnEnable found no canvas.
        if (m_canvas != null && !m_isLegendShown)
        {
            m_canvas.PushLegend(m_items);
            m_isLegendShown = true;
        }
    }

    private void RemoveLegend()
    {
        if (m_canvas != null && m_isLegendShown)
        {
            m_canvas.PopLegend();
            m_isLegendShown = false;
        }
    }
    #endregion

}
