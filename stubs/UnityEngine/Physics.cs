// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Box colliders, exact ray and sphere casts against them, and rigidbodies moved by forces.
using System;

namespace UnityEngine;

public partial struct Ray
{
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

public partial struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
}

public partial class Collider : Component { }

public partial class BoxCollider : Collider
{
    /// <summary>In the local space of the transform.</summary>
    public Vector3 center, size = Vector3.one;
}

public partial class Rigidbody : Component
{
    public float mass = 1;
    public Vector3 velocity;
    public bool useGravity = true, isKinematic;
    Vector3 force;
    public void AddForce(Vector3 f) => force += f;
    internal void Step(float dt)
    {
        velocity += force / mass * dt + (useGravity ? Physics.gravity * dt : Vector3.zero);
        force = Vector3.zero;
        if (!isKinematic) transform.position += velocity * dt;
    }
}

public static partial class Physics
{
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);

    public static bool Raycast(Ray ray, out RaycastHit hit) => Cast(ray, 0, out hit, float.PositiveInfinity);
    public static bool SphereCast(Ray ray, float radius, out RaycastHit hit, float maxDistance) => Cast(ray, radius, out hit, maxDistance);
    public static bool CheckSphere(Vector3 position, float radius)
    {
        foreach (var b in Engine.FindAll<BoxCollider>())
            if (Local(b, position, Vector3.zero, out _, out _, out _) < radius) return true;
        return false;
    }

    /// <summary>
    /// The nearest box the sphere meets within maxDistance. A box the sphere already overlaps at the
    /// start is skipped, as the engine does; one it touches or overlaps by less than Skin (a sphere
    /// left at a contact) is met at once when moving into it, so a slide along a surface can't
    /// pass through the next box.
    /// </summary>
    const float Skin = 1e-3f;

    static bool Cast(Ray ray, float r, out RaycastHit hit, float maxDistance)
    {
        hit = default;
        float best = maxDistance;
        foreach (var b in Engine.FindAll<BoxCollider>())
        {
            float dist = Local(b, ray.origin, ray.direction, out var o, out var d, out var h);
            if (dist < r - Skin) continue;
            var n = Vector3.zero;
            if (!Sweep(o, d, h, Math.Min(r, dist * 0.9999f), ref best, ref n)) continue;
            hit.collider = b;
            hit.distance = best;
            hit.normal = b.transform.rotation * n;
            hit.point = ray.GetPoint(best) - hit.normal * r;
        }
        return hit.collider != null;
    }

    /// <summary>Puts a point and a direction in the box's frame (origin at its centre); returns the point's distance to the box.</summary>
    static float Local(BoxCollider b, Vector3 p, Vector3 dir, out float[] o, out float[] d, out float[] h)
    {
        var t = b.transform;
        var inv = Quaternion.Inverse(t.rotation);
        var s = Vector3.Scale(b.size, t.lossyScale) * 0.5f;
        var lp = inv * (p - t.TransformPoint(b.center));
        var ld = inv * dir;
        o = new[] { lp.x, lp.y, lp.z }; d = new[] { ld.x, ld.y, ld.z }; h = new[] { Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z) };
        float q = 0;
        for (int i = 0; i < 3; i++) { float e = Math.Max(Math.Abs(o[i]) - h[i], 0); q += e * e; }
        return MathF.Sqrt(q);
    }

    /// <summary>
    /// First contact of a sphere of radius r moving from o along d with the box [-h, h]: the earliest
    /// entry into the union of the three boxes grown by r along one axis (the faces), the twelve
    /// cylinders round the edges and the eight spheres at the corners. n gets the contact normal.
    /// </summary>
    static bool Sweep(float[] o, float[] d, float[] h, float r, ref float best, ref Vector3 n)
    {
        bool found = false;
        for (int k = 0; k < 3; k++)
        {
            float tn = float.NegativeInfinity, tf = float.PositiveInfinity; int axis = -1; bool miss = false;
            for (int i = 0; i < 3; i++)
            {
                float g = h[i] + (i == k ? r : 0);
                if (d[i] == 0) { miss |= Math.Abs(o[i]) > g; continue; }
                float t1 = (-g - o[i]) / d[i], t2 = (g - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tn) { tn = t1; axis = i; }
                tf = Math.Min(tf, t2);
            }
            if (miss || axis < 0 || tn < 0 || tn > tf || tn > best) continue;
            best = tn; found = true;
            var m = new float[3]; m[axis] = -Math.Sign(d[axis]); n = V(m);
        }
        if (r <= 0) return found;
        for (int a = 0; a < 3; a++)
        {
            int b = (a + 1) % 3, c = (a + 2) % 3;
            for (int sb = -1; sb <= 1; sb += 2)
                for (int sc = -1; sc <= 1; sc += 2)
                {
                    float pb = o[b] - sb * h[b], pc = o[c] - sc * h[c];
                    float A = d[b] * d[b] + d[c] * d[c], B = pb * d[b] + pc * d[c], C = pb * pb + pc * pc - r * r, D = B * B - A * C;
                    if (A < 1e-12f || C < 0 || D <= 0) continue; // D 0: only grazes
                    float t = (-B - MathF.Sqrt(D)) / A;
                    if (t < 0 || t > best || Math.Abs(o[a] + t * d[a]) > h[a]) continue;
                    best = t; found = true;
                    var m = new float[3]; m[b] = (pb + t * d[b]) / r; m[c] = (pc + t * d[c]) / r; n = V(m);
                }
        }
        for (int s = 0; s < 8; s++)
        {
            float[] p = new float[3];
            for (int i = 0; i < 3; i++) p[i] = o[i] - ((s >> i & 1) == 1 ? h[i] : -h[i]);
            float B = p[0] * d[0] + p[1] * d[1] + p[2] * d[2], C = p[0] * p[0] + p[1] * p[1] + p[2] * p[2] - r * r, D = B * B - C;
            if (C < 0 || D <= 0) continue;
            float t = -B - MathF.Sqrt(D);
            if (t < 0 || t > best) continue;
            best = t; found = true;
            for (int i = 0; i < 3; i++) p[i] = (p[i] + t * d[i]) / r;
            n = V(p);
        }
        return found;
    }

    static Vector3 V(float[] v) => new Vector3(v[0], v[1], v[2]);
}
