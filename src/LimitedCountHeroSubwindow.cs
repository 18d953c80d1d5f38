/*
 * Builds a shop subwindow for a limited-count hero offer. For each offered product it spawns a
 * level-30 UI hero model, equips it with that product's equipment list, and hands the hero to the
 * matching LimitedCountHeroComponent, which shows its card background and equipment icons. The
 * first product alone drives the shared name, grade stars, stat labels and skill icons. Init must
 * run before the purchase or tooltip handlers, because they read the hero dictionary, event and
 * remaining count it sets. A purchase passes client-side checks, then a server request whose
 * callback registers the bought hero, deducts gems and opens the summon result window.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Player.Hero;
using RenriVo.Base;

/// <summary>
/// Card for one offered hero: a background chosen by hero grade, up to heroEquipmentGo.Length
/// equipment icons, and tooltip handlers that read the slots chosen in Init.
/// </summary>
public class LimitedCountHeroComponent : MonoBehaviour
{
	public UITexture heroBackground;
	public GameObject[] heroEquipmentGo;
	public UITexture[] heroEquipmentIcon;
	public UISprite[] heroEquipmentBackground;
	private HeroObject _heroObject;
	/// <summary>
	/// Slot types taken in type-info list order 1 to 4, only from lists that are non-empty. Index i
	/// pairs with heroEquipmentGo[i] and with the fixed indexes 0 to 3 used by the Show*Info
	/// handlers.
	/// </summary>
	private List<HeroEquipSlotType> _slotTypeList;
	
	public void Init(HeroObject heroObject)
	{
		_heroObject = heroObject;
		
		string backgroundStr = string.Empty;
		
		// Hero grade 6 maps to the gold card, 5 to silver and 4 to copper; any other grade, for
		// example 3, gets the normal card.
		switch(heroObject.heroProductTable.grade)
		{
		case 6:	backgroundStr = "HeroCard_gold"; break;
		case 5:	backgroundStr = "HeroCard_silver"; break;		
		case 4:	backgroundStr = "HeroCard_copper"; break;		
		default:	backgroundStr = "HeroCard_normal"; break;
		}
		
		heroBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/"+backgroundStr);

		HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroObject.heroProductTable.heroType);
		_slotTypeList = new List<HeroEquipSlotType>();
		
		// Each list adds only the slot type of its first entry, and an empty list is skipped, so
		// later slots shift down: with list2 empty, list3's slot lands at index 1.
		if(heroTypeInfoTable.heroEquipmentList1.Count > 0)
			_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType);
		if(heroTypeInfoTable.heroEquipmentList2.Count > 0)
			_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType);
		if(heroTypeInfoTable.heroEquipmentList3.Count > 0)
			_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType);
		if(heroTypeInfoTable.heroEquipmentList4.Count > 0)
			_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType);
		
		// Widgets past the slot count are hidden. The icon and background arrays are indexed with
		// the same i, so they need an entry for every shown slot.
		for(int i=0; i<heroEquipmentGo.Length; i++)
		{
			if(i < _slotTypeList.Count)
			{
				heroEquipmentGo[i].SetActive(true);
				// Equipment is looked up by slot type, so the hero's slotEquipmentList must
				// already hold an item for each slot; the subwindow fills it before calling Init.
				heroEquipmentIcon[i].mainTexture = heroObject.slotEquipmentList[_slotTypeList.ElementAt(i)].thumbnail;
				
				SetEquipmentBackground(heroEquipmentBackground[i], heroObject.slotEquipmentList[_slotTypeList.ElementAt(i)]);
			}
			else
			{
				heroEquipmentGo[i].SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Equipment grades 1, 2 and 3 map to the Bad, Good and Best ticket sprites; any other grade
	/// gets the common big-base sprite.
	/// </summary>
	private void SetEquipmentBackground(UISprite background, HeroEquipmentProductTable productTable)
	{
		string backgroundSpriteName = string.Empty;
		
		switch(productTable.grade)
		{
		case 1: backgroundSpriteName="TicketBaseBig_Bad"; break;
		case 2: backgroundSpriteName="TicketBaseBig_Good"; break;
		case 3: backgroundSpriteName="TicketBaseBig_Best"; break;
		default: backgroundSpriteName="CommonButton_BigBase_BigStroke2"; break;
		}
		
		background.spriteName = backgroundSpriteName;
	}
	
	private void ShowTooltip(string tooltipText)
	{
		Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.NO_PIVOT);
	}
	
	/// <summary>
	/// The four Show*Info handlers each read a fixed index of _slotTypeList: index 0 shows
	/// attackDamage and indexes 1 to 3 show hp. The name is cut at the first backslash, and the
	/// level text uses the key "Equip_Lv" plus the grade, for example grade 2 gives "Equip_Lv2".
	/// </summary>
	private void ShowWeaponInfo()
	{
		// A null item in that slot ends the handler without showing a tooltip.
		if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(0)] == null)
			return;	

		HeroEquipmentProductTable equipment = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(0)];
			
		string tooltipText = string.Format("{0} ({1})\n{2}", equipment.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv"+equipment.grade.ToString()), 
				(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Damage), equipment.attackDamage)));
			
		ShowTooltip(string.Format("{0}",tooltipText));
	}
	 
	/// <summary>
	/// Same three-line layout as the weapon tooltip, but the third line formats the item's hp with
	/// the hit-point text.
	/// </summary>
	private void ShowFirstArmorInfo()
	{
		if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(1)] == null)
			return;
			
		HeroEquipmentProductTable equipment = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(1)];
	
		ShowTooltip(string.Format("{0} ({1})\n{2}", equipment.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv"+equipment.grade.ToString()), 
			 	(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), equipment.hp))));
	}
	
	private void ShowSecondArmorInfo()
	{
		if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(2)] == null)
			return;
			
		HeroEquipmentProductTable equipment = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(2)];	
	
		ShowTooltip(string.Format("{0} ({1})\n{2}", equipment.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv"+equipment.grade.ToString()), 
			 	(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), equipment.hp))));
	}
	
	private void ShowThirdArmorInfo()
	{
		if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(3)] == null)
			return;
			
		HeroEquipmentProductTable equipment = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(3)];	
	
		ShowTooltip(string.Format("{0} ({1})\n{2}", equipment.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv"+equipment.grade.ToString()), 
			 	(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), equipment.hp))));
	}
}

/// <summary>
/// Preview and purchase window for one limited-count hero event, showing every offered product's
/// model and the first product's details.
/// </summary>
public class LimitedCountHeroSubwindow : MonoBehaviour
{	
	public UILabel heroName;
	public GameObject[] heroGrade;
	public UILabel limitLabel;
	public UILabel costLabel;
	public LimitedCountHeroComponent[] limitedCountHeroComponents;
	public GameObject[] heroModel;
	public UILabel hpLabel;
	public UILabel damageLabel;
	public UILabel movementSpeedLabel;
	public UILabel attackTypeLabel;
	public UILabel favoriteTargetLabel;
	public GameObject activeSkillGo;
	public UITexture activeSkillThumb;
	public GameObject passiveSkillGo;
	public UITexture passiveSkillThumb;
	
	/// <summary>
	/// Keyed by event product id. The tooltip handlers treat ElementAt(0) as the first product, and
	/// the purchase callback finds the bought hero by its product id.
	/// </summary>
	private Dictionary<string, HeroObject> heroObjects;
	private LimitedCountHero _limitedCountEvent;
	/// <summary>
	/// Purchases the player has left: the event limit minus the count in the event history, or the
	/// whole limit when there is no history entry. For example, limit 3 with 1 recorded purchase
	/// gives 2.
	/// </summary>
	private int remainingCount = 0;
	
	/// <summary>
	/// Equipment bonus totals built in Init and appended to the labels by SetStatus.
	/// </summary>
	private int hpByItem = 0;
	private int damageByItem = 0;
	
	public void Init(LimitedCountHero limitedCountHeroEvent)
	{
		// An event with no products leaves the window unchanged, including any old models.
		if(limitedCountHeroEvent.products.Count == 0)
			return;
		
		// Old models are removed first so that reopening does not stack heroes. heroModel and
		// limitedCountHeroComponents need an entry for every product.
		for(int i=0; i<heroModel.Length; i++)
			RenriVoUtility.DeleteChildObject(heroModel[i], false);
			
		_limitedCountEvent = limitedCountHeroEvent;
		
		List<HeroProductTable> heroProductTables = new List<HeroProductTable>();
		heroObjects = new Dictionary<string, HeroObject>();
		
		for(int i=0; i<_limitedCountEvent.products.Count; i++)
		{
			// The preview hero is the level-30 product of the special hero's type, and each
			// product also supplies its own equipment list.
			heroProductTables.Add(HeroTable.instance.GetHeroProductTableFromTypeAndLevel(HeroTable.instance.GetSpecialHeroTypeInfoTable(_limitedCountEvent.products[i]).heroType, 30)); //Lv.30 Hero
			List<string> equipmentList = HeroTable.instance.GetSpecialHeroTypeInfoTable(_limitedCountEvent.products[i]).heroEquipmentList;
			// Spawns the preview model under heroModel[i].
			HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel[i], heroProductTables[i], heroProductTables[i].id, true);
			
			// These totals hold only the first product's equipment bonus, which SetStatus shows
			// together with the first product's stats.
			if(i == 0)
			{
				damageByItem = 0;
				hpByItem = 0;
			}
			
			for(int j=0; j<equipmentList.Count; j++)
			{
				HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(equipmentList[j]);
				// Equipment is stored under its slot type, and the equipment component later reads
				// it from there.
				heroObject.slotEquipmentList.Add(equipmentProductTable.heroEquipmentResourceTable.slotType, equipmentProductTable);
				
				// For the first product, a hand item adds to damage. Every other slot adds to hp.
				if(i == 0 && equipmentProductTable.heroEquipmentResourceTable.slotType == HeroEquipSlotType.HANDITEM)
				{
					damageByItem += equipmentProductTable.attackDamage;
				}
				else if(i == 0)
				{
					hpByItem += equipmentProductTable.hp;
				}
				
				// Swaps the model's visible part for this slot so the preview wears the item.
				heroObject.compHeroObject.ChangeParts(equipmentProductTable.heroEquipmentResourceTable.slotType, equipmentProductTable.heroEquipmentResourceTable);
			}
			
			// Moves the whole spawned model onto the 2DGUI layer.
			RenriVoUtility.SetLayerRecursively(heroModel[i], "2DGUI");
			heroObjects.Add(_limitedCountEvent.products[i], heroObject);
			// Called only after the equipment loop, because the component reads slotEquipmentList.
			limitedCountHeroComponents[i].Init(heroObjects[_limitedCountEvent.products[i]]);
		}
		
		heroName.text = heroProductTables.ElementAt(0).name;
		
		for(int i=0; i<heroGrade.Length; i++)
		{
			// Hero grade g turns on only heroGrade[g-1], for example grade 5 turns on index 4. A
			// grade of 0, or one above the array length, shows no star.
			if(i == (heroProductTables.ElementAt(0).grade-1))
				heroGrade[i].SetActive(true);
			else
				heroGrade[i].SetActive(false);
		}		
		
		// Must run after the product loop, because it reads the item totals built there.
		SetStatus(heroProductTables.ElementAt(0).heroType);
		SetSkills(heroObjects.ElementAt(0).Value);
		
		if(EventManager.instance.eventHistory.ContainsKey(_limitedCountEvent.id) == true)
			remainingCount = _limitedCountEvent.limit - EventManager.instance.eventHistory[_limitedCountEvent.id].count;
		else
			remainingCount = _limitedCountEvent.limit;
			
		// Shows the smaller of the player's remaining purchases and the event stock. For example,
		// 2 remaining with a stock of 1 shows 1.
		limitLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_RemainCount), Mathf.Min(remainingCount, _limitedCountEvent.count));
		
		if(_limitedCountEvent.price > Main.instance.myPlayerDataManager.playerData.basicData.gem)
		{
			// When the price is above the player's gems it is wrapped in red NGUI color markup.
			costLabel.text = string.Format("[FF0000]{0}[-]", _limitedCountEvent.price);
		}
		else
		{
			costLabel.text = _limitedCountEvent.price.ToString();	
		}
	}

	/// <summary>
	/// Reads the level-1 and level-30 rows of the hero type. Hp and damage show both values, while
	/// the other labels use level 30 only. An attackRange above 1 counts as ranged, and a non-zero
	/// splashDamageRange counts as splash.
	/// </summary>
	private void SetStatus(string heroType)
	{
		HeroProductTable heroProductTable = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(heroType, 1);
		HeroProductTable maxlvTable = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(heroType, 30);

		string attackType = maxlvTable.attackRange > 1 ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfo_AttackType_Range) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfo_AttackType_Melee);
		string favoriteTarget = maxlvTable.splashDamageRange != 0 ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSplash) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSingle);
		
		attackTypeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_Type), attackType, favoriteTarget);
		hpLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_HitPoints),
			heroProductTable.hp, maxlvTable.hp);
		damageLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_Attack),
			heroProductTable.attackDamage, maxlvTable.attackDamage);
		movementSpeedLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_MovementSpeed),
			(maxlvTable.movementSpeed));
		favoriteTargetLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_FavoriteTarget),
			(maxlvTable.localizedFavoriteTarget));
		
		string tooltipText = string.Empty;
		
		// Item bonuses are appended in red only when they are positive, so a product without that
		// kind of item adds no suffix.
		if(damageByItem > 0)
		{
			tooltipText = string.Format("[FF0000] +{0}[-]", this.damageByItem);
			damageLabel.text += tooltipText;
		}
		
		if(hpByItem > 0)
		{
			tooltipText = string.Format("[FF0000] +{0}[-]", this.hpByItem);
			hpLabel.text += tooltipText;
		}
	}
	
	/// <summary>
	/// Refreshes the hero's skill info before reading it, and hides each skill icon when the hero
	/// has no skill of that kind.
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
	
	/// <summary>
	/// Checks run in order: event stock, then the personal limit, then free hero space, then gems,
	/// and only when all pass is the request sent. With no free space, a player at the slot maximum
	/// gets a warning; otherwise the slot popup opens with this method as its callback.
	/// </summary>
	private void PurchaseLimitedHero()
	{
		if(_limitedCountEvent.count <= 0)
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_SoldOut), 5f);
		else if(remainingCount <= 0)
			NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_CanNotPurchase), _limitedCountEvent.limit), 5f);
		else if(Main.instance.myPlayerDataManager.playerData.heroData.availableSpace <= 0)
		{
			if(Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5f);
			}
			else
			{
				NguiController.instance.ShowNotEnoughHeroSlotPopup(1, new JWWW.DelegateCallbackNoParam( PurchaseLimitedHero ));
			}
		}
		else if(Main.instance.myPlayerDataManager.playerData.basicData.gem < _limitedCountEvent.price)
		{
			PopupHelper.instance.NeedGemPopup();
		}
		else
		{
			NetworkManager.instance.RequestPurchaseLimitedHero(_limitedCountEvent.id, DidPurchaseLimitedHero); 
		}
	}
	
	/// <summary>
	/// On success the result dictionary's hero_uid and special_hero_id are read. Without
	/// special_hero_id no hero is added and no gems are deducted.
	/// </summary>
	private void DidPurchaseLimitedHero(ServerErrorType errorType, object data)
	{
		switch(errorType)
		{
		case ServerErrorType.Succeed:
			string heroUid = null;
			SpecialHeroTypeInfoTable specialHeroTypeInfoTable = null;
			string heroId = null;
			
			System.Collections.Generic.Dictionary<string, object> resultData = data as System.Collections.Generic.Dictionary<string, object>;
			
			if(resultData != null)
			{
				if(resultData.ContainsKey("hero_uid") == true)
				{
					heroUid = System.Convert.ToString(resultData["hero_uid"]);		
				}
				
				if(resultData.ContainsKey("special_hero_id") == true)
				{
					specialHeroTypeInfoTable = HeroTable.instance.GetSpecialHeroTypeInfoTable(System.Convert.ToString(resultData["special_hero_id"]));
					heroId = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(specialHeroTypeInfoTable.heroType, 1).id;
				}
			}
			
			HeroObject heroObject = null;
			
			if(string.IsNullOrEmpty(heroId) == false)
			{
				// Reuses the preview HeroObject built for that product and reinitializes it as the
				// level-1 product with the new uid and the preview equipment, then adds it to the
				// player's heroes flagged as limited.
				heroObject = heroObjects[specialHeroTypeInfoTable.productId];
				heroObject.Init(heroUid, Main.instance.myPlayerDataManager.playerData.heroData, HeroTable.instance.GetHeroProductTableFromId(heroId),
					heroObjects[specialHeroTypeInfoTable.productId].slotEquipmentList, string.Empty);
				
				Main.instance.myPlayerDataManager.playerData.heroData.AddHero(heroUid, heroObject);
				Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroUid).isLimited = true;
			
				// Gems are deducted locally by the event price only after the server reports
				// success.
				Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_limitedCountEvent.price);
				
				HeroSummonResultWindow.InitArguments initArgs = new HeroSummonResultWindow.InitArguments();
				initArgs.summonedHero = heroObject;
				initArgs.heroSummonType = HeroSummonWindow.SummonType.VOUCHER;
				WindowManager.instance.PushWindow<HeroSummonResultWindow>(initArgs, true);
				
				// Hides this subwindow once the result window has been pushed.
				gameObject.SetActive(false);
			}
			
			break;
		// Each known server error becomes a localized system message shown for 5 seconds, and any
		// other code gets the generic invalid-object message.
		case ServerErrorType.PurchaseExceededCount:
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
	
	private void ShowTooltip(string tooltipText)
	{
		Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.NO_PIVOT);
	}
	
	/// <summary>
	/// Reads the first product's passive skill without refreshing it, so it relies on the
	/// UpdateSkillInfo call made in SetSkills.
	/// </summary>
	private void ShowPassiveSkill()
	{
		if(heroObjects.ElementAt(0).Value.currentHeroPassiveSkillTable != null)
		{
			Player.Skill.SkillCommonTable skillCommonTable = heroObjects.ElementAt(0).Value.currentHeroPassiveSkillTable;
			ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skillCommonTable.name, skillCommonTable.level, skillCommonTable.desc));
		}
	}
	
	private void ShowActiveSkill()
	{
		heroObjects.ElementAt(0).Value.UpdateSkillInfo();
		if(heroObjects.ElementAt(0).Value.currentHeroActiveSkillTable != null)
		{
			Player.Skill.SkillCommonTable skillCommonTable = heroObjects.ElementAt(0).Value.currentHeroActiveSkillTable;
			
			int nextLevel = 0;
			int nextGrade = 0;
			string gradeString = null;
			// Below level 4 the tooltip shows the next level and the config entry at the current
			// level, for example level 2 gives next level 3 and
			// changeActiveSkillByHeroLevelList[2]. Level 4 or higher shows the last-level text.
			if (skillCommonTable.level < 4)
			{
				nextLevel = skillCommonTable.level + 1;
				nextGrade = ConfigDataTable.instance.changeActiveSkillByHeroLevelList[skillCommonTable.level];
				gradeString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Skill_NextLevel), nextLevel, nextGrade);

			} else
			{
				gradeString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Skill_LastLevel), skillCommonTable.level);

			}
			
			ShowTooltip(string.Format("{0} (Lv{1})\n{2}\n{3}", skillCommonTable.name, skillCommonTable.level, skillCommonTable.desc, gradeString));
		}
	}
}
