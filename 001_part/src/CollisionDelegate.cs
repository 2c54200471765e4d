/*
 * Resolves a 2D body's proposed move against Unity's 3D colliders with sphere casts, returning a
 * bitmask of contact directions and rewriting the move delta in place. Collide is the entry point:
 * it detects contact first, then either bounces through Reflect or slides through
 * TraceAlongSurface. Both of those repeatedly call CollideStep, which turns each hit normal into a
 * direction flag via GetCollideDirection. All members are static and keep no state between calls.
 */
using UnityEngine;
using ElreRex;
using ElreRex.Physics2D;
using static ElreRex.Physics2D.Phase;


public class CollisionDelegate
{
	/// <summary>
	/// Casts a 0.1-radius sphere along Direction for Distance. On a hit it outputs the normalized
	/// hit normal and a distance clamped to Distance, and returns the flag from
	/// GetCollideDirection. On a miss it returns 0 with a zero normal and the full Distance, so
	/// callers can test the return value against 0 to detect a hit.
	/// </summary>
	static int CollideStep(Vec2 Position, Vec2 Direction, float Distance, out Vec2 CollisionNormal, out float CollisionDistance)
	{
		Ray ray = new Ray(Position.ToVector3(), Direction.ToVector3());
		float sphereRadius = 0.1f;
		
        RaycastHit hit = new RaycastHit();
		if ( Physics.SphereCast(ray, sphereRadius, out hit, Distance) == true)
		{	

			Vec2 normal = new Vec2(hit.normal);
			CollisionNormal = normal.Normalized();
			CollisionDistance = Mathf.Min(Distance, hit.distance);
			return GetCollideDirection(CollisionNormal);
        }
		
		CollisionNormal = Vec2.zero;
		CollisionDistance = Distance;
        return 0;
	}
	
	/// <summary>
	/// Picks the perpendicular of Normal whose sense matches Direction. For example, a floor normal
	/// (0,1) with Direction (1,0) gives perp (0,1) and dot 1, so (1,0) is returned; with Direction
	/// (-1,0) the dot is -1, so (-1,0) is returned.
	/// </summary>
	static Vec2 CalculateTangent(Vec2 Normal, Vec2 Direction)
	{
		Vec2 fDirPerp = new Vec2(-Direction.y, Direction.x);
		
        if (Vec2.Dot(Normal, fDirPerp) >= 0)
        {
			return new Vec2(Normal.y, -Normal.x);
        }
		
		return new Vec2(-Normal.y, Normal.x);
	}
	
	/// <summary>
	/// 0.707 is about cos 45°, so normals within 45° of vertical count as Above or Below, and the
	/// rest count as Left or Right. For example, (0.6,0.8) gives Above and (-0.8,0.6) gives Left.
	/// Exactly one flag is set per call.
	/// </summary>
	static int GetCollideDirection(Vec2 HitNormal)
	{
		int dir = 0;
		if (Mathf.Abs(HitNormal.y) > 0.707f)
		{
			if (HitNormal.y > 0.0f)
			{
				dir |= (int)Direction.Above;
			}
			else
			{
				dir |= (int)Direction.Below;
			}
		}
		else if (HitNormal.x < 0.0f)
		{
			dir |= (int)Direction.Left;
		}
		else
		{
			dir |= (int)Direction.Right;
		}
		
		return dir;
	}
	
