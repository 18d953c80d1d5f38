/*
 * Fills one ship entry from a product table row: a localized level text, or a locked text for
 * levels below 1, then a fresh instance of the row's thumbnail prefab placed in the image
 * container.
 */
using RenriVo.Base;
using LocalizationSystem;
using Player.Bg;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Ship
{
    public class EachShipInfo : MonoBehaviour
    {
        public UILabel shipLevel;
        public GameObject shipImageParent;

        public void EachShipInfoSetting(BgProductTable bgProductTable)
        {
            if (bgProductTable.level >= 1)
            {
                shipLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_ArmyshipLv), bgProductTable.level);
            }
            else
            {
                shipLevel.text = LocalizationTable.instance.GetString(LocalizationType.BuildHud_ArmyshipLock);
            }

            // Clearing the container first keeps a single thumbnail when the entry is set again.
            RenriVoUtility.DeleteChildObject(shipImageParent, true);
            var image = Instantiate(bgProductTable.thumbnailPrefab) as GameObject;
            image.transform.parent = shipImageParent.transform;
            // Resetting local position and scale after reparenting centers the thumbnail at unit
            // size.
            image.transform.localPosition = Vector3.zero;
            image.transform.localScale = Vector3.one;
        }
    }
}
