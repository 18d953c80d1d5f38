/*
 * Prepares and launches a hades mission attack. Init takes the mission id and fills two lists. The
 * first holds troop icons for each undeployed troop type plus one guild donation entry. The second
 * is a hero list that puts the mission's saved heroes, or the temple heroes as a fallback, first
 * and seats the leading ones into the slot components, one per hero temple. The attack path copies
 * the seated heroes into the player's attack list, then runs a partial read of basicData and a
 * mission data read; the results are merged with locally serialized player data and handed to the
 * build controller to enter HADES_MISSION mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Hero;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class HadesMissionBattleWindow : BattleReadyWindow
    {
        public UIGrid armyShipTroopsGrid;
        public GameObject troopGridContentPrefab;

        public UILabel troopCountLabel;
        public UILabel troopCountLabelInDonation;
        public UILabel troopHousingSpaceInDonation;

        public UICircularGrid heroCircularGrid;
        public GameObject heroGridContentPrefab;

        public GameObject troopCountLabelSetNormalGo;
        public GameObject troopCountLabelSetDonationGo;
        
        private Dictionary<TroopType, GameObject> _armyShipTroopObject = new Dictionary<TroopType, GameObject>();
        private List<SelectTroopListButtonMsgHandler> _bottomTroopMsgComponentList = new List<SelectTroopListButtonMsgHandler>();

        private PlayerData _myPlayerData;
        private List<BattleHeroInfo> _hadesMissionBattleHeroList = new List<BattleHeroInfo>();

        public BattleWindowHeroComponent[] battleWindowComponents;

        private Dictionary<string, object> _partialPlayerData; //지옥 미션 시 사용하는 로컬 플레이어 데이터
        /// <summary>
        /// Number of usable hero slots; slot components at or past this index are locked, and hero
        /// placement and removal only look at indices below it.
        /// </summary>
        private int _heroTempleCount;
        private string _missionId; //지옥의 미션 아이디

        public override void Init(object windowInitArg)
        {
            // A null argument leaves the window untouched, without even the base initialisation.
            if (windowInitArg == null)
            {
                return;
            }

            base.Init(windowInitArg);

            // The argument is taken as the mission id, which is sent as MISSION_ID when the
            // mission starts; a non-string argument leaves it null.
            _missionId = windowInitArg as string;
            _myPlayerData = Main.instance.myPlayerDataManager.playerData;

            _armyShipTroopObject.Clear();
            _bottomTroopMsgComponentList.Clear();

            InitTroopList(); //트루프 리스트
            InitHeroList(); //영웅 리스트
        }

        public override void Close()
        {
            base.Close();
        }

        #region Button Click Event
        [Beebyte.Obfuscator.SkipRename]
        void OnClickCloseButton()
        {
            DestroyHeroModel();
            SpecialMissionWindow specialMissionWindow = WindowManager.instance.GetWindow<SpecialMissionWindow>();
            object args = WindowManager.instance.GetWindowContainerArgument(specialMissionWindow);

            if(args != null)
            {
                SpecialMissionWindow.InitArguments initArg = args as SpecialMissionWindow.InitArguments;
                // The argument stored for the SpecialMissionWindow is updated with
                // isHadesAttackBattleWindow set and written back before this window is popped.
                initArg.isHadesAttackBattleWindow = true;
                WindowManager.instance.SetWindowContainerArgument(specialMissionWindow, initArg);
            }

            WindowManager.instance.PopWindow();
        }

        void DidOnClickCloseButton(object arg)
        {
            DestroyHeroModel();
            WindowManager.instance.PopWindow();
        }
        #endregion

        #region Troop 관련

        //트루프 리스트 초기화
        private void InitTroopList()
        {
            // Icons from a previous Init are removed before rebuilding.
            RenriVoUtility.DeleteChildObject(armyShipTroopsGrid.gameObject);

            foreach (KeyValuePair<TroopType, int> dic in _myPlayerData.troopData.undeployedTroopTypeCounts)
            {
                // Troop types at or past TROJANHORSE are skipped, and types with a zero count get no
                // icon.
                if (dic.Key >= TroopType.TROJANHORSE || dic.Value == 0) //트로이목마부터는 스킬류라서 컷!
                {
                    continue;
                }

                TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(dic.Key);

                GameObject troopItemContent = Instantiate(troopGridContentPrefab);
                TroopComponent troopComponent = troopItemContent.GetComponent<TroopComponent>();
                troopComponent.Init(dic.Value, _myPlayerData.troopData.troopLevels[dic.Key]); //퍼센트 제거
                troopComponent.troopImage.spriteName = troopProductTable.iconName;
                // The name starts with the sorting order padded to two digits, so names compare as
                // strings in numeric order. For example, order 3 gives "03_" followed by the troop
                // type. The donation entry below uses "99_", which sorts after any two-digit
                // order.
                troopComponent.gameObject.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType; ;
                troopComponent.transform.parent = armyShipTroopsGrid.transform;
                troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                troopComponent.transform.localPosition = Vector3.zero;
            }

            //지원군
            if (_myPlayerData.basicData.guildUid > 0)
            {
                int donationCount = _myPlayerData.troopData.totalTroopObjectCountInDonation;

                bool donationEnable = donationCount > 0;

                // Only one of the two count label sets is shown: the donation set when any donated
                // troops exist, the normal set otherwise.
                troopCountLabelSetNormalGo.SetActive(!donationEnable);
                troopCountLabelSetDonationGo.SetActive(donationEnable);

                if (donationEnable)
                {
                    GameObject troopItemContent = Instantiate(troopGridContentPrefab);
                    TroopComponent troopComponent = troopItemContent.GetComponent<TroopComponent>();
                    // The donation entry uses a count of 1 and the guild hall level in place of a
                    // troop level.
                    troopComponent.Init(1, _myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
                    troopComponent.gameObject.name = "99_DONATION";
                    troopComponent.troopImage.spriteName = "HudBgMenuIcon_Guild";
                    troopComponent.troopImage.transform.localScale = new Vector3(95f, 117f, 1f);
                    troopComponent.transform.parent = armyShipTroopsGrid.transform;
                    troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                    troopComponent.transform.localPosition = Vector3.zero;
                    // Shows the donated housing space as a bonus; for example, 25 gives "+25".
                    troopHousingSpaceInDonation.text = string.Format("+{0}", _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation);
                }
            }

            armyShipTroopsGrid.repositionNow = true;
            // Resets the parent drag panel's scroll position to its start after the icons change.
            armyShipTroopsGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
            int countAllTroopObjectsInTrojanHorse = _myPlayerData.troopData.GetCountAllTroopObjectsInTrojanHorse();

            // Housing space excludes troops inside the trojan horse. Example: 180 used, 20 in the
            // horse and capacity 200 give "160/200". The same text goes to both label sets since
            // only one is visible.
            string troopCountText = string.Format("{0}/{1}",
                (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace - countAllTroopObjectsInTrojanHorse),
                RenriVo.Controller.Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);

            troopCountLabel.text = troopCountText;
            troopCountLabelInDonation.text = troopCountText;
        }
        #endregion

        #region Hero 관련
        //영웅 리스트 초기화
        private void InitHeroList()
        {
            // The slot count comes from the number of hero temples and must not exceed
            // battleWindowComponents.Length, since slots are indexed by it below. It is set before
            // DestroyHeroModel so that call clears every current slot.
            _heroTempleCount = _myPlayerData.bgData.cachedBgHeroTemple.Count;

            RenriVoUtility.DeleteChildObject(heroCircularGrid.gameObject);

            DestroyHeroModel(); //리스트 재생성하기전에 모델들을 삭제

            List<HeroObject> allHeroObjectList = _myPlayerData.heroData.GetHerosOrderByGradeAndLevel();
            int heroCount = 0;

            List<string> hadesMissionBattleHeroIds = _myPlayerData.battleData.missionSelectedHeroList;
            List<HeroObject> hadesMissionBattleHeroList = new List<HeroObject>();
            for (int i = 0; i < hadesMissionBattleHeroIds.Count; i++)
            {
                string heroId = hadesMissionBattleHeroIds[i];
                HeroObject heroObject = _myPlayerData.heroData.GetHeroObjectByHeroID(heroId);
                // Saved mission heroes that no longer exist, are on the hero ship, or have expired
                // are dropped.
                if (heroObject != null && heroObject.state != HeroState.HERO_SHIP && heroObject.state != HeroState.EXPIRED_HERO)
                {
                    hadesMissionBattleHeroList.Add(heroObject);
                }
            }

            if (hadesMissionBattleHeroList.Count == 0)
            {
                // If none of the saved heroes qualify, the heroes in the temples take their place.
                hadesMissionBattleHeroList = _myPlayerData.heroData.GetHeroObjectListInTemple();
            }

            for (int i = 0; i < battleWindowComponents.Length; i++)
            {
                // Slots at or past the temple count are locked; for example, 3 temples and 5 slots
                // lock slots 3 and 4. Every slot starts empty here.
                bool isLock = (i > (_heroTempleCount - 1)) ? true : false;
                battleWindowComponents[i].Init(null, isLock);
            }

            heroCount = _heroTempleCount;

            // 전투에 참여할 영웅이 있는 경우 해당 영웅 정보를 정렬해준다.
            if (hadesMissionBattleHeroList.Count > 0)
            {
                // Walking backwards and inserting each hero at the front keeps their order: for
                // [A, B], B goes in first and then A, giving A, B and then the rest. Removing
                // first avoids listing a hero twice.
                for (int i = hadesMissionBattleHeroList.Count - 1; i >= 0; i--)
                {
                    if (hadesMissionBattleHeroList[i] != null)
                    {
                        allHeroObjectList.Remove(hadesMissionBattleHeroList[i]);
                        allHeroObjectList.Insert(0, hadesMissionBattleHeroList[i]);
                    }
                }
            }

            _hadesMissionBattleHeroList.Clear();
            BattleHeroInfo battleHeroInfo = null;

            for(int i = 0; i < allHeroObjectList.Count; i++)
            {
                battleHeroInfo = new BattleHeroInfo();
                battleHeroInfo.heroObject = allHeroObjectList[i];

                _hadesMissionBattleHeroList.Add(battleHeroInfo);
            }

            for (int i = 0; i < _hadesMissionBattleHeroList.Count; i++)
            {
                // The first heroCount heroes are seated and marked checked, and the rest are
                // listed unchecked. If there are fewer heroes, the remaining unlocked slots stay
                // empty.
                if (i < heroCount)
                {
                    battleWindowComponents[i].ChangeHero(_hadesMissionBattleHeroList[i].heroObject);
                    _hadesMissionBattleHeroList[i].isChecked = true;
                }
                else
                {
                    _hadesMissionBattleHeroList[i].isChecked = false;
                }
            }

            // The circular grid only creates as many item objects as one panel holds; later
            // entries are shown by reusing those objects through the change handler set below.
            int loopCount = Mathf.Min(_hadesMissionBattleHeroList.Count, heroCircularGrid.GetMaxObjectCountIndPanel());
            for (int i = 0; i < loopCount; i++)
            {
                CreateHeroComponent(i, _hadesMissionBattleHeroList[i]);
            }

            heroCircularGrid.onItemChangeHandler = OnHadesMissionBattleHeroChangeHandler;
            heroCircularGrid.ArrangeChildObjects(_hadesMissionBattleHeroList.Count);
        }

        public bool OnHadesMissionBattleHeroChangeHandler(GameObject obj, int index)
        {
            // Binds a reused grid item to the hero at its index and renames it to the three-digit
            // index; an index past the end returns false and the item is left unbound.
            if (index < _hadesMissionBattleHeroList.Count)
            {
                HeroListButtonMsgHandler heroMsgComponent = obj.GetComponent<HeroListButtonMsgHandler>();
                heroMsgComponent.Init(this, _hadesMissionBattleHeroList[index]);
                heroMsgComponent.name = index.ToString("D3");
                return true;
            }

            return false;
        }

        private void CreateHeroComponent(int index, BattleHeroInfo battleHeroInfo)
        {
            GameObject heroItemContent = Instantiate(heroGridContentPrefab);
            HeroListButtonMsgHandler heroMsgComponent = heroItemContent.AddComponent<HeroListButtonMsgHandler>();
            heroMsgComponent.Init(this, battleHeroInfo); //battleHeroInfo
            heroItemContent.transform.parent = heroCircularGrid.transform;
            heroItemContent.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            heroItemContent.transform.localPosition = Vector3.zero;
            // Names use three digits, so index 7 gives "007", the same form the change handler
            // uses.
            heroItemContent.gameObject.name = index.ToString("D3");
        }
        #endregion

        private bool ChangeHadesMissionHeroData(DelegateCallbackObject2 callbackFunction)
        {
            bool isError = false;

            // The shared attack list is emptied and rebuilt from the slots, so it reflects only
            // the current seating.
            _myPlayerData.heroData.attackHeroList.Clear();
            List<HeroObject> attackHeroList = _myPlayerData.heroData.attackHeroList;

            for (int i = 0; i < battleWindowComponents.Length; i++)
            {
                if (battleWindowComponents[i].heroObject != null)
                {
                    // Expired and ship heroes are skipped silently. A sleeping hero stops the
                    // collection with a message and a false result, leaving the attack list partly
                    // filled.
                    if (battleWindowComponents[i].heroObject.state == HeroState.EXPIRED_HERO || battleWindowComponents[i].heroObject.state == HeroState.HERO_SHIP)
                    {
                        continue;
                    }

                    HeroObject checkHero = battleWindowComponents[i].heroObject;
                    if (checkHero.sleepStartTime != 0)
                    {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_heroSleeping));
                        return false;
                    }

                    attackHeroList.Add(battleWindowComponents[i].heroObject);
                }
            }

            // When at least one hero was collected, the callback runs at once and the method
            // returns false; it returns true only when no hero was collected.
            if (attackHeroList.Count > 0)
            {
                isError = true;
                if (callbackFunction != null)
                {
                    callbackFunction(null);
                }
            }
            return (isError == false) ? true : false;
        }



        #region Click Event
        [Beebyte.Obfuscator.SkipRename]
        void OnClickAttackButton()
        {
            // Any slot holding an expired hero stops the attack with a message before the attack
            // list is touched.
            for (int i = 0; i < battleWindowComponents.Count(); i++)
            {
                if (battleWindowComponents[i].isExpiredHero)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DeployHero));
                    return;
                }
            }

            if (ChangeHadesMissionHeroData(PartialReadBasicData) == true) // 출정영웅 변경 후 내부에서 Partial Read 호출
            {
                // The popup's yes handler is the same partial read used as the callback above; the
                // no handler only dismisses the popup.
                RenriVo.GUI.Popup.TwoButtonPopup.InitArguments tmpInitArg = new RenriVo.GUI.Popup.TwoButtonPopup.InitArguments();
                tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleWindow_AttackButtonTitle);
                tmpInitArg.descText = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleWindow_AttackButtonDesc);
                tmpInitArg.resourceType = BasePopup.ResourceType.NONE;
                tmpInitArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarYes);
                tmpInitArg.firstButtonClickHandler = PartialReadBasicData;
                tmpInitArg.firstButtonArg = null;

                tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarNo);
                tmpInitArg.secondButtonClickHandler = CancelMoveToHadesMission;
                tmpInitArg.secondButtonArg = null;

                PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg, BasePopup.PopupType.NORMAL);
            }
        }

        void PartialReadBasicData(object arg)
        {
            List<string> partialReadKeys = new List<string>();
            // Only basicData is read fresh from the server; the other player sections are taken
            // from local data when the mission starts.
            partialReadKeys.Add("basicData");
            NetworkManager.instance.RequestPartialRead(MoveToHadesMission, partialReadKeys);
        }

        void CancelMoveToHadesMission(object arg)
        {
            PopupManager.instance.Dequeue();
        }
        #endregion

        //지옥 미션 배틀맵으로 데이터 리드
        private void MoveToHadesMission(ServerErrorType errorType, Dictionary<string, object> partialPlayerData)
        {
            if (errorType != ServerErrorType.SERVER_ERROR_NONE)
            {
                return;
            }

            // The read result is copied into a field so the next response can merge in its
            // basicData.
            _partialPlayerData = new Dictionary<string, object>(partialPlayerData);
            NetworkManager.instance.RequestHadesMissionDataRead(ResponseHadesMissionDataRead);
        }

        private void ResponseHadesMissionDataRead(ServerErrorType errorType, object data)
        {
            if (errorType != ServerErrorType.SERVER_ERROR_NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType);
                return;
            }

            if (data != null)
            {
                Dictionary<string, object> responseData = data as Dictionary<string, object>;
                Dictionary<string, object> playerServerHadesMissionData = null;
                Dictionary<string, object> enemyServerHadesMissionData = null;

                if (responseData.ContainsKey("PlayerData"))
                {
                    playerServerHadesMissionData = responseData.GetObject("PlayerData") as Dictionary<string, object>;
                    // The server's basicData in the mission response is swapped for the one from
                    // the partial read, when that read returned one.
                    playerServerHadesMissionData.Remove("basicData");
                    if (_partialPlayerData.ContainsKey("basicData"))
                    {
                        playerServerHadesMissionData.Add("basicData", _partialPlayerData["basicData"]);
                    }
                }

                if (responseData.ContainsKey("EnemyData"))
                {
                    enemyServerHadesMissionData = responseData.GetObject("EnemyData") as Dictionary<string, object>;
                }

                // Dequeues the current popup before the loading screen starts.
                PopupManager.instance.Dequeue();
                StartCoroutine(MoveToHadesMission(playerServerHadesMissionData, enemyServerHadesMissionData));
            }
        }

        private IEnumerator MoveToHadesMission(Dictionary<string, object> playerPreset, Dictionary<string, object> enemyPreset)
        {
            // The loading screen is fully activated before the player data is serialized and the
            // mode switch begins.
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

            //trojanhorse에 있는 타입을 지워준다.
            Dictionary<string, object> playerData = _myPlayerData.Serialize();
            Dictionary<string, object> troopData = (Dictionary<string, object>)playerData["troopData"];
            Dictionary<string, object> troopObjectInTrojanhorseData = (Dictionary<string, object>)troopData["TROOPOBJECTS_IN_TROJANHORSE"];

            // troopData is the same dictionary object that is added to playerPreset below, so
            // clearing its trojan horse entries also clears them in what is sent.
            troopObjectInTrojanhorseData.Clear();
            // The basicData merged from the server response wins; local basicData is used only
            // when none was merged in.
            if (!playerPreset.ContainsKey("basicData"))
            {
                playerPreset.Add("basicData", playerData["basicData"]);
            }

            // Each section is removed before it is added because Dictionary.Add throws on an
            // existing key. heroData, troopData, vipData and boostingData therefore always come
            // from local data.
            playerPreset.Remove("heroData");
            playerPreset.Add("heroData", playerData["heroData"]);
            playerPreset.Remove("troopData");
            playerPreset.Add("troopData", playerData["troopData"]);
            playerPreset.Remove("vipData");
            playerPreset.Add("vipData", playerData["vipData"]);
            playerPreset.Remove("boostingData");
            playerPreset.Add("boostingData", playerData["boostingData"]);

            Dictionary<string, object> param = new Dictionary<string, object>();

            param.Add("PLAYER_DATA", playerPreset);
            param.Add("ENEMY_DATA", enemyPreset);
            param.Add("MISSION_ID", _missionId);

            // Hands both presets and the mission id to the build controller to leave the current
            // mode for HADES_MISSION.
            RenriVo.Controller.Main.instance.buildController.Exit(Main.GameModeType.HADES_MISSION, param);
        }

        private void ClosePopup(object obj)
        {
            PopupManager.instance.Dequeue();
        }

        #region Helper

        private void DestroyHeroModel()
        {
            // Clears only the slots below the temple count; locked slots are not touched.
            for (int i = 0; i < _heroTempleCount; i++)
            {
                if (battleWindowComponents[i] != null)
                {
                    battleWindowComponents[i].ChangeHero(null);
                }
            }
        }

        public override bool ChangeBattleHero(HeroObject heroObject, bool isChecked)
        {
            bool isChanged = false;

            if (isChecked) //체크가 됐을 때만 수행
            {
                // The expiry check comes before placement, so an expired hero takes no slot.
                if (heroObject.state == Player.Hero.HeroState.EXPIRED_HERO)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero));
                    return false;
                }

                // Places the hero in the first empty unlocked slot and returns true; if every
                // unlocked slot is taken, it returns false and nothing changes.
                for (int i = 0; i < _heroTempleCount; i++)
                {
                    if (battleWindowComponents[i] != null)
                    {
                        isChanged = battleWindowComponents[i].isEmptyHeroObject;

                        if (isChanged == true)
                        {
                            battleWindowComponents[i].ChangeHero(heroObject);
                            break;
                        }
                    }

                }
            }
            else //체크가 해제 됐을때
            {
                // Unchecking asks every unlocked slot to remove that hero's model, and this branch
                // always reports success.
                for (int i = 0; i < _heroTempleCount; i++)
                {
                    if (battleWindowComponents[i] != null)
                    {
                        battleWindowComponents[i].DestroyHeroModel(heroObject);
                    }
                }

                isChanged = true;
            }

            return isChanged;
        }
        #endregion
    }

}
