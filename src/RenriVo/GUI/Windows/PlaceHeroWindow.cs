using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Bg;
using Player.Hero;
using Player.Skill;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	public class PlaceHeroWindow : BaseSystem.BaseWindow
	{
		/// <summary>
		/// Only referenced here as a constant; the list itself sizes from the grid's panel capacity
		/// in InitHeroListButtons.
		/// </summary>
		private const float _scrollViewItemLimit = 6f;

		private List<HeroObject> _heroObjects = new List<HeroObject>();

		public HeroObject selectedHero;

		public HeroObject prevHero;

		private HeroData _heroData;

		public Player.Bg.BgHeroTemple heroTemple;

		private List<PlaceListButtonMsgHandler> _buttonMsgHandlerList = new List<PlaceListButtonMsgHandler>();

		private PlaceListButtonMsgHandler _oldSelectedMsgHandler;

		private PlaceListButtonMsgHandler _curSelectedMsgHandler;

		private PlaceListButtonMsgHandler _btnMsgHandler;

		private string _oldCommentAudioId;

		private string _curCommentAudioId;

		public GameObject helpButton;

		public GameObject nextButtons;

		public GameObject moveButtons;

		public UICircularGrid heroListGrid;

		public UIPanel heroListPanel;

		public UIDraggablePanel heroDraggablePanel;

		private float _selectHeroPosX;

		public Transform heroModel;

		public UISlider expSlider;

		public HeroGradeComponent heroGradeComponent;

		public GameObject heroListComponentPrefab;

		public HeroEquipmentListInfo heroEquipmentListInfo;

		public GameObject sleepingGo;

		public UILabel remainingTimeLabel;

		private long _oldSleepRemainingTime;

		public GameObject afterSelect;

		public GameObject beforeSelect;

		public UILabel title;

		public UILabel heroName;

		public UILabel heroLevel;

		public UILabel heroExp;

		public UILabel heroAttackType;

		public UILabel heroHp;

		public UILabel heroDamage;

		public UILabel heroSpeed;

		public UILabel finishCost;

		public UITexture passiveSkillIcon;

		public UITexture activeSkillIcon;

		public UITexture defenseSkillIcon;

		public GameObject heroCommentGo;

		public UILabel heroCommentLabel;

		/// <summary>
		/// Gem price of ending the current rest early. Set only by SetFinishCost and read by
		/// FinishSleepNow, so it follows the remaining time last shown.
		/// </summary>
		private int _currentFinishCost;

		/// <summary>
		/// While true, Update counts up the comment bubble timer and hides the bubble after 2
		/// seconds.
		/// </summary>
		private bool _heroChanged;

		private float _heroCommentTimer;

		private int _currCheckCount;

		private HeroEquipmentProductTable _weaponProductTable;

		private HeroEquipmentProductTable _firstArmorProductTable;

		private HeroEquipmentProductTable _secondArmorProductTable;

		private HeroEquipmentProductTable _thirdArmorProductTable;

		public GameObject particleCompleteSleep;

		public GameObject heroManageButtonGo;

		public GameObject termHeroGo;

		public UILabel termHeroRemainingTimeLabel;

		public GameObject termGrowthHeroGo;

		public UILabel termGrowthHeroRemainingTimeLabel;

		private PlaceHeroWindow.InitArguments _initArgs;

		/// <summary>
		/// Latches once a term hero's time runs out, so Update runs the expiry handling only once
		/// per window opening.
		/// </summary>
		private bool _isTermHeroExpired;

		public int currCheckCount
		{
			get
			{
				return this._currCheckCount;
			}
			set
			{
				this._currCheckCount = value;
			}
		}

		/// <summary>
		/// Init the beginning.
		/// </summary>
		/// <param name="windowInitArg">Window init argument.</param>
		public override void Init(object windowInitArg)
		{
			// The help button is hidden on every open, even when the argument is not an
			// InitArguments and the method returns early below.
			base.Init(windowInitArg);
			this.helpButton.SetActive(false);
			if (!(windowInitArg is PlaceHeroWindow.InitArguments))
			{
				return;
			}
			_initArgs = (PlaceHeroWindow.InitArguments)windowInitArg;
			this.heroTemple = (_initArgs.selectedBgObject as BgHeroTemple);
			this._heroData = Main.instance.myPlayerDataManager.playerData.heroData;
			this.title.text = LocalizationTable.instance.GetString(LocalizationType.PlaceHeroWindow_Title);
			this._isTermHeroExpired = false;
			this._currCheckCount = 0;
			// Expired term heroes are checked only when the list is not a term-growth list.
			if (!this._heroData.isTermGrowthHeroList())
			{
				this._heroData.CheckExpiredTermHero();
			}
			if (this.heroTemple != null)
			{
				// Sets the selection before the list is built so each button's Init receives the
				// hero already in this temple.
				this.selectedHero = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(this.heroTemple.id);
			}
			// The list must exist before FindBgTempleHero, which searches the buttons for the
			// placed hero, and before SetHeroMiniInfo, which reads the sorted list for the scroll
			// position.
			this.InitHeroListButtons();
			this.FindBgTempleHero();
			this.SetHeroMiniInfo();
			// Scrolls the list to the placed hero after layout settles; see MoveHeroPos.
			base.StartCoroutine(this.MoveHeroPos());
		}

		public override void Close()
		{
			// New-hero flags are cleared on close, so those heroes lose their top-of-list spot in
			// the next sort.
			base.Close();
			for (int i = 0; i < this._heroObjects.Count; i++)
			{
				this._heroObjects[i].isNewHero = false;
			}
			this.DestroyUIHero();
			if (_initArgs.callbackObject != null)
			{
				// The callback is cleared after it runs, so it fires at most once for each Init.
				_initArgs.callbackObject();
				_initArgs.callbackObject = null;
			}
		}

		public void RefreshHero()
		{
			this.InitHeroListButtons();
			this.SetHeroMiniInfo();
		}

		public void InitHeroListButtons()
		{
			this._heroObjects.Clear();
			this._buttonMsgHandlerList.Clear();
			RenriVoUtility.DeleteChildObject(this.heroListGrid.gameObject, true);
			this._heroObjects = new List<HeroObject>(Main.instance.myPlayerDataManager.playerData.heroData.heroObjects);
			// The parameters are named in reverse (cmp2 is the first item), so the order is
			// descending: new heroes first, then higher grade, then higher level, then higher
			// heroType.
			this._heroObjects.Sort(delegate(HeroObject cmp2, HeroObject cmp1)
			{
				// XOR is true only when exactly one of the two is new. Two new or two old heroes
				// fall through to the grade comparison.
				if (cmp1.isNewHero ^ cmp2.isNewHero)
				{
					if (cmp1.isNewHero)
					{
						return 1;
					}
					if (cmp2.isNewHero)
					{
						return -1;
					}
				}
				HeroProductTable heroProductTable = cmp1.heroProductTable;
				HeroProductTable heroProductTable2 = cmp2.heroProductTable;
				if (heroProductTable.grade == heroProductTable2.grade)
				{
					if (heroProductTable.level == heroProductTable2.level)
					{
						return heroProductTable.heroType.CompareTo(heroProductTable2.heroType);
					}
					return heroProductTable.level.CompareTo(heroProductTable2.level);
				}
				return heroProductTable.grade.CompareTo(heroProductTable2.grade);
			});
			// Only as many button objects as the panel can show are created. The circular grid
			// reuses them while scrolling and rebinds them through OnItemChangeHandler.
			int buttonCount = this.heroListGrid.GetMaxObjectCountIndPanel();
			if (this._heroObjects.Count > buttonCount)
			{
				this.moveButtons.SetActive(true);
			}
			else
			{
				// When every hero fits, one button per hero is made and the first/last jump
				// buttons are hidden.
				buttonCount = this._heroObjects.Count;
				this.moveButtons.SetActive(false);
			}
			for (int i = 0; i < buttonCount; i++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(heroListComponentPrefab) as GameObject;
				PlaceListButtonMsgHandler placeListButtonMsgHandler = gameObject.AddComponent<PlaceListButtonMsgHandler>();
				placeListButtonMsgHandler.gameObject.transform.parent = this.heroListGrid.gameObject.transform;
				placeListButtonMsgHandler.gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				placeListButtonMsgHandler.gameObject.transform.localPosition = Vector3.zero;
				// A button whose Init fails is destroyed and never tracked in
				// _buttonMsgHandlerList.
				if (placeListButtonMsgHandler.Init(this._heroObjects[i], this.heroListGrid, this.selectedHero, new PlaceListButtonMsgHandler.PlaceListButtonDelegate(this.OnClickPlaceListButton)))
				{
					this._buttonMsgHandlerList.Add(placeListButtonMsgHandler);
				}
				else
				{
					UnityEngine.Object.Destroy(gameObject);
					gameObject = null;
				}
			}
			this.heroListGrid.onItemChangeHandler = new UICircularGrid.OnItemChangeHandler(this.OnItemChangeHandler);
			// Arranges for the full hero count, not the number of buttons, so the scroll range
			// covers every hero.
			this.heroListGrid.ArrangeChildObjects(this._heroObjects.Count, true);
		}

		public bool FindBgTempleHero()
		{
			HeroObject heroObjectInTempHero = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(this.heroTemple.id);
			if (heroObjectInTempHero != null)
			{
				// Builds a fresh UI model under heroModel. selectedHero then points to this
				// display copy, not the data object.
				this.selectedHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(this.heroModel.gameObject, heroObjectInTempHero.heroProductTable, heroObjectInTempHero.id, false);
				this.selectedHero.InitTranscendEffect(true);
				this.selectedHero.currentBgHeroTemple = this.heroTemple;
				// prevHero is set equal to the selection, so the next ChangeHero knows which model
				// to destroy when the choice changes.
				this.prevHero = this.selectedHero;
				for (int i = 0; i < this._buttonMsgHandlerList.Count; i++)
				{
					if (heroObjectInTempHero.id == this._buttonMsgHandlerList[i].buttonHeroObject.id)
					{
						this._curSelectedMsgHandler = this._buttonMsgHandlerList[i];
						// Unticks the placed hero's checkbox in the list.
						this._curSelectedMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = false;
					}
				}
				return true;
			}
			this.selectedHero = null;
			this.prevHero = null;
			return false;
		}

		protected override void Update()
		{
			if (this.selectedHero != null)
			{
				// Reads the data object by id every frame because the display copy in selectedHero
				// does not track rest state.
				HeroObject heroObjectByHeroID = this._heroData.GetHeroObjectByHeroID(this.selectedHero.id);
				if (heroObjectByHeroID.sleepStartTime != 0L)
				{
					if (!this.sleepingGo.activeSelf)
					{
						this.sleepingGo.SetActive(true);
					}
					this.SetFinishCost(heroObjectByHeroID);
				}
				else if (this.sleepingGo.activeSelf)
				{
					this.selectedHero.FinishSleepNow();
					heroObjectByHeroID.FinishSleepNow();
					this.sleepingGo.SetActive(false);
					this.RefreshHero();
				}
				if (heroObjectByHeroID.isTermHeroType && !this._isTermHeroExpired)
				{
					// Remaining rental time comes from server time. It is clamped to 0 for display
					// so the label never shows a negative value.
					long remainingTermTime = JWWW.instance.serverTimestamp.GetRemainingTime(heroObjectByHeroID.term_end_ts);
					if (this.termHeroGo.activeSelf)
					{
						this.termHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0L, remainingTermTime), false));
					}
					else
					{
						this.termGrowthHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0L, remainingTermTime), false));
					}
					// On expiry the hero is unselected and ChangeHero runs with selectedHero null,
					// which strips the temple link and destroys the old model.
					if (remainingTermTime <= 0L)
					{
						this._isTermHeroExpired = true;
						this.prevHero = this.selectedHero;
						this.selectedHero = null;
						this.ChangeHero();
						this.RefreshHero();
						if (this.sleepingGo.activeSelf)
						{
							this.sleepingGo.SetActive(false);
						}
					}
				}
			}
			if (this._heroChanged)
			{
				this._heroCommentTimer += Time.deltaTime;
				// The comment bubble stays for 2 seconds. Subtracting keeps the overflow, although
				// the flag stops the timer anyway.
				if (this._heroCommentTimer >= 2f)
				{
					if (this.heroCommentGo.activeSelf)
					{
						this.heroCommentGo.SetActive(false);
					}
					this._heroCommentTimer -= 2f;
					this._heroChanged = false;
				}
			}
			// Forces the list's clip-range y and panel y back to 0 every frame, so the horizontal
			// list cannot drift vertically.
			Vector4 clipRange = this.heroListPanel.clipRange;
			this.heroListPanel.clipRange = new Vector4(clipRange.x, 0f, clipRange.z, clipRange.w);
			Vector3 localPosition = this.heroListPanel.gameObject.transform.localPosition;
			this.heroListPanel.gameObject.transform.localPosition = new Vector3(localPosition.x, 0f, localPosition.z);
		}

		private IEnumerator MoveHeroPos()
		{
			// Waits two frames so the grid has finished laying out before the drag amount is
			// applied; applied earlier, it would not take effect.
			yield return null;
			yield return null;
			this.heroDraggablePanel.SetDragAmount(this._selectHeroPosX, 0f, false);
			yield return null;
			// Reset after use so a later open does not reuse the old scroll target.
			this._selectHeroPosX = 0f;
			yield break;
		}

		public void DestroyUIHero()
		{
			if (this.selectedHero != null)
			{
				this.selectedHero.DestroyHeroGo();
				this.selectedHero = null;
			}
		}

		public void SetHeroMiniInfo()
		{
			if (this.selectedHero != null)
			{
				// Scroll target: the selected index minus one (the first item stays at 0), divided
				// by the hero count. For index 5 of 20 heroes this gives 4/20 = 0.2.
				float scrollIndex = 0f;
				for (int i = 0; i < this._heroObjects.Count; i++)
				{
					HeroObject heroObject = this._heroObjects[i];
					if (heroObject == null)
					{
						// A null entry stops the whole method, so the panels below are not updated
						// for that call.
						return;
					}
					if (heroObject.id == this.selectedHero.id)
					{
						this.heroCommentGo.SetActive(true);
						HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(this.selectedHero.heroProductTable.heroType);
						// Always shows the first comment of the hero type; the type's comment list
						// must not be empty.
						this.heroCommentLabel.text = LocalizationTable.instance.GetString(heroTypeInfoTable.heroCommentList.ElementAt(0));
						this._heroChanged = true;
						this._heroCommentTimer = 0f;
						scrollIndex = (float)i;
						if (scrollIndex > 0f)
						{
							scrollIndex -= 1f;
						}
						this._selectHeroPosX = scrollIndex / (float)this._heroObjects.Count;
						this._selectHeroPosX = Mathf.Clamp(this._selectHeroPosX, 0f, 1f);
						break;
					}
				}
			}
			if (this.selectedHero != null)
			{
				HeroObject heroObjectByHeroID = this._heroData.GetHeroObjectByHeroID(this.selectedHero.id);
				if (heroObjectByHeroID.sleepStartTime != 0L)
				{
					this.sleepingGo.SetActive(true);
					this.SetFinishCost(heroObjectByHeroID);
				}
				else if (this.sleepingGo.activeSelf)
				{
					this.sleepingGo.SetActive(false);
				}
				this.SetMiniInfoNameLevel(this.selectedHero);
				this.SetMiniInfoSkills();
				this.SetMiniInfoProperty(this.selectedHero);
				HeroObject heroObjectByHeroID2 = this._heroData.GetHeroObjectByHeroID(this.selectedHero.id);
				this.heroEquipmentListInfo.SetEquipments(heroObjectByHeroID2);
				// Rented heroes (TERM and TERM_GROWTH) show their timer panel and hide the manage
				// button. Only owned heroes can open hero management from here.
				switch (heroObjectByHeroID2.termHeroType)
				{
				case TermHeroType.NONE:
					this.termHeroGo.SetActive(false);
					this.termGrowthHeroGo.SetActive(false);
					this.heroManageButtonGo.SetActive(true);
					break;
				case TermHeroType.TERM:
					this.termHeroGo.SetActive(true);
					this.termGrowthHeroGo.SetActive(false);
					this.heroManageButtonGo.SetActive(false);
					break;
				case TermHeroType.TERM_GROWTH:
					this.termHeroGo.SetActive(false);
					this.termGrowthHeroGo.SetActive(true);
					this.heroManageButtonGo.SetActive(false);
					break;
				}
				this.afterSelect.SetActive(true);
				this.beforeSelect.SetActive(false);
				// Shows or hides the 3D model together with the info panel.
				this.SetActive(true);
			}
			else
			{
				this.afterSelect.SetActive(false);
				this.beforeSelect.SetActive(true);
				this.SetActive(false);
			}
		}

		public void SetHeroInformationWindow(HeroObject heroObject)
		{
			// Hides the model before pushing the info window so the two do not overlap.
			this.SetActive(false);
			BaseSystem.WindowManager.instance.PushWindow<HeroInfoWindow>(heroObject, true);
		}

		public void SetActive(bool isActive)
		{
			if (this.selectedHero != null && this.selectedHero.compHeroObject != null)
			{
				this.selectedHero.compHeroObject.gameObject.SetActive(isActive);
			}
		}

		public void ChangeHero()
		{
			if (this.selectedHero != null)
			{
				// Destroys the previous model only when a different hero was chosen. Re-selecting
				// the same id keeps it.
				if (this.prevHero != null && this.prevHero.id != this.selectedHero.id)
				{
					this.prevHero.currentBgHeroTemple = null;
					if (this.prevHero.compHeroObject != null)
					{
						this.prevHero.DestroyHeroGo();
					}
				}
				// Takes the hero out of any temple it already guards before linking it to this
				// one, so one hero never guards two temples.
				if (this.selectedHero.currentBgHeroTemple != null)
				{
					Main.instance.myPlayerDataManager.playerData.bgData.ChangeHeroInTemple(this.selectedHero.currentBgHeroTemple, null);
				}
				// Rebuilds the display model for the new selection; currentBgHeroTemple is set on
				// the new copy.
				this.selectedHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(this.heroModel.gameObject, this.selectedHero.heroProductTable, this.selectedHero.id, false);
				this.selectedHero.currentBgHeroTemple = this.heroTemple;
				this.selectedHero.InitTranscendEffect(true);
			}
			else if (this.prevHero != null)
			{
				this.prevHero.currentBgHeroTemple = null;
				this.prevHero.DestroyHeroGo();
			}
			List<BgHeroTemple> cachedBgHeroTemple = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple;
			// Logs the current placements after every change, including clearing the temple.
			NetworkManager.instance.RequestActionLogHeroTemplePlaced(cachedBgHeroTemple);
		}

		public void SetPlacedSpriteActive(HeroEnhanceMaterial clickedHeroEnhanceMaterial)
		{
			clickedHeroEnhanceMaterial.heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
			clickedHeroEnhanceMaterial.heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
		}

		/// <summary>
		/// Kept by name through renaming because NGUI calls it by message name. The same applies to
		/// the other methods with this attribute.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void FinishSleepNow()
		{
			// Gems are checked before any are spent. If there are too few, nothing changes and the
			// buy-gems popup opens.
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= this._currentFinishCost)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.UseGem(this._currentFinishCost);
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW, this._currentFinishCost, null);
				// Finishes rest on the display copy here. The data copy is read right after for
				// the action log.
				this.selectedHero.FinishSleepNow();
				HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(this.selectedHero.id);
				NetworkManager.instance.RequestActionLogHero(heroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);
				this.sleepingGo.SetActive(false);
				this.particleCompleteSleep.SetActive(true);
				this.RefreshHero();
			}
			else
			{
				PopupHelper.instance.NeedGemPopup();
			}
		}

		private void FinishCancel()
		{
		}

		private void SetMiniInfoNameLevel(HeroObject heroObject)
		{
			this.heroName.text = heroObject.heroName;
			this.heroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroLevel), heroObject.heroProductTable.level, heroObject.maxLevel);
			if (heroObject.isMaxLevel)
			{
				this.expSlider.sliderValue = 1f;
				this.heroExp.text = "MAX";
			}
			else
			{
				this.expSlider.sliderValue = this._heroData.GetHeroCurrentExpPercentage(heroObject);
				// Floors to two decimals in percent: 0.45678 becomes 45.67%.
				this.heroExp.text = string.Format("{0}%", Mathf.Floor(this.expSlider.sliderValue * 10000f) / 100f);
			}
			this.heroGradeComponent.Init(heroObject.heroProductTable, false);
		}

		private void SetMiniInfoSkills()
		{
			List<SkillCommonTable> skillList = new List<SkillCommonTable>();
			// The list is new, so Clear has no effect.
			skillList.Clear();
			HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(this.selectedHero.heroProductTable.heroType);
			if (heroTypeInfoTable != null)
			{
				foreach (string passiveSkillId in heroTypeInfoTable.passiveSkillList)
				{
					if (SkillTable.instance.skillTableList.ContainsKey(passiveSkillId))
					{
						SkillCommonTable passiveSkill = SkillTable.instance.skillTableList[passiveSkillId];
						skillList.Add(passiveSkill);
					}
				}
				foreach (string activeSkillId in heroTypeInfoTable.activeSkillList)
				{
					if (SkillTable.instance.skillTableList.ContainsKey(activeSkillId))
					{
						SkillCommonTable activeSkill = SkillTable.instance.skillTableList[activeSkillId];
						skillList.Add(activeSkill);
					}
				}
				string defenseSkillId = heroTypeInfoTable.defenseSkill;
				if (!string.IsNullOrEmpty(defenseSkillId) && SkillTable.instance.skillTableList.ContainsKey(defenseSkillId))
				{
					SkillCommonTable defenseSkill = SkillTable.instance.skillTableList[defenseSkillId];
					skillList.Add(defenseSkill);
				}
			}
			this.passiveSkillIcon.transform.parent.gameObject.SetActive(false);
			this.activeSkillIcon.transform.parent.gameObject.SetActive(false);
			this.defenseSkillIcon.transform.parent.gameObject.SetActive(false);
			// Each skill only turns on the slot for its category. Icons come from the hero's
			// current skill tables, not from the list entries.
			for (int i = 0; i < skillList.Count; i++)
			{
				SkillCategoryType skillCategory = skillList[i].skillCategory;
				switch (skillCategory)
				{
				case SkillCategoryType.PASSIVE:
					this.passiveSkillIcon.transform.parent.gameObject.SetActive(true);
					this.passiveSkillIcon.mainTexture = this.selectedHero.currentHeroPassiveSkillTable.iconTexture;
					break;
				case SkillCategoryType.ACTIVE:
					this.activeSkillIcon.transform.parent.gameObject.SetActive(true);
					this.activeSkillIcon.mainTexture = this.selectedHero.currentHeroActiveSkillTable.iconTexture;
					break;
				case SkillCategoryType.DEFENSE:
					this.defenseSkillIcon.transform.parent.gameObject.SetActive(true);
					this.defenseSkillIcon.mainTexture = this.selectedHero.currentHeroDefenseSkillTable.iconTexture;
					break;
				}
			}
		}

		private void SetMiniInfoProperty(HeroObject currentHeroObject)
		{
			HeroProductTable heroProductTable = currentHeroObject.heroProductTable;
			// Attack range up to 1 counts as melee; anything longer counts as ranged.
			string attackRangeText = (heroProductTable.attackRange <= 1f) ? LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Melee) : LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Range);
			// Only a splash range of exactly 0 counts as single-target.
			string attackTargetText = (heroProductTable.splashDamageRange == 0f) ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash);
			this.heroAttackType.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroAttackType), attackRangeText, attackTargetText);
			this.heroHp.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroHp), heroProductTable.hp);
			this.heroDamage.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroDamage), heroProductTable.attackDamage);
			this.heroSpeed.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroSpeed), heroProductTable.movementSpeed);
			// Must run before the differences below. Those compare the computed totals with the
			// table base values, so only the bonus part is shown.
			currentHeroObject.CalculateHpDamageSpeed();
			int damageBonus = currentHeroObject.attackDamage - heroProductTable.attackDamage;
			int hpBonus = currentHeroObject.hp - heroProductTable.hp;
			float speedBonus = currentHeroObject.speed - heroProductTable.movementSpeed;
			if (damageBonus > 0)
			{
				// NGUI colour markup: the bonus is drawn in red and [-] restores the previous
				// colour. Zero or negative bonuses are not shown.
				this.heroDamage.text += string.Format(" [FF0000]+{0}[-]", damageBonus.ToString());
			}
			if (hpBonus > 0)
			{
				this.heroHp.text += string.Format(" [FF0000]+{0}[-]", hpBonus.ToString());
			}
			if (speedBonus > 0f)
			{
				// Speed bonus has one decimal, e.g. 0.25 shows as +0.3.
				this.heroSpeed.text += string.Format(" [FF0000]+{0}[-]", speedBonus.ToString("N1"));
			}
		}

		private void SetFinishCost(HeroObject realHeroObject)
		{
			long remainingTime = TimerManager.instance.GetRemainingTime(realHeroObject.GetSleepTimerID());
			// The label and gem price are rebuilt only when the remaining time changes, not on
			// every frame Update calls this.
			if (this._oldSleepRemainingTime != remainingTime)
			{
				this._oldSleepRemainingTime = remainingTime;
				this.remainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
				this._currentFinishCost = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainingTime);
				this.finishCost.text = this._currentFinishCost.ToString();
			}
		}

		private void ShowTooltip(string tooltipText)
		{
			BaseSystem.Tooltip.ShowTooltip(tooltipText, BaseSystem.Tooltip.TooltipPivot.TOP_LEFT);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ShowPassiveSkill()
		{
			if (this.selectedHero.currentHeroPassiveSkillTable != null)
			{
				SkillCommonTable currentHeroPassiveSkillTable = this.selectedHero.currentHeroPassiveSkillTable;
				this.ShowTooltip(string.Format("{0} (Lv{1})\n{2}", currentHeroPassiveSkillTable.name, currentHeroPassiveSkillTable.level, currentHeroPassiveSkillTable.desc));
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ShowFirstActiveSkill()
		{
			if (this.selectedHero.currentHeroActiveSkillTable != null)
			{
				SkillCommonTable currentHeroActiveSkillTable = this.selectedHero.currentHeroActiveSkillTable;
				int nextSkillLevel = 0;
				int requiredHeroLevel = 0;
				string skillLevelText = null;
				// Skill levels below 4 show the next level and the hero level it unlocks at. The
				// list is indexed by the current level, so at level 1 entry 1 gives the
				// requirement for level 2.
				if (currentHeroActiveSkillTable.level < 4)
				{
					nextSkillLevel = currentHeroActiveSkillTable.level + 1;
					requiredHeroLevel = ConfigDataTable.instance.changeActiveSkillByHeroLevelList[currentHeroActiveSkillTable.level];
					skillLevelText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_NextLevel), nextSkillLevel, requiredHeroLevel);
				}
				else
				{
					skillLevelText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_LastLevel), currentHeroActiveSkillTable.level);
				}
				this.ShowTooltip(string.Format("{0} (Lv{1})\n{2}\n{3}", new object[]
				{
					currentHeroActiveSkillTable.name,
					currentHeroActiveSkillTable.level,
					currentHeroActiveSkillTable.desc,
					skillLevelText
				}));
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ShowDefenseSkill()
		{
			if (this.selectedHero.currentHeroDefenseSkillTable != null)
			{
				SkillCommonTable currentHeroDefenseSkillTable = this.selectedHero.currentHeroDefenseSkillTable;
				this.ShowTooltip(string.Format("{0} (Lv{1})\n{2}", currentHeroDefenseSkillTable.name, currentHeroDefenseSkillTable.level, currentHeroDefenseSkillTable.desc));
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ShowWeaponInfo()
		{
			if (this._weaponProductTable != null)
			{
				string gradeText = LocalizationTable.instance.GetString("Equip_Lv" + this._weaponProductTable.grade.ToString());
				string statText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Damage), this._weaponProductTable.attackDamage);
				// Only the part of the name before the first backslash is shown.
				string tooltipText = string.Format("{0} ({1})\n{2}", this._weaponProductTable.name.Split(new char[]
				{
					'\\'
				})[0], gradeText, statText);
				this.ShowTooltip(string.Format("{0}", tooltipText));
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ShowFirstArmorInfo()
		{
			if (this._firstArmorProductTable != null)
			{
				string gradeText = LocalizationTable.instance.GetString("Equip_Lv" + this._firstArmorProductTable.grade.ToString());
				string statText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), this._firstArmorProductTable.hp);
				string tooltipText = string.Format("{0} ({1})\n{2}", this._firstArmorProductTable.name.Split(new char[]
				{
					'\\'
				})[0], gradeText, statText);
				this.ShowTooltip(string.Format("{0}", tooltipText));
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ShowSecondArmorInfo()
		{
			if (this._secondArmorProductTable != null)
			{
				string gradeText = LocalizationTable.instance.GetString("Equip_Lv" + this._secondArmorProductTable.grade.ToString());
				string statText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), this._secondArmorProductTable.hp);
				string tooltipText = string.Format("{0} ({1})\n{2}", this._secondArmorProductTable.name.Split(new char[]
				{
					'\\'
				})[0], gradeText, statText);
				this.ShowTooltip(string.Format("{0}", tooltipText));
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ShowThirdArmorInfo()
		{
			if (this._thirdArmorProductTable != null)
			{
				string gradeText = LocalizationTable.instance.GetString("Equip_Lv" + this._thirdArmorProductTable.grade.ToString());
				string statText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), this._thirdArmorProductTable.hp);
				string tooltipText = string.Format("{0} ({1})\n{2}", this._thirdArmorProductTable.name.Split(new char[]
				{
					'\\'
				})[0], gradeText, statText);
				this.ShowTooltip(string.Format("{0}", tooltipText));
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void MoveToFirst()
		{
			this.heroDraggablePanel.SetDragAmount(0f, 0f, false);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void MoveToLast()
		{
			this.heroDraggablePanel.SetDragAmount(1f, 0f, false);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickCloseButton()
		{
			BaseSystem.WindowManager.instance.PopWindow(null);
		}

		/// <summary>
		/// Raises the click place list button event.
		/// </summary>
		/// <param name="btnMsgHandler">Button message handler.</param>
		public void OnClickPlaceListButton(PlaceListButtonMsgHandler btnMsgHandler)
		{
			if (btnMsgHandler == null)
			{
				return;
			}
			// Kept so the popup's Yes callback, which gets no hero argument, knows which button
			// was clicked.
			this._btnMsgHandler = btnMsgHandler;
			HeroObject heroObject = btnMsgHandler.buttonHeroObject as HeroObject;
			// Clearing the new flag on click means the hero drops from the top of the list at the
			// next rebuild.
			heroObject.isNewHero = false;
			if (btnMsgHandler.isDispatchedHero)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantSelectHero), 5f);
				return;
			}
			HeroObject heroObjectByHeroID = this._heroData.GetHeroObjectByHeroID(btnMsgHandler.buttonHeroObject.id);
			if (heroObjectByHeroID != null && heroObjectByHeroID.isTermHeroType && heroObjectByHeroID.state == HeroState.EXPIRED_HERO)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5f);
				return;
			}
			// A hero already guarding another temple needs confirmation before it moves. Heroes
			// with no temple, or already in this one, are placed at once.
			if (heroObject.currentBgHeroTemple != null && heroObject.currentBgHeroTemple.id != this.heroTemple.id)
			{
				BaseSystem.PopupManager.instance.ShowMessageYesNo(LocalizationTable.instance.GetString(LocalizationType.PlaceHeroPopup_Title), LocalizationTable.instance.GetString(LocalizationType.PlaceHeroPopup_Desc), new TwoButtonPopup.ButtonClickDelegate(this.PlaceHeroFromAnotherTemple), new TwoButtonPopup.ButtonClickDelegate(this.CancelPlaceHeroFromAnotherTemple), BaseSystem.BasePopup.PopupType.NORMAL, true, false);
			}
			else
			{
				this.PlaceHeroFromAnotherTemple(null);
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroManageButton()
		{
			if (this.selectedHero != null && this.selectedHero.isOnlyTermGrowthHeroType)
			{
				long remainingTermTime = JWWW.instance.serverTimestamp.GetRemainingTime(this.selectedHero.term_end_ts);
				if (remainingTermTime <= 0L)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5f);
					return;
				}
			}
			HeroManageWindow.InitArguments initArguments = default(HeroManageWindow.InitArguments);
			initArguments.selectedHeroObjectId = this.selectedHero.id;
			initArguments.isWindowWithList = false;
			BaseSystem.WindowManager.instance.PushWindow<HeroManageWindow>(initArguments, true);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickPurchaseHeroButton()
		{
			HeroObject heroObjectByHeroID = this._heroData.GetHeroObjectByHeroID(this.selectedHero.id);
			if (heroObjectByHeroID != null && heroObjectByHeroID.isPurchase())
			{
				BaseSystem.PopupManager.instance.Dequeue();
				BaseSystem.WindowManager.instance.PushWindow<TermHeroPurchaseWindow>(heroObjectByHeroID.id, true);
			}
		}

		private void PlaceHeroFromAnotherTemple(object arg)
		{
			// Tracks the previous and current buttons so the old hero's voice comment can be
			// stopped before the new one plays.
			if (this._curSelectedMsgHandler == null)
			{
				this._curSelectedMsgHandler = this._btnMsgHandler;
			}
			else
			{
				this._oldSelectedMsgHandler = this._curSelectedMsgHandler;
				this._curSelectedMsgHandler = this._btnMsgHandler;
			}
			UISprite newOrPlacedSprite = null;
			GameObject selectedEffectGo = null;
			if (this._curSelectedMsgHandler != null)
			{
				newOrPlacedSprite = this._curSelectedMsgHandler.heroListComponent.newOrPlacedSprite;
				newOrPlacedSprite.gameObject.SetActive(true);
				newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
				selectedEffectGo = this._curSelectedMsgHandler.heroListComponent.selectedEffectGo;
				selectedEffectGo.SetActive(true);
			}
			if (this.selectedHero != null)
			{
				this.prevHero = this.selectedHero;
				// Clicking the hero that is already selected unselects it and leaves the temple
				// empty.
				if (this.selectedHero.id == this._curSelectedMsgHandler.buttonHeroObject.id)
				{
					this.selectedHero = null;
					this.heroCommentLabel.text = null;
					selectedEffectGo.SetActive(false);
					newOrPlacedSprite.gameObject.SetActive(false);
					this.heroCommentGo.SetActive(false);
					this._heroChanged = false;
					this._heroCommentTimer = 0f;
				}
				else
				{
					this.selectedHero = (this._btnMsgHandler.buttonHeroObject as HeroObject);
					this._heroChanged = true;
					this._heroCommentTimer = 0f;
					// Resets the model viewer so the new hero is shown from its default pose.
					base.gameObject.GetComponent<BaseSystem.ControlModel>().Reset();
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroPalced), 5f);
				}
			}
			else
			{
				this.prevHero = null;
				this.selectedHero = (this._btnMsgHandler.buttonHeroObject as HeroObject);
				this._heroChanged = true;
				this._heroCommentTimer = 0f;
				base.gameObject.GetComponent<BaseSystem.ControlModel>().Reset();
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroPalced), 5f);
			}
			if (this.selectedHero != null)
			{
				// Turning the bubble off and on again restarts it for the new comment.
				this.heroCommentGo.SetActive(false);
				this.heroCommentGo.SetActive(true);
				HeroTypeInfoTable heroTypeInfoTable = null;
				if (this._oldSelectedMsgHandler != null)
				{
					heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(this._oldSelectedMsgHandler.buttonHeroObject.heroProductTable.heroType);
					// Voice comments play and stop only on the Google market build with sound on.
					if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_GLOBAL && Settings.instance.sound && AudioController.IsPlaying(heroTypeInfoTable.commentAudioId))
					{
						AudioController.Stop(heroTypeInfoTable.commentAudioId, 0.2f);
					}
				}
				HeroTypeInfoTable heroTypeInfoTable2 = null;
				if (this._curSelectedMsgHandler != null)
				{
					heroTypeInfoTable2 = HeroTable.instance.GetHeroTypeInfoTable(this._curSelectedMsgHandler.buttonHeroObject.heroProductTable.heroType);
					this.heroCommentLabel.text = LocalizationTable.instance.GetString(heroTypeInfoTable2.heroCommentList.ElementAt(0));
					if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_GLOBAL && Settings.instance.sound)
					{
						AudioController.Play(heroTypeInfoTable2.commentAudioId);
					}
				}
			}
			// Panels update first, then ChangeHero swaps models and temple links, then the build
			// controller records the final selection, which may be null.
			this.SetHeroMiniInfo();
			this.ChangeHero();
			Main.instance.buildController.SetHeroTemple(this.selectedHero, this.heroTemple);
			for (int i = 0; i < this._buttonMsgHandlerList.Count; i++)
			{
				// Rebuilds the markers of every other button. Sent-out heroes keep the marker; a
				// hero in any temple shows the placed marker; all others are cleared.
				if (!(this._buttonMsgHandlerList[i] == this._curSelectedMsgHandler))
				{
					// Fetched again for each button, so it reflects the placement just made.
					List<HeroObject> heroObjectListInTemple = this._heroData.GetHeroObjectListInTemple();
					for (int j = 0; j < heroObjectListInTemple.Count; j++)
					{
						if (this._buttonMsgHandlerList[i].isDispatchedHero)
						{
							this._buttonMsgHandlerList[i].heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
							this._buttonMsgHandlerList[i].heroListComponent.selectedEffectGo.SetActive(false);
						}
						else if (heroObjectListInTemple[j].id != this._buttonMsgHandlerList[i].buttonHeroObject.id)
						{
							this._buttonMsgHandlerList[i].heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
							this._buttonMsgHandlerList[i].heroListComponent.selectedEffectGo.SetActive(false);
						}
						else
						{
							this._buttonMsgHandlerList[i].heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
							this._buttonMsgHandlerList[i].heroListComponent.selectedEffectGo.SetActive(false);
							break;
						}
					}
				}
			}
		}

		private void CancelPlaceHeroFromAnotherTemple(object arg)
		{
			BaseSystem.PopupManager.instance.Dequeue();
		}

		private bool OnItemChangeHandler(GameObject obj, int index)
		{
			// Returns false for slots past the end of the hero list, which tells the grid to leave
			// that slot unbound.
			if (index < this._heroObjects.Count)
			{
				PlaceListButtonMsgHandler component = obj.GetComponent<PlaceListButtonMsgHandler>();
				// Reused buttons are rebound to the hero at their new index, with the current
				// selection.
				component.Init(this._heroObjects[index], this.heroListGrid, this.selectedHero, new PlaceListButtonMsgHandler.PlaceListButtonDelegate(this.OnClickPlaceListButton));
				return true;
			}
			return false;
		}

		public void RefreshWindow()
		{
			this.Init(_initArgs);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void InActiveParticleCompleteSleep()
		{
			this.particleCompleteSleep.SetActive(false);
		}

		public delegate void CloseButtonClickDelegate();

		public struct InitArguments
		{
			public BgObject selectedBgObject;

			public PlaceHeroWindow.CloseButtonClickDelegate callbackObject;
		}
	}
}
