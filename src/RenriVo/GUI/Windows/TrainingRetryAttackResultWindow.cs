/*
 * Shows a training attack's result (destruction rate, stars, deployed heroes and troops, and a win
 * or defeat banner in guild training) and offers only a way back home. InitCoroutine fills every
 * element from the InitArguments passed to Init, and Close resets the stars for the next time the
 * window is shown. Leaving restores the player's troop snapshot and marks a cached trojan horse as
 * rebuilt before calling Exit on the training controller.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Player;
using Player.BattleLog;
using Player.Troop;
using Player.Bg.Interface;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Windows
{
	public class TrainingRetryAttackResultWindow : BaseWindow
	{
		#region Content
		
		/// <summary>
		/// Only destroyedRate, starCount, the two deployment collections and isGuildTrainingMode
		/// affect what this window shows.
		/// </summary>
		[System.Serializable]
		public struct InitArguments
		{
			public bool alreadyWin;
			public bool isAttackUserMe;
			public int destroyedRate;
			public int starCount;
			public Dictionary <TroopType, DeployedTroopInfo> deployedTroopObjectsCountByTroopType;
			public List <DeployedHeroInfo> deployedHeroInfoList;
            public bool isGuildTrainingMode;
		}
		
		#endregion

		#region UI Components
		
		public GameObject returnButton;
		
		public GameObject retryButton;
		
		public UILabel destroyedRateLabel;
		
		public UISlider destroyedRateBar;
		
		public GameObject[] starsGo;

        public GameObject winGo;
        public GameObject defeatGo;

        public UIGrid deployedUnitGridGo;
		
		public GameObject heroComponentPrefab;
		
		public GameObject troopComponentPrefab;
		
		#endregion
		
		#region Variables
		
		InitArguments _initArguments;
		
		#endregion
		
		#region BaseWindow Implementation
		
		
		#endregion
		
		#region Instance Methods
		
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			
			// An argument of another type skips all content setup, so earlier labels, stars and
			// cells stay visible.
			if (!(windowInitArg is InitArguments))
				return;
			
			StartCoroutine(InitCoroutine(windowInitArg));
		}
		
		IEnumerator InitCoroutine(object arg)
		{
			_initArguments = (InitArguments) arg;
			
			UpdateDestroyedRateUI(_initArguments.destroyedRate);
			UpdateStarUI(_initArguments.starCount);
			
			SetTroopList();
			
            if (_initArguments.isGuildTrainingMode)
            {
                // A single star counts as a win in guild training; with no stars the defeat object
                // shows instead.
                winGo.SetActive(_initArguments.starCount > 0);
                defeatGo.SetActive(_initArguments.starCount == 0);
            }
            else
            {
                winGo.SetActive(false);
                defeatGo.SetActive(false);
            }
			
			yield return new WaitForSeconds(2.0f);
		}
		
		public override void Close()
		{
			base.Close();
			
			// Needed because UpdateStarUI never hides a star, so a later result would otherwise
			// inherit this one's lit stars.
			InitStarUI();
		}
		
		#region Troop
		
		private void SetTroopList()
		{
			RenriVoUtility.DeleteChildObject(deployedUnitGridGo.gameObject);
			deployedUnitGridGo.transform.localPosition = new Vector3(0,
			                                                         deployedUnitGridGo.transform.localPosition.y, 
			                                                         deployedUnitGridGo.transform.localPosition.z);
			
			// 영웅 부터 프리팹을 그리드에 추가합니다.
			foreach (var element in _initArguments.deployedHeroInfoList)
			{
				var heroBattleLogPrefab = (GameObject) Instantiate(heroComponentPrefab);
				var battleLogHeroComponent = heroBattleLogPrefab.GetComponent <BattleLogHeroComponent> ();
				battleLogHeroComponent.transform.parent = deployedUnitGridGo.transform;
				heroBattleLogPrefab.transform.localScale = Vector3.one;
				heroBattleLogPrefab.transform.localPosition = Vector3.zero;
				
				battleLogHeroComponent.Init(element.heroProductTableID);
			}
			
			// 병사들 차례로 프리팹을 그리드에 추가합니다.
			foreach (var element in _initArguments.deployedTroopObjectsCountByTroopType)
			{
				// Heroes count toward this eight-child cap too, so many heroes leave fewer troop
				// cells, while heroes themselves are never capped.
				if (deployedUnitGridGo.transform.childCount >= 8)
					break;
				
				var troopBattleLogPrefab = (GameObject) Instantiate(troopComponentPrefab);
				var battleLogTroopComponent = troopBattleLogPrefab.GetComponent <BattleLogTroopComponent> ();
				battleLogTroopComponent.transform.parent = deployedUnitGridGo.transform;
				battleLogTroopComponent.transform.localScale = Vector3.one;
				battleLogTroopComponent.transform.localPosition = Vector3.zero;
				
				battleLogTroopComponent.Init(element.Value.troopType,
				                             element.Value.deployedCount,
				                             element.Value.level);
			}
			
			// 생성한 프리팹들이 센터에 잘 표시되도록 정렬합니다.
			deployedUnitGridGo.repositionNow = true;
			// The grid moves left by half of (cells − 1) cell widths, scaled by its x scale: 6
			// cells of width 80 at scale 1 move it 200 to the left, centring the row on where it
			// started.
			float offset = deployedUnitGridGo.cellWidth * 0.5f * (deployedUnitGridGo.transform.childCount - 1) * deployedUnitGridGo.transform.localScale.x;
			deployedUnitGridGo.transform.localPosition = new Vector3(deployedUnitGridGo.transform.localPosition.x - offset,
			                                                         deployedUnitGridGo.transform.localPosition.y,
			                                                         deployedUnitGridGo.transform.localPosition.z);
		}
		
		#endregion
		
		#region UI
		
		public void UpdateDestroyedRateUI(int destroyedRate)
		{
			// For example, 45 becomes a slider value of 0.45 and the text "45%".
			destroyedRateBar.sliderValue = destroyedRate / 100.0f;
			destroyedRateLabel.text = destroyedRate.ToString() + "%";
		}
		
		public void UpdateStarUI(int gainedStarCount)
		{
			for (int i = 0; i < gainedStarCount; i++)
			{
				if (starsGo[i].activeSelf == false)
				{
                    starsGo[i].SetActive(true);
				}
			}
		}
		
		protected void InitStarUI()
		{
			for (int i = 0; i < starsGo.Length; i++)
			{
				starsGo[i].SetActive(false);
			}
		}
		
		#endregion
		
		#endregion
		
		#region Button Actions
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickReturnHomeButton()
		{
            // Set before the snapshot is restored and Exit is called, so the controller allows the
            // scene change.
            Main.instance.trainingController.isSceneChangeAllowed = true;

            // Revert Troop when cancel replay.
            Main.instance.myPlayerDataManager.playerData.troopData.LoadSnapshot();

			// 성주의 마차 특별처리.
			if(Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace > 0)
			{
				// This handling runs only when the restored troops hold trojan horse housing space
				// and a building is cached.
				PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
				Player.Bg.BgTrojanHorse bgTormJanHorse = playerData.bgData.cachedTrojanHorse;
				if(bgTormJanHorse != null)
				{
                    ((IBgRebuildable)bgTormJanHorse).isRebuilt = true;
                }
			}
			
			Main.instance.trainingController.Exit(null);
		}
		
		#endregion
	}
}
