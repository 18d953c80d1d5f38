/*
 * Drives a rotating hint panel in build mode. Activate creates the hint UI and, once the
 * guide-complete notice has been viewed, enables the component, filters the hint table into a
 * capped list by the player's town hall level, building counts and levels, trophies and
 * achievement progress, and shows the first entry. ShowNextHint cycles that list into the panel's
 * label and deactivates when nothing qualifies or no panel exists. Update deactivates on leaving
 * build mode.
 */
namespace RenriVo.Controller.SubController
{
	using Base;
	using GUI;
	using GUI.Hud;
	using Player;
	using Player.Bg;
	using Player.Hint;
	using System.Collections.Generic;
	using UnityEngine;

	public class HintSubController : MonoBehaviour
	{
		public PlayerData myPlayerData { get; private set; }

		private GameObject _hintGameObject = null;
		private List<HintInfoTable> _hints = new List<HintInfoTable>();
		/// <summary>
		/// Starts at -1 so the first GetNextHint call advances it to index 0.
		/// </summary>
		private int _currentHintIndex = -1;
		private bool _isHintVisible = false;
		public bool isHintVisible
		{
			get { return _isHintVisible; }
			set
			{
				// Setting true forces the build HUD fully shown; setting false leaves the HUD
				// flags untouched.
				_isHintVisible = value;
				if (_isHintVisible)
				{
					NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudPartial = false;
					NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudAll = false;
				}
			}
		}

		public void Init()
		{
			_hints.Clear();
			_currentHintIndex = -1;
			_hintGameObject = null;
		}
		public void Activate()
		{
			NguiController.instance.CreateHintUi();
			// Without the notice viewed, the UI exists but no hints are built and myPlayerData
			// stays unset.
			if (!Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed)
			{
				return;
			}

			myPlayerData = Main.instance.myPlayerDataManager.playerData;

			this.enabled = true;
			SetupHint();
			ShowNextHint();
		}

		public void Deactivate()
		{
			if (_hintGameObject != null)
			{
				_hintGameObject.SetActive(false);
			}
			this.enabled = false;
			isHintVisible = false;
		}
		
		private void SetupHint()
		{
			// Init nulls _hintGameObject, so the Hint child is looked up again on every setup.
			Init();
			
			if (_hintGameObject == null)
			{
				var hintTransform = NguiController.instance.transform.FindChild("Hint");
				if (hintTransform == null)
				{
					// Leaves the hint list empty, so the following ShowNextHint deactivates.
					return;
				}
				_hintGameObject = hintTransform.gameObject;
			}
			if (_hintGameObject.activeSelf == false)
			{
				_hintGameObject.SetActive(true);
			}

			var hintHandler = _hintGameObject.GetComponent<HintHandler>();
			{
				if (hintHandler != null)
				{
					if (isHintVisible)
					{
						hintHandler.TriggerAnimation("intro");
					}
					else
					{
						hintHandler.TriggerAnimation("notice");
					}
				}
			}

			//筛选正在开放的合适的 Hint
			var hintList = HintTable.instance.hintInfoTables;
			foreach (var pair in hintList)
			{
				var item = pair.Value;
				if (myPlayerData.bgData.GetTownHallLevel() < item.minTownhallLevel)
				{
					continue;
				}
				if (item.bgType != BgType.NONE)
				{
					var hasAvailableBgObject = true;
					var objectList = myPlayerData.bgData.GetBgObjectsByBgType(item.bgType);
					// A value of int.MinValue disables this check; any owned object at or above
					// the level excludes the hint.
					if (item.bgTypeLevel != int.MinValue)
					{
						foreach (var inst in objectList)
						{
							if (inst.bgProductTable.level >= item.bgTypeLevel)
							{
								hasAvailableBgObject = false;
								break;
							}
						}
					}
					if (item.bgTypeCount != int.MinValue)
					{
						// When a count is set it overrides the level result, e.g. count 2 with one
						// owned object keeps the hint.
						hasAvailableBgObject = objectList.Count < item.bgTypeCount;
					}
					if (!hasAvailableBgObject)
					{
						continue;
					}
				}
				if (item.trophy != int.MinValue)
				{
					// The hint stays only while trophies are below the threshold.
					var isSatisfiedExceedTrophyCount = myPlayerData.basicData.trophy < item.trophy;
					if (!isSatisfiedExceedTrophyCount)
					{
						continue;
					}
				}
				// A missing progress entry passes this check.
				if (item.achievementSubId != null && myPlayerData.achievementData.achievementProgressDataList.ContainsKey(item.achievementSubId))
				{
					var achievement = myPlayerData.achievementData.achievementProgressDataList[item.achievementSubId];
					var isSatisfiedExceedAchievementCompleteCount = !achievement.isComplete && achievement.currentTargetCount < item.achievementCount;
					if (!isSatisfiedExceedAchievementCompleteCount)
					{
						continue;
					}
				}

				// Stops scanning once hintLimit entries are collected; a limit of 0 yields no
				// hints.
				if (_hints.Count < ConfigDataTable.instance.hintLimit)
				{
					_hints.Add(item);
				}
				else
				{
					break;
				}
			}
		}

		public bool IsActive()
		{
			return this.enabled;
		}

		public void ShowNextHint()
		{
			var hintInfo = GetNextHint();
			if (hintInfo == null || _hintGameObject == null)
			{
				Deactivate();
				return;
			}

			var label = _hintGameObject.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = hintInfo.desc;
			}
		}

		private HintInfoTable GetNextHint()
		{
			if (_hints.Count == 0)
			{
				return null;
			}
			// Wraps around, e.g. with 3 hints index 2 advances to 3 and resets to 0.
			if (++_currentHintIndex >= _hints.Count)
			{
				_currentHintIndex = 0;
			}
			return _hints[_currentHintIndex];
		}
		
		private void Update()
		{
			if (Main.instance.gameMode != Main.GameModeType.BUILD)
			{
				Deactivate();
				return;
			}
		}

		private void OnDestroy()
		{
			if (_hintGameObject != null)
			{
				RenriVoUtility.DestroyImmediate(_hintGameObject);
				_hintGameObject = null;
			}
		}
	}
}
