using UnityEngine;
using LocalizationSystem;

namespace RenriVo.GUI.BuildingMenu;

public class InfoGridSetting : MonoBehaviour {

    public UISlider bar;
    public UILabel infoLabel;

    public string infoType;

    /// <summary>
    /// The label gets only current, so the infoType string should use just {0}; a max of zero makes
    /// the float division give infinity or NaN rather than throwing.
    /// </summary>
    public void SetInfoGridComponent(int current, int max){
        bar.sliderValue = (float)current / (float)max;
        infoLabel.text = string.Format(LocalizationTable.instance.GetString(infoType),current);
    }

    /// <summary>
    /// Production rate with the VIP harvest bonus (a fraction, 0.1 for 10%): the bar compares the
    /// base rate with max, the label shows the rate with the bonus, e.g. 200 with 0.1 shows 220.
    /// </summary>
    public void SetInfoGridComponent_HavestBonus(int current, int max, float bonusPercent){
        bar.sliderValue = (float)current / (float)max;
        infoLabel.text = string.Format(LocalizationTable.instance.GetString(infoType), Mathf.FloorToInt(current * (1f + bonusPercent)));
    }

    /// <summary>
    /// The infoType string here takes {0} for current and {1} for capacity.
    /// </summary>
    public void SetGridCapacityComponent(int current, int capacity){
        bar.sliderValue = (float)current / (float)capacity;
        infoLabel.text = string.Format(LocalizationTable.instance.GetString(infoType), current, capacity);
    }
}
