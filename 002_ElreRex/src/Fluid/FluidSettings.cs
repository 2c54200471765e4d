namespace ElreRex.Fluid
{
	/// <summary>
	/// Tuning of a grid fluid: Iterations and DiffusionIterations are counts, the rest are rates.
	/// </summary>
	public class FluidSettings
	{
		//Grid settings
		public int Iterations = 1;
		public float GlobalScale = 1.0f;
		public int DiffusionIterations = 1;

		//Ink Settings
		public float InkAdvection;
		public float InkDiffusion;

		//Pressure Settings
		public float PressureAccelleration;
		public float PressureAdvection;
		public float PressureDiffusion;

		//Velocity Settings
		public float VelocityAdvection;
		public float VelocityDiffusion;
		public float VelocityFriction_a;
		public float VelocityFriction_b;
		public float VelocityFriction_c;

		public float Vorticity;
		public float Gravity;
	}
}
