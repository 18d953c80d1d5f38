/*
 * Summarizes the defenses fought since the previous login. Init walks the battle log list, sums
 * trophies and defense-win gems, and adds a row for each of up to four records to a draggable
 * grid. A positive gem total shows the reward button; otherwise the history button is shown. Close
 * destroys the rows, and the close button pops all windows and may queue bundle special offers at
 * random.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Beebyte.Obfuscator;

using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.Base;

using RenriVo.GUI.Components;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;

using RenriVo.Base.Event;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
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
		private System.Collections.Generic.List<EnemyListComponent> _enemyComponentList = new System.Collections.Generic.List<EnemyListComponent>();

		public override void Init(object windowInitArg)
		{			
			base.Init (windowInitArg);
			
			// For any other argument type, the window returns with nothing filled in.
			List<Player.BattleLog.BattleLog> defenseHistoryList = windowInitArg as List<Player.BattleLog.BattleLog>;
			if(defenseHistoryList == null) {
				return;
			}
			
			int totalCount = 0;
			int trophy = 0;
			int gem = 0;
			foreach (Player.BattleLog.BattleLog temp in defenseHistoryList)
			{
				// 최근 로그인 시각 이전 방어 기록 필터
				if (temp.battleStartTime < Main.instance.myPlayerDataManager.playerData.prevLoginTime)
				{
					// Breaking rather than skipping assumes the list is newest first: the first
					// older record ends the scan, and nothing after it is counted.
					break;
				}


				trophy += temp.acquiredTrophy;
				gem += temp.acquiredDefenceWinRewardGem;


				// The sums cover every recent record, but only the first four get rows; six recent
				// records add six to the totals and produce four rows.
				if(totalCount < 4) {
					GameObject go = (GameObject)GameObject.Instantiate(enemyListComponentPrefab);
					// Returning here leaves the totals, labels and buttons unset.
					if(go == null) {
						return;
					}
					
					EnemyListComponent ec = go.GetComponent<EnemyListComponent>();
					if(ec == null) {
						return;
					}
					
					ec.transform.parent = draggableGrid.transform;
					ec.transform.localPosition = Vector3.zero;
					ec.transform.localScale = Vector3.one;
					
					ec.Init(temp);
					
					_enemyComponentList.Add(ec);
				}

				totalCount++;
			}

			if (trophy > 0)
			{
				// A positive total gets a plus sign; zero shows "0", and a negative total keeps
				// its own minus sign.
				trophyLabel.text = string.Format("+{0}", trophy);
			}
			else
			{
				trophyLabel.text = string.Format("{0}", trophy);
			}

			if (gem > 0)
			{
				getRewardButton.SetActive(true);
				showHistoryButton.SetActive(false);
				gemSprite.SetActive(true);
				gemLabel.gameObject.SetActive(true);
				noGemLabel.gameObject.SetActive(false);
				gemLabel.text = string.Format("{0}", gem);
			}
			else
			{
				getRewardButton.SetActive(false);
				showHistoryButton.SetActive(true);
				gemSprite.SetActive(false);
				gemLabel.gameObject.SetActive(false);
				noGemLabel.gameObject.SetActive(true);
				noGemLabel.text = LocalizationTable.instance.GetString(LocalizationType.BgInfoGuildHallWindow_HeroSupportCapacity_None);
			}

			ScoreHelpLabel.text = LocalizationTable.instance.GetString(LocalizationType.DefenseHistoryWindow_HelpScoreDesc);
			RewardHelpLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DefenseHistoryWindow_HelpRewardDesc), ConfigDataTable.instance.DefenseSuccessDailyReward);

			draggableGrid.repositionNow = true;

		}
		
		public override void Close ()
		{
			base.Close ();

			// Init adds rows without clearing, so destroying them here keeps a reopened window
			// from stacking old rows.
			for (int i = 0;i < _enemyComponentList.Count; ++i)
			{
				GameObject.Destroy(_enemyComponentList[i].gameObject);
			}
			
			_enemyComponentList.Clear();
		}

		[SkipRename]
		private void OnClickShowBattleLogButton()
		{
			WindowManager.instance.PopAllWindow();

			RenriVo.GUI.Windows.BattlelogWindow.InitArguments battlelogArgs;
			battlelogArgs = new RenriVo.GUI.Windows.BattlelogWindow.InitArguments();
			battlelogArgs.isCloseAll = true;
			RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.BattlelogWindow>(battlelogArgs, true);
		}
		
		[SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopAllWindow();

			// An offer record whose "buy" value is false stops here, so no bundle popup is queued.
			if (EventManager.instance.mySpecialOffer != null && EventManager.instance.mySpecialOffer.ContainsKey("buy"))
			{
				if (System.Convert.ToBoolean(EventManager.instance.mySpecialOffer["buy"]) == false)
					return;
			}
			
			if (EventManager.instance.specialOffer != null && EventManager.instance.specialOffer.Count > 0)
			{
				foreach (KeyValuePair<string, BaseEvent> temp in EventManager.instance.specialOffer)
				{
					if (temp.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH)
					{
						if (temp.Value.placement.defenceLose > 0)
						{
							// defenceLose is treated as a percentage. Range(0, 10000) yields
							// 0–9999, so a defenceLose of 25 passes for 0–2499, a 25% chance. Each
							// bundle offer rolls on its own, so several may be queued.
							int randomValue = UnityEngine.Random.Range(0, 10000);
							if (randomValue < temp.Value.placement.defenceLose * 100)
							{
								EventManager.instance.SetSpecialOfferPopup(temp.Value as SpecialOfferBundleCash); 
							}
						}
					}
				}
			}
		}
	}
}
