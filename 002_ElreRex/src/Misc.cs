/*
 * Static helpers; the private constructor stops instantiation.
 */
using UnityEngine;

namespace ElreRex
{
	public class Misc
	{
		private Misc()
		{
		}
		
		/// <summary>
		/// Rounds both ends to integers and writes each point of the line as x,y pairs into p_xy,
		/// then returns the point count. p_xy needs 2*(max(|dx|,|dy|)+1) slots; (0,0) to (3,1)
		/// writes (0,0),(1,0),(2,1),(3,1) and returns 4.
		/// </summary>
		public static int BresenhamLine(float p_x0, float p_y0, float p_x1, float p_y1, ref int[] p_xy)
		{
			int x0 = Mathf.RoundToInt(p_x0);
			int y0 = Mathf.RoundToInt(p_y0);
			int x1 = Mathf.RoundToInt(p_x1);
			int y1 = Mathf.RoundToInt(p_y1);

			int dx = Mathf.Abs(x1-x0);
			int sx = x0<x1 ? 1 : -1;
			int dy = -Mathf.Abs(y1-y0);
			int sy = y0<y1 ? 1 : -1;
			int err = dx+dy;  /* error value e_xy */
			
			int c = 0;
			
			while(true)   /* loop */
			{
				p_xy[c*2] = x0;
				p_xy[c*2+1] = y0;
				c++;

				if(x0 == x1 && y0 == y1)
					break;

				int e2 = 2*err;

				if (e2 > dy) 
				{ 
					/* e_xy+e_x > 0 */
					err += dy;
					x0 += sx;
				}

				if (e2 < dx) 
				{ 
					/* e_xy+e_y < 0 */
					err += dx;
					y0 += sy; 
				}
			}

			return c;
		}
	}
}
