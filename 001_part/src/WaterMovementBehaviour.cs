/*
 * Scrolls the mesh's UVs each frame: the original UVs saved in Awake get a growing U offset plus a
 * sine ripple in V.
 */
using UnityEngine;

public class WaterMovementBehaviour : MonoBehaviour {

	public float Speed;
	public float Strength;
	public float RippleA;
	public float RippleB;

	private float Offset = 0.0f;

	private Vector2[] uvs;

	// Use this for initialization
	void Start () {
	}

	void Awake()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		uvs = mesh.uv;
	}
	
	// Update is called once per frame
	void Update () {
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Offset += Speed * Time.deltaTime;
		// Offset wraps by 100 so it stays small instead of growing without bound.
		if( Offset > 100 ) Offset -= 100.0f;
		Vector2[] new_uvs = mesh.uv;
		for( int i=0; i<uvs.Length; i++ )
		{
			new_uvs[i] = uvs[i] + new Vector2( Offset, Mathf.Sin( Offset * RippleA + uvs[i].x * RippleB) * Strength );
		}
		mesh.uv = new_uvs;
	}
}
