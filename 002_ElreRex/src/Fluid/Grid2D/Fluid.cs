using UnityEngine;
using System;



namespace ElreRex.Fluid.Grid2D
{
	public class Container
	{
    	public int 		m_Width;
    	public int 		m_Height;
    	public int 		m_Size;
    	public float 	m_dt;
    	public float[]  m_Vx0;
    	public float[]  m_Vx1;
    	public float[]  m_Vx2;		// temp data	
    	public float[]  m_Vy0;
    	public float[]  m_Vy1;
    	public float[]  m_Vy2;		// temp data	
    	public float[]  m_p0;
    	public float[]  m_p1;

    	FluidSettings   m_FluidSettings;
    	public Matrix4x4	m_Transformation = Matrix4x4.identity;

    	/// <summary>
    	/// Row-major index with no bounds check: c-1 from column 0 lands on the previous row's last
    	/// cell.
    	/// </summary>
    	public int Cell(int x, int y)
    	{
    		return x + m_Width * y;
    	}

    	public int CellNormalized( float x, float y )
    	{
    		x = Mathf.Clamp01( x );
    		y = Mathf.Clamp01( y );
    		return Cell(  (int)(x * m_Width), (int)(y * m_Height ));
    	}

    	public Container( int width , int height, FluidSettings fs, float dt)
    	{
    	    m_dt = dt;
    	    m_Width = width;
    	    m_Height = height;
    	    m_Size = m_Width * m_Height;
    	    m_Vx0 = new float[ m_Size ];
    	    m_Vx1 = new float[ m_Size ];
    	    m_Vx2 = new float[ m_Size ];
    	    m_Vy0 = new float[ m_Size ];
    	    m_Vy1 = new float[ m_Size ];
    	    m_Vy2 = new float[ m_Size ];
    	    m_p0 = new float[ m_Size ];
    	    m_p1 = new float[ m_Size ];

    	    m_FluidSettings = fs;
    	}


    	public void Update( float dt)
    	{	// 1. velocity diffusion
    		m_dt = dt;


    		// 1. Diffusion
    		if ( m_FluidSettings.VelocityDiffusion != 0.0f)
    		{
    			// Diffusion is split into DiffusionIterations sub-steps, each with a 1/N share of
    			// the coefficient. Example: 0.4 over 4 iterations gives 0.1 per pass. The swap
    			// after each pass makes the next pass read its result.
    			for ( int i = 0 ; i < m_FluidSettings.DiffusionIterations; ++i)
    			{
		    		Solver.Diffusion( m_Vx0, m_Vx1, m_FluidSettings.VelocityDiffusion / m_FluidSettings.DiffusionIterations, this );
		    		Solver.Swap( ref m_Vx0, ref  m_Vx1 );

		    		Solver.Diffusion( m_Vy0, m_Vy1, m_FluidSettings.VelocityDiffusion / m_FluidSettings.DiffusionIterations, this );
		    		Solver.Swap( ref m_Vy0, ref  m_Vy1 );
		    	}
			}

    		if ( m_FluidSettings.PressureDiffusion != 0.0f)
    		{
    			for ( int i = 0 ; i < m_FluidSettings.DiffusionIterations; ++i)
    			{
    				Solver.Diffusion( m_p0, m_p1, m_FluidSettings.PressureDiffusion / m_FluidSettings.DiffusionIterations, this );
    				Solver.Swap( ref m_p0, ref  m_p1 );
    			}
    		}

    		// Confinement adds its force to the velocities, using m_Vx1/m_Vy1 and m_p1 as scratch.
    		Solver.VorticityConfinement( m_FluidSettings.Vorticity, this );

    		if ( m_FluidSettings.Gravity != 0.0f )
    		{
    			Solver.MassAcceleration( m_FluidSettings.Gravity, this );	// mass_accelleration can be really cheap
    		}

    		if ( m_FluidSettings.PressureAccelleration != 0.0f )
    		{
    			Solver.PressureAcceleration( m_FluidSettings.PressureAccelleration, this );
    		}

    		if ( m_FluidSettings.VelocityFriction_a != 0.0f || m_FluidSettings.VelocityFriction_b != 0.0f || m_FluidSettings.VelocityFriction_c != 0.0f)
    		{
    			Solver.VelocityFriction( m_FluidSettings.VelocityFriction_a , m_FluidSettings.VelocityFriction_b , m_FluidSettings.VelocityFriction_c, this );
    		}


    		// 3. self advection
    		float t = m_Width / 100.0f;
    		// Velocity is first scattered forward into *1, then pulled back from *1 into *2. The
    		// reverse pass still uses the unchanged m_Vx0/m_Vy0 velocities to trace, so both
    		// passes follow the same field.
    		Solver.ForwardAdvection( m_Vx0, m_Vx1, m_FluidSettings.VelocityAdvection * t, this);
    		Solver.ForwardAdvection( m_Vy0, m_Vy1, m_FluidSettings.VelocityAdvection * t, this);

    		Solver.ReverseSignedAdvection( m_Vx1, m_Vx2, m_FluidSettings.VelocityAdvection * t, this );
    		Solver.ReverseSignedAdvection( m_Vy1, m_Vy2, m_FluidSettings.VelocityAdvection * t, this );

    		// After the swap, *0 holds the advected velocity and *2 the old one, now scratch.
    		Solver.Swap( ref m_Vx2, ref  m_Vx0 );

    		Solver.Swap( ref m_Vy2, ref  m_Vy0 );
    		// Runs after advection so the final edge velocities never point out of the grid.
    		Solver.EdgeVelocities(this);

    		Solver.ForwardAdvection( m_p0, m_p1, m_FluidSettings.PressureAdvection * t, this );
    		Solver.Swap( ref m_p0, ref m_p1);
    	}

	}



