/*
 * Shows the winning-streak overview: a countdown that depends on the streak status, the league
 * mark and a scrolling list of reward steps for a league the player can page through. Init fixes
 * the streak league, starts the browsing cursor _currentLeagueTable on it and builds the view
 * through RefreshLeague; the left and right handlers move the cursor and rebuild. A repeating
 * invoke updates the countdown once a second until the close button cancels it.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using Player;
using Player.Basic;
using Player.Social;

namespace RenriVo.GUI.Windows
{
    public class WinningStreakWindow : BaseWindow
    {
        #region editor fields
        public UILabel remainingTimeLabel;

        public UISprite leagueMarkSprite;

        public UICircularGrid grid;

        public GameObject winningStreakComponentPrefab;
        #endregion

        #region member fields
        /// <summary>
        /// League the streak belongs to. It is fixed in Init and passed to each item together with
        /// the browsed league, so the item gets both.
        /// </summary>
        private LeagueTable _winningStreakLeagueTable;
        /// <summary>
        /// League being browsed. It starts equal to the streak league and moves with the grade
        /// buttons.
        /// </summary>
        private LeagueTable _currentLeagueTable;
        private WinningStreakBattleInfo _winningStreakInfo;

        private UIDraggablePanel _uiDraggablePanel;

        private List<WinningStreakRewardTable> winningStreakRewardTableList = new List<WinningStreakRewardTable>();
        #endregion

        #region override functions
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            _winningStreakInfo = Controller.Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo;

            // READY means no run has started, so the current league is used. Otherwise the league
            // comes from the trophy value stored with the streak, and the second returned table is
            // ignored.
            if (_winningStreakInfo.status == WinningStreakBattleInfoType.READY)
            {
                _winningStreakLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable();
            }
            else
            {
                LeagueTable targetLeagueTable = null;
                _winningStreakLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(_winningStreakInfo.trophy, out targetLeagueTable);
            }

            _currentLeagueTable = _winningStreakLeagueTable;

            _uiDraggablePanel = grid.transform.parent.GetComponent<UIDraggablePanel>();

            RefreshLeague();

            // Calls RefreshRemainningTime now and every second by method name, so the string must
            // match the method. OnClickCloseButton cancels it.
            InvokeRepeating("RefreshRemainningTime", 0f , 1f);

        }


        /// <summary>
        /// Shows the browsed league's mark: for example, league 3 gives sprite Leaguemark_3_small,
        /// which MakePixelPerfect sizes to its native size. It then rebuilds the list. When no
        /// league is browsed, the mark is left as it was, but the list is still rebuilt.
        /// </summary>
        private void RefreshLeague()
        {
            if (_currentLeagueTable != null)
            {
                leagueMarkSprite.spriteName = "Leaguemark_" + _currentLeagueTable.league + "_small";
                leagueMarkSprite.MakePixelPerfect();
            }

            CreateWinningStreakComponent();
        }

        // time refresh
        [Beebyte.Obfuscator.SkipRename]
        private void RefreshRemainningTime()
        {
            string strTime = string.Empty;
            long remainingTime = 0;

            switch (_winningStreakInfo.status)
            {
                case WinningStreakBattleInfoType.READY:
                    remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.nextTime); // 다음 승전보 받을 수 있는 시간
                    if (remainingTime > 0)
                    {
                        strTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
                        remainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakRemainNextTime) + strTime;
                    }
                    else
                    {
                        remainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakCanStartChallenge);
                    }
                    break;
                case WinningStreakBattleInfoType.START:
                    remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.expiredTime); // 승전보 받을 수 있는 타임오버 시간
                    if (remainingTime > 0)
                    {
                        strTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
                        remainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakRemainTime) + strTime;
                    }
                    else
                    {
                        remainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.ServerError_WinningStreakAlreadyExpired);
                    }
                    break;
                case WinningStreakBattleInfoType.END:
                    remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.nextTime); // 다음 승전보 받을 수 있는 시간
                    if (remainingTime > 0)
                    {
                        strTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
                        remainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakRemainNextTime) + strTime;
                    }
                    else
                    {
                        remainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.ServerError_WinningStreakAlreadyExpired);
                    }
                    break;
            }
        }

        // Create
        private void CreateWinningStreakComponent()
        {
            RenriVoUtility.DeleteChildObject(grid.gameObject);

            winningStreakRewardTableList = AttackTable.instance.GetWinningStreakRewardTable(_currentLeagueTable);

            if (winningStreakRewardTableList.Count == 0)
            {
                return;
            }

            int createTotalCount = Mathf.Min(winningStreakRewardTableList.Count, grid.GetMaxObjectCountIndPanel());

            for (int i = 0; i < createTotalCount; i++)
            {
                GameObject createGo = (GameObject) Instantiate(winningStreakComponentPrefab);
                createGo.transform.parent = grid.transform;
                createGo.transform.localScale = Vector3.one;
                createGo.transform.localPosition = Vector3.zero;
                WinningStreakComponent winningStreakComponent = createGo.GetComponent<WinningStreakComponent>();
                winningStreakComponent.Init(winningStreakRewardTableList[i], _winningStreakLeagueTable, _currentLeagueTable);
            }

            grid.onItemChangeHandler = OnItemChangeHandler;
            grid.ArrangeChildObjects(winningStreakRewardTableList.Count);

            if (_winningStreakLeagueTable != null && _winningStreakLeagueTable.leagueType == _currentLeagueTable.leagueType)
            {
                StartCoroutine(MoveToScroll());
            }
            else
            {
                _uiDraggablePanel.SetDragAmount(0.0f, 0.0f, false);
            }
        }

        /// <summary>
        /// Waits two frames so the arranged grid is in place before scrolling. The position is
        /// (wins - 1) / step count, clamped to 0..1; for example, 10 wins over 20 steps gives 9/20
        /// = 0.45.
        /// </summary>
        IEnumerator MoveToScroll()
        {
            yield return null;
            yield return null;

            if (_uiDraggablePanel != null)
            {
                float winCount = Controller.Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo.cnt;

                if (winCount > 0)
                    winCount--;

                float posX = (float)winCount / (float)winningStreakRewardTableList.Count;
                posX = Mathf.Clamp(posX, 0.0f, 1.0f);

                _uiDraggablePanel.SetDragAmount(posX, 0.0f, false);
            }
        }

        /// <summary>
        /// Rebinds a pooled item to the step at the given index with both league tables, and
        /// returns false past the end of the list.
        /// </summary>
        public bool OnItemChangeHandler(GameObject obj, int index)
        {
            if (index < winningStreakRewardTableList.Count)
            {
                obj.GetComponent<WinningStreakComponent>().Init(winningStreakRewardTableList[index], _winningStreakLeagueTable, _currentLeagueTable);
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
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
            // Stops the once-a-second refresh started in Init, after the window has been popped.
            CancelInvoke("RefreshRemainningTime");
        }

        /// <summary>
        /// Steps the browsed league back by one and rebuilds its mark and list.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickLeftGrade()
        {
            _currentLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetPrevLeagueTable(_currentLeagueTable);
            RefreshLeague();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickRightGrade()
        {
            _currentLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetNextLeagueTable(_currentLeagueTable);
            RefreshLeague();
        }

        #endregion
    }
}
