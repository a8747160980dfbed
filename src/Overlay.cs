/*
 * Write-only properties push a label string into one Text and a single color into every Graphic
 * listed in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 2.5D overlay
/// </summary>
public class Overlay : MonoBehaviour
{
	[SerializeField]
	private Text m_text = null;
    [SerializeField]
    private List<Graphic> m_graphicsToColor = null;

    public string Text { set { m_text.text = value; } }
    public Color Color { set { foreach ( var graphic in m_graphicsToColor ) { graphic.color = value; } } }
}