	public class Solver
	{

		/// <summary>
		/// Only the references are exchanged; no elements are copied.
		/// </summary>
		static public void Swap( ref float[] a, ref float[] b)
		{
			 float[] temp = a; a = b; b = temp;
		}

		static public void SetField( float[] f, float v )
		{
    		for ( int i = 0 ; i < f.Length; ++i)
    		{
    			f[i] = v;
    		}
		}

    	/// <summary>
    	/// Sets the outermost ring of cells; corner cells are written twice with the same value.
    	/// </summary>
    	static public void FillBoarder( float[] Data, int SizeX, int SizeY, float Value )
    	{
		    for (int y =0; y < SizeY; ++y)
		    {
		    	Data[y * SizeX ] = Value;
		    	Data[y * SizeX + SizeX -1] = Value;
		    }

		    for (int x =0; x < SizeX; ++x)
		    {
		    	Data[x] = Value;
		    	Data[x + SizeX * (SizeY-1)] = Value;
		    }
    	}

    	static private void Collide( ref float x1, ref float y1, Container rect)
    	{
		   float x2 = (float)rect.m_Width - 1.0001f;
		   float y2 = (float)rect.m_Height - 1.0001f;

		   if (x1 < 0.0f)
		   {
		       x1 = -x1;
		   }
		   else if (x1 > x2)
		   {
		       x1 = x2 - (x1 - x2);
		   }

		   if (y1 < 0.0f)
		   {
		       y1 = -y1;
		   }
		   else if (y1 > y2)
		   {
		       y1 = y2 - (y1 - y2);
		   }
    	}
    	/// <summary>
    	/// Reflects repeatedly until the point lies inside, so any out-of-range value is folded
    	/// back. Example, width 5: xi 6 becomes 2 and xi -3 becomes 3.
    	/// </summary>
    	static private void Collide( ref int xi, ref int yi, Container rect)
    	{
    		int xe = rect.m_Width -1;
    	 	int ye = rect.m_Height -1;

		   while( xi < 0 || xi > xe || yi < 0 || yi > ye )
		   {

			    if (xi < 0)
			    {
			        xi = -xi;
			    }
			    else if (xi > xe)
			    {
			        xi = xe - (xi - xe);
			    }

			    if (yi < 0)
			    {
			        yi = -yi;
			    }
			    else if (yi > ye)
			    {
			        yi = ye - (yi - ye);
			    }
			}
    	}

    	/// <summary>
    	/// Central differences on the current velocities; gx and gy must be at least one cell from
    	/// every edge.
    	/// </summary>
    	static float Curl( int gx, int gy, Container rect )
    	{
    		float dVx_dy = (rect.m_Vx0[rect.Cell(gx, gy+1)] - rect.m_Vx0[rect.Cell(gx, gy-1)]) * 0.5f;  
    		float dVy_dx = (rect.m_Vy0[rect.Cell(gx+1, gy)] - rect.m_Vy0[rect.Cell(gx-1, gy)]) * 0.5f;
		    return dVx_dy - dVy_dx;
    	}

