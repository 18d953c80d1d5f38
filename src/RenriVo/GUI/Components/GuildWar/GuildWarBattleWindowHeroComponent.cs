/*
 * Drives one hero slot in a guild war battle screen. Init binds a hero and a lock flag, checks the
 * player's own copy of that hero for an ended term, and then builds the hero's UI model and four
 * equipment thumbnails. ChangeHero swaps the hero only in an unlocked slot, and the
 * DestroyHeroModel overloads tear the display down. The timer label's active state is shared
 * state: Init and SetHeroModel switch it on only for term heroes whose term has not ended, and
 * Update then refreshes the countdown each frame and sets isExpiredHero once the remaining time
 * goes negative.
 */
using System;
using UnityEngine;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Components.GuildWar
{
    public class GuildWarBattleWindowHeroComponent : MonoBehaviour
    {
        public GameObject       heroModel;
        public GameObject       heroNameGo;
        public UILabel          heroNameLabel;
        public GameObject       buildTempleGo;
        public GameObject       lockSprite;
        public GameObject[]     equipList;
        public UITexture[]      equipUITextureList;
        public UISprite[]       equipBackgroundList;
        public UILabel[]        equipItemLevelList;
        public UILabel          termHeroRemainingTimeLabel;

        private Player.Hero.HeroObject _heroObject;
        /// <summary>
        /// Holds the model made by CreateUIHero so that DestroyHeroModel can remove its GameObject
        /// before another model is built.
        /// </summary>
        private Player.Hero.HeroObject _UIHero;
        private long _lastTermHeroRemainingTime;
        /// <summary>
        /// Set true when the hero's term is found to be over, by Init, SetHeroModel or Update. It
        /// is reset to false by Init, by SetHeroModel, and by DestroyHeroModel while the timer
        /// label is active.
        /// </summary>
        public bool isExpiredHero;

        public Player.Hero.HeroObject heroObject
        {
            get
            {
                return _heroObject;
            }

            set
            {
                _heroObject = value;
            }
        }

        /// <summary>
        /// The timer label's active flag gates this method, and the remaining time is read from the
        /// bound hero's own term_end_ts. A negative result shows a zero countdown and flags expiry.
        /// The label stays active, so this runs again every frame.
        /// </summary>
        void Update()
        {
            if (termHeroRemainingTimeLabel.gameObject.activeSelf)
            {
                _lastTermHeroRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_heroObject.term_end_ts);
                if(_lastTermHeroRemainingTime >= 0) {
                    termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0, _lastTermHeroRemainingTime), false);
                } else {
                    termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(0, false);
                    isExpiredHero = true;
                }
            }
        }

        private bool _isLocked;
        /// <summary>
        /// isLocked defaults to true. A locked slot ignores ChangeHero and never reports itself as
        /// empty.
        /// </summary>
        public void Init(Player.Hero.HeroObject heroObject, bool isLocked = true)
        {
            _heroObject = heroObject;
            _isLocked = isLocked;
            lockSprite.SetActive(isLocked);
            termHeroRemainingTimeLabel.gameObject.SetActive(false);
            isExpiredHero = false;

            if (heroNameGo != null)
            {
                heroNameGo.SetActive(false);
            }

            if (_heroObject != null)
            {
                // Expiry is judged on the player's own copy of the hero, found by id. It counts as
                // expired when the hero is a term hero, its end timestamp is nonzero, and that
                // timestamp is at or before the server's current time. For example, an end of 1000
                // with a current time of 1000 counts as expired. The EXPIRED_HERO state is written
                // onto that player-owned object.
                var heroMine = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id);
                if(heroMine.isTermHeroType && heroMine.term_end_ts > 0 && heroMine.term_end_ts <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
                    heroMine.state = Player.Hero.HeroState.EXPIRED_HERO;
                    isExpiredHero = true;
                } else {
                    // The label is shown only for term heroes, and its text is filled at once
                    // instead of waiting for the next Update.
                    termHeroRemainingTimeLabel.gameObject.SetActive(heroMine.isTermHeroType);
                    if(termHeroRemainingTimeLabel.gameObject.activeSelf) {
                        termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0, JWWW.instance.serverTimestamp.GetRemainingTime(heroMine.term_end_ts)), false);
                    }
                }   
            }

            // SetHeroModel repeats the expiry check and may set _heroObject to null. SetEquipments
            // runs after it, so an expired slot ends with its equipment hidden.
            SetHeroModel();
            SetEquipments();
        }

        /// <summary>
        /// Does nothing when the slot is locked. Passing null clears the hero, and SetHeroModel
        /// then shows buildTempleGo.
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
        /// Only an unlocked slot with no hero counts as empty; a locked slot with no hero does not.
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

        /// <summary>
        /// Tears down the old model and resets the timer label and expiry flag before deciding
        /// again. An expired hero sets _heroObject to null and builds no model, so the slot then
        /// behaves as having no hero.
        /// </summary>
        private void SetHeroModel()
        {
            DestroyHeroModel();
            termHeroRemainingTimeLabel.gameObject.SetActive(false);
            isExpiredHero = false;

            if (_heroObject != null)
            {
                var heroMine = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id);
                if(heroMine.isTermHeroType && heroMine.term_end_ts > 0 && heroMine.term_end_ts <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
                    heroMine.state = Player.Hero.HeroState.EXPIRED_HERO;
                    isExpiredHero = true;
                    _heroObject = null;
                } else {
                    // The created model is kept in _UIHero so that a later DestroyHeroModel call
                    // can remove it.
                    _UIHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel, _heroObject.heroProductTable, _heroObject.id, true);
                    termHeroRemainingTimeLabel.gameObject.SetActive(heroMine.isTermHeroType);
                    buildTempleGo.SetActive(false);

                    if (heroNameGo != null)
                    {
                        heroNameGo.SetActive(true);
                        heroNameLabel.text = _heroObject.heroName;    
                    }

                    if(termHeroRemainingTimeLabel.gameObject.activeSelf) {
                        termHeroRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0, JWWW.instance.serverTimestamp.GetRemainingTime(heroMine.term_end_ts)), false);
                    }
                }
            }
            else
            {
                buildTempleGo.SetActive(true);
            }
        }

        /// <summary>
        /// Acts only when the given hero's id matches the bound hero's. It then clears the display
        /// and unbinds the hero, so a call for a hero in another slot is ignored.
        /// </summary>
        public void DestroyHeroModel(Player.Hero.HeroObject heroObject)
        {
            if (_heroObject != null && _heroObject.id == heroObject.id)
            {
                termHeroRemainingTimeLabel.gameObject.SetActive(false);
                DestroyHeroModel();
                _heroObject = null;
            }
        }

        /// <summary>
        /// Destroys the model if one was made and hides all equipment slots, the name, and the
        /// timer label. The expiry flag is cleared only if the label was active.
        /// </summary>
        public void DestroyHeroModel()
        {
            if (_UIHero != null)
            {
                _UIHero.DestroyHeroGo();
            }

            for (int i = 0; i < equipList.Length; ++i)
            {
                equipList[i].SetActive(false);
            }

            if (termHeroRemainingTimeLabel.gameObject.activeSelf)
            {
                termHeroRemainingTimeLabel.gameObject.SetActive(false);
                isExpiredHero = false;
            }

            if (heroNameGo != null)
            {
                heroNameGo.SetActive(false);
            }
        }

        /// <summary>
        /// The hero type's four equipment lists map in order to UI slots 0 to 3, so each of the
        /// three per-slot widget arrays needs at least four entries. A slot's type comes from the
        /// first entry of its list, and an empty list hides that slot's icon, background and level
        /// label.
        /// </summary>
        void SetEquipments()
        {
            if (_heroObject != null)
            {
                for (int i = 0; i < equipList.Length; ++i)
                {
                    equipList[i].SetActive(true);
                }

                Player.Hero.HeroTypeInfoTable heroTypeInfoTable = Player.Hero.HeroTable.instance.heroTypeInfoTables[_heroObject.heroProductTable.heroType];

                Player.Hero.HeroEquipSlotType slotType;

                if (heroTypeInfoTable.heroEquipmentList1.Count > 0)
                {
                    slotType = Player.Hero.HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(slotType, _heroObject, equipUITextureList[0], equipBackgroundList[0], equipItemLevelList[0]);
                }
                else
                {
                    equipUITextureList[0].gameObject.SetActive(false);
                    equipBackgroundList[0].gameObject.SetActive(false);
                    equipItemLevelList[0].gameObject.SetActive(false);
                }

                if (heroTypeInfoTable.heroEquipmentList2.Count > 0)
                {
                    slotType = Player.Hero.HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(slotType, _heroObject, equipUITextureList[1], equipBackgroundList[1], equipItemLevelList[1]);
                }
                else
                {
                    equipUITextureList[1].gameObject.SetActive(false);
                    equipBackgroundList[1].gameObject.SetActive(false);
                    equipItemLevelList[1].gameObject.SetActive(false);
                }

                if (heroTypeInfoTable.heroEquipmentList3.Count > 0)
                {
                    slotType = Player.Hero.HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(slotType, _heroObject, equipUITextureList[2], equipBackgroundList[2], equipItemLevelList[2]);
                }
                else
                {
                    equipUITextureList[2].gameObject.SetActive(false);
                    equipBackgroundList[2].gameObject.SetActive(false);
                    equipItemLevelList[2].gameObject.SetActive(false);
                }

                if (heroTypeInfoTable.heroEquipmentList4.Count > 0)
                {
                    slotType = Player.Hero.HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;
                    SetEquippedThumbnail(slotType, _heroObject, equipUITextureList[3], equipBackgroundList[3], equipItemLevelList[3]);
                }
                else
                {
                    equipUITextureList[3].gameObject.SetActive(false);
                    equipBackgroundList[3].gameObject.SetActive(false);
                    equipItemLevelList[3].gameObject.SetActive(false);
                }
            }
            else
            {
                for(int i=0; i<equipList.Length; ++i)
                {
                    equipList[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// The level label is hidden first and shown again only for an upgrade level above 0. For
        /// example, an upgrade level of 3 shows "+3". The icon and background are switched on
        /// before they are filled.
        /// </summary>
        void SetEquippedThumbnail(Player.Hero.HeroEquipSlotType equipSlotType, Player.Hero.HeroObject heroObject, UITexture equipmentIcon, UISprite background, UILabel levelLabel)
        {
            levelLabel.gameObject.SetActive(false);
            equipmentIcon.gameObject.SetActive(true);
            background.gameObject.SetActive(true);
            if (_heroObject.slotEquipmentList.ContainsKey(equipSlotType))
            {
                Player.Hero.HeroEquipmentObject heroEquipmentObject = _heroObject.slotEquipmentList[equipSlotType];

                // A present but null entry leaves the icon texture and background sprite as they
                // were.
                if (heroEquipmentObject != null)
                {
                    equipmentIcon.mainTexture = heroEquipmentObject.heroEquipmentProductTable.thumbnail;
                    background.spriteName = heroEquipmentObject.heroEquipmentProductTable.equipmentBgName;

                    if (heroEquipmentObject.upgradeLevel > 0)
                    {
                        levelLabel.gameObject.SetActive(true);
                        levelLabel.text = "+" + heroEquipmentObject.upgradeLevel;
                    }
                }
            }
            else
            {
                // An empty slot shows a placeholder icon. Its resource path ends with the slot
                // type's enum name in lowercase, shown over a fixed background sprite.
                equipmentIcon.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipSlotType.ToString().ToLower());
                background.spriteName = "CommonButton_BigBase_BigStroke2";
            }
        }
    }
}
