using UnityEngine;

public class AnimateTextureOffset : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Vector2 lOffset = renderer.material.mainTextureOffset;
		lOffset.y += Time.deltaTime;
		
		// Keeps the offset at or below 1 so it never grows without bound.
		while (lOffset.y > 1.0f)
		{
			lOffset.y = lOffset.y -1.0f;
		}		
	
		renderer.material.mainTextureOffset = lOffset;
	
	}
}