		/// <summary>
		/// Explicit diffusion step, a = dt*scale times the sum of neighbor differences. Edge cells
		/// count only the 3 neighbors they have, and corners 2, so each exchange is symmetric and
		/// the field total is kept. p_in is still read after p_out is written, so the two must be
		/// different arrays.
		/// </summary>
		static public void Diffusion( float[] p_in, float[] p_out, float scale, Container rect )
		{
			float a = rect.m_dt * scale;
			int w = rect.m_Width;
			int h = rect.m_Height;
			int c;

			// Out BOUNDARY DIFFUSION
			for ( int i = 1; i < w-1 ; ++i)
			{	
				// out the bottom side of the grid
				c= rect.Cell( i, 0);
				p_out[c] = p_in[c] + a*( p_in[c-1] + p_in[c+1] + p_in[c+w] - 3.0f*p_in[c]);

				// out the top side of the grid
				c= rect.Cell( i, h-1);
				p_out[c] = p_in[c] + a*( p_in[c-1] + p_in[c+1] + p_in[c-w] - 3.0f*p_in[c]);
			}

			// Out BOUNDARY DIFFUSION
			for ( int j = 1; j < (h-1); ++j)
			{
				// out the left side of the grid
				c= rect.Cell( 0, j);
				p_out[c] = p_in[c] + a*( p_in[c-w] + p_in[c+w] + p_in[c+ 1] - 3.0f*p_in[c]);

				// out the right side of the grid
				c= rect.Cell( w-1, j);
				p_out[c] = p_in[c] + a*( p_in[c-w] + p_in[c+w] + p_in[c- 1] - 3.0f*p_in[c]);
			}


			// Corners
			// the lower left corner
			c = rect.Cell(0,0);
			p_out[c] = p_in[c] + a*( p_in[c+1] + p_in[c+w] - 2.0f*p_in[c]);

			// the lower rigth corner
			c = rect.Cell(w-1,0);
			p_out[c] = p_in[c] + a*( p_in[c-1] + p_in[c+w] - 2.0f*p_in[c]);

			// the upper left corner
			c = rect.Cell(0,h-1);
			p_out[c] = p_in[c] + a*( p_in[c+1] + p_in[c-w] - 2.0f*p_in[c]);

			// the upper rigth corner
			c = rect.Cell(w-1,h-1);
			p_out[c] = p_in[c] + a*( p_in[c-1] + p_in[c-w] - 2.0f*p_in[c]);



			// In of the rect
			for ( int y = 1; y < h-1; ++y) // rows
			{
    			for ( int x = 1; x < w-1; ++x) // columns
    			{
    				c = rect.Cell( x, y );
    				p_out[c] = p_in[c] + a*(p_in[rect.Cell(x,y+1)] + p_in[rect.Cell(x,y-1)] + p_in[rect.Cell(x+1,y)] + p_in[rect.Cell(x-1,y)] - 4.0f* p_in[c] );
    			}
    		}
		}



		/// <summary>
		/// Scans each column from the top row down. hSize-mass, clamped to 0..1, is the room left
		/// unfilled by the pressure above a cell. The acceleration is the smaller of that room and
		/// the cell's own value. Example: top cell 0.3, next cell 0.5. The top gets nothing; the
		/// next gets min(0.5, 0.7) = 0.5.
		/// </summary>
		static public void MassAcceleration( float gravity, Container rect )
		{
		    float a = gravity  * rect.m_dt;

			int w = rect.m_Width;
			int h = rect.m_Height;
			for (int x = 0; x < w;++x)
			{
				float mass = 0;
				float hSize = 0;

				for ( int y = h-1; y >=0; --y)
				{
					int c = rect.Cell(x,y);
					float cm = rect.m_p0[c];
				    rect.m_Vy0[c] += a*Mathf.Min(cm, Mathf.Clamp01(hSize - mass));

					mass+= cm;
					hSize+=1.0f;
				}
			}
		}

