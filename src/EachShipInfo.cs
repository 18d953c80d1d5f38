/*
 * Fills one ship entry with a level label, or a locked label when the level is below 1. It also
 * places a fresh copy of the ship's thumbnail prefab under the image parent.
 */
using UnityEngine;
using LocalizationSystem;
using RenriVo.Base;

public class EachShipInfo : MonoBehaviour {

    public UILabel shipLevel;
    public GameObject shipImageParent;

    public void EachShipInfoSetting(Player.Bg.BgProductTable bgProductTable) {
        if(bgProductTable.level >= 1){
            shipLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_ArmyshipLv), bgProductTable.level);
        } else {
            shipLevel.text = LocalizationTable.instance.GetString(LocalizationType.BuildHud_ArmyshipLock);
        }

        RenriVoUtility.DeleteChildObject(shipImageParent);

        GameObject obj = Instantiate(bgProductTable.thumbnailPrefab) as GameObject;
        // Setting the parent keeps the world transform, so local position and scale are reset to
        // put the thumbnail at the parent's origin at unit size.
        obj.transform.parent = shipImageParent.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
    }


}
