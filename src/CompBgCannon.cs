/*
 * Drives a cannon tower that is drawn as a ring of 30 sprite frames. On each offense tick the base
 * class may fire through AttackTarget. The tower then turns its sprite toward the target and plays
 * a short recoil shake. The chosen frame index also selects one of 30 muzzle points read from the
 * prefab in Init, so a shot spawns where the drawn barrel points. Init binds the cannon data,
 * caches the sprite and records the resting local position that the shake always returns to.
 */
using Player;
using Player.Bg;
using Player.Common;
using UnityEngine;

public sealed class CompBgCannon : CompBgDefense
{
	private BgCannon _bgCannon;
	private GameObject _rotationDummyGo;
	private Transform _rotationDummyGoTransform;
	private JSpritePlane _compJSprite;
	private Vector3 _towerOriginalLocalPosition;

	private int _currentSprite;

	/// <summary>
	/// Muzzle world positions, indexed by sprite frame 0 to 29. They are filled only when the
	/// prefab has an effectposition group; otherwise they keep their default zero values and
	/// _hasEffectStartPositions stays false.
	/// </summary>
	private Vector3[] _effectStartPositions = new Vector3[30];
	private bool _hasEffectStartPositions;
	private const string EFFECT_START_POSITIONS_GO_NAME = "effectposition/";

	private float _shakeTowerStartTime;
	private bool _isShakeTower;

	private void Awake()
	{
		// Vector3.zero means the resting sprite position has not been captured yet. The first Init
		// that finds the sprite stores it, and later Inits restore the sprite to it.
		_towerOriginalLocalPosition = Vector3.zero;
		
		// This empty child is used only as a LookAt helper to get a yaw toward the target. The
		// sprite itself is never rotated; a frame is picked instead.
		_rotationDummyGo = new GameObject("RotationDummy");
		_rotationDummyGo.transform.parent = gameObject.transform;
		_rotationDummyGoTransform = _rotationDummyGo.transform;

		_compJSprite = null;
	}

	protected override void OnDestroy()
	{
		_bgCannon = null;
		if (_rotationDummyGo != null)
		{
			Object.Destroy(_rotationDummyGo);
			_rotationDummyGo = null;
		}
		_rotationDummyGoTransform = null;

		_compJSprite = null;

		base.OnDestroy();
	}

	public override void Init(BgObject bgObject)
	{
		_bgCannon = bgObject as BgCannon;

		base.Init(bgObject);
		_hasEffectStartPositions = false;

		// Muzzle points and sprite setup happen only above level 0. At level 0 the sprite stays
		// uncached until UpdateRotateTower fetches it.
		if (_bgCannon.bgProductTable.level > 0)
		{
			GameObject effectPositionGo = null;
			Transform effectPositionTrans = resourceGo.transform.Find("effectposition");
			if (effectPositionTrans != null)
			{
				effectPositionGo = resourceGo.transform.Find("effectposition").gameObject;
			}

			if (effectPositionGo != null)
			{
				for (int i = 0; i < 30; i++)
				{
					// Reads children named effectposition/00 through effectposition/29 as world
					// positions, then hides the whole group.
					_effectStartPositions[i] = resourceGo.transform.Find(EFFECT_START_POSITIONS_GO_NAME + i.ToString("00")).position;
				}
				effectPositionGo.SetActive(false);
				_hasEffectStartPositions = true;
			}
			else
			{
			}


			if (_compJSprite == null)
			{
				_compJSprite = GetComponentsInChildren<JSpritePlane>(true)[0];
			}
			
			if (_compJSprite != null)
			{
				_compJSprite.SetSprite(_compJSprite.mainSpriteId);
				if (_towerOriginalLocalPosition == Vector3.zero)
				{
					_towerOriginalLocalPosition = _compJSprite.transform.localPosition;
				}
				else
				{
					_compJSprite.transform.localPosition = _towerOriginalLocalPosition;
				}
			}
		}

		if (_bgCannon.isBeingUpgraded)
		{
			AnimationStop();
		}
	}

	public override void Arrange()
	{
		base.Arrange();

		_rotationDummyGo.transform.position = centerPoint;
	}

