/*
 * Swaps this Image's sprite between an on sprite and an off sprite. The On property is write-only.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class MenuDot : MonoBehaviour
{
    [SerializeField]
    private Sprite m_onSprite;
    [SerializeField]
    private Sprite m_offSprite;

    public bool On
    {
        set
        {
            GetComponent<Image>().sprite = value ? m_onSprite : m_offSprite;
        }
    }
}
