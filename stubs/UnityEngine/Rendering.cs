// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Renderers, materials, meshes, particles, cameras, lights and assets. Nothing is drawn: the values
// are kept for the scripts and the host to read.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public partial class Texture : Object
{
    public int width { get; set; }
    public int height { get; set; }
}

public partial class Texture2D : Texture
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
}

public partial class Font : Object { }
public partial class Shader : Object { }

/// <summary>Named shader properties; a renderer's material is its own copy.</summary>
public partial class Material : Object
{
    readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
    readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
    readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
    readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
    internal Material() { }
    public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
    public void SetTextureOffset(string name, Vector2 offset) => offsets[name] = offset;
    public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : default;
    public void SetVector(string name, Vector4 v) => vectors[name] = v;
    public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
    public void SetColor(string name, Color c) => colors[name] = c;
    public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
    public void SetTexture(string name, Texture t) => textures[name] = t;
    public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
}

public partial class Renderer : Component
{
    Material m_Material;
    public Material material { get => m_Material ??= new Material { name = name + " (Instance)" }; set => m_Material = value; }
    /// <summary>World box round the mesh's vertices, or round the unit cube when there is no mesh.</summary>
    public Bounds bounds
    {
        get
        {
            var mf = GetComponent<MeshFilter>();
            var v = mf && mf.mesh ? mf.mesh.verts : null;
            if (v == null || v.Length == 0)
            {
                v = new Vector3[8];
                for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f);
            }
            var b = new Bounds(transform.TransformPoint(v[0]), Vector3.zero);
            foreach (var p in v) b.Encapsulate(transform.TransformPoint(p));
            return b;
        }
    }
}

public partial class MeshRenderer : Renderer { }

public partial class LineRenderer : Renderer
{
    Vector3[] points = new Vector3[0];
    public void SetVertexCount(int count) => Array.Resize(ref points, count);
    public void SetPosition(int index, Vector3 position) => points[index] = position;
    /// <summary>Host side: the positions set so far.</summary>
    public Vector3[] Positions => (Vector3[])points.Clone();
}

/// <summary>Arrays are copied in and out, as the engine does.</summary>
public sealed partial class Mesh : Object
{
    internal Vector3[] verts = new Vector3[0], norms = new Vector3[0];
    int[] tris = new int[0];
    Vector2[] uvs = new Vector2[0];
    public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
    public Vector3[] normals { get => Copy(norms); set => norms = Copy(value); }
    public int[] triangles { get => Copy(tris); set => tris = Copy(value); }
    public Vector2[] uv { get => Copy(uvs); set => uvs = Copy(value); }
    static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
}

public sealed partial class MeshFilter : Component
{
    public Mesh mesh { get; set; }
}

public partial struct Particle
{
    public Vector3 position, velocity;
}

/// <summary>Keeps the particles that Emit makes (at the emitter's position); no simulation.</summary>
public partial class ParticleEmitter : Component
{
    List<Particle> list = new List<Particle>();
    public bool emit = true;
    public void ClearParticles() => list.Clear();
    public void Emit(int count) { for (int i = 0; i < count; i++) list.Add(new Particle { position = transform.position }); }
    public Particle[] particles { get => list.ToArray(); set => list = new List<Particle>(value); }
}

public sealed partial class Camera : Behaviour
{
    public float fieldOfView = 60;
    /// <summary>The first enabled camera.</summary>
    public static Camera main { get { foreach (var c in Engine.FindAll<Camera>()) if (c.enabled) return c; return null; } }
    /// <summary>Perspective ray through a screen point (origin bottom left), from the near plane (0.3).</summary>
    public Ray ScreenPointToRay(Vector3 p)
    {
        float t = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        var dir = transform.rotation * new Vector3((p.x / Screen.width * 2 - 1) * t * Screen.width / Screen.height, (p.y / Screen.height * 2 - 1) * t, 1);
        return new Ray(transform.position + dir * 0.3f, dir);
    }
}

public sealed partial class Light : Behaviour
{
    public Color color = Color.white;
}

public sealed partial class GUIText : Behaviour
{
    public string text = "";
}
