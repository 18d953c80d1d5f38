// 공격 윈도우
using UnityEngine;
using System;
using System.Collections.Generic;
using Player;
using Hero = Player.Hero;
using Troop = Player.Troop;
using Player.Bg.Interface;
using LocalizationSystem;
using RenriVo.Controller;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Windows {
    /// <summary>
    /// Battle preparation window with three attack modes kept in _attackMode: 0 is the multi-search
    /// (Hermes) tab, 1 the winning-streak tab and 2 the mission tab. Each mode has its own list of
    /// stored hero ids, its own backing list for the circular hero grid and its own grid item
    /// handler. The first _heroTempleCount entries of battleWindowHeroComponents are the usable
    /// battle slots. ChangeBattleHero fills and empties them, and CheckSelectedHero reads them back
    /// when the player starts an attack or mission.
    /// </summary>
    public class BattleWindow : BattleReadyWindow {
        public GameObject					helpButton;

        public GameObject					attackCostGo;
        /// <summary>
        /// Slot components, in slot order. Hero list builders put list entry i into slot i, so the
        /// first _heroTempleCount list entries decide which heroes start selected.
        /// </summary>
        public RenriVo.GUI.Components.BattleWindowHeroComponent[] battleWindowHeroComponents;

        public GameObject					troopGridContentPrefab;

        public UIDraggablePanel				troopPanel;
        public UIGrid						troopGrid;

        public UILabel						troopCountLabel;
        public UILabel                      troopCountLabelInDonation;
        public UILabel                      troopHousingSpaceInDonation;

        public GameObject                   troopCountLabelSetNormal;
        public GameObject                   troopCountLabelSetDonation;
        public UILabel						attackCostLabel;
        public UILabel						multiSearchCostLabel;

        public GameObject					feverEffect1Go;
        public GameObject					feverEffect2Go;

        public GameObject                   battleHelpGo;
        public GameObject                   feverHelpGo;

        public UINumber                     winningStreakBestCountNumber;
        public UILabel						winningStreakRemainningTimeLabel;           

        public UINumber                     winningStreakCountNumber;
        public UISprite                     hermesAttackImage1;
        public UISprite                     hermesAttackImage2;
        public UISprite                     winningStreakAttackImage1;
        public GameObject                   vipGo;

        public GameObject                   eventGo;
        public UILabel                      eventLabel;

        /// <summary>
        /// Active battle events picked up by SetEvent. SetEvent resets all three to null and only
        /// sets those that match the current time and mode.
        /// </summary>
        RenriVo.Base.Event.DiscountInstantAttack _discountEvent = null;
        RenriVo.Base.Event.BonusAttack _bonusAttackEvent = null;
        RenriVo.Base.Event.DiscountWinningStreakRetry _discountWinningStreakRetry = null;

		public UICircularGrid				heroCircularGrid;
		public GameObject					heroGridContentPrefab;
		
		public UICheckbox                   HermesCheckBtn;
        public UICheckbox                   WinningStreakCheckBtn;
        public UICheckbox                   MissionCheckBtn;

        public GameObject                   HermesTabGo;
        public GameObject                   WinningStreakTabGo;
        public GameObject                   MissionTabGo;
        PlayerData                          _myPlayerData;

        /// <summary>
        /// Mirrors the help animator's on/off state so OnClickBattleHelpButton knows which trigger
        /// to fire next. Every path that forces the "off" state also resets it to false.
        /// </summary>
        bool _isBattleHelpOn = false;

		/// <summary>
		/// Backing data for the circular hero grid, one list per mode. Each list is rebuilt by its
		/// Init*HeroList method and read by the matching On*ChangeHeroHandler when the grid
		/// recycles an item.
		/// </summary>
		List<BattleHeroInfo> _winningStreakHeroList = new List<BattleHeroInfo>();
        List<BattleHeroInfo> _multiSearchHeroList = new List<BattleHeroInfo>();
        List<BattleHeroInfo> _missionHeroList = new List<BattleHeroInfo>();

        Player.WinningStreakBattleInfo _winningStreakInfo;

        /// <summary>
        /// Number of usable hero slots, taken from the cached hero temple list in Init. It must be
        /// set before any Init*HeroList, DestroyHeroModel or ChangeBattleHero call, because all of
        /// them bound their slot loops by it.
        /// </summary>
        int _heroTempleCount;
        /// <summary>
        /// 0 = multi-search, 1 = winning streak, 2 = mission. It is persisted under the PlayerPrefs
        /// key "AttackMode" whenever a tab is switched.
        /// </summary>
        int _attackMode;

        public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			
            helpButton.SetActive(false);

            _myPlayerData = Main.instance.myPlayerDataManager.playerData;

            multiSearchCostLabel.text = Main.instance.myPlayerDataManager.playerData.researchData.GetStrMultiSearchCost();

            // The help object is activated before its Animator is fetched so that the animator can
            // run the Play call below.
            battleHelpGo.SetActive(true);
            Animator anim = battleHelpGo.GetComponent<Animator>();
            if(anim != null)
            {
                // Jumps straight to the end (normalized time 1) of the "off" state on layer 0. The
                // Update call then evaluates the animator at once, so the help panel opens
                // collapsed without playing its closing animation.
                anim.Play("off",0,1.0f);  
                anim.Update(Time.deltaTime);
                _isBattleHelpOn = false;
            }

			// GetInt returns 0 when the key has never been written, so a first visit opens the
			// multi-search tab. Players who have not finished the tutorial are always sent to the
			// mission tab instead.
			_attackMode = PlayerPrefs.GetInt("AttackMode");
            if (Main.instance.myPlayerDataManager.isTutorialComplete == false) {
                _attackMode = 2;
            }

			// SetEvent reads _attackMode, so the mode must already be loaded at this point.
			SetFeverMode();
            SetEvent();
            
			// The attack cost is the town hall product table's produce value. When it exceeds the
			// gold on hand, it is prefixed with an NGUI colour tag to draw it red. For example, a
			// produce of 500 against 300 gold shows "[FF0000]500".
			int requiredGold = _myPlayerData.bgData.cachedBgTownHall.bgProductTable.produce;
			if (requiredGold > _myPlayerData.bgData.totalGold) {
				attackCostLabel.text = "[FF0000]" + requiredGold.ToString();
			}
			else {
				attackCostLabel.text = requiredGold.ToString();
			}

			// The cached copy must be assigned before RefreshWinningStreakInfo, which takes its
			// status and timestamps from this field.
			_winningStreakInfo = _myPlayerData.battleData.winningStreakBattleInfo;
			RefreshWinningStreakInfo();

			InitTroopList();

			// The slot count is needed by the tab handler called in the switch below, which
			// rebuilds the hero slots.
			_heroTempleCount = _myPlayerData.bgData.cachedBgHeroTemple.Count;

			// Opening a tab also rebuilds that mode's hero list and slots. A stored mode outside 0
			// to 2 matches no case, so no tab is selected and no hero list is built.
			switch (_attackMode) {
				case 0:
                    HermesCheckBtn.isChecked = true;
					attackCostGo.SetActive(true);
                    OnClickMultiSearchButton();
					break;
				case 1:
                    WinningStreakCheckBtn.isChecked = true;
                    OnClickTabWinningStreakButton();
					break;
                case 2:
                    MissionCheckBtn.isChecked = true;
                    OnClickTabMissionButton();
                    break;
			}

            // The VIP marker is shown only for grade 3.
            if(_myPlayerData.vipData.grade == 3)
            {
                vipGo.SetActive(true);
            }
            else
            {
                vipGo.SetActive(false);
            }
		}

		/// <summary>
		/// Updates the winning-streak tab's record, remaining time, streak counter and trophy icon.
		/// The icon tracks the same states and timers that OnClickAttackButton uses to decide what
		/// an attack press does.
		/// </summary>
		public void RefreshWinningStreakInfo() {
            winningStreakBestCountNumber.number       = _myPlayerData.battleData.winningStreakBattleInfo.record;
            winningStreakRemainningTimeLabel.text     = _myPlayerData.battleData.winningStreakBattleInfo.RemainningTime();

			// READY: a gray trophy while nextTime is still in the future (cooldown), a normal
			// trophy once a new streak may start. START: the counter shows the current streak when
			// it is non-zero, and the icon turns into the reward icon once expiredTime has passed.
			// END: the reward icon with no counter.
			switch (_winningStreakInfo.status) {
				case WinningStreakBattleInfoType.READY:
                    winningStreakCountNumber.gameObject.SetActive(false);

					if (JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.nextTime) > 0) {
                        winningStreakAttackImage1.spriteName = "HudIcon_Guild_Trophy_gray";
					}
					else {
                        winningStreakAttackImage1.spriteName = "HudIcon_Guild_Trophy";
                    }
					break;
				case WinningStreakBattleInfoType.START:
					if (_myPlayerData.battleData.winningStreakBattleInfo.cnt != 0) {
						winningStreakCountNumber.number = _myPlayerData.battleData.winningStreakBattleInfo.cnt;
						winningStreakCountNumber.gameObject.SetActive(true);
					}
					else {
						winningStreakCountNumber.gameObject.SetActive(false);
					}

					if (JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.expiredTime) > 0) {
						winningStreakAttackImage1.spriteName = "HudIcon_Guild_Trophy";
					}
					else {
                        winningStreakAttackImage1.spriteName = "HudIcon_WinningStreakReward";
                    }
					break;
				case WinningStreakBattleInfoType.END:
					winningStreakCountNumber.gameObject.SetActive(false);
                    winningStreakAttackImage1.spriteName = "HudIcon_WinningStreakReward";
                    break;
				default:
					break;
			}
		}

        /// <summary>
        /// Collapses the help panel and removes the hero models from every slot component,
        /// including those past _heroTempleCount that DestroyHeroModel does not touch.
        /// </summary>
        public override void Close() {
			base.Close ();

			battleHelpGo.SetActive(true);
            Animator anim = battleHelpGo.GetComponent<Animator>();
            if(anim != null)
            {
                anim.Play("off",0,1.0f);  
                _isBattleHelpOn = false;
            }

			for (int i = 0; i < battleWindowHeroComponents.Length; i++) 	{
                battleWindowHeroComponents[i].DestroyHeroModel();
			}
		}

        /// <summary>
        /// Stores the ids of the heroes now in the slots under the current _attackMode and sends
        /// the matching action log. The tab handlers call this before changing _attackMode, so the
        /// outgoing tab's selection is saved under that tab's own list.
        /// </summary>
        void SaveSelectedHeroList() {
            List<string> rtnHeroIdList        = new List<string>();
            for (int i = 0; i < battleWindowHeroComponents.Length; i++) {
                if (battleWindowHeroComponents[i].heroObject != null) {
                    rtnHeroIdList.Add(battleWindowHeroComponents[i].heroObject.id);
                }
            }

            // With every slot empty, nothing is written, so the earlier stored selection for this
            // mode is kept instead of being wiped.
            if (rtnHeroIdList.Count == 0) {
                return;
            }

            // 전략 set
            switch (_attackMode) {
                case 0:
                    _myPlayerData.battleData.multiSearchSelectedHeroList       = rtnHeroIdList;
                    Manager.NetworkManager.instance.RequestActionLogMultiSearchSelectedHero(rtnHeroIdList);
                    break;
                case 1:
                    _myPlayerData.battleData.winningStreakSelectedHeroList     = rtnHeroIdList;
                    Manager.NetworkManager.instance.RequestActionLogWinningStreakSelectedHero(rtnHeroIdList);
                    break;
                case 2:
                    _myPlayerData.battleData.missionSelectedHeroList           = rtnHeroIdList;
                    Manager.NetworkManager.instance.RequestActionLogMissionSelectedHero(rtnHeroIdList);
                    break;
                default:
                    break;
            }
            
        }

		/// <summary>
		/// Fever visuals are shown when either the player's fever flag is set or a BATTLE_FEVER
		/// boosting coupon is applied. The two Hermes attack images are swapped so that exactly one
		/// of them is visible.
		/// </summary>
		void SetFeverMode() {
			if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode || Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType (Player.Boosting.BoostingCouponType.BATTLE_FEVER)) {
				feverEffect1Go.SetActive(true);
                feverEffect2Go.SetActive(true);
                feverHelpGo.SetActive(true);  
                hermesAttackImage1.gameObject.SetActive(false);
                hermesAttackImage2.gameObject.SetActive(true);
			}
			else {
				feverEffect1Go.SetActive(false);
                feverEffect2Go.SetActive(false);
                feverHelpGo.SetActive(false);  
                hermesAttackImage1.gameObject.SetActive(true);
                hermesAttackImage2.gameObject.SetActive(false);
			}
		}

        /// <summary>
        /// Finds the battle event to advertise for the current mode and writes its text into
        /// eventLabel. It is called again after every switch to the multi-search or winning-streak
        /// tab.
        /// </summary>
        void SetEvent()
        {
            eventGo.SetActive(false);

            _discountEvent = null;
            _bonusAttackEvent = null;
            _discountWinningStreakRetry = null;

            // The mission mode shows no event, so the banner stays hidden and every event field
            // stays null.
            if(_attackMode == 2)
            {
                return;
            }

            foreach(KeyValuePair<string, RenriVo.Base.Event.BaseEvent> e in RenriVo.Manager.EventManager.instance.battleEvent)
            {
                // An event counts only while the current server time is strictly between its start
                // and end times.
                if(e.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                    e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    // A bonus-attack event takes priority: the method returns as soon as one is
                    // found. The discount cases below keep scanning, so when several of them
                    // match, the label holds the text of whichever is enumerated last.
                    if(e.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK)
                    {
                        _bonusAttackEvent = e.Value as RenriVo.Base.Event.BonusAttack;
                        eventGo.SetActive(true);

                        // For resource bonuses, the banner shows the highest of the three applied
                        // rates. For example, GOLD 20, NECTAR 30 and AETHER 10 display 30. When
                        // the products have none of these keys and no HEROEXP either, the banner
                        // is shown with its previous text.
                        if(_bonusAttackEvent.products.ContainsKey ("GOLD") || _bonusAttackEvent.products.ContainsKey ("NECTAR") || _bonusAttackEvent.products.ContainsKey ("AETHER"))
                        {
                            int gold   = RenriVo.Manager.EventManager.instance.GetAppliedEvent ( RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK, false, "GOLD", 1).rate;
                            int nectar = RenriVo.Manager.EventManager.instance.GetAppliedEvent ( RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK, false, "NECTAR", 1).rate;
                            int aether = RenriVo.Manager.EventManager.instance.GetAppliedEvent ( RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK, false, "AETHER", 1).rate;

                            int max = Mathf.Max (gold, nectar, aether);
                            eventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_GoldNectarBonus), max);
                        }
                        else if(_bonusAttackEvent.products.ContainsKey ("HEROEXP"))
                        {
                            eventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_HeroExp), _bonusAttackEvent.products["HEROEXP"]);
                        }

                        return;
                    }

                    if(e.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_INSTANTATTACK)
                    {
                        _discountEvent = e.Value as RenriVo.Base.Event.DiscountInstantAttack;
                        eventGo.SetActive(true);

                        eventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_instantCompleteDiscount), _discountEvent.rate);
                    }

                    // The winning-streak retry discount is only advertised while the
                    // winning-streak tab is the current mode.
                    if(_attackMode == 1 && e.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_WINNINGSTREAKRETRY)
                    {
                        _discountWinningStreakRetry = e.Value as RenriVo.Base.Event.DiscountWinningStreakRetry;
                        eventGo.SetActive(true);

                        eventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakDiscount), _discountWinningStreakRetry.rate);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the troop grid: one row per undeployed troop type, an optional Trojan horse row
        /// and an optional guild donation row. It then resets the scroll position and fills the
        /// housing-space labels.
        /// </summary>
        void InitTroopList() {
            //ResetGridChildElemets
            Transform[] childParent = troopGrid.GetComponentsInChildren<Transform>(true);
            // GetComponentsInChildren includes the grid's own transform as its first element, so
            // that element is skipped. Every other transform, inactive ones included, is detached
            // and destroyed.
            int index = 0;
            foreach (Transform child in childParent) {
                index++;
                if (index == 1)
                    continue;
                // Destroy only takes effect at the end of the frame. Detaching first keeps the old
                // rows out of the grid when it is repositioned in this same frame.
                child.parent = null;
                Destroy(child.gameObject);
            }

            foreach (KeyValuePair<Troop.TroopType, int> pair in _myPlayerData.troopData.undeployedTroopTypeCounts) {
                // Entries at or past TROJANHORSE and types with zero undeployed troops get no row.
                if (pair.Key >= Troop.TroopType.TROJANHORSE || pair.Value == 0) {
                    continue;
                }

                Troop.TroopProductTable productTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(pair.Key);
                GameObject troopGridContent = (GameObject)Instantiate(troopGridContentPrefab);
                TroopComponent troopComponent = troopGridContent.GetComponent<TroopComponent>();

                troopComponent.Init(pair.Value, _myPlayerData.troopData.troopLevels[pair.Key]);

                troopComponent.troopImage.spriteName = productTable.iconName;
                // Row names are the two-digit sorting order, an underscore and the troop type, so
                // names order the same way as the sorting order. For example, order 3 gives "03_"
                // followed by the type. The donation row's "99_DONATION" sorts after any two-digit
                // order.
                troopComponent.gameObject.name = productTable.troopSortingOrder.ToString("D2") + "_" + productTable.troopResourceTable.troopType;
                troopComponent.transform.parent = troopGrid.transform;
                troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1);
                troopComponent.transform.localPosition = Vector3.zero;
            }

            // The Trojan horse gets a single row only when its building is rebuilt and troops are
            // inside it. The row shows a count of 1 and uses a fixed sprite rather than the
            // product table's icon.
            if (((IBgRebuildable)_myPlayerData.bgData.cachedTrojanHorse).isRebuilt && _myPlayerData.troopData.isTroopObjectsInTrojanHorse) {
                Troop.TroopProductTable trojanPT = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(Troop.TroopType.TROJANHORSE);
                GameObject trojanHorseGridContent = (GameObject)Instantiate(troopGridContentPrefab);
                TroopComponent trojanHorseComponent = trojanHorseGridContent.GetComponent<TroopComponent>();
                trojanHorseComponent.Init(1, _myPlayerData.troopData.troopLevels[Troop.TroopType.TROJANHORSE] );
                trojanHorseComponent.gameObject.name = trojanPT.troopSortingOrder.ToString("D2") + "_" + trojanPT.troopResourceTable.troopType;
                trojanHorseComponent.troopImage.spriteName = "TroopCircleButton_troy";
                trojanHorseComponent.transform.parent = troopGrid.transform;
                trojanHorseComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1);
                trojanHorseComponent.transform.localPosition = Vector3.zero;
            }

            // 길드 기부병력 표시 - 기부 병력이 있으면 표시, 없으면 표시 안함
            if (_myPlayerData.basicData.guildUid > 0) {
                int totalTroopCountInDonation = _myPlayerData.troopData.totalTroopObjectCountInDonation;
                bool isDonation = totalTroopCountInDonation > 0;

                troopCountLabelSetNormal.SetActive(!isDonation);
                troopCountLabelSetDonation.SetActive(isDonation);

                if (isDonation) {
                    GameObject gridContent = (GameObject)Instantiate(troopGridContentPrefab);
                    TroopComponent troopComponent = gridContent.GetComponent<TroopComponent>();
                    // The donation row is shown with the guild hall's level, and its housing space
                    // appears separately as "+N".
                    troopComponent.Init(1, _myPlayerData.bgData.cachedGuildHall.bgProductTable.level);

                    troopComponent.gameObject.name = 99 + "_" + "DONATION";
                    troopComponent.troopImage.spriteName = "HudBgMenuIcon_Guild";
                    troopComponent.troopImage.MakePixelPerfect();
                    troopComponent.transform.parent = troopGrid.transform;
                    troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1);
                    troopComponent.transform.localPosition = Vector3.zero;

                    this.troopHousingSpaceInDonation.text = String.Format("+{0}", _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation);
                }
            }
            troopGrid.repositionNow = true;

            UIDraggablePanel panel = troopGrid.transform.parent.GetComponent<UIDraggablePanel>();
            // Resets the draggable panel (the grid's parent) to its start so the rebuilt list
            // opens at the beginning.
            panel.SetDragAmount(0, 0, false);

            // Shows used housing space over total capacity, for example "120/200". The same text
            // goes to both label sets because either one may be visible.
            string str = string.Format("{0}/{1}", Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace,
                                                Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);

            this.troopCountLabel.text = str;
            this.troopCountLabelInDonation.text = str;
        }

        /// <summary>
        /// Builds the winning-streak hero list in this order: preferred heroes first, then the rest
        /// ordered by grade and level, then dead heroes last, flagged as dead. It fills the usable
        /// slots from the head of that list and creates the visible grid items.
        /// </summary>
        void InitWinningStreakHeroList() {
			RenriVo.Base.RenriVoUtility.DeleteChildObject(heroCircularGrid.gameObject, true);
            DestroyHeroModel();

            int heroTempleIndex = 0;

            List<string> deadHeroList               = _myPlayerData.battleData.winningStreakDeadHeroList;
            List<string> selectedHeroList           = _myPlayerData.battleData.winningStreakSelectedHeroList;
            List<Hero.HeroObject> myHeroList        = _myPlayerData.heroData.GetHerosOrderByGradeAndLevel();

            List<Hero.HeroObject> sunHeroObjectList = new List<Hero.HeroObject>();

            // The stored selection is resolved to hero objects. Ids that no longer resolve, ship
            // heroes and expired heroes are dropped. If none survive, the heroes in the temple are
            // used instead.
            for (int i = 0; i < selectedHeroList.Count; i++) {
                string heroId                       = selectedHeroList[i];
                Hero.HeroObject heroObject          = _myPlayerData.heroData.GetHeroObjectByHeroID(heroId);
                if (heroObject != null && heroObject.state != Hero.HeroState.HERO_SHIP && heroObject.state != Hero.HeroState.EXPIRED_HERO) {
                    sunHeroObjectList.Add(heroObject);
                }
            }

            if (sunHeroObjectList.Count == 0) {
                sunHeroObjectList = _myPlayerData.heroData.GetHeroObjectListInTemple();
            }

            for (int i = 0; i < battleWindowHeroComponents.Length; i++) {
                // Every slot is cleared first. The flag passed to Init is false for slots below
                // _heroTempleCount and true for the rest.
                bool isTemple = (i <= _heroTempleCount - 1) ? false : true;
                battleWindowHeroComponents[i].Init(null, isTemple);
            }
            heroTempleIndex = _heroTempleCount;

            if (sunHeroObjectList.Count > 0) {
                // Walking the preferred heroes backwards and inserting each one at index 0 keeps
                // their own order at the front. For example, preferred [A,B] in [C,A,D,B] gives
                // [B,C,A,D] after B and [A,B,C,D] after A.
                for (int i = sunHeroObjectList.Count - 1; i >= 0; i--) {
                    if (sunHeroObjectList[i] != null) {
                        myHeroList.Remove(sunHeroObjectList[i]);
                        myHeroList.Insert(0, sunHeroObjectList[i]);
                    }
                }
            }

            // Dead heroes are taken out of the main order here and appended at the end with isDead
            // set, so they never reach a battle slot.
            for (int i = deadHeroList.Count - 1; i >= 0; i--) {
                string heroId                       = deadHeroList[i];
                Hero.HeroObject heroObject          = _myPlayerData.heroData.GetHeroObjectByHeroID(heroId);
                myHeroList.Remove(heroObject);
            }

            _winningStreakHeroList.Clear();

            BattleHeroInfo hero = null;
            for (int i = 0; i < myHeroList.Count; i++) {
                hero                                = new BattleHeroInfo();
                hero.heroObject                     = myHeroList[i];
                _winningStreakHeroList.Add(hero);
            }

            for (int i = 0; i < deadHeroList.Count; i++) {
                string heroId                       = deadHeroList[i];
                Hero.HeroObject heroObject          = _myPlayerData.heroData.GetHeroObjectByHeroID(heroId);
                hero                                = new BattleHeroInfo();
                hero.heroObject                     = heroObject;
                hero.isDead                         = true;
                _winningStreakHeroList.Add(hero);
            }

            for (int i = 0; i < _winningStreakHeroList.Count; i++) {
                // Only the first _heroTempleCount entries can start selected, and only when they
                // are live, non-ship, non-expired heroes. Because slot i takes entry i, an entry
                // that fails these checks leaves its slot empty rather than letting a later hero
                // move up.
                if (i < heroTempleIndex &&
                    _winningStreakHeroList[i].heroObject != null && 
                    _winningStreakHeroList[i].heroObject.state != Hero.HeroState.HERO_SHIP && 
                    _winningStreakHeroList[i].heroObject.state != Hero.HeroState.EXPIRED_HERO && 
                    _winningStreakHeroList[i].isDead == false) {
                    battleWindowHeroComponents[i].ChangeHero(_winningStreakHeroList[i].heroObject);
                    _winningStreakHeroList[i].isChecked = true;
                }
                else {
                    _winningStreakHeroList[i].isChecked = false;
                }
            }
            // Only as many items as the panel can show are created. The circular grid then reuses
            // them and calls the handler set below to rebind them to other list indices while
            // scrolling.
            int iCnt = Mathf.Min(_winningStreakHeroList.Count, heroCircularGrid.GetMaxObjectCountIndPanel());
			for (int i = 0; i < iCnt; i++) {
                CreateHeroComponent(i, _winningStreakHeroList[i]);
			}
			heroCircularGrid.onItemChangeHandler = OnWinningStreakChangeHeroHandler;
			heroCircularGrid.ArrangeChildObjects(0, true);
		}

        /// <summary>
        /// Rebinds a recycled grid item to the winning-streak entry at index and renames it with
        /// the same three-digit pattern that CreateHeroComponent uses (7 becomes "007"). It returns
        /// false when the index is past the end of the list.
        /// </summary>
        public bool OnWinningStreakChangeHeroHandler(GameObject obj, int index) {
			if (index < _winningStreakHeroList.Count) {
				var uicomp = obj.GetComponent<HeroListButtonMsgHandler>();
				uicomp.Init(this, _winningStreakHeroList[index]);
				uicomp.name = index.ToString("D3");
                return true;
			}
			return false;
		}

        /// <summary>
        /// Same construction as the winning-streak list, without dead-hero handling: preferred
        /// heroes come first, then the usable slots are filled from the head of the list.
        /// </summary>
        void InitMultiSearchHeroList() {
			RenriVo.Base.RenriVoUtility.DeleteChildObject(heroCircularGrid.gameObject, true);
            DestroyHeroModel();

			int heroTempleIndex			= 0;

			List<string> selectedHeroList = _myPlayerData.battleData.multiSearchSelectedHeroList;
			List<Hero.HeroObject> myHeroList = _myPlayerData.heroData.GetHerosOrderByGradeAndLevel();

			List<Hero.HeroObject> sunHeroObjectList = new List<Hero.HeroObject>();

			for (int i = 0; i < selectedHeroList.Count; i++) {
				string heroId = selectedHeroList [i];
				Hero.HeroObject heroObject = _myPlayerData.heroData.GetHeroObjectByHeroID (heroId);
				if (heroObject != null && heroObject.state != Hero.HeroState.HERO_SHIP && heroObject.state != Hero.HeroState.EXPIRED_HERO) {
					sunHeroObjectList.Add (heroObject);
				}
			}

			if (sunHeroObjectList.Count == 0) {
				sunHeroObjectList = _myPlayerData.heroData.GetHeroObjectListInTemple();
			}

			for (int i = 0; i < battleWindowHeroComponents.Length; i++) 
			{
                bool isTemple = (i <= _heroTempleCount - 1) ? false : true;
                battleWindowHeroComponents[i].Init(null, isTemple);
			}
			heroTempleIndex = _heroTempleCount;

			if (sunHeroObjectList.Count > 0) 
			{
				for (int i = sunHeroObjectList.Count - 1; i >= 0; i--) 
				{
					if (sunHeroObjectList[i] != null) 
					{
						myHeroList.Remove (sunHeroObjectList [i]);
						myHeroList.Insert (0, sunHeroObjectList [i]);
					}
				}
			}

            _multiSearchHeroList.Clear();

            BattleHeroInfo hero = null;
			for (int i = 0; i < myHeroList.Count; i++) 
			{
                hero = new BattleHeroInfo();
                hero.heroObject = myHeroList[i];
                _multiSearchHeroList.Add(hero);
			}

            // As in the winning-streak list, slot i takes entry i only when that entry is a
            // non-ship, non-expired hero.
            for (int i = 0; i < _multiSearchHeroList.Count; i++) {
                if (i < heroTempleIndex &&
                    _multiSearchHeroList[i].heroObject != null &&
                    _multiSearchHeroList[i].heroObject.state != Hero.HeroState.HERO_SHIP &&
                    _multiSearchHeroList[i].heroObject.state != Hero.HeroState.EXPIRED_HERO) {
                    battleWindowHeroComponents[i].ChangeHero(_multiSearchHeroList[i].heroObject);
                    _multiSearchHeroList[i].isChecked = true;
                }
                else {
                    _multiSearchHeroList[i].isChecked = false;
                }
            }
            int iCnt = Mathf.Min(_multiSearchHeroList.Count, heroCircularGrid.GetMaxObjectCountIndPanel());
			for (int i = 0; i < iCnt; i++) {
                CreateHeroComponent(i, _multiSearchHeroList[i]);
            }

            heroCircularGrid.onItemChangeHandler = OnMultiSearchChangeHeroHandler;
			heroCircularGrid.ArrangeChildObjects(0, true);
		}

        /// <summary>
        /// Grid recycling handler for the multi-search list. It returns false when the index is
        /// past the end of the list.
        /// </summary>
        public bool OnMultiSearchChangeHeroHandler(GameObject obj, int index) {
			if (index < _multiSearchHeroList.Count) {
				var uicomp = obj.GetComponent<HeroListButtonMsgHandler>();
				uicomp.Init(this, _multiSearchHeroList[index]);
				uicomp.name = index.ToString("D3");
                return true;
			}
            return false;
        }

        /// <summary>
        /// Builds the mission hero list in the same way as the multi-search list. Here the head
        /// entries fill the slots with no hero-state check.
        /// </summary>
        void InitMissionHeroList() {
			RenriVo.Base.RenriVoUtility.DeleteChildObject(heroCircularGrid.gameObject, true);
            DestroyHeroModel();

			List<Hero.HeroObject> myHeroList = _myPlayerData.heroData.GetHerosOrderByGradeAndLevel();
			int heroTempleIndex = 0;

			List<string> selectedHeroList = _myPlayerData.battleData.missionSelectedHeroList;
			List<Hero.HeroObject> sunHeroObjectList = new List<Hero.HeroObject>();
			for (int i = 0; i < selectedHeroList.Count; i++) {
				string heroId = selectedHeroList [i];
				Hero.HeroObject heroObject = _myPlayerData.heroData.GetHeroObjectByHeroID (heroId);
				if (heroObject != null && heroObject.state != Hero.HeroState.HERO_SHIP && heroObject.state != Hero.HeroState.EXPIRED_HERO) {
					sunHeroObjectList.Add (heroObject);
				}
			}
			if (sunHeroObjectList.Count == 0) 
			{
				sunHeroObjectList = _myPlayerData.heroData.GetHeroObjectListInTemple();
			}

			for (int i = 0; i < battleWindowHeroComponents.Length; i++) 
			{
                bool isTemple = (i <= _heroTempleCount - 1) ? false : true;
                battleWindowHeroComponents[i].Init(null, isTemple);
			}
			heroTempleIndex = _heroTempleCount;
			if (sunHeroObjectList.Count > 0) 
			{
				for (int i = sunHeroObjectList.Count - 1; i >= 0; i--) 
				{
					if (sunHeroObjectList[i] != null) 
					{
						myHeroList.Remove (sunHeroObjectList [i]);
						myHeroList.Insert (0, sunHeroObjectList [i]);
					}
				}
			}

            _missionHeroList.Clear();

            BattleHeroInfo hero = null;
			for (int i = 0; i < myHeroList.Count; i++) {
                hero = new BattleHeroInfo();
                hero.heroObject = myHeroList[i];
                _missionHeroList.Add(hero);
			}

            for (int i = 0; i < _missionHeroList.Count; i++) {
                // Unlike the other two modes, every entry below _heroTempleCount is placed in its
                // slot, whatever its state.
                if (i < heroTempleIndex) {
                    battleWindowHeroComponents[i].ChangeHero(_missionHeroList[i].heroObject);
                    _missionHeroList[i].isChecked = true;
                }
                else {
                    _missionHeroList[i].isChecked = false;
                }
            }
            int iCnt = Mathf.Min(_missionHeroList.Count, heroCircularGrid.GetMaxObjectCountIndPanel());
			for (int i = 0; i < iCnt; i++) {
                CreateHeroComponent(i, _missionHeroList[i]);
			}

			heroCircularGrid.onItemChangeHandler = OnMissionHeroChangeHandler;
			heroCircularGrid.ArrangeChildObjects(0, true);
		}

        /// <summary>
        /// Grid recycling handler for the mission list. It returns false when the index is past the
        /// end of the list.
        /// </summary>
        public bool OnMissionHeroChangeHandler(GameObject obj, int index) {
			if (index < _missionHeroList.Count) {
				var uicomp = obj.GetComponent<HeroListButtonMsgHandler>();
				uicomp.Init(this, _missionHeroList[index]);
				uicomp.name = index.ToString("D3");
                return true;
			}
            return false;
        }

        /// <summary>
        /// Validates the slots before an attack or mission starts. It refuses when any filled slot
        /// holds an expired hero or a sleeping hero (non-zero sleepStartTime), or when there are
        /// neither troops nor heroes. On success it publishes the hero ids as the attack hero list
        /// and sends the mode's action log.
        /// </summary>
        bool CheckSelectedHero() {
            List<string> heroList = new List<string>();
            for (int i = 0; i < battleWindowHeroComponents.Length; i++) {
                if (battleWindowHeroComponents[i].heroObject != null) {
                    if (battleWindowHeroComponents[i].isExpiredHero) {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DeployHero), 5f);
                        return false;
                    }

                    if (battleWindowHeroComponents[i].heroObject.sleepStartTime != 0) {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_heroSleeping), 5f);
                        return false;
                    }

                    heroList.Add(battleWindowHeroComponents[i].heroObject.id);
                }
            }
            // A battle needs either troop housing space in use or at least one hero. For example,
            // 0 housing with no heroes is refused, while 0 housing with one hero passes.
            if (_myPlayerData.troopData.totalTroopObjectHousingSpace == 0 && heroList.Count == 0) {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_TroopCountHeroCountError), 5f);
                return false;
            }

            Main.instance.myPlayerDataManager.attackHeroList = heroList;

            switch (_attackMode) {
                case 0:
                    Manager.NetworkManager.instance.RequestActionLogMultiSearchSelectedHero(heroList);
                    break;
                case 1:
                    Manager.NetworkManager.instance.RequestActionLogWinningStreakSelectedHero(heroList);
                    break;
                case 2:
                    Manager.NetworkManager.instance.RequestActionLogMissionSelectedHero(heroList);
                    break;
                default :
                    break;
            }
            return true;
        }
            
        /// <summary>
        /// Empties only the usable slots (indices below _heroTempleCount) by setting their hero to
        /// null. Close handles models in every slot.
        /// </summary>
        void DestroyHeroModel() {
            for (int i = 0; i < _heroTempleCount; i++) {
                if (battleWindowHeroComponents[i] != null) {
                    battleWindowHeroComponents[i].ChangeHero(null);
                }
            }
        }

        /// <summary>
        /// Creates one visible hero grid item bound to battleHeroInfo. The item's name is the
        /// three-digit index, matching the names the change handlers assign when items are
        /// recycled.
        /// </summary>
        void CreateHeroComponent(int index, BattleHeroInfo battleHeroInfo) {
            GameObject battleHeroComponent = (GameObject)Instantiate(heroGridContentPrefab);

            HeroListButtonMsgHandler heroListComp = battleHeroComponent.AddComponent<HeroListButtonMsgHandler>();
            heroListComp.Init(this, battleHeroInfo);

            battleHeroComponent.transform.parent = heroCircularGrid.transform;
            battleHeroComponent.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            battleHeroComponent.transform.localPosition = Vector3.zero;
            battleHeroComponent.name = index.ToString("D3");
        }

        #region Callback.
        [SkipRename]
		void OnClickCloseButton()
		{
			// The current slots are saved under the current mode before the window is popped, so
			// the selection is restored the next time the window opens.
			SaveSelectedHeroList();

			WindowManager.instance.PopWindow(null);
		}
        [SkipRename]
        void OnClickMissionButton()
        {
            // The help panel is collapsed before validation, so it closes even when
            // CheckSelectedHero refuses.
            Animator anim = battleHelpGo.GetComponent<Animator>();
            if(anim != null)
            {
                anim.Play("off",0,1.0f);  
                _isBattleHelpOn = false;
            }

            if (CheckSelectedHero() == false) {
                return;
            }

            // The mission window is only pushed from StartMission, after the guild info request
            // calls back.
            Main.instance.guildDataManager.GetGuildInfo(StartMission);
        }

        [SkipRename]
        void OnClickBattleHelpButton()
        {
            Animator anim = battleHelpGo.GetComponent<Animator>();
            if(anim != null)
            {
                // Fires the trigger opposite to the tracked state, then flips the flag. Nothing
                // changes when there is no Animator.
                if(_isBattleHelpOn)
                    anim.SetTrigger("off");
                else
                    anim.SetTrigger("on");

                _isBattleHelpOn = !_isBattleHelpOn;
            }
        }

        void StartMission() {
            MissionWindow.InitArguments initArgs = new MissionWindow.InitArguments();
            initArgs.windowType = MissionWindow.WindowType.PROCESS;
            WindowManager.instance.PushWindow<MissionWindow>(initArgs, true);
        }

        void ClosePopup(object arg) {
            PopupManager.instance.Dequeue();
        }

        [SkipRename]
		void OnClickAttackButton()
		{
            // The help panel is collapsed before validation, so it closes even when
            // CheckSelectedHero refuses.
            Animator anim = battleHelpGo.GetComponent<Animator>();
            if(anim != null)
            {
                anim.Play("off",0,1.0f);  
                _isBattleHelpOn = false;
            }

            if (CheckSelectedHero() == false) {
                return;
            }

            // Every attack started from this window clears the revenge flag before the
            // mode-specific handling.
            Main.instance.myPlayerDataManager.revengeAttack = false;

            switch (_attackMode) {
                case 0:
                    Main.instance.myPlayerDataManager.isMultiSearchAttack = true;

                    Main.instance.buildController.DidOnClickAttackButton();
                    break;
                case 1:
                    Main.instance.myPlayerDataManager.isMultiSearchAttack = false;

                    winningStreakBestCountNumber.number = _winningStreakInfo.record;

                    switch (_winningStreakInfo.status) {
                        case WinningStreakBattleInfoType.READY:
                            // In READY the streak can only start once nextTime has passed. The
                            // attack then runs only after the player confirms in the popup, and
                            // cancel just dismisses it. Before nextTime, only a warning message is
                            // shown.
                            long requiredTime =  JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.nextTime);
                            if(requiredTime <= 0){

                                SystemTwoButtonPopup.InitArguments args = new SystemTwoButtonPopup.InitArguments();
                                args.resourceType = BasePopup.ResourceType.NONE;
                                args.titleText = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakChallenge);
                                args.descText = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakChallengeAsk);
                                args.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                                args.firstButtonClickHandler = (arg) => { 
                                    PopupManager.instance.Dequeue();
                                    Main.instance.buildController.DidOnClickAttackButton();
                                };
                                args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                                args.secondButtonClickHandler = (arg) => { 
                                    PopupManager.instance.Dequeue();
                                };
                                PopupManager.instance.Enqueue<SystemTwoButtonPopup>(args, BasePopup.PopupType.SYSTEM);                                
                            }else{

                                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakChallengeWarning), 5f);
                            }
                            break;
                        case WinningStreakBattleInfoType.START:
                            // While the streak has not expired the attack starts directly. After
                            // expiry, and in END, the end window is pushed instead of attacking.
                            if (JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.expiredTime) > 0) {
                                Main.instance.buildController.DidOnClickAttackButton();
                                break;
                            }
                            WindowManager.instance.PushWindow<WinningStreakEndWindow>(null, true);
                            break;
                        case WinningStreakBattleInfoType.END:
                            WindowManager.instance.PushWindow<WinningStreakEndWindow>(null, true);
                            break;
                    }

                    break;
                // The mission mode starts nothing here. Missions are launched through
                // OnClickMissionButton.
                case 2:
                    break;
            }
        }

        [SkipRename]
        void OnClickWinningStreakReward() {
            WindowManager.instance.PushWindow<WinningStreakWindow>(null, true);
        }
        #endregion Callback.

        #region UIDraggablePanel Callback.

        [SkipRename]
        public void OnClickMultiSearchButton()
        {
            // Saves the slots under the old mode, then always rebuilds this mode's hero list, even
            // when the tab is already showing. The mode, the stored preference and the event
            // banner change only when the tab was inactive.
            SaveSelectedHeroList();
            InitMultiSearchHeroList();

            if (HermesTabGo.activeSelf)
                return;

            HermesTabGo.SetActive(true);
            WinningStreakTabGo.SetActive(false);
            MissionTabGo.SetActive(false);

            PlayerPrefs.SetInt("AttackMode", 0);
            _attackMode = 0;
            SetEvent();
        }

        [SkipRename]
        public void OnClickTabWinningStreakButton() {
            // Same order as the multi-search handler: save under the old mode, rebuild, then
            // switch the tab only when it was not already active.
            SaveSelectedHeroList();
            InitWinningStreakHeroList();

            if (WinningStreakTabGo.activeSelf)
                return;

            HermesTabGo.SetActive(false);
            WinningStreakTabGo.SetActive(true);
            MissionTabGo.SetActive(false);
            
            PlayerPrefs.SetInt("AttackMode", 1);
            _attackMode = 1;
            SetEvent();
        }

        [SkipRename]
        public void OnClickTabMissionButton() {
            SaveSelectedHeroList();
            InitMissionHeroList();

            if (MissionTabGo.activeSelf)
                return;

            // The event banner is hidden directly instead of through SetEvent, since the mission
            // mode advertises no event.
            eventGo.SetActive(false);

            HermesTabGo.SetActive(false);
            WinningStreakTabGo.SetActive(false);
            MissionTabGo.SetActive(true);
            PlayerPrefs.SetInt("AttackMode", 2);
            _attackMode = 2;
        }

        #endregion UIDraggablePanel Callback.

        /// <summary>
        /// Places a newly checked hero into the first empty usable slot, or removes an unchecked
        /// hero from every usable slot. It returns true when the hero was placed or removed, and
        /// false when the hero is expired or every usable slot is already filled.
        /// </summary>
        public override bool ChangeBattleHero(Hero.HeroObject heroObject, bool isChecked) {
            bool rtn = false;

            if (isChecked) {
                // An expired hero returns false before it takes a slot.
                if (heroObject.state == Hero.HeroState.EXPIRED_HERO) {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5f);
                    return false;
                }

                // rtn keeps the emptiness of the last slot checked. It is false when all usable
                // slots are full, and also when _heroTempleCount is 0 so the loop never runs.
                for (int i = 0; i < _heroTempleCount ; i++) {
                    if (battleWindowHeroComponents[i] != null) {
                        rtn = battleWindowHeroComponents[i].isEmptyHeroObject;
                        if (rtn) {
                            battleWindowHeroComponents[i].ChangeHero(heroObject);
                            break;
                        }
                    }
                }
            }
            else {
                // Each usable slot is asked to drop its model for this hero, so the result is true
                // whether or not any slot held it.
                for (int i = 0; i < _heroTempleCount; i++) {
                    if (battleWindowHeroComponents[i] != null) {
                        battleWindowHeroComponents[i].DestroyHeroModel(heroObject);
                    }
                }

                rtn = true;
            }

            return rtn;
        }
    }
}
