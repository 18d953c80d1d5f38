/*
 * Reports the condition met when any background object of targetBgType has reached targetLevel or
 * is being upgraded. A null or empty type name falls back to BgType.NONE, and any other name is
 * upper-cased before parsing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.Controller;

namespace Player.Guide
{
	public class GuideUpgradeBg : GuideBase 
	{
		// Field
		public string targetBgType;
		public int targetLevel;

		// Constructor
		public GuideUpgradeBg()
		{
			
		}

		// Public methods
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
			if(string.IsNullOrEmpty(targetBgType) == false)
			{
				bgType = (BgType)Enum.Parse(typeof(BgType), targetBgType.ToUpper());
			}

			List<BgObject> bgObjList = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(bgType);
			// The first qualifying object ends the check, and an empty list yields false.
			foreach(BgObject bgObj in bgObjList)
			{
				if(bgObj.bgProductTable.level >= targetLevel)
				{
					return true;
				}

				if((bgObj is IBgUpgradable) && (bgObj as IBgUpgradable).isBeingUpgraded)
				{
					return true;
				}
			}

			return false;
		}
	}
}
