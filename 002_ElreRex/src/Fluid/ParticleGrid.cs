/*
 * Couples free particles to a grid of per-cell particle counts and velocities, all in cell units,
 * where a particle at (x, y) lies in cell (int)x + (int)y*width. Update runs a fixed sequence.
 * Forces move the particles, then grid velocity is diffused and damped. Counts and mean particle
 * velocities are then splatted onto the grid, count differences accelerate it, and the result is
 * fed back into the particles. Grid velocities carry over between calls.
 */
using System;
using UnityEngine;

namespace ElreRex.Fluid
{
	public class ParticleGrid
	{
		private struct ParticleData
		{
			public float X, Y;
			public float vX, vY;
		}

		private ParticleData[] m_Particles;
		
		/// <summary>
		/// Particle count per cell, rebuilt by RenderPressure; m_SavedPressureGrid keeps a copy.
		/// </summary>
		private int[] m_PressureGrid;
		private int[] m_SavedPressureGrid;

		/// <summary>
		/// Current velocity per cell; the _0 arrays are diffusion targets that trade places with
		/// these through Swap.
		/// </summary>
		private float[] m_VelocityGridX, m_VelocityGridY;
		private float[] m_VelocityGridX_0, m_VelocityGridY_0;

		private int m_Width, m_Height, m_Size;

		public int Cell(int x, int y)
		{
			// Clamps coordinates to the nearest edge cell, so lookups past the border read the
			// border.
			int _x = Mathf.Clamp(x, 0, m_Width-1);
			int _y = Mathf.Clamp(y, 0, m_Height-1);
			return _x + _y * Width;
		}

		private float m_dt = 0.1f;

		public ParticleGrid(int PointCount, int GridResX, int GridResY)
		{
			m_Width = GridResX;
			m_Height = GridResY;
			m_Size = GridResX * GridResY;

			m_PressureGrid = new int[m_Size];
			m_SavedPressureGrid = new int[m_Size];

			m_VelocityGridX = new float[m_Size];
			m_VelocityGridY = new float[m_Size];

			m_VelocityGridX_0 = new float[m_Size];
			m_VelocityGridY_0 = new float[m_Size];

			m_Particles = new ParticleData[PointCount];

			// Seeds one particle at each cell centre in row order until PointCount is used up; any
			// further particles keep position (0,0) and zero velocity.
			for(int j = 0; j < m_Height; j++)
			{
				for(int i = 0; i < m_Width; i++)
				{
					int index = j * m_Width + i;
					if(index < m_Particles.Length)
					{
						m_Particles[index].X = i+0.5f;
						m_Particles[index].Y = j+0.5f;

						m_Particles[index].vX = 0;
						m_Particles[index].vY = 0;
					}
				}
			}
		}

		public void Update(float dt)
		{
			// The step is fixed at 0.1, so dt does not scale the simulation.
			m_dt = 0.1f;

			// A constant downward pull of 20, with a sideways push swinging between -10 and 10
			// over level time.
			ApplyForce(Mathf.Sin(Time.timeSinceLevelLoad)*10, -20 );

			MoveParticles();

			// Ten diffusion passes per frame with s = 0.02 each; the swaps leave the result in the
			// main arrays.
			for(int i = 0;i < 10;i++)
			{
				Diffusion(m_VelocityGridX, m_VelocityGridX_0, 0.2f);
				Diffusion(m_VelocityGridY, m_VelocityGridY_0, 0.2f);

				Swap (ref m_VelocityGridX, ref m_VelocityGridX_0);
				Swap (ref m_VelocityGridY, ref m_VelocityGridY_0);
			}

			Friction(m_VelocityGridX, 0.3f);
			Friction(m_VelocityGridY, 0.3f);

			RenderPressure();

			PressureAcceleration(200);

			ApplyRandomForce(0, 10 );

			ApplyPressure();
		}

		void Collide(ref float x1, ref float y1)
		{
			float sizex = m_Width;
			float sizey = m_Height;
			
			// Keeps coordinates in [0, size) so that truncating them always gives a valid cell;
			// RenderPressure and ApplyPressure index with no clamping of their own and rely on
			// this.
			if (x1 < 0) {x1 = 0f;} else if (x1 >= sizex) {x1 = sizex-0.0001f;}
			if (y1 < 0) {y1 = 0f;} else if (y1 >= sizey) {y1 = sizey-0.0001f;}
			
		}

