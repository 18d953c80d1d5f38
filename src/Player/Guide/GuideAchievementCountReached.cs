using UnityEngine;
#if NGUI
using RenriVo.GUI;
#endif
namespace Player.Guide 
{
	public class GuideAchievementCountReached : GuideBase
	{
		public string achievementSubId;
		public int achievementCount;
		
		private string _achievementSubId;
		
		public GuideAchievementCountReached()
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
			if (string.IsNullOrEmpty(GetAchievementSubId())) { return false; }
			
			if (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData == null) { return true; }

			if (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.achievementProgressDataList.ContainsKey(_achievementSubId))
			{
				AchievementProgressData data = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.achievementProgressDataList[_achievementSubId];
				if (data == null) { return true; }

				if (data.currentTargetCount >= achievementCount)
				{
					return true;
				}
			}
			
			return false;
		}
		
		private string GetAchievementSubId()
		{
			if (string.IsNullOrEmpty(_achievementSubId) && string.IsNullOrEmpty(achievementSubId) == false)
			{
				_achievementSubId = achievementSubId.Trim();
			}

			return _achievementSubId;
		}
	}
}
