using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Rewired;


// Track editor manipulator base/controller - handles the properties all manipulators will share.
public class TrackEditorToolButton : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    protected   Selectable  m_button;               // Button GameObject linked to the manipulator -- that button's events will be routed to the manipulator.
    /// <summary>
    /// Set only when hovering with a mouse, so pointer exit only resumes a tool this button
    /// suspended.
    /// </summary>
    private     bool        m_needRestoreInputs;    // Internal - The tool is currently disabled and needs to be restored to its original state on pointer exit..
    /// <summary>
    /// Never set to true in this class, so exit always restores the tool when needed.
    /// </summary>
    private     bool        m_justClicked;          // Internal - Flag indicating wether the button was just pressed.


    public delegate void OnToggleDelegate( bool value, TrackEditorTool toolPrefab );

    public TrackEditor TrackEditor
    {
        get;
        set;
    }
    public Player Player
    {
        get;
        set;
    }
    public TrackEditorTool ToolPrefab
    {
        get;
        set;
    }

    // event handler to be called when the toggle's value changes
    public OnToggleDelegate OnToggleAction
    {
        get;
        set;
    }


    // ******************************************************************************************************************
    // Initialization and clean-up methods
    // ******************************************************************************************************************
    void Awake()
    {
        m_button = gameObject.GetComponent<Selectable>();

        if ( m_button == null )
        {
            Debug.Log( "Manipulator needs to be mapped to a button gameObject!" );
        }
    }

    void OnDisable()
    {
        // Passing null is allowed because OnPointerExit ignores its event data; a disabled button
        // resumes any tool it suspended.
        OnPointerExit( null );
    }


    // ******************************************************************************************************************
    // Public methods
    // ******************************************************************************************************************
    public void OnPointerEnter( PointerEventData eventData )
    {
        // Assumes TrackEditor and its CurrentTool are set whenever a mouse hover occurs.
        if ( Player != null && Player.controllers.GetLastActiveController().type == ControllerType.Mouse )
        {
            // suspend the current tool
            TrackEditor.CurrentTool.Suspended = true;
            m_needRestoreInputs               = true;
        }

        m_justClicked = false;
    }

    public void OnPointerExit( PointerEventData eventData )
    {
        if ( m_needRestoreInputs && !m_justClicked && TrackEditor.CurrentTool != null)
        {   // enable back the current tool
            TrackEditor.CurrentTool.Suspended = false;
        }
        m_needRestoreInputs = false;
    }

    public void OnToggleChanged()
    {
        if ( OnToggleAction != null )
        {
            // Requires a Toggle on the same GameObject.
            OnToggleAction( GetComponent<Toggle>().isOn, ToolPrefab );
        }
    }
}