		public void PressureAcceleration(float force)
		{
			float F = m_dt * force;

			int SizeX = m_Width;
			int SizeY = m_Height;

			// For each horizontal and vertical neighbour pair, F times the count difference is
			// added to both cells' velocity. The last column only has its vertical pair, handled
			// after the inner loop, and the last row has only horizontal pairs.
			for (int j = 0; j < SizeY - 1; j++)
			{
				int Rowend = j * SizeX + SizeX;
				int i = j * SizeX+0;
				for (; i < Rowend - 1; i++)
				{
					int ip = i + 1;
					int jp = i + SizeX;

					float dPx = m_PressureGrid[i] - m_PressureGrid[ip];
					float dPy = m_PressureGrid[i] - m_PressureGrid[jp];
					
					//apply a portion of the force
					m_VelocityGridX[i] += F * dPx;
					m_VelocityGridX[ip] += F * dPx;
					
					m_VelocityGridY[i] += F * dPy;
					m_VelocityGridY[jp] += F * dPy;
				}

				int jp2 = i + SizeX;
				float dPyy = m_PressureGrid[i] - m_PressureGrid[jp2];

				m_VelocityGridY[i] += F * dPyy;
				m_VelocityGridY[jp2] += F * dPyy;
			}

			// Last Row
			int rowend = (SizeY-1)*SizeX + SizeX;
			for (int i = (SizeY-1) * SizeX; i < rowend - 1; i++)
			{
				int ip = i + 1;
				float dPx = m_PressureGrid[i] - m_PressureGrid[ip];

				m_VelocityGridX[i] += F * dPx;
				m_VelocityGridX[ip] += F * dPx;
			}
		}

		public void Diffusion(float[] p_in, float[] p_out, float scale)
		{
			// Edge cells use their three neighbours and corners their two, so the total is kept;
			// the index arithmetic needs at least two cells each way.
			float s = m_dt * scale;
			
			int SizeX = m_Width;
			int SizeY = m_Height;
			
			// Init boundaries
			int i0;
			for (int j = 1; j < SizeX-1; j++)
			{
				i0 = Cell(j,0);
				p_out[i0] = p_in[i0] + s * (p_in[i0 - 1] + p_in[i0 + 1] + p_in[i0 + SizeX] - 3 * p_in[i0]);
				i0 = Cell(j,SizeY-1);
				p_out[i0] = p_in[i0] + s * (p_in[i0 - 1] + p_in[i0 + 1] + p_in[i0 - SizeX] - 3 * p_in[i0]);
			}
			
			for (int j = 1; j < SizeY - 1; j++)
			{
				i0 = Cell(0,j);
				p_out[i0] = p_in[i0] + s * (p_in[i0 - SizeX] + p_in[i0 + SizeX] + p_in[i0 + 1] - 3 * p_in[i0]);
				i0 = Cell(SizeX-1,j);
				p_out[i0] = p_in[i0] + s * (p_in[i0 - SizeX] + p_in[i0 + SizeX] + p_in[i0 - 1] - 3 * p_in[i0]);
			}
			
			i0 = Cell(0,0);
			p_out[i0] = p_in[i0] + s * (p_in[i0 + 1] + p_in[i0 + SizeX] - 2 * p_in[i0]);
			i0 = Cell(SizeX-1,0);
			p_out[i0] = p_in[i0] + s * (p_in[i0 - 1] + p_in[i0 + SizeX] - 2 * p_in[i0]);
			i0 = Cell(0,SizeY-1);
			p_out[i0] = p_in[i0] + s * (p_in[i0 + 1] + p_in[i0 - SizeX] - 2 * p_in[i0]);
			i0 = Cell(SizeX-1,SizeY-1);
			p_out[i0] = p_in[i0] + s * (p_in[i0 - 1] + p_in[i0 - SizeX] - 2 * p_in[i0]);
			
			// inner cells
			for (int j = 1; j < SizeY - 1; j++)
			{
				for (int i = 1; i < SizeX - 1; i++)
				{
					i0 = Cell(i,j);
					p_out[i0] = p_in[i0] + s * (
						p_in[Cell(i,j+1)] + p_in[Cell(i,j-1)] + p_in[Cell(i+1,j)] + p_in[Cell(i-1,j)] - 4 * p_in[i0]
					);
				}
			}
		}

		public void Friction(float[] p_in, float amount)
		{
			// Multiplies in place, so 0.3 keeps 30% of each value.
			for(int i = 0; i < m_Size; i++)
				p_in[i] *= amount;
		}

