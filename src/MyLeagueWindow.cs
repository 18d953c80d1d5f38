/*
 * Shows the player's league as set by trophy count: league name, emblem, trophy range and
 * sub-league thresholds. GetMyLeagueTable returns the current table and, through its out
 * parameter, the next one. A league value of "NONE" means no league, which hides the effect and
 * the sub-league list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyLeagueWindow : BaseWindow { 
	////////////////////////
	// Public variables
	////////////////////////
	public GameObject		leagueEffect;

	public GameObject		leaguePromotionEffectGo;

	public GameObject		subLeagueExistGo;

	public GameObject		subLeagueEmptyGo;

	public Animator 		leagePromotionAnimator;
	
	public UISprite			currentLeagueSprite;

	public UISprite			nextLeagueSprite;

	public UILabel 			leagueLabel;

	public UILabel 			leagueRange;

	public UILabel			leagueMinimum;

	public UILabel			firstLeagueInfoLabel;
	public UILabel			secondLeagueInfoLabel;
	public UILabel			thirdLeagueInfoLabel;

	public UILabel			firstLeagueScoreLabel;
	public UILabel			secondLeagueScoreLabel;
	public UILabel			thirdLeagueScoreLabel;
	
	////////////////////////
	// Public methods
	////////////////////////
	public override void Init(object windowInitArg) 
	{
		base.Init(windowInitArg);
		
		Player.Basic.BasicData basicData		= Main.instance.myPlayerDataManager.playerData.basicData;
		int trophyCount = basicData.trophy;
		Player.Social.LeagueTable nextLeaugueTable = null;
		Player.Social.LeagueTable currentLeagueTable = null;
		// nextLeaugueTable is left null when no higher league exists, and the range then shows as
		// open-ended.
		currentLeagueTable = basicData.GetMyLeagueTable(trophyCount,out nextLeaugueTable);
		
		leagueLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(currentLeagueTable.localizationId);
		currentLeagueSprite.spriteName = "Leaguemark_" + currentLeagueTable.league;
		currentLeagueSprite.MakePixelPerfect();
		
		leagueEffect.SetActive(currentLeagueTable.league != "NONE");
		subLeagueExistGo.SetActive(currentLeagueTable.league != "NONE");
		subLeagueEmptyGo.SetActive(currentLeagueTable.league == "NONE");

		// All six labels are cleared first. A single table fills only the middle row, three tables
		// fill all rows, and any other count leaves them blank.
		if(currentLeagueTable.league != "NONE"){
			firstLeagueInfoLabel.text = null;
			secondLeagueInfoLabel.text = null;
			thirdLeagueInfoLabel.text = null;

			firstLeagueScoreLabel.text = null;
			secondLeagueScoreLabel.text = null;
			thirdLeagueScoreLabel.text = null;

			List<Player.Social.LeagueTable> leaugeTable = basicData.GetMyLeagueTablesInOrder (trophyCount);

			if (leaugeTable.Count == 1 ){
				secondLeagueInfoLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(leaugeTable[0].localizationId) + ":";
				secondLeagueScoreLabel.text = leaugeTable[0].rankingPoint + "+";
			}else if (leaugeTable.Count == 3){
				firstLeagueInfoLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(leaugeTable[0].localizationId) + ":";
				firstLeagueScoreLabel.text = leaugeTable[0].rankingPoint +  "+";

				secondLeagueInfoLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(leaugeTable[1].localizationId) + ":";
				secondLeagueScoreLabel.text = leaugeTable[1].rankingPoint +  "+";

				thirdLeagueInfoLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(leaugeTable[2].localizationId) + ":";
				thirdLeagueScoreLabel.text = leaugeTable[2].rankingPoint +  "+";
			}

		}
	
		if (nextLeaugueTable != null )
		{
			// Within one sub-league, or with no league, the range is plain and ends one below the
			// next threshold: 1200 and 1400 give "1200 - 1399".
			if(currentLeagueTable.subLeague.Equals(nextLeaugueTable.subLeague) || currentLeagueTable.league.Equals("NONE")){
				leagueRange.text = string.Format("{0} - {1}", 
				                                 currentLeagueTable.rankingPoint,
				                                 nextLeaugueTable.rankingPoint -1);
			}
			else{
				// The template uses {1} and {2}; the sub-league is passed as {0}, for the
				// localized title to use.
				leagueRange.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.leagueWindow_MyleagueTitle) + " : {1} - {2}", 
				                                 currentLeagueTable.subLeague,
				                                 currentLeagueTable.rankingPoint,
				                                 nextLeaugueTable.rankingPoint -1);
			}
		}
		else
		{
			// In the top league only the lower bound shows, as in "1200+".
			leagueRange.text = string.Format("{0}+", 
			                                 currentLeagueTable.rankingPoint);					
		}
		
		// This label shows the player's current trophy count.
		leagueMinimum.text = trophyCount.ToString();

	}
	
	public override void Close() 
	{
		base.Close();
	}
	
	
	////////////////////////
	// Private methods
	////////////////////////
	

	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}
}
