/*
 * Shows one hero in an equipment management window: a portrait card, the equipped slots with their
 * bonuses, a 3D preview model, a scrollable list of inventory items, shop items or experience
 * stones, and a countdown for any running discount event. Init copies the passed hero into a
 * separate UI model, works out the discount state, and then calls
 * RefreshHeroEquipmentsAndItemList. That call fills the slot panel and builds the list for the
 * current tab. Previews and equips change parts on the UI model. RemovePreviewParts puts the real
 * part back, so it runs before every tab switch. The slot panel caches the equipped objects that
 * the click handlers later pass to the manage popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Manager;
using Beebyte.Obfuscator;
using LocalizationSystem;
using Player.Component.Utilities;
using Player.Hero;
using Player.Inventory;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// The tab type, the cached slot objects and the preview table are shared state. Callers (list
	/// components and popups) are expected to call back through the public methods so that the
	/// panel, the model and the list stay in step.
	/// </summary>
	public class HeroEquipmentManageWindow : BaseWindow
	{
		private const int MAX_COUNT = 3;

		/// <summary>
		/// One row in the item list. Shop rows have a null uid and keep the default
		/// HeroEquipmentObject. Inventory rows carry the owned item's uid and equipment object.
		/// itemId counts up from 1 in list order each time a list is rebuilt.
		/// </summary>
		public class heroEquipmentItemInfo
		{
			public int								itemId;
			public string							productTableId;
			public bool								canEquip;
			public string							uid;
			public bool 							isNew;
			/// <summary>
			/// Starts as a fresh empty object, so shop rows, which never assign it, still hold a
			/// non-null reference.
			/// </summary>
			public HeroEquipmentObject 				heroEquipmentObject 	= new HeroEquipmentObject();

		}
		/// <summary>
		/// Selects which list the shared grid shows. RefreshHeroEquipmentsAndItemList only rebuilds
		/// for INVENTORY and SHOP.
		/// </summary>
		public enum HeroEquipmentManageTabType
		{
			INVENTORY,
			SHOP,
			EXPSTONE
		}
		
		/// <summary>
		/// Read by UpdateListDesc to show or hide the slot purchase button, so each tab handler
		/// sets it before building its list.
		/// </summary>
		public bool						showInventory = true;
		/// <summary>
		/// The hero the window was opened for. Panel text, slot state and popup hero ids are all
		/// read from it.
		/// </summary>
		public HeroObject				orgHeroObject;
		/// <summary>
		/// A separate model made by CreateUIHero under heroModel. Previews and equips change parts
		/// on it, and Close destroys it.
		/// </summary>
		private HeroObject				_UIHeroObject;

		public GameObject				discountEventGo;
		public UILabel					discountEventLabel;
		public UILabel					remainingTimeLabel;

		public UICheckbox				inventoryTab;
		public UICheckbox				equipShopTab;

		public GameObject				heroEquipmentPrefab;
		public GameObject				heroEquipmentShopPrefab;
		public GameObject				heroExpstoneComponentPrefab;

		public Transform				heroModel;

		public UITexture				heroCardImage;
		public UILabel					heroName;
		public HeroGradeComponent		heroGradeComponent;
		public GameObject[]				equippedList;
		
		public UILabel					weaponBonusType;
		public UILabel					weaponBonus;
		public GameObject				weaponUpgradeLevelGo;
		public UILabel					weaponUpgradeLevel;
		public UISprite					weaponDefault;
		
		public UILabel					armorFirstBonusType;
		public UILabel					armorFirstBonus;
		public GameObject				armorFirstUpgradeLevelGo;
		public UILabel					armorFirstUpgradeLevel;
		public UISprite					armorFirstDefault;
		
		public UILabel					armorSecondBonusType;
		public UILabel					armorSecondBonus;
		public GameObject				armorSecondUpgradeLevelGo;
		public UILabel					armorSecondUpgradeLevel;
		public UISprite					armorSecondDefault;
		
		public UILabel					armorThirdBonusType;
		public UILabel					armorThirdBonus;
		public GameObject				armorThirdUpgradeLevelGo;
		public UILabel					armorThirdUpgradeLevel;
		public UISprite					armorThirdDefault;

		public List<UILabel>			armorFourthBonusType;
		public List<UILabel>			armorFourthBonus;
		public GameObject				armorFourthUpgradeLevelGo;
		public UILabel					armorFourthUpgradeLevel;
		public UISprite					armorFourthDefault;

		public UICircularGrid			itemListGrid;

		public UILabel					listDesc;
		public GameObject				slotAddButtonGo;

		public GameObject				termGrowthHeroGo;					// 성장형 영웅 관련 한정판 시간 컴포넌트
		public UILabel					termGrowthHeroRemainingTimeLabel; 	// 성장형 영웅 관련 한정판 시간 컴포넌트

		/// <summary>
		/// At most one of these two drives the countdown in Update. The equipment discount is
		/// checked first and wins when both exist.
		/// </summary>
		private DiscountHeroEquipment	_discountHeroEquipmentEvent;
		private DiscountWingChangeAbility	_discountWingStatChangeEvent;
		/// <summary>
		/// The last remaining time written to the label, so the label is only rebuilt when the
		/// value changes.
		/// </summary>
		private long					_oldDiscountRemainingTime = 0;

		/// <summary>
		/// After CreateEquipmentItemList runs, this is the inventory's own equipment list, not a
		/// copy, so sorting it reorders the inventory data too.
		/// </summary>
		private List<InventoryItem>		_itemList = new List<InventoryItem>();
		/// <summary>
		/// Backing data for the circular grid in both the inventory and shop tabs. Grid rows are
		/// recycled by index into this list.
		/// </summary>
		private List<heroEquipmentItemInfo>	_heroEquipmentItemList = new List<heroEquipmentItemInfo>();
		private List<HeroExpStoneTable>		_heroExpStoneList = new List<HeroExpStoneTable>();
		
		private HeroEquipmentManageTabType heroEquipmentManageTabType;

		/// <summary>
		/// The equipment currently previewed on the UI model, or null when the model shows only
		/// what is really equipped. It lets a repeated preview be skipped and lets
		/// RemovePreviewParts find the slot to restore.
		/// </summary>
		private HeroEquipmentProductTable _curEquipmentProductTable = null;

		/// <summary>
		/// Filled by SetEquippedList and left null for empty or locked slots. The Show*Info
		/// handlers do nothing while their object is null.
		/// </summary>
		private HeroEquipmentObject _weaponObject = null;
		private HeroEquipmentObject _firstArmorObject = null;
		private HeroEquipmentObject _secondArmorObject = null;
		private HeroEquipmentObject _thirdArmorObject = null;
		private HeroEquipmentObject _fourthWingObject = null;

		private List<HeroEquipSlotType> _equippedSlotType = new List<HeroEquipSlotType>(4);

		public HeroObject UIHeroObject
		{
			get
			{
				return _UIHeroObject;
			}
		}

		/// <summary>
		/// Any argument that is not a HeroObject returns right after base.Init, and the window
		/// keeps whatever state it had before.
		/// </summary>
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);

			if (!(windowInitArg is HeroObject)) {
				return;
			}

			// Clears any preview left from an earlier opening, so the first preview is never
			// skipped as a repeat.
			_curEquipmentProductTable = null;
			
			showInventory = true;
			inventoryTab.isChecked = true;
			equipShopTab.isChecked = false;

			HeroObject		heroObj = windowInitArg as HeroObject;
			orgHeroObject = heroObj;

			// 현재 이벤트 상태 체크
			EventManager.appliedEventInfo appliedEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, false, null);

			// The banner is shown only when an applied event id exists and the hero event map
			// holds it. In that case, activeSelf is then used as the flag for whether a discount
			// was found.
			discountEventGo.SetActive(appliedEventInfo.eventId != null && EventManager.instance.heroEvent.ContainsKey(appliedEventInfo.eventId));
			if (discountEventGo.activeSelf)
			{
				_discountHeroEquipmentEvent = EventManager.instance.heroEvent[appliedEventInfo.eventId] as DiscountHeroEquipment;
				
				string itemText = string.Empty;
				// Chooses the item word for the banner. A weapon discount with an armor discount
				// gives the general equipment text, and a weapon discount alone gives the weapon
				// text. A weapon value of 0 or less gives the armor text, whatever the armor value
				// is.
				if (_discountHeroEquipmentEvent.hero_weapon > 0)
				{
					if (_discountHeroEquipmentEvent.hero_armor > 0)
						itemText = LocalizationTable.instance.GetString(LocalizationType.HeroInfoWindow_EquipmentText);
					else
						itemText = LocalizationTable.instance.GetString(LocalizationType.PlaceHeroWindow_WeaponText);
				}
				else
				{
					itemText = LocalizationTable.instance.GetString(LocalizationType.PlaceHeroWindow_ArmorText);
				}
				
				discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroEquipmentManageWindow_DiscountEvent), itemText);
			}
			else
			{
                _discountHeroEquipmentEvent = null;
            }
			// The wing stat change discount is looked up only when no equipment discount applies.
			// Its banner uses the change ability title in place of an item word.
			if (_discountHeroEquipmentEvent == null) {
				appliedEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_ITEMSTATCHANGE, false, null);
				discountEventGo.SetActive(appliedEventInfo.eventId != null && EventManager.instance.heroEvent.ContainsKey(appliedEventInfo.eventId));
				if (discountEventGo.activeSelf) {
					_discountWingStatChangeEvent = EventManager.instance.heroEvent [appliedEventInfo.eventId] as DiscountWingChangeAbility;
					discountEventLabel.text = string.Format (LocalizationTable.instance.GetString (LocalizationType.HeroEquipmentManageWindow_DiscountEvent), LocalizationTable.instance.GetString (LocalizationType.ChangeAbility_Titie));
				} else {
					_discountWingStatChangeEvent = null;
				}
			}

			// 성장형 영웅일 경우 해당 내용을 표시해준다.
			if( orgHeroObject.termHeroType == TermHeroType.TERM_GROWTH )
			{	
				termGrowthHeroGo.SetActive( true );
			}
			else
			{
				termGrowthHeroGo.SetActive( false );
			}

			// CreateUIHero is given the hero's product table and id. The transcend effect is then
			// set up on the new model when the model was created.
			if (orgHeroObject != null) {
				_UIHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, orgHeroObject.heroProductTable, orgHeroObject.id, true);

				if (_UIHeroObject != null) {
					_UIHeroObject.InitTranscendEffect(true);
				}
			}

			// Every opening starts on the inventory tab, matching the checkbox states set above,
			// and builds the panel and the inventory list in one pass.
			heroEquipmentManageTabType = HeroEquipmentManageTabType.INVENTORY;
			RefreshHeroEquipmentsAndItemList();
		}
	
		/// <summary>
		/// The UI model is destroyed after base.Close, so it does not outlive the window.
		/// </summary>
		public override void Close ()
		{
			base.Close ();
			DestroyUIHero();
		}

		/// <summary>
		/// Destroys the model's GameObject and drops the reference. Methods that touch
		/// _UIHeroObject afterwards see null.
		/// </summary>
		public void DestroyUIHero()
		{
			_UIHeroObject.DestroyHeroGo();
			_UIHeroObject = null;
		}

		/// <summary>
		/// Runs every frame. It counts down whichever discount event was found in Init, and for a
		/// limited-term growth hero it rewrites the time label from freshly loaded hero data.
		/// </summary>
		protected override void Update ()
		{
			// 할인컨텐츠를 보여줌.
			if (_discountHeroEquipmentEvent != null)
			{
				// Once the banner is hidden at expiry this check fails, so an expired event costs
				// nothing on later frames.
				if (discountEventGo.activeSelf)
				{
					long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountHeroEquipmentEvent.endTime);
					if (remainTime > 0)
					{
						// The remaining time is compared against the cached value, so the
						// localized string is formatted only when the value changes, not on every
						// frame.
						if (_oldDiscountRemainingTime != remainTime)
						{
							_oldDiscountRemainingTime = remainTime;
							remainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString (_oldDiscountRemainingTime));
						}					
					}
					else
					{
						// At zero or below the banner is hidden for the rest of this opening. Init
						// is the only place that shows it again.
						discountEventGo.SetActive(false);
					}
				}
			}
			else if (_discountWingStatChangeEvent != null)
			{
				if (discountEventGo.activeSelf)
				{
					long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountWingStatChangeEvent.endTime);
					if (remainTime > 0)
					{
						if (_oldDiscountRemainingTime != remainTime)
						{
							_oldDiscountRemainingTime = remainTime;
							remainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString (_oldDiscountRemainingTime));
						}					
					}
					else
					{
						discountEventGo.SetActive(false);
					}
				}
			}

			// The hero is looked up again by the UI model's id on each frame, so a term end time
			// changed in the stored data shows up here. A zero or negative remaining time prints 0
			// instead of a time string.
			if( orgHeroObject != null )
			{
				HeroObject heroObj = orgHeroObject.heroData.GetHeroObjectByHeroID( _UIHeroObject.id );
				if( heroObj != null && heroObj.isOnlyTermGrowthHeroType )
				{
					long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(heroObj.term_end_ts);
					if (remainTime > 0)
					{
						termGrowthHeroRemainingTimeLabel.text = string.Format( LocalizationTable.instance.GetString( LocalizationType.DeployHeroWindow_CheckTime ), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString (Math.Max(0, remainTime)));
					}
					else
					{
						termGrowthHeroRemainingTimeLabel.text = string.Format( LocalizationTable.instance.GetString( LocalizationType.DeployHeroWindow_CheckTime ), 0 );
					}
				}
			}
		}
				
		/// <summary>
		/// Fills the left panel. RefreshHeroEquipmentsAndItemList calls it, so it runs after every
		/// equip, unequip or upgrade.
		/// </summary>
		private void InitPreviewPanel()
		{
			SetHeroInfo();

			// equipment
			SetEquippedList();
		}
		                          
		/// <summary>
		/// Sets the name and grade widget and picks the card frame texture from the grade.
		/// </summary>
		private void SetHeroInfo()
		{
			heroName.text = orgHeroObject.heroName;
			heroGradeComponent.Init(orgHeroObject.heroProductTable, true);
			
			// LEGEND and MYTHOLODY share the gold card, ELITE uses silver and NORMAL2 uses copper.
			// Any other grade value falls to the normal card.
			switch (orgHeroObject.heroProductTable.grade)
			{
			case (int)HeroGrade.LEGEND:
			case (int)HeroGrade.MYTHOLODY:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
				break;
			case (int)HeroGrade.ELITE:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
				break;
			case (int)HeroGrade.NORMAL2:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
				break;
			default:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
				break;
			}
		}

		/// <summary>
		/// Redraws the five slot widgets from orgHeroObject.slotEquipmentList and caches the
		/// equipped objects that the popup handlers use. Each slot is unlocked by hero grade:
		/// weapon from 2, first armor from 3, second from 5 and third from 6, while the wing slot
		/// is always shown. For example, a grade 4 hero shows the weapon and first armor slots and
		/// the default sprites on the other two armor slots.
		/// </summary>
		public void SetEquippedList()
		{
			// The cache is cleared first, so a slot that is now empty or locked cannot keep an
			// object from the previous redraw.
			_weaponObject = null;
			_firstArmorObject = null;
			_secondArmorObject = null;
			_thirdArmorObject = null;
			_fourthWingObject = null;

			weaponBonus.text = armorFirstBonus.text = armorSecondBonus.text = armorThirdBonus.text = string.Empty;

			// The hero type table is indexed directly, with no ContainsKey check, unlike the list
			// builders.
			HeroTypeInfoTable heroTypeTable = HeroTable.instance.heroTypeInfoTables[orgHeroObject.heroProductTable.heroType];

			// A locked slot is hidden and its default sprite is shown in its place. Bonus and
			// upgrade widgets start hidden and are only turned on when an item is found.
			equippedList[0].SetActive(orgHeroObject.heroProductTable.grade >= 2);
			weaponBonusType.gameObject.SetActive(false);
			weaponDefault.gameObject.SetActive(!equippedList[0].activeSelf);
			weaponUpgradeLevelGo.SetActive(false);
			if (equippedList[0].activeSelf)
			{
				if (heroTypeTable.heroEquipmentList1[0] == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList1[0]) == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList1[0]).heroEquipmentResourceTable == null)
					return;

				// The slot type comes from the first product in the type's first equipment list,
				// so every product in that list is taken to share this slot.
				HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;
				// A missing key or a key that is present with a null value shows the empty-slot
				// placeholder.
				if (orgHeroObject.slotEquipmentList.ContainsKey(slotType))
				{
					_weaponObject = orgHeroObject.slotEquipmentList[slotType];
					if (_weaponObject != null)
					{
						equippedList[0].GetComponentInChildren<UITexture>().mainTexture = _weaponObject.heroEquipmentProductTable.thumbnail;
						equippedList[0].GetComponentInChildren<UISprite>().spriteName = _weaponObject.heroEquipmentProductTable.equipmentBgName;

						weaponBonusType.gameObject.SetActive(true);
						weaponBonus.text = string.Format("+{0}", _weaponObject.GetFinalDamage());

						// The upgrade badge only appears for levels above 0. A level 0 item leaves
						// the badge hidden, as set above.
						if (_weaponObject.upgradeLevel > 0)
						{
							weaponUpgradeLevel.text = "+" + _weaponObject.upgradeLevel.ToString();
							weaponUpgradeLevelGo.SetActive(true);
						}
					}
				}
				// An unlocked slot with nothing in it shows a part icon built from the lowercased
				// slot type name, on the plain stroke background.
				if (_weaponObject == null)
				{
					equippedList[0].GetComponentInChildren<UITexture>().mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
					equippedList[0].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
				}
			}

			equippedList[1].SetActive(orgHeroObject.heroProductTable.grade >= 3);
			armorFirstBonusType.gameObject.SetActive(false);
			armorFirstDefault.gameObject.SetActive(!equippedList[1].activeSelf);
			armorFirstUpgradeLevelGo.SetActive(false);
			if (equippedList[1].activeSelf)
			{
				if (heroTypeTable.heroEquipmentList2[0] == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList2[0]) == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList2[0]).heroEquipmentResourceTable == null)
					return;
                
				HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;
				if (orgHeroObject.slotEquipmentList.ContainsKey(slotType))
				{
					_firstArmorObject = orgHeroObject.slotEquipmentList[slotType];
					if (_firstArmorObject != null)
					{
						equippedList[1].GetComponentInChildren<UITexture>().mainTexture = _firstArmorObject.heroEquipmentProductTable.thumbnail;
						equippedList[1].GetComponentInChildren<UISprite>().spriteName = _firstArmorObject.heroEquipmentProductTable.equipmentBgName;

						armorFirstBonusType.gameObject.SetActive(true);
						armorFirstBonus.text = string.Format("+{0}", _firstArmorObject.GetFinalHp().ToString());

						if (_firstArmorObject.upgradeLevel > 0)
						{
							armorFirstUpgradeLevel.text = "+" + _firstArmorObject.upgradeLevel.ToString();
							armorFirstUpgradeLevelGo.SetActive(true);
						}
					}
				}
				if (_firstArmorObject == null)
				{
					equippedList[1].GetComponentInChildren<UITexture>().mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
					equippedList[1].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
				}
			}

			equippedList[2].SetActive(orgHeroObject.heroProductTable.grade >= 5);
			armorSecondBonusType.gameObject.SetActive(false);
			armorSecondDefault.gameObject.SetActive(!equippedList[2].activeSelf);
			armorSecondUpgradeLevelGo.SetActive(false);
			if (equippedList[2].activeSelf)
			{
				if (heroTypeTable.heroEquipmentList3[0] == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList3[0]) == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList3[0]).heroEquipmentResourceTable == null)
					return;
                
				HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;
				if (orgHeroObject.slotEquipmentList.ContainsKey(slotType))
				{
					_secondArmorObject = orgHeroObject.slotEquipmentList[slotType];
					if (_secondArmorObject != null)
					{
						equippedList[2].GetComponentInChildren<UITexture>().mainTexture = _secondArmorObject.heroEquipmentProductTable.thumbnail;
						equippedList[2].GetComponentInChildren<UISprite>().spriteName = _secondArmorObject.heroEquipmentProductTable.equipmentBgName;

						armorSecondBonusType.gameObject.SetActive(true);
						armorSecondBonus.text = string.Format("+{0}", _secondArmorObject.GetFinalHp().ToString());

						if (_secondArmorObject.upgradeLevel > 0)
						{
							armorSecondUpgradeLevel.text = "+" + _secondArmorObject.upgradeLevel.ToString();
							armorSecondUpgradeLevelGo.SetActive(true);
						}
					}
				}
				if (_secondArmorObject == null)
				{
					equippedList[2].GetComponentInChildren<UITexture>().mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
					equippedList[2].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
				}
			}

			equippedList[3].SetActive(orgHeroObject.heroProductTable.grade >= 6);
			armorThirdBonusType.gameObject.SetActive(false);
			armorThirdDefault.gameObject.SetActive(!equippedList[3].activeSelf);
			armorThirdUpgradeLevelGo.SetActive(false);
			if (equippedList[3].activeSelf)
			{
				if (heroTypeTable.heroEquipmentList4[0] == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList4[0]) == null ||
				   HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList4[0]).heroEquipmentResourceTable == null)
					return;
                
				HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;
				if (orgHeroObject.slotEquipmentList.ContainsKey(slotType))
				{
					_thirdArmorObject = orgHeroObject.slotEquipmentList[slotType];
					if (_thirdArmorObject != null)
					{
						equippedList[3].GetComponentInChildren<UITexture>().mainTexture = _thirdArmorObject.heroEquipmentProductTable.thumbnail;
						equippedList[3].GetComponentInChildren<UISprite>().spriteName = _thirdArmorObject.heroEquipmentProductTable.equipmentBgName;

						armorThirdBonusType.gameObject.SetActive(true);
						armorThirdBonus.text = string.Format("+{0}", _thirdArmorObject.GetFinalHp().ToString());

						if (_thirdArmorObject.upgradeLevel > 0)
						{
							armorThirdUpgradeLevel.text = "+" + _thirdArmorObject.upgradeLevel.ToString();
							armorThirdUpgradeLevelGo.SetActive(true);
						}
					}
				}
				if (_thirdArmorObject == null)
				{
					equippedList[3].GetComponentInChildren<UITexture>().mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
					equippedList[3].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
				}
			}

			// The wing slot has no grade gate and always reads the BACK2 key directly, so it is
			// handled apart from the four table-driven slots.
			equippedList[4].SetActive(true);
			armorFourthDefault.gameObject.SetActive(false);

			// All wing stat label pairs are hidden first. Only as many pairs as the wing has stat
			// entries are turned back on below.
			for( int i = 0; i < armorFourthBonusType.Count; ++i )
			{
				armorFourthBonusType[i].gameObject.SetActive(false);
				armorFourthBonus[i].gameObject.SetActive(false);
			}
                
			bool isWing = false;
			if (orgHeroObject.slotEquipmentList.ContainsKey(HeroEquipSlotType.BACK2))
			{
				_fourthWingObject = orgHeroObject.slotEquipmentList[HeroEquipSlotType.BACK2];
				if (_fourthWingObject != null)
				{
					equippedList[4].GetComponentInChildren<UITexture>().mainTexture = _fourthWingObject.heroEquipmentProductTable.thumbnail;
					equippedList[4].GetComponentInChildren<UISprite>().spriteName = _fourthWingObject.wingBgName;

					int index = 0;
					// Each stat entry fills the next label pair in dictionary order, so the two
					// label lists need at least as many entries as wingStatTextDic. For example, a
					// wing with two stats fills pairs 0 and 1 and leaves the rest hidden.
					foreach( KeyValuePair<string, string> kp in _fourthWingObject.wingStatTextDic )
					{
						armorFourthBonusType[index].gameObject.SetActive(true);
						armorFourthBonusType[index].text = kp.Key.ToString();

						armorFourthBonus[index].gameObject.SetActive(true);
						armorFourthBonus[index].text = kp.Value.ToString();
						index += 1;
					}

					if (_fourthWingObject.upgradeLevel > 0)
					{
						armorFourthUpgradeLevel.text = "+" + _fourthWingObject.upgradeLevel.ToString();
						armorFourthUpgradeLevelGo.SetActive(true);
					}
					else
						armorFourthUpgradeLevelGo.SetActive(false);

					isWing = true;
				}
			}

			// Without a wing, the slot shows the back part icon and the badge is hidden. The stat
			// labels stay hidden from the loop above.
			if (!isWing)
			{
				equippedList[4].GetComponentInChildren<UITexture>().mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_back");
				equippedList[4].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
				armorFourthUpgradeLevelGo.SetActive(false);
			}
		}

		/// <summary>
		/// Shows a product on the UI model only. The hero data is not changed. A second call with
		/// the same table returns at once, and any other table first restores the part replaced by
		/// the earlier preview.
		/// </summary>
		public void PriviewHeroEquipment(HeroEquipmentProductTable equipmentProductTable)
		{
			if (_UIHeroObject != null)
			{
				if (_curEquipmentProductTable == equipmentProductTable)
					return;

				// Restores the earlier preview's slot before the new part goes on. If the two
				// previews use different slots, the first slot would otherwise keep showing an
				// item the hero does not own.
				RemovePreviewParts();

				_curEquipmentProductTable = equipmentProductTable;
                
				HeroEquipSlotType slotType = _curEquipmentProductTable.heroEquipmentResourceTable.slotType;
				_UIHeroObject.compHeroObject.ChangeParts(slotType, _UIHeroObject.GetEquipmentResourceTableByBodyType(_curEquipmentProductTable));
				RenriVoUtility.SetLayerRecursively(_UIHeroObject.compHeroObject.gameObject, "2DGUI");

				// 날개가 아닐 경우에만 색상 애니메이션 적용
				if (slotType != HeroEquipSlotType.BACK2)
				{
					// Gets the animator of the part just attached to this slot and makes its color
					// pulse from 0.5 to 1.0 over 0.7 seconds, looping 3 times, to mark it as a
					// preview.
					MaterialColorAnimator animator = _UIHeroObject.compHeroObject.goEquipList[slotType].colorAnimator;
					if (animator != null)
					{
						animator.from = 0.5f;
						animator.to = 1.0f;
						animator.time = 0.7f;
						animator.loopCount = 3;
						animator.enabled = true;
					}
				}
			}
		}

		/// <summary>
		/// Writes the equipment into the stored hero's slot and swaps the part on both the stored
		/// hero's model (when it has one) and the UI model. Both lookups use the UI model's id, so
		/// they return the same stored hero.
		/// </summary>
		public void EquipHeroEquipment(HeroEquipSlotType slotType, HeroEquipmentObject heroEquipmentObject)
		{
			if (_UIHeroObject != null)
			{
				HeroObject heroObj = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID( _UIHeroObject.id );
				if( heroObj != null )
				{
					heroObj.EquipmentSlot(slotType, heroEquipmentObject);
				}

				// orig
				HeroObject orig_heroObj = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID( _UIHeroObject.id );
				// The body-type resource is resolved once from the UI copy, which has the stored
				// hero's body, and used for both models.
				HeroEquipmentResourceTable equipmentResourceTable = _UIHeroObject.GetEquipmentResourceTableByBodyType(heroEquipmentObject.heroEquipmentProductTable);
				// The stored hero's model may not exist while the window is open, and then only
				// the data and the UI model change.
				if( orig_heroObj != null && orig_heroObj.compHeroObject != null )
				{
					orig_heroObj.compHeroObject.ChangeParts(slotType, equipmentResourceTable);
				}
				// ui
				_UIHeroObject.compHeroObject.ChangeParts(slotType, equipmentResourceTable);

				// Puts the UI model and any newly attached part back on the "2DGUI" layer after
				// ChangeParts. Every part swap in this class is followed by this call.
				RenriVoUtility.SetLayerRecursively(_UIHeroObject.compHeroObject.gameObject, "2DGUI");
			}
		}

		/// <summary>
		/// Sets the text under the list and moves the slot purchase button along x by half of the
		/// label's scaled width. For example, with x at -50, scale.x 24 and relativeSize.x 10, the
		/// button moves to -50 + 240/2 = 70.
		/// </summary>
		private void UpdateListDesc(string text)
		{
			listDesc.text = text;

			// 슬롯추가 버튼 위치 조정
			float xPos = listDesc.transform.localPosition.x + listDesc.transform.localScale.x * listDesc.relativeSize.x / 2f;
			// Only x moves. The button keeps its own y and z and is shown only while showInventory
			// is true.
			slotAddButtonGo.transform.localPosition = new Vector3(xPos, slotAddButtonGo.transform.localPosition.y, slotAddButtonGo.transform.localPosition.z);
			slotAddButtonGo.SetActive(showInventory);
		}

		/// <summary>
		/// Fills the grid with every experience stone table. Unlike the equipment lists, it creates
		/// one component per stone up front instead of limiting the first batch to the panel size.
		/// </summary>
		public void CreateExpStoneList()
		{
			// reset
			_heroExpStoneList.Clear();
			RenriVoUtility.DeleteChildObject(itemListGrid.gameObject);

			// Looks up ids "N" down to "1", where N is the table count, so the stones are expected
			// to be keyed by consecutive numbers. The highest id comes first: with 3 tables the
			// order is "3", "2", "1".
			for (int i = HeroTable.instance.heroExpStoneTables.Count; i > 0 ; --i)
			{
				HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(i.ToString());

				_heroExpStoneList.Add(heroExpStoneTable);
				CreateHeroExpstoneComponent(heroExpStoneTable);
			}

			// The handler is swapped before arranging, so recycled rows are filled from the stone
			// list and not from the equipment list.
			itemListGrid.onItemChangeHandler = OnExpStoneItemChangeHandler;
			itemListGrid.ArrangeChildObjects();
			UpdateListDesc(string.Empty);
		}

		/// <summary>
		/// Called by the grid when it reuses a row. It returns false for an index outside the list,
		/// so the grid knows there is no data there.
		/// </summary>
		private bool OnExpStoneItemChangeHandler(GameObject obj, int index)
		{
			if (index >= 0 && index < _heroExpStoneList.Count)
			{
				obj.GetComponent<HeroExpStoneComponent>().Init(_heroExpStoneList[index]);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Lists every product in the hero type's four equipment lists as a purchasable row. If the
		/// hero type has no table entry, the list stays empty and the description is left as it
		/// was.
		/// </summary>
		public void CreateEquipmentShopList()
		{
			_heroEquipmentItemList.Clear();
			RenriVoUtility.DeleteChildObject(itemListGrid.gameObject);

			string heroType = orgHeroObject.heroProductTable.heroType;
			string[] newEquipments = new string[0];
			if (PlayerPrefs.HasKey("NewEquipment"))
			{
				// Reading the new equipment key also deletes it. The ids are consumed here even
				// though shop rows always get isNew false.
				newEquipments = PlayerPrefs.GetString("NewEquipment").Split(","[0]);
				PlayerPrefs.DeleteKey("NewEquipment");
			}

			if (HeroTable.instance.heroTypeInfoTables.ContainsKey(heroType))
			{
				HeroTypeInfoTable heroTypeTable = HeroTable.instance.heroTypeInfoTables[heroType];

				// The ids run on across all four lists, so they are unique in the shop list. For
				// example, lists with 2, 3, 1 and 1 products give ids 1 to 7 in that order.
				int id = 0;
				heroEquipmentItemInfo heroEquipItemInfo = null;
				for (int i = 0; i < heroTypeTable.heroEquipmentList1.Count; i++)
				{
					heroEquipItemInfo = new heroEquipmentItemInfo();
					heroEquipItemInfo.productTableId = heroTypeTable.heroEquipmentList1[i];
					heroEquipItemInfo.canEquip = true;
					heroEquipItemInfo.uid = null;
					heroEquipItemInfo.isNew = false;
					heroEquipItemInfo.itemId = ++id;

					_heroEquipmentItemList.Add(heroEquipItemInfo);
				}
				
				for (int i = 0; i < heroTypeTable.heroEquipmentList2.Count; i++)
				{
					heroEquipItemInfo = new heroEquipmentItemInfo();
					heroEquipItemInfo.productTableId = heroTypeTable.heroEquipmentList2[i];
					heroEquipItemInfo.canEquip = true;
					heroEquipItemInfo.uid = null;
					heroEquipItemInfo.isNew = false;
					heroEquipItemInfo.itemId = ++id;

					_heroEquipmentItemList.Add(heroEquipItemInfo);
				}
				
				for (int i = 0; i < heroTypeTable.heroEquipmentList3.Count; i++)
				{
					heroEquipItemInfo = new heroEquipmentItemInfo();
					heroEquipItemInfo.productTableId = heroTypeTable.heroEquipmentList3[i];
					heroEquipItemInfo.canEquip = true;
					heroEquipItemInfo.uid = null;
					heroEquipItemInfo.isNew = false;
					heroEquipItemInfo.itemId = ++id;

					_heroEquipmentItemList.Add(heroEquipItemInfo);
				}
				
				for (int i = 0; i < heroTypeTable.heroEquipmentList4.Count; i++)
				{
					heroEquipItemInfo = new heroEquipmentItemInfo();
					heroEquipItemInfo.productTableId = heroTypeTable.heroEquipmentList4[i];
					heroEquipItemInfo.canEquip = true;
					heroEquipItemInfo.uid = null;
					heroEquipItemInfo.isNew = false;
					heroEquipItemInfo.itemId = ++id;

					_heroEquipmentItemList.Add(heroEquipItemInfo);
				}

				// The shop text uses the UI model's hero name, so it needs the model created in
				// Init.
				UpdateListDesc(string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_ShopDesc), _UIHeroObject.heroName));
			}

			// Initial Item Creation
			int initialCount = Mathf.Min(_heroEquipmentItemList.Count, itemListGrid.GetMaxObjectCountIndPanel());
			// Only enough components to fill the panel are created (the smaller of the row count
			// and GetMaxObjectCountIndPanel). The grid fills the others through
			// OnItemChangeHandler as it scrolls.
			for (int i = 0; i < initialCount; ++i)
			{
				InstantiateEquipShopComponent(_heroEquipmentItemList[i]);
			}

			itemListGrid.onItemChangeHandler = OnItemChangeHandler;
			itemListGrid.ArrangeChildObjects();
		}

		/// <summary>
		/// Builds the inventory list: it sorts all owned equipment, puts the items this hero can
		/// equip first, then adds every other item with canEquip false, and flags items whose
		/// product id is in the saved new-item list.
		/// </summary>
		public void CreateEquipmentItemList()
		{
			_heroEquipmentItemList.Clear();
			RenriVoUtility.DeleteChildObject(itemListGrid.gameObject);

			string heroType = orgHeroObject.heroProductTable.heroType;
			string[] newEquipments = new string[0];
			if (PlayerPrefs.HasKey("NewEquipment"))
			{
				// The comma-separated id list is removed once read, so the new flags appear only
				// on the first build after the key was saved.
				newEquipments = PlayerPrefs.GetString("NewEquipment").Split(","[0]);
				PlayerPrefs.DeleteKey("NewEquipment");
			}
			
			if (HeroTable.instance.heroTypeInfoTables.ContainsKey(heroType))
			{
				// _itemList now refers to the inventory's list, so the Sort below also reorders
				// inventoryData.equipments.
				_itemList = Main.instance.myPlayerDataManager.playerData.inventoryData.equipments;
				// Wings sort after everything else. Two wings of the same itemGrade sort by
				// upgradeLevel, then wingDamage, then wingHp, then wingSpeed, all high to low. All
				// other pairs, including wings of different itemGrade, sort by heroGrade,
				// heroType, itemGrade, type and upgradeLevel, high to low. For example, non-wing
				// items of heroGrade 5 and 3 put the grade 5 item first.
				_itemList.Sort ((InventoryItem cmp1, InventoryItem cmp2) => {
					if (HeroWing.IsWing (cmp1) && !HeroWing.IsWing (cmp2))
						return 1;
					else if (!HeroWing.IsWing (cmp1) && HeroWing.IsWing (cmp2))
						return -1;
					else if (HeroWing.IsWing (cmp1) && HeroWing.IsWing (cmp2) && cmp2.itemGrade == cmp1.itemGrade) {
						if (cmp2.heroEquipmentObject.upgradeLevel == cmp1.heroEquipmentObject.upgradeLevel) {
							if (cmp2.heroEquipmentObject.wingDamage == cmp1.heroEquipmentObject.wingDamage) {
								if (cmp2.heroEquipmentObject.wingHp == cmp1.heroEquipmentObject.wingHp)
									return cmp2.heroEquipmentObject.wingSpeed.CompareTo (cmp1.heroEquipmentObject.wingSpeed);
								else
									return cmp2.heroEquipmentObject.wingHp.CompareTo (cmp1.heroEquipmentObject.wingHp);
							} else {
								return cmp2.heroEquipmentObject.wingDamage.CompareTo (cmp1.heroEquipmentObject.wingDamage);
							}
						} else {
								return cmp2.heroEquipmentObject.upgradeLevel.CompareTo (cmp1.heroEquipmentObject.upgradeLevel);
						}
					} else {
							if (cmp2.heroGrade == cmp1.heroGrade) {
								if (cmp2.heroType == cmp1.heroType) {
									if (cmp2.itemGrade == cmp1.itemGrade) {
										if (cmp2.type == cmp1.type) {
											return cmp2.heroEquipmentObject.upgradeLevel.CompareTo (cmp1.heroEquipmentObject.upgradeLevel);
										} else {
											return cmp2.type.CompareTo (cmp1.type);
										}
									} else {
										return cmp2.itemGrade.CompareTo (cmp1.itemGrade);
									}
								} else {
									return cmp2.heroType.CompareTo (cmp1.heroType);
								}
							} else {
								return cmp2.heroGrade.CompareTo (cmp1.heroGrade);
							}
						}
				});
				// Equipment must match the hero's type, armor and weapon vouchers must match the
				// hero's grade, and wings and wing vouchers go through HeroWing.IsEquipable. Types
				// without a case are never equipable and end up in the second group.
				List<InventoryItem> equipableItems = new List<InventoryItem>();
				foreach (InventoryItem type in _itemList) {
					switch (type.type) {
						case InventoryItemType.EQUIPMENT: {
								if (HeroTable.instance.GetEquipmentProductTable(type.productTableId).heroType == orgHeroObject.heroProductTable.heroType) {
									equipableItems.Add(type);
								}
								break;
							}
						case InventoryItemType.ARMOR_VOUCHER:
						case InventoryItemType.WEAPON_VOUCHER: {
								if (HeroTable.instance.GetHeroEquipmentVoucherTable(type.productTableId).heroGrade == orgHeroObject.heroProductTable.grade) {
									equipableItems.Add(type);
								}
								break;
							}
						case InventoryItemType.WING_VOUCHER:
						case InventoryItemType.WING:
							{
								if (HeroWing.IsEquipable (type, orgHeroObject.heroProductTable)) {
									equipableItems.Add(type);
								}
								break;
							}
					}
				}
				
				// The sorted order is kept inside each group, because both groups are built by
				// walking lists that are already sorted.
				int id = 0;
				heroEquipmentItemInfo heroEquipItemInfo = null;
				for (int i = 0; i < equipableItems.Count; i++)
				{
					bool isNewItem = false;
					// Each saved id flags at most one item. A matched entry is replaced with
					// "NULL", so it cannot match again. For example, a saved list of "A,A" with
					// three A items flags the first two A items.
					for (int nIndex = 0; nIndex < newEquipments.Length; ++nIndex)
					{
						if (newEquipments[nIndex] == equipableItems[i].productTableId)
						{
							newEquipments[nIndex] = "NULL";
							isNewItem = true;
							break;
						}
					}
					
					heroEquipItemInfo = new heroEquipmentItemInfo();
					heroEquipItemInfo.productTableId = equipableItems[i].productTableId;
					heroEquipItemInfo.heroEquipmentObject = equipableItems[i].heroEquipmentObject;
					heroEquipItemInfo.canEquip = true;
					heroEquipItemInfo.uid = equipableItems[i].uid;
					heroEquipItemInfo.isNew = isNewItem;
					heroEquipItemInfo.itemId = ++id;
                    
					_heroEquipmentItemList.Add(heroEquipItemInfo);
				}
				
				List<InventoryItem> enableItems = new List<InventoryItem>();
				// Every item left out of equipableItems is still shown, with canEquip false.
				enableItems = _itemList.Where(item => equipableItems.Contains(item) == false).ToList();
				for (int i = 0; i < enableItems.Count; i++)
				{
					bool isNewItem = false;
					for (int nIndex = 0; nIndex < newEquipments.Length; ++nIndex)
					{
						if (newEquipments[nIndex] == enableItems[i].productTableId)
						{
							newEquipments[nIndex] = "NULL";
							isNewItem = true;
							break;
						}
					}
					
					heroEquipItemInfo = new heroEquipmentItemInfo();
					heroEquipItemInfo.productTableId = enableItems[i].productTableId;
					heroEquipItemInfo.heroEquipmentObject = enableItems[i].heroEquipmentObject;
					heroEquipItemInfo.canEquip = false;
					heroEquipItemInfo.uid = enableItems[i].uid;
					heroEquipItemInfo.isNew = isNewItem;
					heroEquipItemInfo.itemId = ++id;
                    
					_heroEquipmentItemList.Add(heroEquipItemInfo);
				}
				// The count shows the sorted equipment list's size against the inventory slot
				// total. UpdateItemCount later shows inventoryData.count instead.
				UpdateListDesc(string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_InventoryCount), _itemList.Count, Main.instance.myPlayerDataManager.playerData.inventoryData.inventorySlotCount));	
				
				// Initial Item Creation
				int initialCount = Mathf.Min(_heroEquipmentItemList.Count, itemListGrid.GetMaxObjectCountIndPanel());
				// As in the shop list, only the first panel's worth of components is created. The
				// grid reuses them for the other rows through OnItemChangeHandler.
				for (int i = 0; i < initialCount; ++i)
				{
					InstantiateEquipComponent(_heroEquipmentItemList[i]);
				}
				
				itemListGrid.onItemChangeHandler = OnItemChangeHandler;
				itemListGrid.ArrangeChildObjects();
			}
		}
		
		/// <summary>
		/// The shop and inventory tabs both use this handler. It reads whichever rows the last
		/// build put in _heroEquipmentItemList.
		/// </summary>
		private bool OnItemChangeHandler(GameObject obj, int index)
		{
			if (0 <= index && index < _heroEquipmentItemList.Count)
			{
				obj.GetComponent<HeroEquipmentComponent>().Init(_heroEquipmentItemList[index]);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Creates a row under the grid with unit scale and zero position, then fills it.
		/// ArrangeChildObjects lays the rows out later.
		/// </summary>
		private void InstantiateEquipComponent(heroEquipmentItemInfo itemInfo)
		{
			GameObject 				go = Instantiate(heroEquipmentPrefab) as GameObject;
			HeroEquipmentComponent 	component = go.GetComponent<HeroEquipmentComponent>();
			
			// The shop prefab is also expected to carry a HeroEquipmentComponent, the same as the
			// inventory prefab.
			component.transform.parent = itemListGrid.transform;
			component.transform.localScale = Vector3.one;
			component.transform.localPosition = Vector3.zero;
			
			component.Init(itemInfo);
		}

		private void InstantiateEquipShopComponent(heroEquipmentItemInfo itemInfo)
		{
			GameObject 				go = Instantiate(heroEquipmentShopPrefab) as GameObject;
			HeroEquipmentComponent 	component = go.GetComponent<HeroEquipmentComponent>();
			
			component.transform.parent = itemListGrid.transform;
			component.transform.localScale = Vector3.one;
			component.transform.localPosition = Vector3.zero;
			
			component.Init(itemInfo);
		}

		/// <summary>
		/// Drops the row from the backing list and gives the grid the new count for that row
		/// object, then rewrites the inventory count text.
		/// </summary>
		public void DeleteItem(GameObject Go, heroEquipmentItemInfo itemInfo)
		{
			_heroEquipmentItemList.Remove (itemInfo);
			itemListGrid.RefreshItem(Go, _heroEquipmentItemList.Count);
			UpdateItemCount();
		}

		/// <summary>
		/// Refreshes only the components that exist under the grid. Rows that are not created yet
		/// get current data when the grid fills them later.
		/// </summary>
		public void RefreshItemList()
		{
			HeroEquipmentComponent[] list = itemListGrid.GetComponentsInChildren<HeroEquipmentComponent>();
			for (int index = 0; index < list.Length; ++index)
			{
				list[index].RefreshEquipment();
			}
		}

		/// <summary>
		/// The listDesc null check keeps this callback from failing if the label is gone when the
		/// purchase popup calls back.
		/// </summary>
		public void UpdateItemCount()
		{
			if (listDesc != null)
			{
				InventoryData inventoryData = Main.instance.myPlayerDataManager.playerData.inventoryData;
				UpdateListDesc(string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_InventoryCount), inventoryData.count, inventoryData.inventorySlotCount));
			}
		}

		/// <summary>
		/// Opens the slot purchase popup. UpdateItemCount is passed as the callback so the count
		/// text changes once the popup completes.
		/// </summary>
		[SkipRename]
		void OnClickEquipSlotButton()
		{
			NguiController.instance.ShowPurchaseInventorySlotPopup(1, UpdateItemCount);
		}

		/// <summary>
		/// Creates one stone row under the grid, laid out the same way as the equipment rows.
		/// </summary>
		public void CreateHeroExpstoneComponent(HeroExpStoneTable heroExpStoneTable)
		{
			GameObject 				go = Instantiate(heroExpstoneComponentPrefab) as GameObject;
			HeroExpStoneComponent 	component = go.GetComponent<HeroExpStoneComponent>();
			
			component.transform.parent = itemListGrid.transform;
			component.transform.localScale = Vector3.one;
			component.transform.localPosition = Vector3.zero;
			
			component.Init (heroExpStoneTable);
		}

		[SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}
		
		/// <summary>
		/// Each tab handler sets the tab and showInventory, clears any preview, and then rebuilds
		/// the shared grid. The preview is cleared before the rebuild, so the model shows only real
		/// equipment in the new tab.
		/// </summary>
		[SkipRename]
		void OnClickInventoryTab()
		{
			heroEquipmentManageTabType = HeroEquipmentManageTabType.INVENTORY;
			showInventory = true;
			RemovePreviewParts();
			CreateEquipmentItemList();
		}
		
		[SkipRename]
		void OnClickShopTab()
		{
			heroEquipmentManageTabType = HeroEquipmentManageTabType.SHOP;
			showInventory = false;
			RemovePreviewParts();
			CreateEquipmentShopList();
		}

		[SkipRename]
		void OnClickExpStoneTab()
		{
			heroEquipmentManageTabType = HeroEquipmentManageTabType.EXPSTONE;
			showInventory = false;
			RemovePreviewParts();
			CreateExpStoneList();
		}

		/// <summary>
		/// Needs _UIHeroObject to exist. It restores the real part for the previewed slot, or
		/// removes the part when the hero has nothing there, and refreshes wing visibility even
		/// when no preview was active.
		/// </summary>
		private void RemovePreviewParts ()
		{
			if (_curEquipmentProductTable != null)
			{
				// The original part is read from orgHeroObject's equipment for the previewed
				// product's slot.
				HeroEquipmentResourceTable originalPart = orgHeroObject.GetHeroEquipmentProductTable(_curEquipmentProductTable.heroEquipmentResourceTable.slotType);
				if (originalPart != null)
				{
					_UIHeroObject.compHeroObject.ChangeParts(originalPart.slotType, originalPart);
					RenriVoUtility.SetLayerRecursively(_UIHeroObject.compHeroObject.gameObject, "2DGUI");
				}
				else
					_UIHeroObject.compHeroObject.RemoveParts(_curEquipmentProductTable.heroEquipmentResourceTable.slotType);

				// Cleared here so the next PriviewHeroEquipment call with the same table is not
				// skipped.
				_curEquipmentProductTable = null;
			}

			_UIHeroObject.compHeroObject.RefreshWingVisible();
		}


		/// <summary>
		/// 장비를 강탈(탈착) 후 Inventory UI로 영웅을 리프래쉬 한다.
		/// </summary>
		public void UnEquipParts(HeroEquipmentProductTable heroEquipmentProductTable)
		{
			// A null table does nothing, which is how RefreshHeroEquipmentsAndItemList runs
			// without an unequip.
			if (heroEquipmentProductTable != null)
			{
				_UIHeroObject.compHeroObject.RefreshParts(heroEquipmentProductTable.heroEquipmentResourceTable.slotType);
				RenriVoUtility.SetLayerRecursively(_UIHeroObject.compHeroObject.gameObject, "2DGUI");
			}
		}

		/// <summary>
		/// Called after equipment changes. It refreshes the unequipped slot on the model when a
		/// table is passed, redraws the slot panel, and rebuilds the list for the inventory or shop
		/// tab. The experience stone tab keeps its list.
		/// </summary>
		public void RefreshHeroEquipmentsAndItemList(HeroEquipmentProductTable heroEquipmentProductTable = null, bool isCreateEquipmentList = true)
		{
			UnEquipParts(heroEquipmentProductTable);

			InitPreviewPanel();
			// Passing false for isCreateEquipmentList keeps the inventory rows as they are, and
			// the shop tab is always rebuilt.
			if (heroEquipmentManageTabType == HeroEquipmentManageTabType.INVENTORY && isCreateEquipmentList)
			{
				CreateEquipmentItemList();
			}
			else if (heroEquipmentManageTabType == HeroEquipmentManageTabType.SHOP)
			{
				CreateEquipmentShopList();
			}
		}
		
		/// <summary>
		/// Packs the unequip and upgrade arguments with a button layout into a single manage popup
		/// and queues it with PopupManager.
		/// </summary>
		private void ShowEquipmentUpgradeAndUnEquipPopup(HeroEquipmentUnequipPopup.InitArguments disarmInitArgs, HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs, HeroEquipmentManagePopup.ButtonLayout buttonLayout)
		{
			HeroEquipmentManagePopup.InitArguments popupInitArgs = new HeroEquipmentManagePopup.InitArguments();
			popupInitArgs.disarmInitArgs = disarmInitArgs;
			popupInitArgs.upgradeInitArgs = upgradeInitArgs;
			popupInitArgs.buttonLayout = buttonLayout;

			PopupManager.instance.Enqueue<HeroEquipmentManagePopup>(popupInitArgs);
		}

		/// <summary>
		/// The slot click handlers open the popup for the object cached by the last
		/// SetEquippedList, and do nothing when that slot is empty or locked.
		/// </summary>
		[SkipRename]
		void ShowWeaponInfo()
		{
			if (_weaponObject != null)
			{
				HeroEquipmentUnequipPopup.InitArguments disarmInitArgs = new HeroEquipmentUnequipPopup.InitArguments();
				disarmInitArgs.heroEquipmentObject = _weaponObject;
				// Only the weapon handler sets isWeapon to true. The three armor handlers and the
				// wing handler pass false.
				disarmInitArgs.isWeapon = true;
				disarmInitArgs.heroId = orgHeroObject.id;

				HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs = new HeroEquipmentUpgradePopup.InitArguments();
				upgradeInitArgs.heroEquipmentObject = _weaponObject;
				upgradeInitArgs.heroId = orgHeroObject.id;

				ShowEquipmentUpgradeAndUnEquipPopup(disarmInitArgs, upgradeInitArgs, HeroEquipmentManagePopup.ButtonLayout.NormalTwoButtons);
			}
		}

		[SkipRename]
		void ShowFirstArmorInfo()
		{
			if (_firstArmorObject != null)
			{
				HeroEquipmentUnequipPopup.InitArguments disarmInitArgs = new HeroEquipmentUnequipPopup.InitArguments();
				disarmInitArgs.heroEquipmentObject = _firstArmorObject;
				disarmInitArgs.isWeapon = false;
				disarmInitArgs.heroId = orgHeroObject.id;

				HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs = new HeroEquipmentUpgradePopup.InitArguments();
				upgradeInitArgs.heroEquipmentObject = _firstArmorObject;
				upgradeInitArgs.heroId = orgHeroObject.id;

				ShowEquipmentUpgradeAndUnEquipPopup(disarmInitArgs, upgradeInitArgs, HeroEquipmentManagePopup.ButtonLayout.NormalTwoButtons);
			}
		}

		[SkipRename]
		void ShowSecondArmorInfo()
		{
			if (_secondArmorObject != null)
			{
				HeroEquipmentUnequipPopup.InitArguments disarmInitArgs = new HeroEquipmentUnequipPopup.InitArguments();
				disarmInitArgs.heroEquipmentObject = _secondArmorObject;
				disarmInitArgs.isWeapon = false;
				disarmInitArgs.heroId = orgHeroObject.id;

				HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs = new HeroEquipmentUpgradePopup.InitArguments();
				upgradeInitArgs.heroEquipmentObject = _secondArmorObject;
				upgradeInitArgs.heroId = orgHeroObject.id;

				ShowEquipmentUpgradeAndUnEquipPopup(disarmInitArgs, upgradeInitArgs, HeroEquipmentManagePopup.ButtonLayout.NormalTwoButtons);
			}
		}

		[SkipRename]
		void ShowThirdArmorInfo()
		{
			if (_thirdArmorObject != null)
			{
				HeroEquipmentUnequipPopup.InitArguments disarmInitArgs = new HeroEquipmentUnequipPopup.InitArguments();
				disarmInitArgs.heroEquipmentObject = _thirdArmorObject;
				disarmInitArgs.isWeapon = false;
				disarmInitArgs.heroId = orgHeroObject.id;

				HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs = new HeroEquipmentUpgradePopup.InitArguments();
				upgradeInitArgs.heroEquipmentObject = _thirdArmorObject;
				upgradeInitArgs.heroId = orgHeroObject.id;

				ShowEquipmentUpgradeAndUnEquipPopup(disarmInitArgs, upgradeInitArgs, HeroEquipmentManagePopup.ButtonLayout.NormalTwoButtons);
			}
		}

		/// <summary>
		/// The wing handler reads the BACK2 object cached by SetEquippedList.
		/// </summary>
		[SkipRename]
		void ShowForuthArmorInfo()
		{
			if (_fourthWingObject != null)
			{
				HeroEquipmentUnequipPopup.InitArguments disarmInitArgs = new HeroEquipmentUnequipPopup.InitArguments();
				disarmInitArgs.heroEquipmentObject = _fourthWingObject;
				disarmInitArgs.isWeapon = false;
				disarmInitArgs.heroId = orgHeroObject.id;

				HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs = new HeroEquipmentUpgradePopup.InitArguments();
				upgradeInitArgs.heroEquipmentObject = _fourthWingObject;
				upgradeInitArgs.heroId = orgHeroObject.id;

				// The wing is the only slot given the four-button layout. The others use
				// NormalTwoButtons.
				ShowEquipmentUpgradeAndUnEquipPopup(disarmInitArgs, upgradeInitArgs, HeroEquipmentManagePopup.ButtonLayout.WingFourButtons);
			}
		}
	}
}
