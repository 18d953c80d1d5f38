/*
 * Runs the shop window: a main menu of categories, and a sub-list that shows the products of the
 * chosen category, a VIP status frame and a VIP benefits panel. The category entry methods set
 * curCategory and call ChangeWindowTo. That method clears the product grid and hides every panel.
 * For the sub-list it then runs SetSubWindow, which filters the category's shop items, and
 * SetProductItems, which creates one prefab per kept item. The close button's UIButtonMessage
 * function name acts as shared navigation state: ChangeWindowTo, the Open methods and the VIP info
 * toggle rewrite it, and BackButton sends whatever name is stored. The hero entry can wait on a
 * network round trip before the event list opens, and the tapjoyButton flow goes through a popup
 * whose handlers clear a flag that blocks repeated clicks.
 */
using RenriVo.Base;
using LocalizationSystem;
using Player.Bg;
using Player.Boosting.Tables;
using Player.ExpStones;
using Player.Hero;
using Player.Inbox;
using Player.Vip;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Init must run before any category is opened, because SetSubWindow reads _bgData and
/// SetNewBgCount reads _buildHud, and both are assigned only there.
/// </summary>
public class ShopWindow : BaseWindow
{
	/// <summary>
	/// Player base data cached by Init; SetSubWindow uses it to count existing objects and
	/// remaining capacity per bgType when it filters and orders building products.
	/// </summary>
	public BgData _bgData;

	public GameObject treasureEventIcon;
	public GameObject heroEventIcon;

	/// <summary>
	/// Both subwindows are hidden on every ChangeWindowTo call and are shown only through
	/// ShowLimitedCountHeroSubwindow and ShowMonthlyCardSubwindow.
	/// </summary>
	public GameObject limitedCountHeroSubwindow;
	public GameObject monthlyCardSubwindow;

	/// <summary>
	/// Hidden by Init and by every ChangeWindowTo call; only the MAIN branch of ChangeWindowTo can
	/// show it again, and only for the editor and the two global market types.
	/// </summary>
	public GameObject tapjoyButton;

	/// <summary>
	/// Its UIButtonMessage functionName decides where closing leads, and BackButton sends that same
	/// name, so whichever method assigned it last controls the back key as well.
	/// </summary>
	public GameObject closeButton;

	/// <summary>
	/// Shown only when the EVENT category produces an empty product list; every other empty
	/// category leaves it hidden.
	/// </summary>
	public GameObject emptyListGo;

	/// <summary>
	/// SetProductItems picks one of these prefabs by each item's productType and parents the copy
	/// under productGrid.
	/// </summary>
	public GameObject shopBgGridContentPrefab;
	public GameObject shopGemGridContentPrefab;
	public GameObject shopMonthlyGridContentPrefab;
	public GameObject shopResourceExhangeGridContentPrefab;
	public GameObject shopShieldGridContentPrefab;
	public GameObject shopHeroGridContentPrefab;

	public GameObject mainWindow;

	public UILabel titleLabel;

	/// <summary>
	/// Hidden by ChangeWindowTo and shown by SetSubWindow when gold or nectar storage is at 100
	/// percent in the matching category.
	/// </summary>
	public UILabel emptyLabel;

	public GameObject subWindow;
	public GameObject resourcesPanel;
	public UILabel goldCount;
	public UILabel nectarCount;
	public UILabel gemCount;

	public GameObject vipFrame;
	public UILabel vipGradeLabel;
	public UILabel vipPointLabel;
	public UILabel remainingVipTimeLabel;
	public UISlider vipPointSlider;
	public GameObject vipInfoGo;
	public UILabel vipInfoCurrentGradeLabel;
	public UILabel vipInfoPointAddedLabel;
	public UILabel vipInfoConditionTitle;
	public UILabel vipInfoConditionLabel;
	public UILabel vipInfoNeedPointTitle;
	public UILabel vipInfoNeedPointLabel;
	public GameObject beforeGradeArrow;
	public GameObject nextGradeArrow;
	public UILabel vipBenefitTitleLabel;
	public UILabel vipFirstRewardLabel;
	public UILabel vipBenefitLabel;

	/// <summary>
	/// Parent of every instantiated product item; ResetShopList deletes its children, and
	/// SetProductItems asks it to reposition after adding new ones.
	/// </summary>
	public UIGrid productGrid;

	/// <summary>
	/// Each label sits under a badge object that is hidden for a count of zero or a missing
	/// category; counts above 99 are shown as "!".
	/// </summary>
	public UILabel attackNewBgCount;
	public UILabel defenseNewBgCount;
	public UILabel resourceNewBgCount;

	public GameObject helpButton;

	public GameObject policyButtonGo;


	private BuildHud _buildHud;

	/// <summary>
	/// Rebuilt by every SetSubWindow call; after filtering, its order is the order in which
	/// SetProductItems instantiates items.
	/// </summary>
	private List<ShopTable.ShopItem> _shopProductList = new List<ShopTable.ShopItem>();

	/// <summary>
	/// Grade whose benefits the VIP panel currently shows. Init sets it to the player's grade,
	/// SetVipBenefit overwrites it, and the arrow handlers step it up or down, so it can differ
	/// from the player's real grade.
	/// </summary>
	private int _currentVipGrade = 0;

	/// <summary>
	/// Close-button function name saved while the VIP info panel is open, so the same name can be
	/// restored when the panel closes.
	/// </summary>
	private string _cachedFunctionName = string.Empty;

	/// <summary>
	/// NONE means no sub-list is chosen, and SetSubWindow then returns with an empty list.
	/// </summary>
	public ShopTable.ShopCategory curCategory = ShopTable.ShopCategory.NONE;

	/// <summary>
	/// Selects which half of the window ChangeWindowTo shows: MAIN is the category menu, SUBLIST is
	/// the product list for curCategory.
	/// </summary>
	private enum WindowType
	{
		MAIN = 0,
		SUBLIST = 1,
	}

	//----------------------------------------------------------------------------

