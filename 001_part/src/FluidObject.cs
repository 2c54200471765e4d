/*
 * Runs a 1D grid fluid in fixed steps and draws its surface through an optional LineRenderer. An
 * assigned Avatar is pushed upward while it is below the surface height at the grid's midpoint.
 * Start creates the Container, so FixedUpdate and Emit depend on it having run first.
 */
using UnityEngine;
using ElreRex;
using ElreRex.Fluid;
using ElreRex.Fluid.Grid1D;

public class FluidObject : MonoBehaviour
{
	private Container m_Fluid;
	private Mesh m_Mesh;
	private MeshData m_MeshData;
	
	private int m_UpdateCount;
	
	public float m_Trigger = 0.5f;
	
	public GameObject Avatar;

	public float Speed;

	private FluidSettings InitFluidSettings()
	{
		FluidSettings lSettings = new FluidSettings();
		
		//Grid settings
		lSettings.Iterations = 10;
		lSettings.GlobalScale = 5.0f;
		
		lSettings.DiffusionIterations = 1;
		
		//Ink Settings
		lSettings.InkAdvection = 150;
		lSettings.InkDiffusion = 0.0f;
		
		//Pressure Settings
		lSettings.PressureAccelleration = 15;
		lSettings.PressureAdvection = 25;	//Lower folds more
		lSettings.PressureDiffusion = 3;	//We like 3
		
		//Velocity Settings
		lSettings.VelocityAdvection = 50;	//Higher folds more
		lSettings.VelocityDiffusion = 32;
		
		lSettings.VelocityFriction_a = 0.8f;
		lSettings.VelocityFriction_b = 0.03f;
		lSettings.VelocityFriction_c = 0.001f;
		
		return lSettings;
	}
	
	// Use this for initialization
	private void Start ()
	{
		m_Mesh = new Mesh();
		m_Mesh.name = "FluidSurface";
		
		GetComponent<MeshFilter>().mesh = m_Mesh;
			
		m_Fluid = new Container(256, InitFluidSettings(), 0.1f);
		
		for(int i = 0;  i < m_Fluid.m_Size; i++)
		{
			m_Fluid.m_p0[i] = 1.0f;
		}
	}
	
	private void FixedUpdate ()
	{
		m_UpdateCount++;
		
		// Speed is scaled by 10000 before it reaches the container.
		m_Fluid.m_GlobalVelocity = Speed * 10000.0f;
		
		// The simulation advances by half of Time.deltaTime on each fixed step.
		m_Fluid.Update(Time.deltaTime * 0.5f);
		
		Vector2[] lPositions;
		Plug.SurfaceCurve(out lPositions, m_Trigger, m_Fluid);
		
		LineRenderer lRenderer = GetComponent<LineRenderer>();
		if(lRenderer != null)
		{
			lRenderer.SetVertexCount(lPositions.Length);
			
			for(int i = 0;  i < lPositions.Length; i++)
			{
				Vector3 lPos = new Vector3(lPositions[i].x, lPositions[i].y, 0.0f);
				lRenderer.SetPosition(i, lPos);
			}
		}
		if(Avatar != null)
		{
			Vector3 lHit = Plug.GetPositionAtNormalizedIndex(0.5f, m_Fluid);
			float lAbove = lHit.y;

			// The force is proportional to how far the avatar sits below the surface and is zero
			// above it. For example, a surface at 2.0 and an avatar at 1.5 give 0.5, and therefore
			// an upward force of 1500.
			float lDistance = Mathf.Max(lAbove - Avatar.transform.position.y, 0.0f);
			Vector3 lPosCopy = transform.position;	
			Debug.DrawRay(new Vector3(lPosCopy.x, lAbove, transform.position.z), Vector3.forward * 0.4f);
		
			// This requires the Avatar to have a Rigidbody.
			Avatar.rigidbody.AddForce(Vector3.up * 3000 * lDistance);
			
		}
		Plug.DebugDrawVelocities(m_Fluid);
	}
	
	public void Emit(float Amount)
	{
		// Sets four cells, Length-2 through Length-5, to leftward velocity, skipping the last
		// cell, so m_Vx0 needs at least five entries.
		m_Fluid.m_Vx0 [m_Fluid.m_Vx0.Length - 2] = -Amount * 10.0f;
		m_Fluid.m_Vx0 [m_Fluid.m_Vx0.Length - 3] = -Amount * 10.0f;
		m_Fluid.m_Vx0 [m_Fluid.m_Vx0.Length - 4] = -Amount * 10.0f;
		m_Fluid.m_Vx0 [m_Fluid.m_Vx0.Length - 5] = -Amount * 10.0f;
	}
}
