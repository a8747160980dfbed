/*
 * Gives scene-wide access to one UiManager and spawns dialog boxes from serialized prefabs. The
 * static Instance property finds the manager on first use and caches it. Each Show method
 * instantiates a fresh copy of its prefab, forwards the caller's text, callbacks and player to
 * that copy's own Show method, and returns the copy.
 */
using UnityEngine;
using UnityEngine.Events;

using Rewired;


// Global singleton object for UI management - MUST BE UNIQUE!
public class UiManager : MonoBehaviour {

    [SerializeField]
    MessageBox      m_messageBoxPrefab      = null;
    [SerializeField]
    TextInputBox    m_textInputBoxPrefab    = null;
    [SerializeField]
    ItemListBox     m_itemListBoxPrefab     = null;


    // Singleton accessor
    private static UiManager m_uiManager = null;

    public static UiManager Instance
    {
        get
        {
            // Unity's bool conversion treats a destroyed object as false, so a cached manager that
            // was destroyed also triggers a fresh scene search.
            if ( !m_uiManager )
            {
                m_uiManager = FindObjectOfType( typeof( UiManager ) ) as UiManager;
                if ( m_uiManager == null )
                {
                    // The cache stays null here, so every later access searches again and logs
                    // again until a manager exists; callers receive null meanwhile.
                    Debug.LogError( "Your scene is missing a UiManager object!" );
                }

            }

            return m_uiManager;
        }
    }


    // ******************************************************************************************************************
    // Initialization and clean-up methods
    // ******************************************************************************************************************
    void Start () {
        // check all member presence
        if ( m_messageBoxPrefab == null || m_textInputBoxPrefab == null )
        {
            Debug.LogError( "Invalid member in ui manager." );
            return;
        }
    }


    // ******************************************************************************************************************
    // Public methods
    // ******************************************************************************************************************
    public MessageBox ShowMessageBox( Player player, string text, MessageBox.EButtonMode mode, MessageBox.EMessageType messageType, UnityAction buttonYesOkEvent = null
                                                                                                                                   , UnityAction buttonNoEvent = null
                                                                                                                                   , UnityAction buttonCancelEvent = null )
    {
        // Each call makes a new instance, so two calls show two separate boxes.
        MessageBox msgBox = Instantiate( m_messageBoxPrefab );

        // The box's Show takes the player after the display settings but before the callbacks,
        // unlike this method's parameter order.
        msgBox.Show( text, mode, messageType, player, buttonYesOkEvent, buttonNoEvent, buttonCancelEvent );

        return msgBox;
    }

    public TextInputBox ShowTextInputBox( Player player, string text, Sprite iconImage, UnityAction okButtonEvent, UnityAction cancelButtonEvent, string defaultText = "" )
    {
        TextInputBox txtInputBox = Instantiate( m_textInputBoxPrefab );

        txtInputBox.Show( text, iconImage, okButtonEvent, cancelButtonEvent, player, defaultText );

        return txtInputBox;
    }

    public ItemListBox ShowItemListBox( Player player, string text, Sprite iconImage, UnityAction okButtonEvent, UnityAction cancelButtonEvent, string[] items, string emptyListText )
    {
        ItemListBox itemListBox = Instantiate( m_itemListBoxPrefab );

        // Here the player goes last, after the item names and empty-list text.
        itemListBox.Show( text, iconImage, okButtonEvent, cancelButtonEvent, items, emptyListText, player );

        return itemListBox;
    }
}
