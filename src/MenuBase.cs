/*
 * Base for menus driven by a Rewired player: assigning Player sets up inputs once, and subclasses
 * add their own actions through DoSetupInputs, DoResetInputs and OnSetPlayer. Selection changes,
 * and the input setup or reset asked for by OnEnable and OnDisable, are stored as flags and
 * carried out in Update, reset before setup. Modal menus disable the other enabled map categories
 * on setup and re-enable them on reset. The last active controller decides whether mouse or
 * gamepad elements are shown and whether the default button gets selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Rewired;
using System.Linq;

[RequireComponent(typeof(MenuInputHandler))]
[RequireComponent(typeof(CanvasGroup))]
public abstract class MenuBase : MonoBehaviour
{
	/// <summary>
	/// Map category left enabled when a modal menu disables the background maps.
	/// </summary>
	[SerializeField]
	private int m_navigationInputMap = -1;

	[SerializeField]
	private Button m_defaultButton;

	[SerializeField]
	protected List<UIBehaviour> m_mouseSpecificElements;

	[SerializeField]
	protected List<UIBehaviour> m_gamepadSpecificElements;

	[SerializeField]
	private bool m_isModal = false;

	/// <summary>
	/// Button selected for keyboard or gamepad; subclasses may set it, and Start falls back to
	/// m_defaultButton when it is still null.
	/// </summary>
	private Button m_currentDefaultButton;

	private Player m_player;
	public Player Player
	{
		protected get
		{
			return m_player;
		}
		// Each assignment calls SetupInputs, which does nothing while inputs are already
		// initialized, then OnSetPlayer.
		set
		{
			m_player = value;

			SetupInputs();

			OnSetPlayer();
		}
	}

	/// <summary>
	/// Pairs SetupInputs with ResetInputs so that neither runs twice in a row.
	/// </summary>
	private bool m_inputsInitialized = false;

	public Button BaseDefaultButton 
	{
		get
		{
			return m_defaultButton;
		}
		set
		{
			m_defaultButton = value;
		}
	}

	public Button CurrentDefaultButton
	{
		get
		{
			return m_currentDefaultButton;
		}
		set
		{
			m_currentDefaultButton = value;
		}
	}

	private Button m_lastGUIElementUnderMouse = null;

	private bool m_requestSelectDefault = false;
	private bool m_requestClearSelectedButton = false;

	private List<ControllerMap> m_backgroundActiveMaps;

	private bool m_needSetupInputs = false;
	private bool m_needResetInputs = false;

	private MenuInputHandler m_inputHandler;

	/// <summary>
	/// When true, OnEnable and OnDisable queue no input setup or reset.
	/// </summary>
	public bool SetupOnFocus 
	{
		get;
		set;
	}

	protected virtual void DoSetupInputs() {}

	protected virtual void DoResetInputs() {}

	protected virtual void OnSetPlayer() {}

	protected virtual void Start()
	{
		m_inputHandler = GetComponent<MenuInputHandler>();

		if (m_currentDefaultButton == null || m_inputHandler == null)
		{
			m_currentDefaultButton = m_defaultButton;
		}

		ClearSelectedButton();
		SelectDefaultButton();

		m_inputHandler.OnSwitchToJoystick += OnSwitchToGamepadInput;
		m_inputHandler.OnSwitchToMouse += OnSwitchToMouseInput;
	}

	protected virtual void Update()
	{
		if (Player != null)
		{
			// With the mouse active or no controller yet, the last Button hit under the pointer is
			// remembered; later hits in the raycast list overwrite earlier ones.
			if (Player.controllers.GetLastActiveController() == null || Player.controllers.GetLastActiveController().type == ControllerType.Mouse) 
			{
				PointerEventData pointerData = new PointerEventData(EventSystem.current);
				pointerData.position = Input.mousePosition;

				var results = new List<RaycastResult>();
				EventSystem.current.RaycastAll(pointerData, results);
				
				foreach (RaycastResult result in results)
				{
					Button button = result.gameObject.GetComponent<Button>();
					if (button != null)
					{
						m_lastGUIElementUnderMouse = button;
					}
				}
			}
		}

		if (m_requestClearSelectedButton)
		{
			// Only a selection inside this menu is cleared; buttons of this menu under the pointer
			// get a pointer exit so they drop their hover state.
			if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(transform))
			{
				EventSystem.current.SetSelectedGameObject(null);
			}

			PointerEventData pointerData = new PointerEventData(EventSystem.current);
			pointerData.position = Input.mousePosition;
			
			var results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pointerData, results);
			
			foreach (RaycastResult result in results)
			{
				Button button = result.gameObject.GetComponent<Button>();
				if (button != null && button.transform.IsChildOf(transform))
				{
					button.OnPointerExit(pointerData);
				}
			}
			m_requestClearSelectedButton = false;
		}

		if (m_requestSelectDefault)
		{
			// Clearing first makes the default button receive a fresh select event even if it was
			// already selected, since the event system ignores selecting the current object again.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(m_currentDefaultButton.gameObject);
			m_requestSelectDefault = false;
		}

		// Reset runs before setup, so a disable and an enable in the same frame end with inputs
		// set up again.
		if (m_needResetInputs)
		{
			ResetInputs();
			m_needResetInputs = false;
		}

		if (m_needSetupInputs)
		{
			SetupInputs();
			m_needSetupInputs = false;
		}
	}
	
	/// <summary>
	/// Setup is only flagged here and runs in the next Update.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (!SetupOnFocus)
		{
			m_needSetupInputs = true;
		}
	}
	
	protected virtual void OnDisable()
	{
		if (!SetupOnFocus)
		{
			m_needResetInputs = true;
		}
	}
	
	protected virtual void OnDestroy()
	{
		// Inputs are reset at once, since this object gets no later Update.
		ResetInputs();
	}

	protected virtual void OnSwitchToMouseInput() 
	{
		ShowInputSpecificElements(true, false);
	}
	
	protected virtual void OnSwitchToGamepadInput()
	{
		ShowInputSpecificElements(false, true);
	}

	protected void SelectDefaultButton()
	{
		// Queued only when a non-mouse controller was last active and a default exists, so mouse
		// users get no preselected button.
		if (Player != null 
		    && Player.controllers.GetLastActiveController() != null 
		    && Player.controllers.GetLastActiveController().type != ControllerType.Mouse
		    && m_currentDefaultButton != null)
		{
			m_requestSelectDefault = true;
		}
	}

	protected void ClearSelectedButton()
	{
		// Also drops a pending default selection, so the clear wins when both were requested.
		if (m_currentDefaultButton != null)
		{
			m_requestSelectDefault = false;
			m_requestClearSelectedButton = true;
		}
	}

	public void SetInteractable(bool interactable)
	{
		GetComponent<CanvasGroup>().interactable = interactable;
	}

	protected virtual void ShowInputSpecificElements(bool showMouseElements, bool showGamepadElements)
	{
		foreach (UIBehaviour ui in m_mouseSpecificElements)
		{
			ui.gameObject.SetActive(showMouseElements);
		}
		
		foreach (UIBehaviour ui in m_gamepadSpecificElements)
		{
			ui.gameObject.SetActive(showGamepadElements);
		}	
	}

	protected void SetupInputs()
	{
		// Runs once per ResetInputs and only once a player is set.
		if (!m_inputsInitialized && Player != null)
		{
			bool hasInput = true;
			IList<InputActionSourceData> sources = Player.GetCurrentInputSources(RewiredActions.UIInputCheck);
			
			foreach (InputActionSourceData data in sources)
			{
				// Any source of the action without an element map counts as having no usable input.
				if (data.actionElementMap == null)
				{
					hasInput = false;
					break;
				}
			}
			
			hasInput &= Player.controllers.GetLastActiveController() != null;

			if (!hasInput || Player.controllers.GetLastActiveController().type == ControllerType.Mouse) 
			{
				GetComponent<CanvasGroup>().blocksRaycasts = true;
			}
			else if (m_currentDefaultButton != null)
			{
				m_requestSelectDefault = true;
			}

			if (m_isModal)
			{
				DisableBackgroundMaps();
			}

			DoSetupInputs();

			// Example: with the keyboard last active and mapped sources, hasInput is true, the
			// default is queued, and mouse elements stay shown because the type isn't Joystick.
			// With no active controller, hasInput is false, raycasts are enabled and only mouse
			// elements show.
			ShowInputSpecificElements(hasInput ? Player.controllers.GetLastActiveController().type != ControllerType.Joystick : true, 
			                          hasInput ? Player.controllers.GetLastActiveController().type == ControllerType.Joystick : false);
			
			m_inputsInitialized = true;
		}
	}
	
	protected void ResetInputs()
	{
		if (m_inputsInitialized)
		{
			// Subclass hooks run before the background maps come back.
			DoResetInputs();

			if (m_isModal)
			{
				RestoreBackgroundMaps();
			}

			m_inputsInitialized = false;
		}
	}

	protected void DisableBackgroundMaps()
	{
		// Records every enabled map outside the navigation category, then disables whole
		// categories by id, so all maps sharing such a category are turned off.
		m_backgroundActiveMaps = Player.controllers.maps.GetAllMaps().Where((map) => { return map.enabled && map.categoryId != m_navigationInputMap; }).ToList();
		
		foreach (ControllerMap map in m_backgroundActiveMaps)
		{
			Player.controllers.maps.SetMapsEnabled(false, map.categoryId);
		}
	}

	protected void RestoreBackgroundMaps()
	{
		// Null until a modal setup has recorded maps.
		if (m_backgroundActiveMaps == null)
		{
			return;
		}

		foreach (ControllerMap map in m_backgroundActiveMaps)
		{
			Player.controllers.maps.SetMapsEnabled(true, map.categoryId);
		}
	}
}
