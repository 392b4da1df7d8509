// A stand-in for the Unity player, not Unity itself: it builds what the scene would hold, runs
// the components' lifecycle, and reads typed commands from standard input in place of a mouse
// and keyboard.
using System;
using System.Globalization;
using System.Text;
using HarmonicOscillator.Unity.Simulation;
using HarmonicOscillator.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

internal static class Program
{
    private const float DefaultFrameSeconds = 1f / 60f;

    private static GameObject laboratory;
    private static GameObject moverObject;
    private static bool quitRequested;

    private static int Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Application.quitting += () => quitRequested = true;

        laboratory = new GameObject("Laboratory");
        laboratory.AddComponent<SimulationControllerBehaviour>();
        laboratory.AddComponent<PanelRenderer>();
        laboratory.AddComponent<MainViewBehaviour>();
        moverObject = new GameObject("Mover");
        moverObject.AddComponent<Mover>();
        RunFrames(1, DefaultFrameSeconds);

        Console.WriteLine("Harmonic oscillator laboratory (player stand-in). Commands: click NAME, set NAME VALUE, frames N [SECONDS], key left|right|up|down N, show [NAME], quit");
        Console.WriteLine(Root.Q<Label>("status-label").text);

        string line;
        while (!quitRequested && (line = Console.ReadLine()) != null)
        {
            try
            {
                Execute(line.Trim());
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                Console.WriteLine("error: " + exception.Message);
            }
        }

        return 0;
    }

    private static VisualElement Root => laboratory.GetComponent<PanelRenderer>().rootVisualElement;

    private static void Execute(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        switch (words[0])
        {
            case "click":
                FindShown<Button>(words[1])?.Click();
                break;
            case "set":
                Set(words[1], words.Length > 2 ? words[2] : string.Empty);
                break;
            case "frames":
                RunFrames(
                    int.Parse(words[1], CultureInfo.InvariantCulture),
                    words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : DefaultFrameSeconds);
                break;
            case "key":
                HoldKey(words[1], int.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "show":
                Show(words.Length > 1 ? Find<VisualElement>(words[1]) : Root, 0);
                break;
            case "quit":
                quitRequested = true;
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    private static T Find<T>(string name) where T : VisualElement
    {
        return Root.Q<T>(name) ?? throw new ArgumentException("no " + typeof(T).Name + " named " + name);
    }

    /// <summary>
    /// Finds an element that a user could reach: neither it nor an element above it is hidden.
    /// Prints that it is hidden and returns null otherwise.
    /// </summary>
    private static T FindShown<T>(string name) where T : VisualElement
    {
        T element = Find<T>(name);
        for (VisualElement ancestor = element; ancestor != null; ancestor = ancestor.parent)
        {
            if (ancestor.style.display.value == DisplayStyle.None)
            {
                Console.WriteLine(name + " is hidden");
                return null;
            }
        }

        return element;
    }

    /// <summary>
    /// Sets a field as a user would, so that its value-changed callbacks run. A dropdown takes
    /// only one of its choices.
    /// </summary>
    private static void Set(string name, string value)
    {
        VisualElement element = FindShown<VisualElement>(name);
        switch (element)
        {
            case null:
                break;
            case Toggle toggle:
                toggle.value = bool.Parse(value);
                break;
            case DropdownField dropdown when !dropdown.choices.Contains(value):
                Console.WriteLine(name + " offers only: " + string.Join(", ", dropdown.choices));
                break;
            case BaseField<string> field:
                field.value = value;
                break;
            default:
                throw new ArgumentException(name + " is not a text field, toggle or dropdown");
        }
    }

    private static void RunFrames(int count, float seconds)
    {
        for (int frame = 0; frame < count && !quitRequested; frame++)
        {
            laboratory.RunFrame(seconds);
            moverObject.RunFrame(seconds);
        }
    }

    private static void HoldKey(string key, int frames)
    {
        KeyControl control = key switch
        {
            "left" => Keyboard.current.leftArrowKey,
            "right" => Keyboard.current.rightArrowKey,
            "up" => Keyboard.current.upArrowKey,
            "down" => Keyboard.current.downArrowKey,
            _ => throw new ArgumentException("key is left, right, up or down"),
        };

        control.isPressed = true;
        RunFrames(frames, DefaultFrameSeconds);
        control.isPressed = false;
        Console.WriteLine("Mover position: " + moverObject.transform.position);
    }

    /// <summary>
    /// Prints the visible tree: each element's type and name, its text or value, and its tooltip.
    /// </summary>
    private static void Show(VisualElement element, int depth)
    {
        if (element.style.display.value == DisplayStyle.None)
        {
            return;
        }

        var line = new StringBuilder(new string(' ', depth * 2)).Append(element.GetType().Name);
        if (!string.IsNullOrEmpty(element.name))
        {
            line.Append(" #").Append(element.name);
        }

        switch (element)
        {
            case TextElement text when !string.IsNullOrEmpty(text.text):
                line.Append(" \"").Append(text.text).Append('"');
                break;
            case Toggle toggle:
                line.Append(' ').Append(toggle.label).Append(" = ").Append(toggle.value);
                break;
            case BaseField<string> field:
                line.Append(' ').Append(field.label).Append(" = \"").Append(field.value).Append('"');
                break;
        }

        if (!element.enabledSelf)
        {
            line.Append(" (disabled)");
        }

        if (!string.IsNullOrEmpty(element.tooltip))
        {
            line.Append(" [").Append(element.tooltip).Append(']');
        }

        Console.WriteLine(line.ToString());
        foreach (VisualElement child in element.Children())
        {
            Show(child, depth + 1);
        }
    }
}
