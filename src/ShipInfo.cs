/*
 * Formats a troop count and total into localized text, and stretches a gauge to the same fraction
 * of its backing image's width.
 */
using UnityEngine;
using LocalizationSystem;


public class ShipInfo : MonoBehaviour
{
    ///////////////////////////////////////////////////////////////////////
    //// Var                                                             //
    ///////////////////////////////////////////////////////////////////////
    public UILabel troopCount;

    public Transform troopGauge;

    public Transform troopGaugeBackImage;

    ///////////////////////////////////////////////////////////////////////
    //// Methods                                                         //
    ///////////////////////////////////////////////////////////////////////
    public void Init(int count, int totalCount)
    {

        troopCount.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShipWindow_TroopCount), count.ToString(), totalCount.ToString());
        // Width = back image x scale x count / total, e.g. 30 of 60 over a 200-wide back gives
        // 100; y and z are kept. totalCount must be nonzero, as 0 makes the float ratio infinite
        // or NaN.
        troopGauge.localScale = new Vector3(troopGaugeBackImage.localScale.x * ((float)count / (float)totalCount), troopGauge.localScale.y, troopGauge.localScale.z);

    }
}
