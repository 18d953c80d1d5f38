/*
 * Shows the guild hall window for a hall that still needs repair. It has a guide tab with the
 * repair button and a search tab for finding guilds by name. Init caches the player's guild hall,
 * and the repair handler reads it to pick a price table, check builders and resources, then either
 * send a repair request or open a popup that reruns the same handler. The search button validates
 * the typed text and asks the server, and the reply callback rebuilds the result grid from the
 * returned rows and scrolls it back to the start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.Windows;
using Player.Bg;
using Player.Boosting;
using Beebyte.Obfuscator;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.Windows{
    public class GuildUnrepairedWindow : BaseWindow {
        // 탭.
        public UICheckbox guideTabButton;
        public GameObject guideTab;
        public GameObject searchTab;

        // 길드회관.
        public GameObject guildRepairButton;

        // 길드찾기.
        public GameObject guildSearchListComponent;
        public UIGrid guildSearchListGrid;
        public UILabel searchInputNameLabel;
        public GameObject guildSearchButton;

        private BgGuildHall _guildHall;
        private List<GuildListComponent.GuildListInfo> _guildSearchList = new List<GuildListComponent.GuildListInfo>();
        /// <summary>
        /// Placeholder text recorded when the search tab opens. A search whose text still equals it
        /// is rejected as if it were empty.
        /// </summary>
        private string _defaultInputText = string.Empty;

        public override void Init(object windowInitArg) {
            base.Init(windowInitArg);
            // The hall is looked up only on the first Init, so later Inits of the same window keep
            // the hall cached the first time.
            if(_guildHall == null) {
                _guildHall = Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall;
			}

            // Re-applies the guide tab layout when its checkbox is already checked, so the guide
            // panel is shown and the search panel hidden.
            if (guideTabButton.isChecked) {
                OnClickGuideTabButton();
            }
        }

        public override void Close() {
            base.Close();
        }

        #region Guild List
        [SkipRename]
        private void OnClickRepairButton() {
            BgProductTable bgGuildHallProductTable = _guildHall.bgProductTable;

            // A table at level -1 is replaced by its next upgrade table. If the table is then at
            // level 0 it is replaced once more, so prices are read from the table after those
            // levels.
            if (bgGuildHallProductTable.level == -1) {
                bgGuildHallProductTable = Main.instance.myPlayerDataManager.playerData.bgData.
					GetNextUpgradeBgProductTable(bgGuildHallProductTable);
            }

            if(bgGuildHallProductTable.level == 0) {
                bgGuildHallProductTable = Main.instance.myPlayerDataManager.playerData.bgData.
					GetNextUpgradeBgProductTable(bgGuildHallProductTable);
			}

            // Nectar is tried first, and gold is consulted only when the nectar price is zero or
            // less. When both prices are zero or less, no request is sent and no popup is shown.
            if (Main.instance.myPlayerDataManager.playerData.bgData.IsBuilderFree(_guildHall.bgProductTable)) {
                if(bgGuildHallProductTable.priceNectar > 0) {
                    if(bgGuildHallProductTable.priceNectar <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar) {
                        // The request carries the hall itself rather than a price, and the window
                        // closes right away without waiting for a reply.
                        NetworkManager.instance.RequestBuildingActionLog(_guildHall, ActionLogType.BUILDING_REPAIR, null, null, BoostingCouponType.NONE);

                        OnClickCloseButton();
                    } else {
                        // A price above storage capacity can't be reached by collecting more, so
                        // only a message is shown. Otherwise the popup gets the missing amount (a
                        // price of 500 with 300 held gives 200) and this handler as its callback,
                        // so the whole check runs again.
                        if(bgGuildHallProductTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity) {
                            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);

                            return;
                        }

                        PopupHelper.instance.NeedResourcePopup(
                            bgGuildHallProductTable.priceNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
                            NguiController.CostType.NECTAR, OnClickRepairButton);
                    }
                } else if(bgGuildHallProductTable.priceGold > 0) {
                    if(bgGuildHallProductTable.priceGold <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold) {
                        // 서버 콜.
                        NetworkManager.instance.RequestBuildingActionLog(_guildHall, ActionLogType.BUILDING_REPAIR, null, null, BoostingCouponType.NONE);

                        OnClickCloseButton();
                    } else {
                        // Same capacity rule as for nectar, applied to gold.
                        if(bgGuildHallProductTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity) {
                            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);

                            return;
                        }

                        PopupHelper.instance.NeedResourcePopup(
                            bgGuildHallProductTable.priceGold - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, 
                            NguiController.CostType.GOLD, OnClickRepairButton);
                    }
                }
            } else {
                // No builder is free, so the popup is given this handler and the repair is retried
                // from the start.
                PopupHelper.instance.NeedBuilderPopup(OnClickRepairButton);
            }
        }

        [SkipRename]
        private void OnClickCloseButton() {
            WindowManager.instance.PopWindow(null);
        }
        #endregion

        #region Change Tab
        [SkipRename]
        public void OnClickGuideTabButton() {
            // Keeps the checkbox in step with the panel shown, because Init reads it to choose the
            // tab.
            guideTabButton.isChecked = true;

            guideTab.SetActive(true);
            searchTab.SetActive(false);
        }

        [SkipRename]
        public void OnClickSearchTabButton() {
            guideTabButton.isChecked = false;

            guideTab.SetActive(false);
            searchTab.SetActive(true);

            // Each visit to the search tab resets the input to the localized placeholder and
            // clears old result rows.
            searchInputNameLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildUnrepairedWindow_FindGuildName);
            _defaultInputText = searchInputNameLabel.text;

            RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject, false);
        }
        #endregion

        #region Search
        [SkipRename]
        private void OnClickSearchButton() {
            // Rejects blank or whitespace-only text, the untouched placeholder, and names shorter
            // than two characters, such as "A".
            if (string.IsNullOrEmpty(searchInputNameLabel.text.Trim()) || 
				searchInputNameLabel.text.Equals(_defaultInputText) || searchInputNameLabel.text.Length < 2) {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildNameLengthError), 5f);

                return;
            }

			NetworkManager.instance.RequestFindGuild(searchInputNameLabel.text, DidOnClickSearchButton);
        }

        /// <summary>
        /// Reply handler for RequestFindGuild. On success, data is expected to be a list of
        /// dictionaries, one per guild, each turned into a GuildListInfo.
        /// </summary>
        private void DidOnClickSearchButton(ServerErrorType errorType, object data) {
			if(errorType != ServerErrorType.SUCCESS) {
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);

				return;
			}

            // Old rows and entries are dropped before rebuilding, so after an empty result the
            // grid stays empty while the no-result message is shown.
            RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject, false);

			_guildSearchList.Clear();

			List<object> guildSearchInfoList = data as List<object>;

			foreach(object o in guildSearchInfoList) {
				var guildSearchInfoDictionary = o as Dictionary<string, object>;

                var guildSearchInfo = new GuildListComponent.GuildListInfo();
                guildSearchInfo.DeserializeGuildListInfo(guildSearchInfoDictionary);

				_guildSearchList.Add(guildSearchInfo);
			}

            if (_guildSearchList.Count == 0) {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_SearchErrorNoname), 5f);

                return;
            }

            for (int i = 0; i < _guildSearchList.Count; i++) {
                GameObject guildSearchListObject = Instantiate(guildSearchListComponent) as GameObject;
                GuildListComponent guildListComponent = guildSearchListObject.GetComponent<GuildListComponent>();
                guildListComponent.Init(_guildSearchList[i]);

                // Setting transform.parent keeps world position and scale, so the local values are
                // reset to sit the row in the grid at unit size.
                guildListComponent.transform.parent = guildSearchListGrid.transform;
                guildListComponent.transform.localPosition = Vector3.zero;
                guildListComponent.transform.localScale = Vector3.one;
            }

            // The grid repositions on its next update, and RefreshList waits one frame for that
            // before resetting the scroll.
            guildSearchListGrid.repositionNow = true;

			StartCoroutine(RefreshList(guildSearchListGrid.transform.parent));
		}

        /// <summary>
        /// Waits one frame, then sets the drag amount of the UIDraggablePanel on targetTrans to
        /// zero on both axes, which returns the list to its start. targetTrans must carry that
        /// component.
        /// </summary>
        public IEnumerator RefreshList(Transform targetTrans) {
            yield return null;

            targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
        }
        #endregion
    }
}
