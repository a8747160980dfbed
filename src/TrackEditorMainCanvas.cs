/*
 * Routes calls from the track editor to its canvas widgets: the legend, preset browser, options
 * panel, tooltip text and tool-button panel. Tooltip strings and legend item lists are kept on
 * stacks. A push shows its entry at once, and a pop brings back the entry beneath it, or an empty
 * display when none is left. The Player is handed to the legend, preset browser and options panel
 * when a non-null value is assigned, and again in Start. Preset browser calls set its callbacks
 * and spline context before switching its active state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The controller for the main track editor's canvas user interface.
/// </summary>
public class TrackEditorMainCanvas : MonoBehaviour
{
#region Member Variables
    [SerializeField]
    GameObject m_editorPanel = null;

    [SerializeField]
    TrackEditorLegendBlock m_legendPanel = null;

    [SerializeField]
    GameObject m_toolButtonsPanel = null;

    [SerializeField]
    TrackEditorPresetBrowser m_presetBrowser = null;

    [SerializeField]
    TrackEditorOptionsPanel m_optionsPanel = null;

    [SerializeField]
    Text m_tooltipText = null;

    /// <summary>
    /// Kept here so that Start can forward a player that was assigned before the sub-panels were
    /// ready.
    /// </summary>
    Rewired.Player m_player = null;

    /// <summary>
    /// The top of this stack is always the text on screen; when the stack is empty, the text is
    /// string.Empty.
    /// </summary>
    Stack<string> m_tooltipTexts = new Stack<string>();

    /// <summary>
    /// Works like the tooltip stack: the top list is what the legend panel shows.
    /// </summary>
    Stack<List<TrackEditorLegendBlock.SLegendItemData>> m_legends = new Stack<List<TrackEditorLegendBlock.SLegendItemData>>();
#endregion
#region Properties
    public Rewired.Player Player
    {
        private get { return m_player; }
        // A null value is stored but not forwarded, so the sub-panels keep their previous player
        // until Start forwards whatever value is stored, null included.
        set
        {
            m_player = value;

            if (m_player != null)
            {
                m_legendPanel.Player = m_player;
                m_presetBrowser.Player = m_player;
                m_optionsPanel.Player = m_player;
            }
        }
    }

    public bool IsPresetBrowserActive
    {
        get
        {
            return m_presetBrowser.gameObject.activeSelf;
        }
    }

    bool IsPresetBrowserFocusable
    {
        get;
        set;
    }
#endregion
#region Unity Callbacks
    void Start()
    {
        // If any reference is missing, it logs and returns before forwarding the player, so the
        // sub-panels never get it from Start.
        if (m_editorPanel == null ||
            (m_tooltipText == null) ||
            (m_legendPanel == null) ||
            (m_presetBrowser == null) ||
            (m_optionsPanel == null))
        {
            Debug.LogError("Invalid member in TrackEditorMainCanvas");
            return;
        }

        m_legendPanel.Player = m_player;
        m_presetBrowser.Player = m_player;
        m_optionsPanel.Player = m_player;
    }
#endregion
#region Public Functions
    public void RefreshInteractableButtons(TrackEditorToolGroup currentToolGroup)
    {
        m_optionsPanel.RefreshInteractableButtons(currentToolGroup);

        // The browser is focusable only when the tool group forbids play; AllowPlay false gives
        // true.
        IsPresetBrowserFocusable = !currentToolGroup.AllowPlay;
    }

    public void PushTooltipText(string text)
    {
        m_tooltipTexts.Push(text);
        m_tooltipText.text = text;
    }

    /// <summary>
    /// Push "A", push "B", then pop shows "A"; a second pop shows an empty string; a third pop
    /// skips Pop on the empty stack and still shows an empty string instead of throwing.
    /// </summary>
    public void PopTooltipText()
    {
        if (m_tooltipTexts.Count > 0)
        {
            m_tooltipTexts.Pop();
        }
        m_tooltipText.text = (m_tooltipTexts.Count > 0) ? ( m_tooltipTexts.Peek() ) : ( string.Empty );
    }

    public void PushLegend(List<TrackEditorLegendBlock.SLegendItemData> items)
    {
        m_legends.Push(items);
        m_legendPanel.RefreshItems(items);
    }

    public void PopLegend()
    {
        if (m_legends.Count > 0)
        {
            m_legends.Pop();
        }
        // When no legend remains, a fresh empty list is passed so RefreshItems always receives a
        // non-null list and clears its items.
        m_legendPanel.RefreshItems(( m_legends.Count > 0 ) ? ( m_legends.Peek() ) : ( new List<TrackEditorLegendBlock.SLegendItemData>() ) );
    }

    /// <summary>
    /// Every callback and the spline context are assigned even when enable is false, so a disabled
    /// browser still holds the latest values.
    /// </summary>
    public void TogglePresetBrowser(bool enable, 
        TrackEditorSpline trackSpline,
        TrackEditorPresetBrowser.OnCloseAction closeAction, 
        TrackEditorPresetBrowser.OnEndInteractionAction endInteraction, 
        TrackEditorPresetBrowser.OnPresetAction onPreviewPreset, 
        TrackEditorPresetBrowser.OnPresetAction onAppendPreset, 
        TrackEditorPresetBrowser.OnUndoAction onUndo, 
        TrackEditorSelectable endPoint, 
        bool useSubSpline)
    {
        m_presetBrowser.OnClose = closeAction;
        m_presetBrowser.OnEndInteraction = endInteraction;
        m_presetBrowser.OnPreviewPreset = onPreviewPreset;
        m_presetBrowser.OnAppendPreset = onAppendPreset;
        m_presetBrowser.OnUndo = onUndo;

        m_presetBrowser.TrackSpline = trackSpline;
        m_presetBrowser.EndPoint = endPoint;
        m_presetBrowser.UseSubSpline = useSubSpline;

        m_presetBrowser.gameObject.SetActive(enable);
    }

    public void DisablePresetBrowser()
    {
        m_presetBrowser.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored while the browser is inactive, so the suspended state set here only ever applies to
    /// a visible browser.
    /// </summary>
    public void SuspendPresetBrowser(bool suspend)
    {
        if (m_presetBrowser.gameObject.activeSelf)
        {
            m_presetBrowser.Suspended = suspend;
        }
    }

    public void SetupPresetBrowserInputs()
    {
        m_presetBrowser.RegisterInputs();
    }

    public void ResetPresetBrowserInputs()
    {
        m_presetBrowser.UnregisterInputs();
    }

    public void ToggleOptions(bool enable, TrackEditor trackEditor)
    {
        m_optionsPanel.TrackEditor = trackEditor;
        m_optionsPanel.gameObject.SetActive(enable);
    }

    /// <summary>
    /// The instance is parented to the tool-button panel and joins its ToggleGroup, so only one
    /// tool toggle is on at a time. The scale is reset to 1 because SetParent keeps world scale by
    /// default, which would leave a canvas-relative local scale.
    /// </summary>
    public TrackEditorToolButton InstantiateToolButton(TrackEditorToolButton toolButtonPrefab)
    {
        TrackEditorToolButton button = Instantiate(toolButtonPrefab);

        button.GetComponent<RectTransform>().SetParent(m_toolButtonsPanel.transform);
        button.GetComponent<Toggle>().group = m_toolButtonsPanel.GetComponent<ToggleGroup>();
        button.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        return button;
    }
#endregion
}
