// Stand-in for UnityEngine.UI Toggle and ToggleGroup (UI): isOn raises onValueChanged when the
// value changes; a toggle turned on in a group turns the group's other toggles off, and the last
// one on stays on unless the group allows switching off. A click or a submit flips it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Toggle and ToggleGroup keep each other in step: enabling registers a toggle with its group,
    /// disabling unregisters it, and Set asks the group to clear the others.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private ToggleGroup m_group;
        [SerializeField] private bool m_isOn;

        public ToggleGroup group
        {
            set
            {
                SetToggleGroup(value, true);
            }
        }

        public bool isOn
        {
            get { return m_isOn; }
            set { Set(value); }
        }

        private void OnEnable()
        {
            SetToggleGroup(m_group, false);
        }

        private void OnDisable()
        {
            SetToggleGroup(null, false);
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            ToggleGroup oldGroup = m_group;
            if (m_group != null)
            {
                m_group.UnregisterToggle(this);
            }
            if (setMemberValue)
            {
                m_group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (newGroup != oldGroup && m_isOn)
                {
                    newGroup.NotifyToggleOn(this);
                }
            }
        }

        private void Set(bool value)
        {
            if (m_isOn == value)
            {
                return;
            }
            m_isOn = value;
            if (m_group != null && IsActive())
            {
                if (m_isOn || (!m_group.AnyTogglesOn() && !m_group.allowSwitchOff))
                {
                    m_isOn = true;
                    m_group.NotifyToggleOn(this);
                }
            }
            onValueChanged.Invoke(m_isOn);
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        /// <summary>
        /// Any pointer button flips the toggle here; Unity's Toggle ignores all but the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_allowSwitchOff;
        private readonly List<Toggle> m_toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_allowSwitchOff; }
        }

        /// <summary>Turns every other registered toggle off.</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            // No membership check here; Unity throws ArgumentException for a toggle outside the
            // group.
            foreach (Toggle other in m_toggles.ToArray())
            {
                if (other != toggle)
                {
                    other.isOn = false;
                }
            }
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_toggles.Contains(toggle))
            {
                m_toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_toggles.Remove(toggle);
        }

        public bool AnyTogglesOn()
        {
            return m_toggles.Exists(t => t.isOn);
        }
    }
}
