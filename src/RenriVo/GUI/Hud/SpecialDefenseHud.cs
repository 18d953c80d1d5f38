/*
 * Drives the on-screen HUD for a special defence mission, in which the player survives waves of
 * attackers. Init reads the current mission table and first-wave rewards and takes over the back
 * button. Update refreshes the destroyed rate and the remaining time every frame. The mission
 * controller calls the wave callbacks. OnWaveChanged shows a timed mission-start banner with the
 * new wave's name, troop counts and rewards. OnWaveEnd keeps the finished wave and the next-wave
 * callback, then builds a wave-clear popup of reward boxes. After two seconds, OffWaveClearGo
 * hides the popup, runs the stored callback and shows the start banner again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using Player.Hero;
using Player.Mission;

namespace RenriVo.GUI.Hud
{
    public class SpecialDefenseHud : BaseDefenseHud
    {
        public GameObject treasureBoxPrefab;

        public UIGrid treasureBoxGrid;
        public GameObject frameGo;
        public UILabel enemyDeathRateLabel;
        public UILabel remainingTimeLabel;
        public UILabel rewardGoldLabel;
        public UILabel rewardNectarLabel;
        public UILabel rewardHeroExpLabel;

        public GameObject missionStartGo;
        public GameObject waveClearGo;
        public UILabel waveClearNameLabel;
        public UILabel missionStartTitleLabel;
        public UILabel waveTitleLabel;

        public GameObject everyPlayHud;

        private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>();

        /// <summary>
        /// Set by OnWaveChanged to the wave that is now running.
        /// </summary>
        private DefenseMissionWave _defenseMissionWaveTable = null;
        /// <summary>
        /// Holds the wave that just ended. ShowWaveClearPopup reads it to build the reward boxes
        /// and the clear title.
        /// </summary>
        private DefenseMissionWave _oldDefenseMissionWaveTable = null;

        private SpecialMissionInfoTable _currentMissionInfoTable = null;
        private UIPanel[] _uiPanels;

        private bool hideHud;
        public override void Init()
        {
            base.Init();
            
            currentHero = null;

            // The mission table is only cast when the controller reports a SPECIAL_DEFENSE mission
            // type. Otherwise the field stays null.
            if (Main.instance.defenseMissionController.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE) 
            {
                _currentMissionInfoTable = Main.instance.defenseMissionController.currentMissionTable as SpecialMissionInfoTable;
            }

            endBattleButtonGo.SetActive(true);
            missionProgressBar.sliderValue = 0;

            StartCoroutine(WaitForRefresh());

            if (_currentMissionInfoTable.missionTitle != null)
                missionTitleLabel.text = _currentMissionInfoTable.missionTitle;

            // The reward labels start from wave 0's reward. If that lookup returns null, the
            // labels keep their prefab text until OnWaveChanged writes a wave's rewards.
            Controller.MainController.DefenseMissionController.DefenseReward waveReward = Main.instance.defenseMissionController.GetWaveReward(0);
            if (waveReward != null)
            {
                rewardGoldLabel.text = waveReward.gold.ToString();
                rewardNectarLabel.text = waveReward.nectar.ToString();
            }
            // Pressing the back button during the mission acts the same as pressing the end-battle
            // button.
            Main.instance.backButtonAction = OnClickEndBattleButton;

            // The finish callback runs only after every label above is filled.
            if (onInitFinishedHandler != null)
            {
                onInitFinishedHandler();
            }
            if (everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
            {
                everyPlayHud.SetActive(true);
            }
        }

        public void SortAttackDeploybuttons()
        {
        }

        public void ControlKeyboard()
        {
        }
        /// <summary>
        /// The base update runs first, then this HUD's own progress labels are refreshed.
        /// </summary>
        public override void Update()
        {
            base.Update();
            UpdateSpecialMissionProgressUI();
            ControlKeyboard();
        }

        /// <summary>
        /// The incoming count is not used. Alive and total counts come from the controller's
        /// current wave instead. For example, 6 of 20 alive sets the bar to 0.3.
        /// </summary>
        public override void OnTroopInfoChanged(int aliveAttackerTroopCount)
        {
            Controller.MainController.DefenseMissionController.WaveTroopInfo troopInfo =
                Main.instance.defenseMissionController.GetCurrentWaveAttackerTroopInfo();

            enemyDeathRateLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialDefenseHud_EnemyDeathRate), troopInfo.aliveTroopCount, troopInfo.totalTroopCount);
            missionProgressBar.sliderValue = (float)troopInfo.aliveTroopCount / (float)troopInfo.totalTroopCount;
        }
        /// <summary>
        /// Nothing happens without a next-wave callback. The callback is stored here and only
        /// invoked after the clear popup closes in OffWaveClearGo.
        /// </summary>
        public override void OnWaveEnd(DefenseMissionWave waveTable, StartNextWaveDelegate startNextWaveCallback)
        {
            if (startNextWaveCallback != null)
            {
                _oldDefenseMissionWaveTable = new DefenseMissionWave();
                _oldDefenseMissionWaveTable = waveTable;
                _startNextWaveHandler = startNextWaveCallback;
                ShowWaveClearPopup();
            }
        }
        public override void OnWaveChanged(DefenseMissionWave waveTable)
        {
            _defenseMissionWaveTable = waveTable;

            // A null wave just updates the field and leaves every banner and label as it was.
            if(_defenseMissionWaveTable != null)
            {
                missionStartGo.SetActive(true);
                // The banner is hidden by name through Invoke after two seconds.
                Invoke("OffMissionStartGo", 2f);
                waveTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(waveTable.name);
                missionStartTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(waveTable.name);
                Controller.MainController.DefenseMissionController.WaveTroopInfo troopInfo =
                    Main.instance.defenseMissionController.GetCurrentWaveAttackerTroopInfo();

                enemyDeathRateLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialDefenseHud_EnemyDeathRate), troopInfo.aliveTroopCount, troopInfo.totalTroopCount);
                missionProgressBar.sliderValue = 100;

                destroyedRateLabel.text = string.Format("{0}%", Main.instance.myPlayerDataManager.playerData.bgData.destroyedRate);

                // The time limit is read from the shared TimerManager under the key the mission
                // controller supplies. It is then formatted through the server timestamp helper.
                long remainingTime = TimerManager.instance.GetRemainingTime(Main.instance.defenseMissionController.GetTimeLimitTimerKey());
                remainingTimeLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);

                rewardGoldLabel.text = waveTable.goldReward.ToString();
                rewardNectarLabel.text = waveTable.nectarReward.ToString();

            }
        }

        /// <summary>
        /// Matches the killed hero by id against the deploy buttons. On a match, it loads a
        /// thumbnail from "hero/texture/" plus the current texture's name plus "_Gray". This relies
        /// on a gray variant existing under that name.
        /// </summary>
        public override void OnHeroKilled(HeroObject hero)
        {
            for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
            {
                if (hero.id == heroDeployButtons[i].currentHeroObject.id)
                {
                    heroDeployButtons[i].heroThumb.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/" + heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
                }
            }
        }

        /// <summary>
        /// Called every frame from Update, so the destroyed rate and the countdown stay current
        /// between wave events.
        /// </summary>
        private void UpdateSpecialMissionProgressUI()
        {
            destroyedRateLabel.text = string.Format("{0}%", Main.instance.myPlayerDataManager.playerData.bgData.destroyedRate);


            long remainingTime = TimerManager.instance.GetRemainingTime(Main.instance.defenseMissionController.GetTimeLimitTimerKey());
            remainingTimeLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
        }
        /// <summary>
        /// Rebuilds the reward row for the wave that just finished, then shows the clear banner for
        /// two seconds.
        /// </summary>
        void ShowWaveClearPopup()
        {
            // Earlier boxes are cleared first so rewards from a previous wave do not pile up in
            // the grid.
            RenriVoUtility.DeleteChildObject(treasureBoxGrid.gameObject, true);

            int boxCount = 0;
            // Gold and nectar each get one box, and only when their reward is above zero.
            if (_oldDefenseMissionWaveTable.goldReward > 0)
            {
                GameObject goldBoxGo = (GameObject)Instantiate(treasureBoxPrefab);
                goldBoxGo.transform.parent = treasureBoxGrid.transform;
                goldBoxGo.transform.localPosition = new Vector3(0, 0, 0);
                // Each box is placed at the grid origin at a scale of 135. The grid's reposition
                // lays them out afterwards.
                goldBoxGo.transform.localScale = Vector3.one * 135f;

                TreasureBoxReward goldTreasureBox = goldBoxGo.GetComponent<TreasureBoxReward>();
                goldTreasureBox.Init("GOLD", _oldDefenseMissionWaveTable.goldReward,0);
                ++boxCount;
            }

            if (_oldDefenseMissionWaveTable.nectarReward > 0)
            {
                GameObject nectarBoxGo = (GameObject)Instantiate(treasureBoxPrefab);
                nectarBoxGo.transform.parent = treasureBoxGrid.transform;
                nectarBoxGo.transform.localPosition = new Vector3(0, 0, 0);
                nectarBoxGo.transform.localScale = Vector3.one * 135f;

                TreasureBoxReward nectarTreasureBox = nectarBoxGo.GetComponent<TreasureBoxReward>();
                nectarTreasureBox.Init("NECTAR", _oldDefenseMissionWaveTable.nectarReward,0);
                ++boxCount;
            }

            // Each hero experience stone entry becomes its own box, using the entry's key as the
            // type and its value as the amount.
            if (_oldDefenseMissionWaveTable.heroExpStones.Count > 0)
            {
                for (int i = 0; i < _oldDefenseMissionWaveTable.heroExpStones.Count; ++i)
                {
                    GameObject heroExpStoneGo = (GameObject)Instantiate(treasureBoxPrefab);
                    heroExpStoneGo.transform.parent = treasureBoxGrid.transform;
                    heroExpStoneGo.transform.localPosition = new Vector3(0, 0, 0);
                    heroExpStoneGo.transform.localScale = Vector3.one * 135f;

                    TreasureBoxReward heroExpStoneTreasureBox = heroExpStoneGo.GetComponent<TreasureBoxReward>();
                    heroExpStoneTreasureBox.Init(_oldDefenseMissionWaveTable.heroExpStones.ElementAt(i).Key,
                                                                    _oldDefenseMissionWaveTable.heroExpStones.ElementAt(i).Value, 0);
                    ++boxCount;
                }
            }

            treasureBoxGrid.repositionNow = true;
            // The row is shifted on x by 85 times two minus the number of children. Four children
            // place it at -170, one child at 85, and two at 0.
            treasureBoxGrid.transform.localPosition = new Vector3(85f * (2 - treasureBoxGrid.transform.childCount), -300f, 0);
            waveClearNameLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(_oldDefenseMissionWaveTable.name);
            waveClearGo.SetActive(true);
            Invoke("OffWaveClearGo", 2f);
        }
        /// <summary>
        /// OffMissionStartGo is only reached through Invoke by its string name, so renaming it
        /// breaks the delayed hide.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OffMissionStartGo()
        {
            missionStartGo.SetActive(false);
        }
        /// <summary>
        /// Runs two seconds after the clear popup opens. It hides the popup, starts the next wave
        /// through the stored callback, and then reopens the mission-start banner, which hides
        /// itself after another two seconds.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OffWaveClearGo()
        {
            waveClearGo.SetActive(false);

            if (_startNextWaveHandler != null)
            {
                _startNextWaveHandler();
            }
            missionStartGo.SetActive(true);
            Invoke("OffMissionStartGo", 2f);
        }
    }
}
