using UnityEngine;

namespace RenriVo.AssistantSystem.J
{
public class JDebug_MeshBounds : MonoBehaviour
{
	Mesh _mesh;
	// Use this for initialization
	void Awake ()
	{	
		// Requires a MeshFilter on the same object.
		_mesh = GetComponent<MeshFilter>().sharedMesh;
	}
	
	void OnDestroy()
	{
		// Destroys the shared mesh asset, affecting every user of it.
		Destroy(_mesh);
	}
	
	void Start ()
	{
	
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
		
	void OnDrawGizmos()
	{
		// Adds only position, ignoring rotation and scale; extents are passed as the cube size.
		Gizmos.DrawWireCube(_mesh.bounds.center+transform.position,_mesh.bounds.extents);
	}
}
} // RenriVo.AssistantSystem.J
