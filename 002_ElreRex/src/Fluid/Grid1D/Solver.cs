/*
 * Static kernels that work on a Container's arrays with m_dt as their time step. Kernels that take
 * p_in and p_out read only p_in and write p_out, so the caller swaps the buffers afterwards. The
 * others change m_Vx0 or m_p0 in place.
 */
using System;
using UnityEngine;

namespace ElreRex.Fluid.Grid1D
{
	public class Solver
	{
		public static void Swap(ref float[] a, ref float[] b)
		{
			float[] t = a;
			a = b;
			b = t;
		}

		public static void SetField(float[] f, float v)
		{
			for(int i = 0; i < f.Length; i++)
				f[i] = v;
		}

		public static void FillBoarder(float[] Data, int SizeX, int SizeY, float Value)
		{
			for(int j = 0; j < SizeY; j++)
			{
				Data[j*SizeX] = Value;
				Data[j*SizeX+SizeX-1] = Value;
			}
			for(int i = 0; i < SizeX; i++)
			{
				Data[i] = Value;
				Data[i + SizeX*(SizeY-1)] = Value;
			}
			
		}
		
		private static void Collide(ref float x1, Container rect)
		{
			// The upper bound m_Size-2 keeps the cell after the truncated position inside the
			// array for ForwardAdvection's right-hand share.
			x1 = Mathf.Clamp(x1, 0, (float)(rect.m_Size-2));
		}
		
		private static void Collide(ref int x1, Container rect)
		{
			x1 = x1 = Mathf.Clamp(x1, 0, rect.m_Size-2);
		}
		
		public static void Diffusion(float[] p_in, float[] p_out, float scale, Container rect)
		{
			// Each cell moves toward its neighbours by s times the discrete Laplacian. End cells
			// see one neighbour, so the sum is kept: [0,1,0] with s 0.25 gives [0.25,0.5,0.25]. An
			// s above 0.5 makes this explicit scheme unstable.
			float s = rect.m_dt * scale;
			
			int Size = rect.m_Size;
			
			// init boundaries
			p_out[0] = p_in[0] + s * (p_in[1] - p_in[0]);
			
			int L = Size - 1;
			p_out[L] = p_in[L] + s * (p_in[L - 1] - p_in[L]);
			
			// inner cells
			for (int i = 1; i < Size - 1; i++)
			{
				p_out[i] = p_in[i] + s * (p_in[i + 1] + p_in[i - 1] - 2 * p_in[i]);
			}
		}

		public static void PressureAcceleration(float force, Container rect)
		{
			float F = rect.m_dt * force;
			
			int Size = rect.m_Size;
			
			for (int i = 0; i < Size - 1; i++)
			{
				int ip = i + 1;
				float dPx = rect.m_p0[i] - rect.m_p0[ip];
				
				//apply a portion of the force
				rect.m_Vx0[i] += F * dPx;
				
				//oposite to the other side
				rect.m_Vx0[ip] += F * dPx;
			}	
		}

		public static void VelocityFriction(float a, float b, float c, Container rect)
		{
			float dt = rect.m_dt;
			int Size = rect.m_Size;
			
			for (int i = 0; i < Size; i++)
			{
				float v0 = rect.m_Vx0[i];
				float v = Mathf.Abs(v0);
				
				if (v > 0)
				{
					// Reduces the magnitude by dt*(a v² + b v + c); with v 2, b 0.5, a and c 0 and
					// dt 0.1 this gives 1.9 and f 0.95.
					float v1 = v - dt * (a * v * v + b * v + c);
					
					if (v1 < 0) { v1 = 0; }
					// The ratio f slows the speed and clamps it at zero; v0 * f keeps the direction.
					float f = v1 / v;
					
					rect.m_Vx0[i] = v0 * f;
				}
			}	
		}

		public static void QuadraticDecay(float[] p_in, float a, float b, float c, Container rect)
		{
			int Size = p_in.Length;
			float dt = rect.m_dt;
			
			for (int i = 0; i < Size; i++)
			{
				float val = p_in[i];
				float val2 = val * val;
				
				val -= dt * (a * val2 + b * val + c);
				
				if (val < 0) { val = 0; }
				
				p_in[i] = val;
			}
		}

		public static void ClampVelocity(float max_v, Container rect)
		{
			float mx = max_v * max_v;
			int Size = rect.m_Size;
			
			for (int i = 0; i < Size; i++)
			{
				float vx = rect.m_Vx0[i];
				float vx2 = vx * vx;
				float v = Mathf.Abs(vx);
				
				// Compares squares so the sign needs no branch; inside the branch v is nonzero and
				// vx/v is the sign.
				if (vx2 > mx)
				{
					rect.m_Vx0[i] = (vx / v) * max_v;
				}
			}	
		}

		public static void RandomVelocity(float v, Container rect)
		{
			int Size = rect.m_Size;
			
			for (int i = 0; i < Size; i++)
			{
				// Adds noise uniform in [-v/2, v/2] to every cell.
				rect.m_Vx0[i] += v * (UnityEngine.Random.value-0.5f);
			}
		}

		public static void EdgeVelocities(Container rect)
		{
			int Size = rect.m_Size;
			
			// Turns velocity that points out of the grid at either end back inward.
			if (rect.m_Vx0[0] < 0)
			{
				rect.m_Vx0[0] = -rect.m_Vx0[0];
			}
			
			int l = Size - 1;
			if (rect.m_Vx0[l] > 0)
			{
				rect.m_Vx0[l] = -rect.m_Vx0[l];
			}
		}

		public static void ForwardAdvection(float[] p_in, float[] p_out, float scale, Container rect)
		{
			// Moves each cell's whole content, except the last cell's, to position i plus its
			// scaled velocity relative to m_GlobalVelocity. The content is split linearly between
			// the two cells around that position, so totals are kept. For example, i 3, v 1.25 and
			// content 2 give 1.5 to cell 4 and 0.5 to cell 5. Because it reads p_in, moves in one
			// pass do not chain.
			float s = rect.m_dt * scale;
			
			int Size = rect.m_Size;
			
			Array.Copy(p_in, p_out, rect.m_Size);
			
			if (scale == 0) { return; }
			
			for (int i = 0; i < Size - 1; i++)
			{
				int ip = i + 0;
				float v = (rect.m_Vx0[ip] - rect.m_GlobalVelocity) * s;
				
				float i0 = i + v;
				
				Collide(ref i0, rect);
				
				int fx0 = (int)i0;
				
				float fx = i0 - (int)i0;
				
				float fx1 = (1 - fx);
				
				float A = p_in[ip];
				
				float l = fx1 * A;
				float r = fx * A;
				
				p_out[ip] -= l + r;
				
				p_out[fx0 + 0] += l;
				p_out[fx0 + 1] += r;
			}
		}
	}
}
