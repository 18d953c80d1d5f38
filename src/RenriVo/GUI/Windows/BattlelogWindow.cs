/*
 * Shows the player's battle logs in two tabbed, scrolling lists, one for attacks and one for
 * defenses. Init splits the player's logs by isDefenseLog, sorts each list newest first, builds a
 * limited set of row objects for each grid, and gives each grid a handler that binds a log to a
 * row by index. Tab clicks switch the visible frame and grid. The chosen tab and the scroll
 * position saved on Close carry over to the next opening.
 */
using UnityEngine;
using RenriVo.GUI.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.GUI.Hud;
using RenriVo.Base;

namespace RenriVo.GUI.Windows
{
    public class BattlelogWindow : BaseSystem.BaseWindow {
        public GameObject emptyNoticeLabelGo;

        public GameObject attackLogFrameGo;
        public GameObject defenseLogFrameGo;

        public GameObject battleLogComponentPrefab;

        public UICircularGrid attackLogGrid;
        public UICircularGrid defenseLogGrid;
        /// <summary>
        /// Grid of the visible tab; Close reads its currentIndex to save the scroll position, and
        /// Init and both tab handlers keep it pointing at the shown grid.
        /// </summary>
        UICircularGrid _currentGrid;

        public UICheckbox attackLogTab;
        public UICheckbox defenseLogTab;

        /// <summary>
        /// When set, the close button pops every window instead of only this one.
        /// </summary>
        bool _isCloseAll;
        List<Player.BattleLog.BattleLog> _attackLogs;
        List<Player.BattleLog.BattleLog> _defenseLogs;

        const int MAX_VIEW_COUNT = 10;

        /// <summary>
        /// Defaults to the defense tab and keeps its value across openings of the same window
        /// instance, so Init reopens whichever tab was chosen last.
        /// </summary>
        private bool _isLastTabDefenseLog = true;
        
        /// <summary>
        /// Scroll index saved on Close and reapplied when the lists are rebuilt; tab clicks reset
        /// it to 0 so the newly chosen tab starts at the top.
        /// </summary>
        int _lastIndex;

        public struct InitArguments {
            public bool isCloseAll;
        }

        public BattlelogWindow()  {}

        public override void Init(object windowInitArg) {
            base.Init(windowInitArg);
            // Any other argument, including null, leaves the window as base.Init set it up and
            // does not rebuild the lists.
            if (!(windowInitArg is InitArguments)) return;
            // battlelog window가 열리면 new icon 숨기기.
            if(NguiController.instance.buildHud.GetComponent<BuildHud>().newBattleLogIcon.activeSelf){
                NguiController.instance.buildHud.GetComponent<BuildHud>().SetNewBattleLogIcon(false);
            }
            InitArguments initArg = (InitArguments)windowInitArg;
            _isCloseAll = initArg.isCloseAll;

            // Rows from a previous opening are removed first so the rebuilt lists don't hold
            // duplicate rows.
            ClearLogGrid(attackLogGrid);
            ClearLogGrid(defenseLogGrid);

            attackLogFrameGo.SetActive(!_isLastTabDefenseLog);
            defenseLogFrameGo.SetActive(_isLastTabDefenseLog);

            _currentGrid = _isLastTabDefenseLog ? defenseLogGrid : attackLogGrid;

            defenseLogTab.isChecked= _isLastTabDefenseLog;
            attackLogTab.isChecked = !_isLastTabDefenseLog;

            Player.BattleLog.BattleLogData battleLogData = Controller.Main.instance.myPlayerDataManager.playerData.battleLogData;

            _attackLogs = battleLogData.battleLogs.Where(attackLog => !attackLog.isDefenseLog).ToList();
            _defenseLogs = battleLogData.battleLogs.Where(defenseLog => defenseLog.isDefenseLog == true).ToList();           

            // The lambda's parameters are swapped, so the second log's start time is compared with
            // the first's, which gives newest first: start times 5 and 9 end up ordered 9, 5.
            _attackLogs.Sort((cmp2, cmp1) => cmp1.battleStartTime.CompareTo(cmp2.battleStartTime));
            _defenseLogs.Sort((cmp2, cmp1) => cmp1.battleStartTime.CompareTo(cmp2.battleStartTime));

            // Only the visible tab's list decides whether the empty notice shows.
            emptyNoticeLabelGo.SetActive((_isLastTabDefenseLog ? _defenseLogs : _attackLogs).Count == 0);            

            CreateLogList(_attackLogs, attackLogGrid, OnAttackLogContentChangeHandler);
            CreateLogList(_defenseLogs, defenseLogGrid, OnDefenseLogContentChangeHandler);
        }

