using UnityEngine;

public class AnimateWaveCausticsLight : MonoBehaviour {

   public float Speed ;


	// Use this for initialization
	void Awake () {
	
	}
	
	// Update is called once per frame
	void Update () {
		var movement =transform.position;
		movement.x += Time.deltaTime * Speed;		
		  // z is set, not accumulated. It swings by ±0.5 with a period of about 6.3 s, while x
		  // keeps moving.
		  movement.z=Mathf.Sin(Time.time * 1.0f) * 0.5f; 
		transform.position = movement;
	}
}
