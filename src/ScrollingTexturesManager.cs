/*
 * Each frame, moves the main texture offset of every listed material by its speed times the frame
 * time. Entries without a material are skipped.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Component dedicated to processing textures that are applied to scrolling surfaces (e.g. water).
/// </summary>
public class ScrollingTexturesManager : MonoBehaviour
{
	[System.Serializable]
    private struct SScrollingTexture
    {
        public Material	Material;
        public Vector2	Speed;
    }

    [SerializeField]
    private List<SScrollingTexture>	m_scrollingTextures;

    private void Update()
    {
        for (int i = 0, max = m_scrollingTextures.Count; i < max; i++)
        {
            SScrollingTexture scrollingTexture = m_scrollingTextures[i];
            if (scrollingTexture.Material != null)
            {
                float newXOffset = scrollingTexture.Material.mainTextureOffset.x + scrollingTexture.Speed.x * Time.deltaTime;
                float newYOffset = scrollingTexture.Material.mainTextureOffset.y + scrollingTexture.Speed.y * Time.deltaTime;
                // Offsets beyond ±1 are pulled back by one whole unit, so the values stay small;
                // for example, 1.02 becomes 0.02 and -1.3 becomes -0.3.
                if (Mathf.Abs(newXOffset) > 1.0f)
                    newXOffset -= Mathf.Sign(newXOffset);

                if (Mathf.Abs(newYOffset) > 1.0f)
                    newYOffset -= Mathf.Sign(newYOffset);

                scrollingTexture.Material.mainTextureOffset = new Vector2(newXOffset, newYOffset);
            }
        }
    }
}
