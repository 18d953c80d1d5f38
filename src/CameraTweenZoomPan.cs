/*
 * On enable, builds a pan-and-zoom tween for the quarter map camera, blocks game input and hands
 * the tween to the quarter map sub controller. A negative zoom or a zero start position falls back
 * to the camera's current value. The destination is either the first background object of a named
 * type plus an offset, or the fixed destPos.
 */
using UnityEngine;
using Player.Bg;
using RenriVo.AssistantSystem.J;

namespace RenriVo.Controller.SubController;

public class CameraTweenZoomPan : MonoBehaviour {

	public float timeInSecond = 0.0f;
	public Vector3 startPos = Vector3.zero;
	public Vector3 destPos = Vector3.zero;
	public float startZoom = -1;
	public float endZoom = -1;
	public string targetBgType;
	public Vector3 offset = Vector3.zero;

	Vector3 _from;
	Vector3 _to;
	BgObject _toBgObject;
	float _fromZoom;
	float _toZoom;
	float _tweenTime;

	//could be alive in Main map
	void OnEnable()
	{
		// With no quarter map controller or camera parent, nothing is computed and input is left
		// as it was.
		if (Main.instance.quarterMapSubController == null ||
			Main.instance.quarterMapSubController.quarterMapCameraParentGo == null
		   ) {
			return;
		}
		// A negative zoom, such as the default -1, keeps the camera's current orthographic size.
		if(startZoom < 0) {
			_fromZoom = Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize;
		} else {
			_fromZoom = startZoom;
		}
		if(endZoom < 0) {
			_toZoom = Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize;
		} else {
			_toZoom = endZoom;
		}
		// Vector3.zero stands for the current camera parent position, so an explicit start at the
		// world origin cannot be requested.
		_from = (startPos == Vector3.zero) ? Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position : startPos;
		if(!string.IsNullOrEmpty(targetBgType)) {
			// The name is upper-cased before Enum.Parse, so a lower-case name parses as its
			// upper-case member, while a name that matches no member throws. With no object of
			// that type, _to keeps its previous value.
			System.Collections.Generic.List<BgObject> list = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType((Player.Bg.BgType)System.Enum.Parse(typeof(BgType),targetBgType.ToUpper()));
			if(list.Count > 0) {
				_toBgObject = list[0];
				_to = _toBgObject.position + offset;
			}
		} else {
			_to = destPos;
		}
		_tweenTime = timeInSecond;
		JGUI.instance.isGameInputAllowed = false;
		Main.instance.quarterMapSubController.TweenZoom(_from, _fromZoom, _to, _toZoom, _tweenTime, OnTweenZoomComplete);
	}

	void OnTweenZoomComplete()
	{
	}

	void OnDisable()
	{

	}
}
