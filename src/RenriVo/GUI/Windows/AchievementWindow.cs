using System.Collections;
using LocalizationSystem;
using Player;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.Achievement;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// Lists one AchievementComponent row per achievement, with the count of stars reached out
	/// of three per achievement, and the firework effect a claim plays.
	/// </summary>
	public class AchievementWindow : BaseWindow
	{
		public UIGrid componentGrid;
		public GameObject achievementComponentPrefab;
		public UILabel completeLabel;
		public GameObject fireworkEffectGo;

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			fireworkEffectGo.SetActive(false);

			AchievementData achievementData = Main.instance.myPlayerDataManager.playerData.achievementData;
			completeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AchievementWindow_Progress), achievementData.GetStepCount(), achievementData.achievementProgressDataList.Count * 3);

			// Rows of an earlier opening are removed at once, so the grid lays out only the new ones.
			RenriVoUtility.DeleteChildObject(componentGrid.gameObject, true);
			foreach (AchievementProgressData progressData in achievementData.achievementProgressDataList.Values)
			{
				GameObject go = Instantiate(achievementComponentPrefab) as GameObject;
				go.transform.parent = componentGrid.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.GetComponent<AchievementComponent>().Init(progressData);
			}
			StartCoroutine(RepositionGrid());
		}

		public override void Close()
		{
			base.Close();

			fireworkEffectGo.SetActive(false);
			RenriVoUtility.DeleteChildObject(componentGrid.gameObject, false);
		}

		IEnumerator RepositionGrid()
		{
			// Waits one frame so the new rows exist before the grid places them.
			yield return null;
			componentGrid.Reposition();
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}
	}
}
