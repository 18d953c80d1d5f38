/*
 * Drives a laboratory's light sprite, cloud animator and research progress bar from BgLaboratory's
 * isResearching, isBeingUpgraded and isStoped flags. Init finds the visuals under resourceGo, then
 * shows research or switches them off, and switches them off while an upgrade runs. Research,
 * FinishResearchNow, StopResearch, RefreshAnimation and the AnimationStart/Stop overrides all end
 * in PlayLaboratoryAnimation, which sets the "on" or "off" state. In build mode a research icon
 * appears only when the laboratory is idle and can research.
 */
using NGUI;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using UnityEngine;
using LocalizationSystem;

/// <summary>
/// 실험실 인터페이스를 구현한 컴포넌트이다.
/// </summary>
public sealed class CompBgLaboratory : CompBgBuilding , ICompBgResearchable
{
	/// <summary>
	/// 실험실 객체
	/// </summary>
	private BgLaboratory _bgLaboratory = null;
	
	/// <summary>
	/// 실험실 빛 이미지
	/// </summary>
	private JSprite _laboratoryLightSprite = null;
	
	/// <summary>
	/// 구름 애니메이터
	/// </summary>
	private Animator _cloudAnimator = null;
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 실험실 객체<see cref="Player.Bg.Bg"/>
	/// </param>
	public override void Init (Player.Bg.BgObject bgObject)
	{	
		_bgLaboratory = bgObject as BgLaboratory;
		
		base.Init (bgObject);
	
		// The light sprite sits under a child named after the resource plus "_Prefab". If that
		// child is missing the sprite stays null, and PlayLaboratoryAnimation looks again later.
		Transform tr = resourceGo.transform.FindChild(_bgResourceTable.resourceName + "_Prefab");
		if(tr != null)
		{
			_laboratoryLightSprite = tr.GetComponentInChildren<JSprite>();	
		}
		
		// Takes the first Animator found on resourceGo or any of its children.
		_cloudAnimator = resourceGo.transform.GetComponentInChildren<Animator>();

		// Researching without an upgrade opens the progress bar and turns the visuals on. Every
		// other case turns them off.
		if(_bgLaboratory.isBeingUpgraded == false && _bgLaboratory.isResearching == true)
		{
			Research();
		}
		else
		{
			PlayLaboratoryAnimation(false);
		}
		
		// An upgrade overrides research: even a researching laboratory shows its visuals off while
		// being upgraded.
		if(_bgLaboratory.isBeingUpgraded == true)
		{
			AnimationStop();
		}
	}
	
	public void RefreshAnimation()
	{
		// Returns early when called before Init or after OnDestroy has cleared the field.
		if(_bgLaboratory == null)
		{
			return;
		}

		if(_bgLaboratory.isBeingUpgraded == false && _bgLaboratory.isResearching == true )
		{
			PlayLaboratoryAnimation(true);
		}
		else
		{
			AnimationStop();
		}
	}
	
	/// <summary>
	/// 정보 UI를 갱신한다.
	/// </summary>
	/// <returns>
	/// 인포메이션 아이콘이 활성화 되면 true를 리턴한다.
	/// </returns>
	protected override bool UpdateInformationUi ()
	{
		if(base.UpdateInformationUi () == false)
		{
			return false;
		}
		
		// The icon is shown only if all three hold: not researching, not stopped, and
		// researchable. For example, idle and not stopped but with isResearchable false gives
		// NONE.
		if(_bgLaboratory.isResearching == false && _bgLaboratory.isStoped == false)
		{
			if(_bgLaboratory.isResearchable == true)
			{
				infoUiType = InfoUiType.INFORMATION_ICON;
			}
			else
			{
				infoUiType = InfoUiType.NONE;
			}
		}
		else
		{
			infoUiType = InfoUiType.NONE;
		}

		return true;
	}
	
