/*
 * Shows a tooltip string on the shared TrackEditorMainCanvas through paired PushTooltipText and
 * PopTooltipText calls. With m_onSelect off, the text stays up while the component is enabled.
 * With it on, pointer enter or selection pushes it, and pointer exit, click or deselection pops
 * it. m_isTooltipShown keeps pushes and pops paired, so repeated enter and select events add
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TrackEditorGlobalTooltip : MonoBehaviour, IPointerClickHandler, IPointerExitHandler, ISelectHandler, IPointerEnterHandler, IDeselectHandler
{
    #region Serialized
    [SerializeField]
    private string m_tooltipText;
    [SerializeField]
    private bool m_onSelect;
    #endregion

    #region Private fields
    private TrackEditorMainCanvas m_canvas;
    private bool m_isSelected;
    private bool m_isTooltipShown;
    #endregion

    #region Unity standard methods
    // Use this for initialization
    void Start()
    {
        m_canvas = FindObjectOfType<TrackEditorMainCanvas>();

        if (!m_onSelect)
        {
            AddTooltip();
        }
    }

    void OnEnable()
    {
        // On first activation this runs before Start, while m_canvas is still null, so AddTooltip
        // does nothing and Start makes the push; later re-enables use the cached canvas.
        if (!m_onSelect)
        {
            AddTooltip();
        }
    }

    void OnDisable()
    {
        // m_isSelected tells whether an on-select tooltip is currently up, so disabling while
        // hovered or selected still pops it.
        if (!m_onSelect || m_isSelected)
        {
            RemoveTooltip();
        }
    }
    #endregion

    #region Event system interface
    public void OnPointerEnter(PointerEventData eventData)
    {
        m_isSelected = true;

        if (m_onSelect)
        {
            AddTooltip();
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        m_isSelected = false;

        if (m_onSelect)
        {
            RemoveTooltip();
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        m_isSelected = false;

        if (m_onSelect)
        {
            RemoveTooltip();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        m_isSelected = true;

        if (m_onSelect)
        {
            AddTooltip();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        m_isSelected = false;

        if (m_onSelect)
        {
            RemoveTooltip();
        }
    }
    #endregion

    #region Private methods
    private void AddTooltip()
    {
        if (m_canvas != null && !m_isTooltipShown)
        {
            m_canvas.PushTooltipText(m_tooltipText);
            m_isTooltipShown = true;
        }
    }

    private void RemoveTooltip()
    {
        if (m_canvas != null && m_isTooltipShown)
        {
            m_canvas.PopTooltipText();
            m_isTooltipShown = false;
        }
    }
    #endregion

}
