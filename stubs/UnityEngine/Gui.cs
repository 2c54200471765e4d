// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Immediate-mode GUI: each call is recorded into Engine.Drawn; buttons answer the mouse.
namespace UnityEngine;

/// <summary>
/// Records instead of drawing: labels, textures and buttons only append to Engine.Drawn, and a
/// button fires on a release over the button that took the press.
/// </summary>
public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

public partial class GUIStyleState
{
    public Texture2D background;
    public Color textColor;
}

public partial class GUIStyle
{
    public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
    public TextAnchor alignment;
    public Font font;
    public int fontSize;
    public RectOffset padding = new RectOffset();
}

public partial class RectOffset
{
    public int left, right, top, bottom;
    public RectOffset() { }
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
}

public static partial class GUIUtility
{
    /// <summary>The button held down, 0 when none.</summary>
    public static int hotControl { get; set; }
}

public static partial class GUI
{
    static int ids;
    internal static void Begin() => ids = 0;
    internal static void End() { if (Input.GetMouseButtonUp(0)) GUIUtility.hotControl = 0; }

    public static void Label(Rect position, string text) => Draw("label", position, text, null);
    public static void Label(Rect position, string text, GUIStyle style) => Engine.Drawn.Add(new DrawCall { Kind = "label", Rect = position, Text = text, FontSize = style.fontSize });
    public static void DrawTexture(Rect position, Texture image) => Draw("texture", position, null, image);
    public static bool Button(Rect position, Texture image) => Press(position, null, image);
    /// <summary>
    /// The style is ignored here, unlike Unity, which draws the button with it.
    /// </summary>
    public static bool Button(Rect position, Texture image, GUIStyle style) => Press(position, null, image);
    public static bool Button(Rect position, string text) => Press(position, text, null);
    public static bool Button(Rect position, string text, GUIStyle style) => Press(position, text, style?.normal.background);

    static void Draw(string kind, Rect r, string text, Texture t) => Engine.Drawn.Add(new DrawCall { Kind = kind, Rect = r, Text = text, Texture = t });

    /// <summary>True when the mouse is released over the button it was pressed on.</summary>
    static bool Press(Rect r, string text, Texture t)
    {
        Draw("button", r, text, t);
        int id = ++ids;
        bool over = r.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        if (Input.GetMouseButtonDown(0) && over && GUIUtility.hotControl == 0) GUIUtility.hotControl = id;
        if (!Input.GetMouseButtonUp(0) || GUIUtility.hotControl != id) return false;
        GUIUtility.hotControl = 0;
        return over;
    }
}
