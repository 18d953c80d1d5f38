/*
 * Builds the waiting screen on Start. It places the background prefab under the child "Camera" at
 * depth 4, scales it to 1280 by 810, and pushes a DefenseNoticeWindow.
 */
using UnityEngine;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.Base
{
	/// <summary>
	/// 대기 화면의 컨트롤
	/// 배경 이미지를 표시하고 안내 창을 띄운다.
	/// </summary>
	public class Wait : MonoBehaviour
	{
		void Start()
		{
			Transform cameraTransform = this.transform.Find("Camera");

			GameObject background = (GameObject)Instantiate(ResourceManager.instance.LoadResource<GameObject>("GUIPrefabs/WaitBackground"));
			background.transform.parent = cameraTransform;
			background.transform.localPosition = new Vector3(0, 0, 4.0f);
			background.transform.localScale = new Vector3(1280, 810, 1);

			WindowManager.instance.PushWindow<DefenseNoticeWindow>(null, false);
		}
	}
}
