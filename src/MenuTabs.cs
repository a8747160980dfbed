/*
 * Keeps one tab of a list selected and lets any player step through the tabs with the previous and
 * next tab actions. SelectTab marks the chosen tab selected and every other tab deselected, and
 * fires the chosen tab's onSelect event. Previous and Next stop at the ends and do not wrap. The
 * prev/next icons show joystick or keyboard glyphs, switched by events from an optional
 * MenuInputHandler.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuTabs : MonoBehaviour
{
    [System.Serializable]
    private class TabButton
    {
        public Selectable selectable;
        public Button.ButtonClickedEvent onSelect;
    }

    private const int ACTION_TAB_PREVIOUS = RewiredActions.UITabPrevious;
    private const int ACTION_TAB_NEXT = RewiredActions.UITabNext;

    [SerializeField]
    private List<TabButton> m_tabs;

    [SerializeField]
    private MenuInputHandler m_menuInputHandler;

    [SerializeField]
    private ActionGlyphMap m_actionGlyphMapAsset;
    [SerializeField]
    private Image m_previousIcon;
    [SerializeField]
    private Image m_nextIcon;

    private int m_currentTabIndex;

    void Start()
    {
        if (null != m_menuInputHandler)
        {
            m_menuInputHandler.OnSwitchToJoystick += DisplayJoystickGlyphs;
            m_menuInputHandler.OnSwitchToKeyboard += DisplayKeyboardGlyphs;
            // Mouse input shows the keyboard glyphs.
            m_menuInputHandler.OnSwitchToMouse += DisplayKeyboardGlyphs;

            // The initial glyphs follow the handler's current device before any switch event
            // arrives.
            if (m_menuInputHandler.Joystick)
            {
                DisplayJoystickGlyphs();
            }
            else
            {
                DisplayKeyboardGlyphs();
            }
        }

        SelectTab(0);
    }

    void Update()
    {
        // GetPlayers(true) includes the system player; two players pressing next in the same frame
        // advance two tabs.
        foreach(Player player in ReInput.players.GetPlayers(true))
        {
            if(player.GetButtonDown(ACTION_TAB_PREVIOUS))
            {
                Previous();
            }

            if(player.GetButtonDown(ACTION_TAB_NEXT))
            {
                Next();
            }
        }
    }

    public void Previous()
    {
        if (m_currentTabIndex > 0)
        {
            SelectTab(m_currentTabIndex - 1);
        }
    }

    public void Next()
    {
        if (m_currentTabIndex + 1 < m_tabs.Count)
        {
            SelectTab(m_currentTabIndex + 1);
        }
    }

    /// <summary>
    /// There is no range check, so index must lie within m_tabs.
    /// </summary>
    public void SelectTab(int index)
    {
        m_currentTabIndex = index;

        for(int i = 0; i< m_tabs.Count; ++i)
        {
            if(m_currentTabIndex == i)
            {
                // The event is invoked only when it has inspector-set listeners, so listeners
                // added only at runtime are not reached when there are none.
                if(m_tabs[i].onSelect.GetPersistentEventCount() > 0)
                {
                    m_tabs[i].onSelect.Invoke();
                }
                // With null event data, the selectable's handlers change its visual state
                // directly, without setting the EventSystem's selected object.
                m_tabs[i].selectable.OnSelect(null);

            }
            else
            {
                m_tabs[i].selectable.OnDeselect(null);
            }

        }
    }

    private void DisplayJoystickGlyphs()
    {
        if (null != m_nextIcon)
        {
            m_nextIcon.sprite = m_actionGlyphMapAsset.GetJoystickGlyph(ACTION_TAB_NEXT);
        }

        if (null != m_previousIcon)
        {
            m_previousIcon.sprite = m_actionGlyphMapAsset.GetJoystickGlyph(ACTION_TAB_PREVIOUS);
        }
    }

    private void DisplayKeyboardGlyphs()
    {
        if(null != m_nextIcon)
        {
            m_nextIcon.sprite = m_actionGlyphMapAsset.GetKeyboardGlyph(ACTION_TAB_NEXT);
        }

        if (null != m_previousIcon)
        {
            m_previousIcon.sprite = m_actionGlyphMapAsset.GetKeyboardGlyph(ACTION_TAB_PREVIOUS);
        }
    }

}
