using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: builds the named scene in code and runs the engine loop on typed commands.
/// `host &lt;splash|main|gym&gt; [--data DIR] [--joysticks N]`: DIR is the save root
/// (Application.persistentDataPath, default ./data-run under the current directory); the streaming
/// assets are the repo's data/StreamingAssets; the screen is 1280 x 720.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string scene = null;
        string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "data-run");
        int joysticks = 0;
        for (int i = 0; i < args.Length; ++i)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                dataPath = Path.GetFullPath(args[++i]);
            }
            else if (args[i] == "--joysticks" && i + 1 < args.Length)
            {
                joysticks = int.Parse(args[++i], CultureInfo.InvariantCulture);
            }
            else if (scene == null && Array.IndexOf(Scenes.Names, args[i]) >= 0)
            {
                scene = args[i];
            }
            else
            {
                scene = null;
                break;
            }
        }
        if (scene == null)
        {
            Console.Error.WriteLine("usage: host <splash|main|gym> [--data DIR] [--joysticks N]");
            return 1;
        }

        Directory.CreateDirectory(dataPath);
        Application.SetPersistentDataPath(dataPath);
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        Screen.SetSize(1280, 720);
        InputSetup.Configure(joysticks);
        if (!Scenes.Load(scene))
        {
            return 1;
        }
        // One frame so that the scene's behaviours have started and listen before the first command.
        EngineLoop.Step();
        Console.WriteLine("scene " + scene + " (save root " + dataPath + "); commands: press/hold/release <action> [keyboard|mouse|joyN], axis <action> <value>, key <KeyCode>, type <text>, mouse <x> <y>, click [object], select <object>, wait <frames>, screen, quit");
        HostConsole.Run(Console.In, Console.Out);
        return 0;
    }
}
