/*
 * Follows the avatar at the distance measured in Awake, orbiting with smoothed velocity and
 * turning toward a further indexed avatar position.
 */
using UnityEngine;
using System.Linq;
using ElreRex.Physics2D;
using ElreRex;

public class GameCameraBehaviour : MonoBehaviour {

	public LevelBehaviour levelBehaviour;
	
	private ElreRex.Physics2D.Avatar avatar;
	
	private Vector3 m_RelativePosition;
	
	private Vector2 m_Velocity;
	
	// Use this for initialization
	void Awake ()
    {
		// levelBehaviour must be assigned before Awake runs, because the avatar is read here.
		avatar = levelBehaviour.GetAvatar();
		//Position is relative to something
		m_RelativePosition = transform.position - avatar.GetPosition(0).ToVector3();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		Vector3 Velocity;
		Vector3 AvatarPosition;
		int AvatarForwardPosition;
		
		Vector3 AvatarForward;
		Vector3 CameraPosition;
		
		var lVelocity = avatar.GetVelocity(0);
		Velocity = lVelocity.ToVector3();
		var lAvatarPosition = avatar.GetPosition(0);
		AvatarPosition = lAvatarPosition.ToVector3();
		
		m_Velocity = Vector2.Lerp(m_Velocity, Velocity, Time.deltaTime * 2.0f);
		
		// A smoothed speed of 1 picks index 12, while speeds of about 1.6 or more cap the index at
		// 19.
		AvatarForwardPosition = (int)Mathf.Min(((12.0f * Mathf.Abs(m_Velocity.magnitude))), 19);
		AvatarForward = avatar.GetPosition(AvatarForwardPosition).ToVector3();
		
		//Camera position
		CameraPosition = AvatarPosition + (((Quaternion.Euler(Mathf.Clamp(m_Velocity.y * -20, -20, 20), Mathf.Clamp(m_Velocity.x * 20, -30, 30),0)) * Vector3.forward) * m_RelativePosition.z) * Mathf.Clamp(m_Velocity.magnitude, 0.75f, 1.25f);
		transform.position = CameraPosition;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(AvatarForward - transform.position), Time.deltaTime * 2.0f);
	}
}
