/*
 * Shows the outcome of a defense battle. Init reads the defense mission controller's UI mode to
 * choose the win or loss panel, and the Update methods fill in resources and kill counts when they
 * are called. Returning home closes the defense mission controller.
 */
using UnityEngine;
using Beebyte.Obfuscator;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
	public class DefenseBattleResultWindow : BaseWindow
	{		
		public GameObject[] resultGo;

		public GameObject obtainedGroup;	
		
		public UILabel deployedLabel;
		public UILabel goldLabelUI;
		public UILabel nectarLabelUI;
		public UILabel destroyedRateLabelUI;
		
		private bool _isWin = false;

		public override void Init(object windowInitArg)
		{
			base.Init (windowInitArg);
			
			// Any mode other than WIN is shown as a loss.
			_isWin = (Main.instance.defenseMissionController.uiMode == Controller.MainController.BattleController.UIModeType.WIN) ? true : false;

			UpdateResultUI(_isWin);
		}

		public override void Close ()
		{	
			base.Close ();
		}

		public void UpdateObtainedResources(int gold, int nectar)
		{
			goldLabelUI.text = gold.ToString();		
			nectarLabelUI.text = nectar.ToString ();
		}
		
		public void UpdateDestroyedRateUI(int totalAlive, int total)
		{
			deployedLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_DefenseKilled);

			destroyedRateLabelUI.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DefenseHud_DestroyedRate), totalAlive, total);
		}
		
		public void UpdateResultUI(bool isWin)
		{
			foreach(GameObject go in resultGo)
			{
				go.SetActive(false);
			}
			
			// resultGo needs at least two entries: index 0 is the win panel and index 1 the loss
			// panel. All panels are hidden first, so only one stays active.
			resultGo[isWin ? 0 : 1].SetActive(true);
		}

		[SkipRename]
		private void OnClickReturnHomeButton()
		{
			Main.instance.defenseMissionController.Close();
		}
	}
}
