/*
 * Fills an info panel for a selected building. SetBgInfoWindow sets the title and description and
 * calls SetInfoGrid to rebuild the thumbnail and the hitpoint and troop-capacity rows. A building
 * at level zero or below is shown with its level-1 product table. The hitpoint bar is scaled
 * against the highest-level product table of the building's type, so it reads as the current value
 * out of the top level.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using Player.Bg;
using Player.Hero;

public class BgInfoGuildHallWindow : BaseWindow
{
	private Player.Bg.BgInfoTable _bgInfoTable;

	public GameObject bgThumbnailParent = null;
	public UILabel bgCommonDesc = null;
	public UIGrid grid = null;
	public GameObject hitpointsGo = null;
	public GameObject troopCapacityGo = null;
	public UILabel windowTitle = null;

	/// <summary>
	/// Hit points of the highest-level product table for the current building type, used as the bar
	/// maximum and recomputed on every SetInfoGrid call.
	/// </summary>
	private int _maxHp = 0;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
	}

	public override void Close()
	{
		base.Close();
	}

	public void SetBgInfoWindow(Player.Bg.BgObject selectedBuilding)
	{
        // A level of zero or below means the building has no real level yet, so the grid uses the
        // level-1 table and the title shows level 1.
        if (selectedBuilding.bgProductTable.level <= 0)
        {
            this.SetInfoGrid(selectedBuilding, false);
            this.windowTitle.text = string.Format
                                        (
                                            LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel),
                                            selectedBuilding.bgProductTable.name,
                                            1
                                        );
        }
        else
        {
            this.SetInfoGrid(selectedBuilding, true);
            // When no further upgrade table exists, the building is at its top level, so the title
            // shows the plain name without a level number.
            if (Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null)
            {
                this.windowTitle.text = string.Format
                                            (
                                                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel),
                                                selectedBuilding.bgProductTable.name,
                                                selectedBuilding.bgProductTable.level
                                            );
            }
            else
            {
                this.windowTitle.text = selectedBuilding.bgProductTable.name;
            }
        }
		this.bgCommonDesc.text = selectedBuilding.bgProductTable.desc;
	}

    private void SetInfoGrid(Player.Bg.BgObject selectedBuilding, bool isNotZeroLevel = true)
	{
        Player.Bg.BgProductTable currentBgProductTable;

		// The fallback takes the first product table of this type whose level is exactly 1;
		// ElementAt(0) throws if the type has none.
		if(isNotZeroLevel) currentBgProductTable = selectedBuilding.bgProductTable;
		else currentBgProductTable = Player.Bg.BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType].Where((productTable) => productTable.level == 1).ElementAt(0);

        // Old thumbnails are removed first so that repeated calls leave only one under the parent;
        // the new instance is then placed at the parent's origin at unit scale.
        RenriVoUtility.DeleteChildObject(this.bgThumbnailParent, true);
        GameObject bgThumbnailGo = Instantiate(currentBgProductTable.thumbnailPrefab) as GameObject;
        bgThumbnailGo.transform.parent = this.bgThumbnailParent.transform;
        bgThumbnailGo.transform.localPosition = Vector3.zero;
        bgThumbnailGo.transform.localScale = Vector3.one;

        this._bgInfoTable = Player.Bg.BgTable.instance.bgInfoTables[selectedBuilding.bgType];
		// The shared product list is copied before sorting so the table data keeps its own order.
		// After the ascending sort by level, the last entry is the highest level; for example,
		// levels 3, 1, 2 become 1, 2, 3, and the level-3 hp becomes the maximum. The type needs at
		// least one product table, or the index becomes -1.
		List<Player.Bg.BgProductTable> sortedTable = new List<Player.Bg.BgProductTable>(Player.Bg.BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType]);
        sortedTable.Sort
        (
            delegate(Player.Bg.BgProductTable cmp1, Player.Bg.BgProductTable cmp2)
            {
                return cmp1.level.CompareTo(cmp2.level);
            }
        );
        this._maxHp = sortedTable[sortedTable.Count - 1].hp;

        this.hitpointsGo.SetActive(this._bgInfoTable.showHitpoints);
        if (this._bgInfoTable.showHitpoints)
        {
            this.hitpointsGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                            (
                                                                currentBgProductTable.hp,
                                                                this._maxHp
                                                            );
        }

        this.troopCapacityGo.SetActive(this._bgInfoTable.showTroopCapacity);
        if (this._bgInfoTable.showTroopCapacity)
        {
            // Capacity is passed as both value and limit, so the row shows the capacity as a full
            // count.
            this.troopCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                (
                                                                    currentBgProductTable.capacity,
                                                                    currentBgProductTable.capacity
                                                                );
        }

        // Rows were just shown or hidden, so the grid is asked to lay itself out again.
        this.grid.repositionNow = true;
	}

	private void DestroyHeroModel(HeroObject heroObject)
	{
		if (heroObject != null)
		{
			heroObject.DestroyHeroGo();
			heroObject = null;
		}
	}

	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow(null);
	}
}
