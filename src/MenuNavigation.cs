/*
 * Builds a bar of submit and cancel buttons from a panel prefab and keeps its icons in step with
 * the input device. Awake instantiates the panel as a child and binds each button to its inspector
 * event, or hides it when that event has no persistent listeners. It then subscribes to the
 * MenuInputHandler on the same object, whose device-switch events swap between joystick and
 * keyboard glyphs. Update polls Rewired players for the submit and cancel actions and invokes the
 * same events a click would. The properties, display methods and Update all rely on Awake having
 * created m_navigationPanel.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class MenuNavigation : MonoBehaviour
{
    /// <summary>
    /// Defaults of m_submitAction and m_cancelAction; the glyphs are looked up with the actions
    /// set in the inspector.
    /// </summary>
    private const int UiSubmitAction = RewiredActions.UISubmit;
    private const int UiCancelAction = RewiredActions.UICancel;

    [Header("Prefabs")]
    [SerializeField]
    private MenuNavigationPanel m_navigationPanelPrefab;

    [SerializeField]
    private ActionGlyphMap m_actionGlyphMapAsset;

    [Header("Submit Button Setup")]
    [SerializeField]
    private string m_submitText = "OK";

    [SerializeField, ActionIdProperty(typeof(RewiredActions))]
    private int m_submitAction = UiSubmitAction;

    [SerializeField]
    private Button.ButtonClickedEvent m_onSubmit;

    [Header("Cancel Button Setup")]
    [SerializeField]
    private string m_cancelText = "BACK";

    [SerializeField, ActionIdProperty(typeof(RewiredActions))]
    private int m_cancelAction = UiCancelAction;

    [SerializeField]
    private Button.ButtonClickedEvent m_onCancel;

    [Header("Others")]
    [SerializeField]
    private string m_titleText = string.Empty;

    [SerializeField]
    private bool m_hideSubmitFromMouse;

    // prefab instances
    private MenuInputHandler m_menuInputHandler;
    private MenuNavigationPanel m_navigationPanel;

    /// <summary>
    /// The getter reads activeInHierarchy while the setter changes the object's own active flag, so
    /// setting true can still read false under an inactive parent. A later device switch
    /// re-activates a button whose event has persistent listeners.
    /// </summary>
    public bool IsSubmitButtonActive
    {
        get { return m_navigationPanel.SubmitButton.gameObject.activeInHierarchy; }
        set { m_navigationPanel.SubmitButton.gameObject.SetActive(value); }
    }

    public bool IsCancelButtonActive
    {
        get { return m_navigationPanel.CancelButton.gameObject.activeInHierarchy; }
        set { m_navigationPanel.CancelButton.gameObject.SetActive(value); }
    }

    void Awake()
    {
        // instantiate prefabs
        if (m_navigationPanelPrefab == null)
        {
            Debug.LogError("Missing Navigation panel prefab.");
            return;
        }

        m_navigationPanel = Instantiate(m_navigationPanelPrefab);
        m_navigationPanel.transform.SetParent(transform, false);

        // setup cancel button
        if (m_navigationPanel.CancelButton != null)
        {
            // GetPersistentEventCount counts only listeners set in the inspector, so a button
            // given listeners solely at run time through AddListener is hidden here.
            if (m_onCancel.GetPersistentEventCount() > 0)
            {
                // The button's event is replaced by this same instance, so a click and an action
                // press in Update reach the same listeners.
                m_navigationPanel.CancelButton.onClick = m_onCancel;

                if (m_navigationPanel.CancelText != null)
                {
                    m_navigationPanel.CancelText.text = m_cancelText;
                }
            }
            else
            {
                m_navigationPanel.CancelButton.gameObject.SetActive(false);
            }
        }

        // setup submit button
        if (m_navigationPanel.SubmitButton != null)
        {
            if (m_onSubmit.GetPersistentEventCount() > 0)
            {
                m_navigationPanel.SubmitButton.onClick = m_onSubmit;

                if (m_navigationPanel.SubmitText != null)
                {
                    m_navigationPanel.SubmitText.text = m_submitText;
                }
            }
            else
            {
                m_navigationPanel.SubmitButton.gameObject.SetActive(false);
            }
        }

        // setup title text
        if (m_navigationPanel.TitleText != null)
        {
            m_navigationPanel.TitleText.text = m_titleText;
        }

        // events
        m_menuInputHandler = GetComponent<MenuInputHandler>();
        if (m_menuInputHandler != null)
        {
            m_menuInputHandler.OnSwitchToJoystick += DisplayJoystickGlyphs;
            m_menuInputHandler.OnSwitchToKeyboard += DisplayKeyboardGlyphs;

            if (m_hideSubmitFromMouse)
            {
                m_menuInputHandler.OnSwitchToMouse += DisplayKeyboardGlyphsAndHideSubmitFromMouse;
            }
            else
            {
                m_menuInputHandler.OnSwitchToMouse += DisplayKeyboardGlyphs;
            }

            // starting glyphs
            if (m_menuInputHandler.Joystick)
            {
                DisplayJoystickGlyphs();
            }
            else
            {
                DisplayKeyboardGlyphs();
            }
        }
    }

    void Update()
    {
        // GetPlayers(true) includes the system player. Each player is checked separately, so two
        // players pressing submit in one frame invoke m_onSubmit twice, and for one player submit
        // wins over cancel. Presses are acted on even while a button is hidden.
        foreach (Player player in ReInput.players.GetPlayers(true))
        {
            if (player.GetButtonDown(m_submitAction))
            {
                m_onSubmit.Invoke();
            }
            else if (player.GetButtonDown(m_cancelAction))
            {
                m_onCancel.Invoke();
            }
        }
    }

    private void DisplayJoystickGlyphs()
    {
        // Only buttons with persistent listeners are re-activated, so ones hidden in Awake stay
        // hidden, while ones hidden through the properties or by the mouse handler reappear.
        if (m_onSubmit.GetPersistentEventCount() > 0)
        {
            m_navigationPanel.SubmitButton.gameObject.SetActive(true);
            m_navigationPanel.SubmitIcon.sprite = m_actionGlyphMapAsset.GetJoystickGlyph(m_submitAction);
        }

        if (m_onCancel.GetPersistentEventCount() > 0)
        {
            m_navigationPanel.CancelButton.gameObject.SetActive(true);
            m_navigationPanel.CancelIcon.sprite = m_actionGlyphMapAsset.GetJoystickGlyph(m_cancelAction);
        }
    }

    private void DisplayKeyboardGlyphs()
    {
        if (m_onSubmit.GetPersistentEventCount() > 0)
        {
            m_navigationPanel.SubmitButton.gameObject.SetActive(true);
            m_navigationPanel.SubmitIcon.sprite = m_actionGlyphMapAsset.GetKeyboardGlyph(m_submitAction);
        }

        if (m_onCancel.GetPersistentEventCount() > 0)
        {
            m_navigationPanel.CancelButton.gameObject.SetActive(true);
            m_navigationPanel.CancelIcon.sprite = m_actionGlyphMapAsset.GetKeyboardGlyph(m_cancelAction);
        }
    }

    private void DisplayKeyboardGlyphsAndHideSubmitFromMouse()
    {
        // The keyboard glyphs go first because they re-activate the submit button, which is then
        // hidden; in the other order it would stay visible.
        DisplayKeyboardGlyphs();

        m_navigationPanel.SubmitButton.gameObject.SetActive(false);
    }
}