		/// <summary>
		/// Pairs each cell with its right neighbor (x velocity) and with the cell one row up (y
		/// velocity). Both cells of a pair receive the same increment, force*dt times the pressure
		/// difference. Example: 1 and 0.4 with final force 0.5 add 0.3 to both.
		/// </summary>
		static public void PressureAcceleration( float force, Container rect)
		{

			float final_force = rect.m_dt*force;
			int width = rect.m_Width;
			int height = rect.m_Height;
			int size = rect.m_Size;


			for ( int y = 0; y < height -1; ++y)
			{	
				// calulate all pressure and forces between a and the cell on its right side
				int index;
				index = y * width + width;
				int i = y * width;
				while (i < index -1)
				{
					int a = i + 1;
					int b = i + width;

					float py = rect.m_p0[i] - rect.m_p0[a];
					float px = rect.m_p0[i] - rect.m_p0[b];
					rect.m_Vx0[i]+= final_force*py;
					rect.m_Vx0[a]+= final_force*py;

					rect.m_Vy0[i]+= final_force*px;
					rect.m_Vy0[b]+= final_force*px;
					i++;
				}


				// The last column of each row has no right neighbor, so only its vertical pair is
				// handled.
				int below =  i+ width;

				float pb = rect.m_p0[i] - rect.m_p0[below];
				rect.m_Vy0[i]+= final_force*pb;
				rect.m_Vy0[below]+= final_force*pb;	

			}

			// last cell has no one to compare with it self.
			for (int index = (height -1) * width + width, i =(height -1) * width; i < index -1;++i)
			{
					int a = i + 1;
					float py = rect.m_p0[i] - rect.m_p0[a ];
					rect.m_Vx0[i]+= final_force*py;
					rect.m_Vx0[a]+= final_force*py;
			}
		}


		// f(x)= a*x*x + b*x + c
		static public void VelocityFriction( float a, float b, float c, Container rect )
		{
			float dt = rect.m_dt;
			int s = rect.m_Size;
			int h = rect.m_Height;

			for (int i = 0; i < s; ++i)
			{	
				float vx = rect.m_Vx0[i];
				float vy = rect.m_Vy0[i];
				float lp = vx*vx + vy*vy;
				if (lp > 0.0f )
				{
					float length = Mathf.Sqrt( lp );

					float nextLenght = length - dt*(a*lp + b*length + c);
					if ( nextLenght < 0.0f) nextLenght = 0.0f;

					float finalV =	nextLenght / length ;

					rect.m_Vx0[i] = vx * finalV;
					rect.m_Vy0[i] = vy * finalV;
				}
			}
		}


		/// <summary>
		/// The same quadratic decay applied to scalar values, clamped at zero.
		/// </summary>
		static public void QuadraticDecay( float[] p_in, float a, float b, float c, Container rect)
		{
			int count = p_in.Length;
			float dt = rect.m_dt;
			for ( int i = 0; i < count; ++i)
			{
				float x = p_in[i];
				float xx = x*x;
				x-= dt*(a*xx +b*x +c);
				if (x < 0.0f) x = 0.0f;

				p_in[i] = x ;
			}
		}

		/// <summary>
		/// Rescales any vector longer than max_v to exactly max_v. Example: (6,8) with max 5
		/// becomes (3,4).
		/// </summary>
		static public void ClampVelocity( float max_v, Container rect)
		{
			float max_v2 = max_v*max_v;
			int s = rect.m_Size;

		    for (int i=0; i < s; ++i)
		    {
		        float vx = rect.m_Vx0[i];
		        float vy = rect.m_Vy0[i];
		        float v2 = vx*vx+vy*vy;
		        float l = Mathf.Sqrt( v2 );

		        if ( v2 > max_v2)
		        {
		            rect.m_Vx0[i] = vx / l*max_v;
		            rect.m_Vy0[i] = vy / l*max_v;
		        }
		    }

		}

