/*
 * Rescales this object's x position from its authored value to the current JGUI width as x / 1080
 * × width. For example, x 540 on a width of 1440 gives 720.
 */
using UnityEngine;

public class NguiHudPositionCalculator : MonoBehaviour
{
	#region Variables

	Vector3 _orgLocalPosition;

	#endregion

	void Awake()
	{
		// Keeping the original position lets SetPosition be called again without compounding the
		// scale.
		_orgLocalPosition = transform.localPosition;
	}	

	void Start()
	{
		SetPosition();
	}	

	public void SetPosition()
	{		
		float normalized = _orgLocalPosition.x / 1080f;
		transform.localPosition = new Vector3(JGUI.instance.width * normalized, transform.localPosition.y, transform.localPosition.z);
	}
}
