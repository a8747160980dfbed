using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;

/// <summary>
/// Modal dialog where the player types one line of text from the keyboard. OK or Cancel fires the
/// matching callback and then destroys this object; the typed text stays readable afterwards.
/// </summary>
public class TextInputBox : MenuBase 
{
	[SerializeField]
	private GameObject m_panel;

	[SerializeField]
	private Text m_text;

	[SerializeField]
	private Image m_icon;

	[SerializeField]
	private Text m_inputText;

	[SerializeField]
	private Button m_okButton;

	[SerializeField]
	private Button m_cancelButton;

	private string m_typedText = string.Empty;

	private UnityAction m_okEvent;

	private UnityAction m_cancelEvent;

	/// <summary>
	/// The typed text. It is kept in this object, so it can still be read after the box is
	/// closed and destroyed.
	/// </summary>
	public string Text
	{
		get
		{
			return m_typedText;
		}
	}

	protected override void DoSetupInputs ()
	{
		// Category 6 holds the dialog submit and cancel actions for this box, next to category 5
		// of ItemListBox and 7 of MessageBox.
		Player.controllers.maps.SetMapsEnabled(true, 6);

		Player.AddInputEventDelegate(OnSubmit, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.DialogSubmit);
		Player.AddInputEventDelegate(OnCancel, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.DialogCancel);
	}

	protected override void DoResetInputs ()
	{
		Player.RemoveInputEventDelegate(OnSubmit);
		Player.RemoveInputEventDelegate(OnCancel);

		Player.controllers.maps.SetMapsEnabled(false, 6);
	}

	protected override void Update ()
	{
		base.Update ();

		// Once closed, the box waits for its destruction at the end of the frame and takes no more
		// keys, so the text the callbacks read stays as it was.
		if (!m_panel.activeSelf)
		{
			return;
		}

		// Characters typed this frame come first, so a name typed together with Return is whole
		// before OK runs. Backspace removes the last character; Return is handled below.
		string typed = Input.inputString;
		if (typed.Length > 0)
		{
			foreach (char c in typed)
			{
				if (c == '\b')
				{
					if (m_typedText.Length > 0)
					{
						m_typedText = m_typedText.Substring(0, m_typedText.Length - 1);
					}
				}
				else if (c != '\n' && c != '\r')
				{
					m_typedText += c;
				}
			}

			m_inputText.text = m_typedText;
		}

		if (Input.anyKeyDown) 
		{
			// As in ItemListBox, these go through the buttons so a key runs the same listeners as
			// a click, Close included.
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.JoystickButton0))
			{
				m_okButton.OnSubmit(null);
			}
			else if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton1))
			{
				m_cancelButton.OnSubmit(null);
			}
		}
	}

	/// <summary>
	/// Opens the box with a prompt, an optional icon and defaultText already typed.
	/// </summary>
	public void Show(string text, Sprite iconImage, UnityAction okButtonEvent, UnityAction cancelButtonEvent, Player player, string defaultText) 
	{
		m_panel.SetActive(true);

		m_okEvent = okButtonEvent;
		m_okButton.onClick.RemoveAllListeners();
		m_okButton.onClick.AddListener(okButtonEvent);
		m_okButton.onClick.AddListener(Close);

		m_cancelEvent = cancelButtonEvent;
		m_cancelButton.onClick.RemoveAllListeners();
		m_cancelButton.onClick.AddListener(cancelButtonEvent);
		m_cancelButton.onClick.AddListener(Close);

		m_text.text = text;

		m_typedText = defaultText != null ? defaultText : string.Empty;
		m_inputText.text = m_typedText;

		if (iconImage != null) 
		{
			m_icon.sprite = iconImage;
		}
		else
		{
			m_icon.gameObject.SetActive(false);
		}

		m_okButton.gameObject.SetActive(true);
		m_cancelButton.gameObject.SetActive(true);

		// The player is set last, as in ItemListBox: the setter sets up the inputs.
		Player = player;
	}

	private void Close() 
	{
		m_panel.SetActive(false);
		
		Destroy(gameObject);
	}

	private void OnSubmit (InputActionEventData inputData)
	{
		if (m_okEvent != null)
		{
			m_okEvent();
		}
		
		Close();
	}

	private void OnCancel (InputActionEventData inputData)
	{
		if (m_cancelEvent != null)
		{
			m_cancelEvent();
		}
	
		Close();
	}
}
