/*
 * Scrolls the "_BumpMap" offset left at 0.07 units per second, wrapping x back into [-1, 1] so the
 * offset stays bounded however long it runs.
 */
using UnityEngine;

public class AnimateTextureOffsetWater : MonoBehaviour 
{
	

	
	void Start()
    {

	}
  
	
	// Update is called once per frame
	void Update ()
    {
		Vector2 lOffset = renderer.material.GetTextureOffset("_BumpMap");
		
		lOffset.x += Time.deltaTime * -0.07f;
		
		while (lOffset.x > 1.0f)
		{
			lOffset.x = lOffset.x -1.0f;
		}
		while (lOffset.x < -1.0f)
		{
			lOffset.x = lOffset.x + 1.0f;
		}
		
		renderer.material.SetTextureOffset("_BumpMap", lOffset);
	}
}
