// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Messages go to stderr and to Engine.Log; editor drawing does nothing.
using System;

namespace UnityEngine;

public static partial class Debug
{
    public static void Log(object message) => Write(message, "");
    public static void LogError(object message) => Write(message, "Error: ");
    public static void DrawRay(Vector3 start, Vector3 dir) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    static void Write(object message, string prefix)
    {
        Engine.Log.Add(message?.ToString());
        Console.Error.WriteLine(prefix + message);
    }
}

public static partial class Gizmos
{
    public static Color color { get; set; }
    public static void DrawRay(Vector3 from, Vector3 direction) { }
    public static void DrawWireCube(Vector3 center, Vector3 size) { }
}
