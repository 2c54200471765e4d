using UnityEngine;
using System;

public class SelfDestruct : MonoBehaviour {

	public float TTL = 1.5f;

	// Update is called once per frame
	void Update () {
		TTL -= Time.deltaTime;
		// Destroys the whole GameObject once TTL drops below zero; game time, so a zero time scale
		// holds it.
		if( TTL < 0 )
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}
}
