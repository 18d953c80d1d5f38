using UnityEngine;
using Player;
using Player.Bg;
using static RenriVo.AssistantSystem.J.JGUI;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Bg.Interface;
using RenriVo.AssistantSystem.J;

namespace Player.Bg
{
	/// <summary>
	/// Base for clickable map props: it loads the prefab if needed, adds click handling and
	/// attaches touch or shake animations based on game mode.
	/// </summary>
	public abstract class CompBgExternalObject : CompBgObject
	{
		#region data

		private BgExternalObject _bgExternalObject;
		protected Transform _centerTrans;
		#endregion

		#region public method

		public override void Init(BgObject bgObject)
		{
			_bgExternalObject = bgObject as BgExternalObject;

			base.Init(bgObject);

			if (resourceGo == null)
			{
				// A prefab is loaded only if no resource object was set earlier.
				resourceGo = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(_bgResourceTable.resourcePrefabFullPath)) as GameObject;
				resourceGo.name = _bgResourceTable.resourceName;
			}

			// The resource is reset to the building origin so points and colliders line up.
			resourceGo.transform.parent = bgObject.bgGo.transform;
			resourceGo.transform.localPosition = Vector3.zero;
			resourceGo.transform.localRotation = Quaternion.identity;
			_transHpPos = resourceGo.transform.FindChild("hpposition");
			_transOneClickPos = resourceGo.transform.FindChild("uiposition");

			CompExternalBgOnClick compExternalBgOnClick = resourceGo.GetComponent<CompExternalBgOnClick>();
			if (compExternalBgOnClick == null)
			{
				compExternalBgOnClick = resourceGo.AddComponent<CompExternalBgOnClick>();
			}
			compExternalBgOnClick.Init(_bgExternalObject);

			//튜토리얼이 끝나지 않았다면 얼굴,올가미 폭탄 프랍들에 대한 클릭을 해제한다.
			BoxCollider[] bc = resourceGo.GetComponentsInChildren<BoxCollider>(true);
			if (bc.Length > 0)
			{
				if (!Main.instance.myPlayerDataManager.isTutorialComplete && !Settings.instance.renriVoSettings.skipTutorial)
				{
					// Only the first BoxCollider found is toggled, so other colliders stay
					// clickable during the tutorial.
					bc[0].enabled = false;
				}
                else
                {
                    bc[0].enabled = true;
                }
			}

			_centerTrans = base.transform.FindChild(_bgResourceTable.resourceName + "/CenterPoint");


			//건축모드에서 처리될 애니메이션 설정
			switch (Main.instance.gameMode)
			{
				case Main.GameModeType.BUILD:
				case Main.GameModeType.GUILD:

					//CenterPoint에 Animation 컴퍼넌트가 존재하지 않는다면
					if (_centerTrans != null && _centerTrans.gameObject.GetComponent<Animation>() == null)
					{
						//컴퍼넌트를 추가해준다.
						Animation animation = _centerTrans.gameObject.AddComponent<Animation>();
						//추가해준 컴퍼넌트 Animation에 bounceScale 설정
						animation.playAutomatically = false;
						animation.AddClip(ResourceManager.instance.bounceScale, "bounceScale");
					}

					break;

				//전투, 수비에선 UI창에서 사용되지 않기 때문에 건물관련된 부분만을 사용한다.
				case Main.GameModeType.ATTACK:
				case Main.GameModeType.ATTACK_MISSION:
				case Main.GameModeType.TRAINING:
				case Main.GameModeType.DEFENSE:
				case Main.GameModeType.DEFENSE_MISSION:
				case Main.GameModeType.REPLAY:
				case Main.GameModeType.HADES_MISSION:
					if(_bgObject is Player.Common.Interface.IDestructible)
					{

						Animation animation = resourceGo.GetComponent<Animation>();

                        //Animation 컴퍼넌트가 존재하지 않는다면
                        if (animation == null)
                        {
							//컴퍼넌트를 추가해준다.
							animation = resourceGo.AddComponent<Animation>();
							//추가해준 컴퍼넌트 Animation에 방향별 흔들림 설정
							animation.playAutomatically = false;
							// Shake sets are indexed by tileSize - 1, so tileSize must be 1 or
							// more and within each set's length.
							animation.AddClip((ResourceManager.instance.shakeFromEastSet)[_bgObject.bgResourceTable.tileSize - 1], "shakeFromEast");
							animation.AddClip((ResourceManager.instance.shakeFromWestSet)[_bgObject.bgResourceTable.tileSize - 1], "shakeFromWest");
							animation.AddClip((ResourceManager.instance.shakeFromSouthSet)[_bgObject.bgResourceTable.tileSize - 1], "shakeFromSouth");
							animation.AddClip((ResourceManager.instance.shakeFromNorthSet)[_bgObject.bgResourceTable.tileSize - 1], "shakeFromNorth");
						}
                    }												
					break;
			}
		}

