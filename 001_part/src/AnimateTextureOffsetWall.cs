/*
 * Scrolls the "_LightTex" offset left at 0.07 per second and wraps x into [-1, 1], while y bobs as
 * a sine of accumulated time with amplitude 0.02.
 */
using UnityEngine;

public class AnimateTextureOffsetWall : MonoBehaviour 
{
	
	float elapsedTime;
	
	void Awake()
    {
		elapsedTime = 0;
	}
  
	
	// Update is called once per frame
	void Update () {
		Vector2 lOffset = renderer.material.GetTextureOffset("_LightTex");
		
		elapsedTime += Time.deltaTime;
		
				lOffset.x += Time.deltaTime * -0.07f;
		
		while (lOffset.x > 1.0f)
		{
			lOffset.x = lOffset.x -1.0f;
		}
		while (lOffset.x < -1.0f)
		{
			lOffset.x = lOffset.x + 1.0f;
		}
		
		lOffset.y =Mathf.Sin(elapsedTime*3f)* 0.02f; 
		
		renderer.material.SetTextureOffset("_LightTex", lOffset);
	}
}
