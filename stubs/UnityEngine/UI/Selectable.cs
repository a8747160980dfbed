// Stand-in for UnityEngine.UI Selectable and Navigation (UI): selection through the EventSystem,
// interactable (with the CanvasGroup chain), explicit navigation kept as set; automatic navigation
// up and down goes to the previous and next sibling, as in a vertical list. Hover and selection
// have no visual state here: those handlers only exist to be called.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_mode;
        [SerializeField] private Selectable m_selectOnUp;
        [SerializeField] private Selectable m_selectOnDown;

        public Mode mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public Selectable selectOnUp
        {
            get { return m_selectOnUp; }
            set { m_selectOnUp = value; }
        }

        public Selectable selectOnDown
        {
            get { return m_selectOnDown; }
            set { m_selectOnDown = value; }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        [SerializeField] private Navigation m_navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] private bool m_interactable = true;

        public Navigation navigation
        {
            get { return m_navigation; }
            set { m_navigation = value; }
        }

        /// <summary>Turning it off deselects the object if it is the EventSystem's selection.</summary>
        public bool interactable
        {
            set
            {
                m_interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>interactable, and no CanvasGroup above (up to one ignoring its parents) forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    stop |= group.ignoreParentGroups;
                }
                if (stop)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>Makes this object the EventSystem's selection.</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual Selectable FindSelectableOnUp()
        {
            return FindSelectableVertical(-1, m_navigation.selectOnUp);
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return FindSelectableVertical(1, m_navigation.selectOnDown);
        }

        /// <summary>Explicit: the target set; automatic: the nearest active, interactable sibling that way.</summary>
        private Selectable FindSelectableVertical(int step, Selectable explicitTarget)
        {
            if (m_navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            if (m_navigation.mode != Navigation.Mode.Automatic || transform.parent == null)
            {
                return null;
            }
            List<Transform> siblings = transform.parent.m_children;
            for (int i = siblings.IndexOf(transform) + step; i >= 0 && i < siblings.Count; i += step)
            {
                Selectable selectable = siblings[i].GetComponent<Selectable>();
                if (selectable != null && selectable.IsActive() && selectable.IsInteractable())
                {
                    return selectable;
                }
            }
            return null;
        }

        /// <summary>A press selects the object when it is interactable and navigable.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
