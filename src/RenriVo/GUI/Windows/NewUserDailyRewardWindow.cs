/*
 * Popup for daily attendance rewards for new users, with label and sprite arrays for the reward
 * slots. Init keeps the caller's InitArguments and then fills the display; both the OK and Close
 * buttons simply pop the window.
 */
using System.Collections.Generic;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using Player.Inbox;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	public class NewUserDailyRewardWindow : BaseWindow
	{
		/// <summary>
		/// Passed as the window's init argument; holds the total attendance count and the rewards
		/// per day.
		/// </summary>
		public struct InitArguments
		{
			public int totalCount;
			public List<DailyReward> dailyRewardList;
		}

		public class DailyReward
		{
			public InboxItemType inboxItemType;
			public int count;
		}

		public UILabel totalAttendanceLabel;
		public UISprite[] rewardImages;
		public GameObject[] rewardCheckImages;
		public UILabel[] attendanceRewardLabels;
		public UILabel[] rewardCountLabels;

		private InitArguments _initArg;

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			// Any other argument type leaves _initArg at its default value and skips filling the
			// rewards.
			if (windowInitArg is InitArguments == false)
			{
				return;
			}

			_initArg = (InitArguments)windowInitArg;

			SetDailyRewards();
		}

		public override void Close()
		{
			base.Close();
		}

		private void SetDailyRewards()
		{
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickOkButton()
		{
			WindowManager.instance.PopWindow();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}
	}
}
