/*
 * Drives the mission map and the mission result screen. It shows a chapter of mission buttons for
 * one difficulty, a description panel for the chosen mission, and a result frame after a battle or
 * a spend mission. Init picks a mode from InitArguments. PROCESS and REVIVE build the clickable
 * chapter map. RESULT plays the success or failure layout, fills the reward and hero experience
 * widgets, and then chains animation callbacks: an optional slide to the next chapter, an optional
 * unlock effect, and finally the return and revive buttons. Chapter prefabs are instantiated once
 * into chapterGos and reused across openings. The last chapter and difficulty are kept in
 * PlayerPrefs between openings. Starting a mission hands the chosen MissionInfoTable to the battle
 * controllers through a parameter dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using LocalizationSystem;
using RenriVo.Manager;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Component.Utilities;
using Player.Hero;
using Player.Mission;
using Player.Troop;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// 전투 선택 창 클래스.
	/// </summary>
	public class MissionWindow : BaseWindow
	{
		//==========================================================================
		// Constants.
		//==========================================================================
		#region Constants

		private const int MIN_CHAPTER = 1;
		/// <summary>
		/// Upper bound for the chapter arrows and the size of chapterGos. Chapters are 1-based, but
		/// chapterGos and chapterPathList are indexed with chapter - 1, so chapter 9 lives in slot
		/// 8.
		/// </summary>
		private const int MAX_CHAPTER = 9;

		#endregion


		//==========================================================================
		// Class Variables.
		//==========================================================================
		#region Class Variables

		public List<string> chapterPathList;
		/// <summary>
		/// Shown only when the tutorial is complete and the window is not in RESULT mode, so
		/// difficulty cannot be switched while a result is on screen.
		/// </summary>
		public GameObject difficultyButtonsRoot;
		/// <summary>
		/// Each entry carries its own difficulty value, and InitMissionWindowUiGos matches on that
		/// value. InitMissionProcessWindow, however, indexes this list directly with
		/// availableDifficulty, so entry i is expected to be the button for difficulty i.
		/// </summary>
		public List<MissionDifficultyButton> missionDifficultyButtons;
		/// <summary>
		/// Parent transform for chapter objects that GetChapterGo instantiates on first use.
		/// </summary>
		public Transform parentTransform;

		/// <summary>
		/// Hidden by InitMissionWindowUiGos. A failed result shows it at once, while a successful
		/// result shows it only after the ActivateReturnButton delay.
		/// </summary>
		public GameObject returnButtonGo;
		public GameObject reviveButtonGo;
		public GameObject missionStartButtonGo;

		/// <summary>
		/// At most one of these two panels is visible. UpdateMissionDescription picks one from the
		/// mission's isLocked flag, and chapter or difficulty changes hide both.
		/// </summary>
		public GameObject missionDescGo;
		public GameObject missionDescLockedGo;

		/// <summary>
		/// starGo is shown only for a successful result. starsGo must have at least three children,
		/// which are reset to hidden and then switched on one per earned star.
		/// </summary>
		public GameObject starGo;
		public GameObject starsGo;

		/// <summary>
		/// The chapter frame is used in all three modes. The process frame is used for PROCESS and
		/// REVIVE. The result frame plus either the success or the failed frame is used for RESULT.
		/// </summary>
		public GameObject missionChapterFrameGo;
		public GameObject missionProcessFrameGo;
		public GameObject missionResultFrameGo;
		public GameObject missionSuccessFrameGo;
		public GameObject missionFailedFrameGo;

		/// <summary>
		/// rewardGo is used for attack and defense missions. requriedResourceGo, with the required
		/// gold and nectar labels, is used for spend missions.
		/// </summary>
		public GameObject rewardGo;
		public GameObject requriedResourceGo;

		/// <summary>
		/// unlockEffectGo is moved onto the next available mission's button during the success
		/// layout and switched on by UnlockAnimationCallback. lockSpriteGo is visible while the
		/// tutorial is incomplete.
		/// </summary>
		public GameObject unlockEffectGo;
		public GameObject lockSpriteGo;

		/// <summary>
		/// ActivateChapter hides the previous arrow on chapter MIN_CHAPTER and the next arrow on
		/// chapter MAX_CHAPTER.
		/// </summary>
		public UIImageButton nextChapterButton;
		public UIImageButton prevChapterButton;

		/// <summary>
		/// Text of the start button. Attack and defense missions share one string, and spend
		/// missions use another.
		/// </summary>
		public UILabel activateMissionButtonLabel;

		public UILabel missionDescTitleLabel;
		public UILabel missionDescLabel;

		/// <summary>
		/// Reward labels for the description panel. They are reset to "0" and then filled from the
		/// mission's progress reward list, so a reward type that is not in the list reads zero.
		/// </summary>
		public UILabel goldRewardLabel;
		public UILabel nectarRewardLabel;
		public UILabel expRewardLabel;
		/// <summary>
		/// The gem slot is shared by gem and aether rewards. Only the sprite changes between the
		/// two.
		/// </summary>
		public UILabel gemRewardLabel;
		public GameObject gemRewardGo;
		public UISprite gemRewardSprite;

		/// <summary>
		/// The "etc" slot is shared by equipment vouchers and hero experience stones. Its texture
		/// comes from the matching table's thumbnail.
		/// </summary>
		public UILabel etcRewardLabel;
		public GameObject etcRewardGo;
		public UITexture etcRewardTexture;

		/// <summary>
		/// Widgets for the success result. There is one hero component per deployed hero in
		/// dictionary order. Components beyond the deployed count are hidden, and the array length
		/// caps how many heroes are shown.
		/// </summary>
		public AttackResultHeroComponent[] resultHeroComponentsForSuccess;
		public GameObject plunderedGemGoForSuccess;
		public UISprite plunderedGemSpriteForSuccess;
		public UILabel plunderedGemLabelForSuccess;
		public UILabel plunderedGoldLabelForSuccess;
		public UILabel plunderedNectarLabelForSuccess;
		public GameObject plunderedEtcGoForSuccess;
		public UITexture plunderedEtcTextureForSuccess;
		public UILabel plunderedEtcLabelForSuccess;

		/// <summary>
		/// Failed-result counterparts of the success widgets above, filled the same way by
		/// MissionFailedAnimation.
		/// </summary>
		public AttackResultHeroComponent[] resultHeroComponentsForFailed;
		public GameObject plunderedGemGoForFailed;
		public UISprite plunderedGemSpriteForFailed;
		public UILabel plunderedGemLabelForFailed;
		public UILabel plunderedGoldLabelForFailed;
		public UILabel plunderedNectarLabelForFailed;
		public GameObject plunderedEtcGoForFailed;
		public UITexture plunderedEtcTextureForFailed;
		public UILabel plunderedEtcLabelForFailed;

		/// <summary>
		/// Gold and nectar cost shown for spend missions. PlayMission checks and spends these same
		/// table values.
		/// </summary>
		public UILabel requiredGoldLabel;
		public UILabel requiredNectarLabel;

		/// <summary>
		/// Mission button currently selected in the map. OnClickMissionButton sets it, the start
		/// button reads it, and Close clears its checkbox and selection ring.
		/// </summary>
		public MissionButton curMissionButton { get; private set; }

		/// <summary>
		/// Backed by PlayerPrefs, so every read and write goes to storage and the value survives
		/// closing the window. -1 means nothing is stored, and ClearLastMissionCachingData returns
		/// it to that state.
		/// </summary>
		private int _lastDifficulty
		{
			get { return PlayerPrefs.GetInt("MissionWindow._lastDifficulty", -1); }
			set { PlayerPrefs.SetInt("MissionWindow._lastDifficulty", value); }
		}

		/// <summary>
		/// Written when a mission is started and when a success moves progress to a higher
		/// difficulty. PROCESS mode reopens on this chapter if it is set.
		/// </summary>
		private int _lastChapter
		{
			get { return PlayerPrefs.GetInt("MissionWindow._lastChapter", -1); }
			set { PlayerPrefs.SetInt("MissionWindow._lastChapter", value); }
		}

		/// <summary>
		/// Cache of instantiated chapter objects, indexed by chapter - 1. GetChapterGo fills null
		/// slots on demand. Close only deactivates them, so a later Init reuses the same instances.
		/// </summary>
		private GameObject[] chapterGos = new GameObject[MAX_CHAPTER];
		/// <summary>
		/// Previous selection, kept only so it can be deselected when another button is clicked.
		/// </summary>
		private MissionButton _oldMissionButton;
		/// <summary>
		/// Difficulty the map is showing. It can differ from missionData.availableDifficulty after
		/// the player switches tabs, and the most-proceeded marker appears only when the two are
		/// equal.
		/// </summary>
		private int _currentDifficulty;
		/// <summary>
		/// The previous button is unchecked and the current one is checked on every difficulty
		/// click. The current one is first set in InitMissionWindowUiGos.
		/// </summary>
		private MissionDifficultyButton _oldDifficultyButton;
		private MissionDifficultyButton _curDifficultyButton;

		/// <summary>
		/// 현재 보여지고 있는(플레이어가 토글로 페이지를 넘기며 볼 수도 있으니) 챕터 값.
		/// </summary>
		private int _currChapter;
		/// <summary>
		/// 미션 전투 후 다음 챕터 값.
		/// </summary>
		private int _nextChapter;
		/// <summary>
		/// 미션 발동 시 현재 챕터 값. Mission 진행 시 설정된다.
		/// </summary>
		private int _currentChapter;
		/// <summary>
		/// Set by MissionSuccessAnimation when the finished mission's chapter differs from the next
		/// mission's chapter. DoneAnimationCallback then plays the slide before the unlock step.
		/// </summary>
		private bool _isChapterTransitioned;
		/// <summary>
		/// Copy of InitArguments.isMissionSuccess for the current result.
		/// </summary>
		private bool _isMissionSucceeded;
		/// <summary>
		/// Table of the mission being launched. PlayMission sets it, and the launch coroutines pass
		/// it to the battle controllers under "MISSION_INFO_TABLE" after the loading HUD finishes.
		/// </summary>
		private MissionInfoTable _missionTable;
		private MissionType _backupMissionType;

		/// <summary>
		/// Mode chosen by the last Init. It stays PROCESS until an Init with InitArguments runs.
		/// </summary>
		private WindowType _windowType = WindowType.PROCESS;

		/// <summary>
		/// Undiscounted revive prices computed by CalculateReviveCost. The _totalDiscount fields
		/// are what is actually charged, after rate discounts and after converting unaffordable
		/// nectar or aether into gems.
		/// </summary>
		private int _totalGemToRevive;
		private int _totalNectarToRevive;
		private int _totalAetherToRevive;
		private int _totalDiscountGem;
		private int _totalDiscountNectar;
		private int _totalDiscountAether;

		/// <summary>
		/// Id of the mission the result refers to, taken from InitArguments in RESULT mode. It
		/// outlives the result, because revive cost, the animation callbacks and a later PROCESS
		/// init that checks for a difficulty unlock all read it.
		/// </summary>
		private string _doneMissionId;
		#endregion


		//==========================================================================
		// JSON Parameters.
		//==========================================================================
		#region JSON Parameters

		#endregion


		//==========================================================================
		// Enums.
		//==========================================================================
		#region Enums

		public enum WindowType
		{
			PROCESS,	// 미션 진행 중 창.
			/// <summary>
			/// Builds the same map as PROCESS, but ignores the stored chapter and difficulty and
			/// opens on the progress chapter. Closing the window in this mode also closes the
			/// current battle controller.
			/// </summary>
			REVIVE,		// 부활 가능 중.
			RESULT,		// 미션 결과 창.
		}

		#endregion


		//==========================================================================
		// Instance Variables.
		//==========================================================================


		//==========================================================================
		// Public Default Methods.
		//==========================================================================
		#region Public Default Methods

		public override void Init(object windowInitArg)
		{
			// The base init runs even when the argument is not an InitArguments, but then nothing
			// here is reset. Init is also re-entered in place to switch modes: PlayMission
			// re-enters it for a finished spend mission, and DidReviveAndContinueMission re-enters
			// it after a revive.
			base.Init(windowInitArg);

			if (!(windowInitArg is InitArguments))
			{
				return;
			}

			// 지역변수 초기화.
			_oldMissionButton = null;
			curMissionButton = null;
			_oldDifficultyButton = null;
			_curDifficultyButton = null;
			_currChapter = 0;
			_nextChapter = 0;
			_currentChapter = 0;

			// 최초 진입시 window type을 지정합니다.
			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
			// Starts from the highest unlocked difficulty. InitMissionWindowUiGos may replace it
			// with the stored difficulty.
			_currentDifficulty = missionData.availableDifficulty;

			// MissionWindow style 지정.
			InitArguments args = (InitArguments)windowInitArg;
			// _windowType must be assigned before InitMissionWindowUiGos runs, because that method
			// reads it to decide whether the difficulty buttons are visible.
			_windowType = args.windowType;

			InitMissionWindowUiGos();
			switch (_windowType)
			{
				case WindowType.PROCESS:
					InitMissionProcessWindow();
					break;

				case WindowType.RESULT:
					InitMissionResultWindow(args);
					break;

				// REVIVE shares the process setup. InitMissionProcessWindow itself checks
				// _windowType to skip the stored chapter and difficulty.
				case WindowType.REVIVE:
					InitMissionProcessWindow();
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Hides every cached chapter without destroying it, hides both description panels, clears
		/// the selected button's check state and ring, and drops the etc reward texture reference.
		/// The stored chapter and difficulty are kept, so reopening returns to the same place.
		/// </summary>
		public override void Close()
		{
			base.Close();

			for (int index = 0; index < chapterGos.Length; index++)
			{
				if (chapterGos[index] != null)
				{
					chapterGos[index].SetActive(false);
				}
			}

			missionDescGo.SetActive(false);
			missionDescLockedGo.SetActive(false);

			if (curMissionButton != null)
			{
				UICheckbox curCheckbox = curMissionButton.gameObject.GetComponent<UICheckbox>();
				curCheckbox.isChecked = false;
				curMissionButton.selectedRingGo.SetActive(false);
			}
			etcRewardTexture.mainTexture = null;
		}

		#endregion


		//==========================================================================
		// Public Methods.
		//==========================================================================
		#region Public Methods

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickMissionButton(MissionButton missionButton)
		{
			// Called with the clicked button. It moves the selection highlight from the previous
			// button and refreshes the description panel. This method dereferences
			// curMissionButton without a null check when the shown difficulty is the available
			// one.
			_oldMissionButton = curMissionButton;
			curMissionButton = missionButton;

			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

			if (_oldMissionButton != null)
			{
				_oldMissionButton.SetSelected(false);
			}

			if (curMissionButton != null)
			{
				curMissionButton.SetSelected(true);
				UpdateMissionDescription(curMissionButton);
			}

			// Most-proceeded marker on the next available mission, drawn only while the shown
			// difficulty matches availableDifficulty. When that mission itself is selected, the
			// effect shows and the arrow hides; selecting any other mission shows the arrow only.
			// GetMissionButtonByMissionId indexes the mission table directly, so
			// nextAvailableMissionId must be a known id here.
			if (_currentDifficulty == missionData.availableDifficulty)
			{
				MissionButton nextMissionButton = GetMissionButtonByMissionId(missionData.nextAvailableMissionId, missionData.availableDifficulty);
				if (curMissionButton.missionId == missionData.nextAvailableMissionId)
				{
					nextMissionButton.mostProceededEffectGo.SetActive(true);
					nextMissionButton.mostProceededArrowGo.SetActive(false);
				}
				else
				{
					nextMissionButton.mostProceededEffectGo.SetActive(false);
					nextMissionButton.mostProceededArrowGo.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Switches the difficulty tab. It unchecks the previous button, checks the new one, and
		/// rebuilds the same chapter's buttons for the new difficulty through ActivateChapter. It
		/// expects _curDifficultyButton to have been set during init. The description is hidden
		/// because the selection belonged to the old difficulty, and the panel is refreshed so the
		/// widgets redraw.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		public void OnClickMissionDifficultyButton(MissionDifficultyButton missionDifficultyButton)
		{
			if (missionDifficultyButton == null)
			{
				return;
			}

			_oldDifficultyButton = _curDifficultyButton;
			_curDifficultyButton = missionDifficultyButton;

			_oldDifficultyButton.SetCheck(false);
			_curDifficultyButton.SetCheck(true);

			_currentDifficulty = missionDifficultyButton.difficulty;
			ActivateChapter(_currentDifficulty, _currentChapter);

			missionDescGo.SetActive(false);
			missionDescLockedGo.SetActive(false);
			gameObject.GetComponent<UIPanel>().Refresh();
		}

		#endregion


		//==========================================================================
		// Protected Methods.
		//==========================================================================
		#region Protected Methods

		#endregion


		//==========================================================================
		// Private Methods.
		//==========================================================================
		#region Private Methods

		private void InitMissionWindowUiGos()
		{
			// Resets every frame, panel, star and button to hidden so each mode turns on only what
			// it needs. It then loads the stored chapter and difficulty, using -1 as the
			// not-stored value.
			missionChapterFrameGo.SetActive(false);
			missionProcessFrameGo.SetActive(false);
			missionResultFrameGo.SetActive(false);
			missionSuccessFrameGo.SetActive(false);
			missionFailedFrameGo.SetActive(false);

			missionDescGo.SetActive(false);
			missionDescLockedGo.SetActive(false);

			starGo.SetActive(false);

			returnButtonGo.SetActive(false);
			reviveButtonGo.SetActive(false);

			// In PROCESS and REVIVE modes this chapter is overwritten again by
			// InitMissionProcessWindow.
			if (_lastChapter != -1)
			{
				_currentChapter = _lastChapter;
			}

			if (_lastDifficulty != -1)
			{
				_currentDifficulty = _lastDifficulty;
			}

			difficultyButtonsRoot.SetActive(
				Main.instance.myPlayerDataManager.isTutorialComplete &&
				_windowType != WindowType.RESULT
			);

			// Every difficulty button is initialized, and the one whose difficulty equals
			// _currentDifficulty is checked and remembered. If none match, _curDifficultyButton
			// stays null from Init.
			for (int buttonNum = 0; buttonNum < missionDifficultyButtons.Count; buttonNum++)
			{
				missionDifficultyButtons[buttonNum].Init();

				if (missionDifficultyButtons[buttonNum].difficulty == _currentDifficulty)
				{
					missionDifficultyButtons[buttonNum].SetCheck(true);
					_curDifficultyButton = missionDifficultyButtons[buttonNum];
				}
			}

			// 초기 별 상태 지정.
			for (int starCount = 0; starCount < 3; starCount++)
			{
				// The window's star row starts empty. MissionSuccessAnimation turns on one child
				// per star earned.
				starsGo.transform.GetChild(starCount).gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Chooses the chapter to open. It starts at chapter 1 and then uses the chapter of
		/// nextAvailableMissionId. If that id is empty or unknown, or its chapter exceeds the cache
		/// size, it returns before any chapter is shown. Outside REVIVE, stored values then win.
		/// For example, with the next mission in chapter 4 and stored chapter 2, PROCESS opens
		/// chapter 2 and REVIVE opens chapter 4.
		/// </summary>
		private void InitMissionProcessWindow()
		{
			missionChapterFrameGo.SetActive(true);
			missionProcessFrameGo.SetActive(true);
			unlockEffectGo.SetActive(false);

			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
			Dictionary<string, MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables;

			// 현재 가능한 chapter 값을 셋팅.
			_currentChapter = MIN_CHAPTER;
			if (string.IsNullOrEmpty(missionData.nextAvailableMissionId) || !missionInfoTables.ContainsKey(missionData.nextAvailableMissionId))
			{
				return;
			}
			_currentChapter = missionInfoTables[missionData.nextAvailableMissionId].chapter;
			if (_currentChapter > chapterGos.Count())
			{
				return;
			}

			// Plays the unlock animation of the newly reached difficulty when three conditions
			// hold: the player last started a mission from the final chapter, the stored
			// difficulty differs from availableDifficulty, and the mission finished last time
			// (_doneMissionId, kept from the earlier RESULT init) leads straight to the next
			// available mission.
			if (_lastChapter == MAX_CHAPTER &&
				_lastDifficulty != missionData.availableDifficulty &&
				missionData.GetNextMissionId(_doneMissionId) == missionData.nextAvailableMissionId)
			{
				missionDifficultyButtons[missionData.availableDifficulty].PlayUnlockAnimation();
			}

			if (_lastChapter != -1 &&
				_windowType != WindowType.REVIVE)
			{
				_currentChapter = _lastChapter;
			}

			if (_lastDifficulty != -1 &&
				_windowType != WindowType.REVIVE)
			{
				_currentDifficulty = _lastDifficulty;
			}

			// The "Active" trigger starts the chapter's idle animation before ActivateChapter
			// initializes its buttons.
			GetChapterGo(_currentChapter - 1).SetActive(true);
			GetChapterGo(_currentChapter - 1).GetComponent<Animator>().SetTrigger("Active");
			ActivateChapter(_currentDifficulty, _currentChapter);
		}

		private void InitMissionResultWindow(InitArguments arguments)
		{
			// RESULT mode. User closing is turned off and the back button is routed to
			// OnClickReturnButton, so leaving the result goes through the battle controller's
			// close instead of a plain window pop.
			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

			// 기존 Mission은 Modal Window 였으나 변경함에 따라 BackButton에 현재 창을 닫을 수 있도록 BackButton 대리자 변경.
			enableCloseByUser = false;
			Main.instance.backButtonAction = new Main.BackButtonAction(OnClickReturnButton);

			missionChapterFrameGo.SetActive(true);
			missionResultFrameGo.SetActive(true);

			// Chapter transition state is cleared before the animation method sets it again.
			// DoneAnimationCallback reads these values later.
			_isMissionSucceeded = arguments.isMissionSuccess;
			_doneMissionId = arguments.doneMissionId;

			List<MissionReward> receivedRewardList = arguments.receivedRewardListForMissision;

			_currChapter = 0;
			_nextChapter = 0;
			_isChapterTransitioned = false;

			// 전투 성공시와 실패 시의 애니메이션이 다륨
			if (_isMissionSucceeded)
			{
				MissionSuccessAnimation(receivedRewardList, arguments.startTime);
			}
			else
			{
				MissionFailedAnimation(receivedRewardList, arguments.startTime);
			}

			// Sends attack tracking only for ATTACK missions. It sends the current count of each
			// of twelve troop types, fever mode, star count, trophies and troop capacity, followed
			// by a mission-end event with difficulty and stars. Any exception raised here is
			// swallowed, so the result screen is already built when it happens.
			try
			{
				if (MissionTable.instance.missionInfoTables.ContainsKey(_doneMissionId) &&
					MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.ATTACK)
				{
					Dictionary<TroopType, int> deployedTroops = new Dictionary<TroopType, int>();
					TroopType[] san = new TroopType[] {
							TroopType.SLIME,
							TroopType.CRAZYWITCH,
							TroopType.GRIFFIN,
							TroopType.BARBARIAN,
							TroopType.ARCHER,
							TroopType.WALLBREAKER,
							TroopType.GIANT,
							TroopType.BOMBER,
							TroopType.BALLOON,
							TroopType.GOBLIN,
							TroopType.FAIRY,
							TroopType.GOLEM
						};
					for (int i = 0; i < san.Count(); i++)
					{
						deployedTroops.Add(san[i], Main.instance.myPlayerDataManager.playerData.troopData.GetTroopObjectCountByTroopType(san[i]));
					}

					bool isFeverMode = Main.instance.myPlayerDataManager.playerData.basicData.feverMode;
					FiveRocksManager.instance.TrackAttackResult(FiveRocksManager.PARAM_ATTACK_TYPE.MISSION, isFeverMode, arguments.starCount, deployedTroops, Main.instance.myPlayerDataManager.playerData.basicData.trophy, Main.instance.myPlayerDataManager.playerData.bgData.totalTroopCapacity);
					FiveRocksManager.instance.TrackMissionEnd(_doneMissionId, MissionTable.instance.missionInfoTables[_doneMissionId].difficulty, arguments.starCount);
					deployedTroops.Clear();
					deployedTroops = null;
					san = null;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Prices the restoration of what the finished mission used up. Dead troops and heroes come
		/// from the attack or defense controller according to the mission type. Any other type, or
		/// an unknown id, leaves both lists empty and every cost zero. Nectar and aether are summed
		/// per troop. Train times are summed and converted to gems once, and each hero still
		/// sleeping adds the gem price of its full cooldown.
		/// </summary>
		private void CalculateReviveCost()
		{
			_totalGemToRevive = 0;
			_totalNectarToRevive = 0;
			_totalAetherToRevive = 0;

			long deadTroopTrainTime = 0;

			List<TroopObject> deadTroopObjects = new List<TroopObject>();
			List<HeroObject> heroObjectsInHeroTemple = new List<HeroObject>();

			// Get dead troops and heroes.
			if (MissionTable.instance.missionInfoTables.ContainsKey(_doneMissionId))
			{
				if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.ATTACK)
				{
					AttackController attackController = Main.instance.attackController;
					deadTroopObjects = attackController.deadTroopObjects;
					heroObjectsInHeroTemple = attackController.heroObjectsInHeroTemple;
				}
				else if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.DEFENSE)
				{
					DefenseMissionController defenseMissionController = Main.instance.defenseMissionController;
					deadTroopObjects = defenseMissionController.deadTroopObjects;
					heroObjectsInHeroTemple = defenseMissionController.heroObjectsInHeroTemple;
				}
			}

			foreach (TroopObject troopObject in deadTroopObjects)
			{
				// 외부 용병은 복구 대상 아님. 본교 용병도 복구 대상 아님.
				if (troopObject.isExternal || troopObject.isDonationTroop)
				{
					continue;
				}

				_totalNectarToRevive += troopObject.troopProductTable.trainNectar;
				_totalAetherToRevive += troopObject.troopProductTable.trainAether;
				deadTroopTrainTime += troopObject.troopProductTable.trainTime;
			}

			// The summed train time is converted in one call rather than per troop.
			_totalGemToRevive += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(deadTroopTrainTime);

			foreach (HeroObject heroObject in heroObjectsInHeroTemple)
			{
				if (heroObject.sleepStartTime > 0)
				{
					_totalGemToRevive += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(heroObject.heroProductTable.coolTime);
				}
			}

			// Discount gem cost.
			_totalDiscountGem = EventManager.instance.CalcDiscountedValue(_totalGemToRevive, ConfigDataTable.instance.nextBattleGemDiscountRate);
			_totalDiscountNectar = EventManager.instance.CalcDiscountedValue(_totalNectarToRevive, ConfigDataTable.instance.nextBattleNectarDiscountRate);
			_totalDiscountAether = EventManager.instance.CalcDiscountedValue(_totalAetherToRevive, ConfigDataTable.instance.nextBattleAetherDiscountRate);

			// Discount gem cost through event.
			EventManager.appliedEventInfo eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK);
			_totalDiscountGem = EventManager.instance.CalcDiscountedValue(_totalDiscountGem, eventInfo.rate);

			// Convert to equivalent amount of gem.
			if (_totalDiscountNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
			{
				int lackOfNectar = _totalDiscountNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
				_totalDiscountNectar -= lackOfNectar;
				_totalDiscountGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(lackOfNectar, NguiController.CostType.NECTAR);
			}
			if (_totalDiscountAether > Main.instance.myPlayerDataManager.playerData.bgData.totalAether)
			{
				int lackOfAether = _totalDiscountAether - Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
				_totalDiscountAether -= lackOfAether;
				_totalDiscountGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(lackOfAether, NguiController.CostType.AETHER);
			}
		}

		/// <summary>
		/// Fills the description panel for one mission. A locked mission shows only the locked
		/// panel. Otherwise the panel's layout depends on mission type, the reward icons come from
		/// the mission table, the reward counts come from the player's progress reward list, and
		/// the start button and text depend on completion.
		/// </summary>
		private void UpdateMissionDescription(MissionButton curMission)
		{
			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
			MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(curMission.missionId);
			string missionId = curMission.missionId;
			if (missionProgressInfo.isLocked)
			{
				missionDescLockedGo.SetActive(true);
				missionDescGo.SetActive(false);
			}
			else
			{
				missionDescLockedGo.SetActive(false);
				missionDescGo.SetActive(true);
				Dictionary<string, MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables;
				MissionInfoTable missionInfoTable = null;
				// For an id that is not in the table, the method returns after the description
				// panel has already been made visible, so that panel keeps its previous contents.
				if (MissionTable.instance.missionInfoTables.ContainsKey(curMission.missionId))
				{
					missionInfoTable = missionInfoTables[curMission.missionId];
				}
				else
				{
					return;
				}

				// Types other than the three listed leave the label and reward layout as they
				// were.
				switch (missionInfoTable.missionType)
				{
					case MissionType.ATTACK:
						activateMissionButtonLabel.text = LocalizationTable.instance.GetString(
							LocalizationType.MissionWindow_AttackMissionStart);

						rewardGo.SetActive(true);
						requriedResourceGo.SetActive(false);
						break;

					case MissionType.DEFENSE:
						activateMissionButtonLabel.text = LocalizationTable.instance.GetString(
							LocalizationType.MissionWindow_AttackMissionStart);

						rewardGo.SetActive(true);
						requriedResourceGo.SetActive(false);
						break;

					case MissionType.SPEND:
						activateMissionButtonLabel.text = LocalizationTable.instance.GetString(
							LocalizationType.MissionWindow_SpendMissionStart);

						rewardGo.SetActive(false);
						requriedResourceGo.SetActive(true);

						requiredGoldLabel.text = missionInfoTables[missionId].goldRequired.ToString();
						requiredNectarLabel.text = missionInfoTables[missionId].nectarRequired.ToString();
						break;
				}

				missionDescTitleLabel.text = missionInfoTables[missionId].missionTitle;

				gemRewardGo.SetActive(false);
				etcRewardGo.SetActive(false);

				// Gem takes priority over aether for the icon. Only the icon is chosen here, and
				// the count comes from the reward list below.
				if (missionInfoTables[missionId].gemReward > 0)
				{
					gemRewardGo.SetActive(true);
					gemRewardSprite.spriteName = "CommonIcon_Resource_Gem";
				}
				else if (missionInfoTables[missionId].aetherReward > 0)
				{
					gemRewardGo.SetActive(true);
					gemRewardSprite.spriteName = "CommonIcon_Resource_Aether";
				}

				// Only one etc icon can be shown. A voucher wins, otherwise the lowest exp stone
				// grade with a positive count wins, and grades are looked up by the string keys
				// "1" to "6".
				if (missionInfoTables[missionId].equipmentVoucherCount > 0)
				{
					etcRewardGo.SetActive(true);
					HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(missionInfoTables[missionId].equipmentVoucherReward);
					if (heroEquipmentVoucherTable != null)
					{
						etcRewardTexture.mainTexture = heroEquipmentVoucherTable.thumbnail;
					}
				}
				else if (missionInfoTables[missionId].heroExpStoneGrade1 > 0)
				{
					etcRewardGo.SetActive(true);
					HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(Convert.ToString(1));
					if (heroExpStoneTable != null)
					{
						etcRewardTexture.mainTexture = heroExpStoneTable.thumbnail;
					}
				}
				else if (missionInfoTables[missionId].heroExpStoneGrade2 > 0)
				{
					etcRewardGo.SetActive(true);
					HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(Convert.ToString(2));
					if (heroExpStoneTable != null)
					{
						etcRewardTexture.mainTexture = heroExpStoneTable.thumbnail;
					}
				}
				else if (missionInfoTables[missionId].heroExpStoneGrade3 > 0)
				{
					etcRewardGo.SetActive(true);
					HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(Convert.ToString(3));
					if (heroExpStoneTable != null)
					{
						etcRewardTexture.mainTexture = heroExpStoneTable.thumbnail;
					}
				}
				else if (missionInfoTables[missionId].heroExpStoneGrade4 > 0)
				{
					etcRewardGo.SetActive(true);
					HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(Convert.ToString(4));
					if (heroExpStoneTable != null)
					{
						etcRewardTexture.mainTexture = heroExpStoneTable.thumbnail;
					}
				}
				else if (missionInfoTables[missionId].heroExpStoneGrade5 > 0)
				{
					etcRewardGo.SetActive(true);
					HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(Convert.ToString(5));
					if (heroExpStoneTable != null)
					{
						etcRewardTexture.mainTexture = heroExpStoneTable.thumbnail;
					}
				}
				else if (missionInfoTables[missionId].heroExpStoneGrade6 > 0)
				{
					etcRewardGo.SetActive(true);
					HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(Convert.ToString(6));
					if (heroExpStoneTable != null)
					{
						etcRewardTexture.mainTexture = heroExpStoneTable.thumbnail;
					}
				}

				// Set rewards.
				goldRewardLabel.text = "0";
				nectarRewardLabel.text = "0";
				gemRewardLabel.text = "0";
				expRewardLabel.text = "0";
				etcRewardLabel.text = "0";

				foreach (MissionReward reward in missionProgressInfo.rewardList)
				{
					switch (reward.type)
					{
						case MissionRewardType.GOLD:
							goldRewardLabel.text = reward.count.ToString();
							break;

						case MissionRewardType.NECTAR:
							nectarRewardLabel.text = reward.count.ToString();
							break;

						case MissionRewardType.GEM:
						case MissionRewardType.AETHER:
							gemRewardLabel.text = reward.count.ToString();
							break;

						case MissionRewardType.EQUIPMENT_VOUCHER:
						case MissionRewardType.HERO_EXP_STONE_GRADE_1:
						case MissionRewardType.HERO_EXP_STONE_GRADE_2:
						case MissionRewardType.HERO_EXP_STONE_GRADE_3:
						case MissionRewardType.HERO_EXP_STONE_GRADE_4:
						case MissionRewardType.HERO_EXP_STONE_GRADE_5:
						case MissionRewardType.HERO_EXP_STONE_GRADE_6:
							etcRewardLabel.text = reward.count.ToString();
							break;

						case MissionRewardType.HERO_EXP:
							expRewardLabel.text = reward.count.ToString();
							break;
					}
				}

				// An unfinished mission always offers the start button with its before-text. A
				// finished one shows the after-text and offers the button again only if the
				// mission is repeatable.
				if (!missionProgressInfo.isComplete)
				{
					missionStartButtonGo.SetActive(true);
					missionDescLabel.text = missionInfoTables[missionId].descBefore;
				}
				else if (missionProgressInfo.isComplete)
				{
					missionStartButtonGo.SetActive(missionInfoTables[missionId].isRepeat);
					missionDescLabel.text = missionInfoTables[missionId].descAfter;
				}
			}
		}

		/// <summary>
		/// Lazily builds the chapter at zero-based index ci, which must be valid for both
		/// chapterGos and chapterPathList. On the first call it loads the prefab at
		/// chapterPathList[ci], instantiates it under parentTransform with unit scale at local
		/// position (0, 0, -8), and points every CallbackInterval, including inactive ones, at this
		/// window. An empty path, a failed load or a failed instantiate returns null and leaves the
		/// slot empty, so a later call tries again.
		/// </summary>
		private GameObject GetChapterGo(int ci)
		{
			if (chapterGos[ci] == null)
			{
				string chapterGoPath = chapterPathList[ci];

				if (string.IsNullOrEmpty(chapterGoPath))
				{
					return null;
				}

				GameObject chapterGoPrefab = ResourceManager.instance.LoadResource<GameObject>(chapterGoPath);

				if (!chapterGoPrefab)
				{
					return null;
				}

				chapterGos[ci] = Instantiate(chapterGoPrefab);

				if (chapterGos[ci] == null)
				{
					return null;
				}

				chapterGos[ci].name = chapterGoPrefab.name;
				chapterGos[ci].transform.parent = parentTransform;
				chapterGos[ci].transform.localScale = Vector3.one;
				chapterGos[ci].transform.localPosition = new Vector3(0f, 0f, -8f);

				CallbackInterval[] callbackIntervals = chapterGos[ci].GetComponentsInChildren<CallbackInterval>(true);
				foreach (CallbackInterval callbackInterval in callbackIntervals)
				{
					callbackInterval.target = gameObject;
				}

				return chapterGos[ci];
			}

			return chapterGos[ci];
		}

		/// <summary>
		/// Prepares one chapter for interaction at one difficulty. It sets the arrow visibility,
		/// activates the chapter, and wires and initializes each of its mission buttons. The
		/// chapter's animator triggers are left to the caller.
		/// </summary>
		private void ActivateChapter(int targetDifficulty, int targetChapter)
		{
			// Chapter arrow buttons.
			if (targetChapter == MIN_CHAPTER)
			{
				prevChapterButton.gameObject.SetActive(false);
			}
			else
			{
				prevChapterButton.gameObject.SetActive(true);
			}

			if (targetChapter == MAX_CHAPTER)
			{
				nextChapterButton.gameObject.SetActive(false);
			}
			else
			{
				nextChapterButton.gameObject.SetActive(true);
			}

			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

			// Buttons are collected including inactive children and sorted by missionId with
			// string comparison, so an id ending in 10 sorts before one ending in 2.
			GetChapterGo(targetChapter - 1).SetActive(true);
			List<MissionButton> missionButtons = GetChapterGo(targetChapter - 1).transform.GetComponentsInChildren<MissionButton>(true).ToList();
			missionButtons.Sort(delegate (MissionButton cmp1, MissionButton cmp2) { return cmp1.missionId.CompareTo(cmp2.missionId); });
			foreach (MissionButton curMissionButton in missionButtons)
			{
				curMissionButton.gameObject.SetActive(true);

				// Clicking a button sends "OnClickMissionButton" to the button's own object. The
				// result layouts clear these fields to make the map non-interactive.
				UIButtonMessage buttonMessage = curMissionButton.gameObject.GetComponent<UIButtonMessage>();
				buttonMessage.target = curMissionButton.gameObject;
				buttonMessage.functionName = "OnClickMissionButton";

				curMissionButton.Init(targetDifficulty);

				// Once the guide is complete, the guide visibility flag is forced off before the
				// marker is computed, so the marker cannot stay hidden behind a finished guide.
				if (Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete)
				{
					Main.instance.guideSubController.isGuideVisible = false;
				}

				// The marker needs four things: the tutorial is done, no guide is visible, the map
				// shows the available difficulty, and this button's id for that difficulty is the
				// next available mission. missionIds is indexed by difficulty.
				bool isMarking = Main.instance.myPlayerDataManager.isTutorialComplete && !Main.instance.guideSubController.isGuideVisible &&
					missionData.availableDifficulty == targetDifficulty && curMissionButton.missionIds[missionData.availableDifficulty] == missionData.nextAvailableMissionId;
				curMissionButton.mostProceededEffectGo.SetActive(isMarking);
				curMissionButton.mostProceededArrowGo.SetActive(isMarking);
			}
		}

		/// <summary>
		/// Hides a chapter given its 1-based number. The chapter stays cached.
		/// </summary>
		private void DeactivateChapter(int targetChapter)
		{
			GetChapterGo(targetChapter - 1).gameObject.SetActive(false);
		}

		#region Animation Methods

		/// <summary>
		/// Success layout. It finds the next mission and the chapter it lives in, shows the
		/// finished chapter with its buttons disabled, plays the done mission's star state,
		/// prepares the next chapter for a slide if it differs, and fills the hero and reward
		/// widgets. When the next chapter index is out of range, it returns before any of the
		/// chapter or reward work, leaving only the frames and stars set.
		/// </summary>
		private void MissionSuccessAnimation(List<MissionReward> missionRewardList, long startTime = 0)
		{
			missionSuccessFrameGo.SetActive(true);

			starGo.SetActive(true);
			unlockEffectGo.SetActive(false);

			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

			HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

			// Set next chapter from a next mission id.
			int nextDifficulty = 0;
			// With no next mission, the stored chapter and difficulty are used and the finished
			// mission stands in as the next one, so the lookups below still find a button.
			string nextMissionId = missionData.GetNextMissionId(_doneMissionId);
			_nextChapter = MIN_CHAPTER;
			if (string.IsNullOrEmpty(nextMissionId))
			{
				_nextChapter = _lastChapter;
				nextDifficulty = _lastDifficulty;
				nextMissionId = _doneMissionId;
			}
			else
			{
				_nextChapter = MissionTable.instance.missionInfoTables[nextMissionId].chapter;
				nextDifficulty = MissionTable.instance.missionInfoTables[nextMissionId].difficulty;
			}
			if (_nextChapter > chapterGos.Count())
			{
				return;
			}

			_currChapter = MissionTable.instance.missionInfoTables[_doneMissionId].chapter;
			int currDifficulty = MissionTable.instance.missionInfoTables[_doneMissionId].difficulty;

			// When progress moves to a higher difficulty, the stored chapter and difficulty jump
			// to it, so the next PROCESS opening shows the new difficulty. For example, finishing
			// a difficulty 0 mission whose successor is difficulty 1 in chapter 1 stores
			// difficulty 1 and chapter 1.
			if(nextDifficulty > currDifficulty)
			{
				_lastDifficulty = nextDifficulty;
				_lastChapter = _nextChapter;
			}


			// Get mission ID list and sort.
			List<MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables
				.Where(missionInfoTable => missionInfoTable.Value.chapter == _currChapter && missionInfoTable.Value.difficulty == currDifficulty)
				.Select(missionInfoTable => missionInfoTable.Value).ToList();
			// Tables and buttons are both sorted by id and then paired by position: the k-th table
			// drives the k-th button. The chapter must hold at least as many buttons as tables of
			// this chapter and difficulty, or the index below runs past the list.
			missionInfoTables.Sort(delegate (MissionInfoTable cmp1, MissionInfoTable cmp2) { return cmp1.id.CompareTo(cmp2.id); });

			// Activate Chapter.
			GetChapterGo(_currChapter - 1).SetActive(true);
			GetChapterGo(_currChapter - 1).GetComponent<Animator>().SetTrigger("Active");
			List<MissionButton> missionButtons = GetChapterGo(_currChapter - 1).GetComponentsInChildren<MissionButton>(true).ToList();
			missionButtons.Sort(delegate (MissionButton cmp1, MissionButton cmp2) { return cmp1.missionId.CompareTo(cmp2.missionId); });
			int missionButtonSelector = 0;
			foreach (var missionInfoTable in missionInfoTables)
			{
				missionButtons[missionButtonSelector].Init(currDifficulty);
				missionButtons[missionButtonSelector].mostProceededEffectGo.SetActive(false);
				missionButtons[missionButtonSelector].mostProceededArrowGo.SetActive(false);

				UIButtonMessage buttonMessage = missionButtons[missionButtonSelector].GetComponent<UIButtonMessage>();
				// Clearing the message target makes every button inert while the result is on
				// screen.
				buttonMessage.target = null;
				buttonMessage.functionName = null;

				// The finished mission's button switches to its animation state with its star
				// widget. Both that widget and the window's star row light one child per
				// starCountForUi, so that count must not exceed the number of star children.
				if (missionInfoTable.id == _doneMissionId)
				{
					missionButtons[missionButtonSelector].animationStateGo.SetActive(true);
					missionButtons[missionButtonSelector].lockStateGo.SetActive(false);
					missionButtons[missionButtonSelector].openStateGo.SetActive(false);
					missionButtons[missionButtonSelector].doneStateGo.SetActive(false);
					missionButtons[missionButtonSelector].starPresentGo.SetActive(true);

					// 진행 별로 표시.
					if (missionData.IsMissionProgressInfoExist(_doneMissionId))
					{
						MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(_doneMissionId);

						for (int starCount = 0; starCount < missionProgressInfo.starCountForUi; starCount++)
						{
							missionButtons[missionButtonSelector].starsGo.transform.GetChild(starCount).gameObject.SetActive(true);
							starsGo.transform.GetChild(starCount).gameObject.SetActive(true);
						}
					}
				}

				// If the next available mission is in this chapter, the unlock effect is placed on
				// its button. The transition branch below may move it to the next chapter instead.
				if (missionInfoTable.id == missionData.nextAvailableMissionId)
				{
					unlockEffectGo.transform.localPosition = missionButtons[missionButtonSelector].transform.localPosition;
				}

				missionButtonSelector++;
			}

			// Check Transition.
			if (_currChapter != _nextChapter)
			{
				_isChapterTransitioned = true;

				// Get missino ID list and sort.
				List<MissionInfoTable> missionInfoTables2 = MissionTable.instance.missionInfoTables
					.Where(missionInfoTable => missionInfoTable.Value.chapter == _nextChapter && missionInfoTable.Value.difficulty == nextDifficulty)
					.Select(missionInfoTable => missionInfoTable.Value).ToList();
				missionInfoTables2.Sort(delegate (MissionInfoTable cmp1, MissionInfoTable cmp2) { return cmp1.id.CompareTo(cmp2.id); });

				GetChapterGo(_nextChapter - 1).SetActive(true);
				GetChapterGo(_nextChapter - 1).GetComponent<Animator>().SetTrigger("Deactive");
				List<MissionButton> missionButtons2 = GetChapterGo(_nextChapter - 1).GetComponentsInChildren<MissionButton>(true).ToList();

				if (missionButtons2 == null)
				{
					return;
				}

				missionButtons2.Sort(delegate (MissionButton cmp1, MissionButton cmp2) { return cmp1.missionId.CompareTo(cmp2.missionId); });
				missionButtonSelector = 0;
				foreach (var missionInfoTable2 in missionInfoTables2)
				{
					missionButtons2[missionButtonSelector].Init(nextDifficulty);
					missionButtons2[missionButtonSelector].mostProceededEffectGo.SetActive(false);
					missionButtons2[missionButtonSelector].mostProceededArrowGo.SetActive(false);

					if (missionInfoTable2.id == missionData.nextAvailableMissionId)
					{
						unlockEffectGo.transform.localPosition = missionButtons2[missionButtonSelector].transform.localPosition;
					}

					UIButtonMessage buttonMessage = missionButtons2[missionButtonSelector].GetComponent<UIButtonMessage>();
					buttonMessage.target = null;
					buttonMessage.functionName = null;

					missionButtonSelector++;
				}
			}
			else
			{
				_isChapterTransitioned = false;
			}

			// If the next mission is open but not yet done, its button is forced to the locked
			// look and the effect is hidden. UnlockAnimationCallback can then reveal it as a
			// freshly unlocked mission.
			MissionProgressInfo nextMissionProgressInfo = missionData.GetMissionProgressInfo(nextMissionId);

			MissionButton nextMissionButton = GetMissionButtonByMissionId(nextMissionId, nextDifficulty);

			if (!nextMissionProgressInfo.isLocked && !nextMissionProgressInfo.isComplete)
			{
				unlockEffectGo.SetActive(false);
				nextMissionButton.lockStateGo.SetActive(true);
				nextMissionButton.openStateGo.SetActive(false);
				nextMissionButton.doneStateGo.SetActive(false);
			}

			// Set mission result.
			MissionInfoTable currentMissionInfoTable = MissionTable.instance.missionInfoTables[_doneMissionId];

			// Hero experience display. deployedHeroObjectExp holds each deployed hero's experience
			// at battle start, keyed by hero id, and heroObjectsInHeroTemple holds their current
			// experience. The first pass counts max-level heroes and sums the gains of those
			// within the component count. The second pass fills one component per hero, in
			// dictionary key order.
			if (currentMissionInfoTable.missionType == MissionType.ATTACK)
			{
				AttackController attackController = Main.instance.attackController;
				Dictionary<string, int> attackStartExp = Main.instance.attackController.deployedHeroObjectExp;
				List<string> deployedHeroIds = Main.instance.attackController.deployedHeroObjectExp.Keys.ToList();
				int maxHero = 0;
				int totalRestExp = 0;
				for (int i = 0; i < resultHeroComponentsForSuccess.Count(); i++)
				{
					if (i < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[i]);
						if (heroObject.isMaxLevel)
						{
							maxHero += 1;
						}
						int oldHeroExp = attackStartExp[deployedHeroIds[i]];
						foreach (HeroObject attackHeroObject in attackController.heroObjectsInHeroTemple)
						{
							if (attackHeroObject.id == deployedHeroIds[i])
							{
								int remainExp = attackHeroObject.exp;
								totalRestExp += (remainExp - oldHeroExp);
							}
						}
					}
				}

				int deployedHeroExp = 0;
				if (deployedHeroIds.Count - maxHero > 0)
				{
					// This is the average exp gained per deployed hero below max level, truncated
					// toward zero. For example, gains of 100, 100 and 50 over 3 such heroes give
					// 83. Heroes with no match in the temple list add nothing but still count in
					// the divisor.
					deployedHeroExp = (int)((float)totalRestExp / (float)(deployedHeroIds.Count - maxHero));
				}

				// beforeLevel comes from the start experience. A max-level hero keeps its start
				// experience and displays the average gain of the others. Any other hero displays
				// its own gain; for example, 1200 at start and 1350 now shows 150. A hero missing
				// from the temple list keeps experience 0 and the level computed for 0.
				for (int resultHeroIndex = 0; resultHeroIndex < resultHeroComponentsForSuccess.Count(); resultHeroIndex++)
				{
					if (resultHeroIndex < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[resultHeroIndex]);
						int gradeForExp = heroObject.heroProductTable.grade;
						int oldHeroExp = attackStartExp[deployedHeroIds[resultHeroIndex]];
						int beforeLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp);
						int oldHeroExp2 = 0;
						int currentLevel = 0;
						if (heroObject.isMaxLevel)
						{
							oldHeroExp2 = oldHeroExp;
							currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
						}
						else
						{
							foreach (HeroObject attackHeroObject in attackController.heroObjectsInHeroTemple)
							{
								if (attackHeroObject.id == deployedHeroIds[resultHeroIndex])
								{
									oldHeroExp2 = attackHeroObject.exp;
									currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
								}
							}
						}

						int showDeployedHeroExp = heroObject.isMaxLevel ? deployedHeroExp : 0;
						int showOldHeroExp = heroObject.isMaxLevel ? 0 : oldHeroExp2 - oldHeroExp;

						resultHeroComponentsForSuccess[resultHeroIndex].gameObject.SetActive(true);
						resultHeroComponentsForSuccess[resultHeroIndex].Init(heroObject, beforeLevel, oldHeroExp, currentLevel, oldHeroExp2, showDeployedHeroExp, showOldHeroExp);
					}
					else
					{
						resultHeroComponentsForSuccess[resultHeroIndex].gameObject.SetActive(false);
					}
				}
			}
			else if (currentMissionInfoTable.missionType == MissionType.DEFENSE)
			{
				// Defense missions use the same two passes, with data from the defense mission
				// controller.
				DefenseMissionController defenseMissionController = Main.instance.defenseMissionController;
				Dictionary<string, int> attackStartExp = Main.instance.defenseMissionController.deployedHeroObjectExp;
				List<string> deployedHeroIds = Main.instance.defenseMissionController.deployedHeroObjectExp.Keys.ToList();
				int maxHero = 0;
				int totalRestExp = 0;
				for (int i = 0; i < resultHeroComponentsForSuccess.Count(); i++)
				{
					if (i < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[i]);
						if (heroObject.isMaxLevel)
						{
							maxHero += 1;
						}
						int oldHeroExp = attackStartExp[deployedHeroIds[i]];
						foreach (HeroObject attackHeroObject in defenseMissionController.heroObjectsInHeroTemple)
						{
							if (attackHeroObject.id == deployedHeroIds[i])
							{
								int remainExp = attackHeroObject.exp;
								totalRestExp += (remainExp - oldHeroExp);
							}
						}
					}
				}

				int deployedHeroExp = 0;
				if (deployedHeroIds.Count - maxHero > 0)
				{
					deployedHeroExp = (int)((float)totalRestExp / (float)(deployedHeroIds.Count - maxHero));
				}

				for (int resultHeroIndex = 0; resultHeroIndex < resultHeroComponentsForSuccess.Count(); resultHeroIndex++)
				{
					if (resultHeroIndex < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[resultHeroIndex]);
						int gradeForExp = heroObject.heroProductTable.grade;
						int oldHeroExp = attackStartExp[deployedHeroIds[resultHeroIndex]];
						int beforeLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp);
						int oldHeroExp2 = 0;
						int currentLevel = 0;
						if (heroObject.isMaxLevel)
						{
							oldHeroExp2 = oldHeroExp;
							currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
						}
						else
						{
							foreach (HeroObject attackHeroObject in defenseMissionController.heroObjectsInHeroTemple)
							{
								if (attackHeroObject.id == deployedHeroIds[resultHeroIndex])
								{
									oldHeroExp2 = attackHeroObject.exp;
									currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
								}
							}
						}

						int showDeployedHeroExp = heroObject.isMaxLevel ? deployedHeroExp : 0;
						int showOldHeroExp = heroObject.isMaxLevel ? 0 : oldHeroExp2 - oldHeroExp;

						resultHeroComponentsForSuccess[resultHeroIndex].gameObject.SetActive(true);
						resultHeroComponentsForSuccess[resultHeroIndex].Init(heroObject, beforeLevel, oldHeroExp, currentLevel, oldHeroExp2, showDeployedHeroExp, showOldHeroExp);
					}
					else
					{
						resultHeroComponentsForSuccess[resultHeroIndex].gameObject.SetActive(false);
					}
				}
			}

			// Plunder labels start at zero and the optional slots start hidden. A slot is shown
			// only for a positive count, but its label is written either way. The gem slot shows
			// whichever of gem or aether comes last in the list.
			plunderedGemLabelForSuccess.text = 0.ToString();
			plunderedGoldLabelForSuccess.text = 0.ToString();
			plunderedNectarLabelForSuccess.text = 0.ToString();
			plunderedEtcLabelForSuccess.text = 0.ToString();

			plunderedGemGoForSuccess.SetActive(false);
			plunderedEtcGoForSuccess.SetActive(false);

			foreach (MissionReward item in missionRewardList)
			{
				switch (item.type)
				{
					case MissionRewardType.GOLD:
						plunderedGoldLabelForSuccess.text = item.count.ToString();
						break;

					case MissionRewardType.NECTAR:
						plunderedNectarLabelForSuccess.text = item.count.ToString();
						break;

					case MissionRewardType.GEM:
						if (item.count > 0)
						{
							plunderedGemGoForSuccess.SetActive(true);
						}
						plunderedGemLabelForSuccess.text = item.count.ToString();
						plunderedGemSpriteForSuccess.spriteName = "CommonIcon_Resource_Gem";
						break;

					case MissionRewardType.AETHER:
						if (item.count > 0)
						{
							plunderedGemGoForSuccess.SetActive(true);
						}
						plunderedGemLabelForSuccess.text = item.count.ToString();
						plunderedGemSpriteForSuccess.spriteName = "CommonIcon_Resource_Aether";
						break;

					case MissionRewardType.EQUIPMENT_VOUCHER:
						if (item.count > 0)
						{
							plunderedEtcGoForSuccess.SetActive(true);
						}
						plunderedEtcLabelForSuccess.text = item.count.ToString();
						HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(item.id);
						if (heroEquipmentVoucherTable != null)
						{
							plunderedEtcTextureForSuccess.mainTexture = heroEquipmentVoucherTable.thumbnail;
						}
						break;

					case MissionRewardType.HERO_EXP_STONE_GRADE_1:
					case MissionRewardType.HERO_EXP_STONE_GRADE_2:
					case MissionRewardType.HERO_EXP_STONE_GRADE_3:
					case MissionRewardType.HERO_EXP_STONE_GRADE_4:
					case MissionRewardType.HERO_EXP_STONE_GRADE_5:
					case MissionRewardType.HERO_EXP_STONE_GRADE_6:
						if (item.count > 0)
						{
							plunderedEtcGoForSuccess.SetActive(true);
						}
						plunderedEtcLabelForSuccess.text = item.count.ToString();
						// The exp stone grade is the last character of the enum name. For example,
						// HERO_EXP_STONE_GRADE_3 gives the key "3".
						string type = item.type.ToString();
						string grade = type.Substring(type.Length - 1);
						HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(grade);
						if (heroExpStoneTable != null)
						{
							plunderedEtcTextureForSuccess.mainTexture = heroExpStoneTable.thumbnail;
						}
						break;

					default:
						break;
				}
			}

			// Spend missions never pass through a battle controller, so their end is logged here
			// with the startTime carried in the arguments. PlayMission does not set startTime for
			// spend missions, so it stays 0.
			if (currentMissionInfoTable.missionType == MissionType.SPEND)
			{
				NetworkManager.instance.RequestActionLogMission(_doneMissionId, missionRewardList, false, null, null, false, 0, null, false, startTime, ActionLogType.MISSION_SPEND_END);
			}
		}

		/// <summary>
		/// Failure layout. The return and revive buttons appear at once, with the same tutorial and
		/// town hall gating that ActivateReturnButton applies after a success. The reward and hero
		/// widgets of the failed frame are filled, and the finished mission's chapter is shown with
		/// its buttons inert, with no transition or unlock step.
		/// </summary>
		private void MissionFailedAnimation(List<MissionReward> missionRewardList, long startTime = 0)
		{
			HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

			missionFailedFrameGo.SetActive(true);

			returnButtonGo.SetActive(true);
			reviveButtonGo.SetActive(true);

			starGo.SetActive(false);

			bool isTutorialComplete = Main.instance.myPlayerDataManager.isTutorialComplete;
			bool isTownhallLvOverTwo = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel() > 2;
			bool isTownhallLvUnderFour = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel() < 4;

			UIImageButton reviveButton = reviveButtonGo.GetComponent<UIImageButton>();
			if (reviveButton != null)
			{
				// Revive is enabled only after the tutorial and at town hall level 3 or higher.
				// The return button's scale curve runs only after the tutorial at town hall level
				// 3 or lower, and lockSpriteGo is shown while the tutorial is unfinished.
				reviveButton.isEnabled = isTutorialComplete && isTownhallLvOverTwo;
			}

			RenriVo.AssistantSystem.JTransform.JTransform_LocalScaleCurve localScaleCurve = returnButtonGo.GetComponent<RenriVo.AssistantSystem.JTransform.JTransform_LocalScaleCurve>();
			if (localScaleCurve != null)
			{
				localScaleCurve.speed = isTutorialComplete && isTownhallLvUnderFour ? 1.0f : 0f;
				lockSpriteGo.SetActive(!isTutorialComplete);
			}

			// Same reward filling as the success layout, written into the failed-frame widgets.
			plunderedGemLabelForFailed.text = 0.ToString();
			plunderedGoldLabelForFailed.text = 0.ToString();
			plunderedNectarLabelForFailed.text = 0.ToString();
			plunderedEtcLabelForFailed.text = 0.ToString();

			plunderedEtcGoForFailed.SetActive(false);
			plunderedGemGoForFailed.SetActive(false);

			foreach (MissionReward item in missionRewardList)
			{
				switch (item.type)
				{
					case MissionRewardType.GOLD:
						plunderedGoldLabelForFailed.text = item.count.ToString();
						break;

					case MissionRewardType.NECTAR:
						plunderedNectarLabelForFailed.text = item.count.ToString();
						break;

					case MissionRewardType.GEM:
						if (item.count > 0)
						{
							plunderedGemGoForFailed.SetActive(true);
						}
						plunderedGemLabelForFailed.text = item.count.ToString();
						plunderedGemSpriteForFailed.spriteName = "CommonIcon_Resource_Gem";
						break;

					case MissionRewardType.AETHER:
						if (item.count > 0)
						{
							plunderedGemGoForFailed.SetActive(true);
						}
						plunderedGemLabelForFailed.text = item.count.ToString();
						plunderedGemSpriteForFailed.spriteName = "CommonIcon_Resource_Aether";
						break;

					case MissionRewardType.EQUIPMENT_VOUCHER:
						if (item.count > 0)
						{
							plunderedEtcGoForFailed.SetActive(true);
						}
						plunderedEtcLabelForFailed.text = item.count.ToString();
						HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(item.id);
						if (heroEquipmentVoucherTable != null)
						{
							plunderedEtcTextureForFailed.mainTexture = heroEquipmentVoucherTable.thumbnail;
						}
						break;

					case MissionRewardType.HERO_EXP_STONE_GRADE_1:
					case MissionRewardType.HERO_EXP_STONE_GRADE_2:
					case MissionRewardType.HERO_EXP_STONE_GRADE_3:
					case MissionRewardType.HERO_EXP_STONE_GRADE_4:
					case MissionRewardType.HERO_EXP_STONE_GRADE_5:
					case MissionRewardType.HERO_EXP_STONE_GRADE_6:
						if (item.count > 0)
						{
							plunderedEtcGoForFailed.SetActive(true);
						}
						plunderedEtcLabelForFailed.text = item.count.ToString();
						string itemType = item.type.ToString();
						string grade = itemType.Substring(itemType.Length - 1);
						HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(grade);
						if (heroExpStoneTable != null)
						{
							plunderedEtcTextureForFailed.mainTexture = heroExpStoneTable.thumbnail;
						}
						break;

					default:
						break;
				}
			}

			// Same two-pass hero experience display as in the success layout, with components
			// taken from resultHeroComponentsForFailed.
			MissionInfoTable currentMissionInfoTable = MissionTable.instance.missionInfoTables[_doneMissionId];

			if (currentMissionInfoTable.missionType == MissionType.ATTACK)
			{
				AttackController attackController = Main.instance.attackController;
				Dictionary<string, int> attackStartExp = Main.instance.attackController.deployedHeroObjectExp;
				List<string> deployedHeroIds = Main.instance.attackController.deployedHeroObjectExp.Keys.ToList();
				int maxHero = 0;
				int totalRestExp = 0;
				for (int i = 0; i < resultHeroComponentsForSuccess.Count(); i++)
				{
					if (i < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[i]);
						if (heroObject.isMaxLevel)
						{
							maxHero += 1;
						}
						int oldHeroExp = attackStartExp[deployedHeroIds[i]];
						foreach (HeroObject attackHeroObject in attackController.heroObjectsInHeroTemple)
						{
							if (attackHeroObject.id == deployedHeroIds[i])
							{
								int remainExp = attackHeroObject.exp;
								totalRestExp += (remainExp - oldHeroExp);
							}
						}
					}
				}

				int deployedHeroExp = 0;
				if (deployedHeroIds.Count - maxHero > 0)
				{
					deployedHeroExp = (int)((float)totalRestExp / (float)(deployedHeroIds.Count - maxHero));
				}

				for (int resultHeroIndex = 0; resultHeroIndex < resultHeroComponentsForFailed.Count(); resultHeroIndex++)
				{
					if (resultHeroIndex < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[resultHeroIndex]);
						int gradeForExp = heroObject.heroProductTable.grade;
						int oldHeroExp = attackStartExp[deployedHeroIds[resultHeroIndex]];
						int beforeLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp);
						int oldHeroExp2 = 0;
						int currentLevel = 0;
						if (heroObject.isMaxLevel)
						{
							oldHeroExp2 = oldHeroExp;
							currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
						}
						else
						{
							foreach (HeroObject attackHeroObject in attackController.heroObjectsInHeroTemple)
							{
								if (attackHeroObject.id == deployedHeroIds[resultHeroIndex])
								{
									oldHeroExp2 = attackHeroObject.exp;
									currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
								}
							}
						}

						int showDeployedHeroExp = heroObject.isMaxLevel ? deployedHeroExp : 0;
						int showOldHeroExp = heroObject.isMaxLevel ? 0 : oldHeroExp2 - oldHeroExp;

						resultHeroComponentsForFailed[resultHeroIndex].gameObject.SetActive(true);
						resultHeroComponentsForFailed[resultHeroIndex].Init(heroObject, beforeLevel, oldHeroExp, currentLevel, oldHeroExp2, showDeployedHeroExp, showOldHeroExp);
					}
					else
					{
						resultHeroComponentsForFailed[resultHeroIndex].gameObject.SetActive(false);
					}
				}
			}
			else if (currentMissionInfoTable.missionType == MissionType.DEFENSE)
			{
				DefenseMissionController defenseMissionController = Main.instance.defenseMissionController;
				Dictionary<string, int> attackStartExp = Main.instance.defenseMissionController.deployedHeroObjectExp;
				List<string> deployedHeroIds = Main.instance.defenseMissionController.deployedHeroObjectExp.Keys.ToList();
				int maxHero = 0;
				int totalRestExp = 0;
				for (int i = 0; i < resultHeroComponentsForSuccess.Count(); i++)
				{
					if (i < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[i]);
						if (heroObject.isMaxLevel)
						{
							maxHero += 1;
						}
						int oldHeroExp = attackStartExp[deployedHeroIds[i]];
						foreach (HeroObject attackHeroObject in defenseMissionController.heroObjectsInHeroTemple)
						{
							if (attackHeroObject.id == deployedHeroIds[i])
							{
								int remainExp = attackHeroObject.exp;
								totalRestExp += (remainExp - oldHeroExp);
							}
						}
					}
				}

				int deployedHeroExp = 0;
				if (deployedHeroIds.Count - maxHero > 0)
				{
					deployedHeroExp = (int)((float)totalRestExp / (float)(deployedHeroIds.Count - maxHero));
				}

				for (int resultHeroIndex = 0; resultHeroIndex < resultHeroComponentsForFailed.Count(); resultHeroIndex++)
				{
					if (resultHeroIndex < deployedHeroIds.Count)
					{
						HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroIds[resultHeroIndex]);
						int gradeForExp = heroObject.heroProductTable.grade;
						int oldHeroExp = attackStartExp[deployedHeroIds[resultHeroIndex]];
						int beforeLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp);
						int oldHeroExp2 = 0;
						int currentLevel = 0;
						if (heroObject.isMaxLevel)
						{
							oldHeroExp2 = oldHeroExp;
							currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
						}
						else
						{
							foreach (HeroObject attackHeroObject in defenseMissionController.heroObjectsInHeroTemple)
							{
								if (attackHeroObject.id == deployedHeroIds[resultHeroIndex])
								{
									oldHeroExp2 = attackHeroObject.exp;
									currentLevel = HeroTable.instance.GetHeroLevelFromExp(gradeForExp, oldHeroExp2);
								}
							}
						}

						int showDeployedHeroExp = heroObject.isMaxLevel ? deployedHeroExp : 0;
						int showOldHeroExp = heroObject.isMaxLevel ? 0 : oldHeroExp2 - oldHeroExp;

						resultHeroComponentsForFailed[resultHeroIndex].gameObject.SetActive(true);
						resultHeroComponentsForFailed[resultHeroIndex].Init(heroObject, beforeLevel, oldHeroExp, currentLevel, oldHeroExp2, showDeployedHeroExp, showOldHeroExp);
					}
					else
					{
						resultHeroComponentsForFailed[resultHeroIndex].gameObject.SetActive(false);
					}
				}
			}

			// Unlike the success layout, this out-of-range return comes after the rewards and
			// heroes are already filled. Every button in the chapter is initialized for the
			// finished mission's difficulty and made inert.
			int curChapterNumber = MissionTable.instance.missionInfoTables[_doneMissionId].chapter;
			if (curChapterNumber > chapterGos.Count())
			{
				return;
			}
			int curDifficulty = MissionTable.instance.missionInfoTables[_doneMissionId].difficulty;

			GetChapterGo(curChapterNumber - 1).SetActive(true);
			GetChapterGo(curChapterNumber - 1).GetComponent<Animator>().SetTrigger("Active");
			List<MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables
				.Where(missionInfoTable => missionInfoTable.Value.chapter == curChapterNumber)
				.Select(missionInfoTable => missionInfoTable.Value).ToList();
			missionInfoTables.Sort(delegate (MissionInfoTable cmp1, MissionInfoTable cmp2) { return cmp1.id.CompareTo(cmp2.id); });
			List<MissionButton> missionButtons = GetChapterGo(curChapterNumber - 1).GetComponentsInChildren<MissionButton>(true).ToList();
			missionButtons.Sort(delegate (MissionButton cmp1, MissionButton cmp2) { return cmp1.missionId.CompareTo(cmp2.missionId); });

			foreach (MissionButton missionButton in missionButtons)
			{
				missionButton.Init(curDifficulty);
				missionButton.mostProceededArrowGo.SetActive(false);
				missionButton.mostProceededEffectGo.SetActive(false);

				UIButtonMessage buttonMessage = missionButton.GetComponent<UIButtonMessage>();
				buttonMessage.target = null;
				buttonMessage.functionName = null;
			}

			// Spend mission end log, the same call as in the success layout.
			if (currentMissionInfoTable.missionType == MissionType.SPEND)
			{
				NetworkManager.instance.RequestActionLogMission(_doneMissionId, missionRewardList, false, null, null, false, 0, null, false, startTime, ActionLogType.MISSION_SPEND_END);
			}
		}

		#endregion Animation Methods

		/// <summary>
		/// Callback for SyncActionLogData in an attack launch, or called directly with null before
		/// the tutorial is done. The item is not read.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickActivateMissionAttack(RenriVo.AssistantSystem.J.JWWW.WWWItem item)
		{
			StartCoroutine(ActivateMissionAttackInterval());
		}

		/// <summary>
		/// Waits for the loading HUD, then hands off according to the current game mode. From
		/// BUILD, the build controller exits into ATTACK_MISSION with the player data snapshot
		/// taken in PlayMission. Inside ATTACK_MISSION, the attack controller is refreshed with
		/// only the mission table. From DEFENSE_MISSION, the defense controller exits into
		/// ATTACK_MISSION with the build snapshot.
		/// </summary>
		private IEnumerator ActivateMissionAttackInterval()
		{
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

			Dictionary<string, object> param = new Dictionary<string, object>();
			switch (Main.instance.gameMode)
			{
				case Main.GameModeType.BUILD:
					param.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
					param.Add("MISSION_INFO_TABLE", _missionTable);
					Main.instance.buildController.Exit(Main.GameModeType.ATTACK_MISSION, param);
					break;

				case Main.GameModeType.ATTACK_MISSION:
					param.Add("MISSION_INFO_TABLE", _missionTable);
					Main.instance.attackController.RefreshMission(param);
					break;

				case Main.GameModeType.DEFENSE_MISSION:
					param.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
					param.Add("MISSION_INFO_TABLE", _missionTable);
					Main.instance.defenseMissionController.Exit(Main.GameModeType.ATTACK_MISSION, param);
					break;
			}
		}

		/// <summary>
		/// Defense counterpart of OnClickActivateMissionAttack, used the same way by PlayMission.
		/// </summary>
		private void OnClickActivateMissionDefense(RenriVo.AssistantSystem.J.JWWW.WWWItem item)
		{
			StartCoroutine(ActivateMissionDefenseInterval());
		}

		/// <summary>
		/// The mission table is always passed, and the player data source depends on the current
		/// mode: the build snapshot, the attack controller's serialized data, or the defense
		/// controller's own data when refreshing in place.
		/// </summary>
		private IEnumerator ActivateMissionDefenseInterval()
		{
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("MISSION_INFO_TABLE", _missionTable);
			switch (Main.instance.gameMode)
			{
				case Main.GameModeType.BUILD:
					param.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
					Main.instance.buildController.Exit(Main.GameModeType.DEFENSE_MISSION, param);
					break;

				case Main.GameModeType.ATTACK_MISSION:
					param.Add("PLAYER_DATA", Main.instance.attackController.myPlayerData.Serialize());
					Main.instance.attackController.Exit(Main.GameModeType.DEFENSE_MISSION, param);
					break;

				case Main.GameModeType.DEFENSE_MISSION:
					param.Add("PLAYER_DATA", Main.instance.defenseMissionController.myPlayerData);
					Main.instance.defenseMissionController.Refresh(param);
					break;
			}
		}

		/// <summary>
		/// Stores the selected mission's chapter and the shown difficulty before launching, so the
		/// next opening returns to this spot. Nothing happens without a selection.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickActivateMissionButton()
		{
			if (curMissionButton == null)
			{
				return;
			}

			_lastChapter = MissionTable.instance.missionInfoTables[curMissionButton.missionId].chapter;
			_lastDifficulty = _currentDifficulty;
			PlayMission(curMissionButton.missionId);
		}

		/// <summary>
		/// Launches a mission by type. An unknown id pops every window and clears popups instead.
		/// Attack and defense missions go to a battle through the launch coroutines, pan rescue
		/// does nothing here, and spend missions complete in place.
		/// </summary>
		private void PlayMission(string missionId)
		{
			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

			if (!MissionTable.instance.missionInfoTables.ContainsKey(missionId))
			{
				WindowManager.instance.PopAllWindow();
				PopupManager.instance.Clear();
				return;
			}

			_missionTable = MissionTable.instance.missionInfoTables[missionId];
			FiveRocksManager.instance.TrackMissionId(missionId);
			_backupMissionType = _missionTable.missionType;

			switch (_missionTable.missionType)
			{
				case MissionType.ATTACK:
					// Stopped barracks that are not upgrading are resumed with their earlier
					// progress kept. trainStartTime is set to now minus the time already trained;
					// for example, 30 s trained and a server time of 1000 gives a start of 970.
					foreach (BgBarrack bgBarrack in Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks)
					{
						if (!bgBarrack.isBeingUpgraded && bgBarrack.isStoped)
						{
							bgBarrack.isStoped = false;
							bgBarrack.trainStartTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - bgBarrack.stopTrainElapsedTime;
						}
					}

					// Snapshot of the player data that the launch coroutines pass to the
					// controllers as "PLAYER_DATA".
					Main.instance.buildController.tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();

					// After the tutorial, action logs are synced first and the launch continues in
					// the callback. Before it, the launch runs directly.
					if (Main.instance.myPlayerDataManager.isTutorialComplete)
					{
						NetworkManager.instance.SyncActionLogData(new RenriVo.AssistantSystem.J.JWWW.DelegateCallback(OnClickActivateMissionAttack), true, false, true);
					}
					else
					{
						OnClickActivateMissionAttack(null);
					}
					break;

				case MissionType.DEFENSE:
					foreach (BgBarrack bgBarrack in Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks)
					{
						if (!bgBarrack.isBeingUpgraded && bgBarrack.isStoped)
						{
							bgBarrack.isStoped = false;
							bgBarrack.trainStartTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - bgBarrack.stopTrainElapsedTime;
						}
					}

					// Same snapshot and sync flow as the attack branch.
					Main.instance.buildController.tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();

					if (Main.instance.myPlayerDataManager.isTutorialComplete)
					{
						NetworkManager.instance.SyncActionLogData(new RenriVo.AssistantSystem.J.JWWW.DelegateCallback(OnClickActivateMissionDefense), true, false, true);
					}
					else
					{
						OnClickActivateMissionDefense(null);
					}
					break;

				case MissionType.PANRESCUE:
					break;

				case MissionType.SPEND:
					int totalGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
					int totalNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;

					// A spend mission needs both costs covered. For example, requiring 1000 gold
					// and 200 nectar while holding 1500 and 150 only shows the message for 5
					// seconds and spends nothing. On success, the mission is marked complete and
					// the window re-initializes itself into a successful RESULT with the mission's
					// reward list.
					if (totalGold >= _missionTable.goldRequired && totalNectar >= _missionTable.nectarRequired)
					{
						Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(_missionTable.goldRequired);
						Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_missionTable.nectarRequired);

						MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(_missionTable.id);
						missionProgressInfo.isComplete = true;
						missionData.UpdateMissionProgressInfo(_missionTable.id, true, 3, missionProgressInfo.rewardList);

						InitArguments resultArguments = new InitArguments();
						resultArguments.isMissionSuccess = true;
						resultArguments.doneMissionId = curMissionButton.missionId;
						resultArguments.windowType = WindowType.RESULT;
						resultArguments.receivedRewardListForMissision = missionProgressInfo.rewardList;
						Init(resultArguments);
					}
					else
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.MissionWindow_ResourceNeeded), 5f);
					}
					break;
			}
		}

		/// <summary>
		/// Slides to the next chapter unless the map is on the last one. The old chapter gets
		/// "ToLeft" and the new one is activated. The one-frame wait lets the newly activated
		/// chapter's animator take the "FromRight" trigger. The description is hidden because the
		/// selection may belong to the chapter that left.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private IEnumerator OnClickNextChapterButton()
		{
			if (_currentChapter < MAX_CHAPTER)
			{
				GetChapterGo(_currentChapter - 1).GetComponent<Animator>().SetTrigger("ToLeft");
				_currentChapter++;
				ActivateChapter(_currentDifficulty, _currentChapter);

				yield return null;

				GetChapterGo(_currentChapter - 1).GetComponent<Animator>().SetTrigger("FromRight");
				missionDescGo.SetActive(false);
				missionDescLockedGo.SetActive(false);
				gameObject.GetComponent<UIPanel>().Refresh();
			}
		}

		/// <summary>
		/// Mirror of OnClickNextChapterButton, going down to MIN_CHAPTER with the "ToRight" and
		/// "FromLeft" triggers.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private IEnumerator OnClickPrevChapterButton()
		{
			if (_currentChapter > MIN_CHAPTER)
			{
				GetChapterGo(_currentChapter - 1).GetComponent<Animator>().SetTrigger("ToRight");
				_currentChapter--;
				ActivateChapter(_currentDifficulty, _currentChapter);

				yield return null;

				GetChapterGo(_currentChapter - 1).GetComponent<Animator>().SetTrigger("FromLeft");
				missionDescGo.SetActive(false);
				missionDescLockedGo.SetActive(false);
				gameObject.GetComponent<UIPanel>().Refresh();
			}
		}

		/// <summary>
		/// Also installed as the back button action in RESULT mode. It restores user closing, then
		/// closes the battle controller matching the game mode, or pops this window when in BUILD
		/// mode.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickReturnButton()
		{
			enableCloseByUser = true;

			if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
			{
				Main.instance.attackController.Close();
			}
			else if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
			{
				Main.instance.defenseMissionController.Close();
			}
			else if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				WindowManager.instance.PopWindow(null);
			}
		}

		/// <summary>
		/// Prices the revive, then opens NextBattleWindow with both the undiscounted and the
		/// charged amounts. Confirming calls DidReviveAndContinueMission, and cancelling calls
		/// DidCancelRevive. The popup type is set only for attack and defense missions.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickReviveButton()
		{
			CalculateReviveCost();

			NextBattleWindow.InitArguments args = new NextBattleWindow.InitArguments();
			args.titleText = LocalizationTable.instance.GetString(LocalizationType.NextBattleWindow_ReviveTitle);
			args.descText = LocalizationTable.instance.GetString(LocalizationType.MissionRevivePopup_ReviveDesc);
			args.gem = _totalGemToRevive;
			args.discountGem = _totalDiscountGem;
			args.nectar = _totalNectarToRevive;
			args.discountNectar = _totalDiscountNectar;
			args.aether = _totalAetherToRevive;
			args.discountAether = _totalDiscountAether;
			args.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.MissionResultWindow_ReviveReturnButton);
			args.firstButtonClickHandler = new NextBattleWindow.FirstButtonClickDelegate(DidReviveAndContinueMission);
			args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			args.secondButtonClickHandler = new NextBattleWindow.SecondButtonClickDelegate(DidCancelRevive);
			args.isReviveItemChecked = false;

			if (MissionTable.instance.missionInfoTables.ContainsKey(_doneMissionId))
			{
				if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.ATTACK)
				{
					args.windowType = NextBattleWindow.WindowType.ATTACK_MISSION_RESULT;
				}
				else if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.DEFENSE)
				{
					args.windowType = NextBattleWindow.WindowType.DEFENSE_MISSION_RESULT;
				}
			}

			WindowManager.instance.PushWindow<NextBattleWindow>(args, true);
		}

		/// <summary>
		/// Pops this window. In REVIVE mode it also closes the current battle controller, so
		/// leaving after a revive ends that battle.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);

			if (_windowType == WindowType.REVIVE && Main.instance.currentBattleController != null)
			{
				Main.instance.currentBattleController.Close();
			}
		}

		/// <summary>
		/// arg is the popup's revive item flag, cast straight to bool. Using an item zeroes every
		/// charged amount and consumes one item, taking from the free count before the purchased
		/// count.
		/// </summary>
		private void DidReviveAndContinueMission(object arg)
		{
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			bool isReviveItemUsed = (bool)arg;

			if (isReviveItemUsed)
			{
				_totalDiscountGem = 0;
				_totalDiscountAether = 0;
				_totalDiscountNectar = 0;

				if (playerData.basicData.reviveItemCount > 0)
				{
					playerData.basicData.reviveItemCount--;
				}
				else if (playerData.basicData.purchasedReviveItem > 0)
				{
					playerData.basicData.purchasedReviveItem--;
				}
			}

			// Only gems are checked, because CalculateReviveCost already capped nectar and aether
			// at the amounts held. For example, a charge of 40 gems with 35 held shows the message
			// and changes nothing.
			if (_totalDiscountGem <= playerData.basicData.gem)
			{
				playerData.bgData.SpendNectar(_totalDiscountNectar);
				playerData.bgData.SpendAether(_totalDiscountAether);
				playerData.basicData.UseGem(_totalDiscountGem);

				EventManager.appliedEventInfo eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK);
				if (_totalDiscountGem > 0)
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalDiscountGem, eventInfo.eventId);
				}
				FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalDiscountGem, FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.MISSION, playerData.basicData.trophy);

				// Troops are restored from their snapshot. The trojan horse is marked rebuilt when
				// it has housing space, and every hero in the temple is woken and undeployed, so
				// the mission can be replayed at full strength.
				playerData.troopData.LoadSnapshot();

				if (playerData.troopData.trojanHorseHousingSpace > 0)
				{
					BgTrojanHorse trojanHorse = playerData.bgData.cachedTrojanHorse;
					if (trojanHorse != null)
					{
						((IBgRebuildable)trojanHorse).isRebuilt = true;
					}
				}

				List<HeroObject> heroObjectsInHeroTemple = new List<HeroObject>();
				if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
				{
					heroObjectsInHeroTemple = Main.instance.attackController.heroObjectsInHeroTemple;
				}
				else if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
				{
					heroObjectsInHeroTemple = Main.instance.defenseMissionController.heroObjectsInHeroTemple;
				}

				foreach (HeroObject heroObject in heroObjectsInHeroTemple)
				{
					heroObject.sleepStartTime = 0;
					heroObject.isDeployed = false;
				}

				NetworkManager.instance.RequestActionLogMissionRevive(isReviveItemUsed, eventInfo.eventId);

				// The pop removes the NextBattleWindow pushed above this window. Init then
				// rebuilds this window as the REVIVE map.
				enableCloseByUser = true;
				WindowManager.instance.PopWindow(null);

				InitArguments reviveArguments = new InitArguments();
				reviveArguments.windowType = WindowType.REVIVE;
				Init(reviveArguments);
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGem), 5f);
			}
		}

		/// <summary>
		/// Cancelling leaves the prices and the player state as they were.
		/// </summary>
		private void DidCancelRevive(object arg)
		{
		}

		/// <summary>
		/// Invoked when a chapter animation finishes, through the CallbackInterval targets set in
		/// GetChapterGo. It acts only in RESULT mode. Next comes either the chapter slide, or the
		/// unlock step when the finished mission's successor is now the next available mission, or
		/// the delayed return button.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void DoneAnimationCallback()
		{
			if (_windowType != WindowType.RESULT)
			{
				return;
			}

			if (_isChapterTransitioned)
			{
				TransitionAnimationCallback();
			}
			else
			{
				MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
				if (missionData.GetNextMissionId(_doneMissionId) == missionData.nextAvailableMissionId)
				{
					StartCoroutine(UnlockAnimationCallback());
				}
				else
				{
					StartCoroutine(ActivateReturnButton());
				}
			}
		}

		/// <summary>
		/// Slides the finished chapter out to the left and the next one in from the right. Either
		/// object may be missing, and each step is then skipped. It ends with the same
		/// unlock-or-return decision as DoneAnimationCallback.
		/// </summary>
		private void TransitionAnimationCallback()
		{
			GameObject currChapterGo = GetChapterGo(_currChapter - 1);
			GameObject nextChapterGo = GetChapterGo(_nextChapter - 1);

			if (currChapterGo != null)
			{
				Animator currAnimator = currChapterGo.GetComponent<Animator>();
				if (currAnimator != null)
				{
					currAnimator.SetTrigger("ToLeft");
				}
			}

			if (nextChapterGo != null)
			{
				nextChapterGo.SetActive(true);
				Animator nextAnimator = nextChapterGo.GetComponent<Animator>();
				if (nextAnimator != null)
				{
					nextAnimator.SetTrigger("FromRight");
				}
			}

			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
			if (missionData.GetNextMissionId(_doneMissionId) == missionData.nextAvailableMissionId)
			{
				StartCoroutine(UnlockAnimationCallback());
			}
			else
			{
				StartCoroutine(ActivateReturnButton());
			}
		}

		/// <summary>
		/// After 0.5 s, if the next available mission is open and not done, the unlock effect
		/// placed earlier is turned on and the button's three state objects are hidden so the
		/// effect stands alone. It then chains ActivateReturnButton, so the buttons appear 2 s
		/// after this starts.
		/// </summary>
		private IEnumerator UnlockAnimationCallback()
		{
			yield return new WaitForSeconds(0.5f);

			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
			if (!string.IsNullOrEmpty(missionData.nextAvailableMissionId))
			{
				MissionProgressInfo nextMissionProgressInfo = missionData.GetMissionProgressInfo(missionData.nextAvailableMissionId);
				MissionButton nextMissionButton = GetMissionButtonByMissionId(missionData.nextAvailableMissionId, missionData.availableDifficulty);

				if (!nextMissionProgressInfo.isLocked && !nextMissionProgressInfo.isComplete)
				{
					unlockEffectGo.SetActive(true);
					nextMissionButton.lockStateGo.SetActive(false);
					nextMissionButton.openStateGo.SetActive(false);
					nextMissionButton.doneStateGo.SetActive(false);
				}
			}

			gameObject.GetComponent<UIPanel>().Refresh();
			lockSpriteGo.SetActive(!Main.instance.myPlayerDataManager.isTutorialComplete);

			StartCoroutine(ActivateReturnButton());
		}

		/// <summary>
		/// After 1.5 s, shows the return and revive buttons with the same tutorial and town hall
		/// gating as the failure layout. lockSpriteGo is not changed here.
		/// </summary>
		private IEnumerator ActivateReturnButton()
		{
			yield return new WaitForSeconds(1.5f);

			returnButtonGo.SetActive(true);
			reviveButtonGo.SetActive(true);

			bool isTutorialComplete = Main.instance.myPlayerDataManager.isTutorialComplete;
			bool isTownhallLvOverTwo = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel() > 2;
			bool isTownhallLvUnderFour = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel() < 4;

			UIImageButton reviveButton = reviveButtonGo.GetComponent<UIImageButton>();
			if (reviveButton != null)
			{
				reviveButton.isEnabled = isTutorialComplete && isTownhallLvOverTwo;
			}

			RenriVo.AssistantSystem.JTransform.JTransform_LocalScaleCurve localScaleCurve = returnButtonGo.GetComponent<RenriVo.AssistantSystem.JTransform.JTransform_LocalScaleCurve>();
			if (localScaleCurve != null)
			{
				localScaleCurve.speed = isTutorialComplete && isTownhallLvUnderFour ? 1.0f : 0f;
			}
		}

		/// <summary>
		/// Finds a mission's button by looking up its chapter in the table and scanning that
		/// chapter's buttons, including inactive ones, for missionIds[difficulty] equal to the id.
		/// The last match wins and no match returns null. The chapter is instantiated if needed,
		/// and an id missing from the table throws from the dictionary indexer.
		/// </summary>
		private MissionButton GetMissionButtonByMissionId(string missionId, int difficulty)
		{
			Dictionary<string, MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables;
			int chapter = missionInfoTables[missionId].chapter;
			MissionButton missionButton = null;
			MissionButton[] missionButtons = GetChapterGo(chapter - 1).GetComponentsInChildren<MissionButton>(true);
			foreach (MissionButton curMissionButton in missionButtons)
			{
				if (curMissionButton.missionIds[difficulty] == missionId)
				{
					missionButton = curMissionButton;
				}
			}

			return missionButton;
		}

		/// <summary>
		/// Mode and result data for Init. REVIVE and PROCESS read only windowType. In RESULT,
		/// startTime is forwarded to the spend mission end log and starCount to attack tracking.
		/// </summary>
		public struct InitArguments
		{
			public WindowType windowType;						// 몇 단계 창일 때 쓰이는가.
			public string doneMissionId;						// 어떤 미션id가 완료되었나.
			public bool isMissionSuccess;						// 전투에 성공했나.
			public List<MissionReward> receivedRewardListForMissision;	// 전투결과 창에서 표시될 전투를 통해 받은 보상 목ㄹㅗㄱ.
			public long startTime;
			public int starCount;
		}

		/// <summary>
		/// Removing both keys makes the getters return -1 again, so the next opening falls back to
		/// the progress chapter and the available difficulty.
		/// </summary>
		public static void ClearLastMissionCachingData()
		{
			PlayerPrefs.DeleteKey("MissionWindow._lastDifficulty");
			PlayerPrefs.DeleteKey("MissionWindow._lastChapter");
		}

		#endregion
	}
}
