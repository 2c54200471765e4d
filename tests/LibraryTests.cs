/*
 * Exercises the fluid library through its public calls. It covers a 2D grid fluid with its mesh,
 * particle and outline helpers, a riverbed height field with a volume table, a 1D grid, and line
 * and contour tracing. Each test builds its own containers, steps them with Update and checks
 * conserved totals, shifts of the mass centre and the exact arrays the helpers return, so the
 * tests share no state.
 */
using System.Linq;
using ElreRex;
using ElreRex.Arroyo;
using ElreRex.Fluid;
using UnityEngine;
using Xunit;
using Grid2D = ElreRex.Fluid.Grid2D;

// The library jobs L1-L3 as their callers use them (LibraryExample, the game's behaviours).
public class LibraryTests
{
	/// <summary>
	/// Builds a 16x16 container with a 6x6 square of unit density over cells 5 to 10, so the total
	/// mass is 36. Every cell of the square is also pushed along x by push.
	/// </summary>
	static Grid2D.Container Blob(float push, float vorticity = 0.1f)
	{
		FluidSettings fs = new FluidSettings { DiffusionIterations = 2, VelocityDiffusion = 0.5f, PressureDiffusion = 0.2f, PressureAccelleration = 2f, VelocityAdvection = 10f, PressureAdvection = 10f, Vorticity = vorticity };
		Grid2D.Container c = new Grid2D.Container(16, 16, fs, 0.1f);
		for (int y = 5; y < 11; y++)
			for (int x = 5; x < 11; x++)
			{
				c.m_p0[c.Cell(x, y)] = 1f;
				c.m_Vx0[c.Cell(x, y)] = push;
			}
		return c;
	}

	/// <summary>
	/// Returns the density-weighted mean column, where i % m_Width is the column of flat cell i. An
	/// all-zero field divides 0 by 0 and gives NaN.
	/// </summary>
	static float CentreX(Grid2D.Container c)
	{
		float m = 0, mx = 0;
		for (int i = 0; i < c.m_Size; i++) { m += c.m_p0[i]; mx += c.m_p0[i] * (i % c.m_Width); }
		return mx / m;
	}

	[Fact]
	public void Grid2DFluidKeepsItsMassAndCarriesItAlongTheVelocity()
	{
		// The two blobs differ only in push, so after ten equal steps any gap between their
		// centres comes from the velocity carrying the density.
		Grid2D.Container still = Blob(0), pushed = Blob(1f);
		for (int i = 0; i < 10; i++) { still.Update(0.1f); pushed.Update(0.1f); }
		// The mass of 36 must survive ten steps to two decimals.
		Assert.Equal(36f, pushed.m_p0.Sum(), 2);
		Assert.True(CentreX(pushed) > CentreX(still) + 0.1f);
		Grid2D.Container swirled = Blob(1f), unswirled = Blob(1f, 0f);
		swirled.Update(0.1f); unswirled.Update(0.1f);
		Assert.NotEqual(unswirled.m_Vy0, swirled.m_Vy0); // the vorticity setting turns the flow

		MeshData mesh = new MeshData();
		Grid2D.Plug.CreateMesh(mesh, pushed.m_p0, 16, 16);
		// One vertex per cell, 16 * 16 = 256. The indices come in sixes, two triangles per quad,
		// and the expected count is 16 * 6 * 15 = 1440.
		Assert.Equal(256, mesh.vertices.Length);
		Assert.Equal(16 * 6 * 15, mesh.triangles.Length);
		Assert.All(mesh.triangles, t => Assert.InRange(t, 0, 255));
		Grid2D.Plug.UpdateMesh(mesh, pushed.m_p0);
		// The densest cell's vertex height is its density clamped to 0.1 and scaled by 10. For
		// example, a density of 0.8 gives 1.0 and a density of 0.05 gives 0.5.
		int top = pushed.m_p0.ToList().IndexOf(pushed.m_p0.Max());
		Assert.Equal(Mathf.Min(0.1f, pushed.m_p0[top]) * 10, mesh.vertices[top].y, 4);

		// 8.5 / 16 puts the particle at the centre of cell (8, 8) in normalised x and z. It should
		// take that cell's flow times the factor 2, with the grid's y mapped to world z.
		Particle[] particles = { new Particle { position = new Vector3(8.5f / 16, 0, 8.5f / 16) } };
		Grid2D.Plug.UpdateParticles(particles, 2f, pushed);
		Assert.Equal(pushed.m_Vx0[pushed.Cell(8, 8)] * 2f, particles[0].velocity.x, 4);
		Assert.Equal(pushed.m_Vy0[pushed.Cell(8, 8)] * 2f, particles[0].velocity.z, 4);

		// The clone proves SurfaceCurve leaves the density untouched. The outline points are cell
		// coordinates whose cells reach the 0.3 threshold.
		float[] before = (float[])pushed.m_p0.Clone();
		Grid2D.Plug.SurfaceCurve(out int[] starts, out Vector2[] outline, 0.3f, pushed);
		Assert.Equal(before, pushed.m_p0);
		Assert.NotEmpty(starts);
		Assert.All(outline, v => Assert.True(pushed.m_p0[pushed.Cell((int)v.x, (int)v.y)] >= 0.3f));
	}

