/*
 * Shows a confirmation popup for raising one hero equipment item (weapon, armor or wing) by one
 * level. Init reads the item from InitArguments and fills the current-level and next-level panels.
 * It also looks up the cost and required crystal count in the wing or equipment upgrade table and
 * tints any short amount red. The cost, cost type, stone grade and counts are cached in fields so
 * OnClickOkButton can recheck crystals and spend the resource through PopupHelper, and Complete
 * can deduct crystals, send the action log, add to the achievement count and report tracking.
 * Complete dequeues this popup and queues HeroEquipmentUpgradeResultPopup with the same
 * InitArguments, so the item's upgradeLevel still holds the old level when the result popup reads
 * it.
 */
using UnityEngine;
using Player;
using Player.Hero;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Popup {
	public class HeroEquipmentUpgradePopup : BasePopup {
		public UILabel prevEquipmentNameLable;
		public UISprite prevEquipmentBg;
		public UITexture prevEquipmentTexture;

		public UILabel prevEquipmentDamageLabel;
		public GameObject prevEquipmentUpgradeLvGo;
		public UILabel prevEquipmentUpgradeLvLabel;

		public UILabel requiredExpStoneNameLabel;
		public UILabel requiredExpStoneCntLabel;
		public UITexture requiredExpStoneTexture;

		public UILabel nextEquipmentNameLable;
		public UISprite nextEquipmentBg;
		public UITexture nextEquipmentTexture;
		public UILabel nextEquipmentDamageLabel;
		public GameObject nextEquipmentUpgradeLvGo;
		public UILabel nextEquipmentUpgradeLvLabel;

		public UILabel makeExpStoneRequiredResourceCntLabel;
		public UISprite makeExpStoneRequiredResourceType;
		/// <summary>
		/// Kept from Init so that Complete can log the item and hero ids and hand the same object
		/// to the result popup.
		/// </summary>
		HeroEquipmentUpgradePopup.InitArguments _initArgs;
		HeroEquipmentUpgradeTable _heroEquipmentUpgradeTable = null;
		HeroWingUpgradeTable _heroWingUpgradeTable = null;
		HeroExpStoneTable _heroExpStoneTable = null;
		/// <summary>
		/// Set only after UseResource succeeds, so repeated OK presses while the popup is still up
		/// cannot run Complete twice.
		/// </summary>
		bool isOnclick=false;

		int _currentStoneCnt=0;
		/// <summary>
		/// Crystal count and crystal grade that the next level needs, taken from whichever upgrade
		/// table row matched; both start at 0.
		/// </summary>
		int _requiredStoneCnt=0;
		int _stoneGrade=0;
		/// <summary>
		/// _cost is in units of _costType: Init compares it with the player's matching balance, and
		/// Complete spends and reports it.
		/// </summary>
		int _cost=0;
		int _heroGrade=0;
		int _itemGrade=0;

		/// <summary>
		/// Defaults to GEM; the equipment branch also resets it to GEM before reading the weapon or
		/// armor cost type from the table.
		/// </summary>
		NguiController.CostType _costType = NguiController.CostType.GEM;
		FiveRocksManager.EQUIP_TYPE _equipType = FiveRocksManager.EQUIP_TYPE.NONE;
		FiveRocksManager.RESOURCE_TYPE _usedResourceType = FiveRocksManager.RESOURCE_TYPE.NONE;
		int _usedResourceValue=0;

		/// <summary>
		/// Built by the caller and passed unchanged to HeroEquipmentUpgradeResultPopup; an empty
		/// itemId sends that popup down its SetEquippedList path.
		/// </summary>
		public class InitArguments {
			public HeroEquipmentObject heroEquipmentObject;
			public string itemId;
			public string heroId;
		}
		public override void Init (object arg)
		{
			base.Init (arg);
			isOnclick = false;
			// Init requires a non-null InitArguments with heroEquipmentObject set, because every
			// later line dereferences it.
			_initArgs = (HeroEquipmentUpgradePopup.InitArguments)arg;


			// 갑옷이나 검에 대한 이름, 이미지 
			prevEquipmentNameLable.text = _initArgs.heroEquipmentObject.heroEquipmentProductTable.inboxName;
			prevEquipmentBg.spriteName = _initArgs.heroEquipmentObject.heroEquipmentProductTable.equipmentBgName;
			prevEquipmentTexture.mainTexture = _initArgs.heroEquipmentObject.heroEquipmentProductTable.thumbnail;


			//업그레이드 전 데미지계산, 날개인경우 따로 계산

			//이전 업그레이드 수치
			if(_initArgs.heroEquipmentObject.isWing)
			{//날개인경우 
				prevEquipmentDamageLabel.text = _initArgs.heroEquipmentObject.currentWingStatText;

				//날개 배경
				prevEquipmentBg.spriteName = _initArgs.heroEquipmentObject.wingBgName;
				_equipType = FiveRocksManager.EQUIP_TYPE.WING;
			}
			else
			{//밀리터리나 갑옷인 경우
				prevEquipmentBg.spriteName = _initArgs.heroEquipmentObject.heroEquipmentProductTable.equipmentBgName;

				if(_initArgs.heroEquipmentObject.heroEquipmentProductTable.isWeapon)
				{//밀리터리인 경우
					_equipType = FiveRocksManager.EQUIP_TYPE.WEAPON;
					prevEquipmentDamageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BgInfoWindow_DamageNormal),_initArgs.heroEquipmentObject.GetFinalDamage(false) );

				}	
				else
				{//갑옷인경우
					_equipType = FiveRocksManager.EQUIP_TYPE.ARMOR;
					prevEquipmentDamageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BgInfoWindow_HitPoint),_initArgs.heroEquipmentObject.GetFinalHp(false));
				}
			}


			//현재 업그레이드 수치
			if(_initArgs.heroEquipmentObject.upgradeLevel > 0)
			{//현재 업그레이드 수치
				prevEquipmentUpgradeLvGo.SetActive(true);
				prevEquipmentUpgradeLvLabel.text = "+"+_initArgs.heroEquipmentObject.upgradeLevel;
			}
			else
			{
				prevEquipmentUpgradeLvGo.SetActive(false);
			}


			// The hero grade and the item grade, together with the next level, select the
			// equipment upgrade row; the hero grade is also reported in tracking.
			HeroProductTable _heroProductTable = HeroTable.instance.GetHeroProductTable(_initArgs.heroEquipmentObject.heroEquipmentProductTable.heroType);
			if(_heroProductTable!=null)
				_heroGrade = _heroProductTable.grade;

			_itemGrade = _initArgs.heroEquipmentObject.heroEquipmentProductTable.grade;
			if(_initArgs.heroEquipmentObject.isWing)
			{//날개인경우 
				// The wing cost row is keyed by wing grade and next level instead of by hero and
				// item grades.
				_heroWingUpgradeTable = HeroTable.instance.GetHeroWingUpgradeTable(_initArgs.heroEquipmentObject.wingGrade,_initArgs.heroEquipmentObject.nextUpgradeLevel);
				if(_heroWingUpgradeTable!=null)
				{
					_cost = _heroWingUpgradeTable.cost;
					_costType = _heroWingUpgradeTable.costType;
					_requiredStoneCnt = _heroWingUpgradeTable.costStoneCnt;
					_stoneGrade = _heroWingUpgradeTable.costStoneGrade;
				}

				prevEquipmentDamageLabel.text = _initArgs.heroEquipmentObject.currentWingStatText;
			}
			else
			{
				_heroEquipmentUpgradeTable = HeroTable.instance.GetHeroEquipmentUpgradeTable(_heroGrade,_itemGrade,_initArgs.heroEquipmentObject.nextUpgradeLevel);
				if(_heroEquipmentUpgradeTable!=null)
				{

					_costType = NguiController.CostType.GEM;
					if(_initArgs.heroEquipmentObject.heroEquipmentProductTable.isWeapon)
					{//밀리터리인 경우
						_cost = _heroEquipmentUpgradeTable.weaponCost;
						_costType = _heroEquipmentUpgradeTable.weaponCostType;
					}	
					else
					{//갑옷인경우
						_cost = _heroEquipmentUpgradeTable.armorCost;
						_costType = _heroEquipmentUpgradeTable.armorCostType;
					}
					_requiredStoneCnt = _heroEquipmentUpgradeTable.costStoneCnt;
					_stoneGrade = _heroEquipmentUpgradeTable.costStoneGrade;
				}
			}


			//소비하는 가격
			bool isNotEnough = false;

			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			// Each case picks the resource icon, compares the cost with the matching balance (gem
			// from basicData, the rest from bgData) and sets the resource type reported on
			// completion.
			switch(_costType)
			{
			case NguiController.CostType.GOLD:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Gold";
				if(playerData.bgData.totalGold < _cost)
				{
					isNotEnough = true;
				}
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.GOLD;
				break;
			case NguiController.CostType.NECTAR:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Nectar";
				if(playerData.bgData.totalNectar < _cost)
				{
					isNotEnough = true;
				}
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.NECTAR;
				break;
			case NguiController.CostType.AETHER:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Aether";
				if(playerData.bgData.totalAether < _cost)
				{
					isNotEnough = true;
				}
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.AETHER;
				break;
			case NguiController.CostType.GEM:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Gem";
				if(playerData.basicData.gem < _cost)
				{
					isNotEnough = true;
				}
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.GEM;
				break;
			}
			_usedResourceValue = _cost;

			// '[FF0000]' is NGUI color markup, so a cost above the balance shows in red; for
			// example, a cost of 500 with 300 gold shows a red 500.
			if(isNotEnough)
			{
				makeExpStoneRequiredResourceCntLabel.text = "[FF0000]"+_cost;
			}
			else
			{
				makeExpStoneRequiredResourceCntLabel.text = _cost.ToString();
			}


			////////크리스탈 필요량
			_heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(_stoneGrade.ToString());
			if(_heroExpStoneTable != null)
			{
				requiredExpStoneNameLabel.text = _heroExpStoneTable.name;

				_currentStoneCnt = Main.instance.myPlayerDataManager.playerData.expStonesData.GetExpStonesCount(_heroExpStoneTable.grade);
				requiredExpStoneTexture.mainTexture = _heroExpStoneTable.thumbnail;
			}

			// Shows owned/required; for example, 2 owned and 5 required gives a red '2/5', while
			// equal counts stay uncolored.
			if(_requiredStoneCnt > _currentStoneCnt)
			{
				requiredExpStoneCntLabel.text = "[FF0000]" + _currentStoneCnt.ToString()
					+ "/" + _requiredStoneCnt.ToString();
			}
			else
			{
				requiredExpStoneCntLabel.text = _currentStoneCnt.ToString()
					+ "/" + _requiredStoneCnt.ToString();
			}


			// The next-level panel reuses the name, thumbnail and background, and differs only in
			// its stat text and its always-visible '+nextUpgradeLevel' badge.
			if(_initArgs.heroEquipmentObject.isWing)
			{
				nextEquipmentBg.spriteName = _initArgs.heroEquipmentObject.wingBgName;
			}
			else
			{
				nextEquipmentBg.spriteName = _initArgs.heroEquipmentObject.heroEquipmentProductTable.equipmentBgName;
			}

			nextEquipmentNameLable.text = _initArgs.heroEquipmentObject.heroEquipmentProductTable.inboxName;
			nextEquipmentTexture.mainTexture = _initArgs.heroEquipmentObject.heroEquipmentProductTable.thumbnail;

			if(_initArgs.heroEquipmentObject.isWing)
			{
				nextEquipmentDamageLabel.text = _initArgs.heroEquipmentObject.nextWingStatText;		
			}
			else
			{			
				if(_initArgs.heroEquipmentObject.heroEquipmentProductTable.isWeapon)
				{//밀리터리인 경우
					nextEquipmentDamageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BgInfoWindow_DamageNormal),_initArgs.heroEquipmentObject.GetNextUpgradeFinalDamage(false) );	
				}
				else
				{//갑옷인경우
					nextEquipmentDamageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BgInfoWindow_HitPoint),_initArgs.heroEquipmentObject.GetNextUpgradeFinalHp(false));
				}				
			}
			nextEquipmentUpgradeLvGo.SetActive(true);
			nextEquipmentUpgradeLvLabel.text = "+"+_initArgs.heroEquipmentObject.nextUpgradeLevel.ToString();
		}

		public override void Close ()
		{
			base.Close ();
		}

		/// <summary>
		/// Back behaves like the close button and leaves crystals and resources untouched.
		/// </summary>
		public override void BackButton ()
		{
			OnClickCloseButton ();
		}

		/// <summary>
		/// Crystals are checked before UseResource, so a short crystal count never spends currency;
		/// when UseResource returns false, the popup stays open and isOnclick stays false.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickOkButton(){
			if(isOnclick)
			{
				return;
			}

			if(_requiredStoneCnt > _currentStoneCnt)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Item_InsufficientCrystal),5f);
				return;
			}

			if(PopupHelper.instance.UseResource(_costType,_cost,OnClickOkButton))
			{
				isOnclick = true;

				Complete();
			}
		}

		void Complete()
		{
			// The crystal deduction is applied to the local playerData and is followed by an
			// action-log request carrying the item, hero and equipment ids.
			Main.instance.myPlayerDataManager.playerData.expStonesData.UseExpStone(_stoneGrade, _requiredStoneCnt);

			NetworkManager.instance.RequestActionLogEquipmentUpgrade(_initArgs.itemId, _initArgs.heroId, _initArgs.heroEquipmentObject.heroEquipmentProductTable.id);

			Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_upgradeEquip",1);

			// Gem spending is reported separately, in addition to the general upgrade tracking on
			// the next call.
			if(_costType == NguiController.CostType.GEM)
			{
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.UPGRADE_EQUIP, _cost, null);
			}

			FiveRocksManager.instance.TrackUpgradeEquip(_heroGrade,_equipType,_itemGrade,_usedResourceType,_usedResourceValue);

			// Dequeue first, then queue the result popup with the same InitArguments; the level
			// increment happens when that result popup closes.
			OnClickCloseButton();
			PopupManager.instance.Enqueue<HeroEquipmentUpgradeResultPopup>(_initArgs, BasePopup.PopupType.NORMAL);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton(){
			PopupManager.instance.Dequeue();
		}
	}
}