		/// <summary>
		/// Curl magnitude is stored in m_p1 with a zeroed border; the gradient loop starts at 2 so
		/// every read stays in cells whose curl was computed. 1e-6 keeps a flat curl field from
		/// dividing by zero. The force, scaled by scale, is gathered in m_Vx1/m_Vy1 and then added
		/// to the velocities over dt.
		/// </summary>
		static public void VorticityConfinement(float scale, Container rect )
		{
	        System.Array.Copy( rect.m_p0, rect.m_p1, rect.m_Size );
	        FillBoarder( rect.m_p1, rect.m_Width, rect.m_Height, 0.0f );
	        // The force loop leaves cells near the edges untouched, so those entries must be zero
	        // before the final add.
	        System.Array.Clear( rect.m_Vx1, 0, rect.m_Size );
	        System.Array.Clear( rect.m_Vy1, 0, rect.m_Size );

	           // build curl inside of

	        float[] c = rect.m_p1;
			int w = rect.m_Width;
			int h = rect.m_Height;
	        for (int x = 1; x < w-1; ++x)
	        {
	            for (int y = 1; y < h-1; ++y)
	            {
	                 c[ rect.Cell(x,y)] = Mathf.Abs( Curl( x, y, rect ));
	            }
	        }

	        for (int x = 2; x < w-1; ++x)
	        {
	            for (int y = 2; y < h-1; ++y)
	            {
	            	int i = rect.Cell( x, y);

	                float dCurl_dx = (c[i +1] - c[i -1]) * 0.5f; 
	                float dCurl_dy = (c[i+w] - c[i-w]) * 0.5f; 
	                
	                float L = (float)Mathf.Sqrt( (float)(dCurl_dx * dCurl_dx + dCurl_dy*dCurl_dy)) + 1e-6f;
	                
	                dCurl_dx /= L; 
	                dCurl_dy /= L;

	                // get Curl with vector
	                float  OmegaC = Curl(x, y, rect);
	                
	                // The normalized gradient of curl magnitude, turned a quarter turn and scaled
	                // by the signed curl.
	                rect.m_Vx1[ rect.Cell(x,y) ] = -dCurl_dy * OmegaC * scale;
	                rect.m_Vy1[rect.Cell(x,y)] = dCurl_dx * OmegaC * scale;
	            }
	        }

	        for (int i = 0; i < rect.m_Size; ++i)
	        {
	            rect.m_Vx0[i] += rect.m_Vx1[i] * rect.m_dt;
	            rect.m_Vy0[i] += rect.m_Vy1[i] * rect.m_dt;
	        }
		}

		static public void GravityY( float amount, Container rect)
		{
			// Adds the same amount*dt to the y velocity of every cell.
			float v =  amount*rect.m_dt;
			float height = rect.m_Size;


			float sum = 0.0f;
			for ( int i = 0; i < height; ++i)
			{
			  	sum += rect.m_p0[i];
		        rect.m_Vy0[i] += v;
			}
		}

		/// <summary>
		/// Flips x velocity on the left and right columns and y velocity on the bottom and top rows
		/// wherever it points outward.
		/// </summary>
		static public void EdgeVelocities( Container rect )
		{
			int width = rect.m_Width;
			int height = rect.m_Height;

			for (int y = 0; y < height; ++y)
			{
				int r0 = rect.Cell(0,y);
				if ( rect.m_Vx0[r0] < 0.0f) rect.m_Vx0[r0] = -rect.m_Vx0[r0];

				int r1 = rect.Cell(width-1,y);
				if ( rect.m_Vx0[r1] > 0.0f) rect.m_Vx0[r1] = -rect.m_Vx0[r1];
			}


			for (int x = 0; x < width; ++x)
			{
				int b0 = rect.Cell(x,0);
				if ( rect.m_Vy0[b0] < 0.0f) rect.m_Vy0[b0] = -rect.m_Vy0[b0];

				int b1 = rect.Cell(x,height-1);
				if ( rect.m_Vy0[b1] > 0.0f) rect.m_Vy0[b1] = -rect.m_Vy0[b1];

			}
		}

