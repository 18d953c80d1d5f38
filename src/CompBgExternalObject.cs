/*
 * Builds the visible part of a map object placed outside the tile grid. Init instantiates the
 * prefab under the object's root and finds its hp and UI anchors. It adds a click handler, and
 * during an unfinished tutorial it disables the first box collider. It then attaches mode-specific
 * animations: a bounce on the CenterPoint child in BUILD, and four directional shake clips in the
 * listed battle modes. CalculatePositions derives nine reference points from CenterPoint.
 * OnDestroy frees the clips attached to the prefab's Animation.
 */
using Player;
using Player.Bg;
using UnityEngine;

public abstract class CompBgExternalObject : CompBgObject
{
	private BgExternalObject _bgExternalObject;
	protected Transform _centerTrans;

	public override void Init(BgObject bgObject)
	{
		_bgExternalObject = bgObject as BgExternalObject;

		base.Init(bgObject);

		// The instance is named after the resource and sits at zero local offset and rotation
		// under bgGo.
		resourceGo = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(_bgResourceTable.resourcePrefabFullPath)) as GameObject;
		resourceGo.name = _bgResourceTable.resourceName;

		resourceGo.transform.parent = bgObject.bgGo.transform;
		resourceGo.transform.localPosition = Vector3.zero;
		resourceGo.transform.localRotation = Quaternion.identity;

		_transHpPos = resourceGo.transform.FindChild("hpposition");
		_transOneClickPos = resourceGo.transform.FindChild("uiposition");

		CompExternalBgOnClick compExternalBgOnClick = resourceGo.AddComponent<CompExternalBgOnClick>();
		compExternalBgOnClick.Init(_bgExternalObject);
		// The collider stays disabled only when the tutorial is incomplete and the settings do not
		// skip it.
		if (!Main.instance.myPlayerDataManager.isTutorialComplete && !Settings.instance.renriVoSettings.skipTutorial)
		{
			BoxCollider[] cs = resourceGo.GetComponentsInChildren<BoxCollider>(true);
			if (cs != null && cs.Length > 0)
			{
				cs[0].enabled = false;
			}
		}

		// The path goes through the instantiated child, which Init has just named after the
		// resource.
		_centerTrans = transform.FindChild(_bgResourceTable.resourceName + "/CenterPoint");

		switch (Main.instance.gameMode)
		{
			case Main.GameModeType.BUILD:
				{
					if (_centerTrans != null)
					{
						Animation centerAnim = _centerTrans.gameObject.AddComponent<Animation>();
						centerAnim.playAutomatically = false;
						centerAnim.AddClip(ResourceManager.instance.bounceScale, "bounceScale");
					}
					break;
				}

			case Main.GameModeType.ATTACK:
			case Main.GameModeType.ATTACK_MISSION:
			case Main.GameModeType.TRAINING:
			case Main.GameModeType.DEFENSE:
			case Main.GameModeType.DEFENSE_MISSION:
			case Main.GameModeType.REPLAY:
				{
					if (_bgObject is Player.Common.Interface.IDestructible)
					{
						Animation anim = resourceGo.AddComponent<Animation>();
						anim.playAutomatically = false;
						// Clip sets are indexed by tileSize-1, so a 1-tile object uses entry 0 and
						// a 3-tile object uses entry 2.
						anim.AddClip(ResourceManager.instance.shakeFromEastSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromEast");
						anim.AddClip(ResourceManager.instance.shakeFromWestSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromWest");
						anim.AddClip(ResourceManager.instance.shakeFromSouthSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromSouth");
						anim.AddClip(ResourceManager.instance.shakeFromNorthSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromNorth");
					}
					break;
				}
		}
	}

	public override void CalculatePositions()
	{
		if (_centerTrans != null)
		{
			// The points are laid out at half innerTileSize from the center. For example, with
			// innerTileSize 4, index 8 is the center, indices 0 to 3 are offset by 2 along +z, -z,
			// +x and -x, and indices 4 to 7 are the corners at (±2, 0, ±2).
			float tileSize = _bgObject.bgResourceTable.innerTileSize;

			_points[8] = _centerTrans.position;
			_points[0] = _centerTrans.position + new Vector3(0.0f, 0.0f, tileSize / 2.0f);
			_points[1] = _centerTrans.position + new Vector3(0.0f, 0.0f, -(tileSize / 2.0f));
			_points[2] = _centerTrans.position + new Vector3(tileSize / 2.0f, 0.0f, 0.0f);
			_points[3] = _centerTrans.position + new Vector3(-(tileSize / 2.0f), 0.0f, 0.0f);
			_points[4] = _centerTrans.position + new Vector3(tileSize / 2.0f, 0.0f, tileSize / 2.0f);
			_points[5] = _centerTrans.position + new Vector3(-(tileSize / 2.0f), 0.0f, tileSize / 2.0f);
			_points[6] = _centerTrans.position + new Vector3(tileSize / 2.0f, 0.0f, -(tileSize / 2.0f));
			_points[7] = _centerTrans.position + new Vector3(-(tileSize / 2.0f), 0.0f, -(tileSize / 2.0f));

			// The ready flag is set only when CenterPoint exists; without it this method leaves
			// the points and the flag untouched.
			_isDonePointsCalc = true;
		}
	}

	public virtual void OnClick()
	{
	}

	public void PlayTouchAnimation()
	{
		// Face objects play a named effect at their center; every other object plays the
		// bounceScale clip on CenterPoint.
		if (_bgExternalObject is Player.Bg.BgFace)
		{
			JEffect.instance.Play("bg_island_faceeffect", _bgExternalObject.compBgExternalObject.centerPoint, Quaternion.identity, Vector3.one);
		}
		else
		{
			_centerTrans.animation.Play("bounceScale");
		}
	}

	public bool IsHit(JGUI.FingerInput fingerInput)
	{
		// The hit test goes to the click handler that Init added; without one, nothing counts as
		// hit.
		CompExternalBgOnClick compExternalBgOnClick = GetComponentInChildren<CompExternalBgOnClick>();
		if (compExternalBgOnClick != null)
		{
			return compExternalBgOnClick.IsHit(fingerInput);
		}

		return false;
	}

	protected override void OnDestroy()
	{
		// Animation component に紐づく clip(Animation Data) を解放する
		if (resourceGo != null)
		{
			Animation anim = resourceGo.GetComponent<Animation>();
			if (anim != null)
			{
				foreach (AnimationState state in anim)
				{
					RenriVo.Base.RenriVoUtility.DestroyImmediate(state.clip);
				}
			}
		}

		// References are cleared after the clips are freed and before the base teardown runs.
		_bgExternalObject = null;
		_centerTrans = null;

		base.OnDestroy();
	}
}
