using System.Collections.Generic;
using UnityEngine;

using LocalizationSystem;
using Player.Vip;
using RenriVo.Controller;

namespace RenriVo.GUI.Components.Shop
{
	/// <summary>
	/// VIP info panel of the shop windows: the player's VIP grade and the perks of that grade.
	/// </summary>
	public class VipInfo : MonoBehaviour
	{
		#region component
		public UILabel gradeLabel;
		public UILabel benefitDescLabel;
		#endregion

		public void Init()
		{
			VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;

			gradeLabel.text = string.Format("{0} {1}", LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level), vipData.grade);

			// Each perk of the grade is one line; a grade without perks says so.
			VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(vipData.grade);
			List<string> descList = vipRewardTable != null ? vipRewardTable.vipRewardDescList : null;
			if(descList == null || descList.Count == 0)
			{
				benefitDescLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_NoBenefit);
				return;
			}

			benefitDescLabel.text = string.Join("\n", descList.ToArray());
		}
	}
}
