using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: does the host's part of the Unity player. It registers the game's build, loads the
/// first scene and runs frames at 60 per second, taking one command a line from standard input:
/// frames N, click BUTTON, type FIELD TEXT, key KEY down|up, mouse X Y, button 0|1 down|up, quit.
/// Between commands, and after the input ends, it keeps running until the game quits.
/// </summary>
public static class Program
{
    static readonly Stopwatch Clock = Stopwatch.StartNew();
    static long _frames;

    public static void Main()
    {
        StandIn.Reset();
        Game.Setup();
        SceneManager.LoadScene("MainMenu");
        var input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true }.Start();
        // Commands run as they arrive; while none is waiting, the game runs on.
        while (!StandIn.QuitRequested)
        {
            if (!input.TryTake(out var line, (int)Math.Max(0, _frames * 1000 / 60 - Clock.ElapsedMilliseconds))) Frame();
            else if (!Command(line)) return;
        }
    }

    /// <summary>Runs one command line; false for quit.</summary>
    public static bool Command(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "frames":
                for (int i = int.Parse(words[1]); i > 0 && !StandIn.QuitRequested; i--) Frame();
                break;
            case "click":
                var button = Find<Button>(words[1]);
                if (button == null) Console.WriteLine($"play: no button {words[1]}");
                else button.OnPointerClick(new PointerEventData(EventSystem.current));
                break;
            case "type":
                var field = Find<TMP_InputField>(words[1]);
                if (field == null) Console.WriteLine($"play: no field {words[1]}");
                else field.text = words.Length > 2 ? words[2] : "";
                break;
            case "key":
                StandIn.Key(words[1], words[2] == "down");
                break;
            case "mouse":
                StandIn.MousePosition = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
                break;
            case "button":
                StandIn.MouseButton(int.Parse(words[1]), words[2] == "down");
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine($"play: unknown command {words[0]}");
                break;
        }
        return true;
    }

    /// <summary>The active object of that name with the component.</summary>
    static T Find<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy && c.name == name);

    /// <summary>Frames run at 60 per second in real time; tests set this off.</summary>
    public static bool RealTime = true;

    static void Frame()
    {
        StandIn.Frame();
        if (!RealTime) return;
        var wait = ++_frames * 1000 / 60 - Clock.ElapsedMilliseconds;
        if (wait > 0) Thread.Sleep((int)wait);
    }
}
