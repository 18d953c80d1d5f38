/*
 * A confirmation window for hero summons. Init reads the summon type from the window argument,
 * looks for a hero-summon discount event, and fills the title, cost text and resource icons for
 * that type. OnClickDrawButton checks the gem balance for premium summons and then asks
 * HeroData.SummonHero to summon, passing the discount id and rate. A failure shows a system
 * message and pops the window. A success returns the drawn hero through HeroDrawCallback, which
 * pushes HeroSummonResultWindow with the summon type and the hero.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Hero;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Windows
{
public class HeroDrawWindow : BaseWindow
{
	/// <summary>
	/// Set by Init and read later by OnClickDrawButton and HeroDrawCallback, which forwards it to
	/// the result window.
	/// </summary>
	HeroSummonWindow.SummonType _heroSummonType = HeroSummonWindow.SummonType.NORMAL;
	/// <summary>
	/// Init resets both costs to zero each time, so a cost from an earlier premium opening cannot
	/// carry over into a normal or voucher opening.
	/// </summary>
	int _summonCostInGem = 0;
	int _summonCostInNectar = 0;

	public UILabel windowTitleLabel;
	public UILabel topExplainLabel;
	public UILabel bottomExplainLabel;
	public UILabel bottomExplainPrevLabel;
	public UISprite topResourceSprite;
	public UISprite bottomResourceSprite;
	
	/// <summary>
	/// The rate feeds both the displayed premium cost and the SummonHero request, so the shown
	/// price and the sent request use the same discount.
	/// </summary>
	private int _discountRate;
	private string _discountEventId;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		_summonCostInNectar = 0;
		_summonCostInGem = 0;

		// The argument must unbox as an int holding a SummonType value; any other boxed type makes
		// this cast throw.
		_heroSummonType = (HeroSummonWindow.SummonType)(int)windowInitArg;

		HeroData _playerHeroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;

        // Only the last DISCOUNT_HEROSUMMON event in the iteration order is kept; with none, the
        // id and rate are cleared.
        _discountEventId = null;
        _discountRate = 0;
        foreach (KeyValuePair<string, Base.Event.BaseEvent> eventPair in Manager.EventManager.instance.heroEvent)
        {
            if (eventPair.Value.eventType == Base.Event.BaseEvent.EventType.DISCOUNT_HEROSUMMON)
            {
                _discountEventId = (eventPair.Value as Base.Event.DiscountHeroSummon).id;
                _discountRate = (eventPair.Value as Base.Event.DiscountHeroSummon).rate;
            }
            if (eventPair.Value.eventType == Base.Event.BaseEvent.EventType.PROBABILITY_SUMMON)
            {
            }
        }

		int premiumHeroSummonCount = _playerHeroData.premiumSummonCount;

		// There is no default case, so a type not listed here leaves the labels and sprites as an
		// earlier Init set them.
		switch(_heroSummonType)
		{
			case HeroSummonWindow.SummonType.NORMAL:
			{				
				windowTitleLabel.text = "일반 영웅 뽑기(1~4성 영웅)";
				topExplainLabel.text = string.Format("[FFBB00]{0}[-] 을 소모하여 영웅 뽑기를 진행하시겠습니까?", _summonCostInNectar);				
				topResourceSprite.gameObject.SetActive (true);
				bottomResourceSprite.gameObject.SetActive(true);
				bottomExplainPrevLabel.gameObject.SetActive(true);
				topResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
				bottomResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
			}
			break;
			case HeroSummonWindow.SummonType.PREMIUM:
			{
				// The cost comes from HeroData, given the player's premium summon count and the
				// discount rate found above.
				_summonCostInGem = _playerHeroData.GetHeroSummonCost(true, premiumHeroSummonCount,_discountRate);
				windowTitleLabel.text = "고급 영웅 뽑기(3~6성 영웅)";
				topExplainLabel.text = string.Format("[00BB00]{0}[-] 을 소모하여 영웅 뽑기를 진행하시겠습니까?", _summonCostInGem);
				bottomExplainLabel.text = string.Empty;
				topResourceSprite.gameObject.SetActive (true);
				// Premium pricing shows only the top gem icon; the bottom icon and its prefix
				// label are hidden, while the normal case shows both.
				bottomResourceSprite.gameObject.SetActive(false);
				bottomExplainPrevLabel.gameObject.SetActive(false);
				topResourceSprite.spriteName = "CommonIcon_Resource_Gem";
				bottomResourceSprite.spriteName = "CommonIcon_Resource_Gem";

			}
			break;	
			// Voucher and term summons share one layout with no cost text and no resource icons.
			case HeroSummonWindow.SummonType.VOUCHER:
			case HeroSummonWindow.SummonType.TERMHERO:
			{
				windowTitleLabel.text = "고급 영웅 뽑기(3~6성 영웅)";
				topExplainLabel.text = string.Empty;
				bottomExplainLabel.text = string.Empty;
				topResourceSprite.gameObject.SetActive (false);
				bottomResourceSprite.gameObject.SetActive(false);
				bottomExplainPrevLabel.gameObject.SetActive(false);
			}
			break;
		}
		
	}
	
	public override void Close()
	{
		base.Close ();
	}
	
	void Awake()
	{		
	}
	
	void OnClickCloseButton()
	{		
		WindowManager.instance.PopWindow (null);
	}
	
	void OnClickDrawButton()
	{
		HeroData _playerHeroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;

		if(_heroSummonType == HeroSummonWindow.SummonType.PREMIUM)
		{
            // The gem check happens before any summon request; when gems are short, a 5-second
            // message is shown and the window closes.
            if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < _summonCostInGem)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGem), 5.0f);
                WindowManager.instance.PopWindow(null);
                return;
            }

			// The first argument selects a premium (true) or normal (false) summon; a false return
			// means the summon was refused, and a success delivers its hero later through
			// HeroDrawCallback.
			if(!_playerHeroData.SummonHero(true, HeroDrawCallback, false,_discountEventId,_discountRate))
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NomoreSummon), 5.0f);
				WindowManager.instance.PopWindow (null);
				return;
			}	

		}
		else if(_heroSummonType == HeroSummonWindow.SummonType.NORMAL)
		{
					
			if(!_playerHeroData.SummonHero(false, HeroDrawCallback, false,_discountEventId,_discountRate))
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NomoreSummon), 5.0f);
				WindowManager.instance.PopWindow (null);
				return;
			}				
		}
		else
		{
			// For voucher and term types this click only looks up the InboxWindow and sends no
			// summon request.
			InboxWindow inboxWindow = WindowManager.instance.GetWindow<InboxWindow>();
			if(inboxWindow == null)
				return;
		}
		
	}
	
	void OnClickCancelButton()
	{		
		WindowManager.instance.PopWindow (null);		
	}
	
	void HeroDrawCallback(HeroObject drawnHeroObject)
	{		
		// A null hero ends the flow here, so no result window is opened.
		if(drawnHeroObject == null)
		{
			return;
		}
		HeroSummonResultWindow.InitArguments initArgs;
		initArgs = new HeroSummonResultWindow.InitArguments();
		initArgs.heroSummonType = _heroSummonType;
		initArgs.summonedHero = drawnHeroObject;

		// Voucher results are shown only while an InboxWindow exists.
		if(_heroSummonType == HeroSummonWindow.SummonType.VOUCHER)
		{					
			InboxWindow voucherWindow = WindowManager.instance.GetWindow<InboxWindow>();
			if(voucherWindow == null)
			{
				return;
			}
		}
		WindowManager.instance.PushWindow<HeroSummonResultWindow>(initArgs,true);
		
	}
	
}
}
