/*
 * Summarises the defenses fought since the previous login: Init walks the battle log list, sums
 * trophies and defense-win gems, and lists up to four entries in a draggable grid. A positive gem
 * total offers the reward button, otherwise the history button and a no-gem label. Close destroys
 * the list entries. The close button pops all windows and may then, at random, pass bundle-cash
 * special offers to the event manager.
 */
using System.Collections.Generic;
using Player.BattleLog;
using UnityEngine;

public class DefenseHistoryWindow : BaseWindow
{
    public UIDraggablePanel draggablePanel;
    public UIGrid draggableGrid;
    public GameObject enemyListComponentPrefab;
    public UILabel trophyLabel;

    public GameObject gemSprite;
    public UILabel gemLabel;
    public UILabel noGemLabel;

    public GameObject getRewardButton;
    public GameObject showHistoryButton;

    public UILabel ScoreHelpLabel;
    public UILabel RewardHelpLabel;

    private List<EnemyListComponent> _enemyComponentList = new List<EnemyListComponent>();

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        // Anything but a List<BattleLog> leaves the window unchanged.
        List<BattleLog> battleLogList = windowInitArg as List<BattleLog>;

        if (battleLogList == null)
        {
            return;
        }

        int battleCount = 0;
        int acquiredTrophy = 0;

        int clearDefenceRewardGemCount = 0;

        foreach (var battleLog in battleLogList)
        {
           // 직전 방어자에게 공격한 기록이 지난 로그인 시간 전이면 끝낸다.
            if (battleLog.battleStartTime < Main.instance.myPlayerDataManager.playerData.prevLoginTime)
            {
                // Stops at the first log that started before the previous login, so only the
                // leading run of newer logs is counted and later entries are never read.
                break;
            }

            acquiredTrophy += battleLog.acquiredTrophy;
            clearDefenceRewardGemCount += battleLog.acquiredDefenceWinRewardGem;

            // Every counted log adds to the totals, but only the first four get a list entry.
            if (battleCount < 4)
            {
                GameObject enemyListComponentObject = Instantiate(enemyListComponentPrefab) as GameObject;
                // A failed instantiation or a prefab without EnemyListComponent returns at once,
                // leaving the labels and buttons below unset.
                if (enemyListComponentObject == null)
                {
                    return;
                }

                EnemyListComponent enemyListComponent = enemyListComponentObject.GetComponent<EnemyListComponent>();
                if (enemyListComponent == null)
                {
                    return;
                }

                enemyListComponent.transform.parent = draggableGrid.transform;
                enemyListComponent.transform.localPosition = Vector3.zero;
                enemyListComponent.transform.localScale = Vector3.one;

                enemyListComponent.Init(battleLog);
                _enemyComponentList.Add(enemyListComponent);
            }
            

            ++battleCount;
        }

        // Positive totals get an explicit plus sign; zero shows as 0 and a negative number keeps
        // its own minus.
        if (acquiredTrophy > 0)
        {
            trophyLabel.text = string.Format("+{0}", acquiredTrophy);
        }
        else
        {
            trophyLabel.text = string.Format("{0}", acquiredTrophy);
        }

        // Gems from won defenses decide which button is shown.
        if (clearDefenceRewardGemCount > 0)
        {
            getRewardButton.SetActive(true);
            showHistoryButton.SetActive(false);

            gemSprite.SetActive(true);
            gemLabel.gameObject.SetActive(true);
            noGemLabel.gameObject.SetActive(false);
            gemLabel.text = string.Format("{0}", clearDefenceRewardGemCount);
        }
        else
        {
            getRewardButton.SetActive(false);
            showHistoryButton.SetActive(true);

            gemSprite.SetActive(false);
            gemLabel.gameObject.SetActive(false);
            noGemLabel.gameObject.SetActive(true);

            noGemLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BgInfoGuildHallWindow_HeroSupportCapacity_None);
        }

        ScoreHelpLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseHistoryWindow_HelpScoreDesc);

        // The help text takes the configured DefenseSuccessDailyReward as its placeholder value.
        RewardHelpLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseHistoryWindow_HelpRewardDesc), ConfigDataTable.instance.DefenseSuccessDailyReward
            );

        draggableGrid.repositionNow = true;
    }



    public override void Close()
    {
        base.Close();
        // Entries are created per Init and destroyed here, so reopening does not pile up rows.
        for (int i = 0; i < _enemyComponentList.Count; ++i)
        {
            UnityEngine.Object.Destroy(_enemyComponentList[i].gameObject);
        }

        _enemyComponentList.Clear();
    }

    void OnClickShowBattleLogButton()
    {
        // All windows are popped first, and isCloseAll is passed to the battle log window.
        WindowManager.instance.PopAllWindow();

        BattlelogWindow.InitArguments args = new BattlelogWindow.InitArguments();
        args.isCloseAll = true;

        WindowManager.instance.PushWindow<BattlelogWindow>(args);
    }

    void OnClickCloseButton()
    {
       WindowManager.instance.PopAllWindow();

       // With no mySpecialOffer or no buy key, the offers below are still considered.
       if (EventManager.instance.mySpecialOffer != null)
       {
	       // A buy flag that converts to false ends here, so no offer is shown.
	       if (EventManager.instance.mySpecialOffer.ContainsKey("buy"))
	       {
		       if (System.Convert.ToBoolean(EventManager.instance.mySpecialOffer["buy"]) == false)
			       return;
	       }
       }

	    if (EventManager.instance.specialOffer != null && EventManager.instance.specialOffer.Count > 0)
		    foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.specialOffer)
		    {
			    if (item.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH)
			    {
				    if (item.Value.placement.defenceLose > 0)
				    {
					    // defenceLose works as a percentage: Range(0, 10000) gives 0 to 9999, so
					    // defenceLose 25 passes the offer on when the roll is below 2500, a 25
					    // percent chance. Each qualifying offer rolls on its own, so several can
					    // be passed on.
					    int randomValue = UnityEngine.Random.Range(0, 10000);
					    if (randomValue < (item.Value.placement.defenceLose * 100))
						    EventManager.instance.SetSpecialOfferPopup(item.Value as SpecialOfferBundleCash);
				    }
			    }
		    }
    } 
}
