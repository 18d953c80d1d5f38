/*
 * Shows the rewards a finished winning streak earned: the best and current win counts, a
 * new-record badge and a scrolling list of the reward steps reached. Init takes an InitArguments
 * value from the window that opens it, builds the list from the league that matches the given
 * trophy value and fills a recycling grid. An animation callback reveals the item object once. The
 * OK button resets the streak play data and refreshes the inbox before closing.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

using LocalizationSystem;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Hud;
using RenriVo.Manager;
using Player.Basic;
using Player.Inbox;
using Player.Social;

namespace RenriVo.GUI.Windows
{
    public class WinningStreakRewardWindow : BaseWindow
    {
        /// <summary>
        /// Passed as the window init argument. Any other argument type makes Init stop after the
        /// base setup, leaving the window unfilled.
        /// </summary>
        public struct InitArguments
        {
            public int currentWinCount;
            public bool isNewRecord;
            public int bestWinCount;
            public int trophy;
        }

        #region editor fields
        public GameObject itemGo;
        public UINumber bestRecordNumber;
        public UINumber currentRecordNumber;
        public GameObject BestRecordGo;
        public UICircularGrid grid;
        public GameObject winningStreakRewardComponentPrefab;
        #endregion
        /// <summary>
        /// Guards EndAnimationCallbackFunc so that itemGo is shown only once per Init.
        /// </summary>
        private bool _isCall = false;
        private InitArguments _initArgs;
        #region member fields
        private List<WinningStreakRewardTable> winningStreakRewardTableList = new List<WinningStreakRewardTable>();
        #endregion

        #region override functions
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            if (!(windowInitArg is InitArguments))
                return;

            _initArgs = (InitArguments) windowInitArg;
            _isCall = false;

            if (Settings.instance.sound)
                AudioController.Play("SummonSuccess");

            bestRecordNumber.number = _initArgs.bestWinCount;
            currentRecordNumber.number = _initArgs.currentWinCount;
            BestRecordGo.SetActive(_initArgs.isNewRecord);


            // Hidden until the end animation callback shows it.
            itemGo.SetActive(false);
            RenriVoUtility.DeleteChildObject(grid.gameObject);
            LeagueTable targetLeagueTable = null;
            LeagueTable currentLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(_initArgs.trophy, out targetLeagueTable);
            List<WinningStreakRewardTable> rewardList = AttackTable.instance.GetWinningStreakRewardTable(currentLeagueTable);
            winningStreakRewardTableList.Clear();

            // Takes the first min(currentWinCount, 30) steps from the league's reward list: 7 wins
            // gives steps 0 to 6, and 45 wins gives 30 steps. The reward list must hold at least
            // that many entries. Zero wins leaves the list empty and the grid unfilled.
            for (int i = 0, cnt = Mathf.Min(_initArgs.currentWinCount, 30); i < cnt; i++)
            {
                winningStreakRewardTableList.Add(rewardList[i]);
            }

            if (winningStreakRewardTableList.Count == 0)
            {
                return;
            }

            // Creates only as many items as the grid shows at once; the grid reuses them through
            // OnItemChangeHandler for the remaining steps.
            float createTotalCount = Mathf.Min(winningStreakRewardTableList.Count, grid.GetMaxObjectCountIndPanel());

            for (int i = 0; i < createTotalCount; i++)
            {
                GameObject createGo = (GameObject) Instantiate(winningStreakRewardComponentPrefab);
                createGo.transform.parent = grid.transform;
                createGo.transform.localScale = Vector3.one;
                createGo.transform.localPosition = Vector3.zero;
                WinningStreakComponent winningStreakComponent = createGo.GetComponent<WinningStreakComponent>();
                winningStreakComponent.Init(winningStreakRewardTableList[i], null, null);
            }

            grid.onItemChangeHandler = OnItemChangeHandler;
            grid.ArrangeChildObjects(winningStreakRewardTableList.Count);
        }

        /// <summary>
        /// Rebinds a pooled item to the step at the given index and returns false past the end of
        /// the list.
        /// </summary>
        public bool OnItemChangeHandler(GameObject obj, int index)
        {
            if (index < winningStreakRewardTableList.Count)
            {
                obj.GetComponent<WinningStreakComponent>().Init(winningStreakRewardTableList[index], null, null);
                return true;
            }

            // invalid index
            return false;
        }

        public override void Close()
        {
            base.Close();
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickSkipButton()
        {
            WindowManager.instance.PopWindow();
        }

        /// <summary>
        /// Resets the streak's game play data, then requests fresh inbox data with the build HUD's
        /// inbox count check as the callback, and closes.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        public void OnClickOkButton()
        {
            Controller.Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo.ResetGamePlayData();
            Controller.Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount);
            WindowManager.instance.PopWindow();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void EndAnimationCallbackFunc()
        {
            if (_isCall) return;
            _isCall = true;
            itemGo.SetActive(true);
        }



        #endregion
    }
}
