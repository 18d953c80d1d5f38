/*
 * Fills one battle-log row. It shows the enemy's name and level, a result label chosen from bands
 * of the destroyed rate, and how long ago the battle started by the server clock.
 */
using UnityEngine;
using Player.BattleLog;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

namespace RenriVo.GUI.Components
{
	public class EnemyListComponent : MonoBehaviour
	{
		public void Init(BattleLog log)
		{
			this.enemyNameLabel.text = log.enemyNickname;
			this.enemyLevelLabel.text = log.enemyLevel.ToString();
			int destroyedRate = log.destroyedRate;
			// Integer division turns each test into a threshold: x / 71 >= 1 means x >= 71. The
			// bands are 71 and up, 51 to 70, 31 to 50, 21 to 30, and below 21. For example, 55 /
			// 71 is 0 but 55 / 51 is 1, so 55 gets the 50 label.
			if (destroyedRate / 71 >= 1)
			{
				this.winLoseLabel.text = LocalizationTable.instance.GetString(LocalizationType.DefenseNoticeWindow_70_Label);
			}
			else if (destroyedRate / 51 >= 1)
			{
				this.winLoseLabel.text = LocalizationTable.instance.GetString(LocalizationType.DefenseNoticeWindow_50_Label);
			}
			else if (destroyedRate / 31 >= 1)
			{
				this.winLoseLabel.text = LocalizationTable.instance.GetString(LocalizationType.DefenseNoticeWindow_30_Label);
			}
			else if (destroyedRate / 21 >= 1)
			{
				this.winLoseLabel.text = LocalizationTable.instance.GetString(LocalizationType.DefenseNoticeWindow_20_Label);
			}
			else
			{
				this.winLoseLabel.text = LocalizationTable.instance.GetString(LocalizationType.DefenseNoticeWindow_0_Label);
			}
			// The time elapsed since battleStartTime is formatted as a short string inside the
			// BattleTime text.
			long duration = JWWW.instance.serverTimestamp.GetDuration(log.battleStartTime);
			this.invadedTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_BattleTime), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(duration, false));
		}

		public UILabel enemyNameLabel;

		public UILabel winLoseLabel;

		public UILabel invadedTimeLabel;

		public UILabel enemyLevelLabel;
	}
}
