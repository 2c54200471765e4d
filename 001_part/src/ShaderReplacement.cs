/*
 * Exposes a ReplacementShader field; its Awake has an empty body.
 */
using UnityEngine;

public class ShaderReplacement : MonoBehaviour {

	public Shader ReplacementShader;
	
	void Awake () {
	}
}
