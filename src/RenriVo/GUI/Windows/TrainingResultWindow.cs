/*
 * Shows the outcome of a training attack (destruction percentage, stars earned, the deployed
 * heroes and troops, and in guild training a win or defeat banner) and lets the player go home or
 * pay nectar to replay. Init hands its argument to InitCoroutine, which stores it in
 * _initArguments. The replay handlers later read isGuildTrainingMode from that field to choose
 * both the cost and the follow-up request. Replay works in two steps: OnClickReplayButton checks
 * the nectar balance and queues a confirmation popup, and StartRetry spends the nectar and reloads
 * training once the player confirms. Going home and a successful retry both restore the troop
 * snapshot before leaving.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Player;
using Player.BattleLog;
using Player.Troop;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components;
using RenriVo.AssistantSystem.J;
using Player.Bg;
using Player.Bg.Interface;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
	public class TrainingResultWindow : BaseWindow
	{
		#region Content

		/// <summary>
		/// Carries the battle result into the window; isGuildTrainingMode decides both the
		/// win/defeat banners and which nectar cost a replay uses.
		/// </summary>
		[System.Serializable]
		public struct InitArguments
		{
			public bool alreadyWin;
			public bool isAttackUserMe;
			public int destroyedRate;
			public int starCount;
			/// <summary>
			/// Keyed by troop type, so each type produces at most one troop cell in the grid.
			/// </summary>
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
		
		/// <summary>
		/// Star objects in display order; UpdateStarUI lights the first starCount of them and
		/// InitStarUI turns every one off.
		/// </summary>
		public GameObject[] starsGo;

        public GameObject winGo;
        public GameObject defeatGo;
		
		public UIGrid deployedUnitGridGo;

		public GameObject heroComponentPrefab;
		
		public GameObject troopComponentPrefab;
		
		#endregion
		
		#region Variables
		
		/// <summary>
		/// Holds the last argument of the right type; it stays unchanged when Init receives an
		/// argument of any other type.
		/// </summary>
		InitArguments _initArguments;
		
		#endregion

		#region BaseWindow Implementation


		#endregion
		
		#region Instance Methods
		
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			
			// Any other argument type leaves the window with base initialization only, still
			// showing whatever content it had before.
			if (!(windowInitArg is InitArguments))
				return;
			
			StartCoroutine(InitCoroutine(windowInitArg));
		}
		
		IEnumerator InitCoroutine(object arg)
		{
			// Everything before the yield runs synchronously inside StartCoroutine, so the result
			// is on screen in the same frame Init is called.
			_initArguments = (InitArguments) arg;
			
			UpdateDestroyedRateUI(_initArguments.destroyedRate);
			UpdateStarUI(_initArguments.starCount);
			
			SetTroopList();

            // In guild training any star counts as a win: 0 stars shows the defeat object, 1 or
            // more shows the win object; plain training hides both.
            if (_initArguments.isGuildTrainingMode)
            {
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
			
			// UpdateStarUI only ever turns stars on, so all are switched off on close to keep a
			// later result from showing stars left over from this one.
			InitStarUI();
		}

		#region Troop

		private void SetTroopList()
		{
			// Clears the previous result's cells and puts the grid back at x = 0, the base from
			// which the centring offset below is subtracted.
			RenriVoUtility.DeleteChildObject(deployedUnitGridGo.gameObject);
			deployedUnitGridGo.transform.localPosition = new Vector3(0,
			                                                         deployedUnitGridGo.transform.localPosition.y, 
			                                                         deployedUnitGridGo.transform.localPosition.z);
			
			// 영웅 부터 프리팹을 그리드에 추가합니다.
			foreach (var element in _initArguments.deployedHeroInfoList)
			{
				// Heroes are added first and without any limit, so they also use up the eight-cell
				// cap checked in the troop loop.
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
				// The cap counts every child, heroes included: with 3 heroes and 7 troop types
				// only 5 troop cells are created, and the types after that point in dictionary
				// order are left out.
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
			// Shifts the grid left by half the row's width so the row is centred on x = 0;
			// repositionNow makes the grid lay out its cells on its next update. Example:
			// cellWidth 100, 5 cells and scale 1 give 100 × 0.5 × 4 × 1 = 200, so the grid moves
			// to x = −200 and the cells span −200 to 200.
			float offset = deployedUnitGridGo.cellWidth * 0.5f * (deployedUnitGridGo.transform.childCount - 1) * deployedUnitGridGo.transform.localScale.x;
			deployedUnitGridGo.transform.localPosition = new Vector3(deployedUnitGridGo.transform.localPosition.x - offset,
			                                                         deployedUnitGridGo.transform.localPosition.y,
			                                                         deployedUnitGridGo.transform.localPosition.z);
		}

		#endregion

		#region UI

		public void UpdateDestroyedRateUI(int destroyedRate)
		{
			// The rate is a percentage: 73 gives a slider value of 0.73 and the label "73%".
			destroyedRateBar.sliderValue = destroyedRate / 100.0f;
			destroyedRateLabel.text = destroyedRate.ToString() + "%";
		}

		public void UpdateStarUI(int gainedStarCount)
		{
			// Stars that are already active are left as they are, and none are turned off here.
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
            // Lets the training controller change scenes before Exit is requested below.
            Main.instance.trainingController.isSceneChangeAllowed = true;

			// Revert Troop when cancel replay.
			Main.instance.myPlayerDataManager.playerData.troopData.LoadSnapshot();

			// 성주의 마차 특별처리.
			if(Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace > 0)
			{
				// When the restored troops include trojan horse housing space, the cached
				// BgTrojanHorse is flagged as rebuilt through IBgRebuildable; if no building is
				// cached, nothing is flagged.
				PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
				BgTrojanHorse bgTormJanHorse = playerData.bgData.cachedTrojanHorse;
				if(bgTormJanHorse != null)
				{
                    ((IBgRebuildable)bgTormJanHorse).isRebuilt = true;
                }
			}
			
			Main.instance.trainingController.Exit(null);
        }
        [Beebyte.Obfuscator.SkipRename]
        void OnClickReplayButton()
        {
            // One popup argument set is filled in either branch; only the texts and the cost
            // differ.
            TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();

            //학습모드에서 리플레이시
            if (!_initArguments.isGuildTrainingMode)
            {
                // Plain training costs the town hall's capacity value in nectar.
                BgObject bgTownHall = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall;

                // The balance is checked before any popup opens: a capacity of 2000 with 1500
                // nectar shows the not-enough-nectar message for 5 seconds and queues nothing,
                // while equal amounts pass.
                if (bgTownHall.bgProductTable.capacity > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectarResource), 5f);
                    return;
                }

                initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.SelfAttackPopup_Title);
                initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.SelfAttackPopup_Desc);
                initArgs.firstButtonArg = null;
                initArgs.firstButtonClickHandler = StartRetry;
                // "#,0" groups thousands, so 12000 shows as "12,000" under a comma-grouping
                // culture; the guild cost below is shown ungrouped.
                initArgs.firstButtonText = bgTownHall.bgProductTable.capacity.ToString("#,0");
                initArgs.secondButtonArg = null;
                initArgs.secondButtonClickHandler = ClosePopup;
                initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                initArgs.resourceType = BasePopup.ResourceType.NECTAR;
                initArgs.disableClose = false;
                initArgs.closeButtonArg = null;
                initArgs.closeButtonClilckHandler = ClosePopup;
            }
            // 길드 모드에서 리플레이시
            else
            {
                // Guild sparring uses a fixed nectar cost from the config table instead of the
                // town hall capacity.
                if (ConfigDataTable.instance.guildTraningNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectarResource), 5f);
                    return;
                }

                initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildMemberSparringPopup_Title);
                initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.GuildMemberSparringPopup_Desc);
                initArgs.firstButtonArg = null;
                initArgs.firstButtonClickHandler = StartRetry;
                initArgs.firstButtonText = ConfigDataTable.instance.guildTraningNectar.ToString();
                initArgs.secondButtonArg = null;
                initArgs.secondButtonClickHandler = ClosePopup;
                initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                initArgs.resourceType = BasePopup.ResourceType.NECTAR;
                initArgs.disableClose = false;
                initArgs.closeButtonArg = null;
                initArgs.closeButtonClilckHandler = ClosePopup;
            }

            // The popup only asks for confirmation: its first button calls StartRetry, while the
            // second button and the close button both just dequeue it.
            PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
        }
		
		#endregion
		
		#region Popup Actions
		
		void StartRetry(object arg)
		{
			// The popup is dequeued before spending, so a failed SpendNectar closes it and does
			// nothing else.
			PopupManager.instance.Dequeue();
			
			// The cost is chosen with the same mode test as in OnClickReplayButton, so the amount
			// spent matches the amount shown on the button. The result of this spend, not the
			// earlier balance check, decides whether the retry goes ahead.
			if (Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_initArguments.isGuildTrainingMode ?
			                                                                    ConfigDataTable.instance.guildTraningNectar: 
			                                                                    Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.capacity))
			{
                Main.instance.trainingController.isSceneChangeAllowed = true;

                // Revert Troop when cancel replay.
                Main.instance.myPlayerDataManager.playerData.troopData.LoadSnapshot();

				// 성주의 마차 특별처리.
				if(Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace > 0)
				{
					PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
					BgTrojanHorse bgTormJanHorse = playerData.bgData.cachedTrojanHorse;
					if(bgTormJanHorse != null)
					{
                        ((IBgRebuildable)bgTormJanHorse).isRebuilt = true;
                    }
				}

				// Plain training logs the action and reloads straight away; guild training first
				// fetches the opponent's data by the enemy player's userId and reloads only in the
				// callback.
				if(!_initArguments.isGuildTrainingMode)
				{
					NetworkManager.instance.RequestActionLogTrainingMode();
					Main.instance.trainingController.Refresh();
				}
				else
				{
					NetworkManager.instance.RequestTrainingMatchingRead(new JWWW.DelegateCallbackObjectData(DidLoadTrainingGuildUserPlayerData),
					                                                    Main.instance.myPlayerDataManager.playerData.enemyPlayerData.userId);
				}
			}
		}
		
		void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		
		void DidLoadTrainingGuildUserPlayerData(ServerErrorType errorType, object enemyPlayerData)
		{
			// On any server error the controller is not refreshed and no tracking event is sent,
			// so the result window stays in place.
			if (errorType != ServerErrorType.SUCCESS)
				return;
			
			// Records the sparring with the player's town hall level before reloading.
			FiveRocksManager.instance.TrackGuildMemberSparring(Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel());
			Main.instance.trainingController.Refresh();
		}
		
		#endregion
	}
}