		public void MoveParticles()
		{
			for (int i = 0; i < m_Particles.Length; i++)
			{
				// An explicit Euler step, then the collision clamp, then a 40% loss of velocity.
				m_Particles[i].X = m_Particles[i].X + m_Particles[i].vX * m_dt;
				m_Particles[i].Y = m_Particles[i].Y + m_Particles[i].vY * m_dt;

				Collide(ref m_Particles[i].X, ref m_Particles[i].Y);

				m_Particles[i].vX *= 0.6f;
				m_Particles[i].vY *= 0.6f;
			}
		}

		public void ApplyForce(float aX, float aY)
		{
			for (int i = 0; i < m_Particles.Length; i++)
			{
				m_Particles[i].vX = m_Particles[i].vX + aX * m_dt;
				m_Particles[i].vY = m_Particles[i].vY + aY * m_dt;
			}
		}

		public void ApplyRandomForce(float aX, float aY)
		{
			for (int i = 0; i < m_Particles.Length; i++)
			{
				// Random.value*2-1 is uniform in [-1,1], so each component gets a kick of up to a
				// times dt either way.
				m_Particles[i].vX = m_Particles[i].vX + aX * m_dt * (UnityEngine.Random.value*2-1);
				m_Particles[i].vY = m_Particles[i].vY + aY * m_dt * (UnityEngine.Random.value*2-1);
			}
		}

		public void ApplyPressure()
		{
			for (int i = 0; i < m_Particles.Length; i++)
			{
				int p = (int)(m_Particles[i].X) + (int)(m_Particles[i].Y) * m_Width;
				
				m_Particles[i].vX = m_Particles[i].vX + m_VelocityGridX[p] * m_dt;
				m_Particles[i].vY = m_Particles[i].vY + m_VelocityGridY[p] * m_dt;
			}
		}

		public void RenderPressure()
		{
			Array.Clear(m_PressureGrid,0,m_Size);
			
			// potential forminula
			for (int i = 0; i < m_Particles.Length; i++)
			{
				int p = (int)(m_Particles[i].X) + (int)(m_Particles[i].Y) * m_Width;
				m_PressureGrid[p]++; 
			}

			// Dividing by the cell's count means a cell gains the mean velocity of its particles;
			// vX 1 and 3 add 2. The count is at least 1 because this particle was counted there.
			for (int i = 0; i < m_Particles.Length; i++)
			{
				int p = (int)(m_Particles[i].X) + (int)(m_Particles[i].Y) * m_Width;
				m_VelocityGridX[p] += m_Particles[i].vX / m_PressureGrid[p];
				m_VelocityGridY[p] += m_Particles[i].vY / m_PressureGrid[p];
			}

			Array.Copy(m_PressureGrid, m_SavedPressureGrid, m_Size);
		}

		public void UpdateUnityParticles(Particle[] particles)
		{
			if (particles.Length != m_Particles.Length)
			{
				Debug.LogError("ParticleGrid::UpdateUnityParticles: Wrong Particle Count! ("+particles.Length+", "+m_Particles.Length+")");
				return;
			}
			
			for (int i = 0; i < particles.Length; i++)
			{
				// Positions stay in cell units, with grid y mapped to world y.
				particles[i].position = new Vector3(m_Particles[i].X, m_Particles[i].Y, 0);
			}
		}
		
		public int Width { get { return m_Width; } }
		public int Height { get { return m_Height; } }
		public int Size { get { return m_Size; } }

		public int GetPressure(int x, int y)
		{
			return m_PressureGrid[Cell(x,y)];
		}

		/// <summary>
		/// Returns the live array, so callers can change simulation state, and after a diffusion
		/// Swap the getter returns the other array.
		/// </summary>
		public int[] GetPressureGrid
		{
			get { return m_PressureGrid; }
		}

		public float[] GetVelocityGridX
		{
			get { return m_VelocityGridX; }
		}
		
		public float[] GetVelocityGridY
		{
			get { return m_VelocityGridY; }
		}

		public int GetSavedPressure(int x, int y)
		{
			return m_SavedPressureGrid[Cell(x,y)];
		}

		public float GetVelocityX(int x, int y)
		{
			return m_VelocityGridX[Cell(x,y)];
		}

		public float GetVelocityY(int x, int y)
		{
			return m_VelocityGridY[Cell(x,y)];
		}
		
		public static void Swap(ref float[] a, ref float[] b)
		{
			float[] t = a;
			a = b;
			b = t;
		}
	}
}