	/// <summary>
	/// Walks Distance along a surface in StepSize moves, at most 50 iterations, and returns the
	/// last contact flag. EndPosition receives the final point.
	/// </summary>
	static int TraceAlongSurface(Vec2 StartPosition, Vec2 StartDirection, Vec2 StartNormal, float StepSize, float Distance, out Vec2 EndPosition)
	{
		
        int result = 0;
        float remainingDistance = Distance;
        Vec2 Position = StartPosition;
        Vec2 CollisionNormal = StartNormal;
        Vec2 TangentStart = CalculateTangent(StartNormal, StartDirection);
        Vec2 tangent = TangentStart;

        int LoopMaxCount = 50;
        while ((remainingDistance > 0) && (LoopMaxCount-- > 0))
        {
            // The cast starts 0.055 off the surface and aims at twice a step along the tangent
            // minus 0.11 into the surface. Because 0.11 exceeds the 0.1 cast radius, each probe
            // dips into the surface and stays in contact around corners.
            Vec2 startDelta = Position + CollisionNormal * 0.11f * 0.5f;
            Vec2 direction = ((tangent * StepSize * 2.0f) - (CollisionNormal * 0.11f));
                  
			Vec2 newDirection = direction.Normalized();
			float step = direction.magnitude;

			//normal that we hit a wall from
            Vec2 tempNormal = CollisionNormal;
            float tempDistance = 0;

            int collir;
            
			collir = CollisionDelegate.CollideStep(startDelta, newDirection, step, out tempNormal, out tempDistance);
			
            if (collir != 0)
            {
                //Calculate new bounce Direction
                Vec2 newTangent = CalculateTangent(tempNormal, tangent);
                tangent = newTangent.Normalized();
                //calculate position 
                Vec2 collisionPoint = (startDelta + (newDirection * tempDistance));
                Vec2 newMove =  collisionPoint - Position;

                Vec2 testVelocity = newMove.Normalized();


                // A hit moves the body toward the contact point by at most StepSize. Only the
                // distance actually covered is charged, so progress may slow near obstacles.
                step = Mathf.Min(newMove.magnitude, StepSize);

                if (step > remainingDistance)
                {
                    step = remainingDistance;
                    remainingDistance = 0.0f;
                }
                else
                {
                    remainingDistance = remainingDistance - (step);
                }
                
                Position = Position + testVelocity * step;
                CollisionNormal = tempNormal;
				
				
				
				result = collir;
            }
            else
            {
                Position = Position + (tangent * Mathf.Min(StepSize, remainingDistance));
                // With no hit the full StepSize is charged even when the move was shorter, so
                // remainingDistance can go negative and end the loop. In this path, with Collide's
                // step of 0.03, 50 iterations cover at most 1.5 units.
                remainingDistance = remainingDistance - (StepSize);
            }
        }
		
		//If the line loops endlessly
		if(LoopMaxCount <= 0)
		{
			Debug.Log("Physic Error");
		}

        EndPosition = Position;
        return result;
	}
	
	
	/// <summary>
	/// Bounces the move off up to 10 successive surfaces and ORs every contact flag into the
	/// result. pDeltaPosition is replaced by the vector from the start to the final point.
	/// </summary>
	public static int Reflect(Vec2 pPosition, ref Vec2 pDeltaPosition)
	{
        bool CollisionFound = true;
        int ColiLoop = 10;
        int result = 0;

        Vec2 direction = pDeltaPosition;
        Vec2 Position = pPosition;
		float distanceToTravel = pDeltaPosition.magnitude;
        while (CollisionFound && (ColiLoop > 0))
        {
            float hitDistance;
            Vec2 hitNormal;
			
			int Direction = CollisionDelegate.CollideStep(Position, direction.Normalized(), direction.magnitude, out hitNormal, out hitDistance);

            if (Direction != 0)
            {		
				//Let's hit the wall
				Vec2 maskVelocity = new Vec2(Mathf.Abs(hitNormal.y), Mathf.Abs(hitNormal.x));
				
				// This is the travel from Position to the hit point, not a surface normal.
				Vec2 normal = direction.Normalized() * hitDistance;
				
                //Calculate Translation
                distanceToTravel -= hitDistance;
				
				if(distanceToTravel < 0.0f)
				{
					distanceToTravel = 0.0f;
				}
				
				// The remaining length is always measured along the original delta direction, even
				// after earlier bounces. It is reflected about the hit normal and then scaled by
				// the swapped absolute normal components.
				Vec2 temporaryVelocity = pDeltaPosition.Normalized() * distanceToTravel; 
				
				
				Vec2 outDir = Vec2.Reflect(temporaryVelocity, hitNormal) * maskVelocity;
				direction = (outDir) - (hitNormal * 0.11f);
				
				// The body is lifted 0.11 off the surface so that the next cast does not start
				// inside the collider it just hit.
				Position += normal + (hitNormal * 0.11f);
				
				result |= Direction;

            }
            else
            {
                //Nothing more to collide with return best result
                CollisionFound = false;
            }
            ColiLoop--;
        }
		
		pDeltaPosition = (Position + direction) - pPosition;
        
        return result;
	}
	
