/*
 * Builds a water surface over a terrain mesh and turns it into mesh data. FluidGrid2D sorts the
 * mesh vertices into a width-by-length grid of rows. Each row finds its lowest cell, puts the
 * whole flow volume there, and on each Update spreads water sideways along the row only.
 * CreateMesh must run once to build the vertex and triangle arrays before UpdateMesh, which
 * rewrites vertex positions in place by row index. FluidVolume is a separate helper that converts
 * between a stacked volume and a height using per-layer widths.
 */
using UnityEngine;
using System.Collections;

namespace ElreRex.Arroyo{
public class FluidGrid2D
{
	FluidGrid2DRow[] m_GridRow;
	int		    	m_Width;
	int				m_Length;

	Bounds			m_Bounds;

	public float			Friction = 0.1f;

	public float			FlowVolume = 1f;

	/// <summary>
	/// Maps a world position to fractional grid coordinates, x from pos.x and y from pos.z, with
	/// the same formula FillData uses to sort vertices. The +1 on each bounds size keeps the
	/// largest coordinate just below m_Width or m_Length. Example: min x 0, size 9, width 10, pos.x
	/// 9 gives 9/10*10 = 9. Nothing clamps the result.
	/// </summary>
	public Vector2 GetIndex(Vector3 pos)
	{
		return new Vector2(	(pos.x - m_Bounds.min.x) / (m_Bounds.size.x+1) * (float)m_Width ,
							(pos.z - m_Bounds.min.z) / (m_Bounds.size.z+1)* (float)m_Length );
	}

	public Vector3 GetPosition(int x,int y)
	{
		return m_GridRow[y].CellPos[x];
	}

	/// <summary>
	/// Adds the row-wide velocity to the cell's own velocity; the Vector3 overload below returns
	/// the cell velocity alone.
	/// </summary>
	public Vector3 GetVelocity(int x,int y)
	{
		return m_GridRow[y].CellVelocity[x]+m_GridRow[y].RowVelocity;
	}

	public void Set(int x, int y, Vector3 pos, Vector3 normal)
	{
		m_GridRow[y].CellPos[x] = pos;
		m_GridRow[y].CellNormal[x] = normal;
	}

	public int GetWidth()
	{
		return m_Width;
	}

	public int GetLength()
	{
		return m_Length;
	}


	public FluidGrid2D( int width, int length, float flowVolume, Vector3[] vertices, Vector3[] normals)
	{
		m_Width = width;
		m_Length = length;
		FlowVolume = flowVolume;
		Initialize( vertices, normals);
	}


	/// <summary>
	/// Each vertex overwrites the cell it falls in, so when several vertices share a cell, the last
	/// one wins. Cells no vertex hits keep zero position and normal. The bounds start at the first
	/// vertex, so they span the mesh alone.
	/// </summary>
	private void FillData( Vector3[] vertices, Vector3[] normals)
	{
		// An empty vertex array throws here.
		m_Bounds = new Bounds( vertices[0], Vector3.zero );
		foreach( var v in vertices)
		{
			m_Bounds.Encapsulate( v );
		}

		for ( int i = 0; i < vertices.Length; ++i )
		{
			// Vertices are never below the bounds minimum, so the truncating cast yields a column
			// from 0 up to m_Width-1.
			int x = (int) ( (vertices[i].x - m_Bounds.min.x) / (m_Bounds.size.x+1) * (float)m_Width );
			int y = (int) ( (vertices[i].z - m_Bounds.min.z) / (m_Bounds.size.z+1) * (float)m_Length );

			Set( x,y, vertices[i], normals[i]);
		}
	}

	private void Initialize( Vector3[] vertices, Vector3[] normals )
	{
		// Rows must exist before FillData writes into them, and FillData must run before the rows'
		// Initialize, which reads CellPos heights.
		m_GridRow = new FluidGrid2DRow[m_Length];

		for (int i = 0; i < m_Length; ++i)
		{
			m_GridRow[i] = new FluidGrid2DRow();
			m_GridRow[i].Width = m_Width;
			m_GridRow[i].CellPos = new Vector3[m_Width];
			m_GridRow[i].CellNormal = new Vector3[m_Width];
			m_GridRow[i].CellVelocity = new Vector3[m_Width];
			m_GridRow[i].CellSolidHeight = new float[m_Width];
			m_GridRow[i].CellDensity = new float[m_Width];
		}
		FillData( vertices, normals );
		// The first row has no previous row. The flow factor is 1/FlowVolume, so a FlowVolume of
		// zero makes it infinite. Zero initial iterations means no spreading happens at
		// construction.
		m_GridRow[0].Initialize( FlowVolume, 1f/FlowVolume,0, null);
		for (int i = 1; i < m_Length; ++i)
		{
			m_GridRow[i].Initialize( FlowVolume, 1f/FlowVolume,0, m_GridRow[i-1]);
		}

		// Cell velocities are derived from the normals once, here, and are not changed by Update.
		UpdateVelocity();
	}

