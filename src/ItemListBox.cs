/*
 * Shows a list dialog. Show rebuilds one button per string under the list panel, wires OK and
 * Cancel to the caller's callbacks plus Close, and sets the player last, which runs MenuBase input
 * setup and this class's DoSetupInputs. Item buttons report back through delegates: a highlight
 * scrolls the list to keep the row visible, a selection marks one row, and a validation selects
 * it, runs the OK callback and closes. Every path that answers the dialog ends in Close, which
 * destroys the object so MenuBase.OnDestroy releases the inputs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Rewired;

public class ItemListBox : MenuBase 
{
	[SerializeField]
	private ItemListButton m_itemPrefab;

	[SerializeField]
	private GameObject m_panel;

	[SerializeField]
	private GameObject m_listPanel;

	[SerializeField]
	private ScrollRect m_scrollView;

	[SerializeField]
	private Text m_text;

	[SerializeField]
	private Image m_icon;

	[SerializeField]
	private Button m_okButton;

	[SerializeField]
	private Button m_cancelButton;

	/// <summary>
	/// Row chosen by a click or a validation; SelectedItem reads its label, so an OK callback can
	/// query it.
	/// </summary>
	private ItemListButton m_selectedItem;

	private ItemListButton m_highlightedItem;

	private UnityAction m_okEvent;

	private UnityAction m_cancelEvent;

	/// <summary>
	/// Reads the selected row's child Text; with nothing selected, e.g. OK pressed before any row
	/// was clicked, it is empty.
	/// </summary>
	public string SelectedItem
	{
		get
		{
			return m_selectedItem != null ? m_selectedItem.GetComponentInChildren<Text>().text : string.Empty;
		}
	}

	/// <summary>
	/// Enables the input maps of category 5 and listens for DialogCancel; DoResetInputs undoes
	/// both, removing the delegate before disabling the maps.
	/// </summary>
	protected override void DoSetupInputs ()
	{
		Player.controllers.maps.SetMapsEnabled(true, 5);

		Player.AddInputEventDelegate(OnCancel, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredActions.DialogCancel);
	}

	protected override void DoResetInputs ()
	{
		Player.RemoveInputEventDelegate(OnCancel);

		Player.controllers.maps.SetMapsEnabled(false, 5);
	}

	/// <summary>
	/// Runs on every Player assignment, so rows created in Show before the player was set still
	/// receive it.
	/// </summary>
	protected override void OnSetPlayer ()
	{
		base.OnSetPlayer ();
		
		foreach (ItemListButton itemListButton in GetComponentsInChildren<ItemListButton>()) 
		{
			itemListButton.Player = Player;
		}
	}

	protected override void Update ()
	{
		base.Update ();

		// Return or the first joystick button goes through the OK button's submit handling, so it
		// runs the same listeners as a click: the caller's callback, then Close. Escape or the
		// second joystick button does the same for Cancel.
		if (Input.anyKeyDown) 
		{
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

	public void Show(string text, Sprite iconImage, UnityAction okButtonEvent, UnityAction cancelButtonEvent, string[] items, string emptyListText, Player player) 
	{
		m_panel.SetActive(true);

		m_okEvent = okButtonEvent;
		// Listeners are cleared first so a repeated Show doesn't stack callbacks; Close is added
		// after the caller's event so the callback runs first.
		m_okButton.onClick.RemoveAllListeners();
		m_okButton.onClick.AddListener(okButtonEvent);
		m_okButton.onClick.AddListener(Close);

		m_cancelEvent = cancelButtonEvent;
		m_cancelButton.onClick.RemoveAllListeners();
		m_cancelButton.onClick.AddListener(cancelButtonEvent);
		m_cancelButton.onClick.AddListener(Close);

		// Rows from a previous Show are removed so the list holds only this call's items.
		var children = new List<GameObject>();

		foreach (Transform child in m_listPanel.transform)
		{
			children.Add(child.gameObject);
		}

		children.ForEach((child) => { Object.Destroy(child); });

		// An empty array gets one placeholder row showing emptyListText; its delegates stay null,
		// so it reports nothing back, and no default button is chosen.
		if (items.Length == 0) 
		{
			ItemListButton itemButton = Object.Instantiate(m_itemPrefab);
			itemButton.transform.SetParent(m_listPanel.transform, false);
			itemButton.Player = Player;

			itemButton.GetComponentInChildren<Text>().text = emptyListText;
		}
		else
		{
			ItemListButton firstItemButton = null;
			Button previousItemButton = null;
			int index = 0;

			foreach (string item in items) 
			{
				ItemListButton itemButton = Object.Instantiate(m_itemPrefab);
				itemButton.transform.SetParent(m_listPanel.transform, false);
				itemButton.Player = Player;
				itemButton.Index = index;

				itemButton.GetComponentInChildren<Text>().text = item;
				itemButton.OnSelected = SetSelectedItem;
				itemButton.OnHighlighted = SetHighlightedItem;
				itemButton.OnValidated = OnValidateItem;

				// Explicit navigation allows only the links set here: up to the previous row, and,
				// just below, down from the previous row to this one. The first row has no up link
				// and the last no down link, so movement stops at both ends.
				Navigation navigation;
				navigation = new Navigation();
				navigation.mode = Navigation.Mode.Explicit;
				navigation.selectOnUp = previousItemButton ? previousItemButton : null;
				itemButton.GetComponent<Button>().navigation = navigation;

				if (previousItemButton)
				{
					Navigation prevNavigation = previousItemButton.navigation;
					prevNavigation.selectOnDown = itemButton.GetComponent<Button>();
					previousItemButton.navigation = prevNavigation;
				}

				if (firstItemButton == null) 
				{
					firstItemButton = itemButton;
				}

				previousItemButton = itemButton.GetComponent<Button>();			
				index++;
			}

			// The first row becomes the default, which MenuBase selects when a non-mouse
			// controller is active.
			CurrentDefaultButton = firstItemButton.GetComponent<Button>();
			GetComponent<MenuInputHandler>().DefaultItem = firstItemButton.GetComponent<Button>();
		}
		
		m_text.text = text;

		// Without an icon the image object is hidden.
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

		// Set last: the setter runs SetupInputs, which may queue selecting the default row, and
		// OnSetPlayer, which passes the player to every row.
		Player = player;
	}

	/// <summary>
	/// Destroying the object triggers MenuBase.OnDestroy, which resets this dialog's inputs.
	/// </summary>
	private void Close() 
	{
		m_panel.SetActive(false);
		
		Destroy(gameObject);
	}

	/// <summary>
	/// Repeating the current row is ignored; otherwise the old row's flag is cleared before the new
	/// one is set, and null clears the selection.
	/// </summary>
	private void SetSelectedItem(ItemListButton item)
	{
		if (m_selectedItem == item)
		{
			return;
		}

		if (m_selectedItem != null)
		{
			m_selectedItem.Selected = false;
		}
		m_selectedItem = item;
		if (m_selectedItem != null)
		{
			m_selectedItem.Selected = true;
		}
		
	}

	private void SetHighlightedItem(ItemListButton item)
	{
		if (m_highlightedItem == item)
		{
			return;
		}

		// prevIndex stays -1 on the first highlight, so goingDown is false and the upward branch
		// is used.
		int prevIndex = -1;
		if (m_highlightedItem != null)
		{
			prevIndex = m_highlightedItem.Index;
		}

		m_highlightedItem = item;
		if (m_highlightedItem != null)
		{
			int currIndex = m_highlightedItem.Index;
			
			bool goingDown = prevIndex >= 0 && currIndex > prevIndex;

			RectTransform rt = m_highlightedItem.GetComponent<RectTransform>();
			RectTransform svrt = m_scrollView.GetComponent<RectTransform>();
			RectTransform lprt = m_listPanel.GetComponent<RectTransform>();
			// One row's step is its height plus the layout spacing. Example: height 30 and spacing
			// 10 give a step of 40; a 170-high view then holds FloorToInt(4.25) = 4 whole rows.
			float itemVerticalSize = rt.sizeDelta.y + m_listPanel.GetComponent<VerticalLayoutGroup>().spacing;
			int numItemsInView = Mathf.FloorToInt(svrt.sizeDelta.y/itemVerticalSize);
			if (goingDown)
			{
				// The sum of the row's and the list's anchored y places the row relative to the
				// view's top; a distance larger than the view height counts as below the view.
				if (Mathf.Abs(rt.anchoredPosition.y + lprt.anchoredPosition.y) > svrt.sizeDelta.y)
				{
					// shift the list so that the highlighted item is at the bottom of the view
					int bottomIndex = (currIndex + 1) - numItemsInView;
					// Continuing the example, highlighting row 6 gives bottomIndex 7 - 4 = 3, so
					// the list moves to 3 * 40 = 120 and rows 3 to 6 fill the view.
					lprt.anchoredPosition = new Vector2(lprt.anchoredPosition.x, bottomIndex * itemVerticalSize);
				}
			}
			else if (!goingDown)
			{
				// A sum at or above zero counts as the row at or above the view's top; the list is
				// then offset by currIndex steps so that row sits at the top, e.g. row 2 gives 80.
				if (rt.anchoredPosition.y + lprt.anchoredPosition.y >= 0)
				{
					lprt.anchoredPosition = new Vector2(lprt.anchoredPosition.x, currIndex * itemVerticalSize);
				}
			}
		}
		
	}

	/// <summary>
	/// Selecting before the OK callback lets that callback read SelectedItem.
	/// </summary>
	private void OnValidateItem(ItemListButton item)
	{
		SetSelectedItem(item);

		if (m_okEvent != null)
		{
			m_okEvent();
		}

		Close();
	}

	/// <summary>
	/// Runs the OK callback and closes, like OnValidateItem but without changing the selection.
	/// </summary>
	private void OnSubmit (InputActionEventData inputData)
	{
		if (m_okEvent != null)
		{
			m_okEvent();
		}
		
		Close();
	}

	/// <summary>
	/// Registered for DialogCancel in DoSetupInputs.
	/// </summary>
	private void OnCancel (InputActionEventData inputData)
	{
		if (m_cancelEvent != null)
		{
			m_cancelEvent();
		}
	
		Close();
	}
}
