/*
 * Drives the defense-mission HUD from the shared defense mission controller. Init resets the
 * stars, banners and hero deploy buttons, rebuilds one wave marker per wave and then starts the
 * mission talk. When the talk finishes, OnFinishMissionTalking shows the start banner and hands
 * control back through onInitFinishedHandler. Each frame, Update polls the controller to move the
 * wave bar and the destroyed-rate bar and to unlock stars. Two fields persist between frames:
 * _prevWave and the marker list built in Init, which the wave display indexes by wave number.
 */
using System.Collections.Generic;
using RenriVo.GUI.Components;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class DefenseHud : BaseDefenseHud
    {
        public UILabel waveLabel;
        public UISlider waveBar;
        public Transform wavePointsParent;
        public GameObject wavePoint;
        public GameObject[] starGos;
        public Player.MissionTalking missionTalking;
        public GameObject missionStartGo;
        public UILabel missionStartTitleLabel;
        public UILabel missionStartDescLabel;
        public GameObject winMessageGo;
        public UILabel winMessageLabel;        
        public GameObject everyPlayHud;
					
		/// <summary>
		/// Holds one marker per wave, indexed by wave number. Init rebuilds it, and
		/// UpdateCurrentWaveUI indexes it from 0 up to the current wave, so it must hold at least
		/// currentWave + 1 entries.
		/// </summary>
		private List<GameObject> _wavePoints = new List<GameObject>();
        /// <summary>
        /// Starts at -1, which no valid wave can equal, so the first frame with a real wave always
        /// writes the label and the markers.
        /// </summary>
        private int _prevWave = -1;

        /// <summary>
        /// Called every frame from Update. With no wave list, or a negative current wave, the bar
        /// and label are cleared and the method returns before indexing any wave data.
        /// </summary>
        private void UpdateCurrentWaveUI()
        {
            if (Controller.Main.instance.defenseMissionController.listCDefenseMissionWave == null || Controller.Main.instance.defenseMissionController.currentWave < 0)
            {
                waveBar.sliderValue = 0.0f;
                waveLabel.text = string.Empty;
                return;
            }

            if (Controller.Main.instance.defenseMissionController.totalWaveCount > 1)
            {
                // The fill is whole waves done plus the fraction of the current wave's lifeTime
                // that has elapsed, over (total - 1). For example, with 3 waves, current wave 1
                // and 10 of 20 seconds elapsed, (1 + 0.5) / 2 = 0.75.
                float wavePercent = (Controller.Main.instance.defenseMissionController.currentWave + (Time.time - Controller.Main.instance.defenseMissionController.waveStartTime) / Controller.Main.instance.defenseMissionController.listCDefenseMissionWave[Controller.Main.instance.defenseMissionController.currentWave].lifeTime) / (Controller.Main.instance.defenseMissionController.totalWaveCount - 1);
                waveBar.sliderValue = wavePercent;
                
                // The label text and the marker sprites change only when the wave index changes,
                // so this work is skipped on all other frames.
                if (Controller.Main.instance.defenseMissionController.currentWave != _prevWave)
                {
                    waveLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DefenseStart), Controller.Main.instance.defenseMissionController.currentWave + 1, Controller.Main.instance.defenseMissionController.totalWaveCount);
                    // Marks every wave up to and including the current one with the sprite for a
                    // reached wave. Markers are created in Init with a different sprite.
                    for(int i = 0; i <= Controller.Main.instance.defenseMissionController.currentWave; ++i)
                    {
                        _wavePoints[i].GetComponentInChildren<UISprite>().spriteName = "HudBgMenuIcon_WaveSword";
                    }
                    _prevWave = Controller.Main.instance.defenseMissionController.currentWave;
                }
            }
            else if(Controller.Main.instance.defenseMissionController.totalWaveCount == 1)
            {
                //스테이지에 Wave가 1개일 경우, 임시방편으로 수치 강제 처리
                float wavePercent = Controller.Main.instance.defenseMissionController.currentWave + (Time.time - Controller.Main.instance.defenseMissionController.waveStartTime) / Controller.Main.instance.defenseMissionController.listCDefenseMissionWave[Controller.Main.instance.defenseMissionController.currentWave].lifeTime;
                // There is no (total - 1) divisor here because it would be zero. The fill is just
                // the fraction of the single wave elapsed, so 5 of 20 seconds gives 0.25.
                waveBar.sliderValue = wavePercent;
                
                if (Controller.Main.instance.defenseMissionController.currentWave != _prevWave)
                {
                    waveLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DefenseStart), Controller.Main.instance.defenseMissionController.currentWave + 1, Controller.Main.instance.defenseMissionController.totalWaveCount);
                    for(int i = 0; i <= Controller.Main.instance.defenseMissionController.currentWave; ++i)
                    {
                        _wavePoints[i].GetComponentInChildren<UISprite>().spriteName = "HudBgMenuIcon_WaveSword";
                    }
                    _prevWave = Controller.Main.instance.defenseMissionController.currentWave;
                }
            }
        }

        /// <summary>
        /// Checks the star thresholds from highest to lowest, so only the best tier reached runs on
        /// a given frame. The config rates are percentages and are divided by 100 to compare with
        /// the controller's 0-to-1 rate.
        /// </summary>
        private void UpdateMissionProgressUI()
        {
            if (Controller.Main.instance.defenseMissionController.waveHpDestroyedRate >= Base.ConfigDataTable.instance.defenseMissionThreeStarDestroyRate / 100f)
            {
                // Star activity acts as a one-shot latch, so the win message is shown once per
                // tier rather than on every frame.
                if (starGos[2].activeInHierarchy == false)
                {
                    starGos[2].SetActive(true);
                    starGos[1].SetActive(true);
                    starGos[0].SetActive(true);
                    // Deactivating and then reactivating the message object makes Unity fire its
                    // disable and enable callbacks again, even when it was already shown for a
                    // lower tier.
                    winMessageGo.SetActive(false);
                    winMessageGo.SetActive(true);
                    winMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseWin_ThreeStar);
                }
            }
            else if (Controller.Main.instance.defenseMissionController.waveHpDestroyedRate >= Base.ConfigDataTable.instance.defenseMissionTwoStarDestroyRate / 100f)
            {
                if (starGos[1].activeInHierarchy == false)
                {
                    starGos[1].SetActive(true);
                    starGos[0].SetActive(true);
                    winMessageGo.SetActive(false);
                    winMessageGo.SetActive(true);
                    winMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseWin_TwoStar);
                }
            }
            else if (Controller.Main.instance.defenseMissionController.waveHpDestroyedRate >= Base.ConfigDataTable.instance.defenseMissionOneStarDestroyRate / 100f)
            {
                if (starGos[0].activeInHierarchy == false)
                {
                    starGos[0].SetActive(true);
                    winMessageGo.SetActive(false);
                    winMessageGo.SetActive(true);
                    winMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DefenseWin_OneStar);
                }
            }

            missionProgressBar.sliderValue = Controller.Main.instance.defenseMissionController.waveHpDestroyedRate;
            // The cast truncates rather than rounds, so a rate of 0.678 displays as "67%".
            destroyedRateLabel.text = string.Format("{0}%", (int)(Controller.Main.instance.defenseMissionController.waveHpDestroyedRate * 100f));
        }

        #region overrided implementations
        /// <summary>
        /// base.Init runs first, so the base HUD is set up before this class overrides its hero and
        /// button state.
        /// </summary>
        public override void Init()
        {
            base.Init();

            currentHero = null;
			Player.Mission.MissionInfoTable tableA = null;

			// Only a mission whose type is DEFENSE and whose table is a MissionInfoTable sets
			// tableA. Otherwise, the whole setup block below is skipped, but the wave markers and
			// mission talk still run.
			if(Controller.Main.instance.defenseMissionController.currentMissionTable.missionType == Player.Mission.MissionType.DEFENSE)
			{
				tableA = Controller.Main.instance.defenseMissionController.currentMissionTable as Player.Mission.MissionInfoTable;
			}

            if (tableA != null)
            {
                endBattleButtonGo.SetActive(true);

                missionStartGo.SetActive(false);
                winMessageGo.SetActive(false);

                for (int i = 0; i < starGos.Length; i++)
                {
                    starGos[i].SetActive(false);
                }

                missionProgressBar.sliderValue = 0;

                // Each temple hero has a matching deploy button and dead image by index, so
                // heroDeployButtons and heroDeadImages must have at least this many entries.
                int deployableCount = Controller.Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;

                if (deployableCount > 0)
                {
                    heroList.gameObject.SetActive(true);

                    float spacingX = -heroGrid.cellWidth;
                    // Shifts the list left by half a cell plus one cell for each extra hero, with
                    // a fixed height. For example, a cellWidth of 100 and 3 heroes gives x = -50 +
                    // 2 * -100 = -250.
                    heroList.transform.localPosition = new Vector3(spacingX * 0.5f + (deployableCount - 1) * spacingX, 67.7f, 0);

                    for (int i = 0; i < deployableCount; ++i)
                    {
                        heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(Controller.Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);

                        ShowSkillButton(Controller.Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id, true);
                        ChangeActiveSkillButton(Controller.Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);

                        heroDeadImages[i].SetActive(false);
                    }
                }
                else
                {
                    heroList.gameObject.SetActive(false);
                }

                StartCoroutine(WaitForRefresh());

                missionTitleLabel.text = tableA.missionTitle;
                missionStartTitleLabel.text = tableA.missionTitle;
                missionStartDescLabel.text = tableA.descSubTitle;

                if (tableA.missionTalkingList != null)
                {
                    waveLabel.transform.parent.gameObject.SetActive(false);
                    waveLabel.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    missionTalking.gameObject.SetActive(false);
                }

                Controller.Main.instance.backButtonAction = OnClickEndBattleButton;
            }

            // Markers from an earlier Init are destroyed before new ones are made, so calling Init
            // again does not stack duplicate markers.
            foreach (GameObject go in _wavePoints)
            {
                Destroy(go);					
            }
            _wavePoints = new List<GameObject>();

            for(int i = 0; i < Controller.Main.instance.defenseMissionController.totalWaveCount; ++i)
            {
                GameObject obj = Instantiate(wavePoint) as GameObject;
                obj.GetComponentInChildren<UISprite>().spriteName = "HudBgMenuIcon_WaveSwordB";
                obj.transform.parent = wavePointsParent;
                obj.transform.localScale = Vector3.one * 0.3f;
                
                Vector3 position;
                if (Controller.Main.instance.defenseMissionController.totalWaveCount == 1)
                {
                    position = Vector3.zero;
                }
                else
                {
                    // Spreads markers across 0 to 166 units with a 5-unit offset, and the clamp
                    // pulls the last one back. With 3 waves, the positions come out as 5, 88 and
                    // 171, which is clamped to 166.
                    position = Vector3.right * Mathf.Clamp(i / (float)(Controller.Main.instance.defenseMissionController.totalWaveCount - 1) * 166f + 5f, 0, 166f);
                }
                obj.transform.localPosition = position;
                obj.name = "wavePoint" + i.ToString();
					
                _wavePoints.Add(obj);
            }
				
            // The callback is assigned before the talk starts, so the finish handler is in place
            // when StartMissionTalking is called.
            missionTalking.onFinishedMissionTalking = OnFinishMissionTalking;
            missionTalking.StartMissionTalking(Controller.Main.instance.defenseMissionController.currentMissionTable.missionTalkingList);

            if (everyPlayHud != null && Manager.EveryPlayManager.instance.IsRecordingModeEnabled())
            {
                everyPlayHud.SetActive(true);
            }
        }

        /// <summary>
        /// Runs when the mission talk ends. The back-button assignment and the init-finished
        /// notification both happen only when a handler has been registered.
        /// </summary>
        private void OnFinishMissionTalking()
        {
            missionStartGo.SetActive(true);

            if (onInitFinishedHandler != null)
            {
                Controller.Main.instance.backButtonAction = OnClickEndBattleButton;
                onInitFinishedHandler();                
            }
        }

        /// <summary>
        /// The base HUD updates first, then the wave bar, then the destroyed-rate and star state,
        /// all polled from the controller on every frame.
        /// </summary>
        public override void Update()
        {
            base.Update();

            UpdateCurrentWaveUI();
            UpdateMissionProgressUI();
        }

        /// <summary>
        /// The next wave starts at once through the callback, with no pause or wave-end display in
        /// between. A null callback is ignored.
        /// </summary>
        public override void OnWaveEnd(Player.Mission.DefenseMissionWave waveTable, BaseDefenseHud.StartNextWaveDelegate startNextWaveCallback)
        {
            if (startNextWaveCallback != null)
            {
                startNextWaveCallback();
            }
        }

        public override void OnWaveChanged(Player.Mission.DefenseMissionWave waveTable)
        {
        }

        public override void OnTroopInfoChanged(int aliveAttackerTroopCount)
        {

        }

        /// <summary>
        /// Finds the deploy button whose hero matches the killed one by id, and swaps its thumbnail
        /// for a texture named after the current one with "_Gray" appended, loaded from
        /// "hero/texture/".
        /// </summary>
        public override void OnHeroKilled(Player.Hero.HeroObject hero)
        {
            for (int i = 0; i < Controller.Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; ++i)
            {
                if (hero.id == heroDeployButtons[i].currentHeroObject.id)
                {
                    heroDeployButtons[i].heroThumb.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("hero/texture/" + heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
                }
            }
        }

        /// <summary>
        /// After the base class ends the battle, any mission talk still playing is skipped.
        /// </summary>
        protected override void EndBattle(object args)
        {
            base.EndBattle(args);

            missionTalking.SkipTalk();
        }

        #endregion
    }
}