	/// <summary>
	/// When the 0.155 sphere at pPosition already overlaps geometry, short axis probes find the
	/// contact and leave DistanceToNormal at 0. Otherwise a single cast along the delta is made. A
	/// Below flag triggers Reflect; any other flag triggers a slide. With no contact,
	/// pDeltaPosition is returned unchanged.
	/// </summary>
	public static int Collide(Vec2 pPosition, ref Vec2 pDeltaPosition, ElreRex.Physics2D.Phase.PhaseState State)
	{
		
        int result = 0;
        Vec2 Normal = Vec2.up;
        float DistanceToNormal = 0.0f;
		
        if (Physics.CheckSphere(pPosition.ToVector3(), 0.155f) )
        {
			RaycastHit hit;
            //Special case. We are looking from an impossible position
            switch (State)
            {
                // Wallriding probes right, left, down and then up, so wall contacts take priority.
                // The default case probes down first, so floor contacts take priority. Only the
                // first probe that hits is used.
                case ElreRex.Physics2D.Phase.PhaseState.Wallriding:
                    if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.right.ToVector3()), 0.055f, out hit, 0.1f) == true)
                    {
                        result |= (int)Direction.Left;
                        DistanceToNormal = 0.0f;
                        Normal = new Vec2(hit.normal);
                    }
                    else if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.left.ToVector3()), 0.055f, out hit, 0.1f) == true)
                    {
                        result |= (int)Direction.Right;
                        DistanceToNormal = 0.0f;
                        Normal = new Vec2(hit.normal);
                    }
                    else if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.down.ToVector3()), 0.055f, out hit, 0.1f) == true)
                    {
                        result |= (int)Direction.Above;
                        DistanceToNormal = 0.0f;
                        Normal = new Vec2(hit.normal);
                    }
                    else if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.up.ToVector3()), 0.055f, out hit, 0.1f) == true)
                    {
                        result |= (int)Direction.Below;
                        DistanceToNormal = 0.0f;
                        Normal = new Vec2(hit.normal);
                    }
                    break;
				default:
                    if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.down.ToVector3()), 0.055f, out hit, 0.1f) == true)
				    {
					    result |= (int)Direction.Above;
					    DistanceToNormal = 0.0f;
					    Normal = new Vec2(hit.normal);
				    }
				    else if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.right.ToVector3()), 0.055f, out hit, 0.1f) == true)
				    {
					    result |= (int)Direction.Left;
					    DistanceToNormal = 0.0f;
					    Normal = new Vec2(hit.normal);
				    }
				    else if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.left.ToVector3()), 0.055f, out hit, 0.1f) == true)
				    {
					    result |= (int)Direction.Right;
					    DistanceToNormal = 0.0f;
					    Normal = new Vec2(hit.normal);
				    }
				    else if (Physics.SphereCast(new Ray(pPosition.ToVector3(), Vec2.up.ToVector3()), 0.055f, out hit, 0.1f) == true)
                    {
					    result |= (int)Direction.Below;
					    DistanceToNormal = 0.0f;
					    Normal = new Vec2(hit.normal);
                    }
                    break;
			}			
        }
        else
        {
            // Where will the Body try to move
            result |= CollisionDelegate.CollideStep(pPosition, pDeltaPosition.Normalized(), pDeltaPosition.magnitude, out Normal, out DistanceToNormal);
        }

        if (result != 0)
        {
			Vec2 direction = pDeltaPosition.Normalized();

            if ((result & (int)Direction.Below) != 0)
            {
                result |= Reflect(pPosition, ref pDeltaPosition);
            }
            else
            {
                //We have hit a wall ! 
                //Let's slide
                Vec2 tempNormal2;
				
                // Sliding starts at the contact point, with only the delta length left after
                // reaching it, in 0.03 steps.
                result |= CollisionDelegate.TraceAlongSurface(pPosition + (direction * DistanceToNormal), direction, Normal, 0.030000001f, pDeltaPosition.magnitude - DistanceToNormal, out tempNormal2);
				
				Vec2 capPosition = tempNormal2;
	
                pDeltaPosition = capPosition - pPosition;
            }
        }
       
        return result;
	}
}
