/*
 * Wraps one Avatar with a playing flag; play, pause, restart, replay, input and stepping forward
 * to the avatar, and Update returns the avatar's new position.
 */
using UnityEngine;

namespace ElreRex.Physics2D
{
	public class Level
	{	
		Avatar m_Avatar;

		bool m_IsPlaying = false;
		
		#region CTOR
		public Level(Vec2 StartPosition)
		{
			m_Avatar = new Avatar(StartPosition);
		}
		#endregion
		
		#region Public Methods
		public void Play()
		{
			m_IsPlaying = true;
			m_Avatar.Play();
		}

		public void Pause()
		{
			m_IsPlaying = false;
			m_Avatar.Pause();
		}
		
		/// <summary>
		/// Resets the avatar at tick 0 before playing, whereas Play continues from the current
		/// state.
		/// </summary>
		public void Restart()
		{
			m_IsPlaying = true;
			m_Avatar.Reset(0);
			m_Avatar.Play();
		}

		public void Replay(int startTick)
		{
			m_IsPlaying = true;
			m_Avatar.Replay();
		}
		
		#endregion

		#region Public void Getters/Setters
		public bool IsPlaying()
		{
			return m_IsPlaying;
		}

		public bool IsReplay()
		{
			return m_Avatar.IsReplay();
		}
		#endregion

		#region Goals
		
		/// <summary>
		/// The goal, coin and point methods hold no state: GoalReached is always false and
		/// GetPoints is always 0.
		/// </summary>
		public bool GoalReached()
		{
			return false;
		}
		
		public void SetGoal()
		{
		}
		
		#endregion
		
		#region Coins
		
		public void AddCoin()
		{
		}
		
		#endregion

		#region Points
		public int GetPoints()
		{
			return 0;
		}
		#endregion
		
		#region Avatar
		public Avatar GetAvatar()
		{
			return m_Avatar;
		}

		public Vec2 Update() // Return new Position of Avatar
		{
			return m_Avatar.Update();
		}
		
		public void SetInput(Phase.PhaseInput Input)
		{
			m_Avatar.SetInput(Input);
		}
		
		#endregion
	}
}
