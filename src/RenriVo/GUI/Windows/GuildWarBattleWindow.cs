/*
 * Shows the player's forces before a guild war attack: ticket bars, a grid of undeployed troops,
 * and a grid of guild war heroes beside a fixed set of hero slot components. Init reads player and
 * guild data, sizes the ticket bars, then builds the troop list and the hero list. The hero list
 * fills slots up to the number of hero temples not being upgraded. It takes heroes from the last
 * saved selection, or else from the heroes in temples, and lists the remaining heroes as checked,
 * unchecked or dead. The public ChangeGuildWarHero places or removes heroes in slots. The attack
 * and close buttons save the slot contents through ChangeGuildWarSelectedHeroList before going on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.Components.GuildWar;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Hud;
using Player;
using Player.Troop;
using Player.Hero;
using Player.Bg;
using Player.Bg.Interface;
using Player.Guild;
using LocalizationSystem;

namespace RenriVo.GUI.Windows {
    public class GuildWarBattleWindow : BaseWindow {
		/// <summary>
		/// Width in local scale units of one ticket. Each bar's width is its ticket count times
		/// this value.
		/// </summary>
		private const int fixedUiSize = 127;

        public UIGrid troopGrid;
        public GameObject troopGridContentPrefab;
        public UILabel troopCountLabel;

        public UILabel troopCountLabelInDonation;
        public UILabel troopHousingSpaceInDonation;

        public GameObject troopCountLabelSetNormal;
        public GameObject troopCountLabelSetDonation;

        public UIGrid heroGrid;
        public GameObject heroGridContentPrefab;
        public UILabel heroCountLabel;

        /// <summary>
        /// Hero slot components. Only the first _heroTempleCount of them accept heroes.
        /// </summary>
        public GuildWarBattleWindowHeroComponent[] guildWarBattleWindowComponents;

        public UILabel guildWarTicketCount;
        public UISprite guildWarTicketSpritBg;
        public UISprite guildWarTicketSpritFg;

        /// <summary>
        /// Number of hero temples not being upgraded, computed in InitHeroList. It bounds every
        /// slot loop in this window.
        /// </summary>
        private int _heroTempleCount;

        private PlayerData _myPlayerData;

        public override void Init(object windowInitArg) {
            base.Init(windowInitArg);

            _myPlayerData = Main.instance.myPlayerDataManager.playerData;

            GuildData myGuildData = Main.instance.guildDataManager.myGuildData;

            int guildWarAllTicketCount = myGuildData.totalGuildWarTicketCount;
            int guildWarCurrentTicketCount = Main.instance.guildDataManager.currentGuildWarTicketCount;

			guildWarTicketCount.text = string.Format("({0}/{1})", guildWarCurrentTicketCount, guildWarAllTicketCount);

			Vector3 localScale = guildWarTicketSpritFg.transform.localScale;

			// For example, 2 of 3 tickets gives the text "(2/3)", a foreground width of 254 and a
			// background width of 381, so the foreground covers two thirds of the bar.
			guildWarTicketSpritFg.transform.localScale = new Vector3(guildWarCurrentTicketCount * fixedUiSize, localScale.y, localScale.z);

			localScale = guildWarTicketSpritBg.transform.localScale;

			guildWarTicketSpritBg.transform.localScale = new Vector3(guildWarAllTicketCount * fixedUiSize, localScale.y, localScale.z);

            InitTroopList();
            InitHeroList();
        }

        public override void Close() {
            base.Close();
        }

        #region Close Popup
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton() {
            // isClose lets expired heroes through so the window can always close. The close
            // callback runs after the save, or at once when nothing needs saving.
            ChangeGuildWarSelectedHeroList(DidOnClickCloseButton, true);
        }

        private void DidOnClickCloseButton(object arg) {
            // Slots are emptied before the window is popped.
            DestroyHeroModel();

            WindowManager.instance.PopWindow(null);
        }
        #endregion

        #region Init TroopList and HeroList
        private void InitTroopList() {
            RenriVoUtility.DeleteChildObject(troopGrid.gameObject, true);

            foreach(KeyValuePair<TroopType, int> keyValuePair in _myPlayerData.troopData.undeployedTroopTypeCounts) {
                // Types from TROJANHORSE upward are left out here because the trojan horse gets
                // its own single entry below. Types with a zero count get no entry.
                if(keyValuePair.Key >= TroopType.TROJANHORSE) {
                    continue;
                }

                if(keyValuePair.Value == 0) {
                    continue;
                }

                TroopProductTable troopProductTable =
					_myPlayerData.troopData.GetCurrentLevelTroopProductTable(keyValuePair.Key);

                GameObject troopObject = Instantiate(troopGridContentPrefab) as GameObject;
                TroopComponent troopComponent = troopObject.GetComponent<TroopComponent>();
                troopComponent.Init(keyValuePair.Value, _myPlayerData.troopData.troopLevels[keyValuePair.Key]);
                troopComponent.troopImage.spriteName = troopProductTable.iconName;
                // The name is the two-digit sorting order plus the troop type, so order 3 gives
                // "03_" followed by the type, and ordering children by name follows the table's
                // sorting order.
                troopComponent.gameObject.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;

                troopComponent.transform.parent = troopGrid.transform;
                troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                troopComponent.transform.localPosition = Vector3.zero;
            }

            // The trojan horse is shown only when it has been rebuilt and holds at least one troop
            // type, as one entry with count 1 and a fixed icon.
            switch(((IBgRebuildable)_myPlayerData.bgData.cachedTrojanHorse).isRebuilt) {
                case true:
                    if(_myPlayerData.troopData.undeployedTroopTypeCountsInTrojanHorse.Count() > 0) {
                        TroopProductTable troopProductTable =
							_myPlayerData.troopData.GetCurrentLevelTroopProductTable(TroopType.TROJANHORSE);

                        GameObject troopObject = Instantiate(troopGridContentPrefab) as GameObject;
                        TroopComponent troopComponent = troopObject.GetComponent<TroopComponent>();
                        troopComponent.Init(1, _myPlayerData.troopData.troopLevels[TroopType.TROJANHORSE]);
                        troopComponent.gameObject.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
                        troopComponent.troopImage.spriteName = "TroopCircleButton_troy";

                        troopComponent.transform.parent = troopGrid.transform;
                        troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                        troopComponent.transform.localPosition = Vector3.zero;
                    }
                    break;
            }

            // The donation entry and the label set switch apply only to players in a guild. The
            // entry's second Init value is the guild hall level, in the place where troop entries
            // pass their troop level. Its name "99_DONATION" ranks after any two-digit
            // sorting-order name.
            if (_myPlayerData.basicData.guildUid > 0) {
                int troopObjectCountInDonation = _myPlayerData.troopData.totalTroopObjectCountInDonation;

                // With no donated troops the plain count label set is shown. Otherwise the set
                // showing donated housing space appears, with text such as "+12".
                if (troopObjectCountInDonation <= 0) {
                    troopCountLabelSetNormal.SetActive(true);
                    troopCountLabelSetDonation.SetActive(false);
                } else {
                    troopCountLabelSetNormal.SetActive(false);
                    troopCountLabelSetDonation.SetActive(true);

                    GameObject troopObject = Instantiate(troopGridContentPrefab) as GameObject;
                    TroopComponent troopComponent = troopObject.GetComponent<TroopComponent>();
                    troopComponent.Init(1, _myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
                    troopComponent.gameObject.name = "99_DONATION";
                    troopComponent.troopImage.spriteName = "HudBgMenuIcon_Guild";
                    troopComponent.troopImage.transform.localScale = new Vector3(95f, 117f, 1f);

                    troopComponent.transform.parent = troopGrid.transform;
                    troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                    troopComponent.transform.localPosition = Vector3.zero;

                    troopHousingSpaceInDonation.text = string.Format("+{0}",
                        _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation);
                }
            }

            troopGrid.repositionNow = true;
            troopGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);

            // The same housing-space-over-capacity text goes to both label sets, so whichever set
            // is active shows it.
            var strTroopCount = string.Format("{0}/{1}",
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace,
                Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
            troopCountLabel.text = strTroopCount;
            troopCountLabelInDonation.text = strTroopCount;
        }

        private void InitHeroList() {
            RenriVoUtility.DeleteChildObject(heroGrid.gameObject, true);

            // Empties slots using the temple count from the previous build, because the count is
            // recomputed only below.
            DestroyHeroModel();

            // Maps each guild war hero to a flag. Heroes mapped to false are listed as dead at the
            // end.
            Dictionary<HeroObject, bool> guildAttackHeroDictionary = _myPlayerData.heroData.GetGuildWarHeros();

            // The alive count is the total minus the dead, clamped into 0..total. For example, 5
            // heroes with 2 dead give "3/5".
            int guildAttackHeroListCount = Mathf.Clamp(guildAttackHeroDictionary.Count -
				_myPlayerData.heroData.guildAttackDeadHeroList.Count, 0, guildAttackHeroDictionary.Count);

			heroCountLabel.text = string.Format("{0}/{1}", guildAttackHeroListCount, guildAttackHeroDictionary.Count);

            _heroTempleCount = 0;

            var bgHeroTempleList = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple;

            for (int i = 0; i < bgHeroTempleList.Count; i++) {
                if(bgHeroTempleList[i].isBeingUpgraded) {
                    continue;
                }

                _heroTempleCount++;
            }
            
            int heroTempleCount = 0;
            int heroComponentCount = 0;
            HeroObject heroObject = null;

            for (int i = 0; i < guildWarBattleWindowComponents.Length; i++) {
                // Slots at or beyond the usable temple count are flagged as having no hero. With 2
                // usable temples and 4 slots, slots 2 and 3 are flagged.
                bool isNoHeroProduct = ((_heroTempleCount - i) > 0) ? false : true;
                guildWarBattleWindowComponents[i].Init(null, isNoHeroProduct);
            }

            // A saved selection takes priority: each saved hero ID that still resolves to an alive
            // guild war hero fills the next free slot. The index _heroTempleCount -
            // heroTempleCount counts up from 0 as heroTempleCount counts down, so with 3 temples
            // the first hero goes to slot 0 and the next to slot 1.
            if (_myPlayerData.heroData.guildAttackSelectedHeroList.Count > 0) {
                heroTempleCount = _heroTempleCount;

                for (int i = 0; i < _myPlayerData.heroData.guildAttackSelectedHeroList.Count; i++) {
                    var strHeroObjectID = _myPlayerData.heroData.guildAttackSelectedHeroList[i];
                    heroObject = _myPlayerData.heroData.GetHeroObjectByHeroID(strHeroObjectID);

                    if (heroObject != null && heroTempleCount > 0 &&
					    guildAttackHeroDictionary.ContainsKey(heroObject) && guildAttackHeroDictionary[heroObject]) {
                        guildWarBattleWindowComponents[_heroTempleCount - heroTempleCount].ChangeHero(heroObject);
                        heroTempleCount--;

                        CreateHeroComponent(heroComponentCount++, heroObject, true);
                        // Placed heroes are removed from the dictionary so the loop below doesn't
                        // list them twice.
                        guildAttackHeroDictionary.Remove(heroObject);
                    }
                }
            } else {
                // Without a saved selection, heroes in temples fill the slots the same way. If no
                // hero is in a temple, heroTempleCount stays 0 and every alive hero below is
                // listed unchecked.
                List<HeroObject> heroObjectListInTemple = _myPlayerData.heroData.GetHeroObjectListInTemple();

                if (heroObjectListInTemple.Count > 0) {
                    // Free slots are counted from usable temples, so placed heroes never exceed
                    // open slots.
                    heroTempleCount = _heroTempleCount;

                    for (int i = 0; i < heroObjectListInTemple.Count; i++) {
                        heroObject = heroObjectListInTemple[i];

						if(heroObject != null && heroTempleCount > 0) {
							guildWarBattleWindowComponents[_heroTempleCount - heroTempleCount].ChangeHero(heroObject);
							heroTempleCount--;

							CreateHeroComponent(heroComponentCount++, heroObject, true);
							guildAttackHeroDictionary.Remove(heroObject);
						}
					}
                }
            }

			// Remaining alive heroes fill any free slots and are listed checked, and the rest are
			// listed unchecked. Their indexes continue from the placed heroes.
			foreach(KeyValuePair<HeroObject, bool> keyValuePair in guildAttackHeroDictionary) {
                if (keyValuePair.Value) {
                    if (heroTempleCount > 0) {
                        guildWarBattleWindowComponents[_heroTempleCount - heroTempleCount].ChangeHero(keyValuePair.Key);
                        CreateHeroComponent(heroComponentCount++, keyValuePair.Key, true);
                        heroTempleCount--;
                    } else {
                        CreateHeroComponent(heroComponentCount++, keyValuePair.Key, false);
                    }
                } else {
                    // Every dead hero gets index 999 and so the name "999", which ranks after
                    // every live entry's three-digit name.
                    CreateHeroComponent(999, keyValuePair.Key, false, true);
                }
            }

            heroGrid.repositionNow = true;
            heroGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
        }

        /// <summary>
        /// Adds a message handler that receives this window, the hero and its checked and dead
        /// state. The zero-padded name (index 7 becomes "007") sets the entry's name order.
        /// </summary>
        private void CreateHeroComponent(int index, HeroObject heroObject, bool isChecked, bool isDead = false) {
            GameObject heroObjectGameObject = Instantiate(heroGridContentPrefab) as GameObject;
            var messageHandler =
				heroObjectGameObject.AddComponent<GuildWarHeroListButtonMsgHandler>();
            messageHandler.Init(this, heroObject, isChecked, isDead);

            heroObjectGameObject.transform.parent = heroGrid.transform;
            heroObjectGameObject.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            heroObjectGameObject.transform.localPosition = Vector3.zero;

            heroObjectGameObject.name = index.ToString("D3");
        }
        #endregion

        #region Guild Hero List
        /// <summary>
        /// Rebuilds attackHeroList from the filled slots in slot order. It returns true only when
        /// no slot holds a hero, and in that case the callback runs only when closing. Outside a
        /// close, an expired hero stops the save with a message and returns false.
        /// </summary>
        private bool ChangeGuildWarSelectedHeroList(RenriVo.AssistantSystem.J.JWWW.DelegateCallbackObject2 callbackFunction, bool isClose = false) {
            bool isChanged = false;

            _myPlayerData.heroData.attackHeroList.Clear();

            for (int i = 0; i < guildWarBattleWindowComponents.Length; i++) {
                if (guildWarBattleWindowComponents[i].heroObject != null) {
                    if (guildWarBattleWindowComponents[i].isExpiredHero && !isClose) {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DeployHero), 5f);

                        return false;
                    }

                    _myPlayerData.heroData.attackHeroList.Add(guildWarBattleWindowComponents[i].heroObject);
                }
            }

            if (_myPlayerData.heroData.attackHeroList.Count == 0) {
                if (isClose) {
                    if (callbackFunction != null) {
                        callbackFunction(null);
                    }
                }

                return true;
            }

            // The new list is compared with the saved selection position by position. A different
            // count or any differing ID sends the new IDs to the server along with the callback.
            // An unchanged list runs the callback directly. Both paths return false.
            if (_myPlayerData.heroData.attackHeroList.Count == _myPlayerData.heroData.guildAttackSelectedHeroList.Count) {
                for (int i = 0; i < _myPlayerData.heroData.guildAttackSelectedHeroList.Count; i++) {
                    if (_myPlayerData.heroData.attackHeroList[i].heroProductTable.id != _myPlayerData.heroData.guildAttackSelectedHeroList[i]) {
                        isChanged = true;
                    }
                }
            } else {
                isChanged = true;
            }

            if (isChanged) {
                List<string> idsList = new List<string>();

                for (int i = 0; i < _myPlayerData.heroData.attackHeroList.Count; i++) {
                    idsList.Add(_myPlayerData.heroData.attackHeroList[i].id);
                }

                NetworkManager.instance.RequestGuildWarBattlefieldSaveSelectedHeros(callbackFunction, idsList);
            } else {
                if (callbackFunction != null) {
                    callbackFunction(null);
                }
            }

            return false;
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickAttackButton() {
            // A true result means no hero is placed, so the player is asked to confirm before
            // attacking. With heroes placed, VisitGuildAttack has already been passed on as the
            // save callback.
            if (ChangeGuildWarSelectedHeroList(VisitGuildAttack)) {
                var initArguments = new TwoButtonPopup.InitArguments();

                initArguments.titleText =
					LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleWindow_AttackButtonTitle);
                initArguments.descText =
					LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleWindow_AttackButtonDesc);
                initArguments.resourceType = BasePopup.ResourceType.NONE;

                initArguments.firstButtonText =
					LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarYes);
                initArguments.firstButtonClickHandler = VisitGuildAttack;
                initArguments.firstButtonArg = null;

				initArguments.secondButtonText =
					LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarNo);
                initArguments.secondButtonClickHandler = CancelGuildAttack;
                initArguments.secondButtonArg = null;

				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
            }
        }

        /// <summary>
        /// Dequeues the popup, then starts recon of a guild user through the guild war HUD.
        /// </summary>
        private void VisitGuildAttack(object arg) {
            PopupManager.instance.Dequeue();

            NguiController.instance.guildWarHud.GetComponent<GuildWarHud>().ReconGuildUser();
        }

        private void CancelGuildAttack(object arg) {
            PopupManager.instance.Dequeue();
        }

        private void DestroyHeroModel() {
            // Only usable slots are cleared, and null slot entries are skipped.
            for (int i = 0; i < _heroTempleCount; i++) {
                if (guildWarBattleWindowComponents[i] != null) {
                    guildWarBattleWindowComponents[i].ChangeHero(null);
                }
            }       
        }

        /// <summary>
        /// When checking, the hero goes into the first empty usable slot. If that hero is expired,
        /// a message is shown and false is returned, and if no usable slot is empty the result is
        /// also false. When unchecking, every usable slot is asked to drop the hero's model and the
        /// result is true.
        /// </summary>
        public bool ChangeGuildWarHero(HeroObject heroObject, bool isChecked) {
            bool isChange = false;

            if (isChecked) {
                for(int i = 0; i < _heroTempleCount; i++) {
                    if (guildWarBattleWindowComponents[i] == null) {
                        continue;
                    }

                    isChange = guildWarBattleWindowComponents[i].isEmptyHeroObject;

                    if (isChange) {
                        guildWarBattleWindowComponents[i].ChangeHero(heroObject);

						if(guildWarBattleWindowComponents[i].isExpiredHero) {
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(
                                LocalizationType.SystemMessage_ExpireHero), 5f);

                            return false;
                        }

                        break;
                    }
                }
            } else {
                for (int i = 0; i < _heroTempleCount; i++) {
                    if (guildWarBattleWindowComponents[i] == null) {
                        continue;
                    }

                    guildWarBattleWindowComponents[i].DestroyHeroModel(heroObject);
                }

                isChange = true;
            }

            return isChange;
        }
    }
    #endregion
}
