/*
 * Holds a one-dimensional fluid as paired velocity and pressure arrays and steps it with the
 * static Solver routines. Update splits each frame into Iterations sub-steps, and each sub-step
 * diffuses, accelerates, damps and advects. Results go into the 1 arrays and are swapped back, so
 * m_Vx0 and m_p0 hold the current state that Solver and Plug read.
 */
using UnityEngine;

namespace ElreRex.Fluid.Grid1D
{
	public class Container
	{
		public int m_Size;
		public float m_dt;

		public Matrix4x4 m_Transformation;

		public float m_GlobalVelocity;

		private FluidSettings m_FluidSettings;

		public float[] m_Vx0;		public float[] m_Vx1;
		public float[] m_p0;		public float[] m_p1;

		/// <summary>
		/// Clamps x to [0,1] and caps the result at the last cell, so 1 itself maps to the last
		/// cell; with size 10, 0.5 gives 5 and 1.0 gives 9.
		/// </summary>
		public int CellNormalized(float x)
		{
			x = Mathf.Clamp01(x);
			return (int)Mathf.Min(m_Size-1, x * m_Size);
		}

		#region Interface ---- 
		public Container(int size, FluidSettings fs, float dt)
		{
			m_Transformation = Matrix4x4.identity;
			m_dt = dt;

			m_Size = size;

			m_Vx0 = new float[m_Size];		m_Vx1 = new float[m_Size];
			m_p0 = new float[m_Size];		m_p1 = new float[m_Size];

			m_FluidSettings = fs;
		}
		#endregion

		public void Update(float dt)
		{
			// The scaled frame time is divided evenly among the iterations, so more iterations
			// give shorter sub-steps, not more simulated time.
			m_dt = dt * m_FluidSettings.GlobalScale / m_FluidSettings.Iterations;
			
			Solver.RandomVelocity(0.001f, this);
			
			for (int i = 0; i < m_FluidSettings.Iterations; i++)
			{
				if(m_FluidSettings.VelocityDiffusion != 0)
				{
					for(int j = 0; j < m_FluidSettings.DiffusionIterations; j++)
					{
						Solver.Diffusion(m_Vx0, m_Vx1, m_FluidSettings.VelocityDiffusion / m_FluidSettings.DiffusionIterations, this);
						Solver.Swap(ref m_Vx0, ref m_Vx1);
					}
				}
				
				if(m_FluidSettings.PressureDiffusion != 0)
				{
					for(int j = 0; j < m_FluidSettings.DiffusionIterations; j++)
					{
						Solver.Diffusion(m_p0, m_p1, m_FluidSettings.PressureDiffusion / m_FluidSettings.DiffusionIterations, this);
						Solver.Swap(ref m_p0, ref m_p1);
					}
				}
				
				if (m_FluidSettings.PressureAccelleration != 0)
				{
					Solver.PressureAcceleration(m_FluidSettings.PressureAccelleration, this);
				}
				
				if (m_FluidSettings.VelocityFriction_a != 0 || m_FluidSettings.VelocityFriction_b != 0 || m_FluidSettings.VelocityFriction_c != 0)
				{
					Solver.VelocityFriction(m_FluidSettings.VelocityFriction_a, m_FluidSettings.VelocityFriction_b, m_FluidSettings.VelocityFriction_c, this);
				}
				
				// Advection strength grows with grid size, so a 200-cell grid gets twice the scale
				// of a 100-cell one.
				float advScale = (float)(m_Size/100.0f);
				
				Solver.ForwardAdvection(m_Vx0, m_Vx1, m_FluidSettings.VelocityAdvection * advScale, this);
				Solver.Swap(ref m_Vx1, ref m_Vx0);

				Solver.EdgeVelocities(this);
				
				// Pins the first six and the last five pressure cells at 1 before pressure
				// advection; this indexing needs at least six cells.
				m_p0[0] = 1;m_p0[1] = 1;m_p0[2] = 1;m_p0[3] = 1;m_p0[4] = 1;m_p0[5] = 1;
				m_p0[m_Size-1] = 1;m_p0[m_Size-2] = 1;m_p0[m_Size-3] = 1;m_p0[m_Size-4] = 1;m_p0[m_Size-5] = 1;

				Solver.ForwardAdvection(m_p0, m_p1, m_FluidSettings.PressureAdvection * advScale, this);
				Solver.Swap(ref m_p0, ref m_p1);
			}
		}
	}
}
