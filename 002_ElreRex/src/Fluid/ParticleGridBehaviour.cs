/*
 * A Unity component that owns a ParticleGrid and copies its particle positions into a
 * ParticleEmitter on the same object each frame.
 */
using UnityEngine;

namespace ElreRex.Fluid
{
	public class ParticleGridBehaviour : MonoBehaviour
	{
		private ParticleGrid m_Fluid;

		public int ParticleCount = 100;
		public int SizeX = 20;
		public int SizeY = 20;
		
		void Awake ()
		{
			m_Fluid = new ParticleGrid(ParticleCount, SizeX, SizeY);
			
			// Turns off automatic emission and emits exactly ParticleCount particles, because
			// UpdateUnityParticles rejects any count mismatch.
			ParticleEmitter emitter = (ParticleEmitter)GetComponent(typeof(ParticleEmitter));
			if (emitter != null)
			{
				emitter.emit = false;
				emitter.ClearParticles();
				emitter.Emit(ParticleCount);
			}
		}
		
		void Update ()
		{
			float dt = Time.deltaTime;

			m_Fluid.Update(dt);
			
			ParticleEmitter emitter = (ParticleEmitter)GetComponent(typeof(ParticleEmitter));
			if (emitter != null)
			{
				Particle[] particles = emitter.particles;
				
				m_Fluid.UpdateUnityParticles(particles);
				
				emitter.particles = particles;
			}
		}
	}
}
