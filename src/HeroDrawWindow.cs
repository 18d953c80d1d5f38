/*
 * Confirmation dialog before a hero summon. Init reads the summon type from the argument, picks up
 * a hero-summon discount event if one exists, and fills the title, cost text and resource icons
 * for that type. The draw button sends a premium or normal SummonHero request with the discount,
 * checking gems first for premium. HeroDrawCallback then opens the summon result window with the
 * drawn hero.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroDrawWindow : BaseWindow
{
	/// <summary>
	/// Fixed in Init and read again by OnClickDrawButton and HeroDrawCallback to choose their
	/// branch.
	/// </summary>
	private HeroSummonWindow.SummonType _heroSummonType;
	private int _summonCostInGem;
	private int _summonCostInNectar;

	public UILabel windowTitleLabel;
	public UILabel topExplainLabel;
	public UILabel bottomExplainLabel;
	public UILabel bottomExplainPrevLabel;

	public UISprite topResourceSprite;
	public UISprite bottomResourceSprite;

	/// <summary>
	/// Taken from the discount event in Init and passed unchanged to both SummonHero calls.
	/// </summary>
	private int _discountRate;
	private string _discountEventId;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// Costs are reset on every Init, so a previous summon type's cost never carries over.
		_summonCostInNectar = 0;
		_summonCostInGem = 0;

		// Unboxing cast: the argument must be a boxed SummonType.
		_heroSummonType = (HeroSummonWindow.SummonType)windowInitArg;
		Player.Hero.HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

		// discount event setting
		foreach (KeyValuePair<string, BaseEvent> eventValue in EventManager.instance.heroEvent)
		{
			if (eventValue.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON)
			{
				_discountEventId = (eventValue.Value as DiscountHeroSummon).id;
				_discountRate = (eventValue.Value as DiscountHeroSummon).rate;
			}
		}

		// UI 초기화
		int totalCount = heroData.premiumSummonCount;
		switch (_heroSummonType)
		{
			case HeroSummonWindow.SummonType.NORMAL:	// 싱글소환
				windowTitleLabel.text = "일반 영웅 뽑기(1~4성 영웅)";
				topExplainLabel.text = 
					string.Format("[FFBB00]{0}[-] 을 소모하여 영웅 뽑기를 진행하시겠습니까?", _summonCostInNectar);

				topResourceSprite.gameObject.SetActive(true);
				bottomResourceSprite.gameObject.SetActive(true);
				bottomExplainPrevLabel.gameObject.SetActive(true);

				topResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
				bottomResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
				break;
			case HeroSummonWindow.SummonType.PREMIUM:	// 정예소환
				// The gem cost comes from the premium count and discount rate, and it is the same
				// value OnClickDrawButton checks the player's gems against.
				_summonCostInGem = heroData.GetHeroSummonCost(true, totalCount, _discountRate);

				windowTitleLabel.text = "고급 영웅 뽑기(3~6성 영웅)";
				topExplainLabel.text = 
					string.Format("[00BB00]{0}[-] 을 소모하여 영웅 뽑기를 진행하시겠습니까?", _summonCostInGem);
				bottomExplainLabel.text = string.Empty;

				topResourceSprite.gameObject.SetActive(true);
				bottomResourceSprite.gameObject.SetActive(false);
				bottomExplainPrevLabel.gameObject.SetActive(false);

				topResourceSprite.spriteName = "CommonIcon_Resource_Gem";
				bottomResourceSprite.spriteName = "CommonIcon_Resource_Gem";
				break;
			case HeroSummonWindow.SummonType.VOUCHER:	// 정예소환권
				windowTitleLabel.text = "고급 영웅 뽑기(3~6성 영웅)";
				topExplainLabel.text = string.Empty;
				bottomExplainLabel.text = string.Empty;

				// A voucher summon costs no resource, so both icons and the cost texts are hidden.
				topResourceSprite.gameObject.SetActive(false);
				bottomResourceSprite.gameObject.SetActive(false);
				bottomExplainPrevLabel.gameObject.SetActive(false);
				break;
		}
	}

	public override void Close()
	{
		base.Close();
	}

	void Awake()
	{
	}

	void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow(null);
	}

	void OnClickDrawButton()
	{
		// 영웅 뽑기 implementation
		Player.Hero.HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
		if (_heroSummonType == HeroSummonWindow.SummonType.PREMIUM) // 프리미엄
		{
			// Gems are checked here before any request is made. If they fall short, the message is
			// shown and the dialog is closed.
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _summonCostInGem)
			{
				NguiController.instance.SystemMessage(
					LocalizationSystem.LocalizationTable.instance.GetString(
						LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGem), 5.0f);
				WindowManager.instance.PopWindow(null);
				return;
			}

			// A false return means the summon was refused. The dialog closes with a message;
			// otherwise it stays open until HeroDrawCallback runs.
			if (heroData.SummonHero(true, HeroDrawCallback, false, _discountEventId, _discountRate) == false)
			{
				NguiController.instance.SystemMessage(
					LocalizationSystem.LocalizationTable.instance.GetString(
						LocalizationSystem.LocalizationType.SystemMessage_NomoreSummon), 5.0f);
				WindowManager.instance.PopWindow(null);
				return;
			}
		}
		else if (_heroSummonType == HeroSummonWindow.SummonType.NORMAL)				// 일반
		{
			if (heroData.SummonHero(false, HeroDrawCallback, false, _discountEventId, _discountRate) == false)
			{
				NguiController.instance.SystemMessage(
					LocalizationSystem.LocalizationTable.instance.GetString(
						LocalizationSystem.LocalizationType.SystemMessage_NomoreSummon), 5.0f);
				WindowManager.instance.PopWindow(null);
				return;
			}
		}
		else	// 정예소환권(보관함)
		{
			// The voucher path only checks that the inbox window can be found and sends no summon
			// request here.
			InboxWindow inboxWindow = WindowManager.instance.GetWindow<InboxWindow>() as InboxWindow;
			if (inboxWindow == null)
				return;
		}
	}

	void OnClickCancelButton()
	{
		WindowManager.instance.PopWindow(null);
	}

	/// <summary>
	/// Ignores a null result. For a voucher summon, the result window opens only when the inbox
	/// window is found.
	/// </summary>
	private void HeroDrawCallback(Player.Hero.HeroObject drawnHeroObject)
	{
		if (drawnHeroObject == null)
			return;

		HeroSummonResultWindow.InitArguments initArg = new HeroSummonResultWindow.InitArguments();
		initArg.heroSummonType = this._heroSummonType;
		initArg.summonedHero = drawnHeroObject;

		if (this._heroSummonType == HeroSummonWindow.SummonType.VOUCHER)
		{
			// 정예소환권(보관함)
			InboxWindow inboxWindow = WindowManager.instance.GetWindow<InboxWindow>() as InboxWindow;
			if (inboxWindow == null)
				return;
		}

		WindowManager.instance.PushWindow<HeroSummonResultWindow>(initArg, true);
	}
}
