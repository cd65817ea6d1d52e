using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

/// <summary>Test helper: starts the example's scene afresh and plays it through the example's commands.</summary>
public static class Play
{
    public static readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests");

    /// <summary>Runs frames for the given game time; an exception that the engine printed fails the test.</summary>
    public static void Run(float seconds)
    {
        Checked(() =>
        {
            for (int i = 0; i < seconds * 50 - 0.001f; i++) EngineLoop.Frame(0.02f);
        });
    }

    static void Checked(Action action)
    {
        string printed = Output(action);
        Console.Write(printed);
        Xunit.Assert.DoesNotContain("Exception", printed);
    }

    /// <summary>Plays in real time until the condition holds, doing each step between frames; false after the time runs out.</summary>
    public static bool Until(Func<bool> condition, float seconds = 5, Action step = null)
    {
        for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; System.Threading.Thread.Sleep(20))
        {
            step?.Invoke();
            Run(0.02f);
            if (condition()) return true;
        }
        return false;
    }

    /// <summary>Plays in real time for the given game time, so that what comes in on the game's socket meanwhile is handled.</summary>
    public static void RealTime(float seconds)
    {
        float end = Time.time + seconds;
        Until(() => Time.time >= end, seconds + 5);
    }

    public static int FreePort()
    {
        using (var probe = new UdpClient(0)) return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    /// <summary>A fresh start, as a new process would have it; the saved data stays only when asked.</summary>
    public static Main Start(int lobbyPort = 0, bool keepData = false)
    {
        EngineLoop.Reset();
        foreach (Type t in new[] { typeof(Main), typeof(Networker), typeof(JoyStick), typeof(UIRotate) })
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            t.TypeInitializer?.Invoke(null, null);
        }
        if (!keepData && Directory.Exists(Data)) Directory.Delete(Data, true);
        Main main = Scene.Build(Data, lobbyPort == 0 ? FreePort() : lobbyPort);
        Run(0.02f);
        return main;
    }

    /// <summary>A fresh start played offline once the lobby check has given up, as the README plays it; the player just spawned.</summary>
    public static Main Offline()
    {
        Main main = Start();
        RealTime(0.6f);
        Do(main, "OnOffline");
        Run(0.1f);
        return main;
    }

    /// <summary>Whether the player stands over one of the spawn points, whatever its height.</summary>
    public static bool OverASpawnPoint(Main main)
    {
        Vector3 feet = Main.mPlayer.transform.position;
        return Array.Exists(main.SpawnPoints, p => Vector3.Distance(new Vector3(p.position.x, 0, p.position.z), new Vector3(feet.x, 0, feet.z)) < 0.01f);
    }

    public static void Do(Main main, params string[] lines)
    {
        foreach (string line in lines) Checked(() => Program.Command(main, line));
    }

    /// <summary>What the game prints (sounds, device calls, addresses) while it does something.</summary>
    public static string Output(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
