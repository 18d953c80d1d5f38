/*
 * A guide step whose condition is met once the player's background data holds at least count
 * objects of the configured type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Player;
using Player.Bg;


namespace Player.Guide
{
    public class GuideBuildBg : GuideBase
    {
        public string targetBgType;
        private GameObject _guideArrow = null;
        public int count = 1;

        public GuideBuildBg()
        {

        }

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
            // An empty or null targetBgType leaves NONE; other text is upper-cased before parsing,
            // and a name not in BgType makes Enum.Parse throw.
            BgType bgType = BgType.NONE;
            if (!string.IsNullOrEmpty(targetBgType))
                bgType = (BgType)Enum.Parse(typeof(BgType), targetBgType.ToUpper());

            List<BgObject> bgObjectList = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(bgType);
            // With count 2 and one matching object this returns false; a null list also fails.
            if (bgObjectList == null || bgObjectList.Count < this.count)
                return false;

            return true;
        }
    }
}
