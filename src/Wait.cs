/*
 * Builds a wait screen by placing a WaitBackground image under the child Camera at local depth 4,
 * scaling it to 1280 by 810, and then opening a DefenseNoticeWindow.
 */
using UnityEngine;

public class Wait : MonoBehaviour
{
	private void Start()
	{
		Transform cameraTransform = transform.Find("Camera");
		
		GameObject blackImage = Instantiate(ResourceManager.instance.LoadResource<GameObject>("GUIPrefabs/WaitBackground")) as GameObject;
		blackImage.transform.parent = cameraTransform;
		blackImage.transform.localPosition = new Vector3(0, 0, 4);
		blackImage.transform.localScale = new Vector3(1280, 810, 1);
		WindowManager.instance.PushWindow<DefenseNoticeWindow>(null, false);
	}
}
