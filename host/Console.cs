using System;
using System.Globalization;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The typed commands, one a line: they feed the stand-in devices and step the engine loop.
/// press/hold/release/axis take an action (id or constant name) and an optional device
/// (keyboard, the default; mouse; joyN). Input set on a frame is heard on the next one, so each
/// input command steps the frames it needs: press = down one frame, up the next (2 frames);
/// hold, release, axis, key, type, mouse, click, select step 1 frame; wait N steps N frames.
/// </summary>
public static class HostConsole
{
    /// <summary>Runs the commands of input until quit or its end.</summary>
    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (!Execute(line, output))
            {
                return;
            }
        }
    }

    /// <summary>Runs one command; false on quit.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        string rest = line.Trim().Substring(words[0].Length).Trim();
        try
        {
            switch (words[0])
            {
                case "press":
                    SetAction(words, 1f);
                    EngineLoop.Step();
                    SetAction(words, 0f);
                    EngineLoop.Step();
                    break;
                case "hold":
                    SetAction(words, 1f);
                    EngineLoop.Step();
                    break;
                case "release":
                    SetAction(words, 0f);
                    EngineLoop.Step();
                    break;
                case "axis":
                    SetAction(words.Length > 3 ? new[] { words[0], words[1], words[3] } : new[] { words[0], words[1] }, float.Parse(words[2], CultureInfo.InvariantCulture));
                    EngineLoop.Step();
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    EngineLoop.Step();
                    break;
                case "type":
                    Input.TypeText(rest);
                    EngineLoop.Step();
                    break;
                case "mouse":
                    Input.SetMousePosition(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f));
                    InputDevices.MarkActive(ControllerType.Mouse);
                    EngineLoop.Step();
                    break;
                case "click":
                    InputDevices.MarkActive(ControllerType.Mouse);
                    if (rest.Length > 0)
                    {
                        RequireEventSystem().Click(FindObject(rest));
                    }
                    else
                    {
                        GameObject hit = RequireEventSystem().Click();
                        output.WriteLine("clicked " + (hit != null ? hit.name : "nothing"));
                    }
                    EngineLoop.Step();
                    break;
                case "select":
                    RequireEventSystem().SetSelectedGameObject(FindObject(rest));
                    EngineLoop.Step();
                    break;
                case "wait":
                    EngineLoop.Step(int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    ScreenText.Print(output);
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("unknown command: " + words[0] + " (press, hold, release, axis, key, type, mouse, click, select, wait, screen, quit)");
                    break;
            }
        }
        catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException || exception is ArgumentException || exception is OverflowException)
        {
            output.WriteLine("bad command: " + line.Trim() + " (" + exception.Message + ")");
        }
        catch (Exception exception)
        {
            // A listener's exception is logged and the game goes on, as in the engine's loop.
            Debug.LogException(exception);
        }
        return true;
    }

    /// <summary>Sets words[1] (the action) on the device of words[2] (keyboard when absent).</summary>
    private static void SetAction(string[] words, float value)
    {
        int action = InputSetup.ParseAction(words[1]);
        if (action < 0)
        {
            throw new ArgumentException("unknown action " + words[1]);
        }
        string device = words.Length > 2 ? words[2] : "keyboard";
        if (device == "keyboard")
        {
            InputDevices.SetAxis(ControllerType.Keyboard, 0, action, value);
        }
        else if (device == "mouse")
        {
            InputDevices.SetAxis(ControllerType.Mouse, 0, action, value);
        }
        else if (device.StartsWith("joy"))
        {
            InputDevices.SetAxis(ControllerType.Joystick, int.Parse(device.Substring(3), CultureInfo.InvariantCulture), action, value);
        }
        else
        {
            throw new ArgumentException("unknown device " + device + " (keyboard, mouse, joyN)");
        }
    }

    private static EventSystem RequireEventSystem()
    {
        if (EventSystem.current == null)
        {
            throw new ArgumentException("no event system in this scene");
        }
        return EventSystem.current;
    }

    /// <summary>
    /// The active object of that name, else the button (or object) whose shown text it is: the
    /// rows of a dialog's list share one name and differ by their text.
    /// </summary>
    private static GameObject FindObject(string name)
    {
        GameObject found = GameObject.Find(name);
        if (found != null)
        {
            return found;
        }
        foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
        {
            if (text.IsActive() && text.text == name)
            {
                UnityEngine.UI.Selectable selectable = text.GetComponentInParent<UnityEngine.UI.Selectable>();
                return selectable != null ? selectable.gameObject : text.gameObject;
            }
        }
        throw new ArgumentException("no active object named or showing " + name);
    }
}
