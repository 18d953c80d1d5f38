/*
 * Shows a guild war result popup. Init takes a bool win flag, shows the win or lose banner, and
 * builds one reward entry for each reward table record whose victory flag matches that result,
 * putting guild rewards and member rewards in separate grids. The receive button asks the server
 * to register the reward and closes the popup only on a successful response. Close and back both
 * dequeue it from the popup manager.
 */
using System.Collections.Generic;
using RenriVo.Base;

public class GuildWarRewardPopup : BasePopup
{
    public UnityEngine.GameObject winGo;
    public UnityEngine.GameObject loseGo;
    public UIGrid guildRewardGrid;
    public UIGrid memberRewardGrid;

    public UnityEngine.GameObject rewardListComponentPrefab;

    // Use this for initialization
    public override void Init(object arg)
    {
        const bool isWin = true;

        base.Init(arg);

        RenriVoUtility.DeleteChildObject(guildRewardGrid.gameObject);
        RenriVoUtility.DeleteChildObject(memberRewardGrid.gameObject);

        // arg must be a boxed bool, since any other type makes this unboxing cast throw an
        // InvalidCastException.
        var result = (bool)arg;
        winGo.SetActive(result == isWin);
        loseGo.SetActive(!result);

        foreach (var elem in GuildWarRewardTable.instance.guildWarWinRewardList)
        {
            var rewardRecord = elem.Value;

            // 승패 리워드 데이터만 비교해서 가져온다.
            if (rewardRecord.isVictory != result)
                continue;

            var getObject = UnityEngine.Object.Instantiate(rewardListComponentPrefab) as UnityEngine.GameObject;
            // A failed instantiate or missing component returns from Init at once, so later
            // records are skipped and neither grid is repositioned.
            if (getObject == null)
                return;

            var component = getObject.GetComponent<GuildWarRewardListComponent>();
            if (component == null)
                return;

            // MASTER records get no parent, so the instance stays where it was created but is
            // still scaled and initialized.
            switch (rewardRecord.rewardTarget)
            {
                case GuildWarRewardTableRecord.TargetType.GUILD:
                    component.transform.parent = guildRewardGrid.transform;
                    break;

                case GuildWarRewardTableRecord.TargetType.MEMBER:
                    component.transform.parent = memberRewardGrid.transform;
                    break;

                case GuildWarRewardTableRecord.TargetType.MASTER:
                    break;
            }

            component.transform.localScale = UnityEngine.Vector3.one;
            component.transform.localPosition = new UnityEngine.Vector3(0f, 0f, -1f);
            component.Init(rewardRecord.rewardType, rewardRecord.rewardValue, rewardRecord.rewardCount, rewardRecord.rewardName);
        }

        // Reposition runs once, after every entry has been parented, so each grid lays out its
        // full set.
        guildRewardGrid.Reposition();
        memberRewardGrid.Reposition();
    }

    public override void Close()
    {
        base.Close();
    }

    public override void BackButton()
    {
        PopupManager.instance.Dequeue();
    }

    void OnClickCloseButton()
    {
        PopupManager.instance.Dequeue();
    }

    void OnClickReceiveButton()
    {
        NetworkManager.instance.RequestRegisterGuildWarReward(ResponseReceiveGuildWarReward);
    }

    void ResponseReceiveGuildWarReward(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        // On any error a system message is shown and the popup stays open.
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
            return;
        }

        PopupManager.instance.Dequeue();
    }
}