	[Fact]
	public void RiverbedWaterSpreadsFromItsLowestCellAndFluidVolumeInvertsItsHeight()
	{
		// A V-shaped bed, 5 across (x) and 4 along (z), lowest in the middle.
		Vector3[] bed = new Vector3[20], normals = new Vector3[20];
		for (int z = 0; z < 4; z++)
			for (int x = 0; x < 5; x++)
			{
				// The bed height is |x - 2| * 0.5, so across x the heights are 1, 0.5, 0, 0.5, 1.
				// The normals lean toward the middle.
				bed[z * 5 + x] = new Vector3(x, Mathf.Abs(x - 2) * 0.5f, z);
				normals[z * 5 + x] = new Vector3(-(x - 2) * 0.2f, 1, 0).normalized;
			}
		FluidGrid2D river = new FluidGrid2D(5, 4, 1f, bed, normals);
		// Before Update the surface stands at 1 everywhere. That leaves a unit column of water
		// over the lowest cell (bed 0) and none at the edge (bed 1).
		Assert.Equal(1f, river.GetHeight(2, 1), 4);
		Assert.Equal(1f, river.GetHeight(0, 1), 4);
		river.Update();
		// Water depth in row z = 1 is the surface minus the bed. After Update it still sums to 1,
		// but some has reached x = 1 and x = 3.
		float[] water = Enumerable.Range(0, 5).Select(x => river.GetHeight(x, 1) - bed[5 + x].y).ToArray();
		Assert.Equal(1f, water.Sum(), 4);
		Assert.True(water[1] > 0 && water[3] > 0 && water[2] < 1f);
		// Downhill on the slopes, none in the flat middle.
		Assert.True(river.GetVelocity(0, 1).x > 0 && river.GetVelocity(4, 1).x < 0);
		Assert.Equal(0f, river.GetVelocity(new Vector3(2, 0, 1)).magnitude, 4);

		MeshData mesh = new MeshData();
		river.CreateMesh(mesh);
		river.UpdateMesh(mesh);
		Assert.Equal(20, mesh.vertices.Length);
		// The test expects 3 * 5 * 6 = 90 indices. Vertex 7 is 1 * 5 + 2, the lowest cell of row
		// 1, and sits at the water surface.
		Assert.Equal(3 * 5 * 6, mesh.triangles.Length);
		Assert.Equal(river.GetHeight(2, 1), mesh.vertices[7].y, 4);

		// The same bed away from the origin fills the same cells.
		FluidGrid2D shifted = new FluidGrid2D(5, 4, 1f, bed.Select(v => v + new Vector3(10, 0, 10)).ToArray(), normals);
		// GetPosition returns the given bed point. Here i % 5 and i / 5 recover x and z from the
		// flat index.
		Assert.All(Enumerable.Range(0, 20), i => Assert.Equal(bed[i] + new Vector3(10, 0, 10), shifted.GetPosition(i % 5, i / 5)));

		FluidVolume volume = new FluidVolume(10f);
		volume.AppendWidth(0, 2);
		volume.AppendWidth(-1, 3);
		// With widths 2 then 3 appended, the volume up to height 2.5 is expected to be 2 + 4 + 10.
		Assert.Equal(2f + 4f + 10f, volume.GetVolume(2.5f));
		Assert.Equal(1.5f, volume.GetHeight(volume.GetVolume(1) + 2f), 4);
		// Past the stored volume, GetHeight gives 2, the height reached by the two appended
		// widths.
		Assert.Equal(2f, volume.GetHeight(100f));
	}

