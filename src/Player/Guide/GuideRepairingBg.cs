/*
 * Reports the condition met when any background object of targetBgType is being repaired, or when
 * at least minBgCountToConsiderAsRepaired of them have level 1 or above.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.Controller;

namespace Player.Guide
{
	public class GuideRepairingBg : GuideBase 
	{
		// Field
		public string targetBgType;
		public int minBgCountToConsiderAsRepaired;

		private GameObject _guideArrow;

		// Constructor
		public GuideRepairingBg()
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
				// The name is upper-cased before parsing, so lower-case config text matches
				// capitalized members. An unknown name makes Enum.Parse throw.
				bgType = (BgType)Enum.Parse(typeof(BgType), targetBgType.ToUpper());
			}

			List<BgObject> bgObjList = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(bgType);
			if(bgObjList != null)
			{
				int repairedBgNum = 0;

				for(int i = 0; i < bgObjList.Count; i++)
				{
					if(bgObjList[i].bgProductTable.level >= 1)
					{
						repairedBgNum++;
					}

					if((bgObjList[i] is IBgRepairable) && (bgObjList[i] as IBgRepairable).isBeingRepaired)
					{
						return true;
					}
				}

				// A minimum of zero or below passes whenever the list is non-null, even if it is
				// empty.
				if(repairedBgNum >= minBgCountToConsiderAsRepaired)
				{
					return true;
				}
			}

			return false;
		}
	}
}
