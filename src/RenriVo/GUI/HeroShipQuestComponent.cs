/*
 * Shows one hero-ship quest as a card with a front side (waiting or finished) and a back side
 * (heroes away, reward boxes, countdown). Init takes a HeroQuestItem and looks up its info table.
 * It works out a QuestState from the rewarded flag, the start and end timestamps and the elapsed
 * share of the quest time, then sets sides, labels, stars, heroes, boxes and buttons to match.
 * While the back side is active, Update moves the hero image out and back across the quest time,
 * moves the dig marker and opens a box at each eighth of progress. The click handlers show
 * tooltips or popups, send the quest action, then call Init again with the item fetched by uid.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using Player;
using Player.Inbox;
using Player.Hero;
using Player.HeroQuest;
using RenriVo.Manager;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using RenriVo.GUI.Windows;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI
{
	namespace Components
	{
		public class HeroShipQuestComponent : MonoBehaviour
		{
			[Beebyte.Obfuscator.Skip]
			public enum QuestState
			{
				/// <summary>
				/// REWARD shares the value 0 with NONE, so the two names mean the same state: ended
				/// but not yet rewarded.
				/// </summary>
				REWARD = NONE,
				NONE = 0,
				WAIT,
				PROGRESS,
				RETURN,
				COMPLETE,
				LENGTH
			}

			public GameObject frontGo;
			public UITexture questImage;
			public UILabel questTitle;
			public UILabel questDesc;
			public UILabel timeLabel;
			public GameObject blackImage;
			public GameObject[] frontStars;

			public GameObject backGo;
			public UILabel backTitle;
			public UILabel backTime;
			public GameObject heroImageParent;
			public GameObject heroBagImage;
			public GameObject digImage;
			public Transform[] pointTransform;
			public GameObject startPoint;
			public GameObject endPoint;
			public GameObject[] backStars;
			public GameObject[] boxOpenImage;
			public GameObject[] boxCloseImage;

			public UISprite stateImage;
			public UILabel stateLabel;
			public GameObject startButton;
			public GameObject cancelButton;
			public GameObject finishButton;
			public GameObject rewardButton;

			public struct InitArgument
			{
				public string qid;
				public long endTs;

				private HeroQuestInfoTable questInfoTable;
			}

			public List<HeroListComponent> dispatchedHeroes = new List<HeroListComponent>(3);
			public List<Animator> heroButtonAnimator = new List<Animator>(3);

			/// <summary>
			/// Holds one flag per box and has the same indices as boxOpenImage; a flag is true
			/// while that box is closed and still waiting for its progress threshold, which Update
			/// checks each frame.
			/// </summary>
			private List<bool> _needBoxUpdate = new List<bool>();

			public List<bool> needBoxUpdate
			{ 
				get { return _needBoxUpdate; }
				set { _needBoxUpdate = value; }
			}

			private QuestState _state;

			public QuestState state
			{ 
				get { return _state; }
				set { _state = value; }
			}

			private HeroQuestItem _heroQuestItem;
			private HeroQuestInfoTable _heroQuestInfoTable = new HeroQuestInfoTable();
			/// <summary>
			/// Elapsed time divided by the quest time; Init leaves it unclamped, while Update
			/// clamps it to 0..1.
			/// </summary>
			private float _progressRate;
			/// <summary>
			/// Set at the end of Init only when the back side is shown, and cleared once the
			/// countdown reaches zero.
			/// </summary>
			private bool _needUpdate;

			public void Init(object arg)
			{
				// A null or wrongly typed argument returns here and leaves the earlier quest
				// shown; the handlers below rely on this when a uid lookup finds nothing.
				if (!(arg is HeroQuestItem))
					return;

				_heroQuestItem = (HeroQuestItem)arg;
				_heroQuestInfoTable = HeroQuestTable.instance.GetHeroQuestInfoTable(_heroQuestItem.qid);
				_needUpdate = false;

				// The list is rebuilt with one false per box before any state branch calls
				// SetBoxImages, which writes to it by index.
				needBoxUpdate.Clear();
				digImage.SetActive(false);
				for (int i = 0; i < boxOpenImage.Length; i++)
				{
					needBoxUpdate.Add(false);
				}

				long time = JWWW.instance.serverTimestamp.GetDuration(_heroQuestItem.startTs);
				// With quest time 3600 and 900 elapsed, the rate is 0.25, which puts the first two
				// box thresholds (0.125, 0.25) in reach.
				_progressRate = time / (float)(_heroQuestInfoTable.time);

				// The start point with z moved back by 1 is where the hero image is placed for the
				// back-side states; Update then moves it using its own z offset of 2.
				Vector3 originPoint = new Vector3(startPoint.transform.localPosition.x, startPoint.transform.localPosition.y, startPoint.transform.localPosition.z - 1f);

				//set state
				//complete
				if (_heroQuestItem.isRewarded)
				{
					// A rewarded quest is COMPLETE whatever its timestamps are.
					state = QuestState.COMPLETE;
				}
				else
				{
					//is started
					if (_heroQuestItem.startTs != 0)
					{
						//progress or return
						if (_heroQuestItem.endTs >= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							//progress
							if (time < _heroQuestInfoTable.time / 2)
							{
								// This is the first half of the quest time: with time 3600, 1000
								// elapsed gives PROGRESS and 2000 gives RETURN.
								state = QuestState.PROGRESS;
							}
							//return
							else
							{
								state = QuestState.RETURN;
							}
						}
						//before reward
						else
						{
							// The end time has passed without a reward, so this is NONE, the same
							// value as REWARD, and the card offers the reward button.
							state = QuestState.NONE;
						}
					}
					//wait
					else
					{
						// A startTs of 0 means the quest was never started.
						state = QuestState.WAIT;
					}
				}



				blackImage.SetActive(false);

				questTitle.text = _heroQuestInfoTable.questTitle;
				questDesc.text = _heroQuestInfoTable.questDesc;
				// The front side shows the full quest length; the back side below shows the time
				// left until endTs.
				timeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_heroQuestInfoTable.time, true);

				backTitle.text = _heroQuestInfoTable.questTitle;
				backTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(_heroQuestItem.endTs), false);

				// Both star rows show the quest grade, so they are filled the same way.
				SetStars(frontStars);
				SetStars(backStars);

				switch (state)
				{
					case QuestState.WAIT:
						frontGo.SetActive(true);
						backGo.SetActive(false);

						stateLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Waiting);
						stateImage.spriteName = "CommonIcon_Heroship_Waiting";
						questImage.mainTexture = _heroQuestInfoTable.questImage;
						startButton.SetActive(true);
						cancelButton.SetActive(false);
						finishButton.SetActive(false);
						rewardButton.SetActive(false);
						break;
					case QuestState.PROGRESS:
						frontGo.SetActive(false);
						backGo.SetActive(true);

						stateLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Progress);
						stateImage.spriteName = "CommonIcon_Heroship_Mission";
						heroImageParent.transform.localPosition = originPoint;
						heroBagImage.SetActive(false);
						// The dig marker is turned on only for PROGRESS; Update hides it again at
						// half progress.
						digImage.SetActive(true);
						SetDispatchedHeroes();
						SetBoxImages();
						startButton.SetActive(false);
						cancelButton.SetActive(true);
						finishButton.SetActive(true);
						rewardButton.SetActive(false);
						break;
					case QuestState.RETURN:
						frontGo.SetActive(false);
						backGo.SetActive(true);

						stateLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Return);
						stateImage.spriteName = "CommonIcon_Heroship_Return";
						heroImageParent.transform.localPosition = originPoint;
						heroBagImage.SetActive(true);
						SetDispatchedHeroes();
						SetBoxImages();
						startButton.SetActive(false);
						cancelButton.SetActive(true);
						finishButton.SetActive(true);
						rewardButton.SetActive(false);
						break;
					case QuestState.NONE:
						frontGo.SetActive(false);
						backGo.SetActive(true);

						stateLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Complete);
						stateImage.spriteName = "CommonIcon_Heroship_Complete";
						heroImageParent.transform.localPosition = originPoint;
						// The image is turned the same 180 degrees that Update uses for the return
						// leg, since Update stops changing it once time is up.
						heroImageParent.transform.localRotation = Quaternion.Euler(0, 180f, 0);
						heroBagImage.SetActive(true);
						SetDispatchedHeroes();
						SetBoxImages();
						startButton.SetActive(false);
						cancelButton.SetActive(false);
						finishButton.SetActive(false);
						rewardButton.SetActive(true);
						break;
					case QuestState.COMPLETE:
						frontGo.SetActive(true);
						backGo.SetActive(false);

						stateLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Complete);
						stateImage.spriteName = "CommonIcon_Heroship_Complete";
						questImage.mainTexture = _heroQuestInfoTable.questImage;
						// The dark overlay is the only front-side element that tells COMPLETE
						// apart from WAIT.
						blackImage.SetActive(true);
						startButton.SetActive(false);
						cancelButton.SetActive(false);
						finishButton.SetActive(false);
						rewardButton.SetActive(false);
						break;
					default:
						break;
				}

				// Encodes the state, start time and inverted sorting order in the object name:
				// state PROGRESS, startTs 1500 and sortingOrder 10 give "2_1500_990".
				gameObject.name = ((int)state).ToString() + "_" + _heroQuestItem.startTs + "_" + (1000 - _heroQuestInfoTable.sortingOrder).ToString();

				// Only PROGRESS, RETURN and NONE show the back side, so only they turn on the
				// per-frame update.
				_needUpdate = backGo.activeSelf;
			}

			private void SetDispatchedHeroes()
			{
				// Every slot is handled: slots past the number of dispatched heroes, or whose hero
				// can't be found, are hidden.
				for (int i = 0; i < dispatchedHeroes.Count; i++)
				{
					if (i < _heroQuestItem.heroes.Count)
					{
						// Each dispatched-hero entry is a dictionary whose first key is the hero
						// ID.
						HeroObject h = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroQuestItem.heroes[i].ElementAt(0).Key);

						if (h == null)
						{
							dispatchedHeroes[i].gameObject.SetActive(false);
							continue;
						}

						dispatchedHeroes[i].gameObject.SetActive(true);
						dispatchedHeroes[i].mainTexture.mainTexture = h.heroResourceTable.heroFaceTexture;
						dispatchedHeroes[i].mainTexture.MakePixelPerfect();

						UIImageButton imageButton = dispatchedHeroes[i].imageButtonGo.GetComponent<UIImageButton>();
						UISprite sprite = dispatchedHeroes[i].imageButtonGo.transform.GetChild(0).GetComponent<UISprite>();
						NguiController.instance.ChangeHeroButton(sprite, h.heroProductTable, true);
						NguiController.instance.ChangeHeroImageButton(imageButton, h.heroProductTable);

						// The label holds the level from the localized format, plus "[MAX]" for
						// heroes at max level.
						dispatchedHeroes[i].nameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroQuestResultWindow_HeroLevel), h.level);
						if (h.isMaxLevel)
						{
							dispatchedHeroes[i].nameLabel.text += "[MAX]";
						}
						dispatchedHeroes[i].heroGradeComponent.Init(h.heroProductTable, true);
					}
					else
					{
						dispatchedHeroes[i].gameObject.SetActive(false);
					}
				}
			}

			private void SetBoxImages()
			{
				for (int i = 0; i < boxOpenImage.Length; i++)
				{
					// A box opens only once progress is strictly above (i+1)/8: at 0.3, boxes 0
					// and 1 (0.125, 0.25) open and box 2 (0.375) stays closed.
					if ((i + 1) * 0.125f < _progressRate)
					{
						boxOpenImage[i].SetActive(true);
						boxCloseImage[i].SetActive(false);
						needBoxUpdate[i] = false;
					}
					else
					{
						boxOpenImage[i].SetActive(false);
						boxCloseImage[i].SetActive(true);
						needBoxUpdate[i] = true;
					}
				}
			}

			private void SetStars(GameObject[] stars)
			{
				for (int i = 0; i < stars.Length; i++)
				{
					// A grade-3 quest shows the first three stars and hides the rest; conditional
					// quests use the epic star sprite.
					if (i < _heroQuestInfoTable.grade)
					{
						stars[i].GetComponent<UISprite>().spriteName = 
							_heroQuestInfoTable.isConditional ? "CommonIcon_Epic_HeroLevel_Star1" : "CommonIcon_HeroLevel_Star2";
						stars[i].SetActive(true);
					}
					else
					{
						stars[i].SetActive(false);
					}
				}
			}

			private void Update()
			{
				// Runs only while the back side is visible and Init armed the timer.
				if (backGo.activeSelf && _needUpdate)
				{
					long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_heroQuestItem.endTs);

					if (remainTime > 0)
					{
						backTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime, false);

						long time = JWWW.instance.serverTimestamp.GetDuration(_heroQuestItem.startTs);
						Vector3 movePos = startPoint.transform.localPosition;
						// The rate is recomputed from the server clock each frame and clamped, so
						// the movement below stays inside the start–end span.
						_progressRate = Mathf.Clamp01(time / (float)(_heroQuestInfoTable.time));
						// This gives 1 at both ends of the quest and 0 at its midpoint, making the
						// walk a round trip.
						float mRate = Mathf.Abs(_progressRate * 2f - 1);
						float distance = Mathf.Abs(startPoint.transform.localPosition.x - endPoint.transform.localPosition.x);
						// At rate 0 the offset is 0; at 0.25 it is half the distance; at 0.5 it is
						// the full distance; at 1 it is 0 again. The offset is always added to the
						// start x, so the hero moves toward higher x.
						float movePosX = distance * (1f - mRate);
						movePos = new Vector3(startPoint.transform.localPosition.x + movePosX, startPoint.transform.localPosition.y, startPoint.transform.localPosition.z - 2f);
						heroImageParent.transform.localPosition = movePos;

						// The hero faces forward on the way out and is turned 180 degrees on the
						// way back.
						if (_progressRate < 0.5f)
						{
							heroImageParent.transform.localRotation = Quaternion.Euler(Vector3.zero);
						}
						else
						{
							heroImageParent.transform.localRotation = Quaternion.Euler(0, 180f, 0);
						}

						if (digImage.activeSelf)
						{
							// Each eighth of progress before the midpoint uses one of the first
							// four point transforms, so pointTransform needs at least four
							// entries.
							if (_progressRate < 0.125f)
							{
								digImage.transform.localPosition = pointTransform[0].localPosition;
							}
							else if (_progressRate < 0.25f)
							{
								digImage.transform.localPosition = pointTransform[1].localPosition;
							}
							else if (_progressRate < 0.375f)
							{
								digImage.transform.localPosition = pointTransform[2].localPosition;
							}
							else if (_progressRate < 0.5f)
							{
								digImage.transform.localPosition = pointTransform[3].localPosition;
							}
							else
							{
								// Past the midpoint the dig marker is hidden for good, and this
								// branch is skipped from then on.
								digImage.SetActive(false);
							}
						}

						// Once any closed box reaches its threshold, one SetBoxImages call
						// refreshes every box and its flag, so the loop stops.
						for (int i = 0; i < _needBoxUpdate.Count; i++)
						{
							if (_needBoxUpdate[i] && _progressRate >= (i + 1) * 0.125f)
							{
								SetBoxImages();
								break;
							}
						}
					}
					else
					{
						// Time is up: the countdown shows zero and per-frame work stops. The state
						// stays as it is until Init runs again.
						backTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(0, false);
						_needUpdate = false;
					}
				}
			}

			private void ShowTooltip(int boxIndex)
			{
				string str = string.Empty;

				// Box indices with no matching reward show no tooltip at all.
				if (boxIndex < _heroQuestItem.rewards.Count)
				{
					Dictionary<InboxItemType, object> reward = new Dictionary<InboxItemType, object>();
					Dictionary<string, object> rewardItem = new Dictionary<string, object>();

					for (int i = 0; i < _heroQuestItem.rewards.Count; i++)
					{
						if (boxIndex == i)
						{
							reward = _heroQuestItem.rewards[i];
							// Each reward is a single-entry dictionary: its key is the item type
							// and its value is a dictionary of fields such as "base" and "bonus".
							rewardItem = reward.ElementAt(0).Value as Dictionary<string, object>;

							switch (reward.ElementAt(0).Key)
							{
								case InboxItemType.GOLD:
									// Currency amounts are base plus bonus, so base 100 and bonus
									// 20 show 120.
									str = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroQuestInfoToggle_Gold), rewardItem.GetInt("base") + rewardItem.GetInt("bonus"));
									break;
								case InboxItemType.NECTAR:
									str = string.Format(LocalizationTable.instance.GetString(LocalizationType.HudResource_Nectar), rewardItem.GetInt("base") + rewardItem.GetInt("bonus"));
									break;
								case InboxItemType.AETHER:
									str = string.Format(LocalizationTable.instance.GetString(LocalizationType.HudResource_Aether), rewardItem.GetInt("base") + rewardItem.GetInt("bonus"));
									break;
								case InboxItemType.GEM:
									str = string.Format(LocalizationTable.instance.GetString(LocalizationType.HudResource_Gem), rewardItem.GetInt("base") + rewardItem.GetInt("bonus"));
									break;
								case InboxItemType.EQUIPMENT:
									HeroEquipmentProductTable t1 = HeroTable.instance.GetHeroEquipmentProductTable(rewardItem.GetString("base"));
									// For item types, "base" holds an ID. If the ID is not in the
									// table, the method returns and no tooltip appears.
									if (t1 == null)
										return;
									str = t1.inboxName;
									break;
								case InboxItemType.WEAPON_VOUCHER:
								case InboxItemType.ARMOR_VOUCHER:
									HeroEquipmentVoucherTable t2 = HeroTable.instance.GetHeroEquipmentVoucherTable(rewardItem.GetString("base"));
									if (t2 == null)
										return;
									str = t2.inboxName;

									break;
								case InboxItemType.EXP_STONE:
									HeroExpStoneTable t3 = HeroTable.instance.GetHeroExpStoneTable(rewardItem.GetString("base"));
									if (t3 == null)
										return;
									str = t3.name;
									break;
								case InboxItemType.EMBLEM:
									EmblemTable t4 = HeroTable.instance.GetEmblemTable(rewardItem.GetString("base"));
									if (t4 == null)
										return;
									str = string.Format(t4.inboxName, 1);
									break;
								default:
									break;
							}

							// Non-gem text is wrapped in the item format, and a type that falls to
							// default is wrapped as an empty string. A gem reward's computed
							// amount is replaced by the empty-box text.
							if (reward.ElementAt(0).Key != InboxItemType.GEM)
							{
								str = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroQuestInfoToggle_item), str);
							}
							else
							{
								str = LocalizationTable.instance.GetString(LocalizationType.HeroQuestInfoToggle_Empty);
							}
						}
					}

					Tooltip.ShowTooltip(str, Tooltip.TooltipPivot.TOP_LEFT);
				}
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickFirstBox()
			{
				// Each box button unlocks at the same eighth of progress that opens its box, using
				// >=, and before that shows the lock message.
				if (_progressRate >= 0.125f)
				{
					ShowTooltip(0);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroQuestInfoToggle_Lock), 5f);
				}
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickSecondBox()
			{
				if (_progressRate >= 0.25f)
				{
					ShowTooltip(1);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroQuestInfoToggle_Lock), 5f);
				}
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickThirdBox()
			{
				if (_progressRate >= 0.375f)
				{
					ShowTooltip(2);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroQuestInfoToggle_Lock), 5f);
				}
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickFourthBox()
			{
				if (_progressRate >= 0.5f)
				{
					ShowTooltip(3);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroQuestInfoToggle_Lock), 5f);
				}
			}

			private void ShowHeroDialog()
			{
				string str = LocalizationTable.instance.GetString(HeroQuestTable.instance.GetRandomHeroDialogId());
				Tooltip.ShowTooltip(str, Tooltip.TooltipPivot.TOP_LEFT);
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickFirstHeroButton()
			{
				ShowHeroDialog();
				// Turning the Animator off and on again restarts it, which replays the button
				// animation.
				heroButtonAnimator[0].enabled = false;
				heroButtonAnimator[0].enabled = true;
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickSecondHeroButton()
			{
				ShowHeroDialog();
				heroButtonAnimator[1].enabled = false;
				heroButtonAnimator[1].enabled = true;
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickThirdHeroButton()
			{
				ShowHeroDialog();
				heroButtonAnimator[2].enabled = false;
				heroButtonAnimator[2].enabled = true;
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickStartButton()
			{
				HeroShipWindow window = WindowManager.instance.GetWindow<HeroShipWindow>();
				window.InitSubWindow(_heroQuestItem);
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickFinishButton()
			{
				var initArgs = new TwoButtonPopup.InitArguments();

				initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestInstantCompleteWindow_Title);
				initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestInstantCompleteWindow_Desc);
				initArgs.resourceType = BasePopup.ResourceType.GEM;
				// The gem cost is worked out from the remaining time when the popup opens.
				// ConfirmFinishButton works it out again, so the check there uses the cost at the
				// time of confirming.
				initArgs.firstButtonText = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTimeForHeroQuest(JWWW.instance.serverTimestamp.GetRemainingTime(_heroQuestItem.endTs)).ToString();
				initArgs.firstButtonClickHandler = ConfirmFinishButton;
				initArgs.firstButtonArg = null;
				initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				initArgs.secondButtonClickHandler = ClosePopup;
				initArgs.secondButtonArg = null;
				initArgs.dontApplyTargetFrame = true;

				PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
			}

			private void ConfirmFinishButton(object arg)
			{
				// The popup is removed first, so it closes whether or not the player has enough
				// gems.
				PopupManager.instance.Dequeue();

				if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTimeForHeroQuest(JWWW.instance.serverTimestamp.GetRemainingTime(_heroQuestItem.endTs)))
				{
					NetworkManager.instance.RequestActionLogHeroQuest(ActionLogType.HERO_QUEST_FINISH_NOW, _heroQuestItem.uid);
					// The item is fetched again by uid; if the lookup returns null, Init exits
					// early and the old item stays shown.
					Init(Main.instance.myPlayerDataManager.playerData.heroQuestData.GetHeroQuestItemByUid(_heroQuestItem.uid));
				}
				else
				{
					PopupHelper.instance.NeedGemPopup();
				}
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickCancelButton()
			{
				var initArgs = new TwoButtonPopup.InitArguments();

				initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestCancelWindow_Title);
				initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestCancelWindow_Desc);
				initArgs.resourceType = BasePopup.ResourceType.NONE;
				initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				initArgs.firstButtonClickHandler = ConfirmCancelButton;
				initArgs.firstButtonArg = null;
				initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				initArgs.secondButtonClickHandler = ClosePopup;
				initArgs.secondButtonArg = null;
				initArgs.dontApplyTargetFrame = true;

				PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
			}

			private void ConfirmCancelButton(object arg)
			{
				PopupManager.instance.Dequeue();
				NetworkManager.instance.RequestActionLogHeroQuest(ActionLogType.HERO_QUEST_CANCEL, _heroQuestItem.uid);
				// The tracking below reads _heroQuestItem after this Init, so it sees the fetched
				// item, or the earlier one if the lookup found nothing.
				Init(Main.instance.myPlayerDataManager.playerData.heroQuestData.GetHeroQuestItemByUid(_heroQuestItem.uid));

				if (_heroQuestItem.heroes != null)
				{
					int heroesCount = _heroQuestItem.heroes.Count;
					int conditionCount = 0;
					int conditionCount2 = 0;
					for (int i = 0; i < heroesCount; i++)
					{
						Dictionary<string, long> hero = _heroQuestItem.heroes[i];
						HeroProductTable heroInfo = HeroTable.instance.GetHeroProductTableFromId(hero.First().Key);
						if (heroInfo != null)
						{
							// Counts dispatched heroes by grade for tracking: grades 6, 5 and 4
							// give conditionCount 1 and conditionCount2 1. Heroes without a
							// product table are not counted.
							if (heroInfo.grade == 6)
							{
								conditionCount += 1;
							}
							else if (heroInfo.grade == 5)
							{
								conditionCount2 += 1;
							}
						}
					}

					FiveRocksManager.instance.TrackCancelSendHeroQuest(_heroQuestItem.qid, _heroQuestItem.conditionFlag, conditionCount, conditionCount2);
				}
			}

			private void ClosePopup(object arg)
			{
				// Used as the second-button handler by both popups; it only removes the popup.
				PopupManager.instance.Dequeue();
			}

			[Beebyte.Obfuscator.SkipRename]
			private void OnClickRewardButton()
			{
				// Sends the reward action and redraws the card from the item fetched by uid, which
				// Init shows as COMPLETE once it is marked rewarded.
				NetworkManager.instance.RequestActionLogHeroQuest(ActionLogType.HERO_QUEST_REWARD, _heroQuestItem.uid);
				Init(Main.instance.myPlayerDataManager.playerData.heroQuestData.GetHeroQuestItemByUid(_heroQuestItem.uid));
			}
		}
	}
}
