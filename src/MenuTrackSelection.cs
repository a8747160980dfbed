/*
 * Lists track names as buttons, from either the default tracks bundle or the user tracks, and
 * reports the chosen name and bundle through OnComplete. TrackManager and DefaultTracksBundle must
 * be set before the object is enabled; OnEnable then reads both name lists and selects tab 0.
 * OnBundledTracks and OnUserTracks each clear and rebuild the list. Each button's Select event
 * calls OnTrackSelected, which keeps m_selectedItemIndex in step with the EventSystem and scrolls
 * the list to keep the selection in view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuTrackSelection : MonoBehaviour
{
    public delegate void TrackSelectionCompleteAction(string trackName, AssetBundle tracksBundle);

    [SerializeField]
    [Header("Prefabs")]
    private Button m_itemPrefab;

    [SerializeField]
    [Header("References")]
    private GameObject m_listPanel;
    [SerializeField]
    private ScrollRect m_scrollView;
    [SerializeField]
    private MenuTabs m_menuTabs;

    public TrackSelectionCompleteAction OnComplete { private get; set; }
    public AssetBundle DefaultTracksBundle { private get; set; }
    public TrackManager TrackManager { private get; set; }

    /// <summary>
    /// The name lists are cached on enable, so switching tabs reuses them without asking
    /// TrackManager again.
    /// </summary>
    private string[] m_bundledTracksNames;
    private string[] m_userTracksNames;

    private MenuInputHandler m_menuInputHandler;

    private bool m_isSelectedTrackBundled;
    /// <summary>
    /// -1 means no item is selected, and OnValidate then does nothing.
    /// </summary>
    private int m_selectedItemIndex = -1;

    private List<GameObject> m_currentListItems = new List<GameObject>();

    void OnEnable()
    {
        // Without both references, the method stops before loading names or selecting a tab.
        if(null == TrackManager || null == DefaultTracksBundle)
        {
            Debug.LogError("Invalid member in Main Menu Track Selection.");
            return;
        }

        m_bundledTracksNames = TrackManager.ListTrackNames(DefaultTracksBundle);
        // A null bundle asks for the user tracks.
        m_userTracksNames = TrackManager.ListTrackNames(null);
        m_menuInputHandler = GetComponent<MenuInputHandler>();

        m_menuTabs.SelectTab(0);
    }

    private void ClearTrackList()
    {
        foreach (GameObject item in m_currentListItems)
        {
            Destroy(item);
        }
        m_currentListItems.Clear();

        if (null != m_menuInputHandler)
        {
            m_menuInputHandler.DefaultItem = null;
        }

        // Resetting the index to -1 keeps OnValidate from reading a destroyed item.
        m_selectedItemIndex = -1;
    }

    public void OnBundledTracks()
    {
        ClearTrackList();
        DisplayTracks(m_bundledTracksNames);

        m_isSelectedTrackBundled = true;
    }

    public void OnUserTracks()
    {
        ClearTrackList();
        DisplayTracks(m_userTracksNames);

        m_isSelectedTrackBundled = false;
    }

    public void OnValidate()
    {
        if (null != OnComplete && m_selectedItemIndex != -1 && false == string.IsNullOrEmpty(m_currentListItems[m_selectedItemIndex].name))
        {
            // User tracks are reported with a null bundle.
            OnComplete(m_currentListItems[m_selectedItemIndex].name, m_isSelectedTrackBundled ? DefaultTracksBundle : null);
        }
    }

    public void OnTrackSelected()
    {
        if (null != EventSystem.current.currentSelectedGameObject)
        {
            // Computed before the index is updated: from -1 any item counts as downward, while
            // moving from index 5 to 3 is upward.
            bool downward = m_selectedItemIndex < m_currentListItems.IndexOf(EventSystem.current.currentSelectedGameObject);
            // IndexOf gives -1 when the selected object is not one of the list items.
            m_selectedItemIndex = m_currentListItems.IndexOf(EventSystem.current.currentSelectedGameObject);

            if (null != EventSystem.current.currentSelectedGameObject)
            {
                RectTransform selectedRectTtransform = EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>();
                RectTransform scrollViewRectTransform = m_scrollView.GetComponent<RectTransform>();
                RectTransform listRectTransform = m_listPanel.GetComponent<RectTransform>();

                // Row pitch is item height plus layout spacing; for example, 40 plus 10 gives 50.
                float itemHeight = selectedRectTtransform.sizeDelta.y + m_listPanel.GetComponent<VerticalLayoutGroup>().spacing;
                // Whole rows that fit in the view: a 260-high view with a pitch of 50 holds 5.
                int visibleItemCount = Mathf.FloorToInt(scrollViewRectTransform.sizeDelta.y / itemHeight);
                if (downward)
                {
                    // Moving down past the bottom edge scrolls so the selection becomes the last
                    // visible row. Example: index 8 with 5 rows puts row 4 at the top, offset 200.
                    if (Mathf.Abs(selectedRectTtransform.anchoredPosition.y + listRectTransform.anchoredPosition.y) > scrollViewRectTransform.sizeDelta.y)
                    {
                        int topIndex = m_selectedItemIndex + 1 - visibleItemCount;
                        listRectTransform.anchoredPosition = new Vector2(listRectTransform.anchoredPosition.x, topIndex * itemHeight);
                    }
                }
                else
                {
                    // Moving up, once the item's position plus the list offset reaches 0 or above,
                    // the list scrolls so the item becomes the top row; index 3 with a pitch of 50
                    // gives an offset of 150.
                    if (selectedRectTtransform.anchoredPosition.y + listRectTransform.anchoredPosition.y >= 0.0f)
                    {
                        listRectTransform.anchoredPosition = new Vector2(listRectTransform.anchoredPosition.x, m_selectedItemIndex * itemHeight);
                    }

                }
            }
        }
        else
        {
            // Nothing is selected, so the index is reset.
            m_selectedItemIndex = -1;
        }
    }

    private void DisplayTracks(string[] trackNames)
    {
        bool firstTrack = true;
        foreach (string trackName in trackNames)
        {
            Button item = Instantiate(m_itemPrefab);
            item.transform.SetParent(m_listPanel.transform, false);
            item.GetComponentInChildren<Text>().text = trackName;
            // The object name holds the track name, and OnValidate reads it back from there.
            item.name = trackName;

            //Add track selection callback
            {
                // GetComponentInParent also checks the item itself, so an EventTrigger must exist
                // on the item or above it; each item adds its own Select entry.
                EventTrigger trigger = item.GetComponentInParent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.Select;
                entry.callback.AddListener((eventData) => { OnTrackSelected(); });
                trigger.triggers.Add(entry);
            }

            m_currentListItems.Add(item.gameObject);

            //Make the first item the default item for action tracking
            if (firstTrack && null != m_menuInputHandler)
            {
                m_menuInputHandler.DefaultItem = item;
                item.Select();
                firstTrack = false;
            }
        }
    }
}
