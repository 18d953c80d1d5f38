/*
 * Drives the in-battle HUD for the Hades mission. It shows resource totals and bars, the
 * destroyed-rate progress (switching to the Hades HP bar once the townhall falls), the battle
 * countdown, hero skill buttons with cooldown overlays, and troop-revive buttons that charge
 * nectar, aether or gems. Every frame, Update polls the mission controller, the battle controller
 * and player data, and redraws only values that changed since the last frame. Countdowns live in
 * TimerManager under string keys: one for the battle, one per hero skill, and one per revive
 * resource. Init runs on Start and on each later re-enable, InitUI then supplies capacities, and
 * the layout pass in WaitForRefresh ends by hiding the HUD panels.
 */
using Beebyte.Obfuscator;
using LocalizationSystem;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.Buttons;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using Player;
using Player.Boosting;
using Player.Component.Effect;
using Player.Hero;
using Player.Skill;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
	/// <summary>
	/// Several arrays and lists below are indexed by a hero's position in the battle controller's
	/// heroObjectsInHeroTemple list: deploy buttons, skill buttons, dead images, cooldown images,
	/// labels and effects. They must each hold at least as many entries as there are heroes.
	/// </summary>
	public class HadesMissionHud : Hud
	{
		/// <summary>
		/// TimerManager key for the battle countdown, shared by StartBattleTime, StopBattleTime,
		/// UpdateBattleTime and GameoverUI.
		/// </summary>
		private string attackEndTimerKey = "HadesMissionTime";

		public delegate void OnFinishInitialization();

		private const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";

		private const string BUTTON_NAME = "HudIcon_Medium_Base_normal";

		public GameObject battleDeployButtonPrefab;

		public GameObject speedUpButton;

		public Transform bottomRightAnchor;

		public Transform troopBarLeft;

		/// <summary>
		/// Right edge of the troop bar in local units, recomputed in WaitForRefresh and used to
		/// size the troop panel's clip range.
		/// </summary>
		private float screenRightEnd;

		public GameObject endBattleButtonGo;

		public GameObject skillInfoGo;

		public UILabel skillNameLabel;

		public UILabel skillDescLabel;

		public UITexture skillInfoTexture;

		public UILabelTween goldTween;

		public UILabel goldMax;

		public UILabelTween nectarTween;

		public UILabel nectarMax;

		public UILabelTween aetherTween;

		public UILabel aetherMax;

		public UILabelTween gemTween;

		public UISlider goldBar;

		public UISlider nectarBar;

		public UISlider aetherBar;

		public GameObject feverEffectGo;

		public GameObject feverCouponGo;

		public UILabel feverTimeLeftLabel;

		public GameObject heroList;

		public UIGrid heroGrid;

		public UISprite heroButtonBackground;

		/// <summary>
		/// Skill button of the hero last selected in OnClickActiveSkill; while it is null, setting
		/// isPressedSkillButton has no effect.
		/// </summary>
		private UIImageButton _pressedSkillButton;

		public GameObject[] heroDeadImages;

		public GameObject troopList;

		public UIGrid deploybuttonsUiGrid;

		public UIPanel troopListPanel;

		public UILabel deadNectarTroopCount;

		public UILabel deadAetherTroopCount;

		public UILabel destroyedRateLabel;

		public UISlider destroyedRateBar;

		public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();

		public List<UIImageButton> heroSkillButtons = new List<UIImageButton>();

		public List<UITexture> skillIconSprite = new List<UITexture>();

		private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>();

		public GameObject remainTimeGo;

		public UILabel remainTimeLabel;

		public GameObject overallDamageGo;

		public HadesMissionTalking missionTalking;

		public GameObject[] hideExceptGOList;

		/// <summary>
		/// Panels whose alpha HideHud toggles. It is built once, on the first Init, from every
		/// child panel except those in hideExceptGOList.
		/// </summary>
		private List<UIPanel> _uiPanels;

		public UITexture[] hadesFaceTexture;

		public GameObject hadesFaceGo;

		/// <summary>
		/// Face indices for UpdateHadesFace: the requested face and the one currently shown.
		/// </summary>
		private int _currentHadesFaceIndex;

		private int _prevHadesFaceIndex;

		public GameObject hadesHpProgressGo;

		public GameObject bgDestroyedRateProgressGo;

		public UILabel hadesHpRateLabel;

		public UISlider hadesHpRateBar;

		/// <summary>
		/// Default gem prices for a revive; Init replaces both with values from the config table.
		/// </summary>
		private int _nectarTroopReviveGemCost = 10;

		private int _aetherTroopReviveGemCost = 15;

		public UILabel[] skillCooltimeLabels;

		public UISprite[] skillCooltimeImage;

		public GameObject[] cooltimeEffects;

		/// <summary>
		/// Maps hero id to that hero's cooldown overlay image. It is cleared and refilled in Init,
		/// where Dictionary.Add throws if two heroes share an id.
		/// </summary>
		private Dictionary<string, UISprite> heroSkillCooltimeImagesDic = new Dictionary<string, UISprite>();

		public UIImageButton reviveTroopNectarButton;

		public UIImageButton reviveTroopAetherButton;

		public UISprite reviveTroopNectarToGemSprite;

		public UISprite reviveTroopAetherToGemSprite;

		public UISprite[] reviveTroopSprite;

		public UILabel reviveTroopNectarCountLabel;

		public UILabel reviveTroopAetherCountLabel;

		/// <summary>
		/// Pending revive cost in nectar and aether for troops that died since the last revive;
		/// each revive resets its own total to zero.
		/// </summary>
		private int _reviveTroopNectar;

		private int _reviveTroopAether;

		/// <summary>
		/// Last drawn progress values; the progress bars are redrawn only when the live value
		/// differs from these.
		/// </summary>
		private int prevDestroyedRate;

		private int prevHadesHp;

		private int _nectarCapacity;

		private int _goldCapacity;

		private int _aetherCapacity;

		private bool _isPressedSkillButton;

		private long _currentRemainingTime;

		private long prevRemainingTime;

		private bool hideHud;

		private bool _isStarted;

		/// <summary>
		/// -1 marks "nothing drawn yet", so the first comparison against any non-negative total
		/// counts as a change and forces a redraw.
		/// </summary>
		protected int _prevGold = -1;

		protected int _prevNectar = -1;

		protected int _prevAether = -1;

		protected int _prevGem = -1;

		public bool isEndTalking { get; set; }

		/// <summary>
		/// Number of revives paid with gems during this mission, per resource; reset in Init and
		/// ResetReviveTroopButtons.
		/// </summary>
		public int reviveNectarTroopByGemCount { get; set; }

		public int reviveAetherTroopByGemCount { get; set; }

		public long currentRemainingTime
		{
			get
			{
				return _currentRemainingTime;
			}
			set
			{
				_currentRemainingTime = value;
			}
		}

		/// <summary>
		/// Setting this first clears the selection ring on every hero skill button. It then swaps
		/// the pressed button between its pressed and normal sprites and toggles its ring. Clearing
		/// the press also hides the skill info of every hero that has a scene object.
		/// </summary>
		public bool isPressedSkillButton
		{
			get
			{
				return _isPressedSkillButton;
			}
			set
			{
				if (_pressedSkillButton == null)
				{
					return;
				}
				InitSkillEffect();
				_isPressedSkillButton = value;
				_pressedSkillButton.target.spriteName = (value ? "HudIcon_Medium_Base_pressed" : "HudIcon_Medium_Base_normal");
				_pressedSkillButton.normalSprite = (_pressedSkillButton.hoverSprite = (_pressedSkillButton.pressedSprite = (value ? "HudIcon_Medium_Base_pressed" : "HudIcon_Medium_Base_normal")));
				// The widget is rescaled to the chosen sprite's outer rect in the atlas, so the
				// pressed and normal sprites each draw at their own native size.
				Rect outer = _pressedSkillButton.target.atlas.GetSprite((!value) ? "HudIcon_Medium_Base_normal" : "HudIcon_Medium_Base_pressed").outer;
				_pressedSkillButton.target.transform.localScale = new Vector3(outer.width, outer.height, 1f);
				_pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);
				if (!value)
				{
					for (int i = 0; i < Main.instance.currentBattleController.heroObjectsInHeroTemple.Count; i++)
					{
						if (Main.instance.currentBattleController.heroObjectsInHeroTemple[i].compHeroObject != null)
						{
							Main.instance.currentBattleController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
						}
					}
				}
			}
		}

		/// <summary>
		/// OnEnable runs before Start on the first activation. The _isStarted flag lets OnEnable
		/// re-run Init only on later re-enables, so the first activation runs Init just once.
		/// </summary>
		private void Start()
		{
			StartCoroutine(Init());
			_isStarted = true;
		}

		private void OnEnable()
		{
			if (_isStarted)
			{
				StartCoroutine(Init());
			}
		}

		private void Awake()
		{
		}

		/// <summary>
		/// Per-frame polling: progress, resources, skill cooldowns, revive cooldowns, then the
		/// countdown label.
		/// </summary>
		private void Update()
		{
			UpdateProgressUI();
			UpdateResourcesUI();
			UpdateHeroSkillCoolTime();
			UpdateReviveTroopCoolTime();
			UpdateBattleTime();
		}

		/// <summary>
		/// Sets alpha to 0 or 1 on the collected panels rather than deactivating them, so panels
		/// listed in hideExceptGOList stay visible. The speed-up button's effect is toggled
		/// alongside.
		/// </summary>
		public void HideHud(bool isHide = true)
		{
			if (_uiPanels != null)
			{
				foreach (UIPanel uiPanel in _uiPanels)
				{
					if (isHide)
					{
						uiPanel.alpha = 0f;
					}
					else
					{
						uiPanel.alpha = 1f;
					}
				}
			}
			SpeedUpButton component = speedUpButton.GetComponent<SpeedUpButton>();
			if (component != null)
			{
				component.HideEffect(isHide);
			}
		}

		/// <summary>
		/// Reads the countdown while the mission is not paused and the timer exists. The label text
		/// is rebuilt only when the remaining time has changed since the last frame.
		/// </summary>
		private void UpdateBattleTime()
		{
			if (!Main.instance.hadesMissionController.isPause && TimerManager.instance.IsTimerExist(attackEndTimerKey))
			{
				currentRemainingTime = TimerManager.instance.GetRemainingTime(attackEndTimerKey);
				if (currentRemainingTime != prevRemainingTime)
				{
					prevRemainingTime = currentRemainingTime;
					SetRemainedTime(AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainingTime, false));
				}
			}
		}

		/// <summary>
		/// Resumes from the time saved by StopBattleTime when it is above zero, otherwise starts
		/// the full configured mission time. An existing timer is left alone, so a repeat call does
		/// not restart the countdown. When the timer runs out, the mission controller's TimeOver is
		/// called.
		/// </summary>
		public void StartBattleTime()
		{
			long countdownTime = ConfigDataTable.instance.hadesMissionTime;
			if (currentRemainingTime > 0)
			{
				countdownTime = currentRemainingTime;
			}
			if (!TimerManager.instance.IsTimerExist(attackEndTimerKey))
			{
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, attackEndTimerKey, Main.instance.hadesMissionController.TimeOver, null, countdownTime);
			}
			remainTimeGo.gameObject.SetActive(true);
		}

		/// <summary>
		/// Saves the remaining time before removing the timer, so a later StartBattleTime continues
		/// from it. For example, stopping with 42000 left resumes at 42000.
		/// </summary>
		public void StopBattleTime()
		{
			currentRemainingTime = TimerManager.instance.GetRemainingTime(attackEndTimerKey);
			TimerManager.instance.RemoveTimerItem(attackEndTimerKey);
		}

		/// <summary>
		/// Resets the per-battle state: countdown, revive totals and costs, revive icons and fills,
		/// hero slots, progress bars and resource labels. It ends by waiting for WaitForRefresh to
		/// lay out the hero and troop bars.
		/// </summary>
		public IEnumerator Init()
		{
			isEndTalking = false;
			currentRemainingTime = 0L;
			prevRemainingTime = 0L;
			_reviveTroopAether = 0;
			_reviveTroopNectar = 0;
			_aetherTroopReviveGemCost = ConfigDataTable.instance.hadesAetherTroopReviveGemCost;
			_nectarTroopReviveGemCost = ConfigDataTable.instance.hadesNectarTroopReviveGemCost;
			reviveTroopAetherToGemSprite.spriteName = "CommonIcon_Resource_Aether";
			reviveTroopNectarToGemSprite.spriteName = "CommonIcon_Resource_Nectar";
			reviveNectarTroopByGemCount = 0;
			reviveAetherTroopByGemCount = 0;
			// Index 0 of reviveTroopSprite is the nectar revive fill and index 1 is the aether
			// fill, matching OnCompleteReviveNectarTroop and OnCompleteReviveAetherTroop.
			reviveTroopSprite[0].fillAmount = 0f;
			reviveTroopSprite[1].fillAmount = 0f;
			reviveTroopAetherCountLabel.text = _reviveTroopAether.ToString("#,0");
			reviveTroopNectarCountLabel.text = _reviveTroopNectar.ToString("#,0");
			int heroCount = Main.instance.currentBattleController.heroObjectsInHeroTemple.Count;
			endBattleButtonGo.SetActive(true);
			skillInfoGo.SetActive(false);
			heroSkillCooltimeImagesDic.Clear();
			// Binds each hero to its pre-placed deploy button and registers that slot's cooldown
			// image by hero id. It also resets the dead marker and hides the cooldown overlay and
			// label.
			if (heroCount > 0)
			{
				heroList.gameObject.SetActive(true);
				int i = 0;
				while (i < heroCount)
				{
					heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(Main.instance.currentBattleController.heroObjectsInHeroTemple[i]);
					heroSkillCooltimeImagesDic.Add(Main.instance.currentBattleController.heroObjectsInHeroTemple[i].id, skillCooltimeImage[i]);
					heroDeadImages[i].SetActive(false);
					skillCooltimeImage[i].gameObject.SetActive(false);
					skillCooltimeLabels[i].gameObject.SetActive(false);
					i++;
				}
			}
			bgDestroyedRateProgressGo.SetActive(true);
			hadesHpProgressGo.SetActive(false);
			destroyedRateLabel.text = "0%";
			if (_uiPanels == null)
			{
				UIPanel[] panels = GetComponentsInChildren<UIPanel>(true);
				_uiPanels = new List<UIPanel>(panels);
				// Walks backwards so RemoveAt does not shift entries that have not been checked
				// yet.
				for (int j = _uiPanels.Count - 1; j >= 0; j--)
				{
					for (int k = 0; k < hideExceptGOList.Length; k++)
					{
						if (_uiPanels[j].gameObject == hideExceptGOList[k])
						{
							_uiPanels.RemoveAt(j);
							break;
						}
					}
				}
			}
			deadNectarTroopCount.text = "0";
			deadAetherTroopCount.text = "0";
			// Resetting the sentinels makes the checks below always draw fresh totals and
			// capacities. Capacities hold whatever InitUI last set, and the bars skip drawing
			// while a capacity is zero or less.
			_prevGold = -1;
			_prevNectar = -1;
			_prevAether = -1;
			int currentGold = Main.instance.hadesMissionController.totalGold;
			if (goldTween != null)
			{
				goldTween.GetComponentsInChildren<UILabel>(true)[0].text = currentGold.ToString();
			}
			if (_prevGold != currentGold)
			{
				_prevGold = currentGold;
				UpdateGoldBarUI(currentGold, _goldCapacity);
				UpdateGoldMaxUI(_goldCapacity);
			}
			int currentNectar = Main.instance.hadesMissionController.totalNectar;
			if (nectarTween != null)
			{
				nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = currentNectar.ToString();
			}
			if (_prevNectar != currentNectar)
			{
				_prevNectar = currentNectar;
				UpdateNectarBarUI(currentNectar, _nectarCapacity);
				UpdateNectarMaxUI(_nectarCapacity);
			}
			int currentAether = Main.instance.hadesMissionController.totalAether;
			if (aetherTween != null)
			{
				aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = currentAether.ToString();
			}
			if (_prevAether != currentAether)
			{
				_prevAether = currentAether;
				UpdateAetherBarUI(currentAether, _aetherCapacity);
				UpdateAetherMaxUI(_aetherCapacity);
			}
			UpdateGemUI(Main.instance.myPlayerDataManager.playerData.basicData.gem);
			remainTimeGo.gameObject.SetActive(false);
			feverEffectGo.SetActive(Main.instance.hadesMissionController.IsFeverMode());
			// Finishes only after WaitForRefresh has waited one frame and positioned the bars.
			yield return StartCoroutine(WaitForRefresh());
		}

		public void ShowHadesMissionTalking()
		{
			missionTalking.onFinishedMissionTalking = OnFinishMissionTalking;
			missionTalking.StartMissionTalking();
		}

		/// <summary>
		/// Invoked by missionTalking when its dialogue ends. It flags the end of talking, fires the
		/// init-finished callback if one is set, and routes the back button to the end-battle flow.
		/// </summary>
		private void OnFinishMissionTalking()
		{
			isEndTalking = true;
			if (onInitFinishedHandler != null)
			{
				onInitFinishedHandler();
			}
			Main.instance.backButtonAction = OnClickEndBattleButton;
		}

		/// <summary>
		/// Rebuilds _attackDeploybuttons from the troop grid, keeping only buttons whose own
		/// GameObject is active.
		/// </summary>
		public void SortAttackDeploybuttons()
		{
			if (deploybuttonsUiGrid != null)
			{
				_attackDeploybuttons.Clear();
				AttackDeployButton[] componentsInChildren = deploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>();
				foreach (AttackDeployButton attackDeployButton in componentsInChildren)
				{
					if (attackDeployButton.gameObject.activeSelf)
					{
						_attackDeploybuttons.Add(attackDeployButton);
					}
				}
			}
		}

		public OnFinishInitialization onInitFinishedHandler;

		/// <summary>
		/// Waits one frame before reading grid and anchor positions. The hero list is shifted left
		/// by half a cell plus one cell per extra hero, and the troop bar starts 600 units to its
		/// right. For example, with cellWidth 100 and 3 heroes, the hero list sits at -50 + 2 ×
		/// -100 = -250 and the troop bar at 350. The clip range is centred between the troop bar's
		/// left marker and screenRightEnd, and its width is that span plus the clip softness.
		/// </summary>
		private IEnumerator WaitForRefresh()
		{
			yield return null;
			int heroCount = Main.instance.currentBattleController.heroObjectsInHeroTemple.Count;
			if (heroCount > 0)
			{
				float gridSize = 0f - heroGrid.cellWidth;
				heroList.transform.localPosition = new Vector3(gridSize * 0.5f + (float)(heroCount - 1) * gridSize, heroList.transform.localPosition.y, heroList.transform.localPosition.z);
				troopList.transform.localPosition = new Vector3(heroList.transform.localPosition.x + 600f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
				troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
				screenRightEnd = bottomRightAnchor.localPosition.x * 2f - troopList.transform.localPosition.x;
				troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2f, 0f, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0f);
			}
			else
			{
				heroList.gameObject.SetActive(false);
				troopList.transform.localPosition = new Vector3(493.5f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
				troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
				screenRightEnd = bottomRightAnchor.localPosition.x * 2f - troopList.transform.localPosition.x;
				troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2f, 0f, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0f);
			}
			// Leaves every collected panel at alpha 0; they stay invisible until HideHud(false) is
			// called.
			HideHud();
		}

		/// <summary>
		/// Stores the capacities the bar fill ratios divide by, resets the progress display and the
		/// skill buttons, and starts the fever countdown only when fever mode is already active.
		/// </summary>
		public void InitUI(int goldCapacity, int nectarCapacity, int aetherCapacity)
		{
			_goldCapacity = goldCapacity;
			_nectarCapacity = nectarCapacity;
			_aetherCapacity = aetherCapacity;
			prevDestroyedRate = 0;
			speedUpButton.SetActive(true);
			overallDamageGo.SetActive(true);
			destroyedRateLabel.text = string.Format("{0}%", 0);
			destroyedRateBar.sliderValue = 0f;
			InitSkillButton();
			InitSkillEffect();
			bool isFeverMode = Main.instance.hadesMissionController.IsFeverMode();
			feverEffectGo.SetActive(isFeverMode);
			if (isFeverMode)
			{
				StartCoroutine(UpdateFeverMode());
			}
		}

		/// <summary>
		/// Once a second, until the coroutine is stopped, this shows the time left on the
		/// battle-fever coupon. It also prunes expired coupons and shows the coupon icon only while
		/// fever mode still holds.
		/// </summary>
		private IEnumerator UpdateFeverMode()
		{
			BoostingData boostingData = Main.instance.myPlayerDataManager.playerData.boostingData;
			while (true)
			{
				long currentTimeStamp = AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				long timeLeft = boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.BATTLE_FEVER) - currentTimeStamp;
				feverTimeLeftLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(timeLeft, false);
				boostingData.RemoveExpiredBoostingCoupon();
				bool isFeverNow = Main.instance.hadesMissionController.IsFeverMode();
				feverCouponGo.SetActive(isFeverNow);
				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// Removes the countdown and zeroes the saved time, so a later StartBattleTime begins from
		/// the full mission time. Game speed is also reset.
		/// </summary>
		public void GameoverUI()
		{
			TimerManager.instance.RemoveTimerItem(attackEndTimerKey);
			currentRemainingTime = 0L;
			SpeedUpButton component = speedUpButton.GetComponent<SpeedUpButton>();
			if (component != null)
			{
				component.ResetSpeed();
			}
		}

		/// <summary>
		/// Elapsed time in the countdown's units: the configured length minus what is left. For
		/// example, a length of 180000 with 30000 remaining gives 150000.
		/// </summary>
		public long GetTotalPlayTime()
		{
			long hadesMissionTime = ConfigDataTable.instance.hadesMissionTime;
			return hadesMissionTime - currentRemainingTime;
		}

		/// <summary>
		/// Until the townhall is destroyed, this shows the enemy's destroyed rate. Afterwards it
		/// swaps to the Hades HP bar. Both values are percentages, scaled by 0.01 and clamped for
		/// the slider, so 37 gives 0.37 and 120 gives 1.
		/// </summary>
		private void UpdateProgressUI()
		{
			if (!Main.instance.hadesMissionController.isDestroyHadesTownhall)
			{
				int destroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
				if (prevDestroyedRate != destroyedRate)
				{
					prevDestroyedRate = destroyedRate;
					destroyedRateLabel.text = string.Format("{0}%", destroyedRate);
					destroyedRateBar.sliderValue = Mathf.Clamp((float)destroyedRate * 0.01f, 0f, 1f);
				}
			}
			else
			{
				if (bgDestroyedRateProgressGo.activeSelf)
				{
					bgDestroyedRateProgressGo.SetActive(false);
				}
				if (!hadesHpProgressGo.activeSelf)
				{
					hadesHpProgressGo.SetActive(true);
				}
				int hadesHpRate = Main.instance.hadesMissionController.hadesHpRate;
				if (prevHadesHp != hadesHpRate)
				{
					prevHadesHp = hadesHpRate;
					hadesHpRateLabel.text = string.Format("{0}%", prevHadesHp);
					hadesHpRateBar.sliderValue = Mathf.Clamp((float)prevHadesHp * 0.01f, 0f, 1f);
				}
			}
		}

		/// <summary>
		/// Redraws resources only while the battle controller is in the BATTLE state. Each resource
		/// is redrawn only when its total differs from the last drawn one.
		/// </summary>
		private void UpdateResourcesUI()
		{
			if (Main.instance.currentBattleController.state == RenriVo.Controller.MainController.BattleController.StateType.BATTLE)
			{
				int totalGold = Main.instance.hadesMissionController.totalGold;
				if (_prevGold != totalGold)
				{
					_prevGold = totalGold;
					UpdateGoldBarUI(_prevGold, _goldCapacity);
				}
				int totalNectar = Main.instance.hadesMissionController.totalNectar;
				if (_prevNectar != totalNectar)
				{
					_prevNectar = totalNectar;
					UpdateNectarBarUI(_prevNectar, _nectarCapacity);
				}
				int totalAether = Main.instance.hadesMissionController.totalAether;
				if (_prevAether != totalAether)
				{
					_prevAether = totalAether;
					UpdateAetherBarUI(_prevAether, _aetherCapacity);
				}
				int gem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
				if (_prevGem != gem)
				{
					_prevGem = gem;
					UpdateGemUI(_prevGem);
				}
			}
		}

		/// <summary>
		/// Reuses the pre-placed hero button in slot heroNum rather than instantiating one, and
		/// returns null when its Init reports failure.
		/// </summary>
		public AttackDeployButton CreateHeroDeployButton(int heroNum, bool isPresetTroop, HeroObject heroObject)
		{
			if (!heroDeployButtons[heroNum].Init(heroObject))
			{
				return null;
			}
			return heroDeployButtons[heroNum];
		}

		/// <summary>
		/// Instantiates a troop deploy button under the troop grid at 80% scale and zero local
		/// offset; the grid positions it when it next repositions.
		/// </summary>
		public AttackDeployButton CreateDeployButton(TroopType deployTroopType, int troopCount, int level, bool isPresetTroop)
		{
			GameObject gameObject = Object.Instantiate(battleDeployButtonPrefab);
			AttackDeployButton component = gameObject.GetComponent<AttackDeployButton>();
			component.transform.parent = deploybuttonsUiGrid.transform;
			component.transform.localPosition = Vector3.zero;
			component.transform.localScale = Vector3.one * 0.8f;
			component.Init(troopCount, level, isPresetTroop, deployTroopType);
			return component;
		}

		public void RemoveButtons()
		{
			RenriVoUtility.DeleteChildObject(deploybuttonsUiGrid.gameObject, true);
		}

		/// <summary>
		/// Asks the grid to reposition. It then makes the first active troop button the current
		/// deploy selection, both in the mission controller and as the pressed button.
		/// </summary>
		public void ArrangeDeployButtons(int troopDeployButtonCount)
		{
			deploybuttonsUiGrid.repositionNow = true;
			for (int i = 0; i < deploybuttonsUiGrid.transform.childCount; i++)
			{
				if (deploybuttonsUiGrid.transform.GetChild(i).gameObject.activeSelf)
				{
					Main.instance.hadesMissionController.SetDeployTroopType(deploybuttonsUiGrid.transform.GetChild(i).GetComponent<AttackDeployButton>().deployTroopType);
					deploybuttonsUiGrid.transform.GetChild(i).GetComponent<AttackDeployButton>().isPressed = true;
					break;
				}
			}
		}

		/// <summary>
		/// Hides every hero's skill button and its selection ring; ShowSkillButton brings them back
		/// per hero.
		/// </summary>
		public void InitSkillButton()
		{
			for (int i = 0; i < Main.instance.currentBattleController.heroObjectsInHeroTemple.Count; i++)
			{
				heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
				heroSkillButtons[i].gameObject.SetActive(false);
			}
		}

		public void InitSkillEffect()
		{
			for (int i = 0; i < Main.instance.currentBattleController.heroObjectsInHeroTemple.Count; i++)
			{
				heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Resets the other heroes' skill sprites to normal, makes the chosen hero the deployed
		/// hero, and hides every hero's skill info. If that hero's skill is still cooling down, it
		/// stops there. Otherwise it enters skill-input mode, shows the skill info and fills the
		/// skill info panel.
		/// </summary>
		private void OnClickActiveSkill(int heroIndex)
		{
			for (int i = 0; i < Main.instance.currentBattleController.heroObjectsInHeroTemple.Count; i++)
			{
				if (i != heroIndex)
				{
					heroSkillButtons[i].target.spriteName = "HudIcon_Medium_Base_normal";
					heroSkillButtons[i].normalSprite = (heroSkillButtons[i].hoverSprite = (heroSkillButtons[i].pressedSprite = "HudIcon_Medium_Base_normal"));
				}
			}
			HeroObject heroObject = Main.instance.currentBattleController.heroObjectsInHeroTemple[heroIndex];
			Main.instance.currentBattleController.myDeployedHero = heroObject;
			Main.instance.currentBattleController.SetHeroSelectEffect(heroObject, true);
			for (int j = 0; j < Main.instance.currentBattleController.heroObjectsInHeroTemple.Count; j++)
			{
				if (Main.instance.currentBattleController.heroObjectsInHeroTemple[j].compHeroObject != null)
				{
					Main.instance.currentBattleController.heroObjectsInHeroTemple[j].compHeroObject.HideSkillInfo();
				}
			}
			if (!isEnableHeroSkill(heroObject.id))
			{
				return;
			}
			Main.instance.currentBattleController.myDeployedHero.compHeroObject.ShowSkillInfo();
			_pressedSkillButton = heroSkillButtons[heroIndex];
			IsPressActiveSkill(true, heroIndex);
			if (heroObject.currentHeroActiveSkillTable != null)
			{
				heroObject.UpdateSkillInfo();
				SkillCommonTable currentHeroActiveSkillTable = heroObject.currentHeroActiveSkillTable;
				string texturePath = currentHeroActiveSkillTable.texturePath;
				skillInfoTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(texturePath);
				skillNameLabel.text = string.Format("{0} (Lv{1})", currentHeroActiveSkillTable.name, currentHeroActiveSkillTable.level);
				skillDescLabel.text = string.Format("{0}", currentHeroActiveSkillTable.shortDesc);
				// Deactivating before activating makes the panel run its enable logic again even
				// when it was already shown.
				skillInfoGo.SetActive(false);
				skillInfoGo.SetActive(true);
			}
		}

		/// <summary>
		/// Skill button callbacks for hero slots 0, 1 and 2.
		/// </summary>
		[SkipRename]
		private void OnClickFirstHeroSkill()
		{
			OnClickActiveSkill(0);
		}

		[SkipRename]
		private void OnClickSecondHeroSkill()
		{
			OnClickActiveSkill(1);
		}

		[SkipRename]
		private void OnClickThirdHeroSkill()
		{
			OnClickActiveSkill(2);
		}

		/// <summary>
		/// Shows the battle-fever coupon notice as a tooltip; an empty or null notice shows
		/// nothing.
		/// </summary>
		[SkipRename]
		private void OnClickFeverCouponButton()
		{
			string useNotice = Main.instance.myPlayerDataManager.playerData.boostingData.GetUseNotice(BoostingCouponType.BATTLE_FEVER);
			if (!string.IsNullOrEmpty(useNotice))
			{
				Tooltip.ShowTooltip(useNotice, Tooltip.TooltipPivot.TOP_LEFT);
			}
		}

		/// <summary>
		/// With no button given, this finds the button bound to the mission's deployed hero; if
		/// several match, the last one wins. Nothing happens when no button is found.
		/// </summary>
		public void ChangeHeroThumb(AttackDeployButton attackDeployButton, bool isGray = true)
		{
			if (attackDeployButton == null)
			{
				for (int i = 0; i < Main.instance.hadesMissionController.heroObjectsInHeroTemple.Count; i++)
				{
					if (Main.instance.hadesMissionController.myDeployedHero.id == heroDeployButtons[i].currentHeroObject.id)
					{
						attackDeployButton = heroDeployButtons[i];
					}
				}
			}
			if (!(attackDeployButton == null))
			{
				attackDeployButton.ChangeHeroFaceThumb(isGray);
			}
		}

		/// <summary>
		/// Places the hero's skill button 126 units above its deploy button, at z -0.5. Showing
		/// only takes effect for a living hero, and hiding always works. Either way the pressed
		/// state is cleared, and only the first matching hero is handled.
		/// </summary>
		public void ShowSkillButton(string heroId, bool isShow)
		{
			for (int i = 0; i < Main.instance.currentBattleController.heroObjectsInHeroTemple.Count; i++)
			{
				HeroObject currentHeroObject = heroDeployButtons[i].currentHeroObject;
				if (currentHeroObject.id == heroId)
				{
					heroSkillButtons[i].transform.localPosition = new Vector3(heroDeployButtons[i].transform.localPosition.x, heroDeployButtons[i].transform.localPosition.y + 126f, -0.5f);
					if (isShow)
					{
						if (currentHeroObject.isAlive)
						{
							heroSkillButtons[i].gameObject.SetActive(true);
						}
					}
					else
					{
						heroSkillButtons[i].gameObject.SetActive(false);
					}
					isPressedSkillButton = false;
					break;
				}
			}
		}

		/// <summary>
		/// Finds the hero's slot by id, falling back to slot 0 when the id is not in the list. It
		/// then sets that slot's icon to the current active skill's icon at pixel-perfect size.
		/// </summary>
		public void ChangeActiveSkillButton(HeroObject heroObject)
		{
			int slotIndex = 0;
			List<HeroObject> heroObjectsInHeroTemple = Main.instance.currentBattleController.heroObjectsInHeroTemple;
			for (int i = 0; i < heroObjectsInHeroTemple.Count; i++)
			{
				if (heroObject.id == heroObjectsInHeroTemple[i].id)
				{
					slotIndex = i;
					break;
				}
			}
			if (skillIconSprite[slotIndex] != null)
			{
				skillIconSprite[slotIndex].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
				skillIconSprite[slotIndex].transform.localPosition = new Vector3(0f, 0f, -1f);
				skillIconSprite[slotIndex].MakePixelPerfect();
			}
		}

		/// <summary>
		/// Also sends a NONE deploy click to the mission controller. The deployed hero's
		/// skill-input mode follows the pressed state.
		/// </summary>
		public void IsPressActiveSkill(bool pressed, int heroIndex)
		{
			isPressedSkillButton = pressed;
			Main.instance.hadesMissionController.OnDeployButtonClick(TroopType.NONE, false);
			if (isPressedSkillButton)
			{
				Main.instance.currentBattleController.myDeployedHero.isHeroSkillInputMode = true;
			}
			else
			{
				Main.instance.currentBattleController.myDeployedHero.isHeroSkillInputMode = false;
			}
		}

		/// <summary>
		/// Toggles the dead marker on every slot whose hero id matches.
		/// </summary>
		public void ActiveHeroDeadImage(string heroId, bool isActive = true)
		{
			for (int i = 0; i < Main.instance.currentBattleController.heroObjectsInHeroTemple.Count; i++)
			{
				if (heroId == Main.instance.currentBattleController.heroObjectsInHeroTemple[i].id)
				{
					heroDeadImages[i].SetActive(isActive);
				}
			}
		}

		/// <summary>
		/// A hero's skill is usable exactly when no cooldown timer exists under its key.
		/// </summary>
		public bool isEnableHeroSkill(string heroId)
		{
			if (TimerManager.instance.IsTimerExist(GetSkillTimerKey(heroId)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces any running cooldown for the hero. Seconds become milliseconds, so 12.5 gives
		/// 12500. When the timer ends, EndHeroSkillCoolTime receives the hero id.
		/// </summary>
		public void RegisterHeroSkillCoolTime(string heroId, float skillCoolTime)
		{
			string skillTimerKey = GetSkillTimerKey(heroId);
			if (TimerManager.instance.IsTimerExist(skillTimerKey))
			{
				TimerManager.instance.RemoveTimerItem(skillTimerKey);
			}
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, skillTimerKey, EndHeroSkillCoolTime, heroId, (long)(skillCoolTime * 1000f));
			StartSkillCoolTime(heroId);
		}

		public void RemoveheroSkillCoolTime(string heroId)
		{
			string skillTimerKey = GetSkillTimerKey(heroId);
			if (TimerManager.instance.IsTimerExist(skillTimerKey))
			{
				TimerManager.instance.RemoveTimerItem(skillTimerKey);
			}
		}

		/// <summary>
		/// Shows the cooldown overlay and stops the skill button's Animator, which is the overlay's
		/// parent. UpdateHeroSkillCoolTime re-enables it when the timer runs out. Heroes without a
		/// registered overlay are skipped.
		/// </summary>
		private void StartSkillCoolTime(string heroId)
		{
			if (heroSkillCooltimeImagesDic.ContainsKey(heroId) && TimerManager.instance.IsTimerExist(GetSkillTimerKey(heroId)))
			{
				heroSkillCooltimeImagesDic[heroId].gameObject.SetActive(true);
				heroSkillCooltimeImagesDic[heroId].transform.parent.GetComponent<Animator>().enabled = false;
			}
		}

		private string GetSkillTimerKey(string heroId)
		{
			return "SkillCoolTime_" + heroId;
		}

		/// <summary>
		/// Timer callback: the argument is the hero id given in RegisterHeroSkillCoolTime; the
		/// button reappears only if the hero is alive.
		/// </summary>
		private void EndHeroSkillCoolTime(object arg)
		{
			string heroId = arg as string;
			ShowSkillButton(heroId, true);
		}

		/// <summary>
		/// Resets a revived hero's slot: skill button hidden, dead marker off, portrait no longer
		/// gray, revival button hidden.
		/// </summary>
		public void ReviveHero(AttackDeployButton deployButton)
		{
			ShowSkillButton(deployButton.currentHeroObject.id, false);
			ActiveHeroDeadImage(deployButton.currentHeroObject.id, false);
			ChangeHeroThumb(deployButton, false);
			deployButton.HideHeroRevivalButton();
		}

		/// <summary>
		/// Searches all hero buttons, skipping ones with no bound hero, and returns null when no id
		/// matches.
		/// </summary>
		public AttackDeployButton GetAttackDeployButton(string heroId)
		{
			for (int i = 0; i < heroDeployButtons.Count; i++)
			{
				if (heroDeployButtons[i].currentHeroObject != null && heroDeployButtons[i].currentHeroObject.id == heroId)
				{
					return heroDeployButtons[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Outside an active battle, this retreats straight away. During battle it queues a confirm
		/// popup: Confirm calls RequestEndBattle, while Cancel and Close call DequeuePopup.
		/// </summary>
		[SkipRename]
		public void OnClickEndBattleButton()
		{
			if (!Main.instance.currentBattleController.IsDuringBattle())
			{
				RequestEndBattle(null);
				return;
			}
			TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title);
			initArguments.resourceType = BasePopup.ResourceType.NONE;
			initArguments.firstButtonArg = null;
			initArguments.firstButtonClickHandler = RequestEndBattle;
			initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			initArguments.secondButtonArg = null;
			initArguments.secondButtonClickHandler = DequeuePopup;
			initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			initArguments.closeButtonArg = null;
			initArguments.closeButtonClilckHandler = DequeuePopup;
			initArguments.dontApplyTargetFrame = true;
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc);
			PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Closes the top popup before telling the mission controller to retreat.
		/// </summary>
		private void RequestEndBattle(object args)
		{
			PopupManager.instance.Dequeue();
			Main.instance.hadesMissionController.Retreat();
		}

		/// <summary>
		/// Closes the popup and makes the end-battle button visible again.
		/// </summary>
		private void DequeuePopup(object arg)
		{
			PopupManager.instance.Dequeue();
			if (endBattleButtonGo != null)
			{
				endBattleButtonGo.SetActive(true);
			}
		}

		/// <summary>
		/// Hide the cooldown-ready effect for hero slots 0, 1 and 2 respectively.
		/// </summary>
		[SkipRename]
		private void DisableFirstHeroCooltimeEffect()
		{
			cooltimeEffects[0].SetActive(false);
		}

		[SkipRename]
		private void DisableSecondHeroCooltimeEffect()
		{
			cooltimeEffects[1].SetActive(false);
		}

		[SkipRename]
		private void DisableThirdHeroCooltimeEffect()
		{
			cooltimeEffects[2].SetActive(false);
		}

		public virtual void UpdateGoldUI(int totalGold)
		{
			goldTween.TweenTo(totalGold);
		}

		public virtual void UpdateGoldMaxUI(int totalGoldCapacity)
		{
			goldMax.text = "Max : " + totalGoldCapacity.ToString("#,0");
		}

		/// <summary>
		/// Skips drawing when capacity is zero or less, which avoids dividing by zero. Otherwise
		/// the bar fills to total over capacity, so 2500 of 10000 gives 0.25.
		/// </summary>
		public virtual void UpdateGoldBarUI(int totalGold, int totalGoldCapacity)
		{
			if (!((float)totalGoldCapacity <= 0f))
			{
				UpdateGoldUI(totalGold);
				goldBar.sliderValue = (float)totalGold / (float)totalGoldCapacity;
			}
		}

		public virtual void UpdateNectarUI(int totalNectar)
		{
			nectarTween.TweenTo(totalNectar);
		}

		public virtual void UpdateNectarMaxUI(int totalNectarCapacity)
		{
			nectarMax.text = "Max : " + totalNectarCapacity.ToString("#,0");
		}

		public virtual void UpdateNectarBarUI(int totalNectar, int totalNectarCapacity)
		{
			if (!((float)totalNectarCapacity <= 0f))
			{
				UpdateNectarUI(totalNectar);
				nectarBar.sliderValue = (float)totalNectar / (float)totalNectarCapacity;
			}
		}

		/// <summary>
		/// The aether and gem updaters tolerate unassigned widgets, unlike the gold and nectar
		/// ones.
		/// </summary>
		public virtual void UpdateAetherUI(int totalAether)
		{
			if (aetherTween != null)
			{
				aetherTween.TweenTo(totalAether);
			}
		}

		public virtual void UpdateAetherMaxUI(int totalAetherCapacity)
		{
			if (aetherMax != null)
			{
				aetherMax.text = "Max : " + totalAetherCapacity.ToString("#,0");
			}
		}

		public virtual void UpdateAetherBarUI(int totalAether, int totalAetherCapacity)
		{
			if (!((float)totalAetherCapacity <= 0f))
			{
				UpdateAetherUI(totalAether);
				if (aetherBar != null)
				{
					aetherBar.sliderValue = (float)totalAether / (float)totalAetherCapacity;
				}
			}
		}

		public virtual void UpdateGemUI(int totalGem)
		{
			if (gemTween != null)
			{
				gemTween.TweenTo(totalGem);
			}
		}

		/// <summary>
		/// A troop with an aether training cost counts as an aether troop, and any other as a
		/// nectar troop. Its revive cost is added to the pending total for its resource. Once the
		/// pending total exceeds what the mission holds, that resource switches to gem payment. For
		/// example, 300 aether held, then costs of 200 and 150, gives 350 &gt; 300, so it switches.
		/// </summary>
		public void UpdateReviveTroopLabel(TroopObject troopObject)
		{
			if (troopObject.troopProductTable.trainAether > 0)
			{
				_reviveTroopAether += troopObject.troopProductTable.hadesMissionReviveCost;
				if (_reviveTroopAether > Main.instance.hadesMissionController.totalAether)
				{
					ChangeAetherToGem();
				}
			}
			else
			{
				_reviveTroopNectar += troopObject.troopProductTable.hadesMissionReviveCost;
				if (_reviveTroopNectar > Main.instance.hadesMissionController.totalNectar)
				{
					ChangeNectarToGem();
				}
			}
			RefreshReviveTroopLabel();
		}

		/// <summary>
		/// In gem mode, each label shows the flat gem price, or 0 when nothing is pending.
		/// Otherwise it shows the pending resource cost. The dead troop counters are refreshed from
		/// the mission controller.
		/// </summary>
		private void RefreshReviveTroopLabel()
		{
			if (Main.instance.hadesMissionController.isUseNectarToGem)
			{
				if (_reviveTroopNectar == 0)
				{
					reviveTroopNectarCountLabel.text = "0";
				}
				else
				{
					reviveTroopNectarCountLabel.text = _nectarTroopReviveGemCost.ToString();
				}
			}
			else
			{
				reviveTroopNectarCountLabel.text = _reviveTroopNectar.ToString("#,0");
			}
			if (Main.instance.hadesMissionController.isUseAetherToGem)
			{
				if (_reviveTroopAether == 0)
				{
					reviveTroopAetherCountLabel.text = "0";
				}
				else
				{
					reviveTroopAetherCountLabel.text = _aetherTroopReviveGemCost.ToString();
				}
			}
			else
			{
				reviveTroopAetherCountLabel.text = _reviveTroopAether.ToString("#,0");
			}
			deadNectarTroopCount.text = Main.instance.hadesMissionController.deadNectarTroopCount.ToString();
			deadAetherTroopCount.text = Main.instance.hadesMissionController.deadAetherTroopCount.ToString();
		}

		/// <summary>
		/// Takes effect only the first time. It sets the controller's flag, swaps the icon to gems,
		/// and starts a 5000 ms timer without a callback on the revive key. While that timer
		/// exists, the revive button refuses clicks.
		/// </summary>
		private void ChangeNectarToGem()
		{
			if (!Main.instance.hadesMissionController.isUseNectarToGem)
			{
				Main.instance.hadesMissionController.isUseNectarToGem = true;
				reviveTroopNectarToGemSprite.spriteName = "CommonIcon_Resource_Gem";
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetReviveNectarTroopCoolTimerkey(), null, null, 5000L);
			}
		}

		private void ChangeAetherToGem()
		{
			if (!Main.instance.hadesMissionController.isUseAetherToGem)
			{
				Main.instance.hadesMissionController.isUseAetherToGem = true;
				reviveTroopAetherToGemSprite.spriteName = "CommonIcon_Resource_Gem";
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetReviveAetherTroopCoolTimerkey(), null, null, 5000L);
			}
		}

		/// <summary>
		/// Checks run in order. Nothing pending shows "troops alive". A running timer on the revive
		/// key shows "disabled". Then it pays the flat gem price in gem mode, or spends the pending
		/// nectar. Each failure shows its own system message.
		/// </summary>
		[SkipRename]
		public void OnClickReviveTroopNectarButton()
		{
			if (_reviveTroopNectar == 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_TroopAlive), 5f);
				return;
			}
			if (TimerManager.instance.IsTimerExist(GetReviveNectarTroopCoolTimerkey()))
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ReviveButtonDisabled), 5f);
				return;
			}
			if (Main.instance.hadesMissionController.isUseNectarToGem)
			{
				if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= _nectarTroopReviveGemCost)
				{
					Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_nectarTroopReviveGemCost);
					reviveNectarTroopByGemCount++;
					ReviveTroopNectar();
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGem), 5f);
				}
			}
			else if (Main.instance.hadesMissionController.SpendNectar(_reviveTroopNectar))
			{
				ReviveTroopNectar();
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ResourceLack), 5f);
			}
		}

		/// <summary>
		/// Cooldown-end callback: clears the nectar revive fill.
		/// </summary>
		private void OnCompleteReviveNectarTroop(object arg)
		{
			reviveTroopSprite[0].fillAmount = 0f;
		}

		[SkipRename]
		public void OnClickReviveTroopAetherButton()
		{
			if (_reviveTroopAether == 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_TroopAlive), 5f);
				return;
			}
			if (TimerManager.instance.IsTimerExist(GetReviveAetherTroopCoolTimerkey()))
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ReviveButtonDisabled), 5f);
				return;
			}
			if (Main.instance.hadesMissionController.isUseAetherToGem)
			{
				if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= _aetherTroopReviveGemCost)
				{
					Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_aetherTroopReviveGemCost);
					reviveAetherTroopByGemCount++;
					ReviveTroopAether();
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGem), 5f);
				}
			}
			else if (Main.instance.hadesMissionController.SpendAether(_reviveTroopAether))
			{
				ReviveTroopAether();
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ResourceLack), 5f);
			}
		}

		/// <summary>
		/// Zeroes the pending cost before refreshing, so the label drops to 0. It then starts the
		/// configured revive cooldown, converted from seconds to milliseconds.
		/// </summary>
		private void ReviveTroopAether()
		{
			_reviveTroopAether = 0;
			Main.instance.hadesMissionController.ReviveTroopAetherAll();
			RefreshReviveTroopLabel();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetReviveAetherTroopCoolTimerkey(), OnCompleteReviveAetherTroop, null, ConfigDataTable.instance.hadesMissionTroopReviveCoolTime * 1000);
		}

		private void ReviveTroopNectar()
		{
			_reviveTroopNectar = 0;
			Main.instance.hadesMissionController.ReviveTroopNetarAll();
			RefreshReviveTroopLabel();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetReviveNectarTroopCoolTimerkey(), OnCompleteReviveNectarTroop, null, ConfigDataTable.instance.hadesMissionTroopReviveCoolTime * 1000);
		}

		private void OnCompleteReviveAetherTroop(object arg)
		{
			reviveTroopSprite[1].fillAmount = 0f;
		}

		/// <summary>
		/// Clears pending costs and gem revive counts, then redraws the labels; the gem-mode flags
		/// on the controller are left as they are.
		/// </summary>
		public void ResetReviveTroopButtons()
		{
			_reviveTroopAether = 0;
			_reviveTroopNectar = 0;
			reviveAetherTroopByGemCount = 0;
			reviveNectarTroopByGemCount = 0;
			RefreshReviveTroopLabel();
		}

		/// <summary>
		/// Does nothing when the index is unchanged. Otherwise it fades the current face out over
		/// time, hides it, then fades the new face in from zero alpha. It then fires the "scale"
		/// trigger, applies it with an immediate Animator.Update, and after 3 s returns to "idle".
		/// With time = 1, the swap takes about 2 s before the 3 s pulse.
		/// </summary>
		public IEnumerator UpdateHadesFace(int index, float time = 1f)
		{
			_currentHadesFaceIndex = index;
			if (_prevHadesFaceIndex != _currentHadesFaceIndex)
			{
				TweenAlpha.Begin(hadesFaceTexture[_prevHadesFaceIndex].gameObject, time, 0f);
				yield return new WaitForSeconds(time);
				hadesFaceTexture[_prevHadesFaceIndex].gameObject.SetActive(false);
				_prevHadesFaceIndex = _currentHadesFaceIndex;
				hadesFaceTexture[_prevHadesFaceIndex].alpha = 0f;
				hadesFaceTexture[_prevHadesFaceIndex].gameObject.SetActive(true);
				TweenAlpha.Begin(hadesFaceTexture[_prevHadesFaceIndex].gameObject, time, 1f);
				yield return new WaitForSeconds(time);
				Animator animator = hadesFaceGo.GetComponent<Animator>();
				if (animator != null)
				{
					animator.SetTrigger("scale");
					animator.Update(Time.deltaTime);
				}
				yield return new WaitForSeconds(3f);
				if (animator != null)
				{
					animator.SetTrigger("idle");
				}
			}
		}

		public void SetRemainedTime(string text)
		{
			remainTimeLabel.text = text;
		}

		/// <summary>
		/// Handles only slots whose overlay is active; the &amp;&amp; skips the hero lookup for the
		/// others. The fill is remaining time over the full cooldown in milliseconds, so 4000 of
		/// 10000 gives 0.4. When no time remains, it hides the overlay and label, re-enables the
		/// button Animator and shows the ready effect.
		/// </summary>
		private void UpdateHeroSkillCoolTime()
		{
			for (int i = 0; i < skillCooltimeImage.Length; i++)
			{
				if (skillCooltimeImage[i].gameObject.activeSelf && Main.instance.currentBattleController.heroObjectsInHeroTemple[i].isAlive)
				{
					long skillCoolTime = (long)Main.instance.currentBattleController.heroObjectsInHeroTemple[i].currentHeroActiveSkillTable.coolTime * 1000;
					long remainingTime = TimerManager.instance.GetRemainingTime(GetSkillTimerKey(Main.instance.currentBattleController.heroObjectsInHeroTemple[i].id));
					if (remainingTime > 0)
					{
						skillCooltimeImage[i].fillAmount = (float)remainingTime / (float)skillCoolTime;
						skillCooltimeLabels[i].gameObject.SetActive(true);
						skillCooltimeLabels[i].text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false);
						continue;
					}
					skillCooltimeImage[i].gameObject.SetActive(false);
					heroSkillButtons[i].GetComponent<Animator>().enabled = true;
					cooltimeEffects[i].SetActive(true);
					skillCooltimeLabels[i].gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Fills each revive icon with remaining time over the configured revive cooldown in
		/// milliseconds. For example, 15000 remaining of 30000 gives 0.5. The 5000 ms gem-switch
		/// timer shares these keys, so its fill is also measured against the full revive cooldown.
		/// </summary>
		private void UpdateReviveTroopCoolTime()
		{
			if (TimerManager.instance.IsTimerExist(GetReviveNectarTroopCoolTimerkey()))
			{
				long nectarCoolTime = 0L;
				long nectarRemainingTime = 0L;
				nectarCoolTime = ConfigDataTable.instance.hadesMissionTroopReviveCoolTime * 1000;
				nectarRemainingTime = TimerManager.instance.GetRemainingTime(GetReviveNectarTroopCoolTimerkey());
				if (nectarRemainingTime > 0)
				{
					reviveTroopSprite[0].fillAmount = (float)nectarRemainingTime / (float)nectarCoolTime;
				}
			}
			if (!TimerManager.instance.IsTimerExist(GetReviveAetherTroopCoolTimerkey()))
			{
				return;
			}
			long aetherCoolTime = 0L;
			long aetherRemainingTime = 0L;
			aetherCoolTime = ConfigDataTable.instance.hadesMissionTroopReviveCoolTime * 1000;
			aetherRemainingTime = TimerManager.instance.GetRemainingTime(GetReviveAetherTroopCoolTimerkey());
			if (aetherRemainingTime > 0)
			{
				reviveTroopSprite[1].fillAmount = (float)aetherRemainingTime / (float)aetherCoolTime;
			}
		}

		/// <summary>
		/// Fixed keys shared by the gem-switch lockout timer and the revive cooldown timer for each
		/// resource.
		/// </summary>
		private string GetReviveNectarTroopCoolTimerkey()
		{
			return "reviveNectarTroop";
		}

		private string GetReviveAetherTroopCoolTimerkey()
		{
			return "reviveAetherTroop";
		}
	}
}
