/*
 * Fills the troop information window from one TroopProductTable entry. SetTroopInfo gathers every
 * table entry of the same troop type and takes the last one as the maximum level. It then passes
 * current and maximum values to setters that write the labels and fill each progress bar as a
 * current/max ratio. The other setters write the pose texture, title, description and fixed
 * properties such as target type, housing space, training time and movement speed.
 */
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using LocalizationSystem;
using Player.Troop;
using StringKey;
using UnityEngine;

public class TroopInfoWindow : BaseWindow
{
    private const int HOUR = 60 * 60;

    private const int MINUTE = 60;
    
    public UILabel infoTitle;
    public UITexture troopPose;
    public UILabel troopDesc;

    public UILabel dpsLabel;
    public UISlider dpsProgressBar;
    public UILabel hpLabel;
    public UISlider hpProgressBar;
    public UILabel trainingCostLabel;
    public UISlider trainingCostProgressBar;
    
    public UILabel favoriteTarget;
    public UILabel damageType;
    public UILabel target;
    public UILabel housingSpace;
    public UILabel trainingTime;
    public UILabel movementSpeed;

    private float _maxBarScale;
    
    public override void Init(object windowInitArg)
    {
         base.Init(windowInitArg);
    }

    public override void Close()
    {
        base.Close();
    }

    void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow(null);
    }

    /// <summary>
    /// A null entry leaves the window unchanged.
    /// </summary>
    public void SetTroopInfo(TroopProductTable currentTroopProductTable)
    {
        if (currentTroopProductTable == null) return;

        // These are all entries sharing the troop type, in the table's enumeration order. The last
        // of them is read as the max-level reference for every bar.
        IEnumerable<TroopProductTable> troopProductTableValues =
            TroopTable.instance.troopProductTables.Where(
                (troopInfos) =>
                    troopInfos.Value.troopResourceTable.troopType == currentTroopProductTable.troopResourceTable.troopType)
                .Select((troopInfos) => troopInfos.Value);

        List<TroopProductTable> troopProductTables = troopProductTableValues.ToList();
            
        // DPS is damage divided by attack interval, rounded to an int; damage 30 with interval 1.5
        // gives 20.
        int maxLevelAttackPower = Mathf.RoundToInt(troopProductTables[troopProductTables.Count - 1].attackDamage /
                                             troopProductTables[troopProductTables.Count - 1].attackInterval);
        int maxLevelHp = troopProductTables[troopProductTables.Count - 1].hp;
        int maxLevelRequiredResource = troopProductTables[troopProductTables.Count - 1].trainNectar;

        int currentRequiredResource = currentTroopProductTable.trainNectar;
        
        SetTroopPose(currentTroopProductTable);
        SetTitle(currentTroopProductTable.name, currentTroopProductTable.level);
        SetTroopDesc(currentTroopProductTable.desc);
        SetDps(Mathf.RoundToInt(currentTroopProductTable.attackDamage / currentTroopProductTable.attackInterval),
            maxLevelAttackPower);
        SetHp(currentTroopProductTable.hp, maxLevelHp);
        SetTrainingCost(currentRequiredResource, maxLevelRequiredResource);
        SetProperty(currentTroopProductTable);
    }
    
    public void SetTroopPose(TroopProductTable currentTroopProductTable)
    {
        troopPose.mainTexture = currentTroopProductTable.troopPose;
    }

    public void SetTroopDesc(string desc)
    {
        troopDesc.text = desc;
    }
    
    public void SetTitle(string name, int level)
    {
        this.infoTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Title_NameLevel), name, level);
    }
    
    public void SetDps(int currentDps, int maxDps)
    {
        dpsLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_Dps), currentDps);
        // The bar fill is the share of the max-level value, so 20 of 40 DPS fills half and the max
        // level itself fills the whole bar.
        dpsProgressBar.sliderValue = (float)currentDps / (float)maxDps;
    }

    public void SetHp(int currentHp, int maxHp)
    {
        hpLabel.text =  string.Format(LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_Hp), currentHp);
        hpProgressBar.sliderValue = (float)currentHp / (float)maxHp;
    }

    public void SetTrainingCost(int currentTrainingCost, int maxTrainingCost)
    {
        trainingCostLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_TrainingCost), currentTrainingCost);
        trainingCostProgressBar.sliderValue = (float)currentTrainingCost / (float)maxTrainingCost;
    }

    public void SetProperty(TroopProductTable currentTroopProductTalbe)
    {
        favoriteTarget.text = currentTroopProductTalbe.localizedFavoriteTarget;
        damageType.text = currentTroopProductTalbe.isSplashAttack ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle);

        // A troop that attacks air and ground shows Both, one that attacks air only shows Air, and
        // any troop that does not attack air shows Ground.
        target.text = currentTroopProductTalbe.isAttackAir ? currentTroopProductTalbe.isAttackGround ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeBoth) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAir) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeGround);
        housingSpace.text = currentTroopProductTalbe.housingSpace.ToString();
        // trainTime is turned into a short duration string by the server timestamp's
        // remaining-time formatter.
        trainingTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(currentTroopProductTalbe.trainTime);
        movementSpeed.text = currentTroopProductTalbe.movementSpeed.ToString();
    }
}