		// looks a bit ugly, but it converge without visiting every texteral when Diffuse,Self_Advection is called. 
		static public void ReverseSignedAdvection( float[] p_in, float[] p_out, float scale, Container rect)
		{

			// Traces backward by -dt*scale times velocity. It reads p_in bilinearly at that point,
			// adds the amount to cell c and subtracts the same weights from the four source cells,
			// so the field total is kept.
			float inv_dt =  - rect.m_dt* scale;

			int size = rect.m_Size;
			int w = rect.m_Width;
			int h = rect.m_Height;
			System.Array.Copy( p_in, p_out, size);

			float hw = ((float)rect.m_Width - 1.0001f);
			float hh = ((float)rect.m_Height - 1.0001f);

			for ( int y =0; y < h; ++y )
			{
				for ( int x = 0; x < w; ++x )
				{
					int c = rect.Cell( x, y);
					// x_0 = x( t ) + u(x,t)*dt;
					float vx = rect.m_Vx0[c]*inv_dt;
					float vy = rect.m_Vy0[c]*inv_dt;

					float ax = (float)x + vx;
					float ay = (float)y + vy;

				    if (ax < 0.0f )
				    {
				        // The reflections keep the sample point between 0 and width-1.0001, so i+1
				        // and i+w+1 stay inside the grid. Example, width 10: 9.5 reflects to
				        // 8.4998, and -3 to 3.
				        ax = Mathf.Min( -ax, w - 2.0f );
				    }
				    else if (ax > hw)
				    {
				        ax = Mathf.Max( hw - ( ax - hw ), 0.0f);
				    }


				    if (ay < 0.0f )
				    {
				        ay = Mathf.Min( -ay, h - 2.0f );
				    }
				    else if (ay > hh)
				    {
				        ay = Mathf.Max( hh - ( ay - hh ), 0.0f );
				    }



				    int i = rect.Cell( (int)ax, (int)ay );

				    float px = ax - (int)ax; // var for linear interpolation
				    float py = ay - (int)ay;

				    float qx = 1.0f - px;  // negative px
				    float qy = 1.0f - py;




					float ull = qy*qx*p_in[i];
					float urr = qy*px*p_in[i+1];
					float lll = py*qx*p_in[i+w];
					float lrr = py*px*p_in[i+w+1];


				    p_out[c] +=   ull + urr + lll + lrr;
				    p_out[i] -= ull;
				    p_out[i+1] -= urr;			      
				    p_out[i+w] -= lll;			      
				    p_out[i+w+1] -= lrr;			      
				}
			}
		}


		/// <summary>
		/// Moves each cell's whole value along velocity*dt*scale and splits it bilinearly over the
		/// four cells around the landing point, so the total is kept. Example: value 1 landing at
		/// (2.25,3.5) gives 0.375, 0.125, 0.375 and 0.125.
		/// </summary>
		static public void ForwardAdvection( float[] p_in, float[] p_out, float scale, Container rect )
		{
		    float inv_dt = rect.m_dt*scale;


		    int w = rect.m_Width;
		    int h = rect.m_Height;

		    float wx = ((float)rect.m_Width - 1.0001f);
		    float hy = ((float)rect.m_Height - 1.0001f);
		    

			System.Array.Copy(p_in, p_out, rect.m_Size);

			// With zero scale the output stays an exact copy of the input.
			if (scale == 0.0f) return;


		    for (int y = 0; y < h; ++y)
		    {
		        for (int x = 0; x < w; ++x)
		        {
		            int c = rect.Cell( x, y );

		            float Vx = rect.m_Vx0[c];
		            float Vy = rect.m_Vy0[c];

		            float fx = (float)x + Vx * inv_dt;
		            float fy = (float)y + Vy * inv_dt;


				    if (fx < 0.0f)
				    {
				        fx = Mathf.Min( -fx, w - 2.0f );
				    }
				    else if (fx > wx)
				    {
				        fx = Mathf.Max( wx - ( fx - wx ), 0.0f);
				    }


				    if (fy < 0.0f)
				    {
				        fy = Mathf.Min( -fy, h - 2.0f);
				    }
				    else if (fy > hy)
				    {
				        fy = Mathf.Max( hy - ( fy - hy ), 0.0f);
				    }

		            int i = rect.Cell( (int)(fx), (int)(fy));

		            float pfx = fx - (int)fx;
		            float pfy = fy - (int)fy;

		            float nfx = 1.0f - pfx;
		            float nfy = 1.0f - pfy;

		            float p = p_in[c];

		            float ul = nfx*nfy*p;
		            float ur = pfx*nfy*p;
		            float ll = nfx*pfy*p;		
		            float lr = pfx*pfy*p;		

		            p_out[c] -= ( ul + ur + ll + lr );
		            
		            p_out[i] += ul;
		            p_out[i+1] += ur;
		            p_out[i+w] += ll;
		            p_out[i+w+1] += lr;
		        }
		    }
		}
	}
}
