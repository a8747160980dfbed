using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Watches the last active Rewired controller and switches the menu between mouse mode (cursor
/// shown, raycasts on, no selection) and keyboard/joystick mode (cursor hidden, raycasts off,
/// something selected).
/// </summary>
public class MenuInputHandler : MonoBehaviour
{
    public delegate void InputSwitchEvent();

    /// <summary>
    /// Raised after the menu has switched, so listeners see the new cursor and selection state.
    /// </summary>
    public event InputSwitchEvent OnSwitchToJoystick;
    public event InputSwitchEvent OnSwitchToKeyboard;
    public event InputSwitchEvent OnSwitchToMouse;

    [SerializeField]
    private Selectable m_defaultItem;

    [SerializeField]
    private bool m_blocksRaycasts = true;

    [SerializeField]
    private bool m_keepPreviousSelectedItem;

    [SerializeField]
    private bool m_ignoreKeyboard;

    private ControllerType m_controllerType;

    /// <summary>
    /// Starts true so the first assigned controller seen always triggers a switch, even if it
    /// matches the default controller type.
    /// </summary>
    private bool m_isDirty = true;

    public Selectable DefaultItem
    {
        set { m_defaultItem = value; }
    }

    public bool Joystick { get { return m_controllerType == ControllerType.Joystick; } }

    public bool Keyboard { get { return m_controllerType == ControllerType.Keyboard; } }

    public bool Mouse { get { return m_controllerType == ControllerType.Mouse; } }

    void OnEnable()
    {
        // Forces a fresh switch on every enable, because the device may have changed while this
        // menu was inactive.
        m_isDirty = true;

        if (EventSystem.current != null &&
            EventSystem.current.currentSelectedGameObject != null &&
            !m_keepPreviousSelectedItem)
        {
            // Clears a selection left over from another menu unless m_keepPreviousSelectedItem
            // asks to keep it.
            EventSystem.current.SetSelectedGameObject(null, new BaseEventData(EventSystem.current));
        }
    }

    void Start()
    {
        // add canvas group to allow us to enable/disable all raycasts in real time
        if (m_blocksRaycasts && !GetComponent<CanvasGroup>())
        {
            // The added group starts with raycasts off; SwitchToMouse turns them on once the mouse
            // is the active device.
            var group = gameObject.AddComponent<CanvasGroup>();

            group.interactable = true;
            group.blocksRaycasts = false;
            group.ignoreParentGroups = false;
        }

        // start by selecting the default item
        if (m_defaultItem != null)
        {
            m_defaultItem.Select();
        }
    }

    void Update()
    {
        // detect the current device used.
        Controller controller = ReInput.controllers.GetLastActiveController();

        // Controllers that are not assigned to a player are ignored, so unassigned devices cannot
        // flip the menu mode.
        if (controller != null &&
            ReInput.controllers.IsControllerAssigned(controller.type, controller.id))
        {
            // With m_ignoreKeyboard set, changes to the keyboard never mark the state dirty, so
            // moving to the keyboard leaves the current mode as it is.
            m_isDirty = m_isDirty ||
                        (!m_ignoreKeyboard && controller.type != m_controllerType) ||
                        (m_ignoreKeyboard && controller.type != m_controllerType && controller.type != ControllerType.Keyboard);

            // the element event is sent only if the last controller used was different than the one currently in use
            if (m_isDirty)
            {
                switch (controller.type)
                {
                    case ControllerType.Mouse:
                        SwitchToMouse();
                        if (OnSwitchToMouse != null)
                        {
                            OnSwitchToMouse();
                        }
                        break;

                    case ControllerType.Keyboard:
                        // An ignored keyboard still falls through to the update of
                        // m_controllerType below, so later keyboard frames do not repeat this
                        // check.
                        if (!m_ignoreKeyboard)
                        {
                            SwitchToJoystickOrKeyboard();
                            if (OnSwitchToKeyboard != null)
                            {
                                OnSwitchToKeyboard();
                            }
                        }
                        break;

                    case ControllerType.Joystick:
                        SwitchToJoystickOrKeyboard();
                        if (OnSwitchToJoystick != null)
                        {
                            OnSwitchToJoystick();
                        }
                        break;
                }

                // Remember the type even when nothing was switched, so the same device does not
                // re-trigger every frame.
                m_controllerType = controller.type;
                m_isDirty = false;
            }
        }
    }

    private void SwitchToMouse()
    {

        // enable raycast feature
        // will be used to let the mouse select the ui elements
        if (m_blocksRaycasts)
        {
            var group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.blocksRaycasts = true;
            }
        }

        // show the mouse cursor
        if (!Cursor.visible)
        {
            Cursor.visible = true;
        }

        // Clearing the selection keeps a keyboard-style highlight from staying next to the mouse
        // hover.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            EventSystem.current.SetSelectedGameObject(null, new BaseEventData(EventSystem.current));
        }

        // hover every selectable ui element under the mouse cursor
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        // Hovers whatever is already under a stationary cursor, so the user does not have to move
        // the mouse to get highlight feedback.
        pointer.position = Input.mousePosition;

        List<RaycastResult> hoveredItems = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, hoveredItems);

        foreach (RaycastResult result in hoveredItems)
        {
            Selectable selectable = result.gameObject.GetComponent<Selectable>();
            if (selectable != null)
            {
                selectable.OnPointerEnter(pointer);
            }
        }
    }

    /**
     * Switch to keyboard or joystick. 
     * 
     * Keyboard and joystick are managed the same way: the selectables under the mouse cursor
     * lose their hover state and get selected; if nothing ends up selected, the default item is.
     */
    private void SwitchToJoystickOrKeyboard()
    {

        // hide mouse cursor, so any joystick/keyboard force causes no issues.
        if (Cursor.visible)
        {
            Cursor.visible = false;
        }

        // get all raycast items under the mouse position, running through all layers.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;

        List<RaycastResult> hoveredItems = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, hoveredItems);

        foreach (RaycastResult result in hoveredItems)
        {
            Selectable selectable = result.gameObject.GetComponent<Selectable>();
            if (selectable != null)
            {
                // Leave the hover state before selecting so the element does not show hovered and
                // selected at once; if several elements overlap, the last one selected keeps
                // focus.
                selectable.OnPointerExit(pointer);
                     
                // sets focus
				selectable.Select();
            }
        }

        // disable the raycasts feature after mouse stops being used, once the items under the
        // cursor have been found.
        if (m_blocksRaycasts)
        {
            var group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.blocksRaycasts = false;
            }
        }

        // Falls back to the default item only when nothing under the cursor could be selected.
        if (EventSystem.current.currentSelectedGameObject == null && m_defaultItem != null)
        {
            EventSystem.current.SetSelectedGameObject(m_defaultItem.gameObject, new BaseEventData(EventSystem.current));
        }
    }
}
