using UnityEngine;

namespace ElreRex
{
	/// <summary>
	/// The 2D vector of the avatar physics: x runs along the level, y up.
	/// </summary>
	public struct Vec2
	{
		public float x;
		public float y;

		public Vec2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public Vec2(Vector3 v)
		{
			x = v.x;
			y = v.y;
		}

		public static Vec2 zero { get { return new Vec2(0, 0); } }
		public static Vec2 up { get { return new Vec2(0, 1); } }
		public static Vec2 down { get { return new Vec2(0, -1); } }
		public static Vec2 left { get { return new Vec2(-1, 0); } }
		public static Vec2 right { get { return new Vec2(1, 0); } }

		public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }

		/// <summary>
		/// A zero vector stays zero.
		/// </summary>
		public Vec2 Normalized()
		{
			float m = magnitude;
			return m > 1e-6f ? new Vec2(x / m, y / m) : zero;
		}

		public Vector3 ToVector3()
		{
			return new Vector3(x, y, 0);
		}

		public static float Dot(Vec2 a, Vec2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		/// <summary>
		/// Mirrors v on the surface with the given unit normal.
		/// </summary>
		public static Vec2 Reflect(Vec2 v, Vec2 normal)
		{
			return v - normal * (2 * Dot(v, normal));
		}

		public static Vec2 operator +(Vec2 a, Vec2 b) { return new Vec2(a.x + b.x, a.y + b.y); }
		public static Vec2 operator -(Vec2 a, Vec2 b) { return new Vec2(a.x - b.x, a.y - b.y); }
		public static Vec2 operator -(Vec2 a) { return new Vec2(-a.x, -a.y); }
		public static Vec2 operator *(Vec2 a, float f) { return new Vec2(a.x * f, a.y * f); }
		public static Vec2 operator *(Vec2 a, Vec2 b) { return new Vec2(a.x * b.x, a.y * b.y); }

		public override string ToString()
		{
			return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ")";
		}
	}
}
