/*
 * Shows a message dialog whose buttons are chosen by bit flags. Show configures the four buttons
 * and their matching prompt panels, stores the callbacks for submit, cancel and X, then sets the
 * player so MenuBase runs DoSetupInputs with those callbacks already in place. Mouse input shows
 * the active buttons, gamepad input shows their panels instead. Every answer, by click, key or
 * Rewired action, runs its callback if there is one and then Close destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Rewired;
using UnityEngine.EventSystems;

public class MessageBox : MenuBase 
{
	/// <summary>
	/// Each mode is a sum of EButton bits, e.g. OkCancel = 4 + 8 = 12 and YesNoCancel = 1 + 2 + 8 =
	/// 11.
	/// </summary>
	public enum EButtonMode
	{
		Ok = 4,
		OkCancel = 4 + 8,
		YesNo = 1 + 2,
		YesNoCancel = 1 + 2 + 8
	}

	private enum EButton
	{
		Yes = 1,
		No = 2,
		Ok = 4,
		Cancel = 8
	}
	
	public enum EMessageType
	{
		Info,
		Warning,
		Error
	}

	[SerializeField]
	private GameObject m_panel;

	[SerializeField]
	private Text m_text;

	[SerializeField]
	private Image m_icon;

	[SerializeField]
	private Button m_button1;

	[SerializeField]
	private Button m_button2;

	[SerializeField]
	private Button m_button3;

	[SerializeField]
	private Button m_button4;

	[SerializeField]
	private UIBehaviour m_panel1;
	
	[SerializeField]
	private UIBehaviour m_panel2;
	
	[SerializeField]
	private UIBehaviour m_panel3;
	
	[SerializeField]
	private UIBehaviour m_panel4;

	[SerializeField]
	private Sprite m_infoIcon;

	[SerializeField]
	private Sprite m_warningIcon;
	
	[SerializeField]
	private Sprite m_errorIcon;

	/// <summary>
	/// Callbacks for the Rewired actions; Show assigns m_xEvent only in YesNoCancel mode.
	/// </summary>
	private UnityAction m_submitEvent;
	private UnityAction m_cancelEvent;
	private UnityAction m_xEvent;
	private EButtonMode m_mode = EButtonMode.Ok;

	private List<Button> m_activeButtons = new List<Button>();
	private List<UIBehaviour> m_activePanels = new List<UIBehaviour>();

	protected override void DoSetupInputs ()
	{
		Player.controllers.maps.SetMapsEnabled(true, 7);

		Player.AddInputEventDelegate(OnSubmit, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.DialogSubmit);
		Player.AddInputEventDelegate(OnCancel, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.DialogCancel);
		
		// m_xEvent is already known here because Show stores it before the Player setter triggers
		// this setup.
		if (m_xEvent != null)
		{
			Player.AddInputEventDelegate(OnX, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.DialogX);
		}
	}

	protected override void DoResetInputs ()
	{
		Player.RemoveInputEventDelegate(OnSubmit);
		Player.RemoveInputEventDelegate(OnCancel);
		Player.RemoveInputEventDelegate(OnX);

		Player.controllers.maps.SetMapsEnabled(false, 7);
	}

	protected override void Update ()
	{
		base.Update ();

		if (Input.anyKeyDown) 
		{
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.JoystickButton0))
			{
				// Confirm keys prefer Ok over Yes, back keys prefer Cancel over No. Example: YesNo
				// is 3; 3 & 4 = 0, so Ok is absent, and 3 & 1 = 1, so Return submits button1.
				if (ModeIncludesButton(m_mode, EButton.Ok))
				{
					m_button3.OnSubmit(null);
				}
				else if (ModeIncludesButton(m_mode, EButton.Yes))
				{
					m_button1.OnSubmit(null);
				}
			}
			else if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton1))
			{
				if (ModeIncludesButton(m_mode, EButton.Cancel))
				{
					m_button4.OnSubmit(null);
				}
				else if (ModeIncludesButton(m_mode, EButton.No))
				{
					m_button2.OnSubmit(null);
				}
			}
		}
	}

	public void Show(string text, EButtonMode mode, EMessageType messageType, Player player, UnityAction buttonYesOkEvent = null, UnityAction buttonNoEvent = null, UnityAction buttonCancelEvent = null) 
	{
		m_panel.SetActive(true);

		m_activeButtons.Clear();
		m_activePanels.Clear();

		// button1 to button4 stand for Yes, No, Ok and Cancel; Yes and Ok share one callback, and
		// no mode includes both.
		SetupButton(ref m_button1, m_panel1, mode, EButton.Yes, "Yes", buttonYesOkEvent);
		SetupButton(ref m_button2, m_panel2, mode, EButton.No, "No", buttonNoEvent);
		SetupButton(ref m_button3, m_panel3, mode, EButton.Ok, "Ok", buttonYesOkEvent);
		SetupButton(ref m_button4, m_panel4, mode, EButton.Cancel, "Cancel", buttonCancelEvent);

		switch(mode)
		{
		// Ok mode assigns no cancel callback.
		case EButtonMode.Ok:
			m_submitEvent = buttonYesOkEvent; 
			break;
		case EButtonMode.OkCancel:
			m_submitEvent = buttonYesOkEvent; 
			m_cancelEvent = buttonCancelEvent; 
			break;
		case EButtonMode.YesNo:
			m_submitEvent = buttonYesOkEvent; 
			m_cancelEvent = buttonNoEvent; 
			break;
		case EButtonMode.YesNoCancel:
			m_submitEvent = buttonYesOkEvent;
			// In YesNoCancel, No goes to the DialogX action because cancel is already taken.
			m_xEvent = buttonNoEvent;
			m_cancelEvent = buttonCancelEvent; 
			break;
		}

		
		
		m_text.text = text;

		switch(messageType)
		{
		case EMessageType.Info:
			m_icon.sprite = m_infoIcon;
			break;
		case EMessageType.Warning:
			m_icon.sprite = m_warningIcon;
			break;
		case EMessageType.Error:
			m_icon.sprite = m_errorIcon;
			break;
		}

		// The icon object is always made visible here.
		m_icon.gameObject.SetActive(true);

		m_mode = mode;

		Player = player;

		// Called again after the Player setter, so the dialog follows the controller active when
		// it opens. With no controller active yet, the setter has already shown the mouse elements.
		if (Player.controllers.GetLastActiveController() != null)
		{
			ShowInputSpecificElements(Player.controllers.GetLastActiveController().type != ControllerType.Joystick, Player.controllers.GetLastActiveController().type == ControllerType.Joystick);
		}
		
	}
	
	private void Close() 
	{
		m_panel.SetActive(false);
		
		Destroy(gameObject);
	}

	private void SetupButton(ref Button button, UIBehaviour panel, EButtonMode mode, EButton buttonToCheck, string text, UnityAction buttonEvent) 
	{
		// Every button and its panel end hidden; included ones join the active lists, which
		// ShowInputSpecificElements reveals later. Close is added after the caller's event so that
		// event runs first.
		button.onClick.RemoveAllListeners();

		if (ModeIncludesButton(mode, buttonToCheck))
		{
			if (buttonEvent != null)
			{
				button.onClick.AddListener(buttonEvent);
			}
			button.onClick.AddListener(Close);
			button.GetComponentInChildren<Text>().text = text;

			m_activeButtons.Add(button);
			m_activePanels.Add(panel);
		}

		button.gameObject.SetActive(false);
		panel.gameObject.SetActive(false);
	}

	private bool ModeIncludesButton(EButtonMode mode, EButton buttonToCheck)
	{
		// Example: YesNoCancel 11 & No 2 = 2 includes No; 11 & Ok 4 = 0 excludes Ok.
		return ((int)mode & (int)buttonToCheck)!=0;
	}

	protected override void ShowInputSpecificElements (bool showMouseElements, bool showGamepadElements)
	{
		// Mouse wins when both flags are true; with both false nothing changes. Only the active
		// buttons and panels are toggled, not the base class's element lists.
		if (showMouseElements)
		{
			foreach (Button b in m_activeButtons)
			{
				b.gameObject.SetActive(true);
			}

			foreach (UIBehaviour panel in m_activePanels)
			{
				panel.gameObject.SetActive(false);
			}
		}
		else if (showGamepadElements)
		{
			foreach (Button b in m_activeButtons)
			{
				b.gameObject.SetActive(false);
			}
			
			foreach (UIBehaviour panel in m_activePanels)
			{
				panel.gameObject.SetActive(true);
			}
		}		
	}
	
	/// <summary>
	/// Submit, cancel and X each run their stored callback if set, then close.
	/// </summary>
	private void OnSubmit (InputActionEventData inputData)
	{
		if (m_submitEvent != null)
		{
			m_submitEvent();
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

	private void OnX (InputActionEventData inputData)
	{
		if (m_xEvent != null)
		{
			m_xEvent();
		}
		
		Close();
	}
}
