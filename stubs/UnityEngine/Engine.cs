// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// The host side: loading a scene, the frame loop that sends the scripts their messages, and what a
// frame drew. Messages are found by reflection, private ones too, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>One thing a frame drew: Kind is "label", "button", "texture" or "quad".</summary>
public partial class DrawCall
{
    public string Kind;
    public Rect Rect;
    public string Text;
    public Texture Texture;
    /// <summary>A label's font size from its style; 0 for the default.</summary>
    public int FontSize;
}

public static partial class Engine
{
    /// <summary>Real seconds per frame.</summary>
    public static float FrameTime = 0.02f;
    /// <summary>Builds a scene's objects by name; false if the name is unknown.</summary>
    public static Func<string, bool> SceneBuilder;
    public static string LoadedScene;
    /// <summary>What the last frame drew, cleared when a frame starts.</summary>
    public static readonly List<DrawCall> Drawn = new List<DrawCall>();
    /// <summary>Debug.Log and Debug.LogError messages.</summary>
    public static readonly List<string> Log = new List<string>();

    internal static readonly List<GameObject> objects = new List<GameObject>();
    static readonly List<Component> components = new List<Component>();
    static readonly List<Object> doomed = new List<Object>();
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    static List<MonoBehaviour> loading;
    internal static string pendingLoad;
    static double fixedTime;

    public static IReadOnlyList<GameObject> Objects => objects;
    /// <summary>The first live game object or component of type T, null if none.</summary>
    public static T Find<T>() where T : Object => FindAll<T>().FirstOrDefault();
    public static IEnumerable<T> FindAll<T>() where T : Object =>
        (typeof(GameObject).IsAssignableFrom(typeof(T)) ? objects.Cast<Object>() : components.Where(c => c.gameObject))
        .OfType<T>().Where(o => o).ToList();

    /// <summary>
    /// Leaves the current scene (OnDestroy for each behaviour), builds the named one with Awake held
    /// back until its fields are set, then sends Awake in the order the behaviours were added.
    /// </summary>
    public static bool LoadScene(string name)
    {
        Clear();
        Time.sinceLoad = 0;
        LoadedScene = name;
        loading = new List<MonoBehaviour>();
        bool ok;
        List<MonoBehaviour> added;
        try { ok = SceneBuilder != null && SceneBuilder(name); }
        finally { added = loading; loading = null; }
        foreach (var b in added) if (b) Awake(b);
        if (!ok) Debug.LogError("Scene '" + name + "' couldn't be loaded");
        return ok;
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

    /// <summary>
    /// One frame: Start for new behaviours; FixedUpdate (then the rigidbodies) for each
    /// fixedDeltaTime of game time; Update; coroutines; animations; LateUpdate; OnPostRender on
    /// camera objects; OnGUI; the Destroy queue; then the scene Application.LoadLevel asked for.
    /// </summary>
    public static void Frame()
    {
        Drawn.Clear();
        Input.Latch();
        float dt = FrameTime * Time.timeScale;
        Time.frameCount++;
        Time.now += dt; Time.sinceLoad += dt; Time.deltaTime = dt;
        foreach (var b in Behaviours()) if (b && b.enabled && !b.started) { b.started = true; Send(b, "Start"); }
        fixedTime += dt;
        float step = Time.fixedDeltaTime;
        while (step > 0 && fixedTime >= step - 1e-6)
        {
            fixedTime -= step;
            Time.deltaTime = step;
            Each("FixedUpdate");
            foreach (var r in FindAll<Rigidbody>()) r.Step(step);
        }
        Time.deltaTime = dt;
        Each("Update");
        foreach (var c in coroutines.ToArray())
            if (!c.owner) c.done = true;
            else if (c.frame < Time.frameCount && Time.now >= c.wake - 1e-6) Step(c);
        coroutines.RemoveAll(c => c.done);
        foreach (var a in FindAll<Animation>()) if (a.enabled) a.Advance(dt);
        Each("LateUpdate");
        foreach (var cam in FindAll<Camera>()) if (cam.enabled) Each("OnPostRender", cam.gameObject);
        GUI.Begin();
        Each("OnGUI");
        GUI.End();
        foreach (var o in doomed.ToArray()) Remove(o);
        doomed.Clear();
        if (pendingLoad != null) { var n = pendingLoad; pendingLoad = null; LoadScene(n); }
    }

    /// <summary>OnApplicationQuit for each behaviour, then the scene is left (OnDestroy), as the engine does.</summary>
    public static void Quit()
    {
        foreach (var b in Behaviours()) if (b.awoken) Send(b, "OnApplicationQuit");
        Clear();
    }

    /// <summary>Fresh state for tests: no objects (no messages sent), time 0, timeScale 1, input released.</summary>
    public static void Reset()
    {
        foreach (var o in objects.Cast<Object>().Concat(components)) o.destroyed = true;
        objects.Clear(); components.Clear(); doomed.Clear(); coroutines.Clear(); Drawn.Clear(); Log.Clear();
        LoadedScene = pendingLoad = null; loading = null;
        Time.now = Time.sinceLoad = fixedTime = 0; Time.deltaTime = 0; Time.frameCount = 0; Time.timeScale = 1;
        Input.Reset(); GUIUtility.hotControl = 0;
    }

    internal static void Added(Component c)
    {
        components.Add(c);
        if (c is MonoBehaviour b) { if (loading != null) loading.Add(b); else Awake(b); }
    }

    internal static void Destroy(Object o) { if (o && !doomed.Contains(o)) doomed.Add(o); }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        var c = new Coroutine { owner = owner, routine = routine };
        Step(c);
        if (!c.done) coroutines.Add(c);
        return c;
    }

