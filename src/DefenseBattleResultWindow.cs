/*
 * Shows the end of a defense mission: Init reads the mission controller's UI mode and shows the
 * win or lose panel, and the public update methods fill in the resource and destroyed counts. The
 * return button closes the mission controller.
 */
using UnityEngine;
using Player;
using Player.Unit;

public class DefenseBattleResultWindow : BaseWindow
{
    public GameObject[] resultGo;
    public GameObject obtainedGroup;
    public UILabel deployedLabel;
    public UILabel goldLabelUI;
    public UILabel nectarLabelUI;
    public UILabel destroyedRateLabelUI;

    private bool _isWin = false;

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        _isWin = Main.instance.defenseMissionController.uiMode == BattleController.UIModeType.WIN ? true : false;
        UpdateResultUI(_isWin);
    }

    public override void Close()
    {
        base.Close();
    }

    public void UpdateObtainedResources(int gold, int nectar)
    {
        goldLabelUI.text = gold.ToString();
        nectarLabelUI.text = nectar.ToString();
    }

    public void UpdateDestroyedRateUI(int totalAlive, int total)
    {
        deployedLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleResultWindow_DefenseKilled);
        destroyedRateLabelUI.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseHud_DestroyedRate), totalAlive, total);
    }

    public void UpdateResultUI(bool isWin)
    {
        foreach (GameObject gameObj in this.resultGo) gameObj.SetActive(false);

        // resultGo[0] is the win panel and resultGo[1] the other one; all panels are hidden first,
        // so at least two entries are needed.
        this.resultGo[(isWin == true) ? 0 : 1].SetActive(true);
    }


    void OnClickReturnHomeButton()
    {
        Main.instance.defenseMissionController.Close();
    }
}
