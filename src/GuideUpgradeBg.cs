/*
 * Guide step that is satisfied when any owned object of the bg type named by targetBgType is at
 * targetLevel or above, or is being upgraded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;

public class GuideUpgradeBg : GuideBase
{
    public string targetBgType;
    public int targetLevel;

    public override void GuideStart()
    {
        base.GuideStart();
    }

    public override void GuideEnd()
    {
        base.GuideEnd();
    }

    public override bool IsGuideConditionSatisfied()
    {
        BgType bgType = BgType.NONE;
        if (!string.IsNullOrEmpty(targetBgType))
        {
            // Upper-cased before Enum.Parse; an empty name queries BgType.NONE.
            bgType = (BgType)Enum.Parse(typeof(BgType), targetBgType.ToUpper());
        }

        List<BgObject> myBgObjectList = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(bgType);
        // An upgrade in progress counts as done, so the step completes as soon as an upgrade
        // starts. Example: with targetLevel 3 and every object at level 2, the check passes only
        // if one of them is mid-upgrade.
        foreach (BgObject bgObject in myBgObjectList)
        {
            if (bgObject.bgProductTable.level >= targetLevel)
            {
                return true;
            }

            if (bgObject is IBgUpgradable && (bgObject as IBgUpgradable).isBeingUpgraded)
            {
                return true;
            }
        }

        return false;
    }
}
