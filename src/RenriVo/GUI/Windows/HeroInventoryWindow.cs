/*
 * Lists the player's equipment items and equipment vouchers as grid cells and shows a
 * used-over-total capacity label. RefreshInventory rebuilds everything from the player's inventory
 * data. SetSortType filters and orders the list, and the current sort direction decides the final
 * sequence. ReverseSortingType flips that direction, updates its label and rebuilds.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.Components;
using Player.Inventory;
using LocalizationSystem;
using Player.Hero;
using System.Linq;

namespace RenriVo.GUI.Windows
{
	public class HeroInventoryWindow : BaseWindow 
	{
		public GameObject inventoryGridContentPrefab;

        public UIDraggablePanel inventoryPanel;
        public UIGrid inventoryGrid;
        public UILabel inventoryCapacity;
        public UILabel sortTypeLabel;
        /// <summary>
        /// The filtered, ordered items currently shown; the index of each entry matches the
        /// currentIndex given to its grid cell.
        /// </summary>
        public List<InventoryItem>  itemList = new List<InventoryItem>();
        /// <summary>
        /// The grid cells created by the last refresh, in the same order as itemList.
        /// </summary>
        private List<InventoryGridContent> _itemGridList = new List<InventoryGridContent>();
        private bool _isDescending = true;
        private Vector3 _prevPosition;
        float cellHeight;

        /// <summary>
        /// Resets the order to descending on every open, then builds the list.
        /// </summary>
        public override void  Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            _isDescending = true;
            sortTypeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InventoryWindow_Descending);
            cellHeight = inventoryGrid.cellHeight;
            RefreshInventory();
        }

        public override void Close()
        {
            base.Close();
        }

        public void RefreshInventory()
        {
            _itemGridList.Clear();
            itemList.Clear();
            // The first transform returned is the grid itself, which is skipped; every cell from a
            // previous refresh is detached and destroyed.
            Transform[] _refreshGridChildRemoveList = inventoryGrid.GetComponentsInChildren<Transform>(true);
            int y = 0;
            foreach (Transform _child in _refreshGridChildRemoveList)
            {
                y++;
                if (y == 1)
                    continue;
                _child.parent = null;
                GameObject.Destroy(_child.gameObject);
            }

            //# 장비 쿠폰 리스팅
            itemList = Main.instance.myPlayerDataManager.playerData.inventoryData.equipments.ToList();
            // Must run before the cells are created, because it replaces itemList with the
            // filtered, ordered sequence that the loop below walks.
            SetSortType();

            for (int i = 0; i < itemList.Count; i++)
            {
                GameObject _gridObj = Instantiate(inventoryGridContentPrefab) as GameObject;
                InventoryGridContent _gridContent = _gridObj.GetComponent<InventoryGridContent>();
                _gridContent.transform.parent = inventoryGrid.transform;
                _gridContent.transform.localScale = Vector3.one;
                _gridContent.transform.localPosition = Vector3.zero;
                _gridContent.itemData = itemList[i];
                _gridContent.currentIndex = i;
                _itemGridList.Add(_gridContent);
            }

            inventoryGrid.repositionNow = true;
            // Scrolls the panel back to its start after the rebuild.
            inventoryPanel.SetDragAmount(0, 0, false);
            SetInventoryCapacity();
        }
        /// <summary>
        /// Splits items into equipment (or wing) items that have an equipment table and vouchers
        /// that have a voucher table; any item matching neither is dropped from the list. The
        /// lambda parameters are named in reverse, so both sorts put the highest grade first.
        /// Equipment ties go to the grade of the owning hero type, and voucher ties go to
        /// heroGrade.
        /// </summary>
        void SetSortType()
        {
            //# GRADE 순서대로 정렬
            List<InventoryItem> _sortedList = itemList.Where((InventoryItem items) => { 
                return (items.type == InventoryItemType.EQUIPMENT || items.type == InventoryItemType.WING) && HeroTable.instance.GetEquipmentProductTable(items.productTableId) != null; 
            }).ToList();

            _sortedList.Sort(new System.Comparison<InventoryItem>((InventoryItem cmp2, InventoryItem cmp1) =>
            {
                HeroEquipmentProductTable _cmp1 = HeroTable.instance.GetEquipmentProductTable(cmp1.productTableId);
                HeroEquipmentProductTable _cmp2 = HeroTable.instance.GetEquipmentProductTable(cmp2.productTableId);

                HeroProductTable _cmp3 = HeroTable.instance.GetHeroProductTable(HeroTable.instance.GetHeroType(cmp1.productTableId));
                HeroProductTable _cmp4 = HeroTable.instance.GetHeroProductTable(HeroTable.instance.GetHeroType(cmp2.productTableId));

                if (_cmp1.grade == _cmp2.grade)
                    return _cmp3.grade.CompareTo(_cmp4.grade);
                else
                    return _cmp1.grade.CompareTo(_cmp2.grade);
            }));

            List<InventoryItem> _sortedList1 = itemList.Where((InventoryItem items) => { 
                return items.type != InventoryItemType.EQUIPMENT && items.type != InventoryItemType.WING && HeroTable.instance.GetHeroEquipmentVoucherTable(items.productTableId) != null; 
            }).ToList();

            _sortedList1.Sort(new System.Comparison<InventoryItem>((InventoryItem cmp2, InventoryItem cmp1) =>
            {
                HeroEquipmentVoucherTable _cmp1 = HeroTable.instance.GetHeroEquipmentVoucherTable(cmp1.productTableId);
                HeroEquipmentVoucherTable _cmp2 = HeroTable.instance.GetHeroEquipmentVoucherTable(cmp2.productTableId);

                if (_cmp1.equipmentGrade == _cmp2.equipmentGrade)
                    return _cmp1.heroGrade.CompareTo(_cmp2.heroGrade);
                else
                    return _cmp1.equipmentGrade.CompareTo(_cmp2.equipmentGrade);
            }));
            itemList.Clear();

            // Descending puts equipment before vouchers, and ascending reverses the whole
            // sequence. Equipment grades 3 and 1 with a grade-2 voucher give [eq3, eq1, v2]
            // descending and [v2, eq1, eq3] ascending.
            if(_isDescending)
            {
                for(int i = 0; i < _sortedList.Count; i++)
                    itemList.Add(_sortedList[i]);
                for(int i = 0; i < _sortedList1.Count; i++)
                    itemList.Add(_sortedList1[i]);
                
            }
            else
            {
                for(int i = _sortedList1.Count - 1; i >= 0; i--)
                    itemList.Add(_sortedList1[i]);
                for(int i = _sortedList.Count - 1; i >= 0; i--)
                    itemList.Add(_sortedList[i]);
            }
        }
        void SetInventoryCapacity()
        {
            int _availableSpace = Main.instance.myPlayerDataManager.playerData.inventoryData.availableSpace;
            int _totalSpace = Main.instance.myPlayerDataManager.playerData.inventoryData.inventorySlotCount;
            // Used slots are total minus available, so 50 slots with 12 free shows "38 / 50".
            inventoryCapacity.text = string.Format("{0} / {1}", _totalSpace - _availableSpace, _totalSpace);
        }
        
        public void UseInventoryItem(int index)
        {
        }
        /// <summary>
        /// Toggles the direction, shows the matching localized label and rebuilds the grid in the
        /// new order.
        /// </summary>
        void ReverseSortingType()
        {
            _isDescending = !_isDescending;
            if(_isDescending)
                sortTypeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InventoryWindow_Descending);
            else
                sortTypeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InventoryWindow_Ascending);
            RefreshInventory();
        }

        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }
    }
}
