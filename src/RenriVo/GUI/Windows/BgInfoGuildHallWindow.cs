/*
 * Shows an info panel for a building: title, description, thumbnail, and rows for hit points and
 * troop capacity. SetBgInfoWindow chooses what to show from the building's level and whether an
 * upgrade exists, then calls SetInfoGrid. SetInfoGrid replaces the thumbnail and fills only the
 * rows that the building type's info table enables. Buildings at level 0 or below are shown with
 * their level-1 data.
 */
using RenriVo.Base;
using Player.Bg;
using Player.Hero;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenriVo.GUI.Windows {
    public class BgInfoGuildHallWindow : BaseSystem.BaseWindow {
        BgInfoTable         _bgInfoTable;

        public GameObject bgThumbnailParent;
        public UILabel bgCommonDesc;

        public UIGrid grid; 

        public GameObject hitpointsGo;
        public GameObject troopCapacityGo; 
        
        public UILabel windowTitle;

        /// <summary>
        /// Hit points of the type's highest-level product table, used as the full scale of the hit
        /// points row.
        /// </summary>
        int _maxHp;

        public BgInfoGuildHallWindow() {}

        public override void Init(object windowInitArg) {
            base.Init(windowInitArg);
        }

        public override void Close() {
            base.Close();

        }

        public void SetBgInfoWindow(Player.Bg.BgObject selectedBuilding) {
            // 건물이 생성 가능한 buildingBg인지 bgInfo에 넘어오는 bg 검증.  
            if (selectedBuilding.bgProductTable.level <= 0) {
                // 1레벨의 정보(커밍순 info) 등록 해줌
                SetInfoGrid(selectedBuilding, false);

                // 제목 텍스트
                windowTitle.text = String.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel)
                        , selectedBuilding.bgProductTable.name, 1);
            }
            else {
                SetInfoGrid(selectedBuilding);

                // 다음 업그레이드 있으면
                if (Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null) {
                    // 제목 텍스트
                    windowTitle.text = String.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel)
                        , selectedBuilding.bgProductTable.name, selectedBuilding.bgProductTable.level);
                }
                else {
                    windowTitle.text = selectedBuilding.bgProductTable.name;
                }
            }
            bgCommonDesc.text = selectedBuilding.bgProductTable.desc;
        }

        /// <summary>
        /// Passing isNotZeroLevel as false requires the building type to have a level-1 product
        /// table; ElementAt(0) throws when none exists.
        /// </summary>
        void SetInfoGrid(Player.Bg.BgObject selectedBuilding, bool isNotZeroLevel = true) {
            Player.Bg.BgProductTable productTable;

            if (isNotZeroLevel) { // 레벨이 0보다 크면
                productTable = selectedBuilding.bgProductTable;
            }
            else {  // 레벨이 0이면
                productTable = Player.Bg.BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType].Where(productTable_ => productTable_.level == 1).ElementAt(0);
            }

            // Clearing the parent first keeps a single thumbnail when the window is filled again.
            RenriVoUtility.DeleteChildObject(bgThumbnailParent, true);
            GameObject tfBgThumbnail = GameObject.Instantiate(productTable.thumbnailPrefab) as GameObject;
            tfBgThumbnail.transform.parent = bgThumbnailParent.transform;
            tfBgThumbnail.transform.localPosition = Vector3.zero;
            tfBgThumbnail.transform.localScale = Vector3.one;
                        
            _bgInfoTable = Player.Bg.BgTable.instance.bgInfoTables[selectedBuilding.bgType];
            
            // Sorts a copy so the shared table list keeps its order, and the last entry then has
            // the highest level: levels 1 to 5 with hp 400 to 1200 give _maxHp 1200.
            List<Player.Bg.BgProductTable> productTablesSortingByLevel = new List<Player.Bg.BgProductTable>(Player.Bg.BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType]);
            productTablesSortingByLevel.Sort(delegate(Player.Bg.BgProductTable cmp1, Player.Bg.BgProductTable cmp2) {
                return cmp1.level.CompareTo(cmp2.level);
            });
            _maxHp = productTablesSortingByLevel[productTablesSortingByLevel.Count - 1].hp;
            
            hitpointsGo.SetActive(_bgInfoTable.showHitpoints);

            // The row compares the shown level's hp with _maxHp; the same flag gates both
            // visibility and filling, so a hidden row is never filled.
            if (_bgInfoTable.showHitpoints) hitpointsGo.GetComponent<BuildingMenu.InfoGridSetting>().SetInfoGridComponent(productTable.hp, _maxHp);
            
            troopCapacityGo.SetActive(_bgInfoTable.showTroopCapacity);

            // Capacity is passed as both values, so the row shows the shown level's capacity
            // against itself.
            if (_bgInfoTable.showTroopCapacity) troopCapacityGo.GetComponent<BuildingMenu.InfoGridSetting>().SetGridCapacityComponent(productTable.capacity, productTable.capacity);

            // Flags the grid to reposition its children, because the set of visible rows may have
            // changed.
            grid.repositionNow = true;
        }

        void DestroyHeroModel(HeroObject heroObject) {
            // Destroys the given hero's game object; a null hero is ignored.
            if (heroObject != null) {
                heroObject.DestroyHeroGo();
                heroObject = null;
            }
        }

        /// <summary>
        /// 길드홀 info 윈도우 닫기 버튼 클릭
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton() {
            // Pops only this window from the window manager.
            BaseSystem.WindowManager.instance.PopWindow(null);
        }
    }
}
