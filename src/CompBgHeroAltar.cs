/*
 * Shows a summoning-lightning effect and a summon information icon for a hero altar. Init keeps
 * the altar typed as BgHeroAltar before base setup. Arrange attaches the effect once in build
 * mode. In CompBgObject, Update calls UpdateInformationUi, which picks infoUiType, and LateUpdate
 * then calls ActivateInformationUi to place the icon. OnDestroy gives the effect back to the pool
 * before base cleanup.
 */
using NGUI;
using Player;
using Player.Bg;
using Player.Troop;
using UnityEngine;
using Player.Quality;
using LocalizationSystem;

/// <summary>
/// 영웅 소환부 인터페이스를 구현한 컴포넌트이다.
/// </summary>
public sealed class CompBgHeroAltar : CompBgHero
{
	/// <summary>
	/// 영웅 소환부 객체
	/// </summary>
	private BgHeroAltar _bgHeroAltar = null;
	
	private GameObject _goEffect = null;
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 영웅 소환부 객체<see cref="Player.Bg.Bg"/>
	/// </param>
	public override void Init (BgObject bgObject)
	{
		// The "as" cast yields null for any other object type, and later members use this field
		// without a null check, so a BgHeroAltar must be passed in.
		_bgHeroAltar = bgObject as BgHeroAltar;
		base.Init (bgObject);
	}

	public override void Arrange ()
	{
		base.Arrange ();
		
		// The null check keeps repeated Arrange calls from spawning a second effect.
		if(Main.instance.gameMode == Main.GameModeType.BUILD && _goEffect == null)
		{
			_goEffect = JEffect.instance.Play("BG_SummonLightning", Vector3.zero, Quaternion.identity, Vector3.one);

			if(_goEffect != null)
			{
				// The effect is parented to this building so it moves with it. centerPoint is
				// still Vector3.zero until base.Arrange has computed the points, so this must run
				// after that call.
				_goEffect.transform.parent = transform;
				_goEffect.transform.position = centerPoint;
			}
			else
			{
				Debug.Log("BG_SummonLightning play error. effect is NULL!");
			}
			
		}
	}

	protected override bool UpdateInformationUi ()
	{
		if(base.UpdateInformationUi() == false)
		{
			return false;
		}
		
		// The icon is requested only while summons remain: a count of 1 sets INFORMATION_ICON, and
		// at 0 infoUiType keeps whatever the base call set.
		if(_bgHeroAltar.bgData.playerData.heroData.remainingSummonCount > 0)
		{
			infoUiType = InfoUiType.INFORMATION_ICON;
		}
		
		return true;
	}
	public override bool ActivateInformationUi()
	{
		if(base.ActivateInformationUi() == false)
		{
			return false;
		}

		if(infoUiType == InfoUiType.INFORMATION_ICON)
		{
			// The icon is fetched and labelled only on the first frame. Later frames only
			// reposition it.
			if(_informationIcon == null)
			{
				_informationIcon = NguiController.instance.GetInfomationIcon(_bgHeroAltar.id); 
				_informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.Touchaction_Summon));
				_informationIcon.Activate(true);
			}
            // Moves the icon to the one-click anchor every frame; with no anchor,
            // touchActionButtonPos is Vector3.zero.
            NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);
            return false;
        } 

		return true;
	}
	protected override  void DeactivateInformationUi ()
	{
		base.DeactivateInformationUi();
	}

	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy()
	{
		_bgHeroAltar = null;
		
		if(_goEffect != null)
		{
			// The pool may already be gone at shutdown, and then the despawn is skipped.
			if(JPool.instance != null)
			{
				JPool.instance.Despawn(_goEffect);
			}
			
			_goEffect = null;
		}
		
		base.OnDestroy();
	}
}
