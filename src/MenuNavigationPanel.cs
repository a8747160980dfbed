/*
 * Holds the panel prefab's references to its submit and cancel buttons, their labels and icons,
 * and a title text, exposed read-only for MenuNavigation to fill in after instantiating it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuNavigationPanel : MonoBehaviour
{
    [SerializeField]
    private Button m_submitButton;

    [SerializeField]
    private Text m_submitText;

    /// <summary>
    /// MenuNavigation sets both icons without a null check whenever a button has persistent
    /// listeners, so they must be assigned.
    /// </summary>
    [SerializeField]
    private Image m_submitIcon;

    [SerializeField]
    private Button m_cancelButton;

    [SerializeField]
    private Text m_cancelText;

    [SerializeField]
    private Image m_cancelIcon;

    [SerializeField]
    private Text m_titleText;

    public Button SubmitButton
    {
        get { return m_submitButton; }
    }

    public Text SubmitText
    {
        get { return m_submitText; }
    }

    public Image SubmitIcon
    {
        get { return m_submitIcon; }
    }

    public Button CancelButton
    {
        get { return m_cancelButton; }
    }

    public Text CancelText
    {
        get { return m_cancelText; }
    }

    public Image CancelIcon
    {
        get { return m_cancelIcon; }
    }

    public Text TitleText
    {
        get { return m_titleText; }
    }
}
