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
		// Releases the reference only; the shared mesh asset stays intact for its other users.
		_mesh = null;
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
		if (_mesh == null)
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null || filter.sharedMesh == null)
				return;
			_mesh = filter.sharedMesh;
		}
		// Draws the bounds in the object's local space, so position, rotation and scale apply.
		Matrix4x4 previousMatrix = Gizmos.matrix;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(_mesh.bounds.center,_mesh.bounds.size);
		Gizmos.matrix = previousMatrix;
	}
}
} // RenriVo.AssistantSystem.J