		//하나의 객체에 다각형의 Collider가 있기 때문에 여러장의 Vector2로 Collider의 외곽선을 연결
		public override void CalculatePositions()
		{
			if (_centerTrans != null)
			{
				float innerTileSize = _bgObject.bgResourceTable.innerTileSize;

				// Index 8 is the center; 0 to 7 are the edge midpoints and corners of a square
				// innerTileSize wide, for example 1 unit from center when size is 2.
				_points[8] = _centerTrans.position;
				_points[0] = _centerTrans.position + new Vector3(0, 0, innerTileSize / 2);
				_points[1] = _centerTrans.position + new Vector3(0, 0, -(innerTileSize / 2));
				_points[2] = _centerTrans.position + new Vector3(innerTileSize / 2, 0, 0);
				_points[3] = _centerTrans.position + new Vector3(-(innerTileSize / 2), 0, 0);
				_points[4] = _centerTrans.position + new Vector3(innerTileSize / 2, 0, innerTileSize / 2);
				_points[5] = _centerTrans.position + new Vector3(-(innerTileSize / 2), 0, innerTileSize / 2);
				_points[6] = _centerTrans.position + new Vector3(innerTileSize / 2, 0, -(innerTileSize / 2));
				_points[7] = _centerTrans.position + new Vector3(-(innerTileSize / 2), 0, -(innerTileSize / 2));
				// Set only when the center exists; without CenterPoint the points stay
				// uncalculated.
				_isDonePointsCalc = true;
			}
		}

		//CompExternalBgOnClick에서 실행되는 OnClick을 override하기 위한 virtual함수
		public virtual void OnClick()
		{
		}

		//애니메이션의 실행을 결정하는 함수
		public void PlayTouchAnimation()
		{
			//Face(해골얼굴)에 관하여
			//기존 실행되던 애니메이션이 주는 부자연스러움으로 인하여 
			//얼굴 선택시 이펙트를 실행하도록 수정
			if(_bgExternalObject is BgFace)
			{
				JEffect.instance.Play("bg_island_faceeffect", _bgExternalObject.compBgExternalObject.centerPoint, Quaternion.identity, Vector3.one);
			}
			//Face(해골 얼굴)를 제외한 다른 오브젝트에 대해서는
			//첫 로딩시 추가된 Animation으로 애니메이션을 실행한다.
			else
			{
				// Needs the bounceScale Animation added in build or guild mode; in other modes it
				// isn't added here and this throws.
				_centerTrans.GetComponent<Animation>().Play("bounceScale");
			}
		}

		//IsHit는 FingerInput이 발생한 좌표로 부터 확인된 RaycastHit을 인자로 받아 히트된 오브딤그가 오브젝트가 가지고 있는
		//CompExternalBgOnClick의 IsHit와 연동하여 판정, 버튼의 역의 애니메이션 실행을 결정하는 함수
		public bool IsHit(FingerInput fingerInput)
		{
			CompExternalBgOnClick component = GetComponentInChildren<CompExternalBgOnClick>();
			if(component != null)
			{
				return component.IsHit(fingerInput);
			}
			return false;
		}

		#endregion

		#region protected method

		protected override void OnDestroy()
        {
			if(resourceGo != null)
            {
				Animation animation = resourceGo.GetComponent<Animation>();
				if(animation != null)
                {
					// Clips added in Init are destroyed here so each prop's clip assets go away
					// with it.
					foreach (AnimationState animationClip in animation)
                    {
						RenriVoUtility.DestroyImmediate(animationClip.clip);
                    }
                }
            }
			_bgExternalObject = null;
			_centerTrans = null;
			base.OnDestroy();
		}
		#endregion
	}
}
