/*
 * Fills one row of the defense battle log from a BattleLog. It shows the enemy name and level, a
 * result text chosen by destruction rate, and how long ago the battle started.
 */
using UnityEngine;

using Player.BattleLog;

public class EnemyListComponent : MonoBehaviour 
{
	public UILabel enemyNameLabel;
	public UILabel winLoseLabel;
	public UILabel invadedTimeLabel;
	public UILabel enemyLevelLabel;
	
	public void Init(BattleLog log)
	{
		enemyNameLabel.text = log.enemyNickname;
		enemyLevelLabel.text = log.enemyLevel.ToString ();
		int destroyRate = log.destroyedRate;
		
		// For a non-negative integer rate, rate / 71 >= 1 holds exactly when rate >= 71. The chain
		// therefore picks brackets of 71 and up, 51–70, 31–50, 21–30 and below 21. For example, 55
		// / 71 is 0 but 55 / 51 is 1, which gives the 50 label.
		if (destroyRate / 71 >= 1)
		{
			winLoseLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.DefenseNoticeWindow_70_Label);
		}
		else if (destroyRate / 51 >= 1)
		{
			winLoseLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.DefenseNoticeWindow_50_Label);
		}
		else if (destroyRate / 31 >= 1)
		{
			winLoseLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.DefenseNoticeWindow_30_Label);
		}
		else if (destroyRate / 21 >= 1)
		{
			winLoseLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.DefenseNoticeWindow_20_Label);
		}
		else
		{
			winLoseLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.DefenseNoticeWindow_0_Label);
		}
		
		// Elapsed server time since the battle start, formatted short and inserted into the
		// localized battle-time text.
		long time = JWWW.instance.serverTimestamp.GetDuration(log.battleStartTime);
		invadedTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(
			LocalizationSystem.LocalizationType.BattleLogWindow_BattleTime),
			JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(time));
	}
}
