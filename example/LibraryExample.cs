/*
 * Runs a chain of library calls on small inputs built in place and returns their results as one
 * string, one line per result. Each section builds its input, makes the calls, then formats chosen
 * numbers with fixed formats. The fluid container c is shared by the first four steps: its
 * pressure is filled and updated ten times, then read by the mesh, particle and surface steps, so
 * those see the updated state. The starts and outline arrays are filled by the surface step and
 * refilled by the tracing step.
 */
using System.Text;
using UnityEngine;
using ElreRex;
using ElreRex.Arroyo;
using ElreRex.Fluid;
using Grid2D = ElreRex.Fluid.Grid2D;

/// <summary>
/// The library jobs on small input made here: a Grid2D fluid with its mesh, particles and traced
/// surface; riverbed water over a mesh and a FluidVolume; a Bresenham line.
/// </summary>
public static class LibraryExample
{
	public static string Run()
	{
		StringBuilder o = new StringBuilder();

		// L1: a 16x16 fluid with a square of pressure in the middle, pushed to the right.
		FluidSettings fs = new FluidSettings { DiffusionIterations = 2, VelocityDiffusion = 0.5f, PressureDiffusion = 0.2f, PressureAccelleration = 2f, VelocityAdvection = 10f, PressureAdvection = 10f, Vorticity = 0.1f };
		Grid2D.Container c = new Grid2D.Container(16, 16, fs, 0.1f);
		// Cells 5 to 10 on both axes make a 6x6 block of 36 cells, each with pressure 1 and x
		// velocity 1, so before is 36.
		for (int y = 5; y < 11; y++)
			for (int x = 5; x < 11; x++)
			{
				c.m_p0[c.Cell(x, y)] = 1f;
				c.m_Vx0[c.Cell(x, y)] = 1f;
			}
		float before = Sum(c.m_p0);
		// Ten updates with step 0.1; the line below prints the total, the centre cell and a cell
		// four to its right.
		for (int i = 0; i < 10; i++)
			c.Update(0.1f);
		o.AppendLine("Grid2D: pressure " + before.ToString("0.000") + " -> " + Sum(c.m_p0).ToString("0.000") + ", centre " + c.m_p0[c.Cell(8, 8)].ToString("0.000") + ", right of it " + c.m_p0[c.Cell(12, 8)].ToString("0.000"));

		MeshData mesh = new MeshData();
		Grid2D.Plug.CreateMesh(mesh, c.m_p0, c.m_Width, c.m_Height);
		Grid2D.Plug.UpdateMesh(mesh, c.m_p0);
		float top = 0;
		foreach (Vector3 v in mesh.vertices)
			top = Mathf.Max(top, v.y);
		o.AppendLine("Grid2D mesh: " + mesh.vertices.Length + " vertices, " + mesh.triangles.Length / 3 + " triangles, highest " + top.ToString("0.000"));

		Particle[] particles = new Particle[3];
		// Three particles at x 0.3, 0.5 and 0.7, all at z 0.5; x and z of each velocity are
		// printed.
		for (int i = 0; i < particles.Length; i++)
			particles[i].position = new Vector3(0.3f + 0.2f * i, 0, 0.5f);
		Grid2D.Plug.UpdateParticles(particles, 1f, c);
		o.Append("Grid2D particles:");
		foreach (Particle p in particles)
			o.Append(" " + p.velocity.x.ToString("0.000") + "/" + p.velocity.z.ToString("0.000"));
		o.AppendLine();

		int[] starts;
		Vector2[] outline;
		Grid2D.Plug.SurfaceCurve(out starts, out outline, 0.1f, c);
		o.AppendLine("Grid2D surface: " + starts.Length + " contour(s), " + outline.Length + " vertices, first " + (outline.Length > 0 ? outline[0].ToString() : "-"));

		// L2: a V-shaped riverbed, 5 across and 4 along, its lowest cells in the middle.
		Vector3[] bed = new Vector3[20];
		Vector3[] normals = new Vector3[20];
		for (int z = 0; z < 4; z++)
			for (int x = 0; x < 5; x++)
			{
				// Height is |x-2|*0.5 - z*0.1, so in row z=1 x=0 gives 0.9 and x=2 gives -0.1: the
				// middle is lowest and each row lies 0.1 below the one before.
				bed[z * 5 + x] = new Vector3(x, Mathf.Abs(x - 2) * 0.5f - z * 0.1f, z);
				normals[z * 5 + x] = new Vector3(-(x - 2) * 0.2f, 1, 0.1f).normalized;
			}
		FluidGrid2D river = new FluidGrid2D(5, 4, 1f, bed, normals);
		// Row z=1 is printed before and after a single Update, for comparison.
		string heights = "";
		for (int x = 0; x < 5; x++)
			heights += " " + river.GetHeight(x, 1).ToString("0.00");
		river.Update();
		string after = "";
		for (int x = 0; x < 5; x++)
			after += " " + river.GetHeight(x, 1).ToString("0.00");
		o.AppendLine("Riverbed row 1 heights:" + heights + " -> after Update:" + after);
		o.AppendLine("Riverbed velocity at (0,1): " + river.GetVelocity(0, 1) + ", at (1.5,0,1.5): " + river.GetVelocity(new Vector3(1.5f, 0, 1.5f)));
		MeshData water = new MeshData();
		river.CreateMesh(water);
		river.UpdateMesh(water);
		o.AppendLine("Riverbed mesh: " + water.vertices.Length + " vertices, " + water.triangles.Length / 3 + " triangles");

		FluidVolume volume = new FluidVolume(10f);
		volume.AppendWidth(0, 2);
		volume.AppendWidth(-1, 3);
		o.AppendLine("FluidVolume: volume to height 2.5 = " + volume.GetVolume(2.5f) + ", height of volume 4 = " + volume.GetHeight(4f));

		// L3
		int[] xy = new int[2 * 6];
		// xy has room for 6 x,y pairs, one for each x from 0 to 5; n says how many were written.
		int n = Misc.BresenhamLine(0, 0, 5, 2, ref xy);
		o.Append("BresenhamLine (0,0)-(5,2):");
		for (int i = 0; i < n; i++)
			o.Append(" (" + xy[2 * i] + "," + xy[2 * i + 1] + ")");
		o.AppendLine();

		float[] grid = new float[7 * 6];
		// Index is x + y*7 on a 7x6 grid; columns 2 to 4 and rows 2 to 3 form the 3x2 block.
		for (int y = 2; y < 4; y++)
			for (int x = 2; x < 5; x++)
				grid[x + y * 7] = 1f;
		// The 0.5 threshold lies between the empty 0 and the filled 1.
		Tracing.MooreNeighbour(grid, 7, 6, 0.5f, out starts, out outline);
		o.Append("MooreNeighbour 3x2 block: " + starts.Length + " contour:");
		foreach (Vector2 v in outline)
			o.Append(" (" + v.x + "," + v.y + ")");
		o.AppendLine();
		return o.ToString();
	}

	/// <summary>
	/// Plain float total; an empty array gives 0.
	/// </summary>
	private static float Sum(float[] a)
	{
		float s = 0;
		foreach (float f in a)
			s += f;
		return s;
	}
}
