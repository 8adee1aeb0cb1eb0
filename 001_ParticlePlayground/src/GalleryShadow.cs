/*
 * Builds a flat 1 by 1 quad in the XZ plane, centred on the object's origin, and assigns it to
 * this object's MeshFilter at start. The normals all point up, and the UVs span 0 to 1 across the
 * quad.
 */
using UnityEngine;

public class GalleryShadow : MonoBehaviour {

	private Vector3[] vertices;
	private Vector2[] uvs;
	private Vector3[] normals;
	private int[] triangles;

	// Use this for initialization
	void Start () {
		// A is half the extent along Z and B half along X, so 0.5 each gives a square one unit
		// wide.
		float A, B;
		A = 0.5f;
		B = 0.5f;
		vertices = new Vector3[]{
			new Vector3(-B, 0 ,-A),		// vertice[0]
			new Vector3(-B, 0, A),		// vertice[1]
			new Vector3(B, 0, -A),		// vertice[2]
			new Vector3(B, 0, A),		// vertice[3]
		};
		uvs = new Vector2[]{
			new Vector2(0, 0),			// uv[0]
			new Vector2(0, 1),			// uv[1]
			new Vector2(1, 0),			// uv[2]
			new Vector2(1, 1),			// uv[3]
		};
		normals = new Vector3[]{
			new Vector3(0, 1, 0),		// 0
			new Vector3(0, 1, 0),		// 1
			new Vector3(0, 1, 0),		// 2
			new Vector3(0, 1, 0)		// 3
		};
		// Triangles 0-1-2 and 3-2-1 share the diagonal from vertex 1 to vertex 2, so together they
		// cover the square.
		triangles = new int[]{
			0,1,2,
			3,2,1
		};
		
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.normals = normals;
		mesh.triangles = triangles;
		
		transform.GetComponent<MeshFilter>().mesh = mesh;
	}
}
