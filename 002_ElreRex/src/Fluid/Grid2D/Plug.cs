/*
 * Connects a 2D container to Unity. It drives particle velocities from grid cells, builds a
 * height-field mesh and updates its heights, draws velocity rays, and traces pressure contours
 * through Tracing.
 */
using UnityEngine;

namespace ElreRex.Fluid.Grid2D
{
	public class Plug
	{
		public static void UpdateParticles(Particle[] particles, float power, Container c)
		{
			for (int i = 0; i < particles.Length; i++) {

				// Takes particles into grid space through the inverse transform before the cell
				// lookup; the grid's y velocity drives world z.
				Vector3 position = c.m_Transformation.inverse * particles[i].position;
				
				int cellIndex = c.CellNormalized(position.x, position.z);
				particles[i].velocity = new Vector3(c.m_Vx0[cellIndex], 0, c.m_Vy0[cellIndex]) * power;
			}
		}

		public static void CreateMesh(MeshData m, float[] Data, int Width, int Length)
		{
			float dx = 1f / Mathf.Max(Width, Length);

			int[] Triangles1 = new int[Width*6];
			int[] Triangles = new int[Triangles1.Length*(Length-1)];
			
			Vector3[] V = new Vector3[Width*Length];
			Vector3[] N = new Vector3[Width*Length];
			Vector2[] UV = new Vector2[Width*Length];

			for(int i = 0; i < Width-1; i++)
			{
				// A template for one strip of quads. Negative entries point into the previous row,
				// and adding (j+1)*Width below places the strip between rows j and j+1, with two
				// triangles per quad.
				Triangles1[i*6+0] = -Width+i;
				Triangles1[i*6+1] = i+1;
				Triangles1[i*6+2] = -Width+i+1;
				Triangles1[i*6+3] = -Width+i;
				Triangles1[i*6+4] = i;
				Triangles1[i*6+5] = +i+1;
			}

			for(int j = 0; j < Length-1; j++)
			{
				for(int i = 0; i < Triangles1.Length; i++)
				{
					Triangles[j*Triangles1.Length+i] = Triangles1[i] + (j+1)*Width;
				}
			}

			for(int j = 0; j < Length; j++)
			{
				for(int i = 0; i < Width; i++)
				{
					int VI = j*Width+i;
					V[VI] = new Vector3(i*dx, Data[VI], j*dx);
					N[VI] = Vector3.up;
					UV[VI] = new Vector2(i*dx, j*dx);
				}
			}

			m.vertices = V;
			m.triangles = Triangles;
			m.normals = N;
			m.uvs = UV;
		}

		public static void UpdateMesh(MeshData m, float[] Data)
		{
			Vector3[] V = m.vertices;

			for(int j = 0; j < Data.Length; j++)
			{
				// Caps each value at 0.1 and scales it by 10, so heights never exceed 1; 0.05
				// becomes 0.5.
				V[j].y = Mathf.Min(0.1f,Data[j])*10;
			}
			
			m.vertices = V;
		}

		public static void DebugDrawVelocities(Container c)
		{
			float dx = 1f / Mathf.Max(c.m_Width, c.m_Height);

			for (int j = 0; j < c.m_Height; j++)
				for (int i = 0; i < c.m_Width; i++)
				{
					int cell = j * c.m_Width + i;
					Debug.DrawRay(new Vector3(i * dx, 0.1f, j * dx), new Vector3(c.m_Vx0[cell], 0.01f, c.m_Vy0[cell]), Color.yellow);
				}
		}

		public static void SurfaceCurve(out int[] StartIndices, out Vector2[] Vertices, float Trigger, Container c)
		{
			// MooreNeighbour zeroes the border of the array it receives, so tracing a copy leaves
			// the container's pressure untouched.
			float[] Data = new float[c.m_Size];
			System.Array.Copy(c.m_p0,Data,c.m_Size);

			Tracing.MooreNeighbour(Data, c.m_Width, c.m_Height, Trigger, out StartIndices, out Vertices);
		}
	}
}
