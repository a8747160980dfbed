/*
 * Lists what is on screen as text lines: a header with the frame count and game time, then one
 * line per parent path gathering every active, non-empty Text under it, then the vertical offset
 * of each child of every ScrollRect, the selected object's path, and finally the scene's own state
 * line when one is set. PathOf and Clean turn transforms into readable slash-joined paths.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What a screen would show, as text: the active Text components grouped by the panel (parent
/// path) that holds them, how far each shown scroll view's list is scrolled, the selected object,
/// and the scene's own state line (Scenes.State).
/// </summary>
public static class ScreenText
{
    public static void Print(TextWriter output)
    {
        // panels keeps each parent path in the order it is first met, which the dictionary's own
        // enumeration would not promise; texts holds that path's entries.
        List<string> panels = new List<string>();
        Dictionary<string, List<string>> texts = new Dictionary<string, List<string>>();
        foreach (Text text in Object.FindObjectsOfType<Text>())
        {
            // Inactive Texts and empty strings are skipped, so a HUD label that starts blank
            // appears only once it has been filled.
            if (!text.IsActive() || string.IsNullOrEmpty(text.text))
            {
                continue;
            }
            string panel = PathOf(text.transform.parent);
            if (!texts.ContainsKey(panel))
            {
                panels.Add(panel);
                texts[panel] = new List<string>();
            }
            // Newlines become " / " so that each panel stays on one output line.
            texts[panel].Add(Clean(text.name) + ": " + text.text.Replace("\n", " / "));
        }
        output.WriteLine("-- frame " + EngineLoop.FrameCount + ", " + Time.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " s");
        foreach (string panel in panels)
        {
            output.WriteLine("[" + panel + "] " + string.Join(" | ", texts[panel]));
        }
        foreach (ScrollRect view in Object.FindObjectsOfType<ScrollRect>())
        {
            foreach (Transform list in view.transform)
            {
                // Each direct child of the view is cast to RectTransform, and its y offset is
                // written with the invariant culture so the output does not depend on the
                // machine's locale.
                output.WriteLine("scrolled: " + PathOf(list) + " " + ((RectTransform)list).anchoredPosition.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected != null)
        {
            output.WriteLine("selected: " + PathOf(selected.transform));
        }
        if (Scenes.State != null)
        {
            output.WriteLine(Scenes.State());
        }
    }

    private static string PathOf(Transform transform)
    {
        string path = "";
        // The path is built by prepending each parent, so it reads from the root down. For
        // example, a Text named "Text" under Continue, under Panel, under PauseMenu(Clone) gets
        // the panel path "PauseMenu/Panel/Continue".
        for (; transform != null; transform = transform.parent)
        {
            path = path.Length > 0 ? Clean(transform.name) + "/" + path : Clean(transform.name);
        }
        return path;
    }

    private static string Clean(string name)
    {
        // Unity's Instantiate adds "(Clone)" to object names, and this removes it so that paths
        // match the prefab names.
        return name.Replace("(Clone)", "");
    }
}
