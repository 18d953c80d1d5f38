/*
 * Guide step that is satisfied once the player's progress on one achievement, looked up by a
 * trimmed sub id, reaches achievementCount. The trimmed id and the player data are both cached on
 * first use.
 */
using UnityEngine;
using Player;

public class GuideAchievementCountReached : GuideBase
{
    public string achievementSubId;
    public int achievementCount;

    private PlayerData _myPlayerData;

    private string _achievementSubId;

    public override void GuideStart()
    {
        base.GuideStart();
        _myPlayerData = Main.instance.myPlayerDataManager.playerData;
    }

    public override void GuideEnd()
    {
        base.GuideEnd();
    }

    public override bool IsGuideConditionSatisfied()
    {
        if (string.IsNullOrEmpty(GetAchievementSubId())) return false;
        if (GetMyPlayerData() == null) return true;

        // An achievement with no progress entry yet counts as not reached. Example: with
        // achievementCount 5, a currentTargetCount of 5 satisfies the guide and 4 does not.
        if (_myPlayerData.achievementData.achievementProgressDataList.ContainsKey(_achievementSubId))
        {
            AchievementProgressData achievementProgressData = _myPlayerData.achievementData.achievementProgressDataList[_achievementSubId];
            if (achievementProgressData == null) return true;

            if (achievementProgressData.currentTargetCount >= achievementCount)
            {
                return true;
            }
        }
        return false;
    }

    string GetAchievementSubId()
    {
        // Trims once and caches the result; an empty inspector value leaves the id empty, which
        // keeps the condition false.
        if (string.IsNullOrEmpty(_achievementSubId) && !string.IsNullOrEmpty(achievementSubId))
        {
            _achievementSubId = achievementSubId.Trim();
        }
        return _achievementSubId;
    }

    PlayerData GetMyPlayerData()
    {
        if (_myPlayerData == null)
        {
            _myPlayerData = Main.instance.myPlayerDataManager.playerData;
        }
        return _myPlayerData;
    }
}