	public override void Init(object windowInitArg)
	{
		// The base init runs first; the event icons and the tapjoy and policy buttons are then
		// hidden, so only SetEventMark and ChangeWindowTo can turn them back on for this opening.
		base.Init(windowInitArg);

		treasureEventIcon.SetActive(false);
		heroEventIcon.SetActive(false);

		emptyListGo.SetActive(false);

		policyButtonGo.SetActive(false);
		tapjoyButton.SetActive(false);

		curCategory = ShopTable.ShopCategory.NONE;

		// _buildHud and _bgData must be cached before ChangeWindowTo(MAIN), because that call runs
		// SetNewBgCount, which reads _buildHud.
		_buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();

		_bgData = Main.instance.myPlayerDataManager.playerData.bgData;

		// The benefits panel starts at the player's own grade each time the window opens,
		// regardless of where the arrows were left.
		_currentVipGrade = Main.instance.myPlayerDataManager.playerData.vipData.grade;

		ChangeWindowTo(WindowType.MAIN);

		SetResources();
		SetVipFrame();

		ResetShopList();

		SetTouchEnable(true);

		// Cleared here so a popup flow left unfinished from an earlier opening cannot block the
		// tapjoy button.
		_isTapjoyButtonClicked = false;
	}

	public override void Close()
	{
		base.Close();

		// Hiding the VIP info panel on close means the next opening starts from the main view.
		vipInfoGo.SetActive(false);

		_isTapjoyButtonClicked = false;
	}

	public void SetResources()
	{
		// Reads the live player totals rather than _bgData, so calling it after a purchase (as
		// RefreshCurrentTab does) shows current amounts.
		goldCount.text = Main.instance.myPlayerDataManager.playerData.bgData.totalGold.ToString();
		nectarCount.text = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar.ToString();
		gemCount.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
	}

