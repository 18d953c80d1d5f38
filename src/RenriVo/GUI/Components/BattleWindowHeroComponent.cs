/*
 * Shows one hero slot in a battle window: the hero's UI model and name, a panel for ending sleep
 * early with its countdown and gem cost, a countdown for a term-limited hero, and up to four
 * equipment thumbnails. Init sets the slot up with a lock flag, and ChangeHero swaps the hero only
 * when the slot is unlocked. Both then run SetHeroModel, SetTermHero and SetEquipments in that
 * order. Update polls every frame: it refreshes the sleep labels when the timer value changes,
 * rebuilds the model once sleep has ended, and marks the hero expired when its term runs out.
 * Button handlers open the placement window or spend gems to end sleep.
 */
using Player.Hero;
using UnityEngine;
using System.Linq;
using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Bg;
using RenriVo.GUI.BaseSystem;
using Beebyte.Obfuscator;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.Components{
    public class BattleWindowHeroComponent : MonoBehaviour {
        /// <summary>
        /// Shown while the hero sleeps. SetHeroModel sets it from sleepStartTime, and its active
        /// state gates the sleep countdown in Update.
        /// </summary>
        public GameObject finishSleepGo;
        
        public UILabel remainedTimeLabel;
        public UILabel finishCostLabel;

        public GameObject heroModel;
        public GameObject heroNameGo;
        public UILabel heroNameLabel;

        public HeroTempleInfo heroTempleInfo;

        public GameObject particleCompleteSleep;

        public UILabel termHeroRemainingTimeLabel;

        // equipment
        public GameObject[] equipList;
        public UITexture[] equipUITextureList;
        public UISprite[] equipBackgroundList;
        public UILabel[] equipItemLevelList;

        /// <summary>
        /// Set to true by Update or SetTermHero when the term has passed or the stored hero is
        /// expired. Only Init resets it, so it stays set across ChangeHero.
        /// </summary>
        public bool isExpiredHero = false;

        /// <summary>
        /// Temple of the current hero, handed to the placement window. It is null when the slot has
        /// no hero.
        /// </summary>
        private BgObject _heroTemple { get; set; }
        HeroObject _heroObject = null;

        public 	HeroObject heroObject {
            get{
                return _heroObject;
            }
            
            set {
                _heroObject = value;
            }
        }

        /// <summary>
        /// Remaining sleep time as last shown. The labels are rewritten only when it changes, and
        /// the gem price charged in OnClickFinishSleepButton is computed from it, so the charge
        /// matches the displayed cost.
        /// </summary>
        private long _lastRemainingTime = 0L;
        private long _lastTermHeroRemainingTime = 0L;
        /// <summary>
        /// When true, ChangeHero does nothing and isEmptyHeroObject reports false.
        /// </summary>
        private bool _isLocked;
        
        void Update() {
            if(_heroObject == null) return;

            // The sleep branch runs only while the panel is visible. Once sleepStartTime drops to
            // 0, SetHeroModel rebuilds the model and hides the panel, because the panel follows
            // sleepStartTime, so the rebuild happens once.
            if(finishSleepGo.activeSelf) {
                if(_heroObject.sleepStartTime != 0) {
                    long remainingTime = TimerManager.instance.GetRemainingTime( _heroObject.GetSleepTimerID() );
                    // If the timer returns 120 on two frames in a row, the second frame skips the
                    // label and cost update.
                    if(remainingTime != _lastRemainingTime) {
                        _lastRemainingTime = remainingTime;
                        remainedTimeLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
                        finishCostLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainingTime).ToString();
                    }
                } else {
                    SetHeroModel();
                    SetTermHero();
                }
            }

            if(termHeroRemainingTimeLabel.gameObject.activeSelf) {
                // Recomputed every frame while the term label is visible. A negative result means
                // the term end has already passed.
                _lastTermHeroRemainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_heroObject.term_end_ts);
                // When the time is negative, the label stays visible showing zero and the hero is
                // flagged expired instead of showing a negative time.
                if(_lastTermHeroRemainingTime >= 0) {
                    termHeroRemainingTimeLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(System.Math.Max(0L, _lastTermHeroRemainingTime));
                } else {
                    termHeroRemainingTimeLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(0L);
                    isExpiredHero = true;
                }
            }
        }

        /// <summary>
        /// Called with no arguments, this gives a locked, empty slot. The lock flag is also passed
        /// to heroTempleInfo.
        /// </summary>
        public void Init(HeroObject heroObject = null, bool isLocked = true) {
            _isLocked = isLocked;

            _heroObject = heroObject;
            _heroTemple = heroObject != null ? heroObject.currentBgHeroTemple : null;

            heroTempleInfo.Init(isLocked);

            // Cleared here because SetTermHero and Update only ever set it to true.
            isExpiredHero = false;

            finishSleepGo.SetActive(false);
            
            particleCompleteSleep.SetActive(false);
            
            if(heroNameGo != null) {
                heroNameGo.SetActive(false);
            }

            // SetHeroModel runs before SetTermHero, so the term label hidden by DestroyHeroModel
            // inside SetHeroModel is shown again.
            SetHeroModel();
            
            SetTermHero();

            SetEquipments();
        }

        /// <summary>
        /// Hides the label first, then looks the hero up again by id in the player's hero data, so
        /// the expired state and the term type come from the stored copy. The lookup result is used
        /// without a null check, so the id must exist there.
        /// </summary>
        void SetTermHero() {
            termHeroRemainingTimeLabel.gameObject.SetActive(false);
            if(_heroObject != null) {
                HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id);

                // 만료된 영웅 체크
                if(heroObject.state == HeroState.EXPIRED_HERO) {
                    isExpiredHero = true;
                } else {
                    termHeroRemainingTimeLabel.gameObject.SetActive(heroObject.isTermHeroType);
                
                    if(termHeroRemainingTimeLabel.gameObject.activeSelf) {
                        termHeroRemainingTimeLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(System.Math.Max(0L, AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(heroObject.term_end_ts)));
                    }
                }
            }
        }

        /// <summary>
        /// Ignored when the slot is locked. Passing null empties the slot: the model is cleared and
        /// the equipment is hidden.
        /// </summary>
        public void ChangeHero(HeroObject heroObject) {
            if(_isLocked) return;

            _heroObject = heroObject;
            _heroTemple = heroObject != null ? heroObject.currentBgHeroTemple : null;

            SetHeroModel();

            SetTermHero();

            SetEquipments();
        }

        /// <summary>
        /// True only for an unlocked slot with no hero.
        /// </summary>
        public bool isEmptyHeroObject {
            get {
                if(_heroObject == null && _isLocked == false) return true;
                return false;
            }
        }

        /// <summary>
        /// Always clears the old model first. An expired hero returns right after the clear, so the
        /// slot stays blank and finishSleepGo keeps its previous state.
        /// </summary>
        void SetHeroModel() {
            DestroyHeroModel();
            
            if(_heroObject != null) {
                if(_heroObject.state == HeroState.EXPIRED_HERO) { return; }

                HeroObject heroObjectOnUIContainer =  Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel, _heroObject.heroProductTable, _heroObject.id);
                if(heroObjectOnUIContainer != null) {
                    heroObjectOnUIContainer.InitTranscendEffect(true);
                }

                if(heroNameGo != null) {
                    heroNameGo.SetActive(true);
                    heroNameLabel.text = _heroObject.heroName;
                }

                // A nonzero sleepStartTime means the hero is still sleeping, which shows the
                // finish panel.
                finishSleepGo.SetActive(_heroObject.sleepStartTime != 0);
            }
        }

        /// <summary>
        /// Removes every child of heroModel, going from the last index down to the first. It also
        /// hides the name and the term label, but only when heroModel is assigned.
        /// </summary>
        public void DestroyHeroModel() {
            if(heroModel != null) {
                Transform tr = heroModel.transform;
                
                for(int i = tr.childCount-1; i >= 0 ; --i) {
                    Destroy(tr.GetChild(i).gameObject);
                }

                if(heroNameGo != null) {
                    heroNameGo.SetActive(false);
                }

                if(termHeroRemainingTimeLabel != null) {
                    termHeroRemainingTimeLabel.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears the slot only when the given hero has the same id as the one shown, and the
        /// argument must be non-null. Setting _heroObject to null makes Update stop. _heroTemple is
        /// left as it was.
        /// </summary>
        public void DestroyHeroModel(HeroObject heroObject) {
            if(_heroObject != null && _heroObject.id == heroObject.id) {
                finishSleepGo.SetActive(false);
                DestroyHeroModel();

                for(int i = 0; i < equipList.Length; i++) {
                    equipList[i].SetActive(false);
                }

                _heroObject = null;
            }
        }

        #region UI Event

        // 영웅 배치 버튼 클릭
        [SkipRename]
        void OnClickPlaceHeroButton() {
            PlaceHeroWindow.InitArguments arguments = new PlaceHeroWindow.InitArguments();

            // Null when the slot is empty, so the window then opens with no temple selected.
            arguments.selectedBgObject = _heroTemple;

            WindowManager.instance.PushWindow<PlaceHeroWindow>(arguments);
        }

        // 휴식 즉시 완료(보석으로 끝내기) 버튼 클릭
        [SkipRename]
        void OnClickFinishSleepButton() {
            // Priced from the last displayed time rather than a fresh timer read.
            int usingGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_lastRemainingTime);

            bool haveEnoughGemCount = Main.instance.myPlayerDataManager.playerData.basicData.gem >= usingGem;

            if(haveEnoughGemCount) {
                // Gems are deducted locally before the sleep is finished, logged to the server
                // with the stored hero copy, and tracked.
                Main.instance.myPlayerDataManager.playerData.basicData.UseGem(usingGem);

                _heroObject.FinishSleepNow();
                HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id);
                NetworkManager.instance.RequestActionLogHero(heroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);

                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW, usingGem);

                finishSleepGo.SetActive(false);

                particleCompleteSleep.SetActive(true);

                // Sleep has now ended, so the rebuild leaves finishSleepGo hidden.
                SetHeroModel();
            }
            else {
                PopupHelper.instance.NeedGemPopup();
            }
        }
        [SkipRename]
        void InActiveParticleCompleteSleep() {
            particleCompleteSleep.SetActive(false);
        }

		#endregion
        #region Heroes Equipment
        /// <summary>
        /// Reads the hero type's four equipment lists, and list N drives UI slot N-1. The first
        /// entry of each list gives that slot's type, and an empty list hides the slot's icon,
        /// background and level. Each UI array needs at least four entries.
        /// </summary>
        private void SetEquipments() {
            if(_heroObject != null) {
                for(int i = 0; i < equipList.Length; i++) {
                    equipList[i].SetActive(true);
                }

                HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[_heroObject.heroProductTable.heroType];
                HeroEquipSlotType equipSlotType;

                if(heroTypeInfoTable.heroEquipmentList1.Count > 0) {
                    equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(equipSlotType, _heroObject, equipUITextureList[0], equipBackgroundList[0], equipItemLevelList[0]);
                } else {
                    equipUITextureList[0].gameObject.SetActive(false);
                    equipBackgroundList[0].gameObject.SetActive(false);
                    equipItemLevelList[0].gameObject.SetActive(false);
                }

                if(heroTypeInfoTable.heroEquipmentList2.Count > 0) {
                    equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(equipSlotType, _heroObject, equipUITextureList[1], equipBackgroundList[1], equipItemLevelList[1]);
                } else {
                    equipUITextureList[1].gameObject.SetActive(false);
                    equipBackgroundList[1].gameObject.SetActive(false);
                    equipItemLevelList[1].gameObject.SetActive(false);
                }

                if(heroTypeInfoTable.heroEquipmentList3.Count > 0) {
                    equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(equipSlotType, _heroObject, equipUITextureList[2], equipBackgroundList[2], equipItemLevelList[2]);
                } else {
                    equipUITextureList[2].gameObject.SetActive(false);
                    equipBackgroundList[2].gameObject.SetActive(false);
                    equipItemLevelList[2].gameObject.SetActive(false);
                }

                if(heroTypeInfoTable.heroEquipmentList4.Count > 0) {
                    equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(equipSlotType, _heroObject, equipUITextureList[3], equipBackgroundList[3], equipItemLevelList[3]);
                } else {
                    equipUITextureList[3].gameObject.SetActive(false);
                    equipBackgroundList[3].gameObject.SetActive(false);
                    equipItemLevelList[3].gameObject.SetActive(false);
                }
                
            } else {
                for(int i = 0; i < equipList.Length; i++) {
                    equipList[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// The level label starts hidden and is shown only for an upgrade level above 0; for
        /// example, level 3 shows "+3". The lookup uses _heroObject's slot map.
        /// </summary>
        private void SetEquippedThumbnail(HeroEquipSlotType equipSlotType, HeroObject heroObject, UITexture equipmentIcon, UISprite background, UILabel levelLabel) {
            levelLabel.gameObject.SetActive(false);
            equipmentIcon.gameObject.SetActive(true);
            background.gameObject.SetActive(true);

            if(_heroObject.slotEquipmentList.ContainsKey(equipSlotType)) {
                HeroEquipmentObject equipmentObject = _heroObject.slotEquipmentList[equipSlotType];
                // If the key exists but its value is null, the icon and background keep whatever
                // they showed before.
                if(equipmentObject != null) {
                    equipmentIcon.mainTexture = equipmentObject.heroEquipmentProductTable.thumbnail;
                    background.spriteName = equipmentObject.heroEquipmentProductTable.equipmentBgName;

                    if(equipmentObject.upgradeLevel > 0) {
                        levelLabel.gameObject.SetActive(true);
                        levelLabel.text = "+" + equipmentObject.upgradeLevel.ToString();
                    }
                }
            } else {
                // For an empty slot, a placeholder icon is loaded from a path ending in the
                // lowercased slot type name, with a generic background sprite.
                equipmentIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_"+ equipSlotType.ToString().ToLower());
                background.spriteName = "CommonButton_BigBase_BigStroke2";
            }
        }
        #endregion
    }
}
