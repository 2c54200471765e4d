// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Math in the engine's conventions: left-handed, degrees, Euler angles applied Z, then X, then Y.
// System.Numerics does the rotations and matrices.
using System;
using Num = System.Numerics;

namespace UnityEngine;

public partial struct Vector2
{
    /// <summary>
    /// Each struct carries only a small part of its Unity counterpart's members; quaternion
    /// rotation, interpolation and inversion and the matrix product go through System.Numerics,
    /// converting field by field each way.
    /// </summary>
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
    public static Vector2 right => new Vector2(1, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => a * d;
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public override string ToString() => FormattableString.Invariant($"({x:0.0}, {y:0.0})");
}

public partial struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    internal Num.Vector3 N => new Num.Vector3(x, y, z);
    internal static Vector3 From(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    public override string ToString() => FormattableString.Invariant($"({x:0.0}, {y:0.0}, {z:0.0})");
}

public partial struct Vector4
{
    public float x, y, z, w;
    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);
    public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0, 0);
    public static implicit operator Vector2(Vector4 v) => new Vector2(v.x, v.y);
    internal Num.Vector4 N => new Num.Vector4(x, y, z, w);
}

public partial struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    // Yaw (Y), pitch (X), roll (Z): System.Numerics applies roll, then pitch, then yaw, the engine's order.
    public static Quaternion Euler(float x, float y, float z) =>
        From(Num.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    /// <summary>The rotation taking +Z to forward and +Y as near to up as it can.</summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        var f = forward.normalized;
        // A zero forward gives identity silently here; Unity also returns identity but logs a
        // message.
        if (f.sqrMagnitude == 0) return identity;
        var r = Vector3.Cross(up, f).normalized;
        if (r.sqrMagnitude == 0) r = Vector3.Cross(MathF.Abs(f.x) < 0.9f ? new Vector3(1, 0, 0) : Vector3.forward, f).normalized;
        var u = Vector3.Cross(f, r);
        return From(Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1)));
    }
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => From(Num.Quaternion.Slerp(a.N, b.N, Mathf.Clamp01(t)));
    public static Quaternion Inverse(Quaternion q) => From(Num.Quaternion.Inverse(q.N));
    public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.N * b.N);
    public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(Num.Vector3.Transform(v.N, q.N));
    internal Num.Quaternion N => new Num.Quaternion(x, y, z, w);
    internal static Quaternion From(Num.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
}

/// <summary>Column-vector matrix (m * v) as the engine has it; kept transposed for System.Numerics.</summary>
public partial struct Matrix4x4
{
    /// <summary>
    /// Only identity, inverse and the vector product exist, so no other matrix can be built through
    /// this stub, unlike Unity, whose matrices also have element indexers and builders such as TRS.
    /// </summary>
    Num.Matrix4x4 t;
    public static Matrix4x4 identity => new Matrix4x4 { t = Num.Matrix4x4.Identity };
    public Matrix4x4 inverse { get { Num.Matrix4x4.Invert(t, out var i); return new Matrix4x4 { t = i }; } }
    public static Vector4 operator *(Matrix4x4 m, Vector4 v)
    { var r = Num.Vector4.Transform(v.N, m.t); return new Vector4(r.X, r.Y, r.Z, r.W); }
}

public static partial class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int i) => Math.Abs(i);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Sin(float f) => MathF.Sin(f);
    public static int RoundToInt(float f) => (int)Math.Round(f); // to even, as the engine
}

public static partial class Random
{
    /// <summary>
    /// System.Random does the work in place of Unity's own generator, so a given seed yields a
    /// different sequence than in Unity.
    /// </summary>
    static System.Random r = new System.Random();
    static int s;
    public static int seed { get => s; set { s = value; r = new System.Random(value); } }
    /// <summary>
    /// Lies in [0, 1) since NextDouble never returns 1, whereas Unity's Random.value can return
    /// both 0 and 1.
    /// </summary>
    public static float value => (float)r.NextDouble();
}

public partial struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
    public static Color green => new Color(0, 1, 0);
    public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
    public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
}

public partial struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMin => x;
    public float yMin => y;
    public float xMax => x + width;
    public float yMax => y + height;
    public Vector2 center => new Vector2(x + width / 2, y + height / 2);
    public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
}

public partial struct Bounds
{
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    public Vector3 size => extents * 2f;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public void Encapsulate(Vector3 p)
    {
        Vector3 lo = min, hi = max;
        lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
        hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
        center = (lo + hi) * 0.5f; extents = (hi - lo) * 0.5f;
    }
    public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
}