	public void SetVipFrame()
	{
		VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
		VipPointTable vipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade);
		VipPointTable nextVipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade + 1);

		// If the current or next grade table is missing, the other one is used in its place; at
		// the top grade the displayed target becomes the current grade's own upgradePoint.
		if (vipPointTable == null)
		{
			vipPointTable = nextVipPointTable;
		}

		if (nextVipPointTable == null)
		{
			nextVipPointTable = vipPointTable;
		}

		vipGradeLabel.text = string.Format("{0}{1}", LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level), vipData.grade);

		// Point counts above 9999 are shown as the text "9999+" instead of the number, which keeps
		// the label width bounded.
		if (vipData.vipPoint <= 9999)
		{
			vipPointLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_Point), vipData.vipPoint,
				nextVipPointTable.upgradePoint);
		}
		else
		{
			vipPointLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_Point), "9999+",
				nextVipPointTable.upgradePoint);
		}

		// Days remaining are computed only for grade 1 and above; grade 0 shows the no-benefit
		// text instead.
		if (vipData.grade >= 1)
		{
			// The quotient is computed inside the parentheses before the float cast, then floored,
			// and one is added. For example, vipPoint 500, downgradePoint 200 and deductPoint 100
			// give 300 / 100 = 3, so 4 days.
			int remainingDays = Mathf.FloorToInt((float)((vipData.vipPoint - vipPointTable.downgradePoint) / vipPointTable.deductPoint)) + 1;

			// The warning threshold comes from ConfigDataTable and is checked first, so any count
			// at or below it uses the warning text, and the plain text appears only above it.
			if (remainingDays <= ConfigDataTable.instance.vipWarningDay)
			{
				remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_WarningDayRemain), remainingDays);
			}
			else if (remainingDays <= 999)
			{
				remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_DayRemain), remainingDays);
			}
			else
			{
				remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_DayRemain), "999+");
			}
		}
		else
		{
			remainingVipTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_NoBenefit);
		}

		// Fill is vipPoint divided by the gap between the next upgradePoint and the current
		// downgradePoint. For example, 300 points with upgradePoint 1000 and downgradePoint 200
		// give 300 / 800 = 0.375.
		vipPointSlider.sliderValue = (float)vipData.vipPoint / (float)(nextVipPointTable.upgradePoint - vipPointTable.downgradePoint);
	}

	private void SetVipInfo()
	{
		VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;

		// With the VIP effect off, the labels keep whatever they showed before;
		// OnClickVipInfoButton makes the same check before opening the panel.
		if (vipData.isVipEffectOn == false)
		{
			return;
		}

		VipPointTable currentVipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade);
		VipPointTable nextVipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade + 1);

		// Same fallback as SetVipFrame: a missing grade table is replaced by its neighbour so the
		// formatting below always has a table to read.
		if (currentVipPointTable == null)
		{
			currentVipPointTable = nextVipPointTable;
		}

		if (nextVipPointTable == null)
		{
			nextVipPointTable = currentVipPointTable;
		}

		vipInfoCurrentGradeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitTitle), vipData.grade);
		vipInfoPointAddedLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_TotalPointDesc), vipData.vipPointAdded);

		vipInfoConditionTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_ConditionTitle), vipData.grade);
		vipInfoConditionLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_ConditionDesc), currentVipPointTable.downgradePoint);

		vipInfoNeedPointTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_NeedPointTitle), vipData.grade);
		vipInfoNeedPointLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_NeedPointDesc), nextVipPointTable.upgradePoint);

		// Grade is clamped to at least 1, so a grade 0 player opening the panel sees the grade 1
		// benefits.
		SetVipBenefit(Mathf.Max(vipData.grade, 1));
	}

	private void SetVipBenefit(int grade)
	{
		// Both label builders below read _currentVipGrade, so it must be assigned before they run.
		_currentVipGrade = grade;

		vipBenefitTitleLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitTitle), _currentVipGrade);

		SetVipFirstRewardLabel();
		SetVipRewardLabel();

		VipPointTable vipPointTables0 = VipTable.instance.GetVipPointTableByGrade(grade - 1);
		VipPointTable vipPointTables2 = VipTable.instance.GetVipPointTableByGrade(grade + 1);

		// The back arrow is shown only above grade 1, so stepping with ShowBeforeGrade cannot
		// reach grade 0 through the arrows.
		beforeGradeArrow.SetActive(_currentVipGrade > 1);
		// The forward arrow is shown only when a point table exists for the next grade, which
		// stops ShowNextGrade at the last defined grade.
		nextGradeArrow.SetActive(vipPointTables2 != null);
	}

	private void SetVipFirstRewardLabel()
	{
		VipFirstRewardTable vipFirstRewardTable = VipTable.instance.GetVipFirstRewardTable(_currentVipGrade);

		// Entries are appended in a fixed order: hero voucher, exp stone, boost coupon, then VIP
		// points. A "\n" is added only between entries, so the label has no leading or trailing
		// blank line.
		string benefitDesc = string.Empty;

		// A voucher entry needs both an id and a positive count; when a weapon voucher is also
		// set, a single combined line names both.
		if (vipFirstRewardTable.heroVoucherId != null && vipFirstRewardTable.heroVoucherCount > 0)
		{
			HeroSummonVoucherTable heroSummonVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(vipFirstRewardTable.heroVoucherId);

			if (vipFirstRewardTable.heroWeaponId != null && vipFirstRewardTable.heroWeaponCount > 0)
			{
				HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(vipFirstRewardTable.heroWeaponId);

				// Only the text before the first backslash of the equipment voucher name is used
				// in the line.
				benefitDesc += 
					string.Format(LocalizationTable.instance.GetString (LocalizationType.VipInfo_BenefitDesc_First_HeroSummonVoucherWithWeapon),
					heroSummonVoucherTable.inboxName, heroEquipmentVoucherTable.name.Split('\\').ElementAt(0));
			}
			else
			{
				benefitDesc += 
					string.Format(LocalizationTable.instance.GetString (LocalizationType.VipInfo_BenefitDesc_First_HeroSummonVoucher),
					heroSummonVoucherTable.inboxName);
			}
		}

		if (vipFirstRewardTable.expStoneId != null && vipFirstRewardTable.expStoneCount > 0)
		{
			if (benefitDesc.Length > 0)
			{
				benefitDesc += "\n";
			}

			// The stored id is converted with Convert.ToInt32 to build an ExpStone, whose name
			// goes into the item-bonus line.
			ExpStone expStonetable = new ExpStone(System.Convert.ToInt32(vipFirstRewardTable.expStoneId));
			benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_First_ItemBonus), 
				expStonetable.name, vipFirstRewardTable.expStoneCount);
		}

		if (vipFirstRewardTable.bgQcId != null && vipFirstRewardTable.bgQcCount > 0)
		{
			if (benefitDesc.Length > 0)
			{
				benefitDesc += "\n";
			}

			// Boost coupons use the same item-bonus format as exp stones, with the coupon's inbox
			// name.
			BoostingCouponTable boostingCouponTable = BoostingTable.instance.GetBoostingTable(vipFirstRewardTable.bgQcId);
			benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_First_ItemBonus),
				boostingCouponTable.inboxName, vipFirstRewardTable.bgQcCount);
		}

		if (vipFirstRewardTable.point > 0)
		{
			if (benefitDesc.Length > 0)
			{
				benefitDesc += "\n";
			}

			benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_First_VIPpoint),
				vipFirstRewardTable.point);
		}

		vipFirstRewardLabel.text = benefitDesc;
	}

	private void SetVipRewardLabel()
	{
		// Reward tables for the shown grade and the grade below. A benefit is listed only when it
		// is active at this grade and either no lower table exists or its value differs there, so
		// each grade lists what it adds or changes.
		VipRewardTable vipRewardTable0 = VipTable.instance.GetVipRewardTable(_currentVipGrade - 1);
		VipRewardTable vipRewardTable1 = VipTable.instance.GetVipRewardTable(_currentVipGrade);

		string benefitDesc = string.Empty;

		// Above grade 1, a first line refers to the previous grade, whose benefits carry over and
		// are not repeated below.
		if (_currentVipGrade > 1)
		{
			benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_BeforeGrade), _currentVipGrade - 1);
		}

		// The bonus is shown as a whole percentage: 0.15 becomes Mathf.RoundToInt(15.0) = 15.
		if (vipRewardTable1.harvestBonus > 0f)
		{
			if (vipRewardTable0 == null || vipRewardTable0.harvestBonus != vipRewardTable1.harvestBonus)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc +=
					string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_HarvestBonus), 
					Mathf.RoundToInt(vipRewardTable1.harvestBonus * 100f));
			}
		}

		if (vipRewardTable1.dailyRevivalItemBonus > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.dailyRevivalItemBonus != vipRewardTable1.dailyRevivalItemBonus)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_DailyRevivalItemBonus), vipRewardTable1.dailyRevivalItemBonus);
			}
		}

		// The exp stone line is shown again when either the stone id or its count changes between
		// grades.
		if (vipRewardTable1.dailyExpStoneId != null && vipRewardTable1.dailyExpStoneCount > 0)
		{
			if (vipRewardTable0 == null ||
				vipRewardTable0.dailyExpStoneId != vipRewardTable1.dailyExpStoneId || vipRewardTable0.dailyExpStoneCount != vipRewardTable1.dailyExpStoneCount)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				ExpStone expStoneTable = new ExpStone(System.Convert.ToInt32(vipRewardTable1.dailyExpStoneId));
				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_DailyExpStoneBonus), 
					expStoneTable.name, vipRewardTable1.dailyExpStoneCount);
			}
		}

		if (vipRewardTable1.hellGateKeyBonus > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.hellGateKeyBonus != vipRewardTable1.hellGateKeyBonus)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_DailyHellGateKeyBonus), vipRewardTable1.hellGateKeyBonus);
			}
		}

		// For boolean benefits, the lower table must hold false for the line to appear, since the
		// current one is already true.
		if (vipRewardTable1.newDailyRewardTable)
		{
			if (vipRewardTable0 == null || vipRewardTable0.newDailyRewardTable != vipRewardTable1.newDailyRewardTable)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_NewDailyRewardTable);
			}
		}

		if (vipRewardTable1.battleRewardBoxDiscount > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.battleRewardBoxDiscount != vipRewardTable1.battleRewardBoxDiscount)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_BattleRewardBoxDiscount), vipRewardTable1.battleRewardBoxDiscount);
			}
		}

		if (vipRewardTable1.dailyMissionResetCount > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.dailyMissionResetCount != vipRewardTable1.dailyMissionResetCount)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_DailyMissionResetCount), vipRewardTable1.dailyMissionResetCount);
			}
		}

		if (vipRewardTable1.attack2x)
		{
			if (vipRewardTable0 == null || vipRewardTable0.attack2x != vipRewardTable1.attack2x)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_Attack2x);
			}
		}

		if (vipRewardTable1.replay4x)
		{
			if (vipRewardTable0 == null || vipRewardTable0.replay4x != vipRewardTable1.replay4x)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_Replay4x);
			}
		}

		if (vipRewardTable1.normalHeroSummonCardBonus > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.normalHeroSummonCardBonus != vipRewardTable1.normalHeroSummonCardBonus)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_NormalHeroSummonCardBonus), vipRewardTable1.normalHeroSummonCardBonus);
			}
		}

		if (vipRewardTable1.normalHeroSummonCooltimeReduce > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.normalHeroSummonCooltimeReduce != vipRewardTable1.normalHeroSummonCooltimeReduce)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				// The stored value is divided by 3600000 with integer division before formatting,
				// so 7200000 shows as 2 and anything below 3600000 shows as 0.
				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_NormalHeroSummonCooltimeReduce), vipRewardTable1.normalHeroSummonCooltimeReduce / 3600000);
			}
		}

		if (vipRewardTable1.shieldTimeBonus > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.shieldTimeBonus != vipRewardTable1.shieldTimeBonus)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_ShieldTimeBonus), vipRewardTable1.shieldTimeBonus);
			}
		}

		if (vipRewardTable1.premiumHeroSummonCountBonus > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.premiumHeroSummonCountBonus != vipRewardTable1.premiumHeroSummonCountBonus)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				// The percentage comes from the first two premium summon cost entries, not from
				// this table's value. For example, costs 300 and 270 give gemDiff 30 and (30 *
				// 100) / 300 = 10.
				int gemDiff = HeroTable.instance.heroPremiumSummonCostTables.ElementAt(0).Value.gemCost - HeroTable.instance.heroPremiumSummonCostTables.ElementAt(1).Value.gemCost;
				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_PremiumHeroSummonCountBonus), (gemDiff * 100) / HeroTable.instance.heroPremiumSummonCostTables.ElementAt(0).Value.gemCost);
			}
		}

		if (vipRewardTable1.heroEnhanceExpBonus > 0)
		{
			if (vipRewardTable0 == null || vipRewardTable0.heroEnhanceExpBonus != vipRewardTable1.heroEnhanceExpBonus)
			{
				if (benefitDesc.Length > 0)
				{
					benefitDesc += "\n";
				}

				benefitDesc += string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_BenefitDesc_HeroEnhanceExpBonus), vipRewardTable1.heroEnhanceExpBonus);
			}
		}

		vipBenefitLabel.text = benefitDesc;
	}

	public void SetNewBgCount()
	{
		// For each of the three categories, a badge shows the count of buyable types held by
		// _buildHud; a missing key hides the badge the same way a zero count does.
		int count;

		if (_buildHud.buyableBgTypes.ContainsKey(ShopTable.ShopCategory.ATTACK))
		{
			count = _buildHud.buyableBgTypes[ShopTable.ShopCategory.ATTACK];
			attackNewBgCount.transform.parent.gameObject.SetActive(count > 0);
			attackNewBgCount.text = count > 99 ? "!" : count.ToString();
		}
		else
		{
			attackNewBgCount.transform.parent.gameObject.SetActive(false);
		}

		if (_buildHud.buyableBgTypes.ContainsKey(ShopTable.ShopCategory.RESOURCE))
		{
			count = _buildHud.buyableBgTypes[ShopTable.ShopCategory.RESOURCE];
			resourceNewBgCount.transform.parent.gameObject.SetActive(count > 0);
			resourceNewBgCount.text = count > 99 ? "!" : count.ToString();
		}
		else
		{
			resourceNewBgCount.transform.parent.gameObject.SetActive(false);
		}

		if (_buildHud.buyableBgTypes.ContainsKey(ShopTable.ShopCategory.DEFENSE))
		{
			count = _buildHud.buyableBgTypes[ShopTable.ShopCategory.DEFENSE];
			defenseNewBgCount.transform.parent.gameObject.SetActive(count > 0);
			defenseNewBgCount.text = count > 99 ? "!" : count.ToString();
		}
		else
		{
			defenseNewBgCount.transform.parent.gameObject.SetActive(false);
		}
	}

	public void SetSubWindow(ShopTable.ShopCategory category)
	{
		// The previous list is emptied first, so the NONE early return below leaves nothing for
		// later code to show.
		if (_shopProductList != null)
		{
			_shopProductList.Clear();
		}

		if (curCategory == ShopTable.ShopCategory.NONE)
		{
			return;
		}

		// The argument is replaced by curCategory, so the list always reflects the category that
		// the open method stored.
		category = curCategory;

		_shopProductList = ShopTable.instance.GetShopItemsByCategory(category);

		// Items with shopCode 2 or more are kept only when the player owns exactly shopCode - 2
		// objects of that bgType. For example, shopCode 3 stays only while one such object exists,
		// so items stand for successive copies. Codes below 2 pass this step.
		for (int i = _shopProductList.Count - 1; i >= 0; i--)
		{
			int skipCount = _shopProductList[i].shopCode - 2;

			// This lookup indexes bgProductTables by productId, so every item reaching it with
			// shopCode 2 or more must have a building product entry.
			if (skipCount >= 0 && skipCount != _bgData.GetBgObjectsByBgType(BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType).Count())
			{
				_shopProductList.RemoveAt(i);
			}
		}

		// Items with shopCode below 1 are then dropped, which leaves code 1 and the counts matched
		// above.
		for (int i = _shopProductList.Count - 1; i >= 0; i--)
		{
			if (_shopProductList[i].shopCode < 1)
			{
				_shopProductList.RemoveAt(i);
			}
		}

		// For building categories, the list is reordered so that products with room left to build
		// come first, each group keeping its original order.
		if (category == ShopTable.ShopCategory.DEFENSE || category == ShopTable.ShopCategory.RESOURCE ||
			category == ShopTable.ShopCategory.ATTACK || category == ShopTable.ShopCategory.DECORATION)
		{
			List<ShopTable.ShopItem> availableShopItems = new List<ShopTable.ShopItem>();

			for (int i = 0; i < _shopProductList.Count; i++)
			{
				// Room left is the type's maximum count minus the number already owned; for
				// example, maximum 3 with 3 owned gives 0, so the item moves to the end.
				int availableCount = _bgData.GetBgObjectMaxCount(BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType) -
					_bgData.GetBgTypeCount(BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType);

				if (availableCount > 0)
				{
					availableShopItems.Add(_shopProductList[i]);
				}
			}

			for (int i = 0; i < _shopProductList.Count; i++)
			{
				if (availableShopItems.Contains(_shopProductList[i]))
				{
					continue;
				}

				availableShopItems.Add(_shopProductList[i]);
			}

			_shopProductList = availableShopItems;
		}

		// Resource exchange offers are shown only while storage is filled at or below each offer's
		// showLimit, as a percentage of capacity.
		if (category == ShopTable.ShopCategory.TREASURE || category == ShopTable.ShopCategory.GOLD || category == ShopTable.ShopCategory.NECTAR)
		{
			// For example, 8000 gold in 10000 capacity gives 80, so an offer with showLimit 50 is
			// removed and one with showLimit 90 stays.
			float goldPercent = Main.instance.myPlayerDataManager.playerData.bgData.totalGold * 100.0f / Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
			float nectarPercent = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar * 100.0f / Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;

			for (int i = 0; i < _shopProductList.Count; i++)
			{
				// Items without an exchange table are skipped and stay in the list.
				if (ShopTable.instance.resourceExchangeTables.ContainsKey(_shopProductList[i].productId) == false)
				{
					continue;
				}

				ResourceExchangeTable rextable = ShopTable.instance.GetResourceExchangeTable(_shopProductList[i].productId);

				if (rextable == null)
				{
					// A null table stops the whole scan, so later items are not filtered at all.
					break;
				}

				if (rextable.productType == NguiController.CostType.GOLD)
				{
					if (rextable.showLimit < goldPercent || goldPercent == 100)
					{
						_shopProductList.RemoveAt(i);
						// The index steps back after RemoveAt so the item that slid into slot i is
						// checked on the next pass.
						i--;

						// At exactly 100 percent every offer of that resource is removed; only the
						// matching category (GOLD or NECTAR) shows the full-storage message.
						if (category == ShopTable.ShopCategory.GOLD && goldPercent == 100)
						{
							emptyLabel.gameObject.SetActive(true);
							emptyLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_NoGoldStorageDesc);
						}
					}
				}
				else if (rextable.productType == NguiController.CostType.NECTAR)
				{
					if (rextable.showLimit < nectarPercent || nectarPercent == 100)
					{
						_shopProductList.RemoveAt(i);
						i--;

						if (category == ShopTable.ShopCategory.NECTAR && nectarPercent == 100)
						{
							emptyLabel.gameObject.SetActive(true);
							emptyLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_NoNectarStorageDesc);
						}
					}
				}
			}
		}

		//---- set products
		SetProductItems();
	}

	private void SetProductItems()
	{
		// Callers run ResetShopList (through ChangeWindowTo) before this, so new items are added
		// to an empty grid.
		if (_shopProductList.Count > 0)
		{
			emptyListGo.SetActive(false);

			for (int i = 0; i < _shopProductList.Count; ++i)
			{
				GameObject itemGo = null;

				productGrid.sorted = false;

				switch (_shopProductList[i].productType)
				{
					case ShopTable.ProductType.BG:
						itemGo = Instantiate(shopBgGridContentPrefab) as GameObject;
						ShopBgProductItem bgProductItem = itemGo.GetComponent<ShopBgProductItem>();
						// The second Init argument is false only for the DECORATION category.
						bgProductItem.Init(_shopProductList[i], !(curCategory == ShopTable.ShopCategory.DECORATION));
						// Building items are named by their bgType in upper case.
						itemGo.name = BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType.ToString().ToUpper();
						break;
					case ShopTable.ProductType.GEM:
						itemGo = Instantiate(shopGemGridContentPrefab) as GameObject;
						ShopGemProductItem gemProductItem = itemGo.GetComponent<ShopGemProductItem>();
						gemProductItem.Init(_shopProductList[i]);
						itemGo.name = _shopProductList[i].productId.ToString();
						break;
					case ShopTable.ProductType.MONTHLYCARD_FIRST:
					case ShopTable.ProductType.MONTHLYCARD_REPURCHASE:
						// A monthly card product is shown only when its shopId is a key in
						// limitedHeroEvent; otherwise itemGo stays null and nothing is added.
						if (EventManager.instance.limitedHeroEvent != null && EventManager.instance.limitedHeroEvent.ContainsKey(_shopProductList[i].shopId))
						{
							itemGo = Instantiate(shopMonthlyGridContentPrefab) as GameObject;
							ShopMonthlyCardProductItem monthlyCardProductItem = itemGo.GetComponent<ShopMonthlyCardProductItem>();
							monthlyCardProductItem.Init(_shopProductList[i]);
							// The leading "0" in the name, together with the sorted flag, affects
							// where the grid places this child, since NGUI's UIGrid orders
							// children by name when sorting.
							itemGo.name = "0" + _shopProductList[i].productId.ToString();

							productGrid.sorted = true;
						}
						break;
					case ShopTable.ProductType.RESOURCEEXCHANGE:
						itemGo = Instantiate(shopResourceExhangeGridContentPrefab) as GameObject;
						ShopResourceProductItem resourceProductItem = itemGo.GetComponent<ShopResourceProductItem>();
						resourceProductItem.Init(_shopProductList[i]);
						itemGo.name = _shopProductList[i].productId.ToString();
						break;
					case ShopTable.ProductType.SHIELD:
						itemGo = Instantiate(shopShieldGridContentPrefab) as GameObject;
						ShopShieldProductItem shieldProductItem = itemGo.GetComponent<ShopShieldProductItem>();
						shieldProductItem.Init(_shopProductList[i]);
						itemGo.name = _shopProductList[i].productId.ToString();
						break;
					case ShopTable.ProductType.HERO:
						// Hero products appear when their shopId is in the current limited hero
						// events or in eventHistory.
						if ((EventManager.instance.limitedHeroEvent != null && EventManager.instance.limitedHeroEvent.ContainsKey(_shopProductList[i].shopId)) ||
							(EventManager.instance.eventHistory.ContainsKey(_shopProductList[i].shopId)))
						{
							itemGo = Instantiate(shopHeroGridContentPrefab) as GameObject;
							ShopHeroProductItem shopHeroGridProductItem = itemGo.GetComponent<ShopHeroProductItem>();
							shopHeroGridProductItem.Init(_shopProductList[i].shopId, 0);
							itemGo.name = _shopProductList[i].shopId.ToString();
						}
						break;
				}

				if (itemGo != null)
				{
					// Scale and position are reset after parenting so that the grid layout, not
					// the prefab's own transform, places each item.
					itemGo.transform.parent = productGrid.transform;
					itemGo.transform.localScale = Vector3.one;
					itemGo.transform.localPosition = Vector3.zero;
				}
			}
		}
		else
		{
			if (curCategory == ShopTable.ShopCategory.EVENT)
			{
				emptyListGo.SetActive(true);
			}
		}

		// Set even when nothing was added, so the grid lays out whatever children remain.
		productGrid.repositionNow = true;

		// Unity cannot start a coroutine on an inactive object, so the scroll reset is skipped
		// while the window is hidden.
		if (gameObject.activeSelf)
		{
			StartCoroutine(SetDragAmount());
		}
	}

	private IEnumerator SetDragAmount()
	{
		// Waiting one frame lets the grid reposition first; the drag amount is then reset to 0,0
		// so the list opens scrolled to its start.
		yield return null;

		subWindow.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
	}

	//----------------------------------------------------------------------

	public void ResetShopList()
	{
		RenriVoUtility.DeleteChildObject(productGrid.gameObject, false);
	}

	private void ChangeWindowTo(WindowType window)
	{
		// Clearing the grid and hiding every panel first means each branch only turns on what it
		// needs, and no product or subwindow from the last view remains.
		ResetShopList();

		mainWindow.SetActive(false);
		subWindow.SetActive(false);
		vipFrame.SetActive(false);
		resourcesPanel.SetActive(false);
		emptyLabel.gameObject.SetActive(false);

		limitedCountHeroSubwindow.SetActive(false);
		monthlyCardSubwindow.SetActive(false);
		policyButtonGo.SetActive(false);

		if (window == WindowType.MAIN)
		{
			mainWindow.SetActive(true);

			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_Title);

			// On the main view, the close button closes the whole window; the sub-list branch
			// below points it back to the main view.
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";

			emptyListGo.SetActive(false);

			SetNewBgCount();

			SetEventMark();

			helpButton.SetActive(false);

			// The tapjoyButton is considered only when a server message exists, and is shown only
			// when both the server flag and the player's target flag are set.
			if (JWWW.instance.serverMessage != null)
			{
				switch (JWWW.instance.myIni.marketType)
				{
					case JWWW.MyIni.MarketType.EDITOR:
					case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
						tapjoyButton.SetActive(JWWW.instance.serverMessage.tapjoyFlag && Main.instance.isTapjoyTarget);
						break;
					case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
						break;
				}
			}
		}
		else
		{
			resourcesPanel.SetActive(true);
			subWindow.SetActive(true);
			tapjoyButton.SetActive(false);

			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickBackButton";

			// The sub-list content is built from curCategory, so callers must set curCategory
			// before calling this.
			SetSubWindow(curCategory);
		}
	}

	private void SetEventMark()
	{
		heroEventIcon.SetActive(false);
		treasureEventIcon.SetActive(false);

		bool isMisc = false;
		bool isMonthlycard = false;

		// The hero icon depends on two flags gathered over all shop events, while the treasure
		// icon is switched on by any single matching event.
		if (EventManager.instance.shopEvent.Count > 0)
		{
			foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.shopEvent)
			{
				// An event counts only strictly between its start and end times, measured against
				// the current server timestamp.
				if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					if (item.Value.eventType == BaseEvent.EventType.LIMITEDCOUNT_HERO)
					{
						isMisc = true;
					}
					else if (item.Value.eventType == BaseEvent.EventType.MONTHLYCARD_MONTHLYCARDFIRST)
					{
						isMonthlycard = true;
					}

					//---- for treasure chest
					if (item.Value.eventType == BaseEvent.EventType.FIRSTBONUS_TREASURE ||
						item.Value.eventType == BaseEvent.EventType.BONUS_TREASURE ||
						item.Value.eventType == BaseEvent.EventType.DISCOUNT_SHOP)
					{
						// Any running first-bonus, bonus treasure or discount shop event switches
						// on the treasure icon.
						treasureEventIcon.SetActive(true);
					}
				}
			}
		}

		// A monthly card event lights the hero icon only while monthlyCardEndTime is zero or
		// below; a running limited-count hero event lights it regardless.
		if (isMisc || (isMonthlycard && Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime <= 0))
		{
			heroEventIcon.SetActive(true);
		}
	}

	//----------------------------------------------------------------------

	public void SetTouchEnable(bool isEnable)
	{
		// The true argument includes inactive children, so buttons inside hidden panels are
		// switched as well.
		UIImageButton[] buttons = GetComponentsInChildren<UIImageButton>(true);

		foreach (UIImageButton button in buttons)
		{
			button.enabled = isEnable;
		}
	}

	private void OnClickVipInfoButton()
	{
		// With the VIP effect off, the click does nothing, so the panel and the close handler stay
		// unchanged.
		if (Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn == false)
		{
			return;
		}

		if (vipInfoGo.activeSelf == false)
		{
			// Opening the panel saves the current close handler and points the close button back
			// here, so closing (or the back key through BackButton) toggles the panel off and
			// restores the saved handler.
			_cachedFunctionName = closeButton.GetComponent<UIButtonMessage>().functionName;

			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickVipInfoButton";

			SetVipInfo();
		}
		else
		{
			closeButton.GetComponent<UIButtonMessage>().functionName = _cachedFunctionName;

			_cachedFunctionName = string.Empty;
		}

		// The VIP panel and the product list swap visibility, since each is shown as the other is
		// hidden.
		vipInfoGo.SetActive(!vipInfoGo.activeSelf);
		subWindow.SetActive(!subWindow.activeSelf);
		policyButtonGo.SetActive(false);
	}

	private void ShowBeforeGrade()
	{
		// Relies on the arrow visibility set in SetVipBenefit to keep the grade at 1 or above.
		SetVipBenefit(_currentVipGrade - 1);
	}

	private void ShowNextGrade()
	{
		SetVipBenefit(_currentVipGrade + 1);
	}

	//---- open sub window
	public void OpenGoldShop()
	{
		// curCategory is set before ChangeWindowTo because that call builds the list from it. The
		// title and close handler are set after, because ChangeWindowTo overwrites the close
		// handler with OnClickBackButton.
		curCategory = ShopTable.ShopCategory.GOLD;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryGold);

		// Opened this way, the gold list closes the whole window instead of returning to the
		// category menu.
		closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
	}

	public void OpenNectarShop()
	{
		curCategory = ShopTable.ShopCategory.NECTAR;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryNectar);

		closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
	}

	public void OpenGemShop()
	{
		curCategory = ShopTable.ShopCategory.GEM;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryGem);

		closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";

		// With the VIP effect on, the VIP frame takes the place of the resources panel that
		// ChangeWindowTo just turned on.
		if (Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
		{
			resourcesPanel.SetActive(false);

			vipFrame.SetActive(true);
			SetVipFrame();
		}
		else
		{
			resourcesPanel.SetActive(true);
		}

		policyButtonGo.SetActive(false);
	}

	public void OpenBuilderShop()
	{
		curCategory = ShopTable.ShopCategory.BUILDER;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.BgName_Buildershut);

		closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
	}

	public void OpenShieldShop()
	{
		curCategory = ShopTable.ShopCategory.SHIELD;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryShield);

		closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
	}

	//---- open sub window
	private void OnClickArmy()
	{
		// Unlike the public Open methods, the menu category handlers keep the OnClickBackButton
		// handler from ChangeWindowTo, so closing returns to the main view.
		curCategory = ShopTable.ShopCategory.ATTACK;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryArmy);
	}

	private void OnClickDecoration()
	{
		curCategory = ShopTable.ShopCategory.DECORATION;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryDecoretions);
	}

	private void OnClickDefense()
	{
		curCategory = ShopTable.ShopCategory.DEFENSE;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryDefenses);
	}

	private void OnClickResource()
	{
		curCategory = ShopTable.ShopCategory.RESOURCE;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryResources);
	}

	public void OnClickHero()
	{
		// With the mission shop setting on, the MISSION list opens at once. Otherwise the limited
		// event list is fetched, then RequestPurchaseInfo and ResponsePurchaseInfo run, and the
		// EVENT list opens only after both replies arrive.
		if (Settings.instance.renriVoSettings.showMissionShop)
		{
			curCategory = ShopTable.ShopCategory.MISSION;

			ChangeWindowTo(WindowType.SUBLIST);
		}
		else
		{
			EventManager.instance.FetchLimitedEventList(RequestPurchaseInfo);

			helpButton.SetActive(false);
		}
	}

	public void OnClickTreasure()
	{
		curCategory = ShopTable.ShopCategory.TREASURE;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryTresure);

		// Same VIP frame swap as OpenGemShop.
		if (Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
		{
			resourcesPanel.SetActive(false);

			vipFrame.SetActive(true);
			SetVipFrame();
		}
		else
		{
			resourcesPanel.SetActive(true);
		}

		policyButtonGo.SetActive(false);
	}

	public void OnClickShield()
	{
		// Neither branch sets the close handler, so it stays OnClickBackButton from ChangeWindowTo
		// and closing returns to the main view.
		if (Settings.instance.renriVoSettings.showMissionShop)
		{
			curCategory = ShopTable.ShopCategory.MISSION;
		}
		else
		{
			curCategory = ShopTable.ShopCategory.SHIELD;
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryShield);
		}

		ChangeWindowTo(WindowType.SUBLIST);
	}

	//----------------------------------------------------------------------

	//---- close button event
	private void OnClickBackButton()
	{
		// Returns to the category menu; the help overlay is also turned off if it is showing.
		ChangeWindowTo(WindowType.MAIN);

		ResetShopList();

		if (_isWindowHelpOn)
		{
			DeactivateWindowHelp();
		}
	}

	private void OnClickCloseButton()
	{
		// Clears the grid before the window manager pops this window, so no product items remain
		// for the next opening.
		ResetShopList();

		WindowManager.instance.PopWindow(null);
	}

	public override void BackButton()
	{
		// The back key does the same as clicking the close button, by sending the stored function
		// name to the button's target; DontRequireReceiver keeps a missing handler from raising an
		// error.
		closeButton.GetComponent<UIButtonMessage>().target.SendMessage(closeButton.GetComponent<UIButtonMessage>().functionName, SendMessageOptions.DontRequireReceiver);
	}

	private void OnClickPolicyButton()
	{
		// Only the two global market types open the terms page in a webview; its close callback is
		// sent as the message "CloseWebview" to this object's name.
		switch (JWWW.instance.myIni.marketType)
		{
			case JWWW.MyIni.MarketType.EDITOR:
				break;
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				UnityPluginManager.instance.ShowWebview("https://static.example/Terms_of_Service.html", LocalizationTable.instance.GetString(LocalizationType.GlobalSettingWindow_AgreementTitle), base.name, "CloseWebview");
				break;
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				break;
			default:
				break;
		}
	}

	//----------------------------------------------------------------------
	//---- tapjoy event
	private bool _isTapjoyButtonClicked = false;

	/// <summary>
	/// The flag is set only when the popup is actually queued, on Android or iPhone in the global
	/// markets, and it blocks further clicks. The popup's button and close handlers, Init and Close
	/// clear it again.
	/// </summary>
	private void OnClickTapjoyButton()
	{
		if (_isTapjoyButtonClicked)
		{
			return;
		}

		switch (JWWW.instance.myIni.marketType)
		{
			case JWWW.MyIni.MarketType.EDITOR:
				break;
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				{
					_isTapjoyButtonClicked = true;

					OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments();
					arg.titleText = LocalizationTable.instance.GetString(LocalizationType.TabJoyPopup_TabJoyTitle);
					arg.descText = LocalizationTable.instance.GetString(LocalizationType.TabJoyPopup_TabJoyDesc);
					arg.resourceType = BasePopup.ResourceType.NONE;
					arg.buttonText = LocalizationTable.instance.GetString(LocalizationType.TabJoyPopup_MoveButton);
					arg.buttonArg = false;
					arg.buttonClickHandler = ShowTapjoyUI;
					arg.disableClose = false;
					arg.closeButtonArg = null;
					arg.closeButtonClilckHandler = CloseTapjoyPopup;

					PopupManager.instance.Enqueue<OneButtonPopup>(arg);
				}
				break;
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				break;
		}
	}
	//----------------------------------------------------------------------

	private void SetLimitedEventSubwindow()
	{
		// The target for the hero-event flow: ResponsePurchaseInfo calls it to open the EVENT
		// list.
		curCategory = ShopTable.ShopCategory.EVENT;

		ChangeWindowTo(WindowType.SUBLIST);

		titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryEvent);
	}
	//-----

	public void ShowLimitedCountHeroSubwindow(LimitedCountHero limitedCountHeroEvent)
	{
		// A null event is ignored and the subwindow stays hidden.
		if (limitedCountHeroEvent == null)
		{
			return;
		}

		limitedCountHeroSubwindow.SetActive(true);
		limitedCountHeroSubwindow.GetComponent<LimitedCountHeroSubwindow>().Init(limitedCountHeroEvent);
	}

	private void CloseHeroSubWindow()
	{
		limitedCountHeroSubwindow.SetActive(false);
	}

	public void ShowMonthlyCardSubwindow(string shopProductId, InAppPurchaseTable table)
	{
		monthlyCardSubwindow.SetActive(true);

		monthlyCardSubwindow.GetComponent<MonthlyCardSubwindow>().Init(shopProductId, table);
	}

	public void CloseMonthlySubWindow()
	{
		monthlyCardSubwindow.SetActive(false);
	}

	//-------------------------

	private void RequestPurchaseInfo()
	{
		// Called back after the limited event list is fetched; the purchase info reply goes to
		// ResponsePurchaseInfo.
		NetworkManager.instance.RequestPurchaseInfo(ResponsePurchaseInfo);
	}

	private void ResponsePurchaseInfo(ServerErrorType errorType, object p_dic)
	{
		// On a server error, the message is shown and the window stays on its current view.
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);

			return;
		}

		Dictionary<string, object> dic = p_dic as Dictionary<string, object>;

		// The monthly card end time is stored before the event list is built, because SetEventMark
		// and the build HUD event mark read it.
		long monthlyCardEndTime = dic.GetLong("MONTHLYCARD_END_TIME");
		Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime = monthlyCardEndTime;

		// The build HUD's event mark is refreshed only when the game is in build mode.
		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckEventMark();
		}

		SetLimitedEventSubwindow();
	}
		
	//----------------------------



	public void RefreshCurrentTab()
	{
		// Rebuilds the list for the stored curCategory and refreshes the resource totals, for
		// example after a purchase changes what may be shown.
		ChangeWindowTo(WindowType.SUBLIST);

		SetResources();
	}




	//-------------------------------------------------

	private void ShowTapjoyUI(object arg = null)
	{
		// Removes the active popup (the one that led here) before showing content.
		if (PopupManager.instance.IsPopupActive())
		{
			PopupManager.instance.Dequeue();
		}

		// Content that is already available is shown at once; otherwise it is requested and a
		// progress dialog stays up until ReadyToShowTapjoyPlacement runs.
		if (FiveRocksManager.instance.HasPlacementContent("Store Tapjoy Button Click"))
		{
			FiveRocksManager.instance.ShowPlacementContent("Store Tapjoy Button Click");
		}
		else
		{
			FiveRocksManager.instance.RequestFiveRocksEvent("Store Tapjoy Button Click", ReadyToShowTapjoyPlacement);
			NguiController.instance.ShowProgressDialog();
		}

		// Cleared straight away, so the button works again even while content is still loading.
		_isTapjoyButtonClicked = false;
	}

	private void CloseTapjoyPopup(object arg = null)
	{
		_isTapjoyButtonClicked = false;
	}

	public void ReadyToShowTapjoyPlacement()
	{
		// The progress dialog is hidden whether or not content came back; content is shown only if
		// the placement now has some.
		NguiController.instance.HideProgressDialog();

		if (FiveRocksManager.instance.HasPlacementContent("Store Tapjoy Button Click"))
		{
			FiveRocksManager.instance.ShowPlacementContent("Store Tapjoy Button Click");
		}
	}
}
