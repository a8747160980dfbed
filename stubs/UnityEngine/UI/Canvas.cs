// Stand-in for the UI parts of namespace UnityEngine (UI module): Canvas, CanvasGroup,
// CanvasRenderer and RectOffset; values kept as set, nothing drawn.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        [SerializeField] private Camera m_worldCamera;

        public Camera worldCamera
        {
            get { return m_worldCamera; }
            set { m_worldCamera = value; }
        }
    }

    /// <summary>interactable is read by Selectable.IsInteractable, blocksRaycasts by
    /// EventSystem.RaycastAll; ignoreParentGroups stops the walk up the hierarchy.</summary>
    public class CanvasGroup : Component
    {
        [SerializeField] private bool m_interactable = true;
        [SerializeField] private bool m_blocksRaycasts = true;
        [SerializeField] private bool m_ignoreParentGroups;

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_blocksRaycasts; }
            set { m_blocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_ignoreParentGroups; }
            set { m_ignoreParentGroups = value; }
        }
    }

    public class CanvasRenderer : Component
    {
        private float m_alpha = 1f;

        public void SetAlpha(float alpha)
        {
            m_alpha = alpha;
        }

        public float GetAlpha()
        {
            return m_alpha;
        }
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_left;
        [SerializeField] private int m_right;
        [SerializeField] private int m_top;
        [SerializeField] private int m_bottom;

        public RectOffset()
        {
        }

        /// <summary>
        /// Unity's left, right and bottom can also be read, but here they have setters only; top
        /// alone has a getter.
        /// </summary>
        public int left
        {
            set { m_left = value; }
        }

        public int right
        {
            set { m_right = value; }
        }

        public int top
        {
            get { return m_top; }
            set { m_top = value; }
        }

        public int bottom
        {
            set { m_bottom = value; }
        }
    }
}
