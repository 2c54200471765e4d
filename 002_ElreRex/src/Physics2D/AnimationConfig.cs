using System.Collections.Generic;

namespace ElreRex.Physics2D
{
	/// <summary>
	/// The animations of an avatar: looping ones for a state and direction, and transitions from
	/// one state and direction to another.
	/// </summary>
	public class AnimationConfig
	{
		public struct Entry
		{
			public string Name;
			public int Ticks;
			public bool IsTransition;
			public Phase.PhaseState FromState;
			public Phase.PhaseState ToState;
			public int FromDirection;
			public int ToDirection;

			public Entry(string name, int ticks, bool isTransition, Phase.PhaseState fromState, Phase.PhaseState toState, int fromDirection, int toDirection)
			{
				Name = name;
				Ticks = ticks;
				IsTransition = isTransition;
				FromState = fromState;
				ToState = toState;
				FromDirection = fromDirection;
				ToDirection = toDirection;
			}
		}

		private readonly List<Entry> m_Entries = new List<Entry>();

		public void AddEntry(Entry e)
		{
			m_Entries.Add(e);
		}

		/// <summary>
		/// A change that has no transition gets one with an empty name.
		/// </summary>
		public Entry GetTransition(Phase.PhaseState fromState, Phase.PhaseState toState, int fromDirection, int toDirection)
		{
			foreach (Entry e in m_Entries)
				if (e.IsTransition && e.FromState == fromState && e.ToState == toState && e.FromDirection == fromDirection && e.ToDirection == toDirection)
					return e;
			return new Entry(string.Empty, 1, true, fromState, toState, fromDirection, toDirection);
		}

		/// <summary>
		/// The looping animation of a state and direction; one not found has a null Name.
		/// </summary>
		public Entry GetAnimation(Phase.PhaseState state, int direction)
		{
			foreach (Entry e in m_Entries)
				if (!e.IsTransition && e.FromState == state && e.FromDirection == direction)
					return e;
			return new Entry();
		}
	}
}