	/// <summary>
	/// 정보 UI를 활성화 한다.
	/// </summary>
	/// <returns>
	/// 특정 정보UI가 활성화 상태이면 true를 리턴한다.
	/// </returns>
	public override bool ActivateInformationUi ()
	{
		
		if(base.ActivateInformationUi () == false)
		{
			return false;
		}

		if(infoUiType == InfoUiType.INFORMATION_ICON)
		{
			if(_informationIcon == null)
			{
				_informationIcon = NguiController.instance.GetInfomationIcon(_bgLaboratory.id); 
				_informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.Touchaction_LaboratoryResearch));
				_informationIcon.Activate(true);
			}
            NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);
            return false;

        } 
		return true;
	}
	
	/// <summary>
	/// 연구를 시작한다.
	/// </summary>
	public void Research()
	{
		// Opens a Research progress bar for the troop type being researched.
		UIProgressInfo info = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.Research, _bgObject, _bgLaboratory.researchingTroopType, null);

		// The bar starts hidden while the HP display is not full; a progressHP of 0.8, for
		// example, hides it.
		if(info != null && _bgObject is Player.Common.Interface.IDestructible && (_bgObject as Player.Common.Interface.IDestructible).progressHP != 1)
		{
			info.Hide(true);
		}

		PlayLaboratoryAnimation(true);
	}
	
	/// <summary>
	/// 연구를 즉시 끝낸다.
	/// </summary>
	public void FinishResearchNow()
	{
		// Removes this building's bar by id. The laboratory window is told only when its game
		// object is active.
		NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.Research, _bgObject.id);
	
		LaboratoryWindow window = WindowManager.instance.GetWindow<LaboratoryWindow>();

		if (window.gameObject.activeSelf)
		{
			window.FinishResearch();
		}
        PlayLaboratoryAnimation(false);
    }
	
	/// <summary>
	/// 연구를 중지 시킨다.
	/// </summary>
	public void StopResearch()
	{
		NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.Research, _bgObject.id);
        PlayLaboratoryAnimation(false);
    }

	/// <summary>
	/// 빌드모드에 올려진후 보여줘야 할때 불러지는 함수
	/// </summary>
	protected override void AnimationStart()
	{
        bool b = true;

		base.AnimationStart();
        // The visuals turn on only while research is in progress.
        PlayLaboratoryAnimation(_bgLaboratory.isResearching == b);
    }

	/// <summary>
	/// 빌드모드에서 숨겨야할때 불러지는 함수
	/// </summary>
	protected override void AnimationStop()
	{
		base.AnimationStop();
		PlayLaboratoryAnimation(false);
	}
	
	private void PlayLaboratoryAnimation(bool play)
	{
		// Looks the visuals up again whenever either one is missing, so calls made before
		// resourceGo exists can succeed later.
		if(_laboratoryLightSprite == null || _cloudAnimator == null)
		{
			if(resourceGo != null)
			{				
				Transform tr = resourceGo.transform.FindChild(_bgResourceTable.resourceName + "_Prefab");

				if(tr != null)
				{
					_laboratoryLightSprite = tr.GetComponentInChildren<JSprite>();
				}
				
				_cloudAnimator = resourceGo.transform.GetComponentInChildren<Animator>();
			}
		}
		
		if(play == true)
		{
			if(_laboratoryLightSprite != null)
			{
				_laboratoryLightSprite.SetSprite("on");
			}
			
			if(_cloudAnimator != null)
			{
				 // The animator controller must define "on" and "off" triggers for this to take
				 // effect.
				 _cloudAnimator.SetTrigger("on");
			}
		}
		else
		{
			if(_laboratoryLightSprite != null)
			{
				_laboratoryLightSprite.SetSprite("off");
			}
			
			if(_cloudAnimator != null)
			{
				 _cloudAnimator.SetTrigger("off");
			}
		}
	}
	
	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy ()
	{
		// Once this is null, RefreshAnimation does nothing.
		_bgLaboratory = null;
		_laboratoryLightSprite = null;
		_cloudAnimator = null;
		
		base.OnDestroy ();
	}
}
