/*
 * Drives the defense-mission battle HUD. Init sets up hero deploy buttons, mission titles, star
 * icons and one wave marker per wave, then starts the mission talking sequence. The talking
 * sequence's completion callback reveals the mission start panel and runs onInitFinishedHandler.
 * Each Update polls Main.instance.defenseMissionController to advance the wave bar and label, and
 * to light star icons as the destroyed-HP rate crosses configured thresholds. UpdateCurrentWaveUI
 * indexes _wavePoints by wave number, so Init must build the markers before wave updates begin.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefenseHud : BaseDefenseHud
{
	public UILabel waveLabel;
	public UISlider waveBar;
	public Transform wavePointsParent;
	public GameObject wavePoint;
	public GameObject[] starGos;

	//Mission Talking 정보
	public Player.MissionTalking missionTalking;
	public GameObject missionStartGo;
	public UILabel missionStartTitleLabel;
	public UILabel missionStartDescLabel;

	//방어전 승리 시 별 갯수별 Message Label;
	public GameObject winMessageGo;
	public UILabel winMessageLabel;
	
	/* Everyplay */
	public GameObject everyPlayHud;

	/// <summary>
	/// Wave marker objects in wave order: index i belongs to wave i, and Init rebuilds the whole
	/// list.
	/// </summary>
	private List<GameObject> _wavePoints = new List<GameObject>();
	/// <summary>
	/// Last wave whose label and markers were drawn; starting at -1 makes the first valid wave
	/// index redraw them.
	/// </summary>
	private int _prevWave = -1;

	/// <summary>
	/// Nothing is shown until the controller has a wave list and a non-negative current wave; until
	/// then the bar and label are cleared.
	/// </summary>
	private void UpdateCurrentWaveUI()
	{
		if(Main.instance.defenseMissionController.listCDefenseMissionWave == null || Main.instance.defenseMissionController.currentWave < 0)
		{
			waveBar.sliderValue = 0;
			waveLabel.text = string.Empty;
			return;
		}
		
		// The bar value is fractional wave progress: the current wave index plus the elapsed share
		// of that wave's lifeTime. With several waves it is divided by totalWaveCount - 1, so the
		// last wave starts at 1. For example, wave 1, 15 s into a 30 s wave, with 3 waves: (1 +
		// 0.5) / 2 = 0.75.
		if(Main.instance.defenseMissionController.totalWaveCount > 1)
		{
			float currentWavePerWave = (float)Main.instance.defenseMissionController.currentWave + (Time.time - Main.instance.defenseMissionController.waveStartTime) / Main.instance.defenseMissionController.listCDefenseMissionWave[Main.instance.defenseMissionController.currentWave].lifeTime;
			float currentWavePerTotal =  currentWavePerWave / (Main.instance.defenseMissionController.totalWaveCount - 1);
			waveBar.sliderValue = currentWavePerTotal;
			
			// Label and markers are redrawn only when the wave index changes. Every marker up to
			// and including the current wave switches from the WaveSwordB sprite to WaveSword, and
			// the label shows a one-based wave number against the total.
			if(Main.instance.defenseMissionController.currentWave != _prevWave)
			{
				waveLabel.text = string.Format(
					LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DefenseStart), 
					Main.instance.defenseMissionController.currentWave + 1, Main.instance.defenseMissionController.totalWaveCount);
				
				for(int i = 0; i <= Main.instance.defenseMissionController.currentWave; i++)
				{
					_wavePoints[i].GetComponentInChildren<UISprite>().spriteName = "HudBgMenuIcon_WaveSword";
				}
				
                _prevWave = Main.instance.defenseMissionController.currentWave;
			}
		}
		else if(Main.instance.defenseMissionController.totalWaveCount == 1)
		{
			// With a single wave there is no divisor, so the bar takes the raw progress value
			// directly.
			float currentWavePerWave = (float)Main.instance.defenseMissionController.currentWave + (Time.time - Main.instance.defenseMissionController.waveStartTime) / Main.instance.defenseMissionController.listCDefenseMissionWave[Main.instance.defenseMissionController.currentWave].lifeTime;
			
			waveBar.sliderValue = currentWavePerWave;
			
			if(Main.instance.defenseMissionController.currentWave != _prevWave)
			{
				waveLabel.text = string.Format(
					LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DefenseStart), 
					Main.instance.defenseMissionController.currentWave + 1, Main.instance.defenseMissionController.totalWaveCount);
				
				for(int i = 0; i <= Main.instance.defenseMissionController.currentWave; i++)
				{
					_wavePoints[i].GetComponentInChildren<UISprite>().spriteName = "HudBgMenuIcon_WaveSword";
				}
				
                _prevWave = Main.instance.defenseMissionController.currentWave;
            }
		}
	}
	
	/// <summary>
	/// Star thresholds come from config as percentages and are compared against the 0–1 destroyed
	/// rate, so a setting of 60 becomes 0.6. Tiers are tested from three stars down, and each tier
	/// lights its own star and every lower one.
	/// </summary>
	void UpdateMissionProgressUI()
	{
        if (Main.instance.defenseMissionController.waveHpDestroyedRate >= ConfigDataTable.instance.defenseMissionThreeStarDestroyRate / 100f)
		{
			// The message runs only on the frame a tier's star is first turned on, not on every
			// frame after.
			if(!starGos[2].activeInHierarchy)
			{
				starGos[2].SetActive(true);
				starGos[1].SetActive(true);
				starGos[0].SetActive(true);

				// Turning the message object off and on again re-runs its enable handling, so it
				// reappears for each new tier.
				winMessageGo.SetActive(false);
				winMessageGo.SetActive(true);
				winMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseWin_ThreeStar);
			}
		}
        else if (Main.instance.defenseMissionController.waveHpDestroyedRate >= ConfigDataTable.instance.defenseMissionTwoStarDestroyRate / 100f)
		{
			if(!starGos[1].activeInHierarchy)
			{
				starGos[1].SetActive(true);
				starGos[0].SetActive(true);

				winMessageGo.SetActive(false);
				winMessageGo.SetActive(true);
				winMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseWin_TwoStar);
			}
		}
        else if (Main.instance.defenseMissionController.waveHpDestroyedRate >= ConfigDataTable.instance.defenseMissionOneStarDestroyRate / 100f)
		{
		    if(!starGos[0].activeInHierarchy)
		    {
				starGos[0].SetActive(true);
				
				winMessageGo.SetActive(false);
				winMessageGo.SetActive(true);
				winMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseWin_OneStar);
		    }
		}
		
		//파괴된 율
        missionProgressBar.sliderValue = Main.instance.defenseMissionController.waveHpDestroyedRate;
		// The percentage is truncated, not rounded: a rate of 0.756 shows 75%.
		destroyedRateLabel.text = string.Format("{0}%",(int)(Main.instance.defenseMissionController.waveHpDestroyedRate * 100));
	}
	
	
	#region DefenseHud Functions
	/// <summary>
	/// Panels, stars, heroes and titles are set up only for a mission of type DEFENSE that casts to
	/// MissionInfoTable. Wave markers, mission talking and the Everyplay panel are set up in either
	/// case.
	/// </summary>
	public override void Init()
	{
		base.Init();

		if(currentHero != null)
			currentHero = null;
		
		Player.Mission.MissionInfoTable missionTable = null;
		
		if(Main.instance.defenseMissionController.currentMissionTable.missionType == Player.Mission.MissionType.DEFENSE)
		{
			missionTable = Main.instance.defenseMissionController.currentMissionTable as Player.Mission.MissionInfoTable;
		}
		
		if(missionTable != null)
		{
			endBattleButtonGo.SetActive(true);
			missionStartGo.SetActive(false);
			winMessageGo.SetActive(false);
			
			for(int i = 0; i < starGos.Length; i++)
			{
				starGos[i].SetActive(false);
			}

			missionProgressBar.sliderValue = 0;
				
			int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;
			
			if(heroCount > 0)
			{
				heroList.gameObject.SetActive(true);
					
				// The hero list is shifted left by one cell per extra hero plus half a cell. With
				// cellWidth 100 and 3 heroes, x = -50 + 2 * -100 = -250, at a fixed height of
				// 67.7.
				float heroDistance = -heroGrid.cellWidth;
                heroList.transform.localPosition = new Vector3(heroDistance * 0.5f + (heroCount - 1) * heroDistance, 67.7f, 0);
				
				// Each temple hero gets a deploy button, a skill button and a hidden dead marker
				// at the same index, so heroDeployButtons and heroDeadImages need at least
				// heroCount entries.
				for(int i = 0; i < heroCount; i++)
				{
					heroDeployButtons[i].deployTroopType = Player.Troop.TroopType.HERO;
					heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(i, 0, false, Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);
					ShowSkillButton(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id, true);
					ChangeActiveSkillButton(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);
					heroDeadImages[i].SetActive(false);
				}
			}
			else
			{
				heroList.gameObject.SetActive(false);
			}

			StartCoroutine(WaitForRefresh());
			
			missionTitleLabel.text = missionTable.missionTitle;
			missionStartTitleLabel.text = missionTable.missionTitle;
			missionStartDescLabel.text = missionTable.descSubTitle;
			
			// With talking entries, the wave panel's parent is toggled off and on to re-run its
			// enable handling; without any, the talking object is hidden.
			if(missionTable.missionTalkingList != null)
			{
				waveLabel.transform.parent.gameObject.SetActive(false);
				waveLabel.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				missionTalking.gameObject.SetActive(false);
			}

			Main.instance.backButtonAction = OnClickEndBattleButton;
		}
		
		// Markers from an earlier Init are destroyed and the list is replaced before new ones are
		// made for each wave.
		foreach(GameObject savePoint in _wavePoints)
		{
			Destroy(savePoint);
		}
		
		_wavePoints = new List<GameObject>();
		
		//Wave Point 생성.
		for(int i = 0; i < Main.instance.defenseMissionController.totalWaveCount; i++)
		{
			GameObject waveGo = Instantiate(wavePoint) as GameObject;
			waveGo.GetComponentInChildren<UISprite>().spriteName = "HudBgMenuIcon_WaveSwordB";
			waveGo.transform.parent = wavePointsParent;
			waveGo.transform.localScale = Vector3.one * 0.3f;		
			
			Vector3 gridLocalPos;
			
			if(Main.instance.defenseMissionController.totalWaveCount == 1)
			{
				gridLocalPos = Vector3.zero;
			}
			else
			{
				// Markers are spread along a 166-unit track with a 5-unit offset and clamped to
				// it: 3 waves give x = 5, 88 and 171, which is clamped to 166. A single wave sits
				// at the origin.
				gridLocalPos = Vector3.right * Mathf.Clamp(i / (float)(Main.instance.defenseMissionController.totalWaveCount - 1) * 166f + 5, 0 , 166);
			}
			waveGo.transform.localPosition = gridLocalPos;
				
			waveGo.name = "wavePoint" + i.ToString();
			
			_wavePoints.Add(waveGo);
		}

		// The finish callback is set before the talk starts, so OnFinishMissionTalking runs when
		// the sequence ends.
		missionTalking.onFinishedMissionTalking = OnFinishMissionTalking;
		missionTalking.StartMissionTalking(Main.instance.defenseMissionController.currentMissionTable.missionTalkingList);

		/* Everyplay */
		if(everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
		{
			everyPlayHud.SetActive(true);
		}
	}

	/// <summary>
	/// Shows the mission start panel. If a listener is registered, it first restores the back
	/// button to ending the battle, then signals that initialisation is done.
	/// </summary>
	void OnFinishMissionTalking()
	{
		missionStartGo.SetActive(true);
		
		if(onInitFinishedHandler != null)
		{
			Main.instance.backButtonAction = OnClickEndBattleButton;
			onInitFinishedHandler();
		}
	}
	
	/// <summary>
	/// The base update runs first, then the wave and progress displays are refreshed every frame
	/// from the controller.
	/// </summary>
	public override void Update()
	{
		base.Update();
		
		UpdateCurrentWaveUI();
		UpdateMissionProgressUI();
	}

	/// <summary>
	/// No pause is inserted between defense waves: the next wave starts as soon as the callback is
	/// invoked.
	/// </summary>
	public override void OnWaveEnd(Player.Mission.DefenseMissionWave waveTable, StartNextWaveDelegate startNextWaveCallback)
	{
		if(startNextWaveCallback != null)
			startNextWaveCallback();
	}
	
	public override void OnWaveChanged(Player.Mission.DefenseMissionWave waveTable)
	{
	}
	
	public override void OnTroopInfoChanged(int aliveAttackerTroopCount)
	{
	}

	/// <summary>
	/// Buttons are matched to the killed hero by id. The matching thumbnail is replaced with a
	/// texture loaded from hero/texture/, using the current texture name plus _Gray. The loop
	/// covers the temple hero count, the same range Init filled.
	/// </summary>
	public override void OnHeroKilled(Player.Hero.HeroObject hero)
	{
		for(int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
		{
			if(hero.id == heroDeployButtons[i].currentHeroObject.id)
			{
				heroDeployButtons[i].heroThumb.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/" + heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
			}
		}
				
	}

	//Defense Battle 끝.
	protected override void EndBattle(object args)
	{
		// After the base battle ending runs, any mission talk still in progress is skipped.
		base.EndBattle(args);
		
		missionTalking.SkipTalk();
	}
	#endregion
}
