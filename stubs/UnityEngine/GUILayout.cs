// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Automatic GUI layout, in one pass, as the item shop (003) uses it: each frame, top-level elements
// and groups stack downwards from the top left; inside BeginHorizontal they flow to the right. A scroll
// view is as wide as the screen's space left and as high as its Height option. Labels and buttons go
// through GUI (recorded into Engine.Drawn; a button is true on a click inside it).
using System.Collections.Generic;

namespace UnityEngine;

public sealed partial class GUILayoutOption
{
    internal readonly bool isWidth;
    internal readonly float value;
    internal GUILayoutOption(bool isWidth, float value) { this.isWidth = isWidth; this.value = value; }
}

public static partial class GUILayout
{
    class Group
    {
        public bool horizontal;
        public float x, y, cx, cy, w, h, fixedW = -1, fixedH = -1;
        public Vector2 scroll;

        /// <summary>Takes a w by h place at the cursor, returns its top left.</summary>
        public Vector2 Place(float pw, float ph)
        {
            var p = new Vector2(x + cx - scroll.x, y + cy - scroll.y);
            if (horizontal) { cx += pw; w = cx; h = Mathf.Max(h, ph); }
            else { cy += ph; h = cy; w = Mathf.Max(w, pw); }
            return p;
        }
    }

    static readonly Stack<Group> groups = new Stack<Group>();
    static int frame = -1;

    public static GUILayoutOption Width(float width) => new GUILayoutOption(true, width);
    public static GUILayoutOption Height(float height) => new GUILayoutOption(false, height);

    public static void BeginHorizontal(params GUILayoutOption[] options) => Begin(true, options);
    public static void EndHorizontal() => End();

    /// <summary>Content is drawn shifted by scrollPosition, which comes back unchanged.</summary>
    public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
    {
        Group g = Begin(false, options);
        g.scroll = scrollPosition;
        if (g.fixedW < 0) g.fixedW = Screen.width - g.x;
        return scrollPosition;
    }
    public static void EndScrollView() => End();

    public static void Label(string text, params GUILayoutOption[] options) => GUI.Label(Next(text, options), text);
    public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Button(Next(text, options), text, style);

    static Group Current()
    {
        if (frame != Time.frameCount || groups.Count == 0) { frame = Time.frameCount; groups.Clear(); groups.Push(new Group()); }
        return groups.Peek();
    }

    static Group Begin(bool horizontal, GUILayoutOption[] options)
    {
        Group parent = Current();
        var g = new Group { horizontal = horizontal, x = parent.x + parent.cx - parent.scroll.x, y = parent.y + parent.cy - parent.scroll.y };
        foreach (var o in options) if (o.isWidth) g.fixedW = o.value; else g.fixedH = o.value;
        groups.Push(g);
        return g;
    }

    static void End()
    {
        Current();
        if (groups.Count < 2) return;
        Group g = groups.Pop();
        groups.Peek().Place(g.fixedW >= 0 ? g.fixedW : g.w, g.fixedH >= 0 ? g.fixedH : g.h);
    }

    /// <summary>An element's rect: its Width and Height options, else 8 pixels a character by 20.</summary>
    static Rect Next(string text, GUILayoutOption[] options)
    {
        float w = 8 * (text ?? "").Length + 8, h = 20;
        foreach (var o in options) if (o.isWidth) w = o.value; else h = o.value;
        Vector2 p = Current().Place(w, h);
        return new Rect(p.x, p.y, w, h);
    }
}