    /// <summary>Runs a coroutine to its next yield: WaitForSeconds waits in game time, anything else a frame.</summary>
    static void Step(Coroutine c)
    {
        try { c.done = !c.routine.MoveNext(); }
        catch (Exception e) { Debug.LogError(e.ToString()); c.done = true; }
        if (c.done) return;
        c.frame = Time.frameCount;
        c.wake = c.routine.Current is WaitForSeconds w ? Time.now + w.seconds : double.NegativeInfinity;
    }

    static void Awake(MonoBehaviour b) { b.awoken = true; Send(b, "Awake"); }

    static MonoBehaviour[] Behaviours() => components.OfType<MonoBehaviour>().Where(b => b && b.gameObject).ToArray();

    static void Each(string message, GameObject only = null)
    {
        foreach (var b in Behaviours())
            if (b && b.enabled && b.started && (only == null || b.gameObject == only)) Send(b, message);
    }

    static void Send(MonoBehaviour b, string message)
    {
        var type = b.GetType();
        if (!methods.TryGetValue((type, message), out var m))
        {
            for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            methods[(type, message)] = m;
        }
        if (m == null) return;
        try { if (m.Invoke(b, null) is IEnumerator e) b.StartCoroutine(e); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }

    /// <summary>Destroys at once: OnDestroy, children with their object, the component off its object.</summary>
    static void Remove(Object o)
    {
        if (!o) return;
        if (o is GameObject g)
        {
            foreach (var child in g.transform.children.ToArray()) Remove(child.gameObject);
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
            g.transform.parent = null;
            foreach (var c in g.components) { c.destroyed = true; components.Remove(c); }
            objects.Remove(g);
        }
        else if (o is Component c)
        {
            if (c is Transform) return; // a transform goes with its object only
            if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
            c.gameObject.components.Remove(c);
            components.Remove(c);
        }
        o.destroyed = true;
    }

    /// <summary>Leaves the scene: OnDestroy for each behaviour, then every object is gone.</summary>
    static void Clear()
    {
        foreach (var b in Behaviours()) if (b.awoken) Send(b, "OnDestroy");
        foreach (var o in objects.Cast<Object>().Concat(components)) o.destroyed = true;
        objects.Clear(); components.Clear(); doomed.Clear(); coroutines.Clear();
        pendingLoad = null;
    }
}
