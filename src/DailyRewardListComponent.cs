/*
 * Daily reward list row with rank, name and count labels; its close handler dequeues the current
 * popup.
 */
using UnityEngine;

public class DailyRewardListComponent : MonoBehaviour
{
    public UILabel rankLabel;

    public UILabel rewardNameLabel;
    public UILabel rewardCountLabel;

    public void Init()
    {
    }


    private void CloseCurrentPopup(object needRefreshWindow)
    {
        PopupManager.instance.Dequeue();
    }
}
