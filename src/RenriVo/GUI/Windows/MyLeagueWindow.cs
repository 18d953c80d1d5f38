/*
 * Shows the player's current league, computed from the trophy count: its name, mark and trophy
 * range, plus the entry points of its sub-leagues. GetMyLeagueTable returns the current table and,
 * through an out parameter, the next one; the next one decides how the range is written. A league
 * value of "NONE" means the player has no league, and in that case the sub-league block is swapped
 * for an empty panel.
 */
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using LocalizationSystem;
using Player.Basic;
using Player.Inbox;
using Player.Social;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	public class MyLeagueWindow : BaseWindow
	{
		public GameObject leagueEffect;
		public GameObject leaguePromotionEffectGo;

		public GameObject subLeagueExistGo;
		public GameObject subLeagueEmptyGo;

		public Animator leagePromotionAnimator;
		public UISprite currentLeagueSprite;
		public UISprite nextLeagueSprite;
		public UILabel leagueLabel;
		public UILabel leagueRange;
		public UILabel leagueMinimum;

		public UILabel firstLeagueInfoLabel;
		public UILabel secondLeagueInfoLabel;
		public UILabel thirdLeagueInfoLabel;
		public UILabel firstLeagueScoreLabel;
		public UILabel secondLeagueScoreLabel;
		public UILabel thirdLeagueScoreLabel;

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			BasicData basicData = Controller.Main.instance.myPlayerDataManager.playerData.basicData;
			int trophy = basicData.trophy;
			LeagueTable nextLeagueTable = null;
			LeagueTable currentLeagueTable = basicData.GetMyLeagueTable(trophy, out nextLeagueTable);
			
			leagueLabel.text = LocalizationTable.instance.GetString(currentLeagueTable.localizationId);
			currentLeagueSprite.spriteName = "Leaguemark_" + currentLeagueTable.league;
			currentLeagueSprite.MakePixelPerfect();

			// The effect and the sub-league list are shown only when a real league is held;
			// otherwise the empty panel is shown.
			leagueEffect.SetActive(currentLeagueTable.league != "NONE");
			subLeagueExistGo.SetActive(currentLeagueTable.league != "NONE");
			subLeagueEmptyGo.SetActive(currentLeagueTable.league == "NONE");

			if (currentLeagueTable.league != "NONE")
			{
				// Clears all six labels first, so rows not filled for a given sub-league count
				// stay blank.
				firstLeagueInfoLabel.text = null;
				secondLeagueInfoLabel.text = null;
				thirdLeagueInfoLabel.text = null;
				firstLeagueScoreLabel.text = null;
				secondLeagueScoreLabel.text = null;
				thirdLeagueScoreLabel.text = null;

				var subLeagueTables = basicData.GetMyLeagueTablesInOrder(trophy);
				// Turns the sub-league string into a zero-based index, so "2" becomes 1.
				int getMyLeagueTableNumber = System.Convert.ToInt32(currentLeagueTable.subLeague) - 1;
				// One or five sub-leagues fill only the middle row; three fill all rows in order,
				// each showing its localized name and minimum points followed by "+".
				if (subLeagueTables.Count == 1)
				{
					secondLeagueInfoLabel.text = LocalizationTable.instance.GetString(subLeagueTables[0].localizationId) + ":";
					secondLeagueScoreLabel.text = subLeagueTables[getMyLeagueTableNumber].rankingPoint + "+";
				}
				else if (subLeagueTables.Count == 3)
				{
					firstLeagueInfoLabel.text = LocalizationTable.instance.GetString(subLeagueTables[0].localizationId) + ":";
					firstLeagueScoreLabel.text = subLeagueTables[0].rankingPoint + "+";
					secondLeagueInfoLabel.text = LocalizationTable.instance.GetString(subLeagueTables[1].localizationId) + ":";
					secondLeagueScoreLabel.text = subLeagueTables[1].rankingPoint + "+";
					thirdLeagueInfoLabel.text = LocalizationTable.instance.GetString(subLeagueTables[2].localizationId) + ":";
					thirdLeagueScoreLabel.text = subLeagueTables[2].rankingPoint + "+";
				}
				else if (subLeagueTables.Count == 5)
				{
					secondLeagueInfoLabel.text = LocalizationTable.instance.GetString(subLeagueTables[getMyLeagueTableNumber].localizationId) + ":";
					secondLeagueScoreLabel.text = subLeagueTables[getMyLeagueTableNumber].rankingPoint + "+";
				}
			}

			// The upper bound of the range is one below the next table's points, so 1000 and 1500
			// give "1000 - 1499". With no next table, the top league shows "1000+".
			if (nextLeagueTable != null)
			{
				// The plain range is used when the next table has the same sub-league or no league
				// is held; otherwise the range goes into the localized title format.
				if (currentLeagueTable.subLeague.Equals(nextLeagueTable.subLeague) ||
					currentLeagueTable.league.Equals("NONE"))
				{
					leagueRange.text = string.Format("{0} - {1}", currentLeagueTable.rankingPoint, nextLeagueTable.rankingPoint - 1);
				}
				else
				{
					leagueRange.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.leagueWindow_MyleagueTitle) + " : {1} - {2}", currentLeagueTable.subLeague, currentLeagueTable.rankingPoint, nextLeagueTable.rankingPoint - 1);
				}
			}
			else
			{
				leagueRange.text = string.Format("{0}+", currentLeagueTable.rankingPoint);
			}

			// Shows the player's actual trophy count.
			leagueMinimum.text = trophy.ToString();
		}

		public override void Close()
		{
			base.Close();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}
	}
}
