/*
 * Plain arrays for a mesh that the fluid grid fills and updates in place.
 */
using UnityEngine;

namespace ElreRex{
public class MeshData  {
	public Vector3[] 	vertices;
	public int[] 		triangles;
	public Vector3[] 	normals;
	public Vector2[]	uvs;
}
}
