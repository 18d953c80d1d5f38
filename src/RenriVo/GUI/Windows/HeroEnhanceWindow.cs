/*
 * Drives the hero enhancement screen. The player picks up to four material cells from a scrolling
 * bottom grid: experience stones grouped by grade, or other heroes. The screen shows the target
 * hero's projected level, experience bar and cost, and the player pays with gems or with nectar or
 * aether to send the request. Init builds _materialHeroObjectList, the sorted source that the
 * recycling bottom grid binds its cells to through OnItemChangeHandler, while the top list mirrors
 * the current selection. Every selection change goes through OnClickHeroEnhanceListButton, which
 * moves items between the lists, keeps stone counts in both grids in step, and then calls
 * UpdateEnhanceWindowUI to recompute the preview and the cost fields that EnhanceHero later reads.
 * EnhanceHero, or the resource purchase path, blocks further requests until EnhanceResultCallback
 * clears the selection, refreshes the preview and pushes the result window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenriVo;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Base.Event;
using RenriVo.Manager;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using Player.Hero;
using Player.Common.Interface;
using LocalizationSystem;
using Hero = Player.Hero;
using ExpStones = Player.ExpStones;
using Vip = Player.Vip;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// Init must run before any other member, since it creates _targetHero and the before and after
	/// info containers that the rest of the class depends on.
	/// </summary>
	public class HeroEnhanceWindow : BaseWindow
	{
		/// <summary>
		/// Invoked once by Close and then cleared, so the opener is told when the window goes away.
		/// </summary>
		public delegate void CloseButtonClickDelegate();
		
		/// <summary>
		/// Passed to Init as the boxed window argument; any other argument type makes Init stop
		/// after only hiding the help button.
		/// </summary>
		public struct InitArguments
		{
			/// <summary>
			/// Looked up in the player's hero data in Init, on every Update and in EnhanceHero, so
			/// it must stay a valid id while the window is open.
			/// </summary>
			public string targetHeroObjectId;
			public CloseButtonClickDelegate callbackObject;
		}
		
		[Skip]
		public enum SummonType
		{
			PREMIUM = 0,
			NORMAL = 1,
		}
		
		#region variables
		/// <summary>
		/// Banner for the bonus enchant event; when it is active it takes precedence and the plain
		/// enchant banner stays hidden.
		/// </summary>
		public GameObject bonusHeroEnchantEventGo;
		public UILabel bonusHeroEnchantEventLabel;
		public UILabel bonusHeroEnchantRemainingTimeLabel;
		
		/// <summary>
		/// Banner for the plain enchant event, considered only when no bonus event applies.
		/// </summary>
		public GameObject enchantEventGo;
		public UILabel enchantEventLabel;
		public UILabel enchantEventRemainingTimeLabel;
		
		public GameObject helpButton;
		public Transform heroModel;
		
		public UITexture heroCardImage;
		
		// left: hero list
		public GameObject availableHeroListComponentPrefab;
		/// <summary>
		/// Prefab for cells in the top (selected) grid, which are created at 0.7 scale; the
		/// available-list prefab above is used for bottom grid cells.
		/// </summary>
		public GameObject selectedHeroListComponentPrefab;
		
		/// <summary>
		/// Shown while nothing is selected; swapped with afterSelectionFrameGo whenever
		/// _currCheckCount leaves zero or returns to it.
		/// </summary>
		public GameObject beforeSelectionFrameGo;
		public GameObject afterSelectionFrameGo;
		public GameObject starSpritePrefab;
		
		/// <summary>
		/// Init sets the drag scale to the x axis only, and it is set to zero when the bottom list
		/// has fewer than five cells, so short lists cannot be dragged.
		/// </summary>
		public UIDraggablePanel availableHeroGridPanel;
		/// <summary>
		/// Recycling grid: at most GetMaxObjectCountIndPanel cells are instantiated, and those
		/// cells are rebound by index to entries of _materialHeroObjectList through
		/// OnItemChangeHandler.
		/// </summary>
		public UICircularGrid bottomHeroEnhanceMaterialGrid;
		
		// right top: selected hero list
		public UIGrid topHeroEnhanceMaterialGrid;
		
		public HeroGradeComponent heroGradeComponent;
		
		public UISlider beforeExpBar;
		public UISlider afterExpBar;
		
		public UILabel controlModelLabel;
		public UILabel premiumPriceLabel;
		public UILabel normalPriceLabel;
		public UILabel beforeLevelLabel;
		public UILabel afterLevelLabel;
		public UILabel beforePercentLabel;
		public UILabel afterPercentLabel;
		
		public UILabel vipPremiumButtonLabel;
		
		public GameObject termGrowthHeroGo;
		public UILabel termGrowthHeroRemainingTimeLabel;
		
		public UISprite resourceSprite;
		
		/// <summary>
		/// Limits distinct cells in the top list, as counted by _currCheckCount; a stone cell of
		/// one grade counts once however many stones it holds.
		/// </summary>
		public const int MAX_COUNT = 4;
		
		// selection
		private List<HeroEnhanceMaterial> _bottomHeroEnhanceMaterialList = new List<HeroEnhanceMaterial>();
		/// <summary>
		/// Each selected hero has its own cell with count 1, while stones of one grade share a cell
		/// whose count is the number of stones selected.
		/// </summary>
		private List<HeroEnhanceMaterial> _topHeroEnhanceMaterialList = new List<HeroEnhanceMaterial>();
		
		/// <summary>
		/// Sorted data source behind the bottom grid: stones of each grade the player holds, then
		/// eligible heroes. Its order must match the grid, so adds and removes are followed by
		/// SortHeroObjectList and a grid refresh.
		/// </summary>
		private List<IHeroEnhanceMaterial>	_materialHeroObjectList;
		/// <summary>
		/// UI hero built on heroModel. Its id is used to look up the live HeroObject, and Close
		/// destroys its game object.
		/// </summary>
		private HeroObject					_targetHero;
		
		/// <summary>
		/// Level, hp, damage and bar percent are recorded here when the window opens. The after
		/// container is filled on each enhance result, and both go to the result window.
		/// </summary>
		private HeroInfoContainer				_beforeEnhanceHeroInfo;
		private HeroInfoContainer				_afterEnhanceHeroInfo;
		/// <summary>
		/// Incremented only when a new top cell is created and decremented when one is destroyed.
		/// </summary>
		private int								_currCheckCount;
		
		// about enhance exp
		private int		_normalEnhanceCostInResource;
		/// <summary>
		/// Both costs are written by UpdateEnhanceWindowUI through out parameters and read by
		/// EnhanceHero and the purchase path, so they reflect the last preview update.
		/// </summary>
		private int		_premiumEnhanceCostInGem;
		private float	_totalExpectedHeroExp;
		
		/// <summary>
		/// Cleared before each enhance request and set again in EnhanceResultCallback, which stops
		/// a second request while one is pending.
		/// </summary>
		private bool _isHeroEnhanceAllowed = true;
		
		private HeroEnchant _enchantEvent;
		/// <summary>
		/// Last remaining time written to the label; -1 never equals a positive remaining time, so
		/// the first frame always writes the label.
		/// </summary>
		private long _oldEnhanceEventRemainingTime = -1;
		
		private BonusHeroEnchant _bonusHeroEnchantEvent;
		private long _oldbonusHeroEnchantEventRemainingTime = -1;
		
		/// <summary>
		/// Kept so Close can fire callbackObject and later lookups can use targetHeroObjectId.
		/// </summary>
		private InitArguments _initArgs;
		
		// about expStone's count
		private Dictionary<int, int> _expStoneCount = new Dictionary<int, int>();
		#endregion
		
		#region init, destroy
		/// <summary>
		/// Order matters: the event banners, the material list and the target hero are set up
		/// before the early returns for a missing or max-level hero. In those cases the preview,
		/// the grid and the before info are left unset.
		/// </summary>
		public override void Init (object windowInitArg)
		{
			base.Init(windowInitArg);
			helpButton.SetActive(false);
			
			// A null or other boxed type leaves the window with only the base setup.
			if (!(windowInitArg is InitArguments))
			{
				return;
			}
			
			#region event
			EventManager.appliedEventInfo aei = new EventManager.appliedEventInfo();
			
			// Reset on each open, so enhancing is allowed again.
			_isHeroEnhanceAllowed = true;
			
			// hero_enchant event setting
			_enchantEvent = null;
			_bonusHeroEnchantEvent = null;
			
			enchantEventGo.SetActive(false);
			bonusHeroEnchantEventGo.SetActive(false);
			
			// The bonus event is queried first; a null eventId means no bonus is running, and its
			// banner stays hidden.
			aei = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_HEROENCHANTBONUS, false, null, 1);
			bonusHeroEnchantEventGo.SetActive(aei.eventId != null);
			
			if (bonusHeroEnchantEventGo.activeSelf == true)
			{
				// The banner can be active while the event object is missing from heroEvent; then
				// _bonusHeroEnchantEvent stays null and Update never counts it down.
				if (EventManager.instance.heroEvent.ContainsKey(aei.eventId) == true)
				{
					_bonusHeroEnchantEvent = EventManager.instance.heroEvent[aei.eventId] as BonusHeroEnchant;
					// The rate of the applied event fills the placeholder of the localized format.
					bonusHeroEnchantEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BonusEvent_Bonus), aei.rate);
				}
			}
			else
			{
				// Reached only when no bonus event is active, so at most one of the two event
				// banners is shown.
				aei = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.HERO_HEROENCHANT, false, null, 1);
				enchantEventGo.SetActive(aei.eventId != null);
				
				if (enchantEventGo.activeSelf == true)
				{
					if (EventManager.instance.heroEvent.ContainsKey(aei.eventId) == true)
					{
						_enchantEvent = EventManager.instance.heroEvent[aei.eventId] as HeroEnchant;
						enchantEventLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroEnhanceWindow_EventTitle);
					}
				}
			}
			#endregion
			
			_initArgs = (InitArguments)windowInitArg;
			
			// Cleared because Init runs again on each reopen, and Dictionary.Add below throws on a
			// key that is already present.
			_expStoneCount.Clear();
			
			_materialHeroObjectList = new List<IHeroEnhanceMaterial>();
			
			#region make material list (expStone, hero)
			ExpStones.ExpStonesData expStonesData = Controller.Main.instance.myPlayerDataManager.playerData.expStonesData;		
			// incicates count of NORMAL_EXP_STONE, SILVER_EXP_STONE, GOLD_EXP_STONE
			foreach (KeyValuePair<string, int> expStone in expStonesData.expStones)
			{
				// Stone grades are stored as string keys; Convert.ToInt32 throws on a key that is
				// not an integer.
				int gradeStone = Convert.ToInt32(expStone.Key);
				int stoneCount = expStone.Value;
				
				// Counts are recorded for every grade, zero included; OnItemChangeHandler
				// subtracts the stones already selected from these to label the bottom cells.
				_expStoneCount.Add(gradeStone, stoneCount);
				
				// Grades with no stones get no material entry, so they never appear in the bottom
				// grid.
				if (stoneCount > 0)
				{
					ExpStones.ExpStone makeExpStone = new ExpStones.ExpStone(gradeStone);
					_materialHeroObjectList.Add(makeExpStone);
				}
			}
			#endregion	
			
			Hero.HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			Hero.HeroObject targetHeroObject = heroData.GetHeroObjectByHeroID(_initArgs.targetHeroObjectId);
			// A missing hero stops Init after the stone entries are built; _targetHero stays null
			// and the UI is not filled.
			if (targetHeroObject == null)
			{
				return;
			}
			
			// Created before the hero loop because the filter below compares against _targetHero's
			// grade and id.
			_targetHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, targetHeroObject.heroProductTable, targetHeroObject.id, true);

			#region make material list (hero)
			// A hero is eligible when its grade is equal to or lower than the target's, it is
			// neither a term hero nor limited, and it is not in the HERO_SHIP state; the target
			// itself is skipped by id.
			foreach (HeroObject materialHeroObject in Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroObjects)
			{
				// not same hero
				if (materialHeroObject.heroProductTable.grade <= _targetHero.heroProductTable.grade && // same or less grade	
					   materialHeroObject.isTermHeroType == false && 
					   materialHeroObject.isLimited == false && 
					   materialHeroObject.state != Hero.HeroState.HERO_SHIP)
				{
					if (_targetHero.id == materialHeroObject.id)
					{
						// skip same hero
						continue;
					}
					
					_materialHeroObjectList.Add(materialHeroObject);
				}
			}
			#endregion
			
			// A max-level target keeps its model and material list, but no grid cells, costs or
			// bars are built.
			if (targetHeroObject.isMaxLevel == true)
			{
				return;
			}
			
			_totalExpectedHeroExp = _targetHero.exp;
			
			#region make heroes on right top panel
			heroGradeComponent.gameObject.SetActive(true);
			heroGradeComponent.Init(_targetHero.heroProductTable, true);
			
			// target's hero's bg color
			switch (_targetHero.heroProductTable.grade)
			{
				// GOLD and LEGEND share the gold card; any grade outside the named cases uses the
				// normal card.
				case (int)HeroGradeUI.HeroUiGrade.GOLD:
				case (int)HeroGradeUI.HeroUiGrade.LEGEND:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource< Texture2D >("GUIImages/Hero/HeroCard_gold");
				break;
				case (int)HeroGradeUI.HeroUiGrade.SILVER:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource< Texture2D >("GUIImages/Hero/HeroCard_silver");
				break;
				case (int)HeroGradeUI.HeroUiGrade.COPPER:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource< Texture2D >("GUIImages/Hero/HeroCard_copper");
				break;
				default:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource< Texture2D >("GUIImages/Hero/HeroCard_normal");
				break;
			}
			#endregion
			
			_currCheckCount = 0;
			
			// clear array for comparing
			_beforeEnhanceHeroInfo = new HeroInfoContainer();
			_afterEnhanceHeroInfo = new HeroInfoContainer();
			
			// Allows x-axis dragging only, and resets the drag position to the start so a reopened
			// window begins at the first cell.
			availableHeroGridPanel.scale = new Vector3(1, 0, 0);
			availableHeroGridPanel.SetDragAmount(0, 0, false);
			
			beforeExpBar.sliderValue = 0;
			afterExpBar.sliderValue = 0;
			
			_bottomHeroEnhanceMaterialList.Clear();
			_topHeroEnhanceMaterialList.Clear();
			
			beforeSelectionFrameGo.SetActive(true);
			afterSelectionFrameGo.SetActive(false);
			
			vipPremiumButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level);
			
			// NGUI updating start from here.
			UpdateEnhanceWindowUI(_targetHero.id);
			
			// make material grid.
			CreateBottomHeroEnhanceMaterialList(_materialHeroObjectList);
			
			// for compare before/after enhancement.
			_beforeEnhanceHeroInfo.level	= _targetHero.heroProductTable.level;
			_beforeEnhanceHeroInfo.hp		= _targetHero.heroProductTable.hp;
			_beforeEnhanceHeroInfo.dmg		= _targetHero.heroProductTable.attackDamage;
			// Floored to four decimals; for example, 0.56789 becomes floor(5678.9)/10000 = 0.5678.
			_beforeEnhanceHeroInfo.barPercent	= Mathf.Floor(heroData.GetHeroCurrentExpPercentage(_targetHero) * 10000) / 10000;
			
			if (targetHeroObject.termHeroType == Hero.TermHeroType.TERM_GROWTH)
			{
				termGrowthHeroGo.SetActive(true);
			}
			else
			{
				termGrowthHeroGo.SetActive(false);
			}
		}
		
		/// <summary>
		/// Tears down in a fixed order: the base close, then the model and the cells of both grids,
		/// and last the opener's callback, which is cleared so it fires once per Init.
		/// </summary>
		public override void Close()
		{
			base.Close();
			
			_currCheckCount = 0;
			
			heroGradeComponent.gameObject.SetActive(false);
			
			// Guarded because Init can return before _targetHero is created.
			if (_targetHero != null)
			{
				_targetHero.DestroyHeroGo();
				_targetHero = null;
			}
			
			DestroyAllHeroEnhanceMaterialInBottomList();
			DestroyAllHeroEnhanceMaterialInTopList();
			
			if (_initArgs.callbackObject != null)
			{
				_initArgs.callbackObject();
				_initArgs.callbackObject = null;
			}
		}
		
		/// <summary>
		/// Counts down each event banner on server time and hides it once its end time passes; the
		/// term-growth label is refreshed every frame while the target is a growth-only term hero.
		/// </summary>
		protected override void Update ()
		{
			if (_enchantEvent != null && enchantEventGo.activeSelf == true)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_enchantEvent.endTime);
				
				if (remainingTime > 0)
				{
					// The label is rebuilt only when the remaining time changes, which avoids
					// formatting a string on every frame.
					if (_oldEnhanceEventRemainingTime != remainingTime)
					{
						_oldEnhanceEventRemainingTime = remainingTime;
						enchantEventRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						                                                    JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldEnhanceEventRemainingTime));
					}
				}
				else
				{
					// Once the banner is hidden, the activeSelf check above stops further work for
					// this event.
					enchantEventGo.SetActive(false);
				}
			}
			
			if (_bonusHeroEnchantEvent != null && bonusHeroEnchantEventGo.activeSelf == true)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_bonusHeroEnchantEvent.endTime);
				
				if (remainingTime > 0)
				{
					if (_oldbonusHeroEnchantEventRemainingTime != remainingTime)
					{
						_oldbonusHeroEnchantEventRemainingTime = remainingTime;
						bonusHeroEnchantRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						                                                        JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldbonusHeroEnchantEventRemainingTime));
					}
				}
				else
				{
					bonusHeroEnchantEventGo.SetActive(false);
				}
			}
			
			if (_targetHero != null)
			{
				// Looked up again each frame so the term end follows the player's current hero
				// data.
				var targetHero = _targetHero.playerData.heroData.GetHeroObjectByHeroID(_initArgs.targetHeroObjectId);
				if (targetHero.isOnlyTermGrowthHeroType == true)
				{
					long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(targetHero.term_end_ts);
					
					if (remainingTime > 0)
					{
						termGrowthHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), 
			                                         JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0,remainingTime)));
					}
					else
					{
						// At or after the end time the label shows 0 instead of a negative time.
						termGrowthHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), 0);
					}
				}	
			}
		}
		
		#region creation function
		/// <summary>
		/// Builds a UI hero on heroModel for the given object and makes it the target; a null
		/// argument leaves the target unchanged.
		/// </summary>
		public void CreateHeroModel(HeroObject heroObject)
		{
			if (heroObject == null)
			{
				return;
			}
			
			_targetHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id, true);
		}
		
		private void CreateDataHeroEnhanceMaterialList()
		{
		}
		
		/// <summary>
		/// Sorts the list in place and instantiates cells only for the first visible slots; the
		/// remaining entries are bound later as the grid recycles cells. Heroes get checkbox cells
		/// with count 1, and stones get image-button cells with the player's stone count. In Init
		/// the argument is _materialHeroObjectList itself, so the bound below uses the same list.
		/// </summary>
		private void CreateBottomHeroEnhanceMaterialList(List<IHeroEnhanceMaterial> heroObjectsMaterial)
		{	
			SortHeroObjectList(heroObjectsMaterial);
			
			// For example, 12 entries and 8 visible slots give 8 cells.
			int maxCount = Mathf.Min(_materialHeroObjectList.Count, bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel());
			
			for (int i = 0; i < maxCount; i++)
			{
				
				if (heroObjectsMaterial[i] is HeroObject)
				{
					HeroObject materialHero = heroObjectsMaterial[i] as HeroObject;
					
					GameObject heroEnhanceMaterialGo = Instantiate(availableHeroListComponentPrefab) as GameObject;
					HeroEnhanceMaterial heroEnhanceMaterial = heroEnhanceMaterialGo.AddComponent<HeroEnhanceMaterial>();
					
					if (heroEnhanceMaterial == null)
					{
						return;
					}
					
					heroEnhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
					heroEnhanceMaterial.transform.localScale = new Vector3(1, 1, 1);
					heroEnhanceMaterial.transform.localPosition = Vector3.zero;
					
					// A cell whose Init returns false is destroyed and not tracked.
					if (heroEnhanceMaterial.Init(materialHero, 1, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS) == true)
					{
						_bottomHeroEnhanceMaterialList.Add(heroEnhanceMaterial);
					}
					else
					{
						Destroy(heroEnhanceMaterialGo);
						heroEnhanceMaterialGo = null;
					}
				}
				else if (heroObjectsMaterial[i] is ExpStones.ExpStone)
				{
					ExpStones.ExpStone expStoneMaterial = heroObjectsMaterial[i] as ExpStones.ExpStone;
					
					GameObject heroEnhanceMaterialGo = Instantiate(availableHeroListComponentPrefab) as GameObject;
					HeroEnhanceMaterial heroEnhanceMaterial = heroEnhanceMaterialGo.AddComponent<HeroEnhanceMaterial>();
					
					if (heroEnhanceMaterial == null)
					{
						return;
					}
					
					heroEnhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
					heroEnhanceMaterial.transform.localScale = new Vector3(1, 1, 1);
					heroEnhanceMaterial.transform.localPosition = Vector3.zero;
					
					// The count comes from the live stone data, not from _expStoneCount.
					int count = Controller.Main.instance.myPlayerDataManager.playerData.expStonesData.GetExpStonesCount(expStoneMaterial.grade);
					if (heroEnhanceMaterial.Init(expStoneMaterial, count, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS) == true)
					{
						_bottomHeroEnhanceMaterialList.Add(heroEnhanceMaterial);
					}
					else
					{
						Destroy(heroEnhanceMaterialGo);
						heroEnhanceMaterialGo = null;
					}
				}
			}
			
			// From here on, the grid calls OnItemChangeHandler to rebind recycled cells.
			bottomHeroEnhanceMaterialGrid.onItemChangeHandler = OnItemChangeHandler;
			
			// With fewer than five cells, dragging is turned off by a zero scale; otherwise only
			// x-axis dragging is kept.
			if (_bottomHeroEnhanceMaterialList.Count < 5)
			{
				availableHeroGridPanel.scale = Vector3.zero;
			}
			else
			{
				availableHeroGridPanel.scale = Vector3.right;
			}
			
			bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(0, true);
		}
		#endregion
		
		/// <summary>
		/// Returns true while the current selection still leaves the target below max level, so
		/// callers may let the player add more. It adds the exp of every top cell to the hero's
		/// current exp, converts the total to a level with the grade's table, and compares that
		/// level with maxLevel. A missing target also returns false.
		/// </summary>
		public bool isEnhance()
		{
			Hero.HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			// Uses _targetHero.id, so it must be called only after Init has created the target.
			Hero.HeroObject targetCurrentObject = heroData.GetHeroObjectByHeroID(_targetHero.id);
			
			if (targetCurrentObject == null)
			{
				return false;
			}
			
			int	targetGrade = targetCurrentObject.heroProductTable.grade;
			int targetExp = targetCurrentObject.exp;
			int expStoneExp = 0;
			int resultExp = 0;
			
			for (int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStones.ExpStone)
				{
					expStoneExp += _topHeroEnhanceMaterialList[i].GetTotalValue(targetCurrentObject);
				}
				else if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject)
				{
					targetExp += _topHeroEnhanceMaterialList[i].GetTotalValue(targetCurrentObject);
				}
			}
			
			resultExp = targetExp + expStoneExp;
			int targetLevel = Hero.HeroTable.instance.GetHeroLevelFromExp(targetGrade, resultExp);
			
			// character should be upgraded.
			if (targetLevel >= targetCurrentObject.maxLevel)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		// UI updater after dequeuing the hero enhance list
		public void UpdateEnhanceWindowUI(string targetHeroObjectId)
		{
			// Recomputes the whole preview from the top list rather than from running totals. Hero
			// exp and stone exp are summed separately because GetHeroEnhanceCost takes them apart,
			// and the same pass fills the cost fields that EnhanceHero reads. It must run after
			// each selection change and after an enhance result.
			Hero.HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			Hero.HeroObject targetCurrentObject = heroData.GetHeroObjectByHeroID(targetHeroObjectId);
			
			if (targetCurrentObject == null)
			{
				return;
			}
			
			int			targetGrade			= targetCurrentObject.heroProductTable.grade;
			int			targetLevelBefore	= targetCurrentObject.level;
			int			targetLevelAfter	= 0;
			int			targetExpBefore		= targetCurrentObject.exp;
			int			expStoneExp			= 0;
			int			targetExpAfter		= 0;
			
			float	targetExpPercentBefore		= 0;
			float	targetExpPercentAfter		= 0;
			
			targetExpPercentBefore	= heroData.GetHeroCurrentExpPercentage(targetCurrentObject);
			
			for (int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStones.ExpStone)
				{
					expStoneExp += _topHeroEnhanceMaterialList[i].GetTotalValue(targetCurrentObject);
				}
				else if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject)
				{
					// targetExpBefore ends as the current exp plus the hero material exp, so the
					// hero share passed to the cost call is its difference from
					// targetCurrentObject.exp.
					targetExpBefore += _topHeroEnhanceMaterialList[i].GetTotalValue(targetCurrentObject);
				}
			}
			
			targetExpAfter = targetExpBefore + expStoneExp;
			
			// Example: with current exp 500, hero materials worth 300 and stones worth 200, the
			// cost call gets 300 from heroes and 200 from stones, and the preview level uses 1000.
			heroData.GetHeroEnhanceCost(targetCurrentObject, (targetExpBefore - targetCurrentObject.exp), expStoneExp, out _premiumEnhanceCostInGem, out _normalEnhanceCostInResource);
			
			targetLevelAfter = Hero.HeroTable.instance.GetHeroLevelFromExp(targetGrade, targetExpAfter);
			
			// character should be upgraded.
			if (targetLevelAfter >= targetCurrentObject.maxLevel)
			{
				// The preview is capped at maxLevel with a full bar.
				targetLevelAfter = targetCurrentObject.maxLevel;
				targetExpPercentAfter = 1f;
			}
			else
			{
				targetExpPercentAfter = heroData.GetHeroCurrentExpPercentage(targetGrade, targetLevelAfter, targetExpAfter);
			}
			
			controlModelLabel.text		= string.Format("{0}(Lv{1}/{2})", targetCurrentObject.heroName, targetCurrentObject.heroProductTable.level, targetCurrentObject.maxLevel);
			beforeLevelLabel.text		= string.Format("Lv{0}", targetLevelBefore);
			afterLevelLabel.text		= string.Format("Lv{0}", targetLevelAfter);
			
			// Floored to two decimals as a percent; for example, 0.123456 gives floor(1234.56)/100
			// = 12.34%.
			beforePercentLabel.text		= string.Format("{0}%", Mathf.Floor(targetExpPercentBefore * 10000) / 100);
			afterPercentLabel.text		= string.Format("{0}%", Mathf.Floor(targetExpPercentAfter * 10000) / 100);
			
			if (targetLevelAfter == targetCurrentObject.maxLevel)
			{
				// Replaces the percent text when the preview reaches max level.
				afterPercentLabel.text = "MAX";
			}
			
			// Transcended heroes pay in aether and other heroes in nectar; the same choice sets
			// the resource icon at the end.
			int totResourceInfo = targetCurrentObject.isTranscended == true ?
				    Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether :
				    Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
			
			if (_normalEnhanceCostInResource > totResourceInfo)
			{
				// NGUI color markup paints the cost red when the player holds less than it.
				normalPriceLabel.text = string.Format("[FF0000]{0}[-]", _normalEnhanceCostInResource);
			}
			else
			{
				normalPriceLabel.text = _normalEnhanceCostInResource.ToString();
			}
			
			if (_premiumEnhanceCostInGem > Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
			{
				premiumPriceLabel.text = string.Format("[FF0000]{0}[-]", _premiumEnhanceCostInGem);
			}
			else
			{
				premiumPriceLabel.text = _premiumEnhanceCostInGem.ToString();
			}
			
			// A hero already at max level shows both bars full.
			if (targetCurrentObject.isMaxLevel == true)
			{
				beforeExpBar.sliderValue = 1;
				afterExpBar.sliderValue = 1;
			}
			else
			{
				// The bars are rounded to four decimals, while the labels above are floored.
				beforeExpBar.sliderValue = Mathf.Round(targetExpPercentBefore * 10000) / 10000;
				afterExpBar.sliderValue = Mathf.Round(targetExpPercentAfter * 10000) / 10000;
			}
			
			if (targetCurrentObject.termHeroType == Hero.TermHeroType.TERM_GROWTH)
			{
				termGrowthHeroGo.SetActive(true);
			}
			else
			{
				termGrowthHeroGo.SetActive(false);
			}
			
			// FIX : Sometimes updating fails. It needs a delayed update.
			StartCoroutine(UpdateHeroEnhanceGrid());
			
			resourceSprite.spriteName = targetCurrentObject.isTranscended == true ? "CommonIcon_Resource_Aether" : "CommonIcon_Resource_Nectar";
		}
		
		/// <summary>
		/// Resumes on the next frame and then asks the grid to reposition.
		/// </summary>
		private IEnumerator UpdateHeroEnhanceGrid()
		{
			yield return null;
			
			topHeroEnhanceMaterialGrid.repositionNow = true;
		}
		#endregion
		
		#region hero enhancement
		/// <summary>
		/// Checks run in order: a pending request, a missing target, an empty top list or more than
		/// MAX_COUNT cells return silently, and an expired term hero gets a message instead.
		/// Materials are expanded to one entry per unit. A premium enhance needs gems; a normal
		/// enhance needs nectar or aether and offers a gem purchase for any shortfall.
		/// </summary>
		private void EnhanceHero(bool isPremium)
		{
			if (_isHeroEnhanceAllowed == false)
			{
				return;
			}
			
			if (_targetHero == null)
			{
				return;
			}
			
			if (_topHeroEnhanceMaterialList.Count == 0)
			{
				return;
			}

			if (_topHeroEnhanceMaterialList.Count > MAX_COUNT)
			{
				return;
			}
			
			Hero.HeroObject targetHeroObject = _targetHero.playerData.heroData.GetHeroObjectByHeroID(_initArgs.targetHeroObjectId);
			// The live object is checked because term expiry depends on the server time at the
			// moment of the click.
			if (targetHeroObject.isTermHeroType == true)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(targetHeroObject.term_end_ts);
				if (remainingTime <= 0)
				{
					switch (targetHeroObject.termHeroType)
					{
						case Hero.TermHeroType.TERM:
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5f);
							break;
						case Hero.TermHeroType.TERM_GROWTH:
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero1), 5f);
							break;
						default:
							break;
					}
					return;
				}
			}
			
			// change materials to herObject.
			List<IHeroEnhanceMaterial> materialList = new List<IHeroEnhanceMaterial>();
			
			// Expansion example: cells [stone ×3, hero A] give [stone, stone, stone, A].
			for (int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				HeroEnhanceMaterial tHeroEnhanceMaterial  = _topHeroEnhanceMaterialList[i];
				IHeroEnhanceMaterial heroEnhanceMaterial = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial;
				
				for (int j = 0; j < tHeroEnhanceMaterial.count; j++)
				{
					materialList.Add(heroEnhanceMaterial);
				}
			}
			
			if (isPremium == true)
			{
				if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem >= _premiumEnhanceCostInGem)
				{
					// Heroes used as material leave the bottom source list before the request;
					// stone entries are handled by the top and bottom counters.
					foreach(IHeroEnhanceMaterial eachMaterial in materialList)
					{
						if (eachMaterial is HeroObject)
						{
							HeroObject heroObject = eachMaterial as HeroObject;
							
							_materialHeroObjectList.Remove(heroObject);
						}
					}
					
					// Blocks new requests until EnhanceResultCallback runs.
					_isHeroEnhanceAllowed = false;
					Controller.Main.instance.buildController.myPlayerData.heroData.EnhanceHero(_targetHero, materialList, isPremium, EnhanceResultCallback);
				}
				else
				{
					TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
					initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem);
					initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem_Desc);
					initArgs.resourceType = BasePopup.ResourceType.NONE;
					initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
					initArgs.firstButtonClickHandler = OnClickOkButtonForBuyResource;
					// The popup's OK button passes true back, which sends
					// OnClickOkButtonForBuyResource to the gem shop.
					initArgs.firstButtonArg = isPremium;
					initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					initArgs.secondButtonClickHandler = OnClickCancelButtonForBuyResource;
					
					PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
				}
			}
			else
			{
				int totResourceInfo;
				LocalizationType loc1,loc2,loc3;
				NguiController.CostType costType;
				
				// Default - nectar
				totResourceInfo = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
				loc1 = LocalizationType.SystemMessage_NotEnoughNectar;
				loc2 = LocalizationType.Resource_Nectar;
				loc3 = LocalizationType.Resource_NectarCount;
				costType = NguiController.CostType.NECTAR;
				
				if (_targetHero.isTranscended == true)
				{
					// aether
					totResourceInfo = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;
					loc1 = LocalizationType.ServerError_NotEnoughAether;
					loc2 = LocalizationType.Resource_Aether;
					loc3 = LocalizationType.Resource_AetherCount;
					costType = NguiController.CostType.AETHER;
				}
				
				if (totResourceInfo < _normalEnhanceCostInResource)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(loc1), 5f);
					return;
				}
				
				int totRes = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
				
				if (_targetHero.isTranscended == true)
				{
					totRes = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
				}
				
				// If the player holds enough of the resource, the request goes out now; otherwise
				// the shortfall is priced in gems.
				if (totRes >= _normalEnhanceCostInResource)
				{
					foreach(IHeroEnhanceMaterial eachMaterial in materialList)
					{
						if (eachMaterial is HeroObject)
						{
							HeroObject heroObject = eachMaterial as HeroObject;
							
							_materialHeroObjectList.Remove(heroObject);
						}
					}
					
					_isHeroEnhanceAllowed = false;
					Controller.Main.instance.buildController.myPlayerData.heroData.EnhanceHero(_targetHero, materialList, isPremium, EnhanceResultCallback);
				}
				else
				{
					// need more resource
					int needResource = _normalEnhanceCostInResource - totRes;
					// Example: a cost of 1000 with 600 held gives needResource 400, which
					// CalcResourceToGem converts to gems for the nectar or aether cost type.
					int needGem = Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(needResource, costType);

					string resTitle = LocalizationTable.instance.GetString(loc2);
					string resContents = string.Format(LocalizationTable.instance.GetString(loc3), needResource.ToString("#,0"));
					
					TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
					initArgs.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedResource), resTitle);
					initArgs.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedResource_Desc), resContents);
					initArgs.resourceType = BasePopup.ResourceType.GEM;
					
					if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < needGem)
					{
						// The price text turns red when the player lacks even the gems, but the
						// popup still opens.
						initArgs.firstButtonText = "[FF0000]" + needGem.ToString("#,0");
					}
					else
					{
						initArgs.firstButtonText = needGem.ToString("#,0");
					}
					
					initArgs.firstButtonClickHandler = OnClickOkButtonForBuyResource;
					// false routes the OK handler to buying the missing resource with gems.
					initArgs.firstButtonArg = isPremium;
					initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					initArgs.secondButtonClickHandler = OnClickCancelButtonForBuyResource;
					
					PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
				}
			}
		}
		
		/// <summary>
		/// A hero counts as placed when currentBgHeroTemple is set; OnClickHeroEnhanceListButton
		/// asks for confirmation before using such a hero.
		/// </summary>
		private bool IsPlacedHeroObject(HeroObject heroObject)
		{
			if (heroObject.currentBgHeroTemple != null)
			{
				return true;
			}
			return false;
		}
		#endregion
		
		#region Top/Bottom Material events
		public void DeleteHeroEnhanceMaterialInBottomList(HeroObject materialHeroObject)
		{
			
		}
		
		/// <summary>
		/// Destroys and forgets the bottom cells; _materialHeroObjectList is left as it is.
		/// </summary>
		private void DestroyAllHeroEnhanceMaterialInBottomList()
		{
			for (int i = 0; i < _bottomHeroEnhanceMaterialList.Count; i++)
			{
				if (_bottomHeroEnhanceMaterialList[i].gameObject != null)
				{
					Destroy(_bottomHeroEnhanceMaterialList[i].gameObject);
				}	
			}
			
			_bottomHeroEnhanceMaterialList.Clear();
		}
		
		/// <summary>
		/// A stone of an already selected grade raises that cell's count. A new grade, or any hero,
		/// creates a new top cell and raises _currCheckCount. The MAX_COUNT limit is enforced by
		/// the caller, not here. Both kinds swap the selection frames and show the VIP label only
		/// when the VIP effect is on and its reward table gives a positive enhance exp bonus.
		/// </summary>
		public void AddHeroEnhanceMaterialInTopList(IHeroEnhanceMaterial heroEnhanceMaterial)
		{
			if (heroEnhanceMaterial is ExpStones.ExpStone)
			{
				ExpStones.ExpStone expStoneMaterial = heroEnhanceMaterial as ExpStones.ExpStone;
				if (expStoneMaterial == null)
				{
					return;
				}
				beforeSelectionFrameGo.SetActive(false);
				afterSelectionFrameGo.SetActive(true);

				var vipData = Controller.Main.instance.myPlayerDataManager.playerData.vipData;
				var vipRewardTable = Vip.VipTable.instance.GetVipRewardTable(vipData.grade);
				
				vipPremiumButtonLabel.gameObject.SetActive(
					vipData.isVipEffectOn && vipRewardTable != null && vipRewardTable.heroEnhanceExpBonus > 0);

				if (IsMaterialRegisteredInTopList(heroEnhanceMaterial) == true)
				{
					HeroEnhanceMaterial sameMaterialInTopList = GetSameTypeExpStoneMaterialFromTopList(heroEnhanceMaterial);
					if (sameMaterialInTopList != null)
					{
						sameMaterialInTopList.count++;
					}
				}
				else
				{
					_currCheckCount++;
					
					GameObject heroEnhanceMaterialGo = Instantiate(selectedHeroListComponentPrefab) as GameObject;
					HeroEnhanceMaterial heroEnhanceMaterial2 = heroEnhanceMaterialGo.AddComponent<HeroEnhanceMaterial>();
					heroEnhanceMaterial2 = heroEnhanceMaterialGo.GetComponent<HeroEnhanceMaterial>();
					
					heroEnhanceMaterial2.transform.parent = topHeroEnhanceMaterialGrid.transform;
					heroEnhanceMaterial2.transform.localScale = new Vector3(0.7f, 0.7f, 1);
					heroEnhanceMaterial2.transform.localPosition = Vector3.zero;
					heroEnhanceMaterial2.Init(expStoneMaterial, 1, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS);
					
					_topHeroEnhanceMaterialList.Add(heroEnhanceMaterial2);
					
					topHeroEnhanceMaterialGrid.repositionNow = true;
					
					_totalExpectedHeroExp += expStoneMaterial.GetHeroEnhanceMaterialValue(_targetHero.heroProductTable.grade);
				}
				
				_totalExpectedHeroExp += expStoneMaterial.GetHeroEnhanceMaterialValue(_targetHero.heroProductTable.grade);
				
				// Each stone moved up takes one stone from the bottom cell of its grade, which may
				// remove that cell.
				DelExpStoneCounterInBottomList(heroEnhanceMaterial as ExpStones.ExpStone);
			}
			else if (heroEnhanceMaterial is HeroObject)
			{
				HeroObject HeroObjectMaterial = heroEnhanceMaterial as HeroObject;
				if (HeroObjectMaterial == null)
				{
					return;
				}
				
				// Heroes are never merged, so every hero adds a cell.
				_currCheckCount++;
				
				beforeSelectionFrameGo.SetActive(false);
				afterSelectionFrameGo.SetActive(true);

				var vipData = Controller.Main.instance.myPlayerDataManager.playerData.vipData;
				var vipRewardTable = Vip.VipTable.instance.GetVipRewardTable(vipData.grade);
				
				vipPremiumButtonLabel.gameObject.SetActive(
					vipData.isVipEffectOn && vipRewardTable != null && vipRewardTable.heroEnhanceExpBonus > 0);

				GameObject heroEnhanceMaterialGo = Instantiate(selectedHeroListComponentPrefab) as GameObject;
				HeroEnhanceMaterial heroEnhanceMaterial2 = heroEnhanceMaterialGo.AddComponent<HeroEnhanceMaterial>();
				heroEnhanceMaterial2 = heroEnhanceMaterialGo.GetComponent<HeroEnhanceMaterial>();
				
				heroEnhanceMaterial2.transform.parent = topHeroEnhanceMaterialGrid.transform;
				heroEnhanceMaterial2.transform.localScale = new Vector3(0.7f, 0.7f, 1);
				heroEnhanceMaterial2.transform.localPosition = Vector3.zero;
				heroEnhanceMaterial2.Init(HeroObjectMaterial, 1, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS);
				
				_topHeroEnhanceMaterialList.Add(heroEnhanceMaterial2);
				
				topHeroEnhanceMaterialGrid.repositionNow = true;
				
				_totalExpectedHeroExp += HeroObjectMaterial.heroData.GetExpectedHeroExp(_targetHero, HeroObjectMaterial);
			}
		}
		
		/// <summary>
		/// Heroes always return false because each hero gets its own cell; a stone returns true
		/// when a cell of its grade exists.
		/// </summary>
		private bool IsMaterialRegisteredInTopList(IHeroEnhanceMaterial material)
		{
			if (material is HeroObject)
			{
				return false;
			}
			else if (material is ExpStones.ExpStone)
			{
                ExpStones.ExpStone expStoneMaterial = material as ExpStones.ExpStone;
				
				for (int i= 0; i < _topHeroEnhanceMaterialList.Count; i++)
				{
					if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStones.ExpStone)
					{
						ExpStones.ExpStone registedMaterial = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as ExpStones.ExpStone;
						if (registedMaterial.grade == expStoneMaterial.grade)
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Uses the same grade match as above but returns the cell itself; it returns null for
		/// heroes or when no cell matches.
		/// </summary>
		private HeroEnhanceMaterial GetSameTypeExpStoneMaterialFromTopList(IHeroEnhanceMaterial heroEnhanceMaterial)
		{
			if (!(heroEnhanceMaterial is ExpStones.ExpStone))
			{
                return null;
			}
			
			for (int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStones.ExpStone)
				{
					ExpStones.ExpStone registedMaterial = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as ExpStones.ExpStone;
					if (registedMaterial.grade == (heroEnhanceMaterial as ExpStones.ExpStone).grade)
					{
						return _topHeroEnhanceMaterialList[i];
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Removes one unit. The matching cell (same stone grade or same hero id, the last match if
		/// several) is destroyed when its count is 1; otherwise its stone count drops by one. Each
		/// stone unit removed is given back to the bottom grid through
		/// AddExpStoneCounterInBottomList. No match does nothing.
		/// </summary>
		public void DeleteHeroEnhanceMaterialInTopList(IHeroEnhanceMaterial heroEnhanceMaterial)
		{
			HeroEnhanceMaterial heroEnhanceMaterial2 = null;
			
			for (int i= 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				if (heroEnhanceMaterial is ExpStones.ExpStone)
				{
					ExpStones.ExpStone expStoneMaterial = heroEnhanceMaterial as ExpStones.ExpStone;
					
					if (expStoneMaterial == null)
					{
						return;
					}
					
					if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStones.ExpStone)
					{
						ExpStones.ExpStone registedMaterial = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as ExpStones.ExpStone;
						
						if (registedMaterial == null)
						{
							return;
						}
						
						if (expStoneMaterial.grade == registedMaterial.grade)
						{
							heroEnhanceMaterial2 = _topHeroEnhanceMaterialList[i];
						}
					}
				}
				else if (heroEnhanceMaterial is HeroObject)
				{
					HeroObject heroObject = heroEnhanceMaterial as HeroObject;
					if (heroObject == null)
					{
						return;
					}
					
					if (_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject)
					{
						HeroObject heroObject2 = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as HeroObject;
						
						if (heroObject2 == null)
						{
							return;
						}
						
						if (heroObject2.id == heroObject.id)
						{
							heroEnhanceMaterial2 = _topHeroEnhanceMaterialList[i];
						}
					}
				}
			}
			
			if (heroEnhanceMaterial2 != null)
			{
				if (heroEnhanceMaterial2.count == 1)
				{
					// Unparented before Destroy because Unity destroys objects at the end of the
					// frame, and the grid reposition would still see the child.
					heroEnhanceMaterial2.transform.parent = null;
					
					Destroy(heroEnhanceMaterial2.gameObject);
					
					_topHeroEnhanceMaterialList.Remove(heroEnhanceMaterial2);
					
					topHeroEnhanceMaterialGrid.repositionNow = true;
					
					if (heroEnhanceMaterial2.heroEnhanceMaterial is ExpStones.ExpStone)
					{
						ExpStones.ExpStone expStoneMaterial = heroEnhanceMaterial2.heroEnhanceMaterial as ExpStones.ExpStone;
						_totalExpectedHeroExp -= expStoneMaterial.GetHeroEnhanceMaterialValue(_targetHero.heroProductTable.grade);
						
						AddExpStoneCounterInBottomList(expStoneMaterial);
					}
					else if (heroEnhanceMaterial2.heroEnhanceMaterial is HeroObject)
					{
						HeroObject heroObject = heroEnhanceMaterial2.heroEnhanceMaterial as HeroObject;
						_totalExpectedHeroExp -= heroObject.heroData.GetExpectedHeroExp(_targetHero, heroObject);
					}
					
					_currCheckCount--;
					
					// When the last cell is gone, the placeholder frame returns.
					if (_currCheckCount == 0)
					{
						beforeSelectionFrameGo.SetActive(true);
						afterSelectionFrameGo.SetActive(false);
					}
				}
				else if (heroEnhanceMaterial2.heroEnhanceMaterial is ExpStones.ExpStone)
				{
					// Hero cells always have count 1, so only stones reach this branch.
					heroEnhanceMaterial2.count--;
					
					_totalExpectedHeroExp -= heroEnhanceMaterial2.GetSingleValue(_targetHero);
					
					AddExpStoneCounterInBottomList(heroEnhanceMaterial2.heroEnhanceMaterial as ExpStones.ExpStone);
				}
			}
		}
		
		/// <summary>
		/// Resets the counters along with destroying the cells; the list is cleared after the loop
		/// so indexes stay valid.
		/// </summary>
		public void DestroyAllHeroEnhanceMaterialInTopList()
		{
			for (int i= 0; i < _topHeroEnhanceMaterialList.Count; i++)
			{
				Destroy(_topHeroEnhanceMaterialList[i].gameObject);
			}
			
			_currCheckCount = 0;
			
			_totalExpectedHeroExp = 0;
			
			_topHeroEnhanceMaterialList.Clear();
		}
		
		/// <summary>
		/// Only instantiated bottom cells are unchecked; a hero bound to no visible cell gets its
		/// state from OnItemChangeHandler when it scrolls in.
		/// </summary>
		public void UncheckHeroEnhanceMaterialInBottomList(HeroObject heroObject)
		{
			for (int i = 0; i < _bottomHeroEnhanceMaterialList.Count; i++)
			{
				if (_bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStones.ExpStone)
				{
					continue;
				}
				else if (_bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject)
				{
					HeroObject prevHeroObjectMaterial = _bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial as HeroObject;
					
					if (prevHeroObjectMaterial == null)
					{
						return;
					}
					
					if (prevHeroObjectMaterial.id == heroObject.id)
					{
						_bottomHeroEnhanceMaterialList[i].heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Gives one stone back to the bottom grid. inputGradeCount is 1 for the returned stone
		/// plus the stones of that grade still selected. When it equals the owned count, the bottom
		/// cell had reached zero and been removed, so the entry is re-added. Example: with 3 owned
		/// and all 3 selected, removing one leaves 2 selected, and 1 + 2 = 3, so the entry returns
		/// with count 1. Otherwise the existing bottom cell's count goes up by one.
		/// </summary>
		private void AddExpStoneCounterInBottomList(ExpStones.ExpStone expStone)
		{
			ExpStones.ExpStonesData expStonesData = Controller.Main.instance.myPlayerDataManager.playerData.expStonesData;
			int ExpStoneCount = expStonesData.GetExpStonesCount(expStone.grade);
			
			int inputGradeCount = 1;
			
			foreach(HeroEnhanceMaterial heroEnhanceMaterial in _topHeroEnhanceMaterialList)
			{
				if (heroEnhanceMaterial.heroEnhanceMaterial is ExpStones.ExpStone)
				{
					ExpStones.ExpStone expStonesInTopList = heroEnhanceMaterial.heroEnhanceMaterial as ExpStones.ExpStone;
					if (expStonesInTopList.grade == expStone.grade)
					{
						inputGradeCount += heroEnhanceMaterial.count;
					}
				}
			}
			
			if (inputGradeCount == ExpStoneCount)
			{
				// The stone is added back to the data source first; the count check then decides
				// whether a real cell must be made or a refresh is enough.
				_materialHeroObjectList.Add(expStone);
				
				// A new cell is instantiated only while the list fits in the visible slots; beyond
				// that, the recycled cells rebind on Refresh.
				if (_materialHeroObjectList.Count <= bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel())
				{
					GameObject heroEnhanceMaterialGo = Instantiate(availableHeroListComponentPrefab) as GameObject;
					HeroEnhanceMaterial heroEnhanceMaterial = heroEnhanceMaterialGo.AddComponent<HeroEnhanceMaterial>();
					
					if (heroEnhanceMaterial == null)
					{
						return;
					}
					
					heroEnhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
					heroEnhanceMaterial.transform.localScale = new Vector3(1, 1, 1);
					heroEnhanceMaterial.transform.localPosition = Vector3.zero;

					if (heroEnhanceMaterial.Init(expStone, 1, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS) == true)
					{
						_bottomHeroEnhanceMaterialList.Add(heroEnhanceMaterial);
						
						// The cell is set to 1 after Init, for the one stone just returned from
						// the top list.
						heroEnhanceMaterial.count = 1;
						
						SortHeroObjectList(_materialHeroObjectList);
						bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(_bottomHeroEnhanceMaterialList.Count, true);
						bottomHeroEnhanceMaterialGrid.Refresh();
					}
					else
					{
						Destroy(heroEnhanceMaterialGo);
						heroEnhanceMaterialGo = null;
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
				foreach(HeroEnhanceMaterial heroEnhanceMaterial in _bottomHeroEnhanceMaterialList)
				{
					if (heroEnhanceMaterial.heroEnhanceMaterial is ExpStones.ExpStone)
					{
						ExpStones.ExpStone expStonesInTopList = heroEnhanceMaterial.heroEnhanceMaterial as ExpStones.ExpStone;
						if (expStone.grade == expStonesInTopList.grade)
						{
							heroEnhanceMaterial.count++;
							
							// Capped so the count never shows more stones than the player owns.
							if (heroEnhanceMaterial.count >= ExpStoneCount)
							{
								heroEnhanceMaterial.count = ExpStoneCount;
							}
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Takes one stone from the bottom cell of the stone's grade, stopping at the first cell of
		/// that grade. At zero the entry leaves _materialHeroObjectList. If the remaining list fits
		/// in the visible slots, the cell itself is destroyed after the loop; otherwise a sort and
		/// refresh rebind the recycled cells.
		/// </summary>
		private void DelExpStoneCounterInBottomList(ExpStones.ExpStone expStone)
		{
			HeroEnhanceMaterial expStoneEnhanceMaterial = null;
			
			foreach(HeroEnhanceMaterial heroEnhanceMaterial in _bottomHeroEnhanceMaterialList)
			{
				if (heroEnhanceMaterial.heroEnhanceMaterial is ExpStones.ExpStone)
				{
					ExpStones.ExpStone expStonesInTopList = heroEnhanceMaterial.heroEnhanceMaterial as ExpStones.ExpStone;
					if (expStone.grade == expStonesInTopList.grade)
					{
						heroEnhanceMaterial.count--;
						
						if (heroEnhanceMaterial.count == 0)
						{
							_materialHeroObjectList.Remove(heroEnhanceMaterial.heroEnhanceMaterial);
							
							if (_materialHeroObjectList.Count <= bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel())
							{
								expStoneEnhanceMaterial = heroEnhanceMaterial;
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
			// The cell is removed after the foreach, because removing it from
			// _bottomHeroEnhanceMaterialList inside the loop would break enumeration.
			if (expStoneEnhanceMaterial != null)
			{
				_bottomHeroEnhanceMaterialList.Remove(expStoneEnhanceMaterial);
				expStoneEnhanceMaterial.transform.parent = null;
				Destroy(expStoneEnhanceMaterial.gameObject);
				bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(_materialHeroObjectList.Count, true);
				
				SortHeroObjectList(_materialHeroObjectList);
				bottomHeroEnhanceMaterialGrid.Refresh();
			}
		}
		
		/// <summary>
		/// Sorts in place: stones first in descending grade, then heroes in ascending grade, level,
		/// name and id. Example: stones of grade 1 and 3 with heroes of grade 2 and 1 sort as stone
		/// 3, stone 1, hero grade 1, hero grade 2. The id tie-break gives heroes a full order even
		/// though List.Sort is not stable.
		/// </summary>
		private void SortHeroObjectList(List<IHeroEnhanceMaterial> list)
		{
			list.Sort((cmp1,cmp2) =>
			          {
					if (cmp1 is ExpStones.ExpStone
						&& cmp2 is ExpStones.ExpStone)
					{
						// descending order
						return (cmp2 as ExpStones.ExpStone).grade.CompareTo((cmp1 as ExpStones.ExpStone).grade);
					}
					else if (cmp1 is HeroObject
					         && cmp2 is HeroObject)
					{
						HeroProductTable heroProduct1 = (cmp1 as HeroObject).heroProductTable;
						HeroProductTable heroProduct2 = (cmp2 as HeroObject).heroProductTable;

						if (heroProduct1.grade == heroProduct2.grade)
						{
							if (heroProduct1.level == heroProduct2.level)
							{
								if (heroProduct1.name == heroProduct2.name)
								{
									return (cmp1 as HeroObject).id.CompareTo((cmp2 as HeroObject).id);
								}
								return heroProduct1.name.CompareTo(heroProduct2.name);
							}
							return heroProduct1.level.CompareTo(heroProduct2.level);
						}
						return heroProduct1.grade.CompareTo(heroProduct2.grade);
					}
					else if (cmp1 is ExpStones.ExpStone)
					{
						// A stone compared with a hero sorts the stone first; the next branch is
						// the mirror case.
						return -1;
					}
					else if (cmp2 is ExpStones.ExpStone)
					{
						return 1;
					}
					
					// Reached only for items that are neither a stone nor a hero.
					return 0;
				});
		}
		#endregion
		
		#region callbacks
		/// <summary>
		/// Re-enables enhancing first, so even a null result lets the player try again. It records
		/// the after info and collects the top cells into a separate list, since deleting while
		/// iterating the top list would break the foreach. It then deletes each cell once,
		/// refreshes the preview for the result id and pushes the result window with both info
		/// containers.
		/// </summary>
		private void EnhanceResultCallback(HeroObject enhanceResultHeroObject, float enhanceExp, string jackpotId, bool isPremium)
		{
			_isHeroEnhanceAllowed = true;
			
			if (enhanceResultHeroObject == null)
			{
				return;
			}
			
			if (_targetHero != null)
			{
				// The model is destroyed, but _targetHero keeps its id for later lookups.
				_targetHero.DestroyHeroGo();
			}
			
			// for compare before/after enhancement.
			_afterEnhanceHeroInfo.level	= enhanceResultHeroObject.heroProductTable.level;
			_afterEnhanceHeroInfo.hp		= enhanceResultHeroObject.heroProductTable.hp;
			_afterEnhanceHeroInfo.dmg		= enhanceResultHeroObject.heroProductTable.attackDamage;
			_afterEnhanceHeroInfo.barPercent	= Mathf.Floor(Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCurrentExpPercentage(enhanceResultHeroObject) * 10000) / 10000;
			
			if (enhanceResultHeroObject.isTermHeroType == false) 
			{
			// The new level is reported to the achievement counter only for non-term heroes.
			Controller.Main.instance.myPlayerDataManager.playerData.achievementData.UpdateAchievementCount("count_transcendLevel", _afterEnhanceHeroInfo.level);
			}
			
			// Holds one entry per top cell, not per unit, and is also handed to the result window
			// as the material list.
			List<IHeroEnhanceMaterial> eachMaterial = new List<IHeroEnhanceMaterial>();
			
			// delete
			foreach (HeroEnhanceMaterial heroEnhanceMaterialsTop in _topHeroEnhanceMaterialList)
			{
				if (heroEnhanceMaterialsTop.heroEnhanceMaterial is ExpStones.ExpStone)
				{
					ExpStones.ExpStone expStoneMaterial = heroEnhanceMaterialsTop.heroEnhanceMaterial as ExpStones.ExpStone;
					if (expStoneMaterial == null)
					{
						return;
					}
					eachMaterial.Add(expStoneMaterial);
				}
				else if (heroEnhanceMaterialsTop.heroEnhanceMaterial is HeroObject)
				{
					HeroObject heroObjectMaterial = heroEnhanceMaterialsTop.heroEnhanceMaterial as HeroObject;
					if (heroObjectMaterial == null)
					{
						return;
					}
					eachMaterial.Add(heroObjectMaterial);
				}
			}
			
			for (int i = 0; i < eachMaterial.Count; i++)
			{
				if (eachMaterial[i] is ExpStones.ExpStone)
				{
					ExpStones.ExpStone expStoneMaterial = eachMaterial[i] as ExpStones.ExpStone;
					DeleteHeroEnhanceMaterialInTopList(expStoneMaterial);
				}
				else if (eachMaterial[i] is HeroObject)
				{
					HeroObject heroObjectMaterial = eachMaterial[i] as HeroObject;
					DeleteHeroEnhanceMaterialInTopList(heroObjectMaterial);
				}
			}
			
			_totalExpectedHeroExp = enhanceExp;
			
			UpdateEnhanceWindowUI(enhanceResultHeroObject.id);
			
			// Returns the bottom grid to its start position.
			availableHeroGridPanel.SetDragAmount(0, 0, false);
			
			HeroEnhanceResultWindow.InitArguments initArgs = new HeroEnhanceResultWindow.InitArguments();
			initArgs.beforeEnhanceHeroInfo = _beforeEnhanceHeroInfo;
			initArgs.afterEnhanceHeroInfo = _afterEnhanceHeroInfo;
			initArgs.targetHeroObject = enhanceResultHeroObject;
			initArgs.materialHeroObjects = eachMaterial;
			
			initArgs.jackpotId = jackpotId;
			initArgs.isPremium = isPremium;
			initArgs.clickOkButtonHandler = OnClickOkButtonFromResult;
			
			WindowManager.instance.PushWindow<HeroEnhanceResultWindow>(initArgs, true);
		}
		
		/// <summary>
		/// At max level the player gets a message when the hero cannot transcend, and the window
		/// stack pops back to HeroManageWindow. Otherwise the term growth state is checked, the
		/// result window pops and the preview refreshes.
		/// </summary>
		private void OnClickOkButtonFromResult(BaseHeroObject resultHeroObject)
		{
			if (resultHeroObject == null)
			{
				WindowManager.instance.PopWindow();
			}
			
			if (resultHeroObject.isMaxLevel == true)
			{
				if (Hero.HeroTranscend.CanTranscendBaseHero(resultHeroObject) == false)
				{
					NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString( LocalizationType.SystemMessage_MaxLevelEnhanceHero ), 
					                                                    resultHeroObject.maxLevel), 5f );
				}
			WindowManager.instance.PopWindow(typeof(HeroManageWindow));
			}
			else
			{
				if (resultHeroObject is HeroObject)
				{
					HeroObject targetHeroObject = resultHeroObject as HeroObject;
					
					Controller.Main.instance.myPlayerDataManager.playerData.heroData.CheckTermGrowthHero(targetHeroObject);
					Controller.Main.instance.myPlayerDataManager.playerData.heroData.isTermGrowthHeroList();
				}
				
				WindowManager.instance.PopWindow();
				UpdateEnhanceWindowUI(resultHeroObject.id);
			}
		}
		
		/// <summary>
		/// Closes the popup before opening the gem shop in a new window.
		/// </summary>
		private void OnClickOkButtonForBuyGem(object arg)
		{
			PopupManager.instance.Dequeue();
			WindowManager.instance.PushWindow<ShopWindow>();
			WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
		}
		
		private void OnClickCancelButtonForBuyGem(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		
		[SkipRename]
		private void OnClickNormalEnhanceButton()
		{
			EnhanceHero(false);
		}
		
		[SkipRename]
		private void OnClickPremiumEnhanceButton()
		{
			EnhanceHero(true);
		}
		
		[SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();			
		}
		
		/// <summary>
		/// Confirmation path for placed heroes and for same-grade heroes of higher level: it adds
		/// the hero, refreshes the preview, then closes the popup.
		/// </summary>
		public void OnClickOkButtonForPlacedHeroEnhancement(object arg)
		{
			var materialHeroObject = arg as Player.Hero.HeroObject;
			if (materialHeroObject == null)
			{
				return;
			}
			
			AddHeroEnhanceMaterialInTopList(materialHeroObject);
			
			UpdateEnhanceWindowUI(_targetHero.id);
			
			PopupManager.instance.Dequeue();
		}
		
		/// <summary>
		/// Set when the player confirms the joker warning and cleared as soon as that hero is
		/// added, so each joker use asks again.
		/// </summary>
		private bool confirmUsingJokerHero;

		/// <summary>
		/// Unchecks the bottom checkbox, undoing the click that opened the popup.
		/// </summary>
		public void OnClickCancelButtonForPlacedHeroEnhancement(object arg)
		{
			var checkbox = arg as UICheckbox;
			if (checkbox == null)
			{
				return;
			}
			
			checkbox.isChecked = false;
			
			PopupManager.instance.Dequeue();
		}
		
		/// <summary>
		/// true opens the gem shop. false buys the missing nectar or aether with gems and sends the
		/// normal request at once, repeating EnhanceHero's material expansion; when gems are short,
		/// a second popup leads to the gem shop. The final Dequeue closes the popup that called
		/// this handler.
		/// </summary>
		private void OnClickOkButtonForBuyResource(object arg)
		{
			bool isPremium = (bool)arg;
			
			if (isPremium == true)
			{
				WindowManager.instance.PushWindow<ShopWindow>();
				WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
			else
			{
				int resource;
				NguiController.CostType costType;
				
				// Default - nectar.
				resource = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
				costType = NguiController.CostType.NECTAR;
				
				if (_targetHero.isTranscended == true)
				{
					// aether.
					resource = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
					costType = NguiController.CostType.AETHER;
				}
				
				// Same shortfall as in EnhanceHero, recomputed from the current amount; for
				// example, a cost of 1000 with 600 held needs 400.
				int needResource = _normalEnhanceCostInResource - resource;
				int needGem = Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(needResource, costType);
				
				if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem >= needGem)
				{
					// Gems are spent locally and the conversion is logged before the request is
					// sent.
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(needGem);
					
					if (_targetHero.isTranscended == true)
					{
						NetworkManager.instance.RequestActionLogGemToAether(needResource);
						FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_AETHER, 
							needGem,null);
					}
					else
					{
						NetworkManager.instance.RequestActionLogGemToNectar(needResource);
						FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_NECTAR, 
							needGem,null);
					}
					
					List<IHeroEnhanceMaterial> eachMaterial = new List<IHeroEnhanceMaterial>();
					
					// make materials to herObject.
					for (int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
					{
						HeroEnhanceMaterial tHeroEnhanceMaterial  = _topHeroEnhanceMaterialList[i];
						IHeroEnhanceMaterial heroEnhanceMaterial = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial;
						
						for (int j = 0; j < tHeroEnhanceMaterial.count; j++)
						{
							eachMaterial.Add(heroEnhanceMaterial);
						}
					}
					
					foreach(IHeroEnhanceMaterial each in eachMaterial)
					{
						if (each is HeroObject)
						{
							HeroObject heroObject = each as HeroObject;
							
							_materialHeroObjectList.Remove(heroObject);
						}
					}
					
					_isHeroEnhanceAllowed = false;
					// false marks this as a normal enhance.
					Controller.Main.instance.buildController.myPlayerData.heroData.EnhanceHero(_targetHero, eachMaterial, false, EnhanceResultCallback);
				}
				else
				{
					// 1. need more gem 
					
					TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
					
					initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem);
					initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem_Desc);
					initArgs.resourceType = BasePopup.ResourceType.NONE;
					initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
					initArgs.firstButtonClickHandler = OnClickOkButtonForBuyGem;
					initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					initArgs.secondButtonClickHandler = OnClickCancelButtonForBuyGem;
					
					PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
				}
			}
			
			PopupManager.instance.Dequeue();
		}
		
		private void OnClickCancelButtonForBuyResource(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		
		/// <summary>
		/// Handles clicks on cells of both grids; the cell's parent grid tells whether the click
		/// adds (bottom) or removes (top). Dispatched heroes are refused at once. Every path that
		/// does not return early ends by refreshing the preview and, when sound is on, playing the
		/// select sound.
		/// </summary>
		public void OnClickHeroEnhanceListButton(HeroEnhanceMaterial enhanceMaterial)
		{
			if (enhanceMaterial.isDispatchedHero == true)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString( LocalizationType.SystemMessage_CantSelectHero), 5f);
				return;
			}
			
			if (enhanceMaterial.heroEnhanceMaterial is ExpStones.ExpStone)
			{
				ExpStones.ExpStone expStoneMaterial = enhanceMaterial.heroEnhanceMaterial as ExpStones.ExpStone;
				if (expStoneMaterial == null)
				{
					return;
				}
				
				// when checked a hero from available hero list
				if (bottomHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent)
				{
					// Stones are added while the target stays below max level; at MAX_COUNT cells,
					// only a grade already selected can be added, because merging creates no new
					// cell.
					if (isEnhance() == true)
					{
						if (_currCheckCount < MAX_COUNT)
						{
							AddHeroEnhanceMaterialInTopList(expStoneMaterial);
						}
						else
						{
							if (IsMaterialRegisteredInTopList(expStoneMaterial) == true)
							{
								AddHeroEnhanceMaterialInTopList(expStoneMaterial);
							}
							else
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
							}
						}
					}
					else
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
					}
				}
				else if (topHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent) // when checked a hero from material list
				{
					DeleteHeroEnhanceMaterialInTopList(expStoneMaterial);
				}
			}
			else if (enhanceMaterial.heroEnhanceMaterial is HeroObject)
			{
				if (bottomHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent)
				{
					// For heroes the click has already toggled the checkbox, so its state tells an
					// add from a remove.
					UICheckbox checkbox = enhanceMaterial.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
					if (checkbox == null)
					{
						return;
					}
					
					HeroObject heroObject = enhanceMaterial.heroEnhanceMaterial as HeroObject;
					if (heroObject == null)
					{
						return;
					}
					
					// At the cap, a new check is undone at once and the message is shown.
					if (_currCheckCount >= MAX_COUNT && checkbox.isChecked == true)
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
						checkbox.isChecked = false;
						
						return;
					}
					
					// enhance hero plate
					if (checkbox.isChecked == true)
					{
						// check material count
						if (isEnhance() == true)
						{
							// placed hero observation.
							if (IsPlacedHeroObject(heroObject) == true)
							{
								TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
								
								initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.ReinforceHeroPopup_PlacedTitle);
								initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.ReinforceHeroPopup_PlacedDesc);
								initArgs.resourceType = BasePopup.ResourceType.NONE;
								initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
								initArgs.firstButtonClickHandler = OnClickOkButtonForPlacedHeroEnhancement;
								initArgs.firstButtonArg = heroObject;
								initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
								initArgs.secondButtonArg = checkbox;
								initArgs.secondButtonClickHandler = OnClickCancelButtonForPlacedHeroEnhancement;
								initArgs.disableClose = true;
								
								PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
							}
							// same grade && higher level.
							else if (_targetHero.heroProductTable.grade == heroObject.heroProductTable.grade &&
							         _targetHero.level < heroObject.level )
							{
								// Feeding in a higher-level hero of the same grade asks for
								// confirmation through the same handlers used for placed heroes.
								TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
								
								initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Title);
								initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Desc);
								initArgs.resourceType = BasePopup.ResourceType.NONE;
								initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Confirm);
								initArgs.firstButtonClickHandler = OnClickOkButtonForPlacedHeroEnhancement;
								initArgs.firstButtonArg = heroObject;
								initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Cancel);
								initArgs.secondButtonArg = checkbox;
								initArgs.secondButtonClickHandler = OnClickCancelButtonForPlacedHeroEnhancement;
								initArgs.disableClose = true;
								
								PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
							}
							else
							{
								// For joker heroes, the first click unchecks the box and warns.
								// Confirming sets the flag, rechecks the box and calls this method
								// again, which then takes the else branch and adds the hero.
								if (heroObject.heroProductTable.heroTypeInfoTable.isJoker && !confirmUsingJokerHero)
								{
									checkbox.isChecked = false;

									var ss = new TwoButtonPopup.InitArguments();

									ss.titleText = LocalizationTable.instance.GetString(
										LocalizationType.HeroCombineWindow_EquipmentPopupTitle);
									ss.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.JokerHero_UserForLevelUpWarning),
									                            LocalizationTable.instance.GetString(LocalizationType.HeroName_Joker));

									ss.resourceType = BasePopup.ResourceType.NONE;

									ss.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
									ss.firstButtonClickHandler = delegate(object arg) {
										PopupManager.instance.Dequeue();
										checkbox.isChecked = true;
										confirmUsingJokerHero = true;
										OnClickHeroEnhanceListButton(enhanceMaterial);
									};
									ss.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
									ss.secondButtonClickHandler = delegate(object arg) {
										PopupManager.instance.Dequeue();
									};

									PopupManager.instance.Enqueue<TwoButtonPopup>(ss);
									return;
								}
								else
								{
									confirmUsingJokerHero = false;
									AddHeroEnhanceMaterialInTopList(heroObject);
								}
							}
						}
						else
						{
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
							checkbox.isChecked = false;
							
							return;
						}
					}
					else // remove hero material plate
					{
						// Unchecking a hero in the bottom grid removes its top cell.
						DeleteHeroEnhanceMaterialInTopList(heroObject);
					}
				}
				else if (topHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent)
				{
					HeroObject heroObject = enhanceMaterial.heroEnhanceMaterial as HeroObject;
					if (heroObject == null)
					{
						return;
					}
					
					DeleteHeroEnhanceMaterialInTopList(heroObject);
					
					// Removing from the top also clears the bottom checkbox when that hero's cell
					// is instantiated.
					UncheckHeroEnhanceMaterialInBottomList(heroObject);
				}
			}
			
			UpdateEnhanceWindowUI(_targetHero.id);

			if (Base.Settings.instance.sound == true)
			{
				AudioController.Play("BgSelect");
			}
		}
		
		/// <summary>
		/// Called by the recycling grid to bind cell obj to entry index of _materialHeroObjectList;
		/// returning false tells the grid the index is past the end. Heroes already in the top list
		/// are bound with the trailing argument true, and other heroes use the default call at the
		/// end. Stones show the owned count minus the selected count; for example, 5 owned with a
		/// top cell of 2 shows 3.
		/// </summary>
		bool OnItemChangeHandler(GameObject obj, int index)
		{
			if (index < _materialHeroObjectList.Count)
			{
				if (_materialHeroObjectList[index] is HeroObject)
				{
					foreach(HeroEnhanceMaterial heroEnhanceMaterialsTop in _topHeroEnhanceMaterialList)
					{
						if (heroEnhanceMaterialsTop.heroEnhanceMaterial is HeroObject)
						{
							HeroObject heroObjectMaterial = heroEnhanceMaterialsTop.heroEnhanceMaterial as HeroObject;
							
							if ((_materialHeroObjectList[index] as HeroObject).id == heroObjectMaterial.id)
							{
								obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], 0, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS, true);
								return true;
							}
						}
					}
				}
				else
				{
					ExpStones.ExpStone tExpStone = _materialHeroObjectList[index] as ExpStones.ExpStone;
					
					int selectedCount = 0;
					
					foreach(HeroEnhanceMaterial heroEnhanceMaterialsTop in _topHeroEnhanceMaterialList)
					{
						if (heroEnhanceMaterialsTop.heroEnhanceMaterial is ExpStones.ExpStone)
						{
							ExpStones.ExpStone expStoneMaterial = heroEnhanceMaterialsTop.heroEnhanceMaterial as ExpStones.ExpStone;
							
							if (expStoneMaterial.grade == tExpStone.grade)
							{
								selectedCount += heroEnhanceMaterialsTop.count;
							}
						}
					}
					
					// The owned count comes from _expStoneCount, filled in Init, not from the live
					// stone data.
					obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], _expStoneCount[tExpStone.grade] - selectedCount, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS, false);
					
					return true;
				}
				
				obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], 0, OnClickHeroEnhanceListButton, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS);
				return true;
			}
			return false;
		}
		#endregion
	}
}
