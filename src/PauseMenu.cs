/*
 * Shows and hides a pause panel and turns each button press into a call to a callback that outside
 * code assigned. Every button handler first hides the menu through Show and then invokes its
 * callback, skipping it when unassigned, so a callback that reopens the menu is not undone. Show
 * also refreshes the marketing-mode label from a private flag that only the marketing button
 * flips.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pause menu panel containing the continue, restart, select track, editor, main menu and marketing mode buttons.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    public delegate void OnPauseAction();
    /// <summary>
    /// Public setter with private getter: outside code can assign a handler, but only this class
    /// can invoke it.
    /// </summary>
    public OnPauseAction OnClose { private get; set; }
    public OnPauseAction OnRestart { private get; set; }
    public OnPauseAction OnExitToSelectTrack { private get; set; }
    public OnPauseAction OnExitToEditor { private get; set; }
    public OnPauseAction OnExitToMainMenu { private get; set; }
    public OnPauseAction OnMarketingModeEnter { private get; set; }
    public OnPauseAction OnMarketingModeExit { private get; set; }

    [SerializeField]
    private GameObject m_pauseMenuPanel = null;
    [SerializeField]
    public Button m_selectTrackButton = null;
    [SerializeField]
    public Button m_backToEditorButton = null;
    [SerializeField]
    public Button m_marketingModeButton = null;
    [SerializeField]
    public Text m_marketingModeText = null;

    // state
    private bool m_isMarketingModeOn = false;

    public bool Show
    {
        set
        {
            
            gameObject.SetActive( value );
            m_pauseMenuPanel.SetActive( value );

            /* marketing mode button */
            if ( this.m_marketingModeButton.gameObject.activeInHierarchy )
            {
                // Show(false) deactivates this object first, so the button is never active in the
                // hierarchy then and the label is refreshed only when the menu is shown.
                if ( m_isMarketingModeOn )
                {
                    m_marketingModeText.text = "DISABLE MARKETING MODE";
                }
                else
                {                    
                    m_marketingModeText.text = "ENABLE MARKETING MODE";
                }
            }
        }
    }

    public bool EnableBackToEditor { set { m_backToEditorButton.gameObject.SetActive( value ); } }
    public bool EnableMarketingMode { set { m_marketingModeButton.gameObject.SetActive( value ); } }
    public bool EnableSelectTrack { set { m_selectTrackButton.gameObject.SetActive( value ); } }

    void Start()
    {
        // Keeps the menu hidden until something sets Show to true.
        Show = false;
    }

    /* button events */

    public void OnContinuePressed()
    {
        Show = false;

        if ( OnClose != null ) { OnClose(); }
    }

    public void OnRestartPressed()
    {
        Show = false;

        if ( OnRestart != null ) { OnRestart(); }
    }

    public void OnEditorPressed()
    {
        Show = false;

        if ( OnExitToEditor != null ) { OnExitToEditor(); }
    }

    public void OnMainMenuPressed()
    {
        Show = false;

        if ( OnExitToMainMenu != null ) { OnExitToMainMenu(); }
    }

    public void OnMarketingModePressed()
    {
        Show = false;

        // Off becomes on: the enter callback runs, and the next Show labels the button DISABLE.
        if ( m_isMarketingModeOn )
        {
            m_isMarketingModeOn = false;

            if ( OnMarketingModeExit != null ) { OnMarketingModeExit(); }
        }
        else
        {
            m_isMarketingModeOn = true;

            if ( OnMarketingModeEnter != null ) { OnMarketingModeEnter(); }
        }
    }

    public void OnSelectTrackPressed()
    {
        Show = false;

        if ( OnExitToSelectTrack != null ) { OnExitToSelectTrack(); }
    }
}
