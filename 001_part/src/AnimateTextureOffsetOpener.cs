using UnityEngine;

public class AnimateTextureOffsetOpener : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Scrolls the normal map left by 0.1 UV units per second of game time.
		renderer.material.SetTextureOffset ("_BumpMap", Vector2.right * -Time.time*0.1f);
	}
}
