/*
 * Draws editor gizmos for this object and for each direct child, as spheres or cubes sized from
 * local scale. ExecuteInEditMode lets the shapes show while scenes are edited. The parent and its
 * children get separate colors.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J;

[ExecuteInEditMode]
public class DrawGizmos : MonoBehaviour {
	public Color color = Color.white;
	public Color parentColor = Color.red;
	public bool sphere = true;

	void OnDrawGizmos () {
		Gizmos.color = parentColor;
		if(sphere) {
			// The sphere radius comes from localScale.x only, so y and z are ignored.
			Gizmos.DrawSphere(transform.position, transform.localScale.x);
		} else {
			Gizmos.DrawCube(transform.position, transform.localScale);
		}

		for(int i=0;i<transform.childCount;i++){
			Gizmos.color = color;
			Transform childTransform = transform.GetChild(i);
			if(sphere) {
				// The child size multiplies parent and child local scales. For example, a parent x
				// of 2 and a child x of 0.5 give a radius of 1.
				float radius = transform.localScale.x * childTransform.localScale.x;
				Gizmos.DrawSphere(transform.GetChild(i).position, radius);
			} else {
				Vector3 size = new Vector3(transform.localScale.x * childTransform.localScale.x, transform.localScale.y * childTransform.localScale.y, transform.localScale.z * childTransform.localScale.z);
				Gizmos.DrawCube(transform.GetChild(i).position, size);
			}
		}
	}
}
