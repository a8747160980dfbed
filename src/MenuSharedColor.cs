/*
 * Tints groups of UI graphics with one shared color per group, scaling alpha per graphic, and runs
 * in the editor as well as in play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode()]
public class MenuSharedColor : MonoBehaviour
{
    [System.Serializable]
    private struct GraphicsColor
    {
        public List<GraphicOpacity> graphics;
        public Color color;
    }
    [System.Serializable]
    private struct GraphicOpacity
    {
        public Graphic graphic;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        public float opacity;
    }

    [SerializeField]
    private List<GraphicsColor> m_graphics;

    private void Start()
    {
        foreach (GraphicsColor graphicsColor in m_graphics)
        {
            foreach (GraphicOpacity graphicsOpacity in graphicsColor.graphics)
            {
                // Alpha is the shared alpha times the graphic's opacity, so 0.8 with opacity 0.5
                // gives 0.4; this is applied only once, in Start.
                graphicsOpacity.graphic.color = new Color(graphicsColor.color.r, graphicsColor.color.g , graphicsColor.color.b, graphicsColor.color.a * graphicsOpacity.opacity);
            }
        }
    }

}