	/// <summary>
	/// Water surface height is the ground height in CellPos.y plus the water depth kept in
	/// CellDensity.
	/// </summary>
	public float GetHeight(int x, int y)
	{
		return m_GridRow[y].CellDensity[x] + m_GridRow[y].CellPos[x].y;
	}

	public float GetHeight( Vector3 pos )
	{
		Vector2 xy = GetIndex(pos);
		int x = (int)xy.x;
		int y = (int)xy.y;
		return GetHeight(x,y);
	}

	public Vector3 GetVelocity( Vector3 pos)
	{
		Vector2 xy = GetIndex(pos);
		int x = (int)xy.x;
		int y = (int)xy.y;
		return m_GridRow[y].CellVelocity[x];
	}

	public void Visualize()
	{
	}

	/// <summary>
	/// SetFirstRow starts the arrays with no triangles. Each later row appends Width vertices and
	/// the triangles joining it to the row before. The result is m_Length*Width vertices in
	/// row-major order, the layout UpdateMesh writes into.
	/// </summary>
	public void CreateMesh( MeshData m )
	{
		if ( m_GridRow.Length > 0 )
		{
			m_GridRow[0].SetFirstRow( m );
		}

		for (int i = 1; i < m_GridRow.Length; i++)
		{
			m_GridRow[i].AppendRow( m );
		}

	}
	public void UpdateMesh( MeshData m )
	{
		for (int i = 0; i < m_GridRow.Length; i++)
		{
			m_GridRow[i].UpdateMesh( m, i );
		}
	}

	public void Update()
	{
		foreach( var row in m_GridRow)
		{
			// Each row only moves water among its own cells; nothing passes between rows.
			row.Update( 1f/ FlowVolume );
		}
	}
	public void Advect()
	{
	}




	public void UpdateVelocity()
	{

		for (int x = 0; x < m_Width; ++x)
		{
			for ( int y = 0; y < m_Length; ++y)
			{
				ref Vector3 velocity = ref m_GridRow[y].CellVelocity[x];
				// For a unit normal n this is the part of straight-down lying in the surface
				// plane, i.e. the downhill direction. A flat normal (0,1,0) gives zero.
				velocity = Vector3.Cross( Vector3.Cross( m_GridRow[y].CellNormal[x], -Vector3.up ), m_GridRow[y].CellNormal[x] ); 
			}
		}
	}
}


/// <summary>
/// One grid row: the parallel arrays are indexed by column, 0 to Width-1.
/// </summary>
public class FluidGrid2DRow
{
	public int 			Center;
	public Vector3[]	CellPos;
	public Vector3[]	CellNormal;
	public Vector3[]	CellVelocity;
	public float[]		CellSolidHeight;
	public float[]		CellDensity;
	public Vector3 		RowNormal;
	public Vector3 		RowVelocity;
	public int			Width;
	public float minHeight;
	public float maxHeight;

	public void Initialize( float volume, float flow,  int initialIterations, FluidGrid2DRow lastRow)
	{
		// The sentinels let the first cell set both extremes. Because the test is strict, Center
		// ends on the first lowest cell when heights tie.
		minHeight = 9999999f;
		maxHeight = -9999999f;
		Center = 0;
		for (int i = 0; i < Width; i++)
		{
			if ( CellPos[i].y < minHeight )
			{
				minHeight = CellPos[i].y;
				Center = i;
			}

			maxHeight = CellPos[i].y > maxHeight ? CellPos[i].y : maxHeight;
		}



		for (int i = 0; i < Width; i++)
		{
			// Solid height is measured from the row's lowest point, so the Center cell gets 0.
			CellSolidHeight[i] = CellPos[i].y - minHeight;
		}
	// All volume starts in the lowest cell; other cells keep whatever CellDensity already held.
	CellDensity[Center] = volume;
	for ( int i = 0; i < initialIterations; ++i)
	{
		UpdateVolume( flow );
	}
	}


