/*
 * Lists heroes that can be sacrificed for a dragon and hands the chosen hero's id back to the open
 * HeroSummonDragonWindow. Init keeps only heroes whose grade and level equal the configured dragon
 * requirements and that are not term, limited or in the ship state, then builds cells for them in
 * a recycling bottom grid. Clicking a cell writes the hero id into the dragon window's init
 * arguments and pops this window, after a confirmation popup if the hero has equipment. Update
 * counts down whichever enhance event banner is shown, and Close destroys the cells and fires the
 * caller's callback. Further methods keep a top list of chosen materials and an exp-stone counter
 * in step with the bottom grid and preview the level, exp and cost that enhancing with them would
 * give.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using Player.Common.Interface;
using Player.ExpStones;
using Player.Hero;

namespace RenriVo.GUI.Windows
{
	public  class HeroSacrificingWindow : BaseWindow
	{
		/// <summary>
		/// Signature of the callback that Close invokes at most once per Init.
		/// </summary>
		public delegate void CloseButtonClickDelegate();
		public const int                    MAX_COUNT   = 4;
		[Beebyte.Obfuscator.Skip]
		public enum SummonType { PREMIUM, NORMAL}

		/// <summary>
		/// Window argument that Init requires; anything else makes Init stop right after the label
		/// and help-button setup.
		/// </summary>
		public struct InitArguments
		{
			/// <summary>
			/// Stored in _initArgs and invoked, then nulled, by Close.
			/// </summary>
			public CloseButtonClickDelegate callbackObject;
		}

		public GameObject                       bonusHeroEnchantEventGo;
		public UILabel                          bonusHeroEnchantEventLabel;
		public UILabel                          bonusHeroEnchantRemainingTimeLabel;
		
		public GameObject                       enchantEventGo;
		public UILabel                          enchantEventLabel;
		public UILabel                          enchantEventRemainingTimeLabel;

		/// <summary>
		/// Filled by Init with three lines: required grade, required level and the lose-equipment
		/// warning.
		/// </summary>
		public UILabel                          requirementLabel;

		public GameObject                       helpButton;

		public Transform                        heroModel;
		public UITexture                        heroCardImage;

		public GameObject                       availableHeroListComponentPrefab;
		public GameObject						selectedHeroListComponentPrefab;

		public GameObject						beforeSelectionFrameGo;
		public GameObject						afterSelectionFrameGo;
		public GameObject                       starSpritePrefab;

		/// <summary>
		/// Its drag scale is set by CreateBottomHeroEnhanceMaterialList, so dragging is on only
		/// when there are enough cells.
		/// </summary>
		public UIDraggablePanel                 availableHeroGridPanel;
		/// <summary>
		/// Recycling grid: it holds at most GetMaxObjectCountIndPanel() real cells and asks
		/// OnItemChangeHandler to re-fill a cell whenever it comes to show another data index.
		/// </summary>
		public UICircularGrid                   bottomHeroEnhanceMaterialGrid;

		public UIGrid                           topHeroEnhanceMaterialGrid;

		public HeroGradeComponent               heroGradeComponent;
		public UISlider                         beforeExpBar;
		public UISlider                         afterExpBar;

		public UILabel                          controlModelLabel;
	
		public UILabel                          premiumPriceLabel;
		public UILabel                          normalPriceLabel;

		public UILabel                          beforeLevelLabel;
		public UILabel                          afterLevelLabel;

		public UILabel                          beforePercentLabel;
		public UILabel                          afterPercentLabel;

		public UILabel                          vipPremiumButtonLabel;

		public GameObject						termGrowthHeroGo;
		public UILabel							termGrowthHeroRemainingTimeLabel;

		public UISprite                         resourceSprite;

		/// <summary>
		/// Data behind the bottom grid, heroes and ExpStones mixed. It is sorted in place by
		/// SortHeroObjectList, and its index order is the index OnItemChangeHandler receives, so
		/// every change must be followed by a sort and a grid refresh.
		/// </summary>
		private List<Player.Common.Interface.IHeroEnhanceMaterial>      _materialHeroObjectList;     

		/// <summary>
		/// Cells actually instantiated under the bottom grid; it can be shorter than
		/// _materialHeroObjectList because cells are recycled.
		/// </summary>
		private List<HeroEnhanceMaterial>       _bottomHeroEnhanceMaterialList  = new List<HeroEnhanceMaterial>();
		/// <summary>
		/// Materials chosen for enhancing; ExpStone entries carry a count, and the preview and
		/// stone counters sum over this list.
		/// </summary>
		private List<HeroEnhanceMaterial>       _topHeroEnhanceMaterialList     = new List<HeroEnhanceMaterial>();

		private Player.Hero.HeroInfoContainer	_beforeEnhanceHeroInfo;
		private Player.Hero.HeroInfoContainer	_afterEnhanceHeroInfo;

		/// <summary>
		/// Reset to 0 by Init, Close and DestroyAllHeroEnhanceMaterialInTopList.
		/// </summary>
		private int                             _currCheckCount;

		/// <summary>
		/// Both costs are written through out parameters by GetHeroEnhanceCost in
		/// UpdateEnhanceWindowUI.
		/// </summary>
		private int								_normalEnhanceCostInResource;
		private int								_premiumEnhanceCostInGem;
		private float							_totalExpectedHeroExp;
		private bool							_isHeroEnhanceAllowed = true;
		private bool	confirmUsingJokerHero = false;

		private RenriVo.Base.Event.HeroEnchant			_enchantEvent;
		private RenriVo.Base.Event.BonusHeroEnchant		_bonusHeroEnchantEvent;

		/// <summary>
		/// Last remaining time written to the label; starting at -1 makes the first positive value
		/// always differ, so the label is filled on the first Update.
		/// </summary>
		private long                            _oldEnhanceEventRemainingTime = -1L;

		private long							_oldbonusHeroEnchantEventRemainingTime = -1L;

		private HeroSacrificingWindow.InitArguments	_initArgs;

		/// <summary>
		/// Owned stone count keyed by stone grade, read by OnItemChangeHandler; Init clears it.
		/// </summary>
		private Dictionary<int, int>			_expStoneCount = new Dictionary<int, int>();
	
		public HeroSacrificingWindow()
		{
		}

		/// <summary>
		/// Rebuilds the whole window state on each open, so a reopened window starts with empty
		/// lists, zeroed bars and a fresh hero list.
		/// </summary>
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			requirementLabel.text =  string.Format("{0}\n{1}\n{2}",
			                       string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DragonWake_RequiredHeroGrade), ConfigDataTable.instance.dragonRequiredHeroGrade),
			                       string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DragonWake_RequiredHeroLevel), ConfigDataTable.instance.dragonRequiredHeroLevel),
			                       LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DragonWake_WarningLoseEquip)
			                       );

			helpButton.SetActive(false);
		
			// The label text and hidden help button are set even when the argument is wrong, but
			// no list, event or callback state is prepared.
			if (windowInitArg is HeroSacrificingWindow.InitArguments == false)
			{
				return;
			}

			Manager.EventManager.appliedEventInfo info = new Manager.EventManager.appliedEventInfo();

			_isHeroEnhanceAllowed = true;
			_enchantEvent = null;
			_bonusHeroEnchantEvent = null;
			
			enchantEventGo.SetActive(false);
			bonusHeroEnchantEventGo.SetActive(false);

			// The bonus event is checked first; the plain enchant event is only queried when no
			// bonus event applies.
			info = EventManager.instance.GetAppliedEvent(Base.Event.BaseEvent.EventType.BONUS_HEROENCHANTBONUS);

			// The banner turns on for any non-null event id, even if the id is not in heroEvent;
			// in that case _bonusHeroEnchantEvent stays null and Update never counts it down.
			bonusHeroEnchantEventGo.SetActive(info.eventId != null);
			if (bonusHeroEnchantEventGo.activeSelf == true)
			{
				if (EventManager.instance.heroEvent.ContainsKey(info.eventId) == true)
				{
					_bonusHeroEnchantEvent = EventManager.instance.heroEvent[info.eventId] as Base.Event.BonusHeroEnchant;

					// info.rate fills the format placeholder of the bonus text.
					bonusHeroEnchantEventLabel.text = string.Format(LocalizationTable.instance.GetString( LocalizationType.BonusEvent_Bonus), info.rate);
				}
			}
			else
			{
				info = EventManager.instance.GetAppliedEvent(Base.Event.BaseEvent.EventType.HERO_HEROENCHANT);

				// Same rule as the bonus banner: visible for any event id, counted down only when
				// the event object was found.
				enchantEventGo.SetActive(info.eventId != null);
				if (enchantEventGo.activeSelf == true)
				{
					if (EventManager.instance.heroEvent.ContainsKey(info.eventId) == true)
					{
						_enchantEvent = EventManager.instance.heroEvent[info.eventId] as Base.Event.HeroEnchant;

						enchantEventLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroEnhanceWindow_EventTitle);
					}
				}
			}

			_initArgs = (HeroSacrificingWindow.InitArguments)windowInitArg;



			// Cleared here and rebuilt below so no material or count from an earlier open
			// survives.
			_expStoneCount.Clear();

			_materialHeroObjectList	= new List<Player.Common.Interface.IHeroEnhanceMaterial>();

			var data = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			 foreach (var material in Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroObjects)
			 {
			 	// A hero qualifies only on exact equality, so with a configured level of 30 a
			 	// level-30 hero of the required grade is listed while a level-29 or level-31 one
			 	// is not.
			 	if (material.heroProductTable.grade == ConfigDataTable.instance.dragonRequiredHeroGrade &&
				    material.level == ConfigDataTable.instance.dragonRequiredHeroLevel &&
				    material.isTermHeroType == false &&
				    material.isLimited == false &&
					material.state != HeroState.HERO_SHIP)
			 	{
			 		_materialHeroObjectList.Add(material);
			 	}
			}
			
			heroGradeComponent.gameObject.SetActive(true);
			
			_currCheckCount = 0;

			_beforeEnhanceHeroInfo = new Player.Hero.HeroInfoContainer();
			_afterEnhanceHeroInfo = new Player.Hero.HeroInfoContainer();

			// Drag is first limited to X; CreateBottomHeroEnhanceMaterialList sets the final scale
			// once the cell count is known.
			availableHeroGridPanel.scale = new Vector3(1, 0, 0);
			// Scrolls the panel back to its start position.
			availableHeroGridPanel.SetDragAmount(0, 0, false);

			beforeExpBar.sliderValue = 0;
			afterExpBar.sliderValue = 0;
			
			
			_bottomHeroEnhanceMaterialList.Clear();
			_topHeroEnhanceMaterialList.Clear();

			// Starts in the before-selection layout; the after-selection frame is hidden.
			beforeSelectionFrameGo.SetActive(true);
			afterSelectionFrameGo.SetActive(false);

			vipPremiumButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level);

			// Must run after the material list and the bottom list are reset above, since it reads
			// the former and appends to the latter.
			CreateBottomHeroEnhanceMaterialList(_materialHeroObjectList);
		}

		/// <summary>
		/// The base close runs first, then the grid cells are destroyed and finally the caller is
		/// notified.
		/// </summary>
		public override void Close()
		{
			base.Close();

			_currCheckCount = 0;

			heroGradeComponent.gameObject.SetActive(false);

			DestroyAllHeroEnhanceMaterialInBottomList();
			DestroyAllHeroEnhanceMaterialInTopList();

			// Nulling the callback after invoking it keeps a second Close from calling it again
			// until Init stores a new one.
			if (_initArgs.callbackObject != null)
			{
				_initArgs.callbackObject.Invoke();
				_initArgs.callbackObject = null;
			}
		}

		/// <summary>
		/// Runs every frame; each banner is counted down only while its event object exists and its
		/// GameObject is active.
		/// </summary>
		protected override void Update ()
		{
			if (_enchantEvent != null && enchantEventGo.activeSelf == true)
			{
				// Remaining time is measured against the server timestamp, not the local clock.
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_enchantEvent.endTime);
				if (remainingTime > 0)
				{
					// The label is only reformatted when the value changes, not on every frame.
					if (_oldEnhanceEventRemainingTime != remainingTime)
					{
						_oldEnhanceEventRemainingTime = remainingTime;
						enchantEventRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldEnhanceEventRemainingTime));
					}
				}
				else
				{
					// Hiding the banner also stops further checks, because activeSelf is now
					// false.
					enchantEventGo.SetActive(false);
				}
			}
			if (_bonusHeroEnchantEvent != null && bonusHeroEnchantEventGo.activeSelf == true)
			{
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_bonusHeroEnchantEvent.endTime);
				if (remainingTime > 0)
				{
					if (_oldbonusHeroEnchantEventRemainingTime != remainingTime)
					{
						_oldbonusHeroEnchantEventRemainingTime = remainingTime;
						bonusHeroEnchantRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldbonusHeroEnchantEventRemainingTime));
					}
				}
				else
				{
					bonusHeroEnchantEventGo.SetActive(false);
				}
			}


		}

		public void CreateHeroModel(HeroObject heroObject)
		{
			if (heroObject == null)
				return;
		}

		private void CreateDataHeroEnhanceMaterialList()
		{
		}
		
		/// <summary>
		/// Sorts the given list in place, then instantiates at most as many cells as the grid panel
		/// can hold; for example 12 materials and a panel capacity of 8 give 8 cells, and the other
		/// 4 are shown later through OnItemChangeHandler as cells recycle.
		/// </summary>
		private void CreateBottomHeroEnhanceMaterialList(List<IHeroEnhanceMaterial> heroObjectsMaterial)
		{
			SortHeroObjectList(heroObjectsMaterial);
			int totalCount = Mathf.Min(_materialHeroObjectList.Count, bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel());
			for(int i = 0; i < totalCount; i++)
			{
				// Heroes become checkbox cells with a count of 1; anything else is treated as an
				// ExpStone and shown as an image button with the owned count of its grade.
				if (heroObjectsMaterial[i] as Player.Hero.HeroObject != null)
				{
					Player.Hero.HeroObject heroObjectMaterial = heroObjectsMaterial[i] as Player.Hero.HeroObject;
				
					GameObject availableHeroListComponent = (GameObject)Instantiate(availableHeroListComponentPrefab);
					HeroEnhanceMaterial heroEnhanceMaterial = availableHeroListComponent.AddComponent<HeroEnhanceMaterial>();
					// A missing component stops the whole build here, before the item handler is
					// set and before the grid is arranged.
					if(heroEnhanceMaterial ==  null)
						return;
					
					heroEnhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
					heroEnhanceMaterial.transform.localScale = new Vector3(1, 1, 1) ;
					heroEnhanceMaterial.transform.localPosition = new Vector3(0, 0, 0);
					
					// A cell whose Init fails is destroyed and skipped, so
					// _bottomHeroEnhanceMaterialList may end up shorter than totalCount.
					if(heroEnhanceMaterial.Init(heroObjectMaterial, 1, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS, false) == false)
					{
						Destroy(availableHeroListComponent);
						availableHeroListComponent = null;
						continue;
					}
					_bottomHeroEnhanceMaterialList.Add(heroEnhanceMaterial);
				}
				else
				{
					Player.ExpStones.ExpStone expStoneMaterial = heroObjectsMaterial[i] as Player.ExpStones.ExpStone;

					GameObject availableHeroListComponent = (GameObject)Instantiate(availableHeroListComponentPrefab);
					HeroEnhanceMaterial heroEnhanceMaterial = availableHeroListComponent.AddComponent<HeroEnhanceMaterial>();
					if(heroEnhanceMaterial ==  null)
						return;
					
					heroEnhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
					heroEnhanceMaterial.transform.localScale = new Vector3(1, 1, 1) ;
					heroEnhanceMaterial.transform.localPosition = new Vector3(0, 0, 0);

					int count = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.expStonesData.GetExpStonesCount(expStoneMaterial.grade);
					
					if(heroEnhanceMaterial.Init(expStoneMaterial, count, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS, false) == false)
					{
						Destroy(availableHeroListComponent);
						availableHeroListComponent = null;
						continue;
					}
					_bottomHeroEnhanceMaterialList.Add(heroEnhanceMaterial);
				}
			}

			// Set after the cells exist so the grid can map recycled cells back to
			// _materialHeroObjectList.
			bottomHeroEnhanceMaterialGrid.onItemChangeHandler = OnItemChangeHandler;
			// A drag scale of zero blocks dragging, so with fewer than 5 cells the panel stays
			// still; otherwise only horizontal drag is allowed.
			if(_bottomHeroEnhanceMaterialList.Count < 5)
				availableHeroGridPanel.scale = Vector3.zero;
			else
				availableHeroGridPanel.scale = Vector3.right;
			bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(0, true);
		}
	
		/// <summary>
		/// Previews enhancing the given hero with the top-list materials. Hero materials add to the
		/// hero's own exp while stones are summed apart; for example own exp 1000, a hero material
		/// worth 500 and stones worth 300 give 1500 and 300, a total of 1800 for the level lookup,
		/// and the cost call receives 500 and 300.
		/// </summary>
		public void UpdateEnhanceWindowUI(string targetHeroObjectId)
		{
			HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			HeroObject heroObject = heroData.GetHeroObjectByHeroID(targetHeroObjectId);
			// An unknown hero id leaves every label, bar and cost as it was.
			if (heroObject == null)
				return;

			int beforeHeroObjectGradeValue = heroObject.heroProductTable.grade;
			int oldHeroObjectLevelValue = heroObject.level;
			int newHeroObjectLevelValue = 0;
			
			int newHeroObjectExpValue = heroObject.exp;
			
			int expStoneExp = 0;

			int totalExpValue = 0;

			float oldHeroObjectNextLevelUpPercentValue = 0;
			float newHeroObjectNextLevelUpPercentValue = 0;

			oldHeroObjectNextLevelUpPercentValue = heroData.GetHeroCurrentExpPercentage(heroObject); 

			for(int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.ExpStones.ExpStone != null)
				{
					expStoneExp += _topHeroEnhanceMaterialList[i].GetTotalValue(heroObject);
				}
				else if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.Hero.HeroObject != null)
				{
					newHeroObjectExpValue += _topHeroEnhanceMaterialList[i].GetTotalValue(heroObject);
				}
			}

			totalExpValue = newHeroObjectExpValue + expStoneExp;
			heroData.GetHeroEnhanceCost(heroObject, (newHeroObjectExpValue - heroObject.exp), expStoneExp, out _premiumEnhanceCostInGem, out _normalEnhanceCostInResource);
			newHeroObjectLevelValue = HeroTable.instance.GetHeroLevelFromExp(beforeHeroObjectGradeValue, totalExpValue);

			// Capped at max level, with the after bar full.
			if(newHeroObjectLevelValue >= heroObject.maxLevel)
			{
				newHeroObjectLevelValue = heroObject.maxLevel;
				newHeroObjectNextLevelUpPercentValue = 1;
			}
			else
				newHeroObjectNextLevelUpPercentValue = heroData.GetHeroCurrentExpPercentage(beforeHeroObjectGradeValue, newHeroObjectLevelValue, totalExpValue);
	
			// Shows the hero's name with the level from its product table and its max level.
			controlModelLabel.text = string.Format("{0}(Lv{1}/{2})", heroObject.heroName, heroObject.heroProductTable.level, heroObject.maxLevel);

			beforeLevelLabel.text = string.Format("Lv{0}", oldHeroObjectLevelValue);
			afterLevelLabel.text = string.Format("Lv{0}", newHeroObjectLevelValue);

			// Truncates to two decimals: 0.12345 becomes floor(1234.5) / 100 = 12.34%.
			beforePercentLabel.text = string.Format("{0}%", Mathf.Floor(oldHeroObjectNextLevelUpPercentValue * 10000) / 100);
			afterPercentLabel.text = string.Format("{0}%", Mathf.Floor(newHeroObjectNextLevelUpPercentValue * 10000) / 100);

			// At max level the after percent is replaced by MAX.
			if (newHeroObjectLevelValue == heroObject.maxLevel)
				afterPercentLabel.text = "MAX";

			//resource bar
			int currentGold = (heroObject.isTranscended) ? Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether : Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
			// currentGold holds Aether for transcended heroes and Nectar otherwise; a cost above
			// it is wrapped in NGUI's red colour tag.
			if (_normalEnhanceCostInResource > currentGold )
				normalPriceLabel.text = string.Format("[FF0000]{0}[-]",_normalEnhanceCostInResource);
			else
				normalPriceLabel.text = _normalEnhanceCostInResource.ToString();

			//gem bar
			if (_premiumEnhanceCostInGem > Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem )
				premiumPriceLabel.text = string.Format("[FF0000]{0}[-]",_premiumEnhanceCostInGem);
			else
				premiumPriceLabel.text = _premiumEnhanceCostInGem.ToString();

			// The max-level test uses the hero's current state, not the previewed level.
			if (heroObject.isMaxLevel == true)
			{
				beforeExpBar.sliderValue = 1;
				afterExpBar.sliderValue = 1;
			}
			else
			{
				// Rounded to four decimals, so 0.123456 becomes 0.1235.
				beforeExpBar.sliderValue = Mathf.Round(oldHeroObjectNextLevelUpPercentValue * 10000) / 10000;
				afterExpBar.sliderValue = Mathf.Round(newHeroObjectNextLevelUpPercentValue * 10000) / 10000;
			}

			if (heroObject.termHeroType == TermHeroType.TERM_GROWTH)
			{
				termGrowthHeroGo.SetActive(true);
			}
			else
			{
				termGrowthHeroGo.SetActive(false);
			}

			// Repositions the top grid one frame later, after Unity has carried out any Destroy
			// calls made this frame.
			StartCoroutine(UpdateHeroEnhanceGrid());

			// Sprite name follows the same transcended test as the currency choice above.
			resourceSprite.spriteName = (heroObject.isTranscended) ? "CommonIcon_Resource_Aether" : "CommonIcon_Resource_Nectar";
		}

		private IEnumerator UpdateHeroEnhanceGrid()
		{
			yield return null;
			topHeroEnhanceMaterialGrid.repositionNow = true;
		}
		
		/// <summary>
		/// A hero counts as placed when it has a current temple.
		/// </summary>
		private bool IsPlacedHeroObject(Player.Hero.HeroObject heroObject)
		{
			if (heroObject.currentBgHeroTemple != null)
			{
				return true;
			}
			return false;
		}

		public void DeleteHeroEnhanceMaterialInBottomList(HeroObject materialHeroObject)
		{
		}

		/// <summary>
		/// Destroys every bottom cell and empties the list; the null check skips cells already
		/// destroyed.
		/// </summary>
		private void DestroyAllHeroEnhanceMaterialInBottomList()
		{
			for (int i = 0; i < _bottomHeroEnhanceMaterialList.Count; i++)
			{
				if (_bottomHeroEnhanceMaterialList[i].gameObject != null)
					UnityEngine.Object.Destroy(_bottomHeroEnhanceMaterialList[i].gameObject);
			}

			_bottomHeroEnhanceMaterialList.Clear();
		}
			
		/// <summary>
		/// Heroes are never reported as registered; a stone is registered when any top entry holds
		/// a stone of the same grade, since one top entry serves a whole grade.
		/// </summary>
		private bool IsMaterialRegisteredInTopList(Player.Common.Interface.IHeroEnhanceMaterial material)
		{
			if (material as Player.Hero.HeroObject != null)
				return false;
			else if ( material as Player.ExpStones.ExpStone != null)
			{
				Player.ExpStones.ExpStone materialExpStone = material as Player.ExpStones.ExpStone;

				for (int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
				{
					if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial as ExpStone != null)
					{
						ExpStone exp = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.ExpStones.ExpStone;
						if (exp.grade == materialExpStone.grade)
							return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the first top entry holding a stone of the same grade, or null for a non-stone
		/// argument or when none matches.
		/// </summary>
		private HeroEnhanceMaterial GetSameTypeExpStoneMaterialFromTopList(Player.Common.Interface.IHeroEnhanceMaterial heroEnhanceMaterial)
		{
			if (heroEnhanceMaterial as Player.ExpStones.ExpStone == null)
				return null;

			for(int i = 0; _topHeroEnhanceMaterialList.Count > i; i++)
			{
				if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.ExpStones.ExpStone != null)
				{
					Player.ExpStones.ExpStone temp = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.ExpStones.ExpStone;

					if (temp.grade == (heroEnhanceMaterial as Player.ExpStones.ExpStone).grade)
						return _topHeroEnhanceMaterialList[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Clears the selection entirely, resetting the check count and expected exp along with the
		/// top list.
		/// </summary>
		public void DestroyAllHeroEnhanceMaterialInTopList()
		{
			for (int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				Destroy(_topHeroEnhanceMaterialList[i].gameObject);
			}

			_currCheckCount = 0;
			_totalExpectedHeroExp = 0;

			_topHeroEnhanceMaterialList.Clear();
		}

		/// <summary>
		/// Unchecks every bottom cell whose hero has the given id; stone cells are skipped.
		/// </summary>
		public void UncheckHeroEnhanceMaterialInBottomList(Player.Hero.HeroObject heroObject)
		{
			for (int i = 0; i < _bottomHeroEnhanceMaterialList.Count; i++)
			{
				if (_bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.ExpStones.ExpStone != null)
					continue;

				if (_bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.Hero.HeroObject != null)
				{
					Player.Hero.HeroObject _heroObject = _bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial as Player.Hero.HeroObject;
					if (_heroObject == null)
						return;

					if (_heroObject.id == heroObject.id)
					{
						_bottomHeroEnhanceMaterialList[i].heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = false;
					}
				}
			}
		}

		// If there exist same type of ExpStone, Count(+1) in ExpStone ui else create new one
		private void AddExpStoneCounterInBottomList(Player.ExpStones.ExpStone expStone)
		{
			// curCount starts at 1 for the stone being returned and adds every same-grade count in
			// the top list. For example with 5 owned and 4 in the top list curCount is 5, equal to
			// the owned total, so the stone goes back into _materialHeroObjectList as a new entry;
			// otherwise the existing bottom cell's count is raised by one, capped at the owned
			// total.
			ExpStonesData expStoneData = Controller.Main.instance.myPlayerDataManager.playerData.expStonesData;
			int totalCount = expStoneData.GetExpStonesCount(expStone.grade);
			int curCount = 1;

			foreach(HeroEnhanceMaterial heroMaterial in _topHeroEnhanceMaterialList)
			{
				if (heroMaterial.heroEnhanceMaterial as Player.ExpStones.ExpStone != null)
				{
					Player.ExpStones.ExpStone tempExpStone = heroMaterial.heroEnhanceMaterial as Player.ExpStones.ExpStone;
					if (tempExpStone.grade == expStone.grade)
						curCount += heroMaterial.count;
				}
			}

			if(curCount == totalCount)
			{
				_materialHeroObjectList.Add(expStone);
				// A new physical cell is only needed while the data still fits in the panel;
				// beyond that a sort and refresh let recycled cells show the stone.
				if(_materialHeroObjectList.Count <= bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel())
				{
					GameObject heroListComponentObject = (GameObject)Instantiate(availableHeroListComponentPrefab) ;
					HeroEnhanceMaterial heroListComponent = heroListComponentObject.AddComponent<HeroEnhanceMaterial>();
					if(heroListComponent ==  null)
						return;

					heroListComponent.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
					heroListComponent.transform.localScale = new Vector3(1, 1, 1) ;
					heroListComponent.transform.localPosition = new Vector3(0, 0, 0);
					
					if(heroListComponent.Init(expStone, 0, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS, false) == false)
					{
						Destroy(heroListComponentObject);
						heroListComponentObject = null;
						
					}
					else
					{
						_bottomHeroEnhanceMaterialList.Add(heroListComponent);
						heroListComponent.count = 0; //set count to 0 for update in gridRefresh()
					
						SortHeroObjectList(_materialHeroObjectList);

						// Arranged and refreshed after the sort so the new cell shows the stone at
						// its sorted position.
						bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(_bottomHeroEnhanceMaterialList.Count, true);
						bottomHeroEnhanceMaterialGrid.Refresh();
					}
				}
				else
				{
					SortHeroObjectList(_materialHeroObjectList);

					bottomHeroEnhanceMaterialGrid.Refresh();
				}

			}
			else
			{
				// Only the first bottom cell of the matching grade is changed, because of the
				// break.
				foreach(HeroEnhanceMaterial heroEnhanceMaterial in _bottomHeroEnhanceMaterialList)
				{

					if (heroEnhanceMaterial.heroEnhanceMaterial as Player.ExpStones.ExpStone != null)
					{
						Player.ExpStones.ExpStone targetExpStone = heroEnhanceMaterial.heroEnhanceMaterial as Player.ExpStones.ExpStone;
						if (expStone.grade == targetExpStone.grade)
						{
							heroEnhanceMaterial.count++;
							if (heroEnhanceMaterial.count >= totalCount)
								heroEnhanceMaterial.count = totalCount;
							break;
						}
					}
				}
			}

		}

		/// <summary>
		/// Lowers the bottom count of the stone's grade by one. When it reaches 0 the stone leaves
		/// the data list; if the rest still fits in the panel its cell is destroyed, otherwise the
		/// recycled cells are only re-sorted and refreshed.
		/// </summary>
		private void DelExpStoneCounterInBottomList(Player.ExpStones.ExpStone expStone)
		{
			HeroEnhanceMaterial tempHeroEnhanceMaterial = null;

			foreach (HeroEnhanceMaterial heroEnhanceMaterial in _bottomHeroEnhanceMaterialList)
			{
				if (heroEnhanceMaterial.heroEnhanceMaterial as Player.ExpStones.ExpStone != null)
				{
					Player.ExpStones.ExpStone targetExpStone = heroEnhanceMaterial.heroEnhanceMaterial as Player.ExpStones.ExpStone;
					if (expStone.grade == targetExpStone.grade)
					{
						heroEnhanceMaterial.count--;
						// Counts above zero only change the number; the list and grid stay as they
						// are.
						if (heroEnhanceMaterial.count == 0)
						{
							_materialHeroObjectList.Remove(heroEnhanceMaterial.heroEnhanceMaterial);
							if(_materialHeroObjectList.Count <= bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel())
							{
								// The cell is only recorded here and removed after the loop, since
								// removing from _bottomHeroEnhanceMaterialList while enumerating
								// it would throw.
								tempHeroEnhanceMaterial = heroEnhanceMaterial;
							}
							else
							{
								SortHeroObjectList(_materialHeroObjectList);
								bottomHeroEnhanceMaterialGrid.Refresh();
							}
						}

						break;
					}
				}
			}

			if (tempHeroEnhanceMaterial != null)
			{
				_bottomHeroEnhanceMaterialList.Remove(tempHeroEnhanceMaterial);
				// Detaching first keeps the grid from laying out this cell again before Unity
				// destroys it at the end of the frame.
				tempHeroEnhanceMaterial.transform.parent = null;
				UnityEngine.Object.Destroy(tempHeroEnhanceMaterial.gameObject);

				// Laid out with the new data count before the sort and refresh, so the remaining
				// cells show the remaining items.
				bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(_materialHeroObjectList.Count, true);

				{
					SortHeroObjectList(_materialHeroObjectList);
					bottomHeroEnhanceMaterialGrid.Refresh();
				}
				
			}

		}

		//Sort : ExpStone first (grade descending), then HeroObject (grade, level, name, UID ascending)
		private void SortHeroObjectList(List<Player.Common.Interface.IHeroEnhanceMaterial> list)
		{
			// Sorts in place; a stone against a hero returns -1 or 1 so stones always come first,
			// and any pair that is neither two stones nor two heroes nor one stone compares as 0.
			list.Sort(delegate(IHeroEnhanceMaterial cmp1, IHeroEnhanceMaterial cmp2) 
			          { 
				//both are ExpStone
				if (cmp1 as Player.ExpStones.ExpStone != null && cmp2 as Player.ExpStones.ExpStone != null)
				{
					//decending order of grade
					return (cmp2 as Player.ExpStones.ExpStone).grade.CompareTo((cmp1 as Player.ExpStones.ExpStone).grade); 
				}
				//both are heroObject
				else if (cmp1 as Player.Hero.HeroObject != null && cmp2 as Player.Hero.HeroObject != null)
				{
					HeroProductTable product1 = (cmp1 as Player.Hero.HeroObject).heroProductTable;
					HeroProductTable product2 = (cmp2 as Player.Hero.HeroObject).heroProductTable;
					
					//ascending order by grade
					if (product1.grade == product2.grade)
					{
						//ascending order by level
						if (product1.level == product2.level)
						{
							//ascending order by name
							if (product1.name == product2.name )
							{
								// The id is the last tie-break, so two heroes of the same grade,
								// level and name still get a fixed order.
								return (cmp1 as Player.Hero.HeroObject).id.CompareTo((cmp2 as Player.Hero.HeroObject).id);
							}
							else
								return product1.name.CompareTo(product2.name);
						}
						else
							return product1.level.CompareTo(product2.level);
					}
					else
						return product1.grade.CompareTo(product2.grade);
				}
				else if (cmp1 as Player.ExpStones.ExpStone != null)
				{
					return -1;
				}
				else if (cmp2 as Player.ExpStones.ExpStone != null)
				{
					return 1;
				}

				return 0;
			}
			); //end of sort
		}


		/// <summary>
		/// A null result just pops the top window. At max level a message is shown when the hero
		/// cannot transcend, and the stack pops back to HeroManageWindow; otherwise term-growth
		/// state is checked again, the top window is popped and the preview is rebuilt for the
		/// result hero.
		/// </summary>
		private void OnClickOkButtonFromResult(BaseHeroObject resultHeroObject)
		{
			if (resultHeroObject == null)
			{
				WindowManager.instance.PopWindow();
				return;
			}

			if(resultHeroObject.isMaxLevel == true)
			{
				if(Player.Hero.HeroTranscend.CanTranscendBaseHero(resultHeroObject) == false)
				{
					NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_MaxLevelEnhanceHero), resultHeroObject.maxLevel), 5f);
				}
				WindowManager.instance.PopWindow(typeof(HeroManageWindow));
			}
			else
			{
				if (resultHeroObject as Player.Hero.HeroObject != null)
				{
					Player.Hero.HeroObject heroObject = resultHeroObject as Player.Hero.HeroObject;
					Player.Hero.HeroData heroData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData;

					heroData.CheckTermGrowthHero(heroObject);
					heroData.isTermGrowthHeroList();
				}

				WindowManager.instance.PopWindow();
				UpdateEnhanceWindowUI(resultHeroObject.id);
			}
		}

		/// <summary>
		/// Closes the current popup before opening the shop window at its gem page.
		/// </summary>
		private void OnClickOkButtonForBuyGem(object arg)
		{
			RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
			RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<ShopWindow>(null, true);
			GUI.BaseSystem.WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
		}

		private void OnClickCancelButtonForBuyGem(object arg )
		{
			RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickNormalEnhanceButton()
		{
		}


		[Beebyte.Obfuscator.SkipRename]
		private void OnClickPremiumEnhanceButton()
		{
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		/// <summary>
		/// The popup is only dismissed when the argument is a HeroObject.
		/// </summary>
		public void OnClickOkButtonForPlacedHeroEnhancement(object arg)
		{
			HeroObject heroObject = arg as HeroObject;
			if(heroObject == null)
				return;

			PopupManager.instance.Dequeue();
		}
		
		/// <summary>
		/// Undoes the checkbox tick that opened the popup, then dismisses the popup; a non-checkbox
		/// argument leaves both as they are.
		/// </summary>
		public void OnClickCancelButtonForPlacedHeroEnhancement(object arg)
		{
			UICheckbox checkbox = arg as UICheckbox;
			if(checkbox == null)
				return;
			
			checkbox.isChecked = false;
			
			PopupManager.instance.Dequeue();
		}

		private void OnClickCancelButtonForBuyResource(object arg )
		{
			RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
		}	

		/// <summary>
		/// The path that ends this window's job: the cell's checkbox is cleared at once, then the
		/// hero's id is written into the summon dragon window's init arguments and this window is
		/// popped. Heroes with equipment first get a confirm/cancel popup, and only confirm writes
		/// the id; cancel just dismisses the popup and leaves the window open.
		/// </summary>
		public void OnClickHeroEnhanceListButton(HeroEnhanceMaterial enhanceMaterial)
		{
			enhanceMaterial.heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = false;
			Player.Hero.HeroObject heroObject = enhanceMaterial.heroEnhanceMaterial as Player.Hero.HeroObject;
			// Fetched before the popup so the confirm delegate writes into the same window
			// instance.
			HeroSummonDragonWindow summonDragonWindow = WindowManager.instance.GetWindow<HeroSummonDragonWindow>();
		
			if (heroObject.isEquipmentExist == true)
			{
				TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
				args.titleText = LocalizationTable.instance.GetString(LocalizationType.DragonWake_WarningTitle);
				args.descText = LocalizationTable.instance.GetString(LocalizationType.DragonWake_AskUseEquipHero);
				args.resourceType = GUI.BaseSystem.BasePopup.ResourceType.NONE;
				args.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				args.firstButtonClickHandler = delegate(object arg)
				{
					BaseSystem.PopupManager.instance.Dequeue();
					summonDragonWindow.initArgs.sacrificingHeroUID = heroObject.id;
					RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow();
				};
				args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				args.secondButtonClickHandler = delegate(object arg)
				{
					BaseSystem.PopupManager.instance.Dequeue();
				};
				args.disableClose = true;
				
				BaseSystem.PopupManager.instance.Enqueue<TwoButtonPopup>(args, GUI.BaseSystem.BasePopup.PopupType.NORMAL);

			}
			else
			{
				summonDragonWindow.initArgs.sacrificingHeroUID = heroObject.id;
				RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow();
			}
		}

		/// <summary>
		/// Called by the recycling grid to fill a cell for a data index; an index beyond the list
		/// returns false. A hero already in the top list gets its cell initialised with the last
		/// flag true, other heroes with false. A stone shows its owned count from _expStoneCount
		/// minus the same-grade counts in the top list, so 6 owned and 2 chosen shows 4.
		/// </summary>
		private bool OnItemChangeHandler(GameObject obj, int index)
		{
			if (index < _materialHeroObjectList.Count)
			{
				if (_materialHeroObjectList[index] as Player.Hero.HeroObject != null)
				{
					foreach(HeroEnhanceMaterial material in _topHeroEnhanceMaterialList)
					{
						if (material.heroEnhanceMaterial as Player.Hero.HeroObject != null)
						{
							Player.Hero.HeroObject topHeroObject = material.heroEnhanceMaterial as Player.Hero.HeroObject;

							if (topHeroObject.id == (_materialHeroObjectList[index] as Player.Hero.HeroObject).id)
							{
								obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], 0, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS, true);
								return true;
							}
						}
					}
				}
				else
				{
					Player.ExpStones.ExpStone expStone = _materialHeroObjectList[index] as Player.ExpStones.ExpStone;
					int curCount = 0;
					foreach (HeroEnhanceMaterial material in _topHeroEnhanceMaterialList)
					{
						if (material.heroEnhanceMaterial as Player.ExpStones.ExpStone != null)
						{
							Player.ExpStones.ExpStone targetExpStone = material.heroEnhanceMaterial as Player.ExpStones.ExpStone;
							if (targetExpStone.grade == expStone.grade)
							{
								curCount += material.count;
							}
						}
					}

					// Unlike the hero branch, a stone cell always returns here, whether or not its
					// grade is in the top list.
					obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], _expStoneCount[expStone.grade] - curCount, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS, false);
					return true;
				}

				// Reached by heroes that are not among the chosen materials.
				obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], 0, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS, false);
				return true;
			}
		
			return false;
		}
	}
}
