/*
 * Rocks the object about its local Z axis each frame, at sin((Offset + elapsed time) * Frequency)
 * * Amplitude degrees.
 */
using UnityEngine;

public class ComicAnimateDuckRotation : MonoBehaviour {
	
	public float Offset = 0.0f;
	public float Frequency = 1.0f;
	public float Amplitude = 1.0f;

	private float m_ElapsedTime = 0.0f;

	// Update is called once per frame
	void Update () {
		transform.localRotation = Quaternion.Euler (0, 0, Mathf.Sin ((Offset + m_ElapsedTime) * Frequency) * Amplitude);
		m_ElapsedTime += Time.deltaTime;
	}
}
