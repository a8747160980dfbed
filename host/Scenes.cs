using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The scenes the host can build, by name: what a scene file would hold, built in code. Also the
/// loader of SceneManager.LoadScene (which clears the scene first).
/// </summary>
public static class Scenes
{
    /// <summary>The names Load knows.</summary>
    public static readonly string[] Names = { "splash", "main", "gym" };

    /// <summary>The scene's state line for the screen command, set by the scene built (null: none).</summary>
    public static Func<string> State;

    /// <summary>Builds the named scene; false when the name is unknown.</summary>
    public static bool Load(string name)
    {
        SceneManager.SceneLoader = loaded => Load(loaded);
        State = null;
        switch (name)
        {
            case "splash":
                SplashScene.Build();
                return true;
            case "main":
                MainScene.Build();
                return true;
            case "gym":
                GymScene.Build();
                return true;
            default:
                Debug.LogError("Unknown scene: " + name);
                return false;
        }
    }
}
