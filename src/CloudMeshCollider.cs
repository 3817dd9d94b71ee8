/*
 * Builds a collider mesh for childMesh from a descriptor's vertices, UVs and indices, then swaps
 * in a copy turned inside out, with negated normals and reversed triangle winding, so the collider
 * surface faces inward.
 */
using UnityEngine;

public class CloudMeshCollider : MonoBehaviour
{
	public GameObject childMesh;

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void SetMesh (Object3DDescriptor descriptor)
	{
		MeshCollider collider = childMesh.GetComponent<MeshCollider> ();
        Mesh mesh = new Mesh();
        collider.sharedMesh = mesh;
		mesh.vertices = descriptor.vertices;
		mesh.uv = descriptor.uvs;
		mesh.triangles = descriptor.indices;

        Mesh newMesh = Instantiate (collider.sharedMesh);

		var normals = newMesh.normals;
		for (int i = 0; i < normals.Length; i++) {
			normals [i] = -normals [i];
		}
		newMesh.normals = normals;

		for (int m = 0; m < newMesh.subMeshCount; m++) {
			int[] indices = newMesh.GetTriangles (m);
			for (int i = 0; i < indices.Length; i += 3) {
				// Swapping the first two indices of each triangle, for example (0,1,2) to (1,0,2),
				// reverses the triangle's winding.
				int temp = indices [i + 0];
				indices [i + 0] = indices [i + 1];
				indices [i + 1] = temp;
			}
			newMesh.SetTriangles (indices, m);
		}
		collider.sharedMesh = newMesh;

	}

}
