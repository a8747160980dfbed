using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The splash scene: a full-screen image that fades in; the start action (6) fades it out and
/// loads the main scene.
/// </summary>
public static class SplashScene
{
    public static void Build()
    {
        GameObject root = new GameObject("Splash");
        root.AddComponent<Canvas>();
        GameObject imageObject = new GameObject("SplashImage");
        imageObject.transform.SetParent(root.transform, false);
        Image image = imageObject.AddComponent<Image>();
        image.rectTransform.localPosition = new Vector3(640, 360, 0);
        image.rectTransform.sizeDelta = new Vector2(1280, 720);
        SplashScreen splash = root.AddComponent<SplashScreen>();
        Fields.Set(splash, "m_splashImage", image);
        Fields.Set(splash, "m_loadLevel", "main");
    }
}
