namespace ElreRex.Physics2D
{
	/// <summary>
	/// Moves a body from pPosition by pDeltaPosition against the level, shortening or bending the
	/// move where it hits, and returns the Direction flags of the sides that were touched.
	/// </summary>
	public delegate int CollideDelegate(Vec2 pPosition, ref Vec2 pDeltaPosition, Phase.PhaseState State);

	/// <summary>
	/// Plays an animation by name, queued after the current one or at once.
	/// </summary>
	public delegate void AnimationCallback(string name, bool Queued, float speed);

	/// <summary>
	/// Sides of a contact, seen from the surface: Above is a floor under the avatar, Below a
	/// ceiling over it, Left a wall on its right and Right a wall on its left.
	/// </summary>
	[System.Flags]
	public enum Direction
	{
		Above = 1,
		Below = 2,
		Left = 4,
		Right = 8
	}

	public class AvatarDebugInfo
	{
		public string State;
		public string NextState;
		public Vec2 Velocity;
		public Vec2 Position;
		public int AvailableTicks;
		public int ElapsedTicks;
	}
}
