/*
 * Shows or hides the editor and feedback buttons and opens the configured feedback or company URL.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class MenuStart : MonoBehaviour
{
    [SerializeField]
    private Button m_createButton;
    [SerializeField]
    private Button m_feedbackButton;

    [SerializeField]
    private bool m_enableFeedback;
    [SerializeField]
    private string m_feedbackFormUrl = string.Empty;
    [SerializeField]
    private string m_companyUrl = string.Empty;

    /// <summary>
    /// Write-only: shows or hides the create button.
    /// </summary>
    public bool EnableEditor { set { m_createButton.gameObject.SetActive(value); } }

    void Awake()
    {
        // The feedback button is optional; when it is present, it shows only if m_enableFeedback
        // is set.
        if (null != m_feedbackButton)
        {
            m_feedbackButton.gameObject.SetActive(m_enableFeedback);
        }
    }

    public void DisplayFeedbackForm()
    {
        Application.OpenURL(m_feedbackFormUrl);
    }

    public void DisplayCompanyPage()
    {
        Application.OpenURL(m_companyUrl);
    }
}
