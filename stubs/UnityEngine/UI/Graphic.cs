// Stand-in for UnityEngine.UI Graphic, Text and Image (UI): the values are kept as set, nothing
// is drawn. CrossFadeAlpha applies its target alpha to the CanvasRenderer at once (no tween).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_color = Color.white;
        [SerializeField] private bool m_raycastTarget = true;

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>Whether EventSystem.RaycastAll can hit this graphic.</summary>
        public bool raycastTarget
        {
            get { return m_raycastTarget; }
            set { m_raycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        /// <summary>Fades the renderer's alpha; the stand-in sets the target alpha at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_sprite;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }
    }
}
