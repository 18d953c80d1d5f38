/*
 * Lists the player's equipment inventory as a scrolling grid, with one prefab row per item.
 * RefreshInventory rebuilds everything: it clears the old rows, copies the inventory, reorders it
 * through SetSortType, spawns rows numbered by position and updates the used / limit label.
 * UseInventoryItem removes a single row in place instead of rebuilding. ReverseSortingType flips
 * the order flag and rebuilds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Player.Inventory;
using Player.Hero;
using LocalizationSystem;

public class HeroInventoryWindow : BaseWindow
{
    public GameObject inventoryGridContentPrefab;
    public UIDraggablePanel inventoryPanel;
    public UIGrid inventoryGrid;
    public UILabel inventoryCapacity;
    public UILabel sortTypeLabel;

    /// <summary>
    /// Rows in display order. A row's index must equal its position in this list, which
    /// UseInventoryItem restores after a removal.
    /// </summary>
    private List<InventoryGridContent> _itemGridList = new List<InventoryGridContent>();
    public List<InventoryItem> itemList = new List<InventoryItem>();
    private Vector3 _prevPosition;
    /// <summary>
    /// Grid row height captured in Init, used to slide rows up after one is removed.
    /// </summary>
    private float cellHeight;
    private bool _isDescending = true;
    public override void Init(object windowInitArg)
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
        // Skips the first transform, which is the grid itself. Children are detached before
        // Destroy so the reposition below sees only the new rows.
        Transform[] childTransforms = inventoryGrid.GetComponentsInChildren<Transform>(true);
        var i = 0;
        foreach (Transform child in childTransforms)
        {
            i++;
            if (i == 1) continue;
            child.parent = null;
            Destroy(child.gameObject);
        }

        itemList = Main.instance.myPlayerDataManager.playerData.inventoryData.equipments.ToList();

        SetSortType();

        var index = 0;
        foreach (var item in itemList)
        {
            var inventoryGridObj = Instantiate(inventoryGridContentPrefab) as GameObject;
            var inventoryGridContent = inventoryGridObj.GetComponent<InventoryGridContent>();
            inventoryGridContent.transform.parent = inventoryGrid.transform;
            inventoryGridContent.transform.localScale = Vector3.one;
            inventoryGridContent.transform.localPosition = Vector3.zero;
            inventoryGridContent.Init(item, index);
            _itemGridList.Add(inventoryGridContent);
            index++;
        }
        inventoryGrid.repositionNow = true;
        // Scrolls back to the start after every rebuild.
        inventoryPanel.SetDragAmount(0, 0, false);
        SetInventoryCapacity();
    }

    /// <summary>
    /// Both Sort delegates take their parameters in reverse order, so each list comes out
    /// descending. Equipment sorts by item grade, with ties broken by the owning hero's grade.
    /// Vouchers sort by equipment grade, with ties broken by hero grade. Items in neither group are
    /// dropped. Ascending order is the whole list reversed: equipment grades 3 and 1 plus a grade-2
    /// voucher give 3, 1, voucher when descending and voucher, 1, 3 when ascending. List.Sort is
    /// unstable, so items tied on both keys have no fixed order.
    /// </summary>
    void SetSortType()
    {
        var equipmentList = itemList.Where(items => items.type == InventoryType.EQUIPMENT && HeroTable.instance.GetEquipmentProductTable(items.productTableId) != null).ToList();

        equipmentList.Sort(delegate (InventoryItem cmp2, InventoryItem cmp1)
        {
            var heroEquipment1 = HeroTable.instance.GetEquipmentProductTable(cmp1.productTableId);
            var heroEquipment2 = HeroTable.instance.GetEquipmentProductTable(cmp2.productTableId);
            var cmp1HeroProductTable = HeroTable.instance.GetHeroProductTable(HeroTable.instance.GetHeroType(cmp1.productTableId));
            var cmp2HeroProductTable = HeroTable.instance.GetHeroProductTable(HeroTable.instance.GetHeroType(cmp2.productTableId));
            if (heroEquipment1.grade == heroEquipment2.grade) return cmp1HeroProductTable.grade.CompareTo(cmp2HeroProductTable.grade);
            return heroEquipment1.grade.CompareTo(heroEquipment2.grade);
        });

        var voucherList = itemList.Where(items => items.type != InventoryType.EQUIPMENT && HeroTable.instance.GetHeroEquipmentVoucherTable(items.productTableId) != null).ToList();
        voucherList.Sort(delegate (InventoryItem cmp2, InventoryItem cmp1)
        {
            Player.Hero.HeroEquipmentVoucherTable heroEquipmentVoucher1 = HeroTable.instance.GetHeroEquipmentVoucherTable(cmp1.productTableId);
            Player.Hero.HeroEquipmentVoucherTable heroEquipmentVoucher2 = HeroTable.instance.GetHeroEquipmentVoucherTable(cmp2.productTableId);
            if (heroEquipmentVoucher1.equipmentGrade == heroEquipmentVoucher2.equipmentGrade) return heroEquipmentVoucher1.heroGrade.CompareTo(heroEquipmentVoucher2.heroGrade);
            return heroEquipmentVoucher1.equipmentGrade.CompareTo(heroEquipmentVoucher2.equipmentGrade);
        });

        itemList.Clear();

        if (_isDescending)
        {
            for (var i = 0; i < equipmentList.Count; i++)
                itemList.Add(equipmentList[i]);
            for (var i = 0; i < voucherList.Count; i++)
                itemList.Add(voucherList[i]);
        }
        else
        {
            for (var i = voucherList.Count - 1; i >= 0; i--)
                itemList.Add(voucherList[i]);
            for (var i = equipmentList.Count - 1; i >= 0; i--)
                itemList.Add(equipmentList[i]);
        }
    }

    void SetInventoryCapacity()
    {
        var availableCount = Main.instance.myPlayerDataManager.playerData.inventoryData.availableSpace;
        var limitCount = ConfigDataTable.instance.equipmentLimitCount;
        // Shows used slots against the limit, so a limit of 50 with 12 free reads 38 / 50.
        inventoryCapacity.text = string.Format("{0} / {1}", limitCount - availableCount, limitCount);
    }

    /// <summary>
    /// Ignores any index past the end. Only the row list changes here; itemList keeps the entry
    /// until the next refresh. Rows after the removed one are renumbered and each moved up one
    /// cellHeight by hand, without a grid reposition.
    /// </summary>
    public void UseInventoryItem(int index)
    {
        if (index > _itemGridList.Count - 1)
            return;
        Destroy(_itemGridList[index].gameObject);
        _itemGridList.RemoveAt(index);

        for (var i = index; i < _itemGridList.Count; i++)
        {
            _itemGridList[i].SetIndex(i);
            _itemGridList[i].gameObject.transform.localPosition += new Vector3(0, cellHeight, 0);
        }
        SetInventoryCapacity();
    }

    /// <summary>
    /// Flips the order, updates the label and rebuilds, because SetSortType reads _isDescending.
    /// </summary>
    void ReverseSortingType()
    {
        _isDescending = !_isDescending;
        if (_isDescending)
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
