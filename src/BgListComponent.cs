/*
 * Builds one entry of an editing list for a BgObject. Init finds the EditHud through
 * NguiController, puts a thumbnail prefab under this transform, fills the level and count labels,
 * and turns on one category background. A click on the entry is passed to
 * EditHud.OnClickBgListComponent with this component, so the HUD can read bgObject and count.
 * Clicks reach the HUD only after Init has found it.
 */
using Player.Bg;
using UnityEngine;

public class BgListComponent : MonoBehaviour
{
    public UILabel levelLabel;
    public UILabel countLabel;

    public GameObject bgNormalBackgroundGo;
    public GameObject bgDefenseBackgroundGo;
    public GameObject bgResourceBackgroundGo;
    public GameObject bgWallBackgroundGo;

    private BgObject _bgObject;
    public BgObject bgObject
    {
        get { return _bgObject; }
        private set { _bgObject = value; }
    }

    private EditHud _editHud;

    /// <summary>
    /// Starts at 1. The setter also rewrites the label as "x N", so assigning 3 shows "x 3".
    /// </summary>
    private int _count = 1;
    public int count
    {
        get { return _count; }
        set
        {
            _count = value;
            countLabel.text = "x " + _count.ToString();
        }
    }

    public bool Init(BgObject bgObject)
    {
        // If the HUD component can't be found, Init returns false before storing bgObject or
        // building any visuals, so the caller sees the failure.
        _editHud = NguiController.instance.editHud.GetComponent<EditHud>();
        if (_editHud == null)
        {
            return false;
        }

        this._bgObject = bgObject;

        // A level-0 object shows the thumbnail of the table that GetNextUpgradeBgProductTable
        // returns and is labelled "Lv 1". Any other level shows its own table's thumbnail and
        // level. Either way the thumbnail sits at unit scale, at local z -2.
        if (bgObject.bgProductTable.level == 0)
        {
            BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
            BgProductTable nextBgTable = bgData.GetNextUpgradeBgProductTable(bgObject.bgProductTable);
            GameObject go = Instantiate(nextBgTable.thumbnailPrefab) as GameObject;
            go.transform.parent = transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(0, 0, -2);
            levelLabel.text = "Lv " + 1;
        }
        else
        {
            GameObject go = Instantiate(bgObject.bgProductTable.thumbnailPrefab) as GameObject;
            go.transform.parent = transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(0, 0, -2);
            levelLabel.text = "Lv " + bgObject.bgProductTable.level;
        }
        countLabel.text = "x " + _count;

        // Only one of the four backgrounds is activated, and NONE shares the wall background. The
        // object is renamed to category plus level, e.g. DEFENSE_3. A level-0 object keeps 0 in
        // its name even though its label reads Lv 1.
        switch (bgObject.bgResourceTable.bgTargetCategoryType)
        {
            case BgTargetCategoryType.NORMAL:
                bgNormalBackgroundGo.SetActive(true);
                transform.name = string.Format("NORMAL_" + bgObject.bgProductTable.level);
                break;
            case BgTargetCategoryType.DEFENSE:
                bgDefenseBackgroundGo.SetActive(true);
                transform.name = string.Format("DEFENSE_" + bgObject.bgProductTable.level);
                break;
            case BgTargetCategoryType.RESOURCE:
                bgResourceBackgroundGo.SetActive(true);
                transform.name = string.Format("RESOURCE_" + bgObject.bgProductTable.level);
                break;
            case BgTargetCategoryType.NONE:
            case BgTargetCategoryType.WALL:
                bgWallBackgroundGo.SetActive(true);
                transform.name = string.Format("WALL_" + bgObject.bgProductTable.level);
                break;
        }
        return true;
    }

    private void OnDestroy()
    {
        _editHud = null;
    }

    /// <summary>
    /// Does nothing while _editHud is null, that is, before a successful Init or after OnDestroy.
    /// </summary>
    private void OnClickBgListComponent()
    {
        if (_editHud != null)
        {
            _editHud.OnClickBgListComponent(this);
        }

    }
}
