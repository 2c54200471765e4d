/*
 * Reads a Grid1D Container for display, giving pressure as points over x in [0,1) and velocity as
 * debug rays.
 */
using UnityEngine;

namespace ElreRex.Fluid.Grid1D
{
	public class Plug
	{
		public static void SurfaceCurve(out Vector2[] Vertices, float Trigger, Container c)
		{
			Vertices = new Vector2[c.m_Size];
			for(int i = 0; i < c.m_Size; i++)
			{
				Vertices[i] = new Vector2((float)i / (float)(c.m_Size), c.m_p0[i]);
			}
		}

		public static void DebugDrawVelocities(Container c)
		{
			float dx = 1f / c.m_Size;
			
			for (int i = 0; i < c.m_Size; i++)
			{
				Debug.DrawRay(new Vector3(i * dx, 0, 0), new Vector3(c.m_Vx0[i], 0.1f, 0), Color.yellow);
			}
		}

		public static Vector3 GetPositionAtNormalizedIndex(float index, Container c)
		{
			// Truncates index*size to a cell and caps it at the last one; 0.55 on 10 cells gives
			// cell 5 at x 0.5.
			int cell = Mathf.Min(c.m_Size-1, (int)(index*c.m_Size));

			return new Vector3((float)cell / (float)(c.m_Size), c.m_p0[cell], 0);
		}
	}
}
