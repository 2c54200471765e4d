// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Application, screen and time. The host sets the paths, the platform and the screen size.
using System;
using System.IO;

namespace UnityEngine;

public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

public static partial class Application
{
    static string persistent, data;
    static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) is { Length: > 0 } d ? d : Path.GetTempPath(), "ElreRex");
    static string Dir(string d) { Directory.CreateDirectory(d); return d; }
    /// <summary>Settable; defaults to a folder under the user's local application data; made when read.</summary>
    public static string persistentDataPath { get => Dir(persistent ??= Path.Combine(Root, "persistent")); set => persistent = value; }
    public static string dataPath { get => Dir(data ??= Path.Combine(Root, "data")); set => data = value; }
    public static bool isPlaying => true;
    public static RuntimePlatform platform { get; set; } =
        OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    /// <summary>The scene changes once the current frame is over.</summary>
    public static void LoadLevel(string name) => Engine.pendingLoad = name;
}

public static partial class Screen
{
    public static int width { get; set; } = 1024;
    public static int height { get; set; } = 768;
}

/// <summary>Game time: real frame time (Engine.FrameTime) scaled by timeScale.</summary>
public static partial class Time
{
    internal static double now, sinceLoad;
    public static float time => (float)now;
    public static float timeSinceLevelLoad => (float)sinceLoad;
    public static float deltaTime { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float timeScale { get; set; } = 1;
    public static int frameCount { get; internal set; }
}
