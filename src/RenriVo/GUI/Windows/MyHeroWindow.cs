/*
 * Shows the player's heroes as a scrollable grid with a 3D preview, name, grade and card of the
 * selected hero, plus badges for unclaimed summons, collection rewards and running summon events.
 * Init reads the shared hero data, sorts a copy of the hero list, pads it with empty slots and
 * fills only as many pooled list items as the grid panel holds; the grid then re-binds those items
 * through OnItemChangeHandler while scrolling. Selecting a list item builds a separate UI copy of
 * the hero in _curHeroObject, which Update, the manage button and the purchase button read
 * afterwards.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using LocalizationSystem;
using Player.Hero;
using Player.Social;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	public class MyHeroWindow : BaseWindow
	{
		/// <summary>
		/// Minimum number of grid slots; shorter lists are padded with null entries up to this
		/// count.
		/// </summary>
		private const int MAX_COUNT = 9;

		public GameObject helpButton;
		public GameObject remainingSummonCount;
		public UILabel remainingSummonCountLabel;
		public GameObject remainingRewardCount;
		public UILabel remainingRewardCountLabel;
		public GameObject heroManageButton;

		public GameObject termHeroGo;
		public GameObject termGrowthHeroGo;
		public GameObject termHeroTimeGo;
		public UILabel termHeroRemainingTimeLabel;

		public Transform heroModel;
		public UITexture heroCardImage;
		public GameObject heroListComponentPrefab;
		public UILabel heroNumberLabel;
		public UILabel HeroNameLabel;
		public UIDraggablePanel heroListDraggablePanel;
		public UICircularGrid heroListGrid;
		public HeroGradeComponent heroGradeComponent;
		public UILabel selectHeroLabel;
		public GameObject summonEventGo;
		public GameObject summonWingEventGo;

		/// <summary>
		/// UI copy of the selected hero created by CreateUIHero, not the entry from heroData; null
		/// until a hero is picked.
		/// </summary>
		private HeroObject _curHeroObject;
		/// <summary>
		/// Sorted copy of heroData.heroObjects with trailing null entries that stand for empty
		/// slots.
		/// </summary>
		private List<HeroObject> myHeroObjects;
		/// <summary>
		/// Pooled list items created in Init; Close destroys their GameObjects and empties the
		/// list.
		/// </summary>
		private List<MyHeroListButtonMsgHandler> _myHeroBtnHanlderList = new List<MyHeroListButtonMsgHandler>();
		private MyHeroListButtonMsgHandler _oldBtnMsgHandler;
		private MyHeroListButtonMsgHandler _curBtnMsgHandler;

		protected override void Update()
		{
			base.Update();

			// Refreshes the countdown every frame, but only while a time-limited hero is selected.
			if (_curHeroObject != null && _curHeroObject.isTermHeroType)
			{
				long remainingTimeFromSec = JWWW.instance.serverTimestamp.GetRemainingTime(_curHeroObject.term_end_ts);

				// Once the end timestamp has passed, the label shows 0 instead of a negative or
				// zero duration.
				if (remainingTimeFromSec > 0L)
				{
					termHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_CheckTime),
																	JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(System.Math.Max((long)0, remainingTimeFromSec), false));
				}
				else
				{
					termHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_CheckTime), 0);
				}
			}
		}

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			helpButton.SetActive(false);
			// No hero is selected when the window opens, so the list items are initialised with a
			// null selection.
			_curHeroObject = null;

			HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;

			// Each badge is shown only for a positive count, and its label is written only when
			// the badge is active.
			remainingSummonCount.SetActive(heroData.remainingSummonCount > 0);
			if (remainingSummonCount.activeSelf == true)
			{
				remainingSummonCountLabel.text = heroData.remainingSummonCount.ToString();
			}

			remainingRewardCount.SetActive(heroData.heroCollectionRewardCount > 0);
			if (remainingRewardCount.activeSelf == true)
			{
				remainingRewardCountLabel.text = heroData.heroCollectionRewardCount.ToString();
			}

			summonEventGo.SetActive(false);
			// The badge turns on if any discount or probability summon event is running now; start
			// and end are compared strictly, so an event is not shown at its exact start or end
			// second.
			foreach (KeyValuePair<string, Base.Event.BaseEvent> item in Manager.EventManager.instance.heroEvent)
			{
				if (item.Value.eventType == Base.Event.BaseEvent.EventType.DISCOUNT_HEROSUMMON ||
					item.Value.eventType == Base.Event.BaseEvent.EventType.PROBABILITY_SUMMON)
				{
					if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
						item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						summonEventGo.SetActive(true);
					}
				}
			}

			summonWingEventGo.SetActive(HeroWing.IsSummonEvent() || HeroWing.IsSummonProbabilityEvent());

			heroGradeComponent.gameObject.SetActive(false);
			HeroNameLabel.text = string.Empty;
			selectHeroLabel.gameObject.SetActive(true);
			heroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");

			heroManageButton.SetActive(false);
			termHeroGo.SetActive(false);
			termGrowthHeroGo.SetActive(false);
			termHeroTimeGo.SetActive(false);

			// The expiry check runs before the list is copied below, so anything it changes in
			// heroData already shows in this window.
			if (!heroData.isTermGrowthHeroList())
			{
				heroData.CheckExpiredTermHero();
			}

			RefreshHeroCount();

			// The copy is shallow, so the list holds the same HeroObject instances as heroData,
			// and flags set on them later are seen elsewhere.
			myHeroObjects = new List<HeroObject>(heroData.heroObjects);
			// The parameters are named in reverse order, so each comparison is inverted: new
			// heroes come first, then higher grade, higher level and higher heroType. For example,
			// with grades 3 and 5, the call returns 5.CompareTo(3) = 1, which puts the grade-5
			// hero ahead.
			myHeroObjects.Sort((cmp2, cmp1) =>
				{
					if (cmp1.isNewHero != cmp2.isNewHero)
					{
						if (cmp1.isNewHero == true)
                        {
							return 1;
						}

						if (cmp2.isNewHero == true)
						{
							return -1;
						}
					}

					HeroProductTable pdt1 = cmp1.heroProductTable;
					HeroProductTable pdt2 = cmp2.heroProductTable;
                    if (pdt1.grade != pdt2.grade)
                    {
						return pdt1.grade.CompareTo(pdt2.grade);
                    }
					else
                    {
						if (pdt1.level != pdt2.level)
                        {
							return pdt1.level.CompareTo(pdt2.level);
						}
						else
                        {
							return pdt1.heroType.CompareTo(pdt2.heroType);
						}
					}
				});

            // With 9 or more heroes, Count % 3 empty slots are appended, so 10 heroes get 1 extra
            // slot. With fewer than 9, the list is padded to exactly 9, so 4 heroes get 5 empty
            // slots.
            if (myHeroObjects.Count >= MAX_COUNT)
            {
				int mod = myHeroObjects.Count % 3;
                for (int i = 0; i < mod; ++i)
                {
					myHeroObjects.Add(null);
				}
			}
			else
            {
				int diff = MAX_COUNT - myHeroObjects.Count;
                for (int i = 0; i < diff; ++i)
                {
					myHeroObjects.Add(null);
				}
			}

            // Only as many items as one panel can show are instantiated; the circular grid reuses
            // them for the remaining indices through OnItemChangeHandler.
            int objectCount = Mathf.Min(myHeroObjects.Count, heroListGrid.GetMaxObjectCountIndPanel());
			for (int i = 0; i < objectCount; i++)
			{
				GameObject temp = Instantiate(heroListComponentPrefab);
				if (temp == null) break;

				MyHeroListButtonMsgHandler tempButton = temp.AddComponent<MyHeroListButtonMsgHandler>();
				if (tempButton == null) break;

				temp.transform.parent = heroListGrid.transform;
				temp.transform.localScale = Vector3.one;
				temp.transform.localPosition = Vector3.zero;

				// The last argument marks whether the slot holds a hero (true) or is an empty
				// padding slot (false).
				tempButton.Init(myHeroObjects[i], heroListGrid, _curHeroObject, OnClickMyHeroListButton, myHeroObjects[i] != null ? true : false);
				_myHeroBtnHanlderList.Add(tempButton);
			}

			// The handler must be set before ArrangeChildObjects so the grid can bind the items
			// starting at index 0.
			heroListGrid.onItemChangeHandler = OnItemChangeHandler;
			heroListGrid.ArrangeChildObjects(0);
		}

		public override void Close()
		{
			base.Close();

			// Clears the new flag on the shared hero objects so they are no longer marked as new
			// the next time the window opens.
			for (int i = 0; i < myHeroObjects.Count; ++i)
			{
				if (myHeroObjects != null && myHeroObjects[i] != null)
				{
					myHeroObjects[i].isNewHero = false;
				}
			}

			// Only the preview model is destroyed here; the heroes in heroData are left alone.
			DestroyHeroModel(_curHeroObject);

			foreach (var button in _myHeroBtnHanlderList)
			{
				Destroy(button.gameObject);
			}
			_myHeroBtnHanlderList.Clear();
		}

		/// <summary>
		/// Destroys the preview GameObject of the given hero; a null hero is ignored.
		/// </summary>
		private void DestroyHeroModel(HeroObject heroObject)
		{
			if (heroObject != null)
			{
				heroObject.DestroyHeroGo();
				heroObject = null;
			}
		}

		public void OnClickMyHeroListButton(MyHeroListButtonMsgHandler btnMsgHandler)
		{
			// Keeps the previous handler so its highlight can be turned off before the new one is
			// lit.
			_oldBtnMsgHandler = _curBtnMsgHandler;
			_curBtnMsgHandler = btnMsgHandler;

			if (_oldBtnMsgHandler != null)
			{
				_oldBtnMsgHandler.buttonHeroListComponent.selectedEffectGo.SetActive(false);
			}

			if (_curBtnMsgHandler != null)
			{
				_curBtnMsgHandler.buttonHeroListComponent.selectedEffectGo.SetActive(true);
			}

			HeroObject heroObject = btnMsgHandler.buttonHeroObject as HeroObject;
            // An empty padding slot clears the preview and the name and shows the select prompt
            // again, but leaves the term and manage controls as they were.
            if (heroObject == null)
            {
				DestroyHeroModel(_curHeroObject);
				HeroNameLabel.text = string.Empty;
				this.selectHeroLabel.gameObject.SetActive(true);
				return;
			}

			// Time-limited heroes show the countdown and hide the manage button; the two term
			// panels tell purely time-limited heroes apart from time-limited growth heroes.
			if (heroObject.isTermHeroType)
			{
				termHeroTimeGo.SetActive(true);
				if (heroObject.isOnlyTermHeroType)
				{
					termHeroGo.SetActive(true);
					termGrowthHeroGo.SetActive(false);
					heroManageButton.SetActive(false);
				}
				else
				{
					termHeroGo.SetActive(false);
					termGrowthHeroGo.SetActive(true);
					heroManageButton.SetActive(false);
				}
			}
			else
			{
				termHeroTimeGo.SetActive(false);
				termHeroGo.SetActive(false);
				termGrowthHeroGo.SetActive(false);
				heroManageButton.SetActive(true);
			}

			selectHeroLabel.gameObject.SetActive(false);

			// Picking a new hero clears its flag at once; the marker sprite stays visible for
			// heroes in the HERO_SHIP state.
			if (heroObject.isNewHero == true)
			{
				heroObject.isNewHero = false;
				if (heroObject.state != HeroState.HERO_SHIP)
				{
					btnMsgHandler.buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
				}
			}

			if (_curHeroObject == null)
			{
				// A fresh UI hero is built under heroModel, and the term type and end timestamp
				// are copied onto it because Update and OnClickManageButton read them from this
				// copy.
				_curHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id, true);
				_curHeroObject.termHeroType = heroObject.termHeroType;
				_curHeroObject.term_end_ts = heroObject.term_end_ts;
				gameObject.GetComponent<ControlModel>().Reset();
				HeroNameLabel.text = string.Format("{0}(Lv{1}/{2})", _curHeroObject.heroName, _curHeroObject.level, _curHeroObject.maxLevel);
			}
			else
			{
				// Any earlier preview is destroyed first so that only one model exists under
				// heroModel.
				DestroyHeroModel(_curHeroObject);

				_curHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id, true);
				_curHeroObject.termHeroType = heroObject.termHeroType;
				_curHeroObject.term_end_ts = heroObject.term_end_ts;
				gameObject.GetComponent<ControlModel>().Reset();
				HeroNameLabel.text = string.Format("{0}(Lv{1}/{2})", _curHeroObject.heroName, _curHeroObject.level, _curHeroObject.maxLevel);
			}

			_curHeroObject.InitTranscendEffect();
			heroGradeComponent.gameObject.SetActive(true);
			heroGradeComponent.Init(_curHeroObject.heroProductTable, true);

			// Legend and mythology grades share the gold card, elite uses silver, NORMAL2 uses
			// copper, and every other grade falls back to the normal card.
			switch (_curHeroObject.heroProductTable.grade)
			{
			case (int)HeroGrade.LEGEND:
			case (int)HeroGrade.MYTHOLODY:
				heroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
				break;

			case (int)HeroGrade.ELITE:
				heroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
				break;

			case (int)HeroGrade.NORMAL2:
				heroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
				break;

			default:
				heroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
				break;
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopAllWindow();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickWingTabButton()
		{
			WindowManager.instance.PopWindow();
			WindowManager.instance.PushWindow<HeroWingWindow>();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCollectionTabButton()
		{
			WindowManager.instance.PopWindow();
			WindowManager.instance.PushWindow<HeroCollectionWindow>();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickSummonTabButton()
		{
			WindowManager.instance.PopWindow();
			WindowManager.instance.PushWindow<HeroSummonWindow>();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickManageButton()
		{
			// A time-limited growth hero whose end timestamp has passed is refused with a 5-second
			// system message, and the manage window is not opened.
			if (_curHeroObject != null && _curHeroObject.isOnlyTermGrowthHeroType)
			{
				long remainingTimeFromSec = JWWW.instance.serverTimestamp.GetRemainingTime(_curHeroObject.term_end_ts);

                if (remainingTimeFromSec <= 0)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero1), 5.0f);
					return;
				}
			}

			HeroManageWindow.InitArguments initArg = new HeroManageWindow.InitArguments();
			initArg.selectedHeroObjectId = _curHeroObject.id;
			initArg.isWindowWithList = false;
			WindowManager.instance.PushWindow<HeroManageWindow>(initArg);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickPurchaseHeroButton()
		{
			// Looks up the stored hero by the preview copy's id, because _curHeroObject is a UI
			// copy and not the entry in heroData.
			var heroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(this._curHeroObject.id);
			if (heroObject != null && heroObject.isPurchase())
			{
				PopupManager.instance.Dequeue();
				WindowManager.instance.PushWindow<TermHeroPurchaseWindow>(heroObject.id);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickHeroSlotButton()
		{
			// RefreshHeroCount is passed as the callback so the counter updates after slots are
			// bought.
			NguiController.instance.ShowPurchaseHeroSlotPopup(1, RefreshHeroCount);
		}

		public void RefreshHeroCount()
		{
			HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			// Used slots are the total minus free space; 30 slots with 12 free shows "(18/30)".
			heroNumberLabel.text = string.Format("({0}/{1})", heroData.heroSlotCount - heroData.availableSpace, heroData.heroSlotCount);
		}

		/// <summary>
		/// Called by the circular grid when it reuses an item for a new index; it returns false
		/// past the end of the padded list so the grid stops there.
		/// </summary>
		private bool OnItemChangeHandler(GameObject obj, int index)
		{
			if (index < myHeroObjects.Count)
			{
				obj.GetComponent<MyHeroListButtonMsgHandler>().Init(myHeroObjects[index], heroListGrid, _curHeroObject, OnClickMyHeroListButton, myHeroObjects[index] != null ? true : false);

				return true;
			}

			return false;
		}
	}
}
