/*
 * Guide step that is satisfied once the player owns at least count objects of the bg type named by
 * targetBgType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Player.Bg;

public class GuideBuildBg : GuideBase
{
    public string targetBgType;
    public int count = 1;

    private GameObject _guideArrow;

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
            // The name is upper-cased before parsing, so mixed-case names match upper-case enum
            // members; an empty name queries BgType.NONE, and an unknown name makes Enum.Parse
            // throw.
            bgType = (BgType)Enum.Parse(typeof(BgType), targetBgType.ToUpper());
        }

        List<BgObject> myBuildBgObjectList = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(bgType);
        if (myBuildBgObjectList == null) return false;
        if (myBuildBgObjectList.Count < count) return false;

        return true;
    }
}
