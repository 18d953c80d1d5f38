/*
 * Shows the player's battle history split into attack and defense lists, each newest first, in two
 * recycling grids switched by tabs. Init clears the "new battle log" HUD icon, partitions the logs
 * by isDefenseLog, and opens on the defense tab. CreateLogList builds only as many row objects as
 * a grid panel can display. The grid then calls the matching content-change handler to refill a
 * row with the log at a given index as it scrolls. The close button pops either this window or the
 * whole window stack, as set by the init argument.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using Player.BattleLog;
using Facebook.MiniJSON;
using System.Linq;

public class BattlelogWindow : BaseWindow
{
	private const int MAX_VIEW_COUNT = 10;
	
	public GameObject emptyNoticeLabelGo;
	public GameObject attackLogFrameGo;
	public GameObject defenseLogFrameGo;
	
	public GameObject battleLogComponentPrefab;
	public UICircularContents attackLogGrid;
	public UICircularContents defenseLogGrid;
	
	public UICheckbox attackLogTab;
	public UICheckbox defenseLogTab;
	
	bool _isCloseAll;
	
	List<BattleLog> _attackLogs;
	List<BattleLog> _defenseLogs;
	
	public struct InitArguments
	{
		public bool isCloseAll;
	}
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		

		// Without an InitArguments value, nothing past base.Init runs, so the grids and lists keep
		// whatever they held before.
		if (!(windowInitArg is BattlelogWindow.InitArguments))
		{
			return;
		}

		if(NguiController.instance.buildHud.GetComponent<BuildHud>().newBattleLogIcon.activeSelf)
		{
			NguiController.instance.buildHud.GetComponent<BuildHud>().SetNewBattleLogIcon(false);
		}

		InitArguments arg = (InitArguments)windowInitArg;
		_isCloseAll = arg.isCloseAll;
		
		ClearLogGrid(attackLogGrid);
		ClearLogGrid(defenseLogGrid);
		
		attackLogFrameGo.SetActive(false);
		defenseLogFrameGo.SetActive(true);
		defenseLogTab.isChecked = true;
		
		BattleLogData battleLogData = Main.instance.myPlayerDataManager.playerData.battleLogData;


		_attackLogs = battleLogData.battleLogs.Where(attackLog => (attackLog.isDefenseLog == false)).ToList();
		_defenseLogs = battleLogData.battleLogs.Where(defenseLog => (defenseLog.isDefenseLog == true)).ToList();
		
		// Comparing cmp2 to cmp1 reverses the order, so the latest battleStartTime comes first.
		_attackLogs.Sort(delegate(BattleLog cmp1, BattleLog cmp2)
		{
			return cmp2.battleStartTime.CompareTo(cmp1.battleStartTime);
		});
		
		_defenseLogs.Sort(delegate(BattleLog cmp1, BattleLog cmp2)
		{
			return cmp2.battleStartTime.CompareTo(cmp1.battleStartTime);
		});
		
		// The window opens on the defense tab, so the empty notice reflects the defense list
		// first; the tab handlers recompute it per tab.
		emptyNoticeLabelGo.SetActive(_defenseLogs.Count == 0);

		CreateLogList(_attackLogs, attackLogGrid, OnAttackLogContentChangeHandler);
		CreateLogList(_defenseLogs, defenseLogGrid, OnDefenseLogContentChangeHandler);
	}
	
	public override void Close()
	{
		base.Close();
	}
	
	/// <summary>
	/// Called by the recycling grid with a row object and a log index. It fills the row and returns
	/// true only when the index is within the list and the row is active.
	/// </summary>
	bool OnAttackLogContentChangeHandler(GameObject obj, int index)
	{
		if ((index < _attackLogs.Count) && (obj.activeSelf))
		{
			obj.GetComponent<BattlelogComponent>().Init(_attackLogs[index]);
			return true;
		}

		return false;
	}
	
	bool OnDefenseLogContentChangeHandler(GameObject obj, int index)
	{
		if ((index < _defenseLogs.Count) && (obj.activeSelf))
		{
			obj.GetComponent<BattlelogComponent>().Init(_defenseLogs[index]);
			return true;
		}

		return false;
	}

	void CreateLogList(List<BattleLog> battleLogs, UICircularContents grid, UICircularContents.OnItemChangeHandler contentChangeHandler)
	{
		int count = MAX_VIEW_COUNT;
		// Row objects are capped by what the panel can show. With 25 logs and room for 8, only 8
		// rows are made, and later logs reach them through the change handler.
		count = Math.Min(battleLogs.Count, grid.GetMaxObjectCountIndPanel());
		
		for (int i = 0; i < count; i++)
		{
			GameObject battleLogComponentGo = Instantiate(battleLogComponentPrefab) as GameObject;
			BattlelogComponent battleLogComponent = battleLogComponentGo.GetComponent<BattlelogComponent>();
			
			battleLogComponentGo.transform.parent = grid.transform;
			battleLogComponentGo.transform.localPosition = UnityEngine.Vector3.zero;
			battleLogComponentGo.transform.localScale = UnityEngine.Vector3.one;
			battleLogComponentGo.name = string.Format("{0}_BattleLog", i);

			battleLogComponent.Init(battleLogs[i]);
		}

		// The handler is set before ArrangeChildObjects(0) so the grid can refill rows from index
		// 0 onward during arrangement.
		grid.onItemChangeHandler = contentChangeHandler;
		grid.ArrangeChildObjects(0);
	}
	
	void ClearLogGrid(UICircularContents grid)
	{
		RenriVoUtility.DeleteChildObject(grid.gameObject, true);
	}

	/// <summary>
	/// isCloseAll comes from the init argument and decides between closing every open window and
	/// only this one.
	/// </summary>
	void OnClickCloseButton()
	{
		if (_isCloseAll)
		{
			WindowManager.instance.PopAllWindow();
		}
		else
		{
			WindowManager.instance.PopWindow();
		}
	}
	
	void OnClickAttackLogTab()
	{
		attackLogFrameGo.SetActive(true);
		defenseLogFrameGo.SetActive(false);
		emptyNoticeLabelGo.SetActive(_attackLogs.Count == 0);
	}
	
	void OnClickDefenseLogTab()
	{
		attackLogFrameGo.SetActive(false);
		defenseLogFrameGo.SetActive(true);
		emptyNoticeLabelGo.SetActive(_defenseLogs.Count == 0);
	}
}
