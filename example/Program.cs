/*
 * Runs the game in a console. Scene.Build sets up every object, and then a loop calls
 * EngineLoop.Frame with the real time that has passed, sleeping 20 ms after each frame. Meanwhile
 * a background thread queues the typed lines. Each queued line goes to Command, which handles a
 * few fixed words itself and otherwise calls a public method of Main by name; the seconds it
 * returns hold back the next line. Show and Walk turn the active UI, the name tags and the
 * player's state into text.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene, runs the engine's frames in real time and takes typed lines in
/// place of touches. Arguments: the data folder (saved settings, the shared image) and the lobby's port.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string data = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
        Main main = Scene.Build(data, args.Length > 1 ? int.Parse(args[1]) : 25810);
        Console.WriteLine("Data in " + data + ". Type a command, or show; quit ends.");
        var lines = new ConcurrentQueue<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            // End of input, as when piped lines run out, is followed by a quit line, so a script
            // of commands ends with quit.
            lines.Enqueue("quit");
        });
        // A background thread does not keep the process alive, so the program can end while
        // ReadLine is still blocking.
        reader.IsBackground = true;
        reader.Start();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, resumeAt = 0;
        while (!Application.quitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The delta is the real time since the previous frame, so it is at least the 20 ms
            // sleep. The first frame gets the time since the stopwatch started.
            EngineLoop.Frame((float)(now - last));
            last = now;
            Thread.Sleep(20);
            // At most one line a frame, and none before the first frame has started the scene.
            string line;
            if (clock.Elapsed.TotalSeconds >= resumeAt && lines.TryDequeue(out line))
            {
                // A wait returns its seconds: "wait 2.5" sets resumeAt 2.5 s ahead. Frames keep
                // running in that time, and later lines stay queued.
                resumeAt = clock.Elapsed.TotalSeconds + Command(main, line);
            }
        }
        EngineLoop.Reset();
    }

    /// <summary>Carries out one typed line; answers how many seconds to wait before the next.</summary>
    public static float Command(Main main, string line)
    {
        // The line splits into at most two parts, so rest keeps its inner spaces: "type hello
        // there" gives rest "hello there".
        string[] words = line.Trim().Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "":
                return 0;
            case "quit":
                Application.Quit();
                return 0;
            case "wait":
                return Number(rest);
            case "show":
                Console.Write(Show(main));
                return 0;
            case "joy":
                // joy takes two numbers separated by one space: "joy 0 1" sets the stick to x 0, y
                // 1.
                string[] axes = rest.Split(' ');
                JoyStick.InputAxis = new Vector2(Number(axes[0]), Number(axes[1]));
                return 0;
            case "type":
                if (main.keyboard == null)
                {
                    Console.WriteLine("No keyboard is open: EnterChat opens it.");
                    return 0;
                }
                main.keyboard.text = rest;
                main.keyboard.done = true;
                return 0;
            case "field":
                main.Field.text = rest;
                return 0;
            case "slider":
                main.slider.value = Number(rest);
                main.OnSlider();
                return 0;
            case "key":
                Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
                return 0;
        }
        // A word that names no method, or more than one, is not a command.
        MethodInfo[] named = typeof(Main).GetMember(words[0], BindingFlags.Public | BindingFlags.Instance).OfType<MethodInfo>().ToArray();
        MethodInfo method = named.Length == 1 ? named[0] : null;
        if (method == null)
        {
            Console.WriteLine("Unknown command: " + words[0]);
            return 0;
        }
        try
        {
            // Every parameter receives the whole rest, converted to its type in the invariant
            // culture. A method with no parameters ignores rest, and a word followed by 2 passes 2
            // to a single int parameter. The arguments are built inside the try, so conversion
            // errors are caught too.
            method.Invoke(main, method.GetParameters().Select(p => Convert.ChangeType(rest, p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
        }
        catch (Exception e)
        {
            // Invoke wraps an exception thrown by the method in a TargetInvocationException, so
            // the inner one is printed.
            Console.WriteLine(e.InnerException ?? e);
        }
        return 0;
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>What the screen shows: active panels, active texts, name tags, and the player.</summary>
    public static string Show(Main main)
    {
        var screen = new StringBuilder();
        var panels = new StringBuilder();
        // The walk starts at Menu's parent, the canvas that holds every screen, so all screens are
        // seen while the canvas itself is not listed.
        Walk(main.Menu.transform.parent, screen, panels);
        screen.Insert(0, "panels:" + panels + "\n");
        foreach (Networker.PlayerPacket p in Networker.PlayerList.Values)
        {
            foreach (Name tag in new[] { p.pname, p.vname })
            {
                if (tag != null && tag.gameObject.activeInHierarchy)
                {
                    screen.AppendFormat("tag \"{0}\" at {1}\n", tag.mMesh != null ? tag.mMesh.text : tag.mName, tag.transform.position);
                }
            }
        }
        if (global::Main.mPlayer != null)
        {
            Transform body = main.inCar && main.mCar != null ? main.mCar.transform : global::Main.mPlayer.transform;
            screen.AppendFormat("player {0} at {1}, HP {2}, money {3}, vehicle {4}\n", global::Main.PlayerName, body.position, global::Main.HP, global::Main.Money,
                main.mCar == null ? "none" : main.mCar.name + (main.inCar ? " (in it)" : " (parked)"));
        }
        return screen.ToString();
    }

    static void Walk(Transform node, StringBuilder screen, StringBuilder panels)
    {
        for (int i = 0; i < node.childCount; i++)
        {
            Transform child = node.GetChild(i);
            // Skipping an inactive child also skips its whole subtree, because Walk is never
            // called on it.
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            Text text = child.GetComponent<Text>();
            if (text != null)
            {
                screen.AppendFormat("{0}: {1}\n", child.name, text.text);
            }
            else
            {
                panels.Append(" " + child.name);
            }
            Walk(child, screen, panels);
        }
    }
}