	[Fact]
	public void Grid1DFluidCarriesPressureAlongTheVelocity_FrictionSlowsBothWays()
	{
		// 100 cells, one pass of dt 0.1: pressure advection 5 moves a velocity of 2 by one cell.
		var carried = new ElreRex.Fluid.Grid1D.Container(100, new FluidSettings { PressureAdvection = 5f }, 0.1f);
		// SetField fills every cell with 2, so the shift is uniform and the pulse lands whole in
		// cell 51.
		ElreRex.Fluid.Grid1D.Solver.SetField(carried.m_Vx0, 2f);
		carried.m_p0[50] = 1f;
		carried.Update(0.1f);
		Assert.Equal(1f, carried.m_p0[51], 2);

		// With friction 1 and dt 0.1, a speed of 1 drops to 0.9 for either sign. Friction shrinks
		// the magnitude and keeps the direction.
		var slowed = new ElreRex.Fluid.Grid1D.Container(100, new FluidSettings { VelocityFriction_b = 1f }, 0.1f);
		slowed.m_Vx0[40] = 1f;
		slowed.m_Vx0[60] = -1f;
		slowed.Update(0.1f);
		Assert.Equal(0.9f, slowed.m_Vx0[40], 2);
		Assert.Equal(-0.9f, slowed.m_Vx0[60], 2);
	}

	[Fact]
	public void BresenhamLineAndMooreNeighbourTrace()
	{
		int[] xy = new int[12];
		// The call returns the point count and writes x, y pairs. From (0,0) to (5,2), x advances
		// each step and y rises twice.
		Assert.Equal(6, Misc.BresenhamLine(0, 0, 5, 2, ref xy));
		Assert.Equal(new[] { 0, 0, 1, 0, 2, 1, 3, 1, 4, 2, 5, 2 }, xy);
		int[] steep = new int[8];
		// The float ends round to (1,4) and (1,1). The steep line then steps y down one at a time
		// in the single column x = 1.
		Assert.Equal(4, Misc.BresenhamLine(1.4f, 3.6f, 0.6f, 0.9f, ref steep));
		Assert.Equal(new[] { 1, 4, 1, 3, 1, 2, 1, 1 }, steep);

		// A 7x6 grid with a 3x2 block of ones at x 2 to 4 and y 2 to 3.
		float[] grid = new float[7 * 6];
		for (int y = 2; y < 4; y++)
			for (int x = 2; x < 5; x++)
				grid[x + y * 7] = 1f;
		grid[6 + 5 * 7] = 1f; // on the border, which the tracing clears
		// A single contour starts at outline index 0 and runs along the block's top row, then back
		// along its bottom row.
		Tracing.MooreNeighbour(grid, 7, 6, 0.5f, out int[] starts, out Vector2[] outline);
		Assert.Equal(new[] { 0 }, starts);
		Assert.Equal(new[] { new Vector2(2, 2), new Vector2(3, 2), new Vector2(4, 2), new Vector2(4, 3), new Vector2(3, 3), new Vector2(2, 3) }, outline);

		// With nothing above the threshold, both outputs are null rather than empty.
		Tracing.MooreNeighbour(new float[5], 2, 2, 0.5f, out starts, out outline);
		Assert.Null(starts);
		Assert.Null(outline);
	}
}
