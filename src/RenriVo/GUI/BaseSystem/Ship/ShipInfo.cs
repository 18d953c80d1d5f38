/*
 * Shows a troop count as localized "count of total" text and scales the gauge width to the same
 * fraction of its background's width.
 */
using LocalizationSystem;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Ship
{
    public class ShipInfo : MonoBehaviour
    {
        public UILabel troopCount;
        public Transform troopGauge;
        public Transform troopGaugeBackImage;

        public void Init(int count, int totalCount)
        {

            troopCount.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShipWindow_TroopCount), count.ToString(), totalCount.ToString());
            // With count 30, totalCount 120 and a background x-scale of 200, the gauge x-scale
            // becomes 50; y and z are kept.
            troopGauge.localScale = new Vector3(troopGaugeBackImage.localScale.x * ((float)count / totalCount), troopGauge.localScale.y, troopGauge.localScale.z);
        }
    }
}
