// Stand-in for UnityEngine.UI ScrollRect and the layout groups (UI): the values are kept as set;
// of the layout engine, only a vertical group places its rows, in LateUpdate as its layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_padding; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_spacing;

        public float spacing
        {
            get { return m_spacing; }
            set { m_spacing = value; }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Places the active children top-down, as the engine does from the top edge: row i at
        /// y = -(padding.top + the heights and spacings above it + its height * (1 - pivot.y)).
        /// Children queued for destruction are gone before the engine's layout pass.
        /// </summary>
        private void LateUpdate()
        {
            float top = padding.top;
            foreach (Transform child in transform)
            {
                RectTransform row = child as RectTransform;
                if (row != null && row.gameObject.activeSelf && !row.gameObject.m_destroyPending)
                {
                    row.anchoredPosition = new Vector2(row.anchoredPosition.x, -(top + row.sizeDelta.y * (1f - row.pivot.y)));
                    top += row.sizeDelta.y + spacing;
                }
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_cellSize = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get { return m_cellSize; }
            set { m_cellSize = value; }
        }
    }
}