	/// <summary>
	/// Copies the arrays so the mesh does not share the row's arrays. UVs are world x and z. The
	/// first row's vertices sit on the ground positions, not the water surface.
	/// </summary>
	public void SetFirstRow( MeshData m)
	{
		var v = new Vector3[Width];
		var normals = new Vector3[Width];
		var uvs = new Vector2[Width];
		System.Array.Copy( CellPos, v, Width);
		System.Array.Copy( CellNormal, normals, Width);

		for ( int i = 0; i < Width; ++i )
		{
			uvs[i] = new Vector2( v[i].x, v[i].z );
		}



		m.vertices = v;
		m.triangles = new int[0];
		m.normals = normals;
		m.uvs = uvs;
	}


	public void AppendRow( MeshData m )
	{
		int[] tris = new int[Width*6];
		// set triangles
		int i = 0;

		for( ; i < Width-1; ++i )
		{
			// Indices are relative to the new row's first vertex, and -Width+i is the same column
			// in the previous row. Example, Width 3 with 3 existing vertices: quad 0 becomes
			// triangles (0,4,1) and (0,3,4) after the offset below.
			tris[i*6+0] = -Width + (i+0);
			tris[i*6+1] = (i+1);
			tris[i*6+2] = -Width + (i+1);

			tris[i*6+3] = -Width + (i+0);
			tris[i*6+4] = (i+0);
			tris[i*6+5] = (i+1);
		}

		var ntris = new int[ m.triangles.Length + tris.Length];
		var ctris = m.triangles;
		System.Array.Copy( ctris, ntris, ctris.Length );

		for (i = 0; i < tris.Length; ++i)
		{
			ntris[m.triangles.Length + i] = tris[i] + m.vertices.Length;
		}



		var vertices = new Vector3[m.vertices.Length+Width];
		var cvertices = m.vertices;
		System.Array.Copy( cvertices, vertices, m.vertices.Length);

		for (i = 0; i < Width; ++i)
		{
			// A wet cell is raised by its water depth. A dry cell is lowered by its solid height,
			// which puts it exactly at the row's minHeight.
			vertices[m.vertices.Length + i] =  CellDensity[i] > 0  ? CellPos[i] + new Vector3(0,CellDensity[i],0) : CellPos[i] - new Vector3(0,CellSolidHeight[i],0);
		}


		var normals = new Vector3[m.normals.Length+Width];
		var cnormals = m.normals;
		System.Array.Copy( cnormals, normals, m.normals.Length);
		System.Array.Copy( CellNormal,0,normals, m.normals.Length, Width );


		var uvs = new Vector2[m.uvs.Length+Width];
		var cuvs = m.uvs;
		System.Array.Copy( cuvs, uvs, m.uvs.Length);

		for ( i = 0; i < Width; ++i )
		{
			// m.vertices still refers to the old array here, so its length offsets into the new
			// row just written.
			uvs[i+m.uvs.Length] = new Vector2( vertices[i+ m.vertices.Length].x, vertices[i+m.vertices.Length].z );
		}

		// Assigned only after every read above, because each loop uses the old array lengths as
		// offsets.
		m.vertices = vertices;
		m.triangles = ntris;
		m.normals = normals;
		m.uvs = uvs;
	}

	public void UpdateMesh( MeshData m, int index )
	{
		var vertices = m.vertices;
		for ( int i = 0; i < Width; ++i )
		{
			// Relies on the row-major layout from CreateMesh: row index times Width plus column.
			vertices[index*Width+i] = CellDensity[i] > 0  ? CellPos[i] + new Vector3(0,CellDensity[i],0) : CellPos[i] - new Vector3(0,CellSolidHeight[i],0);
		}
		m.vertices = vertices;
	}

