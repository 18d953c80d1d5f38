/*
 * Shows an upgrade's current and next values as two bars of max, e.g. 40 and 60 of 100 give 0.4
 * and 0.6, with a label showing the current value and the gain.
 */
using UnityEngine;
using LocalizationSystem;

namespace RenriVo.GUI.Windows;

public class UpgradeProgressBarSetting : MonoBehaviour {

    public UISlider bar;
    public UISlider nextBar;
    public UILabel infoLabel;
    public string infoType;

    public void ProgressBarSetting(float current,float next, float max)
    {
        bar.sliderValue = current / max;
        nextBar.sliderValue = next / max;

        infoLabel.text = string.Format(LocalizationTable.instance.GetString(infoType), current, (next - current));
    }

}
