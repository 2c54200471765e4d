// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Low-level drawing as the item shop (003) does it: a material's pass, then GL quads, each recorded
// into Engine.Drawn as a "quad" in GUI coordinates (origin top left) with the material's main texture.
using System.Collections.Generic;

namespace UnityEngine;

public partial class Shader
{
    /// <summary>Any name is found.</summary>
    public static Shader Find(string name) => new Shader { name = name };
}

public partial class Material
{
    public Shader shader { get; set; }
    public Material(Shader shader) { this.shader = shader; }
    /// <summary>GL draws with this material from now on: its main texture goes with the quads.</summary>
    public bool SetPass(int pass) { GL.texture = mainTexture; return true; }
}

public static partial class GL
{
    public const int LINES = 1, TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7;
    internal static Texture texture;
    static readonly Stack<bool> matrices = new Stack<bool>();
    static readonly List<Vector3> vertices = new List<Vector3>();
    static bool ortho;
    static int mode;

    public static void PushMatrix() => matrices.Push(ortho);
    public static void PopMatrix() => ortho = matrices.Count > 0 && matrices.Pop();
    /// <summary>Vertices from 0 to 1 across the screen, y up; else screen pixels, y up.</summary>
    public static void LoadOrtho() => ortho = true;
    public static void Begin(int mode) { GL.mode = mode; vertices.Clear(); }
    public static void End() => vertices.Clear();
    public static void Color(Color c) { }
    public static void TexCoord2(float x, float y) { }

    public static void Vertex3(float x, float y, float z)
    {
        vertices.Add(ortho ? new Vector3(x * Screen.width, y * Screen.height, z) : new Vector3(x, y, z));
        if (mode != QUADS || vertices.Count < 4) return;
        float x0 = vertices[0].x, x1 = x0, y0 = vertices[0].y, y1 = y0;
        foreach (Vector3 v in vertices) { x0 = Mathf.Min(x0, v.x); x1 = Mathf.Max(x1, v.x); y0 = Mathf.Min(y0, v.y); y1 = Mathf.Max(y1, v.y); }
        Engine.Drawn.Add(new DrawCall { Kind = "quad", Rect = new Rect(x0, Screen.height - y1, x1 - x0, y1 - y0), Texture = texture });
        vertices.Clear();
    }
}