	protected override void AttackTarget()
	{
		// _currentSprite is the frame chosen by the last UpdateRotateTower, so the shot leaves
		// from the muzzle that is currently drawn.
		Vector3 startPosition = _hasEffectStartPositions ? _effectStartPositions[_currentSprite] : centerPoint;
		GameObject shotGo = JPool.instance.Spawn(_bgProductTable.shotName, startPosition, Quaternion.identity, Vector3.one * 0.2f);
		if (shotGo != null)
		{
			CompShot compShot = shotGo.GetComponent<CompShot>();
			compShot.Shoot(_bgObject, _targetObject);
			if (!string.IsNullOrEmpty(_bgProductTable.shotFireJEffectName))
			{
				JEffect.instance.Play(_bgProductTable.shotFireJEffectName, startPosition, Quaternion.identity, Vector3.one);
			}
		}

		// Starts the recoil; UpdateShakeTower measures elapsed time from this moment against the
		// ShakeScale curve.
		_isShakeTower = true;
		_shakeTowerStartTime = Time.time;
	}

	protected override void UpdateOffense()
	{
		base.UpdateOffense();

		UpdateRotateTower();
		UpdateShakeTower();
	}

	private void UpdateRotateTower()
	{
		if (_targetObject != null)
		{
			_rotationDummyGoTransform.LookAt(_targetObject.attackablePosition);

			// eulerAngles.y lies in [0,360), so angle lies in [0,1). For example, y=90 gives 0.25,
			// then (0.2583)*30=7.75, which rounds to frame 8. y=357 gives about 0.99997*30, which
			// rounds to 30 and wraps to frame 0.
			float angle = _rotationDummyGoTransform.eulerAngles.y / 360.0f;

			if (angle < 0)
			{
				angle++;
			}
			else if (angle > 1)
			{
				angle--;
			}

			int sprite = Mathf.RoundToInt((angle + 0.0083f) * 30.0f);
			if (sprite == 30)
			{
				sprite = 0;
			}
			_currentSprite = sprite;
			
			if (_compJSprite == null)
			{
				_compJSprite = GetComponentsInChildren<JSpritePlane>(true)[0];
			}
			
			if (_compJSprite != null)
			{
				// Stopping first keeps the chosen frame on screen instead of letting the sprite
				// animation move on.
				_compJSprite.Stop();
				_compJSprite.SetSprite(sprite.ToString("00"));
			}
			else
			{
			}
		}
	}

	private void UpdateShakeTower()
	{
		if (_isShakeTower == false)
		{
			JCurve.GetCurve("ShakeScale").Evaluate(0.0f);
			if (_compJSprite != null && _compJSprite.transform.localPosition != _towerOriginalLocalPosition)
			{
				_compJSprite.transform.localPosition = _towerOriginalLocalPosition;
			}
			return;
		}

		// The shake ends once the elapsed time passes the time of the curve's last key. The sprite
		// then snaps back to its resting position.
		AnimationCurve ac = JCurve.GetCurve("ShakeScale");
		if ((Time.time - _shakeTowerStartTime) > ac.keys[ac.keys.Length - 1].time)
		{
			_isShakeTower = false;
			if (_compJSprite != null)
			{
				_compJSprite.transform.localPosition = _towerOriginalLocalPosition;
			}
			return;
		}

		// The offset runs from the current muzzle point (its y set to zero) toward centerPoint,
		// normalized and scaled by the curve value, and is added to the resting position.
		float percentage = JCurve.GetCurve("ShakeScale").Evaluate(Time.time - _shakeTowerStartTime);
		Vector3 directionJToC = centerPoint - new Vector3(_effectStartPositions[_currentSprite].x, 0f, _effectStartPositions[_currentSprite].z); // C-J
		if (_compJSprite != null)
		{
			_compJSprite.transform.localPosition = _towerOriginalLocalPosition + directionJToC.normalized * percentage;
		}
	}

	protected override void AnimationStart()
	{
		base.AnimationStart();
		if (_compJSprite != null)
		{
			_compJSprite.paused = false;
		}
	}

	protected override void AnimationStop()
	{
		// Init calls this while an upgrade is in progress, which pauses the sprite as well as the
		// base animations.
		base.AnimationStop();
		if (_compJSprite != null)
		{
			_compJSprite.paused = true;
		}
	}
}
