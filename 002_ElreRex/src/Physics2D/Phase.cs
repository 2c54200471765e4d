using System.Collections.Generic;
using UnityEngine;

namespace ElreRex.Physics2D
{
	/// <summary>
	/// A stretch of the avatar's motion in one state and one direction, one tick a fixed step.
	/// Its positions are worked out ahead through Collide when it is made, up to the tick where the
	/// state or direction changes; that change becomes the next phase, made when it is first asked
	/// for. An input cuts the phase at the live cursor and puts the reaction in place of the rest.
	/// The phases the live run went through stay chained from the start phase, so a replay walks
	/// them again with a cursor of its own.
	/// </summary>
	public class Phase
	{
		public enum PhaseState
		{
			Undefined = 0,
			Horizontal_Ground = 1,
			Fly = 2,
			Horizontal_Slide = 3,
			Horizontal_Inverse = 4,
			Wallriding = 5
		}

		public enum PhaseInput
		{
			None,
			Jump
		}

		public static CollideDelegate Collide;

		// One tick is one physics step; velocities are in units per second.
		public const float TickTime = 0.02f;
		public const float RunSpeed = 1.5f;
		public const float Gravity = 15f;
		public const float JumpSpeed = 5f;
		// Running into a pipe turns the run into a climb at this speed, which reaches 0.3 up.
		public const float ClimbSpeed = 3f;
		public const float FlapSpeed = 3.5f;
		// A flap keeps this part of the horizontal speed.
		public const float FlapSpeedKeep = 0.75f;
		public const int FlapTicks = 8;
		// How far a run presses into the floor and a slide into the wall each tick, so the contact
		// is found.
		private const float Stick = 0.01f;
		private const int MaxTicks = 2500;

		private readonly PhaseState m_State;
		private readonly int m_Direction;
		private readonly Vec2 m_StartPosition;
		private readonly Vec2 m_StartVelocity;
		private readonly List<Vec2> m_Positions = new List<Vec2>();
		private readonly List<Vec2> m_Velocities = new List<Vec2>();

		// The change that follows this phase, and the phase made from it.
		private PhaseState m_NextState;
		private int m_NextDirection;
		private Vec2 m_NextVelocity;
		private Phase m_Next;

		private int m_Elapsed;
		private int m_ReplayElapsed;

		private Phase(PhaseState state, int direction, Vec2 position, Vec2 velocity)
		{
			m_State = state;
			m_Direction = direction;
			m_StartPosition = position;
			m_StartVelocity = velocity;
			Compute();
		}

		/// <summary>
		/// The avatar appears Height above Position and falls from there.
		/// </summary>
		public static Phase GetFirstPhase(Vec2 Position, Vec2 Velocity, float Height)
		{
			return new Phase(PhaseState.Fly, Velocity.x < 0 ? -1 : 1, Position + Vec2.up * Height, Velocity);
		}

		#region Properties
		public PhaseState State { get { return m_State; } }
		public PhaseState NextState { get { return m_NextState; } }
		public int MovementDirection { get { return m_Direction; } }
		public int NextMovementDirection { get { return m_NextDirection; } }
		public int AvaliableTicks { get { return m_Positions.Count - m_Elapsed; } }
		public int ElapsedTicks { get { return m_Elapsed - 1; } }
		public Vec2 Velocity { get { return GetVelocity(0); } }
		public int AvaliableReplayTicks { get { return m_Elapsed - m_ReplayElapsed; } }
		public int ElapsedReplayTicks { get { return m_ReplayElapsed - 1; } }
		#endregion

		#region Motion
		/// <summary>
		/// The flag of a wall in front of a body that moves in direction dir.
		/// </summary>
		private static int Ahead(int dir)
		{
			return dir > 0 ? (int)Direction.Left : (int)Direction.Right;
		}

		/// <summary>
		/// Whether every side touched is one that a move along v leaves.
		/// </summary>
		private static bool Leaves(int hit, Vec2 v)
		{
			return hit != 0
				&& ((hit & (int)Direction.Above) == 0 || v.y > 0) && ((hit & (int)Direction.Below) == 0 || v.y < 0)
				&& ((hit & (int)Direction.Left) == 0 || v.x < 0) && ((hit & (int)Direction.Right) == 0 || v.x > 0);
		}