	/// <summary>
	/// Compares absolute water levels (ground plus depth) in two cells. The threshold is the higher
	/// of the lower water level and the higher ground. Each side's water above it is averaged,
	/// scaled by flow, and moved toward the lower level. Example: ground 0 with water 2 against
	/// ground 1 with water 0, and flow 1. The levels are 2 and 1, so the threshold is 1. The
	/// amounts are 1 and 0, and 0.5 moves to the current cell.
	/// </summary>
	static void UpdateVolumeStep( int Current, int Last, float flow, FluidGrid2DRow currentRow, FluidGrid2DRow lastRow )
	{
		float d_Volume = lastRow.CellSolidHeight[ Last] + lastRow.CellDensity[Last] + lastRow.minHeight;	// current water level in
		float s_Volume = currentRow.CellSolidHeight[ Current] + currentRow.CellDensity[ Current] + currentRow.minHeight; // the water level to be

		float maxPosHeight = Mathf.Min( s_Volume, d_Volume );
		float maxHeight = Mathf.Max( lastRow.CellSolidHeight[ Last] + lastRow.minHeight, currentRow.CellSolidHeight[ Current] + currentRow.minHeight );

		float newMaxHeight = Mathf.Max( maxPosHeight, maxHeight );
		float d_Amount = Mathf.Max( d_Volume, newMaxHeight ) - newMaxHeight;	// make sure d_amount till always is positive.
		float s_Amount = Mathf.Max( s_Volume, newMaxHeight ) - newMaxHeight;


		float Amount = (( d_Amount + s_Amount ) * flow / 2f);

		if ( d_Volume > s_Volume)
		{
			currentRow.CellDensity[ Current] += Amount;
			lastRow.CellDensity[Last] -= Amount;
		} else
		{
			currentRow.CellDensity[ Current] -= Amount;
			lastRow.CellDensity[Last] += Amount;
		}
	}

	public void UpdateVolume( float flow)
	{
		// Spreads outward from the lowest cell in both directions. Each step sees the previous
		// step's result, so water can cross the whole row in one pass.
		for (int i = Center+1; i < Width; ++i)
		{
			UpdateVolumeStep( i, i-1, flow, this, this );
		}
		for (int i = Center-1; i >= 0; --i)
		{
			UpdateVolumeStep( i, i+1, flow, this, this );
		}
	}

	public void Update( float flow )
	{
		UpdateVolume(flow);
	}
}

/// <summary>
/// A column of stacked layers, each with its own width. Layers past the stored count are treated as
/// m_InfVolume wide.
/// </summary>
public class FluidVolume
{
	ArrayList m_Volume;
	float m_InfVolume;

	struct VolumeData
	{
		public Vector3 Velocity;
	}

	struct VolumeRow
	{
		public VolumeData[] Data;
		public float Start;
		public float End;

	}

	public FluidVolume()
	{
		m_Volume = new ArrayList();
		m_InfVolume = 100f;
	}

	public FluidVolume( float InfVolume )
	{
		m_Volume = new ArrayList();
		m_InfVolume = InfVolume;
	}

	void AddRow( float min, float max )
	{
		VolumeRow row = new VolumeRow();

		row.Start = min;
		row.End = max;
		int val = (int)(max) + 1 - (int) min;
		if ( val > 0 )
		{
			row.Data = new VolumeData[ val ];

			for (int i = 0; i < row.Data.Length; ++i)
			{
				row.Data[i].Velocity = Vector3.zero;
			}
		}
		else
		{
			row.Data = null;
		}

	}

	public void AppendWidth( float min, float max )
	{
		// Only the span max-min is stored as a new layer.
		m_Volume.Add( max - min);
	}

	/// <summary>
	/// Adds one whole layer for each integer below height, so fractions round up: a height of 2.5
	/// sums layers 0, 1 and 2.
	/// </summary>
	public float GetVolume( float height )
	{
		float a = 0.0f;
		for (int i = 0; i < height; ++i)
		{
			if ( i < m_Volume.Count )
			{
				a += (float)m_Volume[i];
			}
			else
			{
				a+= m_InfVolume;
			}
		}
		return a;
	}
	/// <summary>
	/// Walks the layers until the volume fits, then interpolates linearly inside that layer.
	/// Example: widths [2,4] and volume 3 give 1 + 1/4 = 1.25. A volume beyond the stored total
	/// returns Count.
	/// </summary>
	public float GetHeight( float volume )
	{
		float y = 0.0f;
		for (int i = 0; i < m_Volume.Count; ++i)
		{
			float sum = y + (float)m_Volume[i];
			if ( sum > volume )
			{
				float rest = volume - y;
				return i + rest/ (float)m_Volume[i]; 
			}
			y = sum;
		}
		return m_Volume.Count;
	}

	public int Count()
	{
		return m_Volume.Count;
	}

	public float Get( int i )
	{
		return (float)m_Volume[i];
	}
}
}
