/*
 * Drives one hero slot in a battle window: it shows the hero model, its equipment icons, a
 * sleep-finish panel and, for term heroes, a countdown to expiry. Init or ChangeHero sets the
 * hero; SetHeroModel rebuilds the model and the timer state, and SetEquipments fills the equipment
 * slots. Update polls timers every frame, refreshes the labels and rebuilds the model once a
 * hero's sleep has ended. Term expiry and state are read from the player's own hero record, looked
 * up by id, rather than from the object that was passed in. isExpiredHero is the shared flag that
 * the Update, Init and model code all set or clear.
 */
using System;
using UnityEngine;
using System.Linq;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

using RenriVo.GUI.Hud;
using Player.Hero;
using Player;
using RenriVo.AssistantSystem;
using RenriVo.Base;
using RenriVo.GUI.Popup;
using Player.Mission;


namespace RenriVo.GUI.Components.GuildWar
{
    public class HadesMissionBattleWindowHeroComponent : MonoBehaviour
    {
        public GameObject finishSleepGo;
        public UILabel remainedTimeLabel;
        public UILabel finishCostLabel;
        public GameObject heroModel;
        public GameObject buildTempleGo;
        public GameObject particleCompleteSleep;

        public UILabel termHeroRemainingTimeLabel;
        /// <summary>
        /// Last sleep time shown, used to skip label updates while the value is unchanged and to
        /// price the instant finish.
        /// </summary>
        long _lastRemainingTime;
        long _lastTermHeroRemainingTime;
        public UnityEngine.GameObject lockSprite;

        private Player.Hero.HeroObject _heroObject;

        public Player.Hero.HeroObject heroObject
        {
            get
            {
                return _heroObject;
            }

        }
        private bool _isLocked;

        /// <summary>
        /// True only for an unlocked slot with no hero; a locked slot never counts as empty.
        /// </summary>
        public bool isEmptyHeroObject
        {
            get
            {
                if (_heroObject == null && !_isLocked)
                    return true;
                else
                    return false;
            }
        }
        public GameObject[] equipList;
        public UITexture[] equipUITextureList;
        public GameObject[] equipBackgroundList1;

