/*
 * Shows the player's army ships and how many troops are aboard. Every time the window is enabled,
 * Init runs again: it collects the player's army-ship objects, orders them by dock id, and fills
 * one EachShipInfo slot per ship. It then formats the troop count label from used housing space
 * and total capacity.
 */
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.Ship;
using RenriVo.Base;
using Player.Bg;
using Player.Hero;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenriVo.GUI.Windows {
    public class BgInfoArmyShipWindow : BaseWindow {
        public UIGrid               shipGrid;
        public EachShipInfo[]       shipInfo;
        public UILabel              troopOnShipscount;
        
        /// <summary>
        /// Player data is read from the main controller on first access and reused afterwards.
        /// </summary>
        Player.PlayerData           _myPlayerData;
        public Player.PlayerData    myPlayerData {
            get {
                if (_myPlayerData == null) {
                    _myPlayerData = Controller.Main.instance.myPlayerDataManager.playerData;
                }

                return _myPlayerData;
            }
        }
        
        public override void Init(object windowInitArg) {
            base.Init(windowInitArg);

            shipGrid.repositionNow = true;

            List<Player.Bg.BgObject> ships = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.ARMYSHIP).Where(v => v.bgType == BgType.ARMYSHIP).ToList();
            // Ship i fills shipInfo slot i after an ascending sort by dock id, so ships on docks
            // 3, 1, 2 fill slots 0, 1, 2 in dock order 1, 2, 3.
            ships.Sort((cmp1, cmp2) => (cmp1 as BgArmyShip).dockId.CompareTo((cmp2 as BgArmyShip).dockId));

            for (int i = 0; i < ships.Count; i++)
                shipInfo[i].EachShipInfoSetting(ships[i].bgProductTable);
            
            // The localized format receives the housing space used by troops first and the total
            // troop capacity second.
            troopOnShipscount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShipWindow_TroopCount), myPlayerData.troopData.totalTroopObjectHousingSpace, myPlayerData.bgData.totalTroopCapacity);
        }

        public override void Close() {
            base.Close();
        }

        protected override void OnEnable() {
            base.OnEnable();
            // Init runs from OnEnable with a null argument, so the contents are rebuilt from
            // current player data each time the window is shown.
            Init(null);
        }

        protected override void OnDisable() {
            base.OnDisable();
        }

        /// <summary>
        /// 군함 info 윈도우 닫기 버튼 클릭
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton() {
            BaseSystem.WindowManager.instance.PopWindow(null);
        }
    }
}
