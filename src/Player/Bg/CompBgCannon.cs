/*
 * Drives a rotating cannon tower. On each offense update it turns a hidden helper object toward
 * the current target and maps that yaw to one of 30 sprite frames. It fires each shot from the
 * start point for that frame, then briefly pushes the tower sprite backward along the shot line.
 * Init must run first, because it loads the 30 start positions, finds the sprite component and
 * records the sprite's resting local position, which the shake returns to. CompBgDefense decides
 * when UpdateOffense and AttackTarget run.
 */
using UnityEngine;
using Player;
using Player.Bg;
using Player.Component;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;

namespace Player.Bg
{
	public sealed class CompBgCannon : CompBgDefense
	{
		#region data

		private const string EFFECT_START_POSITIONS_GO_NAME = "effectposition/";
		private BgCannon _bgCannon;
		/// <summary>
		/// Holds one world position per direction frame, with the index equal to the frame number
		/// chosen in UpdateRotateTower; the length is fixed at 30.
		/// </summary>
		private Vector3[] _effectStartPositions = new Vector3[30];
		/// <summary>
		/// When false, AttackTarget spawns shots at centerPoint and does not read
		/// _effectStartPositions.
		/// </summary>
		private bool _hasEffectStartPositions;
		/// <summary>
		/// Used only as a LookAt helper that measures the yaw from the tower to its target.
		/// </summary>
		private GameObject _rotationDummyGo;
		private Transform _rotationDummyGoTransform;
		private JSpritePlane _compJSprite;
		/// <summary>
		/// Resting local position of the tower sprite; Vector3.zero here means the position has not
		/// been recorded yet.
		/// </summary>
		private Vector3 _towerOriginalLocalPosition;
		/// <summary>
		/// Frame index from 0 to 29 last chosen by UpdateRotateTower; it also selects the shot
		/// start point and the shake direction.
		/// </summary>
		private int _currentSprite;
		private float _shakeTowerStartTime;
		private bool _isShakeTower;

		#endregion

		#region mono method

		private void Awake()
		{
			_towerOriginalLocalPosition = Vector3.zero;
			_rotationDummyGo = new GameObject("RotationDummy");
			// Parented under this object so it moves with the tower; OnDestroy destroys it
			// explicitly.
			_rotationDummyGo.transform.parent = gameObject.transform;
			_rotationDummyGoTransform = _rotationDummyGo.transform;
			_compJSprite = null;
		}

		#endregion

		#region protected method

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

		#endregion

		#region public method

		public override void Init(BgObject bgObject)
		{
			// The result is dereferenced below without a null check, so bgObject must be a
			// BgCannon.
			_bgCannon = bgObject as BgCannon;

			base.Init(bgObject);
			_hasEffectStartPositions = false;

			// 포신이 움직이는 타워인지 검사. level이 0부터 시작
			if (_bgCannon.bgProductTable.level > 0)
			{
				// 포탄이 발사되는 이팩트 포지션들 가져옴
				GameObject effectPositionGo = null;

				// 포신 이펙트를 가져옴

				Transform transEffectPosition = resourceGo.transform.Find("effectposition");
				if (transEffectPosition != null)
				{
					effectPositionGo = resourceGo.transform.Find("effectposition").gameObject;
					effectPositionGo.SetActive(true);
				}

				if (effectPositionGo != null)
				{
					// 방향에 따른 탄 스타트 포지션을 가져옴
					for (int i = 0; i < 30; i++)
					{
						// Reads children named effectposition/00 to effectposition/29, since "00"
						// pads the index (7 becomes "07"); every one of them must exist. The
						// parent stays active while they are read and is hidden again afterward.
						_effectStartPositions[i] = resourceGo.transform.Find(EFFECT_START_POSITIONS_GO_NAME + i.ToString("00")).position;
					}
					effectPositionGo.SetActive(false);
					_hasEffectStartPositions = true;
				}
				else
				{

				}

				// 최초 타겟을 가리키는 방향으로 타워의 방향을 변경시키기 위해 JSpritePlane을 가져옴
				if (_compJSprite == null)
				{
					// Takes the first JSpritePlane found, inactive children included, so at least
					// one must exist under this object.
					_compJSprite = GetComponentsInChildren<JSpritePlane>(true)[0];
				}
				if (_compJSprite != null)
				{
					_compJSprite.SetSprite(_compJSprite.mainSpriteId);
					// The first Init records the resting position; a later Init restores the
					// sprite to it, which clears any shake offset left behind.
					if (_towerOriginalLocalPosition == Vector3.zero)
					{
						_towerOriginalLocalPosition = _compJSprite.transform.localPosition;
					}
					// 포신을 예전 위치로 옮김
					else
					{
						_compJSprite.transform.localPosition = _towerOriginalLocalPosition;
					}
				}
			}

			//컴퍼넌트를 초기화 하고 업그레이드 중이었다면 에니메이션을 멈춘다.			
			if (_bgCannon.isBeingUpgraded)
			{
				// A tower that is mid-upgrade starts with its sprite animation paused.
				AnimationStop();
			}
		}

