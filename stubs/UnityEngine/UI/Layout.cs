// Stand-in for UnityEngine.UI ScrollRect and the layout groups (UI): no layout engine, the values
// are only kept as set.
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