		/// <summary>
		/// Works out the ticks of this phase until its state or direction changes.
		/// </summary>
		private void Compute()
		{
			Vec2 pos = m_StartPosition;
			Vec2 vel = m_StartVelocity;
			m_NextState = m_State;
			m_NextDirection = m_Direction;
			while (m_Positions.Count < MaxTicks)
			{
				int dir = m_Direction;
				PhaseState next = Tick(m_State, ref dir, ref pos, ref vel, m_Positions.Count);
				m_Positions.Add(pos);
				m_Velocities.Add(vel);
				if (next != m_State || dir != m_Direction)
				{
					m_NextState = next;
					m_NextDirection = dir;
					break;
				}
			}
			m_NextVelocity = vel;
		}

		/// <summary>
		/// One tick of motion in a state; returns the state of the next tick and may turn dir.
		/// </summary>
		private static PhaseState Tick(PhaseState state, ref int dir, ref Vec2 pos, ref Vec2 vel, int tick)
		{
			Vec2 delta;
			int hit;
			switch (state)
			{
				case PhaseState.Horizontal_Ground:
					vel = new Vec2(dir * RunSpeed, 0);
					delta = new Vec2(dir * RunSpeed * TickTime, -Stick);
					hit = Collide(pos, ref delta, state);
					pos += delta;
					if ((hit & Ahead(dir)) != 0)
					{
						vel = new Vec2(0, ClimbSpeed);
						return PhaseState.Horizontal_Slide;
					}
					if ((hit & (int)Direction.Above) == 0)
					{
						// A floor just below is stepped down to; none is a fall.
						delta = new Vec2(dir * 0.001f, -0.1f);
						if ((Collide(pos, ref delta, state) & (int)Direction.Above) == 0)
							return PhaseState.Fly;
						pos += delta;
					}
					return state;

				case PhaseState.Horizontal_Slide:
					vel = new Vec2(0, vel.y - Gravity * TickTime);
					delta = new Vec2(dir * Stick, vel.y * TickTime);
					// On the way up the wall is felt before the floor.
					hit = Collide(pos, ref delta, vel.y > 0 ? PhaseState.Wallriding : state);
					pos += delta;
					if ((hit & (int)Direction.Above) != 0 && vel.y <= 0)
					{
						// Back down at the foot of a pipe too high to climb, or else on top of it.
						if ((hit & Ahead(dir)) != 0)
							dir = -dir;
						return PhaseState.Horizontal_Ground;
					}
					if ((hit & (Ahead(dir) | (int)Direction.Above)) == 0)
					{
						// Over the top of the pipe.
						vel = new Vec2(dir * RunSpeed, Mathf.Max(vel.y, 0));
						return PhaseState.Fly;
					}
					return state;

				default:
					// Fly, and a flap, which is a fly that ends after FlapTicks.
					vel = new Vec2(vel.x, vel.y - Gravity * TickTime);
					delta = vel * TickTime;
					hit = Collide(pos, ref delta, state);
					if (Leaves(hit, vel))
					{
						// Touching only surfaces it moves away from, as on the first tick of a
						// jump: none of them holds the move back.
						delta = vel * TickTime;
						hit = 0;
					}
					pos += delta;
					if ((hit & (int)Direction.Below) != 0)
						vel = new Vec2(vel.x, Mathf.Min(vel.y, 0));
					if ((hit & Ahead(dir)) != 0)
					{
						vel = new Vec2(0, Mathf.Max(vel.y, 0) + ClimbSpeed * 0.5f);
						return PhaseState.Horizontal_Slide;
					}
					if ((hit & (int)Direction.Above) != 0 && vel.y <= 0)
						return PhaseState.Horizontal_Ground;
					if (state == PhaseState.Horizontal_Inverse && tick + 1 >= FlapTicks)
						return PhaseState.Fly;
					return state;
			}
		}

		/// <summary>
		/// Cuts this phase at the live cursor and puts the reaction to the input after it: a jump
		/// from the ground, a jump off a wall to the other side, or a flap in the air that costs
		/// speed.
		/// </summary>
		public void ApplyInput(PhaseInput Input)
		{
			if (Input != PhaseInput.Jump)
				return;

			Vec2 vel = GetVelocity(0);
			switch (m_State)
			{
				case PhaseState.Horizontal_Ground:
					Cut(PhaseState.Fly, m_Direction, new Vec2(m_Direction * RunSpeed, JumpSpeed));
					break;
				case PhaseState.Horizontal_Slide:
					Cut(PhaseState.Fly, -m_Direction, new Vec2(-m_Direction * RunSpeed, JumpSpeed));
					break;
				default:
					Cut(PhaseState.Horizontal_Inverse, m_Direction, new Vec2(vel.x * FlapSpeedKeep, FlapSpeed));
					break;
			}
		}