        public bool isExpiredHero;
        void Update()
        {
            // With no hero, the sleep panel is hidden and the expiry flag is cleared every frame.
            if (_heroObject == null)
            {
                if (finishSleepGo.activeSelf)
                    finishSleepGo.SetActive(false);
                isExpiredHero = false;

                return;
            }


            // The sleep countdown is only maintained while its panel is shown. The labels are
            // rewritten only when the remaining time differs from the last value, so the gem cost
            // is recomputed at most once per change.
            if (finishSleepGo.activeSelf)
            {
                if (_heroObject.sleepStartTime != 0L)
                {
                    long remainingTime = TimerManager.instance.GetRemainingTime(_heroObject.GetSleepTimerID());
                    if (remainingTime != _lastRemainingTime)
                    {
                        _lastRemainingTime = remainingTime;
                        remainedTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
                        finishCostLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainingTime).ToString();

                    }
                }
                else
                {
                    // A zero sleep start time while the panel is still up means the sleep has
                    // ended, and rebuilding the model hides the panel.
                    SetHeroModel();
                }
            }
            if (termHeroRemainingTimeLabel.gameObject.activeSelf)
            {
                // A negative remaining time means the term has passed: the label is clamped to
                // zero and the hero is flagged as expired.
                _lastTermHeroRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_heroObject.term_end_ts);
                if (_lastTermHeroRemainingTime >= 0)
                {
                    termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0, _lastTermHeroRemainingTime), false);
                }
                else
                {
                    termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(0, false);
                    isExpiredHero = true;
                }
            }



        }

        /// <summary>
        /// isLocked defaults to true, so callers must pass false for a slot that accepts heroes.
        /// For an unlocked slot, every UITexture under the temple object, including inactive ones,
        /// is shown and reset to white.
        /// </summary>
        public void Init(Player.Hero.HeroObject heroObject, bool isLocked = true)
        {
            _heroObject = heroObject;
            _isLocked = isLocked;
            lockSprite.SetActive(isLocked);

            if (!_isLocked)
            {
                UITexture[] arrTextures = buildTempleGo.GetComponentsInChildren<UITexture>(true);
                for (int i = 0; i < arrTextures.Length; ++i)
                {
                    arrTextures[i].gameObject.SetActive(true);
                    arrTextures[i].color = Color.white;
                }
            }

            isExpiredHero = false;
            finishSleepGo.SetActive(false);
            particleCompleteSleep.SetActive(false);

            termHeroRemainingTimeLabel.gameObject.SetActive(false);
            if (_heroObject != null)
            {
                // The term state comes from the player's hero record with the same id. An already
                // expired hero only sets the flag and keeps the label hidden.
                Player.Hero.HeroObject term_heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id);
                if (term_heroObject.state == HeroState.EXPIRED_HERO)
                    isExpiredHero = true;
                else
                {
                    termHeroRemainingTimeLabel.gameObject.SetActive(term_heroObject.isTermHeroType);
                    if (termHeroRemainingTimeLabel.gameObject.activeSelf)
                    {
                        long expireTime = Math.Max(0, JWWW.instance.serverTimestamp.GetRemainingTime(term_heroObject.term_end_ts));
                        termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(expireTime, false);
                    }
                }

            }

            SetHeroModel();
            SetEquipments();
        }
        /// <summary>
        /// Ignored on a locked slot, so a locked slot keeps the hero given to Init.
        /// </summary>
        public void ChangeHero(Player.Hero.HeroObject heroObject)
        {
            if (!_isLocked)
            {
                _heroObject = heroObject;
                SetHeroModel();
                SetEquipments();
            }
        }

        /// <summary>
        /// Clears the old model and the term label first, so every path through here starts from an
        /// empty slot.
        /// </summary>
        private void SetHeroModel()
        {
            DestroyHeroModel();
            termHeroRemainingTimeLabel.gameObject.SetActive(false);
            isExpiredHero = false;
            if (_heroObject != null)
            {
                Player.Hero.HeroObject term_heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id);
                // A term hero whose end timestamp is set and not later than server time is marked
                // expired in player data, and the slot drops the hero without building a model.
                // When called from Init, SetEquipments then hides the equipment because the hero
                // is null.
                if (term_heroObject.isTermHeroType && term_heroObject.term_end_ts > 0 && term_heroObject.term_end_ts <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    term_heroObject.state = HeroState.EXPIRED_HERO;
                    isExpiredHero = true;
                    _heroObject = null;
                    return;

                }

                // The UI hero is built as a child of heroModel, which is how DestroyHeroModel
                // later finds it. The transcend effect is only started if creation returned an
                // object.
                Player.Hero.HeroObject tempObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel, _heroObject.heroProductTable, _heroObject.id, false);
                if (tempObject != null)
                    tempObject.InitTranscendEffect(true);
                // The sleep panel shows exactly when the hero has a nonzero sleep start time.
                finishSleepGo.SetActive(_heroObject.sleepStartTime == 0L ? false : true);

                termHeroRemainingTimeLabel.gameObject.SetActive(term_heroObject.isTermHeroType);
                if (termHeroRemainingTimeLabel.gameObject.activeSelf)
                {
                    long expireTime = Math.Max(0, JWWW.instance.serverTimestamp.GetRemainingTime(term_heroObject.term_end_ts));
                    termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(expireTime, false);
                }
            }
        }

        public void DestroyHeroModel()
        {
            if (heroModel != null)
            {
                Transform transform = heroModel.transform;
                // Each child of heroModel is destroyed, walking from the last index down to the
                // first.
                for (int i = transform.childCount - 1; i >= 0; i--)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
            }

            // The term label and expiry flag are reset only when the label was visible.
            if (termHeroRemainingTimeLabel.gameObject.activeSelf)
            {
                termHeroRemainingTimeLabel.gameObject.SetActive(false);
                isExpiredHero = false;
            }
        }

        /// <summary>
        /// Acts only when the given hero has the id of this slot's hero. It then empties the slot
        /// and hides the equipment; any other hero is ignored.
        /// </summary>
        public void DestroyHeroModel(Player.Hero.HeroObject heroObject)
        {
            if (_heroObject != null && _heroObject.id == heroObject.id)
            {

                termHeroRemainingTimeLabel.gameObject.SetActive(false);
                DestroyHeroModel();
                _heroObject = null;
                SetEquipments();
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickFinishSleepButton()
        {
            // The price uses the remaining time last shown by Update, so the charge matches the
            // cost the player saw.
            int cost = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_lastRemainingTime);
            bool isEnoughGem = (Main.instance.myPlayerDataManager.playerData.basicData.gem >= cost);
            if (isEnoughGem)
            {
                // On success the gems are spent and tracked, the hero's sleep is finished, and an
                // action log is sent for the player's hero record. The panel is then swapped for
                // the completion particle and the model is rebuilt.
                Main.instance.myPlayerDataManager.playerData.basicData.UseGem(cost);
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW, cost);
				_heroObject.FinishSleepNow();
                Player.Hero.HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id);
                NetworkManager.instance.RequestActionLogHero(heroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);

                finishSleepGo.SetActive(false);
                particleCompleteSleep.SetActive(true);
                SetHeroModel();
            }
            else
            {
                PopupHelper.instance.NeedGemPopup();
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void InActiveParticleCompleteSleep()
        {
            if (particleCompleteSleep != null)
                particleCompleteSleep.SetActive(false);
        }

        /// <summary>
        /// With a hero, every equipment slot is shown and filled using the table for the hero's
        /// type. Without one, all slots are hidden. equipBackgroundList1 is read with the same
        /// index as equipUITextureList, so it must be at least as long.
        /// </summary>
        void SetEquipments()
        {
            if (_heroObject != null)
            {
                for (int i = 0; i < equipList.Length; i++)
                {
                    equipList[i].SetActive(true);
                }

                Player.Hero.HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[_heroObject.heroProductTable.heroType];

                for (int i = 0; i < equipUITextureList.Length; ++i)
                {
                    SetEquippedThumbnail(heroTypeInfoTable, i, _heroObject, equipUITextureList[i], equipBackgroundList1[i].GetComponent<UISprite>());
                }
            }
            else
            {
                for (int i = 0; i < equipList.Length; i++)
                {
                    equipList[i].SetActive(false);
                }
            }
        }

        void SetEquippedThumbnail(Player.Hero.HeroTypeInfoTable heroTypeInfoTable, int index, Player.Hero.HeroObject heroObject, UITexture equipmentIcon, UISprite background)
        {
            // The resource table for slot index gives the slot type, which is then looked up in
            // the hero's equipped items.
            Player.Hero.HeroEquipmentResourceTable heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(heroTypeInfoTable, index);

            if (heroEquipmentResourceTable != null && heroObject.slotEquipmentList.ContainsKey(heroEquipmentResourceTable.slotType))
            {
                Player.Hero.HeroEquipmentProductTable heroEquipmentProductTable = heroObject.slotEquipmentList[heroEquipmentResourceTable.slotType].heroEquipmentProductTable;

                equipmentIcon.mainTexture = heroEquipmentProductTable.thumbnail;
                equipmentIcon.gameObject.SetActive(true);

                // Grades 1, 2 and 3 pick the background sprite; any other grade leaves the current
                // sprite name unchanged.
                if (heroEquipmentProductTable.grade == 1)
                {
                    background.spriteName = "TicketBaseBig_Bad";
                }
                else if (heroEquipmentProductTable.grade == 2)
                {
                    background.spriteName = "TicketBaseBig_Good";
                }
                else if (heroEquipmentProductTable.grade == 3)
                {
                    background.spriteName = "TicketBaseBig_Best";
                }
            }
            else
            {
                if (heroEquipmentResourceTable != null)
                {
                    // An empty slot shows a placeholder icon whose path ends in the slot type's
                    // enum name, lower-cased.
                    string slotTypePath = heroEquipmentResourceTable.slotType.ToString().ToLower();
                    equipmentIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotTypePath);
                    equipmentIcon.gameObject.SetActive(true);
                }
                else
                {
                    equipmentIcon.gameObject.SetActive(false);
                }
                // Every unequipped or undefined slot gets the same neutral background, whatever
                // was there before.
                background.spriteName = "CommonButton_BigBase_BigStroke2";
            }
        }
    }
}