        public override void Close() {
            _lastIndex = _currentGrid.currentIndex;
            base.Close();
        }

        /// <summary>
        /// Binds the attack log at index to a row object; returns false and leaves the row
        /// untouched when the index is past the end of the list or the row is inactive.
        /// </summary>
        bool OnAttackLogContentChangeHandler(GameObject obj, int index) {
            if (index < _attackLogs.Count && obj.activeSelf) {
                obj.GetComponent<BattlelogComponent>().Init(_attackLogs[index]);
                return true;
            }
            else {
                return false;
            }      
        }

        /// <summary>
        /// Same as the attack handler, but reads the defense list.
        /// </summary>
        bool OnDefenseLogContentChangeHandler(GameObject obj, int index) {
            if (index < _defenseLogs.Count && obj.activeSelf) {
                obj.GetComponent<BattlelogComponent>().Init(_defenseLogs[index]);
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Creates only as many rows as the grid's panel can show at once or as there are logs,
        /// whichever is smaller: 25 logs in a panel that fits 8 give 8 rows, and the handler set
        /// below binds logs for other indices. Each row is parented to the grid at zero position
        /// and unit scale so the grid's arrangement decides placement.
        /// </summary>
        void CreateLogList(List<Player.BattleLog.BattleLog> battleLogs, UICircularGrid grid, UICircularGrid.OnItemChangeHandler contentChangeHandler) {

            int _loopCount;

            _loopCount = MAX_VIEW_COUNT;
            _loopCount = Mathf.Min(battleLogs.Count, grid.GetMaxObjectCountIndPanel());

            for (int j = 0; j < _loopCount; j++)	{
				if(j < battleLogs.Count)
				{
					GameObject foundTileObj = Instantiate(battleLogComponentPrefab) as GameObject;
	                BattlelogComponent bc = foundTileObj.GetComponent<BattlelogComponent>();
	                foundTileObj.transform.parent = grid.transform;
	                foundTileObj.transform.localPosition = Vector3.zero;
	                foundTileObj.transform.localScale = Vector3.one;
	                foundTileObj.name = string.Format("{0}_BattleLog", j);
	
	                bc.Init(battleLogs[j]);
				}
			}

            // The handler is set before arranging, so it is already in place when the grid
            // arranges its rows.
            grid.onItemChangeHandler = contentChangeHandler;
            grid.ArrangeChildObjects(0, false);

            // Restores the scroll position saved on Close; both grids get the same index, because
            // _lastIndex is not kept per tab.
            if (_lastIndex != 0) {
                grid.SetDragAmount(_lastIndex);
            }
        }

        void ClearLogGrid(UICircularGrid grid) {
            RenriVoUtility.DeleteChildObject(grid.gameObject, true);
        }

        /// <summary>
        /// 전투 로그 윈도우 닫기 버튼 클릭
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton() {
            if (_isCloseAll) {
                BaseSystem.WindowManager.instance.PopAllWindow();
            }
            else {
                BaseSystem.WindowManager.instance.PopWindow(null);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickAttackLogTab() {
            _isLastTabDefenseLog = false;

            _currentGrid = attackLogGrid;

            attackLogFrameGo.SetActive(true);
            defenseLogFrameGo.SetActive(false);

            emptyNoticeLabelGo.SetActive(_attackLogs.Count == 0);
            // Rearranges the newly shown grid from index 0 and discards the saved scroll position.
            _currentGrid.ArrangeChildObjects(0, true);
            _lastIndex = 0;
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickDefenseLogTab() {
            _isLastTabDefenseLog = true;

            _currentGrid = defenseLogGrid;

            attackLogFrameGo.SetActive(false);
            defenseLogFrameGo.SetActive(true);

            emptyNoticeLabelGo.SetActive(_defenseLogs.Count == 0);
            _currentGrid.ArrangeChildObjects(0, true);
            _lastIndex = 0;
        }

        public void RefreshAllComponentInDefenceLogWindow()
        {
            // Asks every defense row currently under the grid to refresh its button state.
            BattlelogComponent[] battlelogComponents = defenseLogGrid.transform.GetComponentsInChildren<BattlelogComponent>();
            for( int i = 0; i < battlelogComponents.Length; i ++)
            {
                battlelogComponents[i].RefreshButtonState();
            }
        }
    }
}