		private void Cut(PhaseState state, int direction, Vec2 velocity)
		{
			m_Positions.RemoveRange(m_Elapsed, m_Positions.Count - m_Elapsed);
			m_Velocities.RemoveRange(m_Elapsed, m_Velocities.Count - m_Elapsed);
			m_NextState = state;
			m_NextDirection = direction;
			m_NextVelocity = velocity;
			m_Next = null;
		}

		private Phase GetNext()
		{
			if (m_Next == null)
				m_Next = new Phase(m_NextState, m_NextDirection, PositionAt(m_Positions.Count - 1), m_NextVelocity);
			return m_Next;
		}
		#endregion

		#region Live
		/// <summary>
		/// Steps the live cursor one tick and returns the phase that holds it then.
		/// </summary>
		public Phase NextStep(out Vec2 Position)
		{
			Phase p = this;
			while (p.m_Elapsed >= p.m_Positions.Count)
				p = p.GetNext();
			Position = p.m_Positions[p.m_Elapsed++];
			return p.m_Elapsed < p.m_Positions.Count ? p : p.GetNext();
		}

		// Tick i of this phase and on into the ones after it; -1 is where the phase starts.
		private Vec2 PositionAt(int i)
		{
			if (i < 0)
				return m_StartPosition;
			return i < m_Positions.Count ? m_Positions[i] : GetNext().PositionAt(i - m_Positions.Count);
		}

		private Vec2 VelocityAt(int i)
		{
			if (i < 0)
				return m_StartVelocity;
			return i < m_Velocities.Count ? m_Velocities[i] : GetNext().VelocityAt(i - m_Velocities.Count);
		}

		/// <summary>
		/// The position TickOffset ticks after the live cursor; 0 is the current one.
		/// </summary>
		public Vec2 GetPosition(int TickOffset)
		{
			return PositionAt(m_Elapsed - 1 + TickOffset);
		}

		public Vec2 GetVelocity(int TickOffset)
		{
			return VelocityAt(m_Elapsed - 1 + TickOffset);
		}
		#endregion

		#region Replay
		// The phase after this one, if the live run went on into it.
		private Phase RecordedNext
		{
			get { return m_Elapsed == m_Positions.Count ? m_Next : null; }
		}

		/// <summary>
		/// Steps the replay cursor one tick along the recorded run; null once the recording ends,
		/// with Position the last recorded one.
		/// </summary>
		public Phase NextReplayStep(out Vec2 Position)
		{
			Phase p = this;
			while (p.m_ReplayElapsed >= p.m_Elapsed)
			{
				if (p.RecordedNext == null)
				{
					Position = p.GetReplayPosition(0);
					return null;
				}
				p = p.RecordedNext;
			}
			Position = p.m_Positions[p.m_ReplayElapsed++];
			return p.m_ReplayElapsed < p.m_Elapsed || p.RecordedNext == null ? p : p.RecordedNext;
		}

		private Vec2 RecordedAt(int i, bool velocity)
		{
			if (i < 0)
				return velocity ? m_StartVelocity : m_StartPosition;
			if (i < m_Elapsed)
				return velocity ? m_Velocities[i] : m_Positions[i];
			if (RecordedNext != null)
				return RecordedNext.RecordedAt(i - m_Elapsed, velocity);
			return RecordedAt(m_Elapsed - 1, velocity);
		}

		public Vec2 GetReplayPosition(int TickOffset)
		{
			return RecordedAt(m_ReplayElapsed - 1 + TickOffset, false);
		}

		public Vec2 GetReplayVelocity(int TickOffset)
		{
			return RecordedAt(m_ReplayElapsed - 1 + TickOffset, true);
		}

		/// <summary>
		/// Rewinds the replay cursor of this phase and of every recorded one after it.
		/// </summary>
		public void ResetReplay()
		{
			for (Phase p = this; p != null; p = p.RecordedNext)
				p.m_ReplayElapsed = 0;
		}
		#endregion
	}
}