		public override void Arrange()
		{
			base.Arrange();

			// Placing the helper at centerPoint makes LookAt measure the direction from the
			// tower's center.
			_rotationDummyGo.transform.position = centerPoint;
		}

		#endregion

		#region protected method

		protected override void AttackTarget()
		{
			// For example, with _currentSprite 7 the shot starts at effectposition/07.
			Vector3 startPosition = _hasEffectStartPositions ? _effectStartPositions[_currentSprite] : centerPoint;
			GameObject shotGo = JPool.instance.Spawn(_bgProductTable.shotName, startPosition, Quaternion.identity,
														Vector3.one * 0.2f);
			if (shotGo != null)
			{
				// The counter goes up only when the pool actually returned a shot.
				BgDefense.shotCount++;

				CompShot compShot = shotGo.GetComponent<CompShot>();
				compShot.Shoot(_bgObject, _targetObject);	

				if (!string.IsNullOrEmpty(_bgProductTable.shotFireJEffectName))
				{
					JEffect.instance.Play(_bgProductTable.shotFireJEffectName, startPosition, Quaternion.identity, Vector3.one);
				}
			}

			// The shake starts even when no shot was spawned.
			_isShakeTower = true;
			_shakeTowerStartTime = Time.time;
		}

		protected override void UpdateOffense()
		{
			// The base method handles timing and calls AttackTarget; the rotation and shake are
			// updated after it, on every offense update.
			base.UpdateOffense();
			UpdateRotateTower();
			UpdateShakeTower();
		}

		private void UpdateRotateTower()
		{
			if (_targetObject != null)
			{
				_rotationDummyGoTransform.LookAt(_targetObject.attackablePosition);

				// Converts the yaw into a fraction of a full turn; eulerAngles.y lies in 0 to 360,
				// so the fraction is normally already within 0 to 1.
				float angle = _rotationDummyGoTransform.eulerAngles.y / 360;
				if (angle < 0)
				{
					angle += 1;
				}
				else if (angle > 1)
				{
					angle -= 1;
				}
				// The small offset shifts the rounding boundaries. For example, 90° gives 0.25,
				// then (0.2583) × 30 = 7.75, which rounds to 8. A yaw of 357° gives 0.99997 × 30,
				// which rounds to 30 and is wrapped to 0.
				int spriteIndex = Mathf.RoundToInt((angle + 0.0083f) * 30);
				if (spriteIndex == 30)
					spriteIndex = 0;

				_currentSprite = spriteIndex;
				if (_compJSprite == null)
				{
					_compJSprite = GetComponentsInChildren<JSpritePlane>(true)[0];
				}
				if (_compJSprite != null)
				{
					// Stops the sprite's animation so the chosen direction frame stays on screen.
					_compJSprite.Stop();
					_compJSprite.SetSprite(spriteIndex.ToString("00"));
				}
				else
				{

				}
			}
		}

		private void UpdateShakeTower()
		{
			// 포탄 발사를 하지 않았으면
			if (_isShakeTower == false)
			{
				// shake가 되지 않게 초기화
				JCurve.GetCurve("ShakeScale").Evaluate(0);
				if (_compJSprite != null && _compJSprite.transform.localPosition != _towerOriginalLocalPosition)
				{
					_compJSprite.transform.localPosition = _towerOriginalLocalPosition;
				}
				return;
			}
			else
			{
				// The time of the curve's last key is the duration of the shake.
				AnimationCurve curveShakeScale = JCurve.GetCurve("ShakeScale");
				// 진동이 끝났으면
				if (Time.time - _shakeTowerStartTime > curveShakeScale.keys[curveShakeScale.keys.Length - 1].time)
				{
					// Ends the shake and snaps the sprite back to its resting position.
					_isShakeTower = false;

					if (_compJSprite != null)
					{
						_compJSprite.transform.localPosition = _towerOriginalLocalPosition;
					}

					return;
				}

				// 시간에 따른 진동 변화량을 구함
				float shakeScale = JCurve.GetCurve("ShakeScale").Evaluate(Time.time - _shakeTowerStartTime);
				// The offset points from the muzzle point, with its y zeroed, toward centerPoint,
				// so the tower moves opposite to the shot direction by the curve's value at that
				// moment.
				if (_compJSprite != null)
				{
					// 타워의 위치에 변화량과 발사방향의 곱을 더해 진동 구현
					_compJSprite.transform.localPosition = _towerOriginalLocalPosition
						+ (centerPoint - new Vector3(_effectStartPositions[_currentSprite].x, 0, _effectStartPositions[_currentSprite].z)).normalized
						* shakeScale;
				}
			}
		}

        protected override void AnimationStart()
        {
            base.AnimationStart();
            if (_compJSprite != null)
            {
                // The sprite animation resumes together with the base animation, for example after
                // an upgrade is cancelled or finished.
                _compJSprite.paused = false;
            }
		}

        protected override void AnimationStop()
        {
            base.AnimationStop();
            if (_compJSprite != null)
            {
                // Upgrade in CompBgDefense calls this, so the sprite stays frozen while the tower
                // is upgrading.
                _compJSprite.paused = true;
            }
        }



        #endregion
	}
}
