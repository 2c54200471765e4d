/*
 * Chooses animations when the phase state or direction changes and reports them through a
 * callback.
 */
using UnityEngine;

namespace ElreRex.Physics2D
{
	public class AnimationTrigger
	{
		/// <summary>
		/// This field is static, so every instance shares one callback and SetAnimationCallback on
		/// any instance replaces it for all.
		/// </summary>
		public static AnimationCallback m_AnimationCallback;
		private AnimationConfig m_AnimationConfig;

		#region CTOR
		public AnimationTrigger()
		{
			m_AnimationConfig = new AnimationConfig();
		}
		#endregion
		
		public void AddAnimationEntry(AnimationConfig.Entry e)
		{
			m_AnimationConfig.AddEntry(e);
		}
		
		public void Update(Phase.PhaseState CurrentState, Phase.PhaseState NextState, int CurrentDirection, int NextDirection, int Ticks)
		{	
			if(CurrentState == NextState && CurrentDirection == NextDirection)
				return;
			
			// Play transition animation
			AnimationConfig.Entry transition = m_AnimationConfig.GetTransition(CurrentState, NextState, CurrentDirection, NextDirection);
			// Plays the transition only while Ticks has not passed its tick limit, passing false.
			// It then plays the next state's animation with true if one is named. Without a
			// callback nothing plays.
			if(Ticks <= transition.Ticks && m_AnimationCallback != null)
			{
				m_AnimationCallback(transition.Name,false,1);
				
				AnimationConfig.Entry animation = m_AnimationConfig.GetAnimation(NextState, NextDirection);
				if(animation.Name != null)
				{
					m_AnimationCallback(animation.Name,true,1);
				}
			}
		}

		public void SetAnimationCallback(AnimationCallback ac)
		{
			m_AnimationCallback = ac;
		}
	}
}
