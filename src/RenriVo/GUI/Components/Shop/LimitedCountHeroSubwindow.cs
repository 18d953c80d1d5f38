/*
 * Shows a limited-count hero offer and handles its gem purchase. Init builds a display hero for
 * each product in the event, on the model object and card component at the same index. It then
 * fills the name, grade, stats and skills from the first product and works out how many more the
 * player may buy. PurchaseLimitedHero checks stock, the player's allowance, hero slots and gems
 * before sending the server request. On success, DidPurchaseLimitedHero turns the matching display
 * hero into an owned hero. Init fills heroObjects and remainingCount, which the purchase and
 * tooltip handlers read later.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using Player.Hero;
using Player.Skill;

namespace RenriVo.GUI.Components.Shop
{
	public class LimitedCountHeroSubwindow : MonoBehaviour
	{
		
		#region component
		public UILabel heroName;
		public GameObject[] heroGrade;
		public UILabel limitLabel;
		public UILabel costLabel;
		public LimitedCountHeroComponent[] limitedCountHeroComponents;
		public GameObject[] heroModel;

		// status
		public UILabel hpLabel;
		public UILabel damageLabel;
		public UILabel movementSpeedLabel;
		public UILabel attackTypeLabel;
		public UILabel favoriteTargetLabel;
		public GameObject activeSkillGo;
		public UITexture activeSkillThumb;
		public GameObject passiveSkillGo;
		public UITexture passiveSkillThumb;
		#endregion

		#region field
		/// <summary>
		/// Display heroes keyed by event product id. The skill display and both skill tooltips read
		/// ElementAt(0).
		/// </summary>
		private Dictionary<string, HeroObject> heroObjects;
		private LimitedCountHero _limitedCountEvent;

		/// <summary>
		/// The event limit minus this player's recorded purchase count. PurchaseLimitedHero refuses
		/// when it is zero or below.
		/// </summary>
		private int remainingCount;
		
		/// <summary>
		/// Equipment hp and attack damage totals, which SetStatus shows as red add-ons.
		/// </summary>
		private int hpByItem;
		private int damageByItem;
		#endregion

		#region initialize
		public void Init(LimitedCountHero limitedCountHeroEvent)
		{
			// An event with no products returns at once and leaves the window as it was.
			if(limitedCountHeroEvent.products.Count == 0)
				return;
			// DeleteChildObject runs on every model object before any new hero is created on it.
			for(int i = 0; i < heroModel.Length; ++i)
				heroModel[i].DeleteChildObject();
			_limitedCountEvent = limitedCountHeroEvent;
			List<HeroProductTable> normalProductTableList = new List<HeroProductTable>();
			heroObjects = new Dictionary<string, HeroObject>();
			// create hero status
			for(int i = 0; i < _limitedCountEvent.products.Count; ++i)
			{
				// Each product id maps through its special hero type to that type's level-30
				// product table, which supplies the display stats. Index i lines up this list,
				// heroModel and limitedCountHeroComponents.
				normalProductTableList.Add(HeroTable.instance.GetHeroProductTableFromTypeAndLevel(HeroTable.instance.GetSpecialHeroTypeInfoTable(_limitedCountEvent.products[i]).heroType, 30));
				List<string> equipmentList = HeroTable.instance.GetSpecialHeroTypeInfoTable(_limitedCountEvent.products[i]).heroEquipmentList;
				HeroObject newHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel[i], normalProductTableList[i], normalProductTableList[i].id, true);
				// Item bonuses hold only the first product's totals, which SetStatus appends to
				// the first product's stats.
				if(i == 0)
				{
					damageByItem = 0;
					hpByItem = 0;
				}
				HeroEquipmentObject heroEquipmentObject = null;
				// Each equipment goes into the hero's slot list under its slot type, and the
				// model's part for that slot is changed to match.
				for(int j = 0; j < equipmentList.Count; ++j)
				{
					HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(equipmentList[j]);

					heroEquipmentObject = new HeroEquipmentObject();
					heroEquipmentObject.heroEquipmentProductTable = heroEquipmentProductTable;
					newHeroObject.slotEquipmentList.Add(heroEquipmentProductTable.heroEquipmentResourceTable.slotType, heroEquipmentObject);

					// For the first product, weapons add attack damage and every other equipment
					// adds hp.
					if(i == 0 && heroEquipmentProductTable.isWeapon)
					{
						damageByItem += heroEquipmentProductTable.attackDamage;
					}
					else if(i == 0)
					{
						hpByItem += heroEquipmentProductTable.hp;
					}
					newHeroObject.compHeroObject.ChangeParts(heroEquipmentProductTable.heroEquipmentResourceTable.slotType, newHeroObject.GetEquipmentResourceTableByBodyType(heroEquipmentProductTable));
				}
				// This runs after all parts are changed, so the layer reaches every child present
				// at that point.
				heroModel[i].SetLayerRecursively("2DGUI");
				// Dictionary.Add throws if two products in the event share an id.
				heroObjects.Add(_limitedCountEvent.products[i], newHeroObject);
				limitedCountHeroComponents[i].Init(heroObjects[_limitedCountEvent.products[i]]);
			}

			// set name
			heroName.text = normalProductTableList.ElementAt(0).name;
			
			// set grade
			for(int i = 0; i < heroGrade.Length; ++i)
			{
				// Grade g activates only heroGrade[g - 1]; grade 5, for example, activates
				// heroGrade[4]. A grade of 0, or one above the array length, shows none.
				if(i == normalProductTableList.ElementAt(0).grade - 1)
					heroGrade[i].SetActive(true);
				else
					heroGrade[i].SetActive(false);
			}

			// set status
			SetStatus(normalProductTableList.ElementAt(0).heroType);
			SetSkills(heroObjects.ElementAt(0).Value);

			// remaining count
			if(EventManager.instance.eventHistory.ContainsKey(_limitedCountEvent.id))
			{
				// A limit of 3 with 1 recorded purchase leaves 2. With no history entry the full
				// limit remains.
				remainingCount = _limitedCountEvent.limit - EventManager.instance.eventHistory[_limitedCountEvent.id].count;
			}
			else
			{
				remainingCount = _limitedCountEvent.limit;
			}
			// Shows the smaller of the player's allowance and the event's stock, so an allowance
			// of 2 with a stock of 10 shows 2.
			limitLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_RemainCount), Mathf.Min(remainingCount, _limitedCountEvent.count));

			// cost
			if(_limitedCountEvent.price > Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
			{
				costLabel.text = string.Format("[FF0000]{0}[-]", _limitedCountEvent.price);
			}
			else
			{
				costLabel.text = _limitedCountEvent.price.ToString();
			}
		}

		/// <summary>
		/// Hp and damage are shown as ranges from the level-1 to the level-30 table of the type.
		/// Speed and favorite target come from level 30 only.
		/// </summary>
		private void SetStatus(string heroType)
		{
			HeroProductTable heroStartLevelTable = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(heroType, 1);
			HeroProductTable heroMaxLevelTable = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(heroType, 30);

			// An attack range above 1 counts as ranged, otherwise melee. Any non-zero splash range
			// counts as splash.
			string attackType = heroMaxLevelTable.attackRange > 1f ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfo_AttackType_Range) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfo_AttackType_Melee);
			string damageType = heroMaxLevelTable.splashDamageRange != 0f ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSplash) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSingle);
			attackTypeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_Type), attackType, damageType);
			hpLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_HitPoints), heroStartLevelTable.hp, heroMaxLevelTable.hp);
			damageLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_Attack), heroStartLevelTable.attackDamage, heroMaxLevelTable.attackDamage);
			movementSpeedLabel.text =string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_MovementSpeed), heroMaxLevelTable.movementSpeed);
			favoriteTargetLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_FavoriteTarget), heroMaxLevelTable.localizedFavoriteTarget);

			// Relies on the item totals set earlier in Init. Each add-on is appended only when its
			// total is positive.
			string byItem = string.Empty;
			if(damageByItem > 0)
			{
				byItem = string.Format("[FF0000] +{0}[-]", damageByItem);
				damageLabel.text += byItem;
			}
			if(hpByItem > 0)
			{
				byItem = string.Format("[FF0000] +{0}[-]", hpByItem);
				hpLabel.text += byItem;
			}
		}
		/// <summary>
		/// UpdateSkillInfo runs first so the current skill tables are set. Each skill's object is
		/// hidden when its table is null.
		/// </summary>
		private void SetSkills(HeroObject heroObject)
		{
			heroObject.UpdateSkillInfo();

			if(heroObject.currentHeroActiveSkillTable != null)
			{
				activeSkillGo.SetActive(true);
				activeSkillThumb.mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
			}
			else
			{
				activeSkillGo.SetActive(false);
			}

			if(heroObject.currentHeroPassiveSkillTable != null)
			{
				passiveSkillGo.SetActive(true);
				passiveSkillThumb.mainTexture = heroObject.currentHeroPassiveSkillTable.iconTexture;
			}
			else
			{
				passiveSkillGo.SetActive(false);
			}
		}
		#endregion // intialize

		#region purchase
		/// <summary>
		/// Checks run in this order: event stock, the player's remaining allowance, hero space,
		/// then gems. The first failure shows a message or popup and stops. The server request is
		/// sent only when all checks pass.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void PurchaseLimitedHero()
		{
			if(_limitedCountEvent.count <= 0)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_SoldOut), 5f);
				return;
			}
			if(remainingCount <= 0)
			{
				NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_CanNotPurchase), _limitedCountEvent.limit), 5f);
				return;
			}
			// With no free hero space, a warning is shown once the slot count reaches the
			// configured maximum. Below that, a popup offers one slot and is passed this method as
			// its callback.
			if(Controller.Main.instance.myPlayerDataManager.playerData.heroData.availableSpace <= 0)
			{
				if(Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
				{
					NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5f);
					return;
				}
				else
				{
					NguiController.instance.ShowNotEnoughHeroSlotPopup(1, PurchaseLimitedHero);
					return;
				}
			}
			if(Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < _limitedCountEvent.price)
			{
				PopupHelper.instance.NeedGemPopup();
				return;
			}
			NetworkManager.instance.RequestPurchaseLimitedHero(_limitedCountEvent.id, DidPurchaseLimitedHero);
		}
		/// <summary>
		/// Handles the server reply. On success, hero_uid and special_hero_id pick the display hero
		/// built in Init. That hero is re-initialised with the uid and the type's level-1 product,
		/// keeping its equipment, then added to the player's heroes and flagged limited. The gems
		/// are deducted and the summon result window is pushed. Known error codes get their own
		/// messages, and any other code gets a generic one.
		/// </summary>
		private void DidPurchaseLimitedHero(ServerErrorType errorType, object data)
		{
			switch(errorType)
			{
			case ServerErrorType.Succeed:
				string heroUID = null;
				SpecialHeroTypeInfoTable specialHeroTypeInfoTable = null;
				string heroProductId = null;
				Dictionary<string, object> responseDictionary = data as Dictionary<string, object>;
				if(responseDictionary != null)
				{
					if(responseDictionary.ContainsKey("hero_uid"))
					{
						heroUID = Convert.ToString(responseDictionary["hero_uid"]);
					}
					if(responseDictionary.ContainsKey("special_hero_id"))
					{
						specialHeroTypeInfoTable = HeroTable.instance.GetSpecialHeroTypeInfoTable(Convert.ToString(responseDictionary["special_hero_id"]));
						heroProductId = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(specialHeroTypeInfoTable.heroType, 1).id;
					}
				}
				HeroObject heroObject = null;
				// If the reply has no special_hero_id, a success does nothing further, including
				// the gem deduction.
				if(!string.IsNullOrEmpty(heroProductId))
				{
					// The special type's productId must be one of the event product ids used as
					// keys in Init.
					heroObject = heroObjects[specialHeroTypeInfoTable.productId];
					heroObject.Init(heroUID, Controller.Main.instance.myPlayerDataManager.playerData.heroData,
					                HeroTable.instance.GetHeroProductTableFromId(heroProductId),
					                heroObjects[specialHeroTypeInfoTable.productId].slotEquipmentList, string.Empty);
					
					Controller.Main.instance.myPlayerDataManager.playerData.heroData.AddHero(heroUID, heroObject);
					Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroUID).isLimited = true;
					
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_limitedCountEvent.price);

					HeroSummonResultWindow.InitArguments args;
					args = new HeroSummonResultWindow.InitArguments();
					args.summonedHero = heroObject;
					args.heroSummonType = HeroSummonWindow.SummonType.VOUCHER;
					WindowManager.instance.PushWindow<HeroSummonResultWindow>(args, true);
					this.gameObject.SetActive(false);
				}
				break;
			case ServerErrorType.PurchaseExceededCount:
				// The exceeded-count message is formatted with the event limit.
				NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_PurchaseExceededCount), _limitedCountEvent.limit), 5f);
				break;
			case ServerErrorType.PurchaseNotEnoughProduct:
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_PurchaseNotEnoughProduct), 5f);
				break;
			case ServerErrorType.NotEnoughGem:
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_NotEnoughGem), 5f);
				break;
			default:
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_InvalidGameObject), 5f);
				break;
			}
		}
		#endregion // purchase

		#region tooltip
		private void ShowTooltip(string tooltipText)
		{
			Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.NO_PIVOT);
		}
		/// <summary>
		/// Tooltip with the first hero's passive skill name, level and description. Nothing is
		/// shown when that hero has no passive skill.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void ShowPassiveSkill()
		{
			if(heroObjects.ElementAt(0).Value.currentHeroPassiveSkillTable != null)
			{
				SkillCommonTable skillTable = heroObjects.ElementAt(0).Value.currentHeroPassiveSkillTable;
				ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skillTable.name, skillTable.level, skillTable.desc));
			}
		}
		
		/// <summary>
		/// Refreshes skill info before reading it. Below level 4, the extra line names level + 1
		/// and the hero level taken from changeActiveSkillByHeroLevelList at the current level;
		/// level 2, for example, reads entry 2 for level 3. At level 4 or above, a last-level line
		/// is shown instead.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void ShowActiveSkill()
		{
			heroObjects.ElementAt(0).Value.UpdateSkillInfo();
			if(heroObjects.ElementAt(0).Value.currentHeroActiveSkillTable != null)
			{
				SkillCommonTable skillTable = heroObjects.ElementAt(0).Value.currentHeroActiveSkillTable;
				int nextLevel = 0;
				int nextChangedHeroLevel = 0;
				string nextLevelSkillText = null;
				if(skillTable.level < 4)
				{
					nextLevel = skillTable.level + 1;
					nextChangedHeroLevel = ConfigDataTable.instance.changeActiveSkillByHeroLevelList[skillTable.level];
					nextLevelSkillText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Skill_NextLevel), nextLevel, nextChangedHeroLevel);
				}
				else
				{
					nextLevelSkillText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Skill_LastLevel), skillTable.level);
				}

				ShowTooltip(string.Format("{0} (Lv{1})\n{2}\n{3}", skillTable.name, skillTable.level, skillTable.desc, nextLevelSkillText));
			}
		}
		
		#endregion // tooltip
	}
}
