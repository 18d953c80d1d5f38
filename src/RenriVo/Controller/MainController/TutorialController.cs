/*
 * Runs the first-play tutorial as an ordered queue of step actions, then collects a nickname and
 * hands the player over to the normal build mode. Activate builds a separate tutorial PlayerData,
 * calls SetupTutorial to turn the tutorial scene's step objects into that queue, and starts the
 * first step. Each step calls TutorialActionComplete when it finishes, which advances the queue
 * until the nickname window appears. A confirmed nickname is sent to the server, all player data
 * is read back, the current mode is exited into BUILD, and Update polls until that mode finishes
 * zooming before it tears everything down. PlayerPrefs keeps a resume checkpoint between sessions,
 * and guide arrows are placed and moved each frame by LateUpdate.
 */
namespace RenriVo.Controller.MainController
{
	using Beebyte.Obfuscator;
	using RenriVo.AssistantSystem.J;
	using RenriVo.Base;
	using RenriVo.GUI;
	using RenriVo.GUI.BaseSystem;
	using RenriVo.GUI.Popup;
	using RenriVo.GUI.Windows;
	using RenriVo.Manager;
	using LocalizationSystem;
	using MiniJSON;
	using Player;
	using Player.BanWords;
	using Player.Guild;
	using Player.Hero;
	using Player.Skill;
	using Player.Tutorial;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class TutorialController : MonoBehaviour
	{
		/// <summary>
		/// Built fresh in Activate from the given dictionary or a resume preset, and also installed
		/// as the player data manager's current player data.
		/// </summary>
		public Player.PlayerData myPlayerData { get; private set; }

		private const string TUTORIAL_SCENE_PATH = "Hud/TutorialScene";

		private const string TUTORIAL_PROGRESS_PREF_KEY = "TUTORIAL_PROGRESS";

		/// <summary>
		/// Set once the post-tutorial mode switch has been requested; Update polls only while this
		/// is true and clears it when the switch completes.
		/// </summary>
		private bool _checkBuildModeEnter;

		public const string DEFAULT_NICKNAME_FOR_TEST = "NickNameTest";

		/// <summary>
		/// Also acts as the "no override" value: Activate replaces the player's gems only when
		/// midTownGemAmount differs from it.
		/// </summary>
		public const int DEFAULT_MID_TOWN_GEM = 500;

		private NicknameAskWindow _nicknameAskWindow;

		private GameObject _tutorialSceneGo;

		private UIPanel _tutorialSceneUIPanel;

		/// <summary>
		/// The GameObjectWeakRef fields hold resource paths that are loaded through ResourceManager
		/// when an arrow or the scene is created.
		/// </summary>
		[GameObjectWeakRef]
		public string tutorialUpArrowPrefab;

		[GameObjectWeakRef]
		public string tutorialDownArrowPrefab;

		[GameObjectWeakRef]
		public string tutorialLeftArrwPrefab;

		[GameObjectWeakRef]
		public string tutorialFloorTouchGuideButton;

		[GameObjectWeakRef]
		public string tutorialScenePrefab;

		/// <summary>
		/// Resource path of the JSON preset loaded when the player chooses to restart from the
		/// continue popup.
		/// </summary>
		public string initialPresetPath;

		/// <summary>
		/// Each preset path pairs with the step name that follows it: reaching that step records it
		/// as the checkpoint, and resuming from it loads this preset.
		/// </summary>
		public string presetPath1;

		public string tutorialNameForPreset1;

		public string presetPath2;

		public string tutorialNameForPreset2;

		private bool _isContinueTutorialPopupViewed;

		/// <summary>
		/// Set when SetupTutorial finds a saved checkpoint, and cleared once
		/// OpenTutorialContinuePopup has queued the popup.
		/// </summary>
		public bool isShowContinueTutorialPopup { get; private set; }

		public int midTownGemAmount = DEFAULT_MID_TOWN_GEM;

		public bool isShopProductTouchAllowed { get; set; }

		public bool useDefaultNickname { get; set; }

		public bool useTutorialNoGem;

		/// <summary>
		/// Resets per-run state so SetupTutorial can rebuild the queue; the tutorial scene object
		/// is kept for reuse, and neither the time-speed nor the camera-mask backup is reset here.
		/// </summary>
		public void Init()
		{
			this._currentTutorialIndex = -1;
			this._tutorialInfoList.Clear();
			foreach (TutorialController.GuideArrowInfo info in this._guideArrowList)
			{
				UnityEngine.Object.Destroy(info.gameObject);
			}
			this._guideArrowList.Clear();
			this._tutorialSceneUIPanel = null;
			this._checkBuildModeEnter = false;
			this._isContinueTutorialPopupViewed = false;
			this.isShowContinueTutorialPopup = false;
			this.isShopProductTouchAllowed = false;
		}

		/// <summary>
		/// Builds the step queue from the children of the tutorial scene that carry a
		/// TutorialConfiguration. Only names that also appear in the tutorial control table are
		/// used, and they are taken in the order that table enumerates its keys. A table value of
		/// true drops the step. When resuming, steps before the saved checkpoint are dropped, and
		/// an extra step that enters BUILD mode is placed in front of the checkpoint step. Every
		/// configuration object is deactivated here; a step is shown only when ActivateNextTutorial
		/// starts it.
		/// </summary>
		private void SetupTutorial()
		{
			this.Init();
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				base.enabled = false;
			}
			else
			{
				base.enabled = true;
				if (this._tutorialSceneGo == null)
				{
					// The scene is instantiated only once and reused across runs; the parenting
					// and anchor setup below happens only if the HUD parent exists.
					this._tutorialSceneGo = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tutorialScenePrefab), Vector3.zero, Quaternion.identity) as GameObject);
					Transform tutorialHudParent = NguiController.instance.tutorialHudParent;
					if (tutorialHudParent != null)
					{
						this._tutorialSceneGo.transform.parent = tutorialHudParent;
						this._tutorialSceneGo.name = "TutorialScene";
						this._tutorialSceneGo.transform.localScale = Vector3.one;
						// A local z of -12 places the tutorial scene in front of the other HUD
						// content under the same parent.
						this._tutorialSceneGo.transform.localPosition = new Vector3(0f, 0f, -12f);
						UIAnchor[] anchors = this._tutorialSceneGo.GetComponentsInChildren<UIAnchor>(true);
						foreach (UIAnchor anchor in anchors)
						{
							// Anchors in the prefab are pointed at the current NGUI camera so they
							// lay out against the live screen.
							anchor.uiCamera = UICamera.mainCamera;
						}
					}
				}
				this._tutorialSceneUIPanel = this._tutorialSceneGo.GetComponent<UIPanel>();
				this._tutorialSceneGo.SetActive(true);
				TutorialConfiguration[] sceneConfigs = this._tutorialSceneGo.transform.GetComponentsInChildren<TutorialConfiguration>(true);
				List<string> sceneConfigNames = new List<string>();
				for (int i = 0; i < sceneConfigs.Count<TutorialConfiguration>(); i++)
				{
					sceneConfigNames.Add(sceneConfigs[i].gameObject.name);
				}
				List<TutorialConfiguration> tableOrderedConfigs = new List<TutorialConfiguration>();
				for (int j = 0; j < TutorialTable.instance.tutorialControlTable.Count; j++)
				{
					if (sceneConfigNames.Contains(TutorialTable.instance.tutorialControlTable.ElementAt(j).Key))
					{
						// Looked up by name as a direct child of the scene, so a configuration
						// that sits deeper in the hierarchy is collected above but skipped here.
						Transform configTransform = this._tutorialSceneGo.transform.FindChild(TutorialTable.instance.tutorialControlTable.ElementAt(j).Key);
						if (configTransform != null && configTransform.GetComponent<TutorialConfiguration>() != null)
						{
							tableOrderedConfigs.Add(configTransform.GetComponent<TutorialConfiguration>());
						}
					}
				}
				string savedStepName = string.Empty;
				if (this.IsTutorialInProgress())
				{
					this.isShowContinueTutorialPopup = true;
					savedStepName = PlayerPrefs.GetString("TUTORIAL_PROGRESS");
				}
				// Once the saved checkpoint step is found, checkpointFound stays true and every later step is
				// queued normally; steps before it are switched off and dropped.
				bool checkpointFound = false;
				foreach (TutorialConfiguration tutorialConfiguration in tableOrderedConfigs)
				{
					if (!string.IsNullOrEmpty(savedStepName) && !checkpointFound)
					{
						if (!string.Equals(tutorialConfiguration.gameObject.name, savedStepName))
						{
							tutorialConfiguration.gameObject.SetActive(false);
							continue;
						}
						checkpointFound = true;
						TutorialController.TutorialInfo item = default(TutorialController.TutorialInfo);
						// This created object has no TutorialConfiguration, so
						// ActivateNextTutorial starts only its TutorialActionOnEnterMode and skips
						// the configuration start for it.
						GameObject enterModeGo = new GameObject();
						enterModeGo.AddComponent<TutorialActionOnEnterMode>();
						TutorialActionOnEnterMode enterModeAction = enterModeGo.GetComponent<TutorialActionOnEnterMode>();
						enterModeAction.mode = "BUILD";
						item.tutorialAction = enterModeAction;
						this._tutorialInfoList.Add(item);
						tutorialConfiguration.gameObject.SetActive(false);
					}
					// The checkpoint step itself falls through to here after its BUILD step is
					// queued, so it is still queued unless its table flag is true.
					if (TutorialTable.instance.tutorialControlTable.ContainsKey(tutorialConfiguration.gameObject.name) && TutorialTable.instance.tutorialControlTable[tutorialConfiguration.gameObject.name])
					{
						tutorialConfiguration.gameObject.SetActive(false);
					}
					else
					{
						TutorialController.TutorialInfo stepInfo = default(TutorialController.TutorialInfo);
						stepInfo.tutorialAction = tutorialConfiguration.GetComponent<TutorialAction>();
						this._tutorialInfoList.Add(stepInfo);
						tutorialConfiguration.gameObject.SetActive(false);
					}
				}
				// Also hides any direct child of this controller's own object whose name matches a
				// table key.
				foreach (KeyValuePair<string, bool> keyValuePair in TutorialTable.instance.tutorialControlTable)
				{
					Transform namedChild = base.gameObject.transform.FindChild(keyValuePair.Key);
					if (namedChild != null && namedChild.gameObject.activeSelf)
					{
						namedChild.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Entry point for a tutorial run. If a checkpoint is saved, the given dictionary is
		/// replaced by the preset for that checkpoint, and the build controller is activated with
		/// it after the queue starts. Guild data is created from the same dictionary only when the
		/// guild manager has none. Example: with 1200 gems and midTownGemAmount 300, all 1200 are
		/// spent and 300 are added, leaving 300.
		/// </summary>
		public void Activate(Dictionary<string, object> myPlayerDataDic)
		{
			UICamera uiCamera = NguiController.instance.uiCamera;
			if (uiCamera != null)
			{
				// Saved so DisableUITouch(false) can restore the camera's full event mask after a
				// step has narrowed it.
				this._nguiCameraLayerMaskBackup = uiCamera.eventReceiverMask;
			}
			NguiController.instance.buildHud.SetActive(false);
			Dictionary<string, object> playerDataDic = myPlayerDataDic;
			this.myPlayerData = new Player.PlayerData(Main.instance.myPlayerDataManager.userId, true);
			Main.instance.myPlayerDataManager.playerData = this.myPlayerData;
			if (this.IsTutorialInProgress())
			{
				playerDataDic = this.LoadPresetInProgress();
			}
			this.myPlayerData.Deserialize(playerDataDic);
			this.myPlayerData.ArrangeData();
			this.myPlayerData.tutorialData.isTutorialComplete = false;
			GuildData guildData = Main.instance.guildDataManager.myGuildData;
			if (guildData == null)
			{
				guildData = new GuildData(this.myPlayerData);
				Main.instance.guildDataManager.myGuildData = guildData;
				guildData.Deserialize(playerDataDic);
				guildData.ArrangeData();
			}
			this.myPlayerData.SetGuildData(guildData);
			if (this.midTownGemAmount != TutorialController.DEFAULT_MID_TOWN_GEM)
			{
				this.myPlayerData.basicData.UseGem(this.myPlayerData.basicData.gem);
				this.myPlayerData.basicData.AddGems(this.midTownGemAmount);
			}
			this.SetupTutorial();
			this.ActivateNextTutorial();
			if (this.IsTutorialInProgress())
			{
				Main.instance.buildController.Activate(playerDataDic, true);
			}
			// Runs last, after the queue's first step has already been started.
			Application.targetFrameRate = Kernel.instance.targetFrameRate;
		}

		/// <summary>
		/// Destroys the guide arrows and the tutorial scene. If the cached reference is gone, it
		/// looks the scene up by its HUD path under the NGUI root.
		/// </summary>
		public void Destroy()
		{
			foreach (TutorialController.GuideArrowInfo info in this._guideArrowList)
			{
				UnityEngine.Object.Destroy(info.gameObject);
			}
			this._guideArrowList.Clear();
			if (this._tutorialSceneGo == null)
			{
				Transform sceneTransform = NguiController.instance.transform.FindChild("Hud/TutorialScene");
				if (sceneTransform != null)
				{
					this._tutorialSceneGo = sceneTransform.gameObject;
				}
			}
			if (this._tutorialSceneGo != null)
			{
				UnityEngine.Object.Destroy(this._tutorialSceneGo);
			}
		}

		/// <summary>
		/// Waits for the mode switch requested in ResponseReadAllAfterTutorial. While BUILD is
		/// loading it shows the progress dialog, and at ZOOM_COMPLETE it clears the flags set
		/// there, pops every window, disables this controller and calls the class's own Destroy.
		/// The flag is cleared first so the finish runs only once.
		/// </summary>
		private void Update()
		{
			if (this._checkBuildModeEnter)
			{
				if (Main.instance.gameMode == Main.GameModeType.BUILD && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOADING)
				{
					NguiController.instance.ShowProgressDialog();
				}
				if (Main.instance.gameMode == Main.GameModeType.BUILD && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE)
				{
					this._checkBuildModeEnter = false;
					WindowManager.instance.ignoreWindowPop = false;
					NguiController.instance.ignoreLoading = false;
					WindowManager.instance.PopAllWindow();
					Main.instance.tutorialController.enabled = false;
					Main.instance.buildController.useWhiteInOutEffect = true;
					NguiController.instance.HideProgressDialog(false);
					this.Destroy();
				}
			}
		}

		/// <summary>
		/// Positions arrows every frame. Arrows with updatePos are re-projected from their world
		/// position, with local z forced to 1 before the offset is added (1 plus the -1 offset
		/// gives 0). Arrows with a guide target follow its world position and are shown only while
		/// the target is active in the hierarchy. Arrows with neither keep the place they were
		/// given. Arrows already destroyed compare equal to null and are skipped.
		/// </summary>
		private void LateUpdate()
		{
			foreach (TutorialController.GuideArrowInfo info in this._guideArrowList)
			{
				GameObject arrowGo = info.gameObject;
				if (arrowGo == null)
				{
					continue;
				}
				if (info.updatePos)
				{
					NguiController.instance.TransformWorldToNGUI(arrowGo.transform, info.pos);
					arrowGo.transform.localPosition = new Vector3(arrowGo.transform.localPosition.x, arrowGo.transform.localPosition.y, 1f);
					arrowGo.transform.localPosition += info.offset;
				}
				else if (info.guideTarget != null)
				{
					if (info.guideTarget.activeInHierarchy)
					{
						if (!arrowGo.activeSelf)
						{
							arrowGo.SetActive(true);
						}
						arrowGo.transform.parent = NguiController.instance.transform;
						arrowGo.transform.position = info.guideTarget.transform.position;
						arrowGo.transform.localPosition += info.offset;
						arrowGo.transform.localScale = Vector3.one;
					}
					else if (arrowGo.activeSelf)
					{
						arrowGo.SetActive(false);
					}
				}
			}
		}

		private void OnDestroy()
		{
			this._tutorialSceneUIPanel = null;
		}

		/// <summary>
		/// Asks for confirmation; confirming goes straight to the nickname step, and cancelling
		/// only dismisses the popup.
		/// </summary>
		public void SkipTutorial()
		{
			RenriVo.GUI.Popup.TwoButtonPopup.InitArguments initArguments = new RenriVo.GUI.Popup.TwoButtonPopup.InitArguments();
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.SkipTutorial_Title);
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.SkipTutorial_Desc);
			initArguments.resourceType = RenriVo.GUI.BaseSystem.BasePopup.ResourceType.NONE;
			initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			initArguments.firstButtonClickHandler = new RenriVo.GUI.Popup.TwoButtonPopup.ButtonClickDelegate(this.ConfirmSkipTutorial);
			initArguments.firstButtonArg = null;
			initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			initArguments.secondButtonClickHandler = new RenriVo.GUI.Popup.TwoButtonPopup.ButtonClickDelegate(this.CancelSkipTutorial);
			initArguments.secondButtonArg = null;
			PopupManager.instance.Enqueue<RenriVo.GUI.Popup.TwoButtonPopup>(initArguments, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Clears every queued popup, reports the current step index and name, then ends all steps
		/// through ReceiveUserNickname.
		/// </summary>
		private void ConfirmSkipTutorial(object arg)
		{
			PopupManager.instance.Clear();
			FiveRocksManager.instance.TrackSkipTutorialStep(this._currentTutorialIndex, this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.gameObject.name);
			this.ReceiveUserNickname();
		}

		private void CancelSkipTutorial(object arg)
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Called when a step finishes. It ends that step, removes its arrows, and restores the
		/// timer speed if the step had stopped it; -1 marks that nothing is saved. It then starts
		/// the next step or, at the end of the queue, moves on to the nickname.
		/// </summary>
		public void TutorialActionComplete()
		{
			this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.TutorialEnd();
			foreach (TutorialController.GuideArrowInfo info in this._guideArrowList)
			{
				UnityEngine.Object.Destroy(info.gameObject);
			}
			this._guideArrowList.Clear();
			if (this._timeScaleBackup != -1f)
			{
				TimerManager.instance.speed = this._timeScaleBackup;
				this._timeScaleBackup = -1f;
			}
			if (this.IsNextTutorialExist())
			{
				this.ActivateNextTutorial();
			}
			else
			{
				this.ReceiveUserNickname();
			}
		}

		public delegate void TutorialEndResultDelegate(object pData);

		private bool IsNextTutorialExist()
		{
			// With -1 meaning nothing has started: with 3 steps, index -1 gives 0 < 3, so a next
			// step exists, while index 2 gives 3 < 3, so none does.
			return this._currentTutorialIndex + 1 < this._tutorialInfoList.Count;
		}

		/// <summary>
		/// Advances the index and starts that step; an entry with a null action is skipped by
		/// recursing to the next one, and running past the end leads to the nickname window.
		/// </summary>
		private void ActivateNextTutorial()
		{
			if (!this.IsNextTutorialExist())
			{
				this.ReceiveUserNickname();
				return;
			}
			this._currentTutorialIndex++;
			if (this._tutorialInfoList[this._currentTutorialIndex].tutorialAction != null)
			{
				// The TUTORIAL_PROGRESS0 flag makes the first-step record happen once per device,
				// not once per run.
				if (this._currentTutorialIndex == 0 && PlayerPrefs.GetInt("TUTORIAL_PROGRESS0") == 0)
				{
					FiveRocksManager.instance.TrackRecordTutorialStep(0);
					PlayerPrefs.SetInt("TUTORIAL_PROGRESS0", 1);
					PlayerPrefs.Save();
				}
				// The checkpoint is written before the step starts, so the stored name is the step
				// that is currently running.
				this.RecordProgress(this._tutorialInfoList[this._currentTutorialIndex].tutorialAction);
				if (this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.stopTime)
				{
					// The value saved comes from Time.timeScale, while the speed that is zeroed,
					// and later restored in TutorialActionComplete, is the TimerManager's.
					this._timeScaleBackup = Time.timeScale;
					TimerManager.instance.speed = 0f;
				}
				TutorialConfiguration configuration = this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.gameObject.GetComponent<Player.Tutorial.TutorialConfiguration>();
				if (configuration != null)
				{
					configuration.TutorialStart();
				}
				FiveRocksManager.instance.TrackTutorialStep(this._currentTutorialIndex, this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.gameObject.name);
				FiveRocksManager.instance.TrackTutorialStepAndName(this._currentTutorialIndex, this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.gameObject.name);
				this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.TutorialStart();
				if (this._tutorialSceneUIPanel != null)
				{
					this._tutorialSceneUIPanel.Refresh();
				}
			}
			else
			{
				this.ActivateNextTutorial();
			}
		}

		/// <summary>
		/// Ends every queued action, removes all arrows, and gives input back to both the game and
		/// the UI camera.
		/// </summary>
		private void DestroyAllSettingGameObject()
		{
			foreach (TutorialController.TutorialInfo info in this._tutorialInfoList)
			{
				if (info.tutorialAction != null)
				{
					info.tutorialAction.TutorialEnd();
				}
			}
			foreach (TutorialController.GuideArrowInfo arrowInfo in this._guideArrowList)
			{
				UnityEngine.Object.Destroy(arrowInfo.gameObject);
			}
			this._guideArrowList.Clear();
			JGUI.instance.isGameInputAllowed = true;
			this.DisableUITouch(false);
		}

		/// <summary>
		/// When true, the UI camera receives events only from the Tutorial and Super layers; for
		/// example, layers 8 and 9 give 256 | 512 = 768. When false, the mask saved in Activate is
		/// restored, and int.MinValue means none was saved.
		/// </summary>
		public void DisableUITouch(bool isDisable)
		{
			if (isDisable)
			{
				UICamera uiCamera = NguiController.instance.uiCamera;
				if (uiCamera != null)
				{
					int tutorialLayer = LayerMask.NameToLayer("Tutorial");
					int superLayer = LayerMask.NameToLayer("Super");
					int eventReceiverMask = 1 << tutorialLayer | 1 << superLayer;
					uiCamera.eventReceiverMask = eventReceiverMask;
				}
			}
			else if ((int)this._nguiCameraLayerMaskBackup != int.MinValue)
			{
				NguiController.instance.uiCamera.eventReceiverMask = this._nguiCameraLayerMaskBackup;
			}
		}

		/// <summary>
		/// Hides the HUD of the current mode, shuts down all steps, and opens the nickname window
		/// with OnClickNicknameSubmit as its submit handler.
		/// </summary>
		private void ReceiveUserNickname()
		{
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				NguiController.instance.buildHud.SetActive(false);
				Main.instance.buildController.useWhiteInOutEffect = false;
			}
			else if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
			{
				NguiController.instance.attackHud.SetActive(false);
			}
			this.DestroyAllSettingGameObject();
			this._nicknameAskWindow = WindowManager.instance.PushWindow<NicknameAskWindow>(new NicknameAskWindow.SubmitButtonClickedDelegate(this.OnClickNicknameSubmit), false);
			FiveRocksManager.instance.TrackTryEnterNickName();
		}

		/// <summary>
		/// Checks the length before the ban-word check and the server request. Without the
		/// default-nickname flag, the name needs 2 to 16 characters. With the flag, an empty name
		/// passes, "A" fails for having 1 character, and anything over 16 fails.
		/// </summary>
		private void OnClickNicknameSubmit(object arg)
		{
			if (!(arg is Dictionary<string, object>))
			{
				return;
			}
			Dictionary<string, object> argDic = arg as Dictionary<string, object>;
			string nickname = argDic.GetString("nickname");
			bool useDefaultNickname = argDic.GetBool("useDefaultNickname");
			if (useDefaultNickname)
			{
				if (!string.IsNullOrEmpty(nickname) && nickname.Length < 2)
				{
					this._nicknameAskWindow.OpenNicknameErrorPopup(ServerErrorType.NIcknameOutofRange, null);
					return;
				}
				if (nickname.Length > 16)
				{
					this._nicknameAskWindow.OpenNicknameErrorPopup(ServerErrorType.NIcknameOutofRange, null);
					return;
				}
			}
			else if (string.IsNullOrEmpty(nickname) || nickname.Length < 2 || nickname.Length > 16)
			{
				this._nicknameAskWindow.OpenNicknameErrorPopup(ServerErrorType.NIcknameOutofRange, null);
				return;
			}
			string errorMsgLocKey = string.Empty;
			if (!BanWordsTable.instance.IsValidNickname(nickname, out errorMsgLocKey))
			{
				this._nicknameAskWindow.OpenNicknameErrorPopup(ServerErrorType.NicknameBannedWord, errorMsgLocKey);
				return;
			}
			NetworkManager.instance.RequestTutorialEnd(nickname, new TutorialController.TutorialEndResultDelegate(this.ResponseTutorialEnd));
		}

		/// <summary>
		/// Only acts while the nickname window exists. On success it opens the confirm popup and
		/// deletes the checkpoint so the next launch does not resume. On failure the server's
		/// errorcode, or 0 when missing, is cast to ServerErrorType for the error popup.
		/// </summary>
		private void ResponseTutorialEnd(object pData)
		{
			Dictionary<string, object> resultDic = pData as Dictionary<string, object>;
			bool isSuccess = resultDic.GetBool("isSuccess");
			if (this._nicknameAskWindow != null)
			{
				if (isSuccess)
				{
					this._nicknameAskWindow.OpenNicknameConfirmPopup(new NicknameAskWindow.ConfirmButtonClickedDelegate(this.OnClickNicknameConfirmed));
					if (PlayerPrefs.HasKey("TUTORIAL_PROGRESS"))
					{
						PlayerPrefs.DeleteKey("TUTORIAL_PROGRESS");
					}
					FiveRocksManager.instance.TrackRegisterNickNameSucceed();
				}
				else
				{
					int errorCode = 0;
					if (resultDic.ContainsKey("errorcode"))
					{
						errorCode = resultDic.GetInt("errorcode");
					}
					this._nicknameAskWindow.OpenNicknameErrorPopup((ServerErrorType)errorCode, null);
				}
			}
		}

		/// <summary>
		/// Marks the tutorial complete before the full read, so the data coming back is handled as
		/// a finished player.
		/// </summary>
		private void OnClickNicknameConfirmed(object arg)
		{
			Main.instance.myPlayerDataManager.isTutorialComplete = true;
			NetworkManager.instance.RequestReadAll(new JWWW.DelegateCallbackDictionary(this.ResponseReadAllAfterTutorial));
		}

		/// <summary>
		/// On any error nothing happens and the tutorial stays on the nickname step. Otherwise the
		/// window and loading blocks are set, the current mode is exited into BUILD with the server
		/// data (in BUILD, its uid is replaced with the tutorial player's), and Update finishes the
		/// switch once the flag is set.
		/// </summary>
		private void ResponseReadAllAfterTutorial(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			WindowManager.instance.ignoreWindowPop = true;
			NguiController.instance.ignoreLoading = true;
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				Main.instance.buildController.Deactivate();
				data["uid"] = this.myPlayerData.userId;
				Dictionary<string, object> paramDic = new Dictionary<string, object>();
				paramDic.Add("PLAYER_DATA", data);
				paramDic.Add("IS_ZOOM", false);
				Main.instance.buildController.Exit(Main.GameModeType.BUILD, paramDic);
			}
			else if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
			{
				Main.instance.buildController.useWhiteInOutEffect = false;
				Dictionary<string, object> paramDic = new Dictionary<string, object>();
				paramDic.Add("PLAYER_DATA", data);
				paramDic.Add("IS_ZOOM", false);
				Main.instance.attackController.Exit(paramDic);
			}
			this._checkBuildModeEnter = true;
		}

		/// <summary>
		/// Lets the running step observe skill use; OnUseSkill does nothing while no handler is
		/// set.
		/// </summary>
		public TutorialController.UseSkillDelegate useSkillDelegate { get; set; }

		public void OnUseSkill(SkillCommonTable skillTable)
		{
			if (this.useSkillDelegate != null)
			{
				this.useSkillDelegate(skillTable);
			}
		}

		/// <summary>
		/// The TUTORIAL_PROGRESS key holds the checkpoint: RecordProgress writes it, and it is
		/// removed after a successful nickname or a restart.
		/// </summary>
		public bool IsTutorialInProgress()
		{
			return PlayerPrefs.HasKey("TUTORIAL_PROGRESS");
		}

		/// <summary>
		/// Only the two step names that have presets are stored as checkpoints; any other step
		/// leaves the earlier value in place. The per-checkpoint flags TUTORIAL_PROGRESS1 and
		/// TUTORIAL_PROGRESS2 make each record happen once per device.
		/// </summary>
		private void RecordProgress(TutorialAction tutorialAction)
		{
			if (tutorialAction == null)
			{
				return;
			}
			string name = tutorialAction.gameObject.name;
			if (name == this.tutorialNameForPreset1)
			{
				PlayerPrefs.SetString("TUTORIAL_PROGRESS", this.tutorialNameForPreset1);
				if (PlayerPrefs.GetInt("TUTORIAL_PROGRESS1") == 0)
				{
					FiveRocksManager.instance.TrackRecordTutorialStep(1);
					PlayerPrefs.SetInt("TUTORIAL_PROGRESS1", 1);
					PlayerPrefs.Save();
				}
			}
			else if (name == this.tutorialNameForPreset2)
			{
				PlayerPrefs.SetString("TUTORIAL_PROGRESS", this.tutorialNameForPreset2);
				if (PlayerPrefs.GetInt("TUTORIAL_PROGRESS2") == 0)
				{
					FiveRocksManager.instance.TrackRecordTutorialStep(2);
					PlayerPrefs.SetInt("TUTORIAL_PROGRESS2", 1);
					PlayerPrefs.Save();
				}
			}
		}

		/// <summary>
		/// Maps the saved step name to its preset path, parses that JSON and replaces its uid with
		/// the current user's. Returns null when the name is empty or unknown, the path is empty,
		/// or the asset is missing.
		/// </summary>
		private Dictionary<string, object> LoadPresetInProgress()
		{
			if (PlayerPrefs.HasKey("TUTORIAL_PROGRESS"))
			{
				string savedStepName = PlayerPrefs.GetString("TUTORIAL_PROGRESS");
				if (string.IsNullOrEmpty(savedStepName))
				{
					return null;
				}
				string path = null;
				if (savedStepName == this.tutorialNameForPreset1)
				{
					path = this.presetPath1;
				}
				else if (savedStepName == this.tutorialNameForPreset2)
				{
					path = this.presetPath2;
				}
				if (!string.IsNullOrEmpty(path))
				{
					TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>(path);
					if (textAsset != null)
					{
						Dictionary<string, object> presetDic = Json.Deserialize(textAsset.text) as Dictionary<string, object>;
						presetDic["uid"] = Main.instance.myPlayerDataManager.userId;
						return presetDic;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Shows the continue-or-restart choice at most once per Init, as a SYSTEM-type popup.
		/// </summary>
		public void OpenTutorialContinuePopup()
		{
			if (this._isContinueTutorialPopupViewed)
			{
				return;
			}
			RenriVo.GUI.Popup.TwoButtonPopup.InitArguments initArguments = new RenriVo.GUI.Popup.TwoButtonPopup.InitArguments();
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.Tutorial_ContinuePopup_Title);
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.Tutorial_ContinuePopup_Desc);
			initArguments.resourceType = RenriVo.GUI.BaseSystem.BasePopup.ResourceType.NONE;
			initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Tutorial_ContinuePopup_Continue);
			initArguments.firstButtonClickHandler = new RenriVo.GUI.Popup.TwoButtonPopup.ButtonClickDelegate(this.OnClickContinueTutorial);
			initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Tutorial_ContinuePopup_Restart);
			initArguments.secondButtonClickHandler = new RenriVo.GUI.Popup.TwoButtonPopup.ButtonClickDelegate(this.OnClickRestartTutorial);
			PopupManager.instance.Enqueue<RenriVo.GUI.Popup.TwoButtonPopup>(initArguments, RenriVo.GUI.BaseSystem.BasePopup.PopupType.SYSTEM);
			this._isContinueTutorialPopupViewed = true;
			isShowContinueTutorialPopup = false;
		}

		/// <summary>
		/// Looks up the region's tutorial row by the market region in lower case, so "KR" becomes
		/// "kr". It falls back to the "global" row when the region is empty or has no row. A
		/// regional row with an empty product id returns null with no fallback.
		/// </summary>
		public HeroProductTable GetInitialHeroProductTableByCountry()
		{
			HeroProductTable heroProductTableFromId = null;
			string marketRegion = UnityPluginManager.instance.GetMarketRegion();
			bool useGlobalRow = false;
			HeroRegionTutorialTable heroRegionTutorialTable = null;
			if (!string.IsNullOrEmpty(marketRegion))
			{
				heroRegionTutorialTable = HeroTable.instance.GetHeroRegionTutorialTableFromId(marketRegion.ToLower());
				if (heroRegionTutorialTable != null)
				{
					if (!string.IsNullOrEmpty(heroRegionTutorialTable.heroProductId))
					{
						heroProductTableFromId = HeroTable.instance.GetHeroProductTableFromId(heroRegionTutorialTable.heroProductId);
					}
				}
				else
				{
					useGlobalRow = true;
				}
			}
			else
			{
				useGlobalRow = true;
			}
			if (useGlobalRow)
			{
				heroRegionTutorialTable = HeroTable.instance.GetHeroRegionTutorialTableFromId("global");
				if (heroRegionTutorialTable != null)
				{
					heroProductTableFromId = HeroTable.instance.GetHeroProductTableFromId(heroRegionTutorialTable.heroProductId);
				}
			}
			return heroProductTableFromId;
		}

		/// <summary>
		/// Follows the same region and "global" fallback as GetInitialHeroProductTableByCountry,
		/// but returns the product named by powerHeroProductId.
		/// </summary>
		public HeroProductTable GetPowerHeroProductTableByCountry()
		{
			HeroProductTable heroProductTableFromId = null;
			string marketRegion = UnityPluginManager.instance.GetMarketRegion();
			bool useGlobalRow = false;
			HeroRegionTutorialTable heroRegionTutorialTable = null;
			if (!string.IsNullOrEmpty(marketRegion))
			{
				heroRegionTutorialTable = HeroTable.instance.GetHeroRegionTutorialTableFromId(marketRegion.ToLower());
				if (heroRegionTutorialTable != null)
				{
					if (!string.IsNullOrEmpty(heroRegionTutorialTable.heroProductId))
					{
						heroProductTableFromId = HeroTable.instance.GetHeroProductTableFromId(heroRegionTutorialTable.powerHeroProductId);
					}
				}
				else
				{
					useGlobalRow = true;
				}
			}
			else
			{
				useGlobalRow = true;
			}
			if (useGlobalRow)
			{
				heroRegionTutorialTable = HeroTable.instance.GetHeroRegionTutorialTableFromId("global");
				if (heroRegionTutorialTable != null)
				{
					heroProductTableFromId = HeroTable.instance.GetHeroProductTableFromId(heroRegionTutorialTable.powerHeroProductId);
				}
			}
			return heroProductTableFromId;
		}

		/// <summary>
		/// The resume state is already loaded by Activate, so continuing only closes the popup.
		/// </summary>
		private void OnClickContinueTutorial(object arg)
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Restarts from the beginning: it removes the checkpoint, ends the running step, leaves
		/// build mode for LOADING, and re-runs Activate with the initial preset. Because the key is
		/// gone, Activate uses that preset as given and SetupTutorial queues every step. Nothing
		/// restarts if the preset path is empty or its asset is missing.
		/// </summary>
		private void OnClickRestartTutorial(object arg)
		{
			PopupManager.instance.Dequeue();
			if (PlayerPrefs.HasKey("TUTORIAL_PROGRESS"))
			{
				PlayerPrefs.DeleteKey("TUTORIAL_PROGRESS");
			}
			this._tutorialInfoList[this._currentTutorialIndex].tutorialAction.TutorialEnd();
			if (!string.IsNullOrEmpty(this.initialPresetPath))
			{
				TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>(this.initialPresetPath);
				if (textAsset != null)
				{
					Dictionary<string, object> presetDic = Json.Deserialize(textAsset.text) as Dictionary<string, object>;
					presetDic["uid"] = Main.instance.myPlayerDataManager.userId;
					Main.instance.buildController.Exit(Main.GameModeType.LOADING, null);
					this.Activate(presetDic);
				}
			}
		}

		/// <summary>
		/// Server read handler that starts the tutorial. It sets the completion flag from
		/// tutorialData, read under the key mapped by OptimizationKeyTable, before Activate reads
		/// it in SetupTutorial.
		/// </summary>
		public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			NguiController.instance.HideProgressDialog(false);
			Main.instance.myPlayerDataManager.isTutorialComplete = (dicData.GetObject("tutorialData") as Dictionary<string, object>).GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
			this.Activate(dicData);
		}

		/// <summary>
		/// Places an arrow at a world position under the information UI parent; an ArrowType with
		/// no prefab branch returns null and nothing is tracked. With isTrack, LateUpdate keeps
		/// re-projecting the position; otherwise the arrow stays where it was placed. Keep the
		/// returned object to pass to RemoveGuideArrow.
		/// </summary>
		public GameObject CreateGuideArrowAtPosition(Vector3 worldPos, string text, TutorialController.ArrowType arrowType, bool isTrack = true)
		{
			GameObject arrowGo = null;
			if (arrowType == TutorialController.ArrowType.UP)
			{
				arrowGo = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tutorialUpArrowPrefab), Vector3.zero, Quaternion.identity) as GameObject);
			}
			else if (arrowType == TutorialController.ArrowType.DOWN)
			{
				arrowGo = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tutorialDownArrowPrefab), Vector3.zero, Quaternion.identity) as GameObject);
			}
			else if (arrowType == TutorialController.ArrowType.LEFT)
			{
				arrowGo = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tutorialLeftArrwPrefab), Vector3.zero, Quaternion.identity) as GameObject);
			}
			if (arrowGo != null)
			{
				arrowGo.transform.parent = NguiController.instance.informationUiParent;
				NguiController.instance.TransformWorldToNGUI(arrowGo.transform, worldPos);
				UILabel[] labels = arrowGo.GetComponentsInChildren<UILabel>(true);
				int i = 0;
				// The loop breaks at once, so only the first label gets the text.
				while (i < labels.Length)
				{
					UILabel firstLabel = labels[i];
					firstLabel.text = text;
					break;
				}
				TutorialController.GuideArrowInfo item = default(TutorialController.GuideArrowInfo);
				item.gameObject = arrowGo;
				item.pos = worldPos;
				item.offset = new Vector3(0f, 0f, -1f);
				item.updatePos = isTrack;
				item.guideTarget = null;
				this._guideArrowList.Add(item);
			}
			return arrowGo;
		}

		/// <summary>
		/// Attaches an arrow to a UI object: LateUpdate makes it follow the object and shows it
		/// only while the object is active in the hierarchy. An empty text hides the first child
		/// named "backbase" and blanks the first label. The given offset is combined with a z of
		/// -12 to draw the arrow in front.
		/// </summary>
		public GameObject CreateGuideArrowOnUI(GameObject parentObject, string text, TutorialController.ArrowType arrowType, Vector3 offset)
		{
			GameObject arrowGo = null;
			if (arrowType == TutorialController.ArrowType.UP)
			{
				arrowGo = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tutorialUpArrowPrefab), Vector3.zero, Quaternion.identity) as GameObject);
			}
			else if (arrowType == TutorialController.ArrowType.DOWN)
			{
				arrowGo = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tutorialDownArrowPrefab), Vector3.zero, Quaternion.identity) as GameObject);
			}
			else if (arrowType == TutorialController.ArrowType.LEFT)
			{
				arrowGo = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tutorialLeftArrwPrefab), Vector3.zero, Quaternion.identity) as GameObject);
			}
			if (arrowGo != null)
			{
				if (!string.IsNullOrEmpty(text))
				{
					UILabel[] labels = arrowGo.GetComponentsInChildren<UILabel>(true);
					int i = 0;
					while (i < labels.Length)
					{
						UILabel firstLabel = labels[i];
						firstLabel.text = text;
						break;
					}
				}
				else
				{
					MeshRenderer[] meshRenderers = arrowGo.GetComponentsInChildren<MeshRenderer>(true);
					foreach (MeshRenderer meshRenderer in meshRenderers)
					{
						if (meshRenderer.gameObject.name == "backbase")
						{
							meshRenderer.gameObject.SetActive(false);
							break;
						}
					}
					UILabel[] labels = arrowGo.GetComponentsInChildren<UILabel>(true);
					int j = 0;
					while (j < labels.Length)
					{
						UILabel firstLabel = labels[j];
						firstLabel.text = string.Empty;
						break;
					}
				}
				TutorialController.GuideArrowInfo item = default(TutorialController.GuideArrowInfo);
				item.gameObject = arrowGo;
				item.pos = Vector3.zero;
				item.updatePos = false;
				item.offset = offset + new Vector3(0f, 0f, -12f);
				item.guideTarget = parentObject;
				if (parentObject != null)
				{
					item.gameObject.SetActive(parentObject.activeInHierarchy);
				}
				this._guideArrowList.Add(item);
			}
			return arrowGo;
		}

		/// <summary>
		/// Arrows are matched by their GameObject. The loop breaks right after Remove so the list
		/// is not enumerated after it has changed; an arrow that is not in the list is left alone.
		/// </summary>
		public void RemoveGuideArrow(GameObject arrow)
		{
			foreach (TutorialController.GuideArrowInfo info in this._guideArrowList)
			{
				if (info.gameObject == arrow)
				{
					UnityEngine.Object.Destroy(info.gameObject);
					this._guideArrowList.Remove(info);
					break;
				}
			}
		}

		/// <summary>
		/// The step queue built by SetupTutorial, in play order.
		/// </summary>
		private List<TutorialController.TutorialInfo> _tutorialInfoList = new List<TutorialController.TutorialInfo>();

		/// <summary>
		/// Index of the running step; -1 means none has started.
		/// </summary>
		private int _currentTutorialIndex = -1;

		/// <summary>
		/// Saved speed for a step with stopTime; -1 means nothing is saved.
		/// </summary>
		private float _timeScaleBackup = -1f;

		/// <summary>
		/// int.MinValue marks that Activate has not yet captured the camera mask.
		/// </summary>
		private LayerMask _nguiCameraLayerMaskBackup = int.MinValue;

		private List<TutorialController.GuideArrowInfo> _guideArrowList = new List<TutorialController.GuideArrowInfo>();

		[Skip]
		public enum ArrowType
		{

			UP,

			DOWN,

			LEFT
		}

		public delegate void UseSkillDelegate(SkillCommonTable table);

		private struct TutorialInfo
		{

			public TutorialAction tutorialAction;
		}

		/// <summary>
		/// One guide arrow. updatePos chooses between following pos, a world position, and
		/// following guideTarget, a UI object; offset is added after placing.
		/// </summary>
		private struct GuideArrowInfo
		{

			public GameObject gameObject;

			public Vector3 pos;

			public bool updatePos;

			public GameObject guideTarget;

			public Vector3 offset;
		}
	}
}
