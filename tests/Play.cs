using UnityEngine;

/// <summary>Test helper: runs the engine stand-in's frames.</summary>
public static class Play
{
    public static void Run(float seconds)
    {
        for (int i = 0; i < Mathf.Clamp(seconds, 0f, 600f) * 50 - 0.001f; i++) EngineLoop.Frame(0.02f);
    }
}
