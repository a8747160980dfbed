/*
 * Turns pointer and UI events on a list row into calls to its owner's delegates: a UI selection
 * reports a highlight, OnClick validates for keyboard or joystick and selects otherwise, and two
 * pointer-downs within 0.3 seconds validate. Update drops a pending first click once that delay
 * has passed, and each call checks its delegate for null first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemListButton : MonoBehaviour, IPointerDownHandler, ISelectHandler 
{
	public delegate void OnSelectedAction(ItemListButton item);
	public delegate void OnHighlighteddAction(ItemListButton item);
	public delegate void OnValidatedAction(ItemListButton item);

	public OnSelectedAction OnHighlighted
	{
		get;
		set;
	}

	public OnSelectedAction OnSelected
	{
		get;
		set;
	}

	public OnValidatedAction OnValidated
	{
		get;
		set;
	}

	public Rewired.Player Player
	{
		get;
		set;
	}

	public int Index
	{
		get;
		set;
	}

	private const float m_dbClickDelay = 0.3f;

	private bool m_selected;
	public bool Selected
	{
		get
		{
			return m_selected;
		}
		set
		{
			m_selected = value;
		}
	}

	private float m_lastClickTime;

	private bool m_clickedOnce = false;

	public object AttachedObject 
	{
		get;
		set;
	}

	/// <summary>
	/// Example: presses at 1.0 s and 1.2 s validate; if the second comes at 1.4 s, Update has
	/// already cleared the first one after 1.3 s, so that press starts a new pair.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if (m_clickedOnce)
		{
			m_clickedOnce = false;
			Validate();
		}
		else
		{
			m_clickedOnce = true;
			m_lastClickTime = Time.time;
		}
	}

	public void Update()
	{
		if (m_clickedOnce && Time.time - m_lastClickTime > m_dbClickDelay)
		{
			m_clickedOnce = false;
		}
	}

	public void Select()
	{
		if (OnSelected != null)
		{
			OnSelected(this);
		}
	}

	public void Validate()
	{
		if (OnValidated != null)
		{
			OnValidated(this);
		}
	}

	public void OnSelect (BaseEventData eventData)
	{
		if (OnHighlighted != null)
		{
			OnHighlighted(this);
		}
	}

	public void OnClick ()
	{
		if (Player.controllers.GetLastActiveController().type == Rewired.ControllerType.Joystick
		    || Player.controllers.GetLastActiveController().type == Rewired.ControllerType.Keyboard)
		{
			Validate();
		}
		else
		{
			Select();
		}
	}
}
