/*
 * Runs the track editor's options menu of Play, Load, Save, New and Exit through UiManager
 * dialogs. Each click records its button, and each dialog's No, Ok or close path calls OnCancel,
 * which makes that button the default again and reselects it. Load lists track names, asks for
 * confirmation only when the current track is not empty, then loads. Save asks before overwriting
 * an existing file, and reopens the name box with the last typed name if the overwrite is
 * declined. Load and save result codes become error messages. RefreshInteractableButtons sets
 * which buttons work, their up/down navigation and the defaults for each tool group.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The options UI for the track editor
/// </summary>
public class TrackEditorOptionsPanel : MenuBase
{
#region Member Variables
    [SerializeField]
    Sprite m_loadIcon = null;

    [SerializeField]
    Sprite m_saveIcon = null;

    [SerializeField]
    Button m_playButton = null;

    [SerializeField]
    Button m_loadButton = null;

    [SerializeField]
    Button m_saveButton = null;

    [SerializeField]
    Button m_newButton = null;

    [SerializeField]
    Button m_exitButton = null;

    /// <summary>
    /// Kept from ShowItemListBox so that OnValidateLoadTrack can read the chosen item.
    /// </summary>
    ItemListBox m_itemListBox = null;

    /// <summary>
    /// Read on validation for the typed name; replaced when the box is reopened after a declined
    /// overwrite.
    /// </summary>
    TextInputBox m_textInputBox = null;

    /// <summary>
    /// Stored because LoadTrack takes no argument: it may run later as the Yes callback of a
    /// confirmation box.
    /// </summary>
    string m_selectedTrack = string.Empty;

    /// <summary>
    /// Text from the last validation, used to prefill the reopened name box.
    /// </summary>
    string m_lastTextInput = string.Empty;

    /// <summary>
    /// Button whose dialog is open; OnCancel returns focus to it. It is nulled when the panel is
    /// hidden and set again by RefreshInteractableButtons.
    /// </summary>
    Button m_lastClickedButton = null;
#endregion
#region Properties
    public TrackEditor TrackEditor
    {
        get;
        set;
    }
#endregion
#region MonoBehaviour Overrides
    override protected void Start ()
    {
        base.Start();

        if ((m_playButton == null) ||
            (m_loadButton == null) ||
            (m_saveButton == null) ||
            (m_newButton == null) ||
            (m_exitButton == null)
            )
        {
            Debug.LogError("Missing member in TrackEditorOptionsPanel");
        }

        SetupOnFocus = true;
    }

    override protected void OnEnable()
    {
        base.OnEnable();

        // Each time the panel is shown, focus starts on the current default button.
        SelectDefaultButton();
    }

    override protected void OnDisable()
    {
        base.OnDisable();

        m_lastClickedButton = null;
    }
#endregion
#region Button Callbacks
    public void OnClick_Clear()
    {
        m_lastClickedButton = m_newButton;

        UiManager.Instance.ShowMessageBox(
            Player, 
            "This will erase the whole track. Are you sure?", 
            MessageBox.EButtonMode.YesNo, 
            MessageBox.EMessageType.Warning,
            ClearTrack,
            OnCancel
            );
    }

    public void OnClick_Exit()
    {
        m_lastClickedButton = m_exitButton;

        UiManager.Instance.ShowMessageBox(
            Player, 
            "Any unsaved change will be lost. Are you sure you want to quit?", 
            MessageBox.EButtonMode.YesNo, 
            MessageBox.EMessageType.Warning,
            ExitEditor,
            OnCancel
            );
    }

    public void OnClick_Play()
    {
        m_lastClickedButton = m_playButton;

        // An invalid track is not played: the first invalid section is shown, and an Ok box whose
        // close restores focus to Play appears.
        if (!TrackEditor.IsTrackValid())
        {
            TrackEditor.ShowFirstInvalidSection();

            UiManager.Instance.ShowMessageBox(
                Player, 
                "Some invalid turns or intersections need to be fixed before the track can be played.", 
                MessageBox.EButtonMode.Ok, 
                MessageBox.EMessageType.Warning, 
                OnCancel
                );
        }
        else
        {
            TrackEditor.Play();
        }
    }

    public void OnClick_Load()
    {
        m_lastClickedButton = m_loadButton;

        // Only bare names are listed; a path ending in Oval.trk appears as Oval.
        string[] loadPaths = TrackEditor.ListTrackFiles().Select(trackPath => Path.GetFileNameWithoutExtension(trackPath)).ToArray();

        m_itemListBox = UiManager.Instance.ShowItemListBox(
            Player, 
            "Choose a track to load", 
            m_loadIcon, 
            OnValidateLoadTrack,
            OnCancel, 
            loadPaths, 
            "No tracks found!"
            );
    }

    public void OnClick_Save()
    {
        m_lastClickedButton = m_saveButton;

        m_textInputBox = UiManager.Instance.ShowTextInputBox(
            Player, 
            "Enter a name for your track:", 
            m_saveIcon,
            OnValidateSaveTrack,
            OnCancel,
            string.Empty
            );
    }
#endregion
#region Private Functions
    void ClearTrack()
    {
        TrackEditor.ClearTrack();
    }

    void ExitEditor()
    {
        TrackEditor.Exit();
    }

    void LoadTrack()
    {
        // Only a failed load shows a dialog; a successful load shows nothing.
        SaveFileObject.EResultCode result = TrackEditor.LoadTrack(m_selectedTrack);

        if (result != SaveFileObject.EResultCode.Success)
        {
            HandleLoadingError(result, m_selectedTrack);
        }
    }

    void SaveTrack(string trackName)
    {
        SaveFileObject.EResultCode result = TrackEditor.SaveTrack(m_textInputBox.Text);

        // On success, an info box is shown whose Ok also restores focus through OnCancel.
        if (result == SaveFileObject.EResultCode.Success)
        {
            UiManager.Instance.ShowMessageBox(
                Player,
                "Save successful!",
                MessageBox.EButtonMode.Ok, 
                MessageBox.EMessageType.Info,
                OnCancel
                );
        }
        else
        {
            HandleSavingError(result, trackName);
        }
    }
#endregion
#region Callbacks
    void OnValidateLoadTrack()
    {
        // With an empty selection, nothing happens here, and no dialog or OnCancel follows.
        if (m_itemListBox.SelectedItem != string.Empty)
        {
            m_selectedTrack = m_itemListBox.SelectedItem;

            // An empty track has nothing to lose, so it loads at once; otherwise LoadTrack waits
            // for the Yes answer.
            if (TrackEditor.IsTrackEmpty())
            {
                LoadTrack();
            }
            else
            {
                UiManager.Instance.ShowMessageBox(
                    Player, 
                    "Any unsaved changes to your current track will be lost. Are you sure?", 
                    MessageBox.EButtonMode.YesNo, 
                    MessageBox.EMessageType.Warning,
                    LoadTrack,
                    OnCancel
                    );
            }
        }
    }

    void OnValidateSaveTrack()
    {
        // Saved before any dialog, so that declining an overwrite can reopen the box with the same
        // text.
        m_lastTextInput = m_textInputBox.Text;

        // An existing name needs Yes before saving; No reopens the name box rather than ending the
        // save.
        if (TrackEditor.TrackFileExists(m_lastTextInput))
        {
            UiManager.Instance.ShowMessageBox(
                Player, 
                "A track file with the same name already exists. Do you want to overwrite it?", 
                MessageBox.EButtonMode.YesNo, 
                MessageBox.EMessageType.Warning,
                OnOverwriteSave,
                OnCancelOverwriteSave
                );
        }
        else
        {
            SaveTrack(m_textInputBox.Text);
        }
    }

    void OnOverwriteSave()
    {
        SaveTrack(m_textInputBox.Text);
    }

    /// <summary>
    /// The reopened box is stored, so validation reads the name typed in it.
    /// </summary>
    void OnCancelOverwriteSave()
    {
        m_textInputBox = UiManager.Instance.ShowTextInputBox(
            Player, 
            "Enter a name for your track:", 
            m_saveIcon,
            OnValidateSaveTrack,
            OnCancel,
            m_lastTextInput
            );
    }

    /// <summary>
    /// Shared end point for No answers, Ok boxes, successful saves and error boxes.
    /// </summary>
    void OnCancel()
    {   
        // restore default button
        CurrentDefaultButton = m_lastClickedButton;

        SelectDefaultButton();
    }
#endregion
#region Error Handling
    void HandleLoadingError(SaveFileObject.EResultCode errorCode, string trackName)
    {
        string errorMessage = "An unknown error occurred while loading. Your track could not be loaded.";

        // A missing file and a bad path share one message; codes with no case keep the
        // unknown-error text.
        switch (errorCode)
        {
            case SaveFileObject.EResultCode.Error_FileNotFound:
            case SaveFileObject.EResultCode.Error_InvalidPath:
                errorMessage = string.Format("The track file could not be found: {0}", TrackEditor.GetTrackFilePath(trackName));
                break;

            case SaveFileObject.EResultCode.Error_UnauthorizedAccess:
                errorMessage = string.Format("Could not load due to unauthorized access to the path {0}", TrackEditor.GetTrackFilePath(trackName));
                break;                    

            case SaveFileObject.EResultCode.Error_FileCorrupted:
                errorMessage = string.Format("Track file has been corrupted and cannot be loaded.", TrackEditor.GetTrackFilePath(trackName));
                break;
            default:
                break;
        }

        UiManager.Instance.ShowMessageBox(
            Player, 
            errorMessage, 
            MessageBox.EButtonMode.Ok, 
            MessageBox.EMessageType.Error,
            OnCancel
            );
    }

    void HandleSavingError(SaveFileObject.EResultCode errorCode, string trackName)
    {
        string errorMessage = "An unknown error occurred while saving. Your track could not be saved or may have been corrupted.";

        switch (errorCode)
        {
            // Saving has no corrupted-file case, so that code, like any unlisted one, keeps the
            // unknown-error text.
            case SaveFileObject.EResultCode.Error_FileNotFound:
            case SaveFileObject.EResultCode.Error_InvalidPath:
                errorMessage = string.Format("The file path could not be found: {0}", TrackEditor.GetTrackFilePath(trackName));
                break;

            case SaveFileObject.EResultCode.Error_UnauthorizedAccess:
                errorMessage = string.Format("Could not save due to unauthorized access to the path {0}", TrackEditor.GetTrackFilePath(trackName));
                break;

            default:
                break;
        }

        UiManager.Instance.ShowMessageBox(
            Player, 
            errorMessage, 
            MessageBox.EButtonMode.Ok, 
            MessageBox.EMessageType.Error,
            OnCancel
            );
    }
#endregion
#region Public Functions
    public void RefreshInteractableButtons(TrackEditorToolGroup currentToolGroup)
    {
        // In a group that allows play, all five buttons are usable and linked in a fixed vertical
        // chain.
        if (currentToolGroup.AllowPlay)
        {
            m_playButton.interactable = true;
            m_loadButton.interactable = true;
            m_saveButton.interactable = true;
            m_newButton.interactable = true;
            m_exitButton.interactable = true;

            // One Navigation value is reused: it is a struct, so each assignment copies its
            // current fields. Play heads the chain, down to Load, Save, New and Exit.
            Navigation buttonNav = new Navigation();
            buttonNav.mode = Navigation.Mode.Explicit;

            buttonNav.selectOnUp = null;
            buttonNav.selectOnDown = m_loadButton;
            m_playButton.navigation = buttonNav;
            buttonNav.selectOnUp = m_playButton;
            buttonNav.selectOnDown = m_saveButton;
            m_loadButton.navigation = buttonNav;

            buttonNav.selectOnUp = m_loadButton;
            buttonNav.selectOnDown = m_newButton;
            m_saveButton.navigation = buttonNav;

            buttonNav.selectOnUp = m_saveButton;
            buttonNav.selectOnDown = m_exitButton;
            m_newButton.navigation = buttonNav;

            buttonNav.selectOnUp = m_newButton;
            buttonNav.selectOnDown = null;
            m_exitButton.navigation = buttonNav;

            // Load becomes the base default, the current default and the button OnCancel returns
            // to.
            BaseDefaultButton = m_loadButton;
            CurrentDefaultButton = m_loadButton;
            m_lastClickedButton = m_loadButton;

            return;
        }
        else
        {
            // Outside play, Play and Save are always disabled, Exit is always enabled, and Load
            // and New follow the group flags.
            m_playButton.interactable = false;
            m_loadButton.interactable = currentToolGroup.AllowLoad;
            m_saveButton.interactable = false;
            m_newButton.interactable = currentToolGroup.AllowNew;
            m_exitButton.interactable = true;

            // Load, Save, New and Play first get an empty explicit navigation, so disabled buttons
            // lead nowhere; Exit is set below.
            Navigation buttonNav = new Navigation();
            buttonNav.mode = Navigation.Mode.Explicit;
            buttonNav.selectOnUp = null;
            buttonNav.selectOnDown = null;

            m_loadButton.navigation = buttonNav;
            m_saveButton.navigation = buttonNav;
            m_newButton.navigation = buttonNav;
            m_playButton.navigation = buttonNav;

            if (currentToolGroup.AllowLoad)
            {
                buttonNav.selectOnUp = null;
                // With AllowLoad true and AllowNew false, Load leads down to Exit and Exit leads
                // up to Load. With both flags false, Exit has no neighbours.
                buttonNav.selectOnDown = currentToolGroup.AllowNew ? m_newButton : m_exitButton;
                m_loadButton.navigation = buttonNav;
            }

            if (currentToolGroup.AllowNew)
            {
                buttonNav.selectOnUp = currentToolGroup.AllowLoad ? m_loadButton : null;
                buttonNav.selectOnDown = m_exitButton;
                m_newButton.navigation = buttonNav;
            }

            buttonNav.selectOnUp = currentToolGroup.AllowNew ? m_newButton : (currentToolGroup.AllowLoad ? m_loadButton : null);
            buttonNav.selectOnDown = null;
            m_exitButton.navigation = buttonNav;

            // Focus falls to Exit when loading is not allowed, since Exit is the one button that
            // is always enabled here.
            BaseDefaultButton = currentToolGroup.AllowLoad ? m_loadButton : m_exitButton;
            CurrentDefaultButton = currentToolGroup.AllowLoad ? m_loadButton : m_exitButton;
            m_lastClickedButton = currentToolGroup.AllowLoad ? m_loadButton : m_exitButton;
        }
    }
#endregion
}
