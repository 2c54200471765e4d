/*
 * Each LateUpdate feeds this renderer's material with KeyLight's backward direction and colour,
 * plus a smoothed movement value as _Gravity.
 */
using UnityEngine;

public class SynchronizeLights : MonoBehaviour {
	
	public Light KeyLight;
	private Vector3 m_WorldPosition = new Vector3();
	private Vector3 m_Velocity = new Vector3();

	void LateUpdate ()
	{
		if (KeyLight)
		{
			// update light direction
			Vector3 direction = KeyLight.transform.rotation * -Vector3.forward;
			renderer.material.SetVector ("_LightDirection", new Vector4(direction.x, direction.y, direction.z, 0.0f));
			
			renderer.material.SetColor ("_MyLightColor", KeyLight.color);
		}

		// update velocity
		Vector3 newlyPos = transform.position;
		// The target is last frame's position minus this one's, times deltaTime; x and y are then
		// scaled by 2000 and clamped to -1..1, while z passes raw.
		m_Velocity =  Vector3.Lerp (m_Velocity, (m_WorldPosition - newlyPos) * Time.deltaTime, Time.deltaTime * 3);
		renderer.material.SetVector ("_Gravity", new Vector4( Mathf.Clamp( m_Velocity.x * 2000, -1, 1), Mathf.Clamp( m_Velocity.y * 2000, -1, 1), m_Velocity.z, 1.0f));

		m_WorldPosition = newlyPos;
	}
}
