/*
 * Runs one guild war attack, from loading the scene through scouting, battle and result, to
 * leaving. Activate starts the ActivateInterval coroutine, which builds both players' data from
 * server dictionaries, creates the enemy base, heroes, troops, shot pools and the HUD, and reports
 * loading progress along the way. NormalUI opens the scouting phase; EnterAttackMode then switches
 * to battle, where Deploy and DeployHero only work after _startAttack is set. CheckGameOver is the
 * death callback for buildings, troops and heroes, and it calls EndBattle on a win or when the
 * attacker has nothing left. EndBattle runs only once: it shows the result, sends the outcome to
 * the server and reports air-unit ratios, and Exit or Close then reloads player data and hands
 * control to another controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player;
using Player.Hero;
using Player.Bg;
using Player.Troop;
using Player.Product;
using Player.Guild;
using LocalizationSystem;
using System.Linq;

public class GuildAttackController : BattleController {

	/// <summary>
	/// Server reply to the attack-end request. ResponseAttackResult applies deployedHeroExpList,
	/// finalGold and finalNectar. destruction_rate and score are only kept, through attackResult.
	/// </summary>
	public class GuildAttackResultServerParam {
		/// <summary>
		/// Keys are hero IDs and values are the heroes' exp totals. A local hero's exp is only ever
		/// raised to this value, never lowered.
		/// </summary>
		public Dictionary<string, int> deployedHeroExpList { get; set; }
		public int destruction_rate { get; set; }
		public int score { get; set; }
		public int finalGold { get; set; }
		public int finalNectar { get; set; }

	}


	/// <summary>
	/// ResponseAttackResult treats errorCode 0 as success and any other value as failure.
	/// </summary>
	public delegate void AttackResultDelegate(int errorCode, GuildAttackResultServerParam param);

	#region public & protected

	//
	// public & protected
	//
	private float lastPauseTime = 0f;

	/// <summary>
	/// Reset to false by Init and Deactivate. OnDeployButtonClick reads it to decide whether a hero
	/// button arms HERO deployment.
	/// </summary>
	public bool isHeroDeployed { get; private set; }

	/// <summary>
	/// Null until a successful ResponseAttackResult stores the server reply. Init clears it again
	/// for the next battle.
	/// </summary>
	public GuildAttackResultServerParam attackResult { get; private set; }
	/// <summary>
	/// Server timestamp taken in ActivateAttackMode when the enemy data is built. Init sets it back
	/// to 0.
	/// </summary>
	public long battleStartTime { get; private set; }

	private List<HeroObject> _presetHeroObjects = new List<HeroObject>();

	/// <summary>
	/// Yields the list's elements one at a time, so callers can read them but cannot add or remove.
	/// Changing _presetHeroObjects during an enumeration makes that enumeration throw.
	/// </summary>
	public IEnumerable<HeroObject> presetHeroObjects {
		get {
			foreach (HeroObject mHeroObject in this._presetHeroObjects) {
				yield return mHeroObject;
			}
		}
	}

	/// <summary>
	/// Tombs added by CreateTomb during the battle. Init clears the list.
	/// </summary>
	public List<BgObject> newTombsCreated = new List<BgObject>();

	/// <summary>
	/// Stays false through scouting. EnterAttackMode sets it, and Deploy and DeployHero refuse
	/// every position until then.
	/// </summary>
	private bool _startAttack = false;
	/// <summary>
	/// When true, EndBattleCoroutine skips its 1.5 s pause. ConfirmEndBattleInPopup sets it, and
	/// Init resets it.
	/// </summary>
	public bool isEndImmediately { get; set; }
	/// <summary>
	/// Set when the scouting countdown expires and the recon-end popup opens.
	/// </summary>
	private bool _isEndRecon = false;
	public bool isEndRecon {
		get { return this._isEndRecon; }
		set { this._isEndRecon = value; }
	}

	/// <summary>
	/// When set, ActivateInterval uses the guild fort scroll bounds and cloud cover instead of
	/// scenery. It also picks the tracking label in EndBattleCoroutine.
	/// </summary>
	Player.Guild.GuildTownType _guildTownType = Player.Guild.GuildTownType.NONE;
	public Player.Guild.GuildTownType guildTownType {
		get { return _guildTownType; }
		set { _guildTownType = value; }
	}
	Player.Guild.ProtectorSlot _protectorSlot = Player.Guild.ProtectorSlot.NONE;
	public Player.Guild.ProtectorSlot guildProtectorSlot {
		get { return this._protectorSlot; }
		set { this._protectorSlot = value; }
	}

	long _guildUid = -1;
	public long guildUid {
		get { return this._guildUid; }
		set { this._guildUid = value; }
	}

	/// <summary>
	/// Town type wins over protector slot, and the result is 0 when both are NONE. For example,
	/// with town NONE and a slot set, pos is (int)slot. GuildWarAttackVisitEnd computes a similar
	/// value but checks the protector slot first.
	/// </summary>
	public int guildWarMapPos {
		get {
			int pos = 0;

			if (this._guildTownType != Player.Guild.GuildTownType.NONE)
				pos = (int)this._guildTownType;
			else if (this._protectorSlot != Player.Guild.ProtectorSlot.NONE)
				pos = (int)this._protectorSlot;

			return pos;
		}
	}

	/// <summary>
	/// Percent (0–100) of housing space taken by non-ground troops, deployed and trained
	/// respectively. -1 means not computed, and the air ratio is reported only when both are 0 or
	/// higher.
	/// </summary>
	private int _deployedAirRate = -1;
	private int _trainedAirRate = -1;

	#endregion

	#region private

	//
	// private
	//
	[GameObjectWeakRef]
	public string heroSelectionPrefabRes = string.Empty;
	
	private GameObject _heroSelectionEffect = null;

	/// <summary>
	/// Deployment selection written by OnDeployButtonClick and SetDeployTroopType. The base class
	/// reads it through GetDeployTroopType and GetDeployProductType.
	/// </summary>
	private TroopType _selectedButtonTroopType = TroopType.NONE;
	private TroopType _toBeDeployTroopType = TroopType.NONE;
	private ProductType _toBeDeployProductType = ProductType.NONE;

	/// <summary>
	/// Normal troop buttons keyed by troop type, preset troop buttons likewise, and hero buttons
	/// indexed in the same order as heroObjectsInHeroTemple.
	/// </summary>
	private Dictionary<TroopType, AttackDeployButton> _deployButtons = new Dictionary<TroopType, AttackDeployButton>();
	private Dictionary<TroopType, AttackDeployButton> _presetDeploybuttons = new Dictionary<TroopType, AttackDeployButton>();
	private List<AttackDeployButton> _heroDeployButton = new List<AttackDeployButton>();

	/// <summary>
	/// Key of the scouting countdown timer. It is separate from the key returned by
	/// GetAttackStartTimerKey, which times the server attack-start request, so the two timers never
	/// replace each other.
	/// </summary>
	const string attackStartTimerKey = "AttackStart";
	const string attackEndTimerKey = "AttackEnd";

	/// <summary>
	/// Assigned only in NormalUI. Calls that use it before then, such as isPressActiveButton or
	/// UseSkill, would dereference null.
	/// </summary>
	private GuildAttackHud _GuildWarUI = null;


	/// <summary>
	/// Set by IsWin once the defender yields a star, or by CheckGameOver when every enemy building
	/// is gone. It decides the result screen and the retreat popup text.
	/// </summary>
	private bool _winBattle = false;
	/// <summary>
	/// isEnemy is set when the defender is not the player's own guild. isLock comes from the
	/// server's is_lock flag. Together they turn on the scouting countdown.
	/// </summary>
	private bool isEnemy = false;
	private bool isLock = false;
	private long currentRemainedReconTime = 0;
	private long oldRemainedTime = 0;
	private long applicationPauseRemainedReconTime = 0;
	#endregion

	#region public
	//
	// public
	//
	public void Retreat() {
		if (this.state == StateType.NORMAL) {
			Main.instance.backButtonAction = null;
			this.EndBattle(null);
		} else if (this.state == StateType.BATTLE) {
			this.EndBattle(null);
		}
	}

	/// <summary>
	/// The object parameter lets this method serve as the timer callback for attackEndTimerKey.
	/// Once _endBattleInvoked is set, every later call returns at once, so the many paths into it
	/// end the battle only once.
	/// </summary>
	public void EndBattle(object args) {
		if (this._endBattleInvoked)
			return;

		// Removes a popup still on screen, such as the retreat confirmation, before the result
		// flow starts.
		if (PopupManager.instance.IsPopupActive())
			PopupManager.instance.Dequeue();

		this._endBattleInvoked = true;
		Main.instance.backButtonAction = null;

		this.StartCoroutine(this.EndBattleCoroutine());
	}

	/// <summary>
	/// The steps run in order: stop the start timer, settle troop state, collect the dead, free the
	/// pools, show the result, save the replay, then report to the server and tracking.
	/// </summary>
	private IEnumerator EndBattleCoroutine() {
		NguiController.instance.ShowProgressDialog();

		this.ChangeAniStateBattleWin();

		// Drops the pending server attack-start request, so it cannot fire after the battle is
		// over.
		if (TimerManager.instance.IsTimerExist(this.GetAttackStartTimerKey()))
			TimerManager.instance.RemoveTimerItem(this.GetAttackStartTimerKey());

		// Restores normal timer speed for the result phase.
		TimerManager.instance.speed = 1;

		// Gives final hits and animations time to play unless the player confirmed ending
		// immediately.
		if (this.isEndImmediately == false)
			yield return new WaitForSeconds(1.5f);

		this.RemovePresetTroops();

		// On a loss, every deployed troop is marked dead, so GetDeadDeployedTroopObjects below
		// includes them.
		if (this._winBattle == false) {
			foreach (TroopObject troopObject in this.myPlayerData.troopData.deployedTroopObjects) {
				troopObject.isAlive = false;
			}
		}

		if (this._winBattle)
			EventManager.instance.battleResult = EventManager.battleResultState.WIN;
		else
			EventManager.instance.battleResult = EventManager.battleResultState.LOSE;

		this.myPlayerData.troopData.RemoveAllSummonedTroops();

		// Donation troops are marked dead whatever the outcome, before the dead list is captured.
		if (this.isDeployedDonationTroops) {
			for (int i = 0; i < this.deployedTroopObjectsInDonation.Count; i++) {
				this.deployedTroopObjectsInDonation[i].isAlive = false;
			}
		}

		// Captured only after the loss and donation marking above, so the list reflects those
		// changes.
		this.deadTroopObjects = this.myPlayerData.troopData.GetDeadDeployedTroopObjects();

		this.DestroyBgShot();
		this.DestroyTroopShot();

		// Works on the manager's playerData, which ActivateInterval set to this.myPlayerData when
		// it was given a player dictionary.
		Main.instance.myPlayerDataManager.playerData.troopData.RestoreHealthyTroops();

		// Switching state and uiMode here ends the battle countdown coroutine, which then removes
		// the end timer.
		this.CreateBattleResultUI(this._winBattle);

		// The replay is stripped and saved before the server request goes out.
		ReplayManager.instance.StripHeroObjects();
		ReplayManager.instance.SaveRecords();

		yield return null;

		// The result is sent to the server only when no mission table is set. Deactivate clears
		// currentMissionTable.
		if (this.currentMissionTable == null)
			this.RequestAttackResult(this.ResponseAttackResult);

		// Statuses other than WAR1 and WAR2 keep the default DAY1 label.
		string day = "DAY1";
		switch (Main.instance.guildDataManager.guildWarStatus) {
		case Player.Guild.GuildWarStatus.WAR1:
			day = "DAY1";
			break;
		case Player.Guild.GuildWarStatus.WAR2:
			day = "DAY2";
			break;
		}

		// Reports the town type name for guild towns and USER for protector slots. Nothing is
		// reported when both are NONE.
		if (this.guildTownType != Player.Guild.GuildTownType.NONE)
			FiveRocksManager.instance.TrackGuildWarAttack(day, this.guildTownType.ToString());
		else if (this.guildProtectorSlot != Player.Guild.ProtectorSlot.NONE)
			FiveRocksManager.instance.TrackGuildWarAttack(day, "USER");

		// Sums the housing space of deployed non-donation troops. For example, 20 space in total
		// with 5 of it air gives 5*100/20 = 25. Integer division truncates, so 1 of 3 gives 33.
		int totalDeployedCapacity = 0;
		int airDeployedCapacity = 0;

		foreach (TroopObject deployedTroop in Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects) {
			if (deployedTroop.isDonationTroop)
				continue;

			totalDeployedCapacity += deployedTroop.troopProductTable.housingSpace;

			if (!deployedTroop.troopProductTable.isGroundTroop)
				airDeployedCapacity += deployedTroop.troopProductTable.housingSpace;
		}
		// When nothing was deployed, the total is 0 and _deployedAirRate stays -1, so the report
		// below is skipped.
		if (totalDeployedCapacity != 0)
			this._deployedAirRate = airDeployedCapacity*100/totalDeployedCapacity;

		if (this._trainedAirRate >= 0 && this._deployedAirRate >= 0)
			FiveRocksManager.instance.TrackGuildWarAirUnitPercent(this._trainedAirRate, this._deployedAirRate);
	}

	/// <summary>
	/// Clears popups, windows and progress bars, then sets the matching end state. WinInterval or
	/// LoseInterval then opens the result window.
	/// </summary>
	private void CreateBattleResultUI(bool isWon) {
		PopupManager.instance.Clear();
		WindowManager.instance.PopWindow(null);
		NguiController.instance.RemoveProgressBarAll();

		if (isWon) {
			this.state = StateType.WIN;
			this.uiMode = UIModeType.WIN_ENTERING;
			this.StartCoroutine(this.WinInterval());
		} else {
			this.state = StateType.LOSE;
			this.uiMode = UIModeType.LOSE_ENTERING;
			this.StartCoroutine(this.LoseInterval());
		}
	}

	/// <summary>
	/// Only the two listed error codes show the guild war error popup. Any other error, and a null
	/// param, leave local data unchanged.
	/// </summary>
	private void ResponseAttackResult(int errorCode, GuildAttackResultServerParam param) {
		if (errorCode != 0) {
			if (errorCode == 23101 || errorCode == 9013)
				this.ShowGuildWarErrorPopup();
			return;
		}

		if (param == null)
			return;

		this.attackResult = param;

		// Server values can only raise a hero's exp. Entries with empty IDs, or IDs with no local
		// hero, are skipped.
		if (param.deployedHeroExpList != null) {
			foreach (KeyValuePair<string, int> kv in param.deployedHeroExpList) {
				string heroId = kv.Key;

				if (string.IsNullOrEmpty(heroId))
					continue;

				int exp = kv.Value;
				HeroObject hero = this.myPlayerData.heroData.GetHeroObjectByHeroID(heroId);

				if (hero != null && hero.exp < exp)
					hero.exp = exp;
			}
		}

		// finalGold is the server's total, not a gain, so only the difference is stored. For
		// example, local 1000 and server 1500 gives StoreGold(500). A server total at or below the
		// local one changes nothing, and the overflow from StoreGold is ignored.
		if (param.finalGold > 0) {
			int totalGold = this.myPlayerData.bgData.totalGold;
			if (param.finalGold > totalGold) {
				int addGold = param.finalGold - totalGold;
				int remainedGold = 0;
				this.myPlayerData.bgData.StoreGold(addGold, out remainedGold);
			}
		}

		// Same rule as gold: only the amount by which the server total exceeds the local total is
		// stored.
		if (param.finalNectar > 0) {
			int totalNectar = this.myPlayerData.bgData.totalNectar;
			if (param.finalNectar > totalNectar) {
				int addNectar = param.finalNectar - totalNectar;
				int remainedNectar = 0;
				this.myPlayerData.bgData.StoreNectar(addNectar, out remainedNectar);
			}
		}
	}

	/// <summary>
	/// Builds a two-button confirmation popup. Its title and text switch between the end-battle and
	/// retreat wording depending on _winBattle.
	/// </summary>
	private void CallBack_EndBattle() {
		TwoButtonPopup.InitArguments popupArgs;
		popupArgs = new TwoButtonPopup.InitArguments();
		popupArgs.titleText = this._winBattle ? LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title) : LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Title);
		popupArgs.descText = this._winBattle ? LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc) : LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Desc);
		popupArgs.resourceType = BasePopup.ResourceType.NONE;
		popupArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
		popupArgs.firstButtonClickHandler = this.ConfirmEndBattleInPopup;
		popupArgs.firstButtonArg = null;
		popupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		popupArgs.secondButtonClickHandler = this.CancelEndBattleInPopup;
		popupArgs.secondButtonArg = null;
		popupArgs.dontApplyTargetFrame = true;
		PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
	}

	/// <summary>
	/// Closes the popup, then ends the battle without the 1.5 s pause.
	/// </summary>
	private void ConfirmEndBattleInPopup(object arg) {
		PopupManager.instance.Dequeue();
		this.isEndImmediately = true;
		this.EndBattle(null);
	}

	private void CancelEndBattleInPopup(object arg) {
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Forwards the callback to the network request. ResponseAttackResult receives the server
	/// reply.
	/// </summary>
	private void RequestAttackResult(AttackResultDelegate callback) {
		NetworkManager.instance.RequestGuildWarAttackEnd(callback);
	}

	/// <summary>
	/// Stops current music and plays Lose only when music is enabled, the ID is valid and it is not
	/// already playing. It then moves uiMode to LOSE and opens the result window.
	/// </summary>
	private IEnumerator LoseInterval() {
		AudioController.StopMusic();

		if (Settings.instance.music && AudioController.IsValidAudioID("Lose") && AudioController.IsPlaying("Lose") == false)
			AudioController.PlayMusic("Lose", Settings.instance.musicVolume);

		this.uiMode = UIModeType.LOSE;
		this.UIResult();
		yield break;
	}

	/// <summary>
	/// Mirrors LoseInterval with the Win track and UIModeType.WIN.
	/// </summary>
	private IEnumerator WinInterval() {
		AudioController.StopMusic();

		if (Settings.instance.music && AudioController.IsPlaying("Win") == false && AudioController.IsValidAudioID("Win"))
			AudioController.PlayMusic("Win", Settings.instance.musicVolume);

		this.uiMode = UIModeType.WIN;
		this.UIResult();
		yield break;
	}

	/// <summary>
	/// The optional argument lets this method be used as a button or timer callback. It moves from
	/// scouting to battle: uiMode leaving NORMAL ends ShowRemainReconTime, which removes the
	/// scouting timer.
	/// </summary>
	public void EnterAttackMode(object args = null) {
		this._startAttack = true;

		if (Settings.instance.music && AudioController.IsPlaying("GuildWar") == false && AudioController.IsValidAudioID("GuildWar"))
			AudioController.PlayMusic("GuildWar", Settings.instance.musicVolume);

		this.uiMode = UIModeType.BATTLE;
		this.state = StateType.BATTLE;

		this._GuildWarUI.InitAttackUI(false);

		// Enemy villagers and builders are evacuated when the attack begins.
		this.myPlayerData.enemyPlayerData.troopData.TransitionVillager(Player.Troop.FSM.TroopTransitionType.EVACUATE);
		this.myPlayerData.enemyPlayerData.troopData.EvacuateBuilders();

		// Removes any existing timer under the same key first, so only one attack-start request is
		// scheduled.
		if (TimerManager.instance.IsTimerExist(this.GetAttackStartTimerKey()))
			TimerManager.instance.RemoveTimerItem(this.GetAttackStartTimerKey());

		// After the configured delay, OnTimerRequestAttackStart sends the attack-start request.
		TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, this.GetAttackStartTimerKey(), this.OnTimerRequestAttackStart, null, ConfigDataTable.instance.attackStartSendTimeSinceEnterAttackMode);

		this.AttackUI();
	}

	/// <summary>
	/// Clears every timer, including scouting and battle end, before tearing down. A non-null
	/// argument reloads all data and returns to the build controller; null reloads only troop data
	/// and returns to the guild war controller.
	/// </summary>
	public void Exit(object argument = null) {
		TimerManager.instance.Clear();
		TimerManager.instance.speed = 1;

		this.uiMode = UIModeType.EXITING;

		this.StartCoroutine(this.ExitInterval(argument));
	}

	/// <summary>
	/// Shows the loading HUD before destroying the scene. Close also enters here, without Exit's
	/// timer clearing.
	/// </summary>
	private IEnumerator ExitInterval(object argument = null) {
		yield return this.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));

		WindowManager.instance.PopAllWindow();

		this.DestroyAll(false);
		this.Deactivate();

		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(10f));

		if (argument != null) {
			NetworkManager.instance.RequestReadAll(this.ResponseReadAll);
		} else {
			List<string> requestingDatas = new List<string>();
			requestingDatas.Add("troopData");
			NetworkManager.instance.RequestPartialRead(this.ResponsePartialReadTroopData, requestingDatas);
		}
	}

	/// <summary>
	/// Serializes the current player data and swaps in the server's troopData entry, then activates
	/// the guild war controller with the result. If the serialized data has no troopData key, the
	/// new troop data is not merged.
	/// </summary>
	private void ResponsePartialReadTroopData(ServerErrorType errorType, Dictionary<string, object> paritialPlayerData) {
		if (errorType != ServerErrorType.NONE) {
			// Only membership errors show the error popup. Other errors just stop here.
			if (errorType == ServerErrorType.GuildWarNonGuildMember || errorType == ServerErrorType.GuildNotInMember)
				this.ShowGuildWarErrorPopup();
			return;
		}

		Dictionary<string, object> playerDataDic = this.myPlayerData.Serialize();

		if (playerDataDic.ContainsKey("troopData")) {
			playerDataDic.Remove("troopData");
			playerDataDic.Add("troopData", paritialPlayerData["troopData"]);
		}

		GuildWarController.ReadyParam readyParam = new GuildWarController.ReadyParam();
		readyParam.playerData = playerDataDic;
		Main.instance.guildWarController.Activate(readyParam);
	}

	/// <summary>
	/// On any error this method returns without further steps. On success it hides the progress
	/// dialog and reactivates the build controller with the full player data.
	/// </summary>
	public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic) {
		if (errorType != ServerErrorType.NONE)
			return;

		NguiController.instance.HideProgressDialog(false);
		Main.instance.buildController.Activate(myPlayerDataDic, true);
	}

	/// <summary>
	/// Clears per-battle state. ActivateInterval calls it after unloading assets, so each battle
	/// starts from these defaults.
	/// </summary>
	public override void Init() {
		base.Init();

		this._startAttack = false;

		this.isHeroDeployed = false;

		this._toBeDeployTroopType = TroopType.NONE;
		this._presetHeroObjects.Clear();

		this.battleStartTime = 0;

		this.newTombsCreated.Clear();

		this.attackResult = null;

		this.deadTroopObjects.Clear();

		this._winBattle = false;

		this.isEndImmediately = false;
		this._isEndRecon = false;

		this.isEnemy = false;
		this.isLock = false;

		this._deployedAirRate = -1;
		this._trainedAirRate = -1;

		this.currentRemainedReconTime = 0;
		this.oldRemainedTime = 0;

		this.applicationPauseRemainedReconTime = 0;
	}

	/// <summary>
	/// Base activation runs first. With a null param nothing else is set up.
	/// </summary>
	public override void Activate( BattleController.BattleParam param ) {

		base.Activate(param);

		if (param == null)
			return;

		this.Activate(param.playerData, param.enemyPlayerData);
	}

	/// <summary>
	/// Makes this the current battle controller. Game input is blocked during loading only after
	/// the tutorial is complete, and ActivateInterval re-enables it under the same condition.
	/// </summary>
	private void Activate (Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic) {
		
		Main.instance.backButtonAction = null;
		Main.instance.currentBattleController = this;

		if (Main.instance.myPlayerDataManager.isTutorialComplete)
			JGUI.instance.isGameInputAllowed = false;

		this.StartCoroutine(this.ActivateInterval(myPlayerDataDic, enemyPlayerDataDic));
	}

	/// <summary>
	/// Loads in stages and reports progress at 20, 30, 50, 60, 70, 80 and 100 percent. The yields
	/// spread the work over frames.
	/// </summary>
	private IEnumerator ActivateInterval (Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic) {
		
		// On low-spec devices, hidden popups and windows are destroyed before unused assets are
		// unloaded, to free memory.
		if (JWWW.instance.myIni.lowSpec) {
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}

		yield return null;
		yield return this.StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

		this.Init();

		Main.instance.gameMode = Main.GameModeType.GUILD_ATTACK;

		// With no dictionary, myPlayerData keeps its current value. Otherwise a new PlayerData
		// replaces both the field and the manager's copy.
		if (myPlayerDataDic != null) {
			this.myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
			this.myPlayerData.Deserialize(myPlayerDataDic);
			this.myPlayerData.ArrangeData();
			Main.instance.myPlayerDataManager.playerData = this.myPlayerData;
		}

		// my guild data
		GuildData myGuildData = Main.instance.guildDataManager.myGuildData;

		// When the manager holds no guild data, a new one is built from this player and stored in
		// the manager for reuse.
		if (myGuildData == null) {
			myGuildData = new GuildData(this.myPlayerData);
			Main.instance.guildDataManager.myGuildData = myGuildData;
			myGuildData.ArrangeData();
		}

		this.myPlayerData.SetGuildData(myGuildData);

		PlayerData enemyPlayerData = null;

		if (enemyPlayerDataDic != null) {

			// ActivateAttackMode builds the defender from the server dictionary and fills
			// troopCounts and troopLevels.
			enemyPlayerData = this.ActivateAttackMode(enemyPlayerDataDic);

			enemyPlayerData.ArrangeData();
			enemyPlayerData.ResetGamePlayData();
		}

		this.myPlayerData.ResetGamePlayData();

		// The troop snapshot is taken after gameplay data is reset.
		this.myPlayerData.troopData.SaveSnapshot();

		// Only the heroes in guildAttackHeroList get deploy buttons, and IsAllDeployed and
		// CheckGameOver count against this list.
		this.heroObjectsInHeroTemple = this.myPlayerData.heroData.guildAttackHeroList;
		
		this.SetupTrojanHorse(null);
		this.SetupDonationTroops ();
		this.isDeployedDonationTroops = false;
		
		// Links attacker and defender both ways. Deactivate clears the manager's side.
		this.myPlayerData.enemyPlayerData = enemyPlayerData;
		this.myPlayerData.enemyPlayerData.enemyPlayerData = this.myPlayerData;



		// Replay records are keyed by the enemy's user ID.
		ReplayManager.instance.StartRecords(enemyPlayerData.userId.ToString(), this.myPlayerData, enemyPlayerData, true);

		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
		this.CreateAudioController();

		this.selectedHero = null;

		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(20f));

		// A protector's base uses the normal scroll bounds and scenery. A guild town uses the fort
		// bounds and cloud cover.
		if (this.guildTownType == Player.Guild.GuildTownType.NONE) {
			Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
			this.CreateScenery(this.sceneryResourcePath);
		} else {
			Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.guildFortScrollMinX, ConfigDataTable.instance.guildFortScrollMaxX, ConfigDataTable.instance.guildFortScrollMinZ, ConfigDataTable.instance.guildFortScrollMaxZ);
			this.CreateBgIslandCoverCloud();
		}

		this.CreateJEffect();

		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(30f));

		this.CreateAllBgObjectGo();

		ReplayManager.instance.SetDamagedBgObjects(enemyPlayerData);

		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(50f));

		// CheckGameOver is the death callback for troops, and it is also passed to buildings and
		// heroes.
		this.CreateTroopObjectGo(this.CheckGameOver, null);

		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(60f));

		// Own heroes are created before enemy heroes. Each side's audio is created right after its
		// game objects.
		this.CreateHeroObjectGo(true);
		this.CreateHeroAudio(true);
		this.CreateHeroObjectGo(false);
		this.CreateHeroAudio(false);

		// Colors deployable tiles red. ActivateResultWindow resets them to white.
		Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);
		
		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(70f));

		this.CreateHeroShot();
		this.CreateTroopShot();
		this.CreateBgShot();

		this.CreateGuildMarkMaterial();

		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(80f));

		// Passes true while scouting. AttackUI later passes false when battle starts.
		this.myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(true);

		yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(100f));

		// Update starts only after every object above exists.
		this.enabled = true;

		yield return null;

		// Scouting begins here. NormalUI builds the HUD and may start the recon countdown.
		this.uiMode = UIModeType.NORMAL;
		this.state = StateType.NORMAL;
		this.NormalUI();
		Main.instance.gameModeLoadingState =  Main.GameModeLoadingState.LOAD_COMPLETE;

		// The 0.51 s wait outlasts the 0.5 s fade, so the loading HUD is hidden only after the
		// fade has finished.
		WhiteInOut.instance.WhiteOut(0.5f);

		yield return new WaitForSeconds(0.51f);
		
		yield return this.StartCoroutine(NguiController.instance.DeactivateLoadingHud());
		yield return this.StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

		if (Settings.instance.music) {
			if ( AudioController.IsValidAudioID("BattleLobby") && ( AudioController.IsPlaying("BattleLobby") == false ) )
				AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
		}

		if (Settings.instance.sound)
			AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
		else
			AudioController.SetCategoryVolume("SFX", 0f);

		WhiteInOut.instance.WhiteIn(1f);

		if (Main.instance.myPlayerDataManager.isTutorialComplete)
			JGUI.instance.isGameInputAllowed = true;

		// Same ratio as in EndBattleCoroutine, taken over trained troops and skipping any without
		// a product table. For example, 30 space with 6 air gives 20.
		int totalTrainedCapacity = 0;
		int airTrainedCapacity = 0;

		foreach (Player.Troop.TroopObject trainedTroop in Main.instance.myPlayerDataManager.playerData.troopData.troopObjects) {
			if (trainedTroop.troopProductTable == null)
				continue;

			totalTrainedCapacity += trainedTroop.troopProductTable.housingSpace;

			if (!trainedTroop.troopProductTable.isGroundTroop)
				airTrainedCapacity += trainedTroop.troopProductTable.housingSpace;
		}
		if (totalTrainedCapacity != 0)
			this._trainedAirRate = airTrainedCapacity*100/totalTrainedCapacity;
	}

	/// <summary>
	/// Accepts two shapes. With protector, the defender is a player whose data sits under that key.
	/// With guild_info, the defender is a guild town whose data sits under guildtown, with name,
	/// uid and symbol taken from guild_info.
	/// </summary>
	private PlayerData ActivateAttackMode (Dictionary<string, object> enemyPlayerDataDic) {
		PlayerData enemyPlayerData = null;
		
		this.battleStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		if (enemyPlayerDataDic != null) {
			int uid = 0;
			Dictionary<string, object> uidDic = null;
			Dictionary<string, object> guildInfoDic = null;

			// is_lock decides, together with isEnemy, whether the scouting countdown is shown.
			if (enemyPlayerDataDic.ContainsKey("is_lock"))
				this.isLock = enemyPlayerDataDic.GetBool("is_lock");

			if (enemyPlayerDataDic.ContainsKey("protector")) {
				uidDic = enemyPlayerDataDic.GetObject("protector") as Dictionary<string, object>;
				uid = uidDic.GetInt("uid");

				enemyPlayerData = new PlayerData(uid);
				enemyPlayerData.Deserialize(uidDic);
				enemyPlayerData.ArrangeData();

			} else if (enemyPlayerDataDic.ContainsKey("guild_info")) {
				guildInfoDic = enemyPlayerDataDic.GetObject("guild_info") as Dictionary<string , object>;
				
				uid = guildInfoDic.GetInt("uid");

				Dictionary<string, object> bgObjectsDic = null;

				if (guildInfoDic.ContainsKey("guildtown")) {
					bgObjectsDic = guildInfoDic.GetObject("guildtown") as Dictionary<string, object>;
					// Writes the entry back as the result of the cast, so a bgData value that is
					// not a Dictionary<string, object> becomes null.
					if (bgObjectsDic.ContainsKey("bgData")) {
						Dictionary<string, object> bgObjs = bgObjectsDic.GetObject("bgData") as Dictionary<string, object>;
						bgObjectsDic["bgData"] = bgObjs;
					}
				}

				enemyPlayerData = new PlayerData(uid);
				enemyPlayerData.Deserialize(bgObjectsDic);
				enemyPlayerData.ArrangeData();

				enemyPlayerData.basicData.guildName = guildInfoDic.GetString("name");
				enemyPlayerData.basicData.guildUid = guildInfoDic.GetInt("uid");
				enemyPlayerData.basicData.guildSymbol = guildInfoDic.GetString("symbol");
			}
			
			// An existing enemy guild data object in the manager is reused. A new one is built
			// here but not stored in the manager.
			GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;
			
			if (enemyGuildData == null) {
				enemyGuildData = new GuildData(enemyPlayerData);
				enemyGuildData.ResetGamePlayData();
			}

			// The gold and nectar keys must exist at the top level. The dictionary indexer throws
			// KeyNotFoundException otherwise.
			int totalPlunderableGold = System.Convert.ToInt32(enemyPlayerDataDic["gold"]);
			int totalPlunderableNectar = System.Convert.ToInt32(enemyPlayerDataDic["nectar"]);
			
			enemyGuildData.guildWarTotalPlunderableGold = totalPlunderableGold;
			enemyGuildData.guildWarTotalPlunderableNectar = totalPlunderableNectar;

			enemyPlayerData.SetGuildData(enemyGuildData);
		}

		// Copies undeployed counts and current levels for every troop type except DONATION.
		// Dictionary.Add throws on a key that is already present, so troopCounts and troopLevels
		// must be empty on entry.
		foreach (KeyValuePair<TroopType, int> kv in this.myPlayerData.troopData.undeployedTroopTypeCounts) {
			if (kv.Key == TroopType.DONATION)
				continue;

			this.troopCounts.Add(kv.Key, kv.Value);
			this.troopLevels.Add(kv.Key, this.myPlayerData.troopData.GetCurrentLevelTroopProductTable(kv.Key).level);
		}

		return enemyPlayerData;
	}

	/// <summary>
	/// Releases per-battle links and stops Update. TimerManager.Clear drops any timer still
	/// pending.
	/// </summary>
	public void Deactivate () {

		this.currentMissionTable = null;
		this.selectedHero = null;
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
		Main.instance.currentBattleController = null;
		
		this.isHeroDeployed = false;
		
		Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;
		
		this.enabled = false;
		
		TimerManager.instance.Clear();

		// On low-spec devices the HUD object is destroyed. NormalUI activates it again through
		// NguiController on the next battle.
		if (JWWW.instance.myIni.lowSpec) {
			Hud hud = this.GetHud();
			if (hud != null && hud.gameObject != null)
				Destroy(hud.gameObject);
		}
		
		this.DestroyAudioController();
	}
	
	/// <summary>
	/// Besides the base teardown, this removes enemy hero objects, the selection marker and the
	/// pending attack-start timer, then sets uiMode to NONE.
	/// </summary>
	public override void DestroyAll( bool refreshMode = false ) {

		base.DestroyAll(refreshMode);

		this.DestroyEnemyHeroGo();

		this.DestroyHeroSelectionEffect();

		if (TimerManager.instance.IsTimerExist(this.GetAttackStartTimerKey()))
			TimerManager.instance.RemoveTimerItem(this.GetAttackStartTimerKey());
	
		this.uiMode = UIModeType.NONE;
	}

	/// <summary>
	/// Own attack heroes are created at the origin and hidden until deployed. Enemy heroes are
	/// created only when their temple exists and is alive; they are placed 2 units toward -Z from
	/// the temple center, deployed at once and registered with trackMap.
	/// </summary>
	private void CreateHeroObjectGo (bool isMine) {
		
		PlayerData playerData = isMine? myPlayerData : myPlayerData.enemyPlayerData;

		if (isMine) {
			foreach (HeroObject hero in playerData.heroData.guildAttackHeroList) {
				hero.CreateHeroGo(Vector3.zero, false, new Player.Hero.CallbackHeroObjectDelegate(this.CheckGameOver));
				hero.compHeroObject.gameObject.SetActive(false);
			}
		} else {
			foreach (HeroObject heroObject in playerData.heroData.heroObjects) {
				if (heroObject == null || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
					continue;

				heroObject.currentBgHeroTemple = playerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
				if (heroObject.currentBgHeroTemple != null && heroObject.currentBgHeroTemple.isAlive) {
					heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2, 
						false, new Player.Hero.CallbackHeroObjectDelegate(this.CheckGameOver));
					heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
					playerData.heroData.DeployHero(heroObject);	
					this.trackMap.RegisterUnit(heroObject.compHeroObject, false);
				}
			}
		}
	}

	/// <summary>
	/// Own heroes get hero and skill audio. Enemy heroes get hero audio whenever their temple
	/// exists, even a destroyed one, unlike CreateHeroObjectGo, which also requires the temple to
	/// be alive.
	/// </summary>
	private void CreateHeroAudio(bool isMine) {
		PlayerData playerData = isMine? myPlayerData : myPlayerData.enemyPlayerData;

		if (isMine) {
			foreach (HeroObject hero in playerData.heroData.guildAttackHeroList) {
				this.CreateHeroAudioController(hero);
				this.CreateSkillAudioController(hero);
			}
		} else {
			foreach (HeroObject heroObject in playerData.heroData.heroObjects) {
				if (heroObject == null || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
					continue;

				heroObject.currentBgHeroTemple = playerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
				if (heroObject.currentBgHeroTemple != null) {
					this.CreateHeroAudioController(heroObject);
				}
			}
		}
	}

	/// <summary>
	/// Revives every enemy building, then creates objects for all types except army ship, trojan
	/// horse and the two hero altar types. Each building gets CheckGameOver as its callback.
	/// </summary>
	private void CreateAllBgObjectGo( ) {

		this.myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();

		List<BgType> ignoreList = new List<BgType>();

		ignoreList.Add(BgType.ARMYSHIP);
		ignoreList.Add(Player.Bg.BgType.TROJANHORSE);

		// ignore heros
		ignoreList.Add(Player.Bg.BgType.HEROHIGHALTAR);
		ignoreList.Add(Player.Bg.BgType.HEROALTAR);

		this.myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType( ignoreList, this.CheckGameOver );
	}

	/// <summary>
	/// One pooled shot per hero with a shot prefab. Enemy heroes count only if they have a temple
	/// ID. DestroyHeroShot applies the same filters with added null checks.
	/// </summary>
	protected override void CreateHeroShot() {
		
		foreach (HeroObject hero in this.myPlayerData.heroData.guildAttackHeroList) {

			if (string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath))
				continue;

			JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(hero.heroProductTable.shotPrefabFullPath), 
			                          hero.heroProductTable.shotName, 1);
		}

		foreach (HeroObject hero in this.myPlayerData.enemyPlayerData.heroData.heroObjects) {
			
			if (string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath) || string.IsNullOrEmpty(hero.currentBgHeroTempleId))
				continue;
			
			JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(hero.heroProductTable.shotPrefabFullPath), 
			                          hero.heroProductTable.shotName, 1);
		}
	}
	
	protected override void DestroyHeroShot() {

		if (this.myPlayerData != null) {
			foreach (HeroObject hero in this.myPlayerData.heroData.guildAttackHeroList) {
				
				if (hero == null || string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath))
					continue;
				
				if (JPool.instance != null) {
					JPool.instance.DeletePool(hero.heroProductTable.shotName);
				}
			}

			if (this.myPlayerData.enemyPlayerData != null) {
				foreach (HeroObject hero in this.myPlayerData.enemyPlayerData.heroData.heroObjects) {
					
					if (hero == null || string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath) || string.IsNullOrEmpty(hero.currentBgHeroTempleId))
						continue;
					
					if (JPool.instance != null) {
						JPool.instance.DeletePool(hero.heroProductTable.shotName);
					}
				}
			}
		}
	}

	/// <summary>
	/// Skill input comes first. A frame that consumes a skill does not also deploy.
	/// </summary>
	protected override void UpdateNormalMode() {

		if (this.ProcessSkill())
			return;
		
		if (this.ProcessDeploy())
			return;
	}
	
	/// <summary>
	/// Polls IsWin every frame, so _winBattle flips as soon as the defender yields a star.
	/// </summary>
	protected override bool UpdatePreBattleMode() {
		
		this.IsWin();
		
		if (JGUI.instance.isGameInputAllowed == false)
			return true;
		
		return false;
	}

	void OnDestroy () {
		this._GuildWarUI = null;
	}

	void OnDisable () {
		this._heroSelectionEffect = null;
	}

	protected override bool IsDeployAllowed() {
		return true;
	}

	/// <summary>
	/// Both checks defer to the defender's deploy area, updated by UpdateCanDeployArea.
	/// </summary>
	protected override bool IsDeployAllowedAtPos (Vector3 worldPos) {
		return this.GetDefender().bgData.CanDeploy(worldPos);
	}

	protected override bool IsDeployAllowedAtTile (IntVector2 tilePos) {
		return this.GetDefender().bgData.CanDeploy(tilePos);
	}

	protected override TroopType GetDeployTroopType() {
		return this._toBeDeployTroopType;
	}
	
	protected override ProductType GetDeployProductType() {
		return this._toBeDeployProductType;
	}

	protected override PlayerData GetDefender() {
		return this.myPlayerData.enemyPlayerData;
	}

	protected override PlayerData GetAttacker() {
		return this.myPlayerData;
	}

	/// <summary>
	/// Returns Vector3.zero when there is no defender. For a non-trojan troop on a blocked tile, a
	/// drag snaps to pos plus GetFixedPosition only if that point is allowed; otherwise pos is
	/// kept. Over an obstacle tile, the point is then pushed 1 unit away from the obstacle's
	/// center.
	/// </summary>
	protected override Vector3 GetDeployablePosFromPos( TroopType deployTroopType, Vector3 pos) {
		
		Vector3 deployablePos = pos;
		
		PlayerData targetData = this.GetDefender();
		
		if (targetData == null)
			return Vector3.zero;
		
		IntVector2 tilePos = targetData.bgData.ConvertPosToTilePos(pos);
		
		// Trojan not dpeney for deployable position.
		if ((this.IsDeployAllowedAtTile(tilePos) == false) && (deployTroopType != TroopType.TROJANHORSE)) {
			
			Vector3 fixedTroopTileCenterPosition = pos + targetData.bgData.GetFixedPosition(tilePos);
			
			if (this._fingerInput.isDragging && this.IsDeployAllowedAtPos(fixedTroopTileCenterPosition)) {
				deployablePos = fixedTroopTileCenterPosition;
			}
		}
		
		if ( targetData.bgData.GetTile(tilePos.x, tilePos.y) is BgObstacle ) {
			deployablePos = deployablePos + (deployablePos - targetData.bgData.GetTile(tilePos.x, tilePos.y).compBgTileObject.centerPoint).normalized;
		}

		return deployablePos;
	}
	
	protected override Vector3 GetWalkablePos( Vector3 pos ) {

		return pos;
	}

	/// <summary>
	/// True only when every troop is deployed and the deployed hero count equals the number of
	/// heroes in heroObjectsInHeroTemple.
	/// </summary>
	protected override bool IsAllDeployed() {
		return (this.myPlayerData.troopData.isAllTroopObjectsDeployed && this.myPlayerData.heroData.deployedHeroObjectCount == this.heroObjectsInHeroTemple.Count);
	}

	/// <summary>
	/// Requires a deployed hero that is in skill input mode and a pressed skill button on the HUD.
	/// </summary>
	protected override bool IsReadyToUseSkill () {
		if (this.myDeployedHero != null && this.myDeployedHero.isHeroSkillInputMode && this.myDeployedHero.isDeployed && this._GuildWarUI.isPressedSkillButton)
			return true;

		return false;
	}
	/// <summary>
	/// Turns this controller's transform toward the target, hides the hero's skill buttons and
	/// fires the active skill. It then leaves skill input mode and shakes the camera.
	/// </summary>
	public override void UseSkill ( Vector3 worldPos ) {

		Vector3 dir = worldPos - this.transform.position;
		this.transform.rotation = Quaternion.LookRotation(dir);
		this._GuildWarUI.ShowSkillButtons(this.myDeployedHero.id, false);
		this.myDeployedHero.compHeroObject.UseActiveSkill(worldPos);
		this.myDeployedHero.isHeroSkillInputMode = false;

		Main.instance.quarterMapSubController.ShakeCamera();
	}

	/// <summary>
	/// After a successful base deploy, the troop counts on the buttons are refreshed.
	/// </summary>
	protected override bool Deploy(Vector3 worldPos) {

		if (this._startAttack == false)
			return false;

		if (base.Deploy(worldPos)) {
			this.UpdateTroopUI();
			return true;
		}
		else {
			return false;
		}
	}
	/// <summary>
	/// On success the HUD shows skill buttons for selectedHero and binds the active skill button to
	/// myDeployedHero.
	/// </summary>
	public override bool DeployHero( Vector3 worldPos ) {

		if (this._startAttack == false)
			return false;

		if (base.DeployHero(worldPos)) {
			if (this.myDeployedHero != null) {
				this._GuildWarUI.ShowSkillButtons(this.selectedHero.id, true);
				this._GuildWarUI.ChangeActiveSkillButton(this.myDeployedHero);
				this._GuildWarUI.isHeroDeployed = true;
			}
			return true;
		} else {
			return false;
		}
	}
	public override bool IsFeverMode () {
		return false;
	}

	/// <summary>
	/// Only the attacker's troop deaths feed the game-over check. Enemy troop deaths are ignored
	/// here.
	/// </summary>
	public override void OnDeathMyTroop (object destroyedObject) {

		this.CheckGameOver(destroyedObject);
	}
	
	public override void OnDeathEnemyTroop (object destroyedObject) {
	}

	//
	// protected
	//
	protected override void CreateVillagers( ) {
		if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
			return;

		int troopLevel = 1;

		for (int i=0; i<7; i++) {
			this.myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject(false, true, TroopRaceType.HUMAN, troopLevel);
		}
	}

	protected override void CreateBuilders() {
	}

	protected override Hud GetHud() {

		return this._GuildWarUI;
	}

	#endregion

	#region Create UI


	/// <summary>
	/// Arms troop deployment of the given type without touching button press state or
	/// _selectedButtonTroopType.
	/// </summary>
	public void SetDeployTroopType (TroopType troopType) {
		this._toBeDeployProductType = ProductType.TROOP;
		this._toBeDeployTroopType = troopType;
	}	

	/// <summary>
	/// Write-only. It forwards to the HUD, so it needs NormalUI to have run first.
	/// </summary>
	public bool isPressActiveButton
	{
		set {
			this._GuildWarUI.isPressedSkillButton = value;
		}
	}

	/// <summary>
	/// Activates the guild attack HUD, builds hero and troop buttons, then presses the first one
	/// available: the first hero, else the first normal troop, else the first preset troop.
	/// Dictionary ElementAt follows enumeration order.
	/// </summary>
	private void NormalUI() {

		this._winBattle = false;
				

		
		NguiController.instance.ActivateHud(NguiController.HudType.GuildWarAttack);
		_GuildWarUI = NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>();
		_GuildWarUI.onInitFinishedHandler = this.OnInitFinish;
		_GuildWarUI.InitAttackUI(true);

		this.CreateHeroUI();
		this.CreateTroopDeployUI();
		this.UpdateTroopUI();
		_GuildWarUI.SortAttackDeploybuttons();
		
		if (this.heroObjectsInHeroTemple.Count > 0) {
			this._heroDeployButton.ElementAt(0).Process();
		} else if (this._deployButtons.Count > 0) {
			this._deployButtons.ElementAt(0).Value.Process();
		} else if (this._presetDeploybuttons.Count > 0) {
			this._presetDeploybuttons.ElementAt(0).Value.Process();
		}
		
		// Creates the selection marker hidden. SetHeroSelectEffect also creates it lazily if this
		// step produced nothing.
		if (string.IsNullOrEmpty(this.heroSelectionPrefabRes) == false) {
			this._heroSelectionEffect = (GameObject) GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.heroSelectionPrefabRes), Vector3.zero, Quaternion.identity);
			if (this._heroSelectionEffect != null) {
				this._heroSelectionEffect.SetActive(false);
			}
		}

		PlayerData enemyPlayerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;

		if (enemyPlayerData.basicData.isMyGuild == false)
			this.isEnemy = true;

		// The scouting countdown and its labels appear only against another guild's locked target.
		// Otherwise they are hidden and no scouting timer starts.
		if (this.isEnemy && this.isLock) {
			this._GuildWarUI.remainReconTimeStateLabel.gameObject.SetActive(true);
			this._GuildWarUI.remainReconTimeLabel.gameObject.SetActive(true);
			this._GuildWarUI.remainReconDesc.gameObject.SetActive(true);

			this.StartCoroutine(this.ShowRemainReconTime());
		} else {
			this._GuildWarUI.remainReconTimeStateLabel.gameObject.SetActive(false);
			this._GuildWarUI.remainReconTimeLabel.gameObject.SetActive(false);
			this._GuildWarUI.remainReconDesc.gameObject.SetActive(false);
		}


	}
	
	private void OnInitFinish () {
	}

	/// <summary>
	/// Shrinks the deploy area display for battle and starts the battle countdown.
	/// </summary>
	private void AttackUI() {
		this.myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(false);

		this.StartCoroutine(this.ShowRemainEndBattleTime());
	}


	/// <summary>
	/// Rebuilds both button maps. A trojan horse or donation entry with count 1 takes its level
	/// from the attacker's trojan horse or guild hall; every other type looks up troopLevels, which
	/// throws on a missing key. deployCount counts only normal buttons.
	/// </summary>
	private void CreateTroopDeployUI() {
		
		this._deployButtons.Clear();
		this._presetDeploybuttons.Clear();
		
		this._GuildWarUI.InitDeployButtons();
		
		int deployCount = 0;
		foreach (KeyValuePair<TroopType, int> kv in this.troopCounts) {
			AttackDeployButton deployButton = null;
			
			if (kv.Key == TroopType.TROJANHORSE && kv.Value == 1)
				deployButton = this._GuildWarUI.CreateDeployButton(kv.Key, kv.Value, this.myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level);
			else if (kv.Key == TroopType.DONATION && kv.Value == 1)
				deployButton = this._GuildWarUI.CreateDeployButton(kv.Key, kv.Value, this.myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
			else
				deployButton = this._GuildWarUI.CreateDeployButton(kv.Key, kv.Value, this.troopLevels[kv.Key]);

			if (deployButton != null) {
				deployCount++;
				this._deployButtons.Add(kv.Key, deployButton);

				deployButton.isPressed = false;
			}
		}
		// Preset buttons take the level of the first troop in each list. Empty lists get no
		// button.
		foreach (KeyValuePair<TroopType, List<Player.Troop.TroopObject>> kv in this._presetTroopObjects) {
			AttackDeployButton deployButton = null;
			
			if (kv.Value.Count == 0)
				continue;
			
			TroopObject firstTroopObject = kv.Value.ElementAt(0);
			
			int troopLevel = firstTroopObject.troopProductTable.level;
			
			deployButton = this._GuildWarUI.CreateDeployButton(kv.Key, kv.Value.Count, troopLevel, true);
			
			if (deployButton != null) {
				this._presetDeploybuttons.Add(kv.Key, deployButton);

				deployButton.isPressed = false;
			}
		}
		
		_GuildWarUI.ArrangeDeployButtons(deployCount);
	}
	
	/// <summary>
	/// Creates a new list each call, with one button per hero and button i bound to
	/// heroObjectsInHeroTemple[i].
	/// </summary>
	private void CreateHeroUI() {
		int heroCount = this.heroObjectsInHeroTemple.Count;

		this._heroDeployButton = new List<AttackDeployButton>();
		for (int i=0; i<heroCount; i++) {
			this._heroDeployButton.Add(this._GuildWarUI.CreateHeroDeployButton(i, false, this.heroObjectsInHeroTemple[i]));
		}

		NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>().InitSkillButton();
		NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>().InitSkillEffect();
	}


	
	/// <summary>
	/// Seconds are converted to milliseconds, so 2.5 becomes 2500. The default 0 falls back to
	/// attackScoutTime. The timer is added only if none exists, and it calls
	/// ShowMoveToGuildWarMapPopup when it runs out.
	/// </summary>
	private IEnumerator ShowRemainReconTime(float remainedTime = 0) {
		if (!TimerManager.instance.IsTimerExist(attackStartTimerKey)) {
			long scoutTime = 0;
			if (remainedTime != 0)
				scoutTime = (long)(remainedTime*1000);
			else
				scoutTime = ConfigDataTable.instance.attackScoutTime;
			
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalRealTime, attackStartTimerKey, ShowMoveToGuildWarMapPopup, null, scoutTime);
		}
		this._GuildWarUI.remainReconTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarReconMode_ReconTime);
		

		// The label is rewritten only when the remaining time changes. The loop ends once uiMode
		// leaves NORMAL, and the timer is then removed so the recon-end popup cannot appear during
		// battle.
		while (this.uiMode == UIModeType.NORMAL) {
			this.currentRemainedReconTime = TimerManager.instance.GetRemainingTime(attackStartTimerKey);
			
			if(this.currentRemainedReconTime != this.oldRemainedTime) {
				this.oldRemainedTime = this.currentRemainedReconTime;
				
				this._GuildWarUI.remainReconTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(this.currentRemainedReconTime);
			}

			yield return null;
		}
		TimerManager.instance.RemoveTimerItem(attackStartTimerKey);
	}

	/// <summary>
	/// Timer callback. It dequeues whatever popup is showing, then routes both the button and the
	/// close control to GuildWarAttackVisitEnd.
	/// </summary>
	public void ShowMoveToGuildWarMapPopup(object arg) {
		this._isEndRecon = true;
		PopupManager.instance.Dequeue();
		OneButtonPopup.InitArguments popupArgs;
		popupArgs = new OneButtonPopup.InitArguments();
		popupArgs.titleText = LocalizationTable.instance.GetString (LocalizationType.GuildWarPopUp_ReconEndTitle);
		popupArgs.descText = LocalizationTable.instance.GetString (LocalizationType.GuildWarPopUp_ReconEndDesc);
		popupArgs.resourceType = BasePopup.ResourceType.NONE;
		popupArgs.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
		popupArgs.buttonArg = true;
		popupArgs.buttonClickHandler = GuildWarAttackVisitEnd;
		popupArgs.closeButtonArg = true;
		popupArgs.closeButtonClilckHandler = GuildWarAttackVisitEnd;
		PopupManager.instance.Enqueue<OneButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
	}
	/// <summary>
	/// A locked target first notifies the server with the guild uid and a slot value, the protector
	/// slot taking precedence over the town type, and exits in the response. For example, slot NONE
	/// with a town set sends (int)town. An unlocked target exits at once.
	/// </summary>
	public void GuildWarAttackVisitEnd (object arg) {
		PopupManager.instance.Dequeue();
		if (TimerManager.instance.IsTimerExist(attackStartTimerKey)) {
			TimerManager.instance.RemoveTimerItem(attackStartTimerKey);
		}

		if (this.isLock) {
			int protectorSlot = 0;
			if (this.guildProtectorSlot != Player.Guild.ProtectorSlot.NONE)
				protectorSlot = (int)this.guildProtectorSlot;
			else if (this.guildTownType != Player.Guild.GuildTownType.NONE)
				protectorSlot = (int)this.guildTownType;

			NetworkManager.instance.RequestGuildWarVisitEnd(
				this.guildUid,
				protectorSlot,
				this.Exit
			);
		} else {
			this.Exit(null);
		}
	}
	/// <summary>
	/// The battle timer runs on local game time and calls EndBattle when attackTime runs out. The
	/// local oldRemainedTime is separate from the field of the same name. The loop and the timer
	/// end when uiMode leaves BATTLE.
	/// </summary>
	private IEnumerator ShowRemainEndBattleTime() {
		if (!TimerManager.instance.IsTimerExist(attackEndTimerKey)) {
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, attackEndTimerKey, EndBattle, null, ConfigDataTable.instance.attackTime);
		}
		this._GuildWarUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainEndBattleTime);


		long oldRemainedTime = 0;
		
		while (this.uiMode == UIModeType.BATTLE) {
			long currentRemainingTime = TimerManager.instance.GetRemainingTime(attackEndTimerKey);
			
			if(currentRemainingTime != oldRemainedTime) {
				oldRemainedTime = currentRemainingTime;
				
				this._GuildWarUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainingTime);
			}
			
			yield return null;
		}

		TimerManager.instance.RemoveTimerItem(attackEndTimerKey);
	}

	/// <summary>
	/// Pushes the current normal and preset counts to buttons that exist. Types with no button are
	/// skipped.
	/// </summary>
	private void UpdateTroopUI() {
		foreach (var troop in this.troopCounts) {
			AttackDeployButton deployButton;
			if (_deployButtons.TryGetValue(troop.Key, out deployButton)) {
				deployButton.UpdateTroopCount(troop.Value);
			}
		}
		foreach (var troop in this._presetTroopObjects) {
			AttackDeployButton deployButton = null;
			if (_presetDeploybuttons.TryGetValue(troop.Key, out deployButton)) {
				deployButton.UpdateTroopCount(troop.Value.Count);
			}
		}
	}

	private void UIResult() {
		this.StartCoroutine(this.ActivateResultWindow());
	}

	
	/// <summary>
	/// Waits 1 s at normal speed before pushing the result window and resetting the tile color.
	/// </summary>
	private IEnumerator ActivateResultWindow() {
		TimerManager.instance.speed = 1;

		yield return new WaitForSeconds(1f);

		WindowManager.instance.PushWindow<GuildAttackResultWindow>(null);
		Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
		yield break;
	}

	/// <summary>
	/// Goes straight to ExitInterval with a null argument, which takes the partial troop-data
	/// reload path and skips Exit's timer clearing.
	/// </summary>
	public void Close () {
		this.StartCoroutine(this.ExitInterval());
	}

	/// <summary>
	/// A system popup whose button calls Exit(1). The non-null argument selects the full reload and
	/// the return to the build controller.
	/// </summary>
	public void ShowGuildWarErrorPopup()
	{
		SystemOneButtonPopup.InitArguments popupArgs;
		popupArgs = new SystemOneButtonPopup.InitArguments();
		popupArgs.titleText = LocalizationTable.instance.GetString (LocalizationType.ServerError_ProgressNotTitle);
		popupArgs.descText = LocalizationTable.instance.GetString (LocalizationType.ServerError_ProgressNotDesc);
		popupArgs.buttonText = LocalizationTable.instance.GetString(LocalizationType.ServerError_ReturnButton);
		popupArgs.buttonClickHandler = (object arg) => {
			PopupManager.instance.Dequeue();
			this.Exit(1);
		};
		PopupManager.instance.Enqueue<SystemOneButtonPopup>(popupArgs, BasePopup.PopupType.SYSTEM);
	}


	/// <summary>
	/// Looks up the level-1 tomb table and returns if none exists. A tomb is placed only on an
	/// empty defender tile, and the new object is cast to BgTomb to record whether a hero died
	/// there.
	/// </summary>
	private void CreateTomb (Vector3 position, bool isTombForHero) {
		
		int level = 1;
		
		List<BgProductTable> bgProductTableList = BgTable.instance.bgProductTablesForSearch[BgType.TOMB];
		
		BgProductTable bgProductTable = null;
		
		for (int i=0; i<bgProductTableList.Count; i++) {
			
			if (bgProductTableList[i].level == level) {
				bgProductTable = bgProductTableList[i];
				break;
			}
		}
		
		if ( bgProductTable == null )
			return;
		
		IntVector2 tilePos = this.myPlayerData.enemyPlayerData.bgData.ConvertPosToTilePos(position);
		
		BgTileObject tile = this.myPlayerData.enemyPlayerData.bgData.GetTile(tilePos.x, tilePos.y);
		
		if (tile == null) {
			
			BgObject bgObj = this.myPlayerData.enemyPlayerData.bgData.CreateNewBgTileObject(bgProductTable, tilePos, false, true);
			
			(bgObj as BgTomb).isTombOwnerHero = isTombForHero;
			
			this.newTombsCreated.Add(bgObj);
		}
	}

	/// <summary>
	/// Building deaths check for a win and rearrange walls, then return without the loss checks.
	/// Human troop and hero deaths leave a tomb. The battle is then lost when every normal and
	/// preset troop is deployed and the attacker is spent.
	/// </summary>
	private void CheckGameOver (object destroyedObject) {

		// EndBattle runs before the wall rearrangement, but the result flow itself is a coroutine
		// and starts later.
		if (destroyedObject as BgObject != null) {
			
			if (this.myPlayerData.enemyPlayerData.bgData.IsAllBgObjectsDestroyed) {
				this._winBattle = true;
				this.EndBattle(null);
			}

			if ((destroyedObject as BgObject).bgType == BgType.WALL || (destroyedObject as BgObject).bgType == BgType.GUILDWALL)
				this.ArrangeDestroyedWall(destroyedObject as BgWall);

			return;

		} else if (destroyedObject is TroopObject && ((destroyedObject as TroopObject).troopRaceType == TroopRaceType.HUMAN)) {

			this.CreateTomb( (destroyedObject as TroopObject).position, false );

		} else if (destroyedObject is HeroObject) {

			this.CreateTomb( (destroyedObject as HeroObject).position, true );
		}

		// Every normal troop deployed and dead, every preset troop deployed, and every temple hero
		// deployed and dead. For example, 3 heroes with 3 deployed and 3 dead ends the battle;
		// with only 2 deployed it does not.
		if ( this.myPlayerData.troopData.isAllTroopObjectsDeployed &&
		     this.myPlayerData.troopData.isAllDeployedTroopObjectsDead &&
		     this.totalPresetTroopCount == this._deployedPresetTroopObjects.Count
			)
		{
			if (this.myPlayerData.heroData.deployedHeroObjectCount == this.heroObjectsInHeroTemple.Count &&
				this.myPlayerData.heroData.deadHeroObjectCount == this.myPlayerData.heroData.deployedHeroObjectCount)
			{
				this.EndBattle(null);
				return;
			}
		}

		// end the battle when only the trojan horse remains.
		if ( this.myPlayerData.troopData.isAllTroopObjectsDeployed &&  this.totalPresetTroopCount == this._deployedPresetTroopObjects.Count) {

			List<TroopObject> remainedTroops = this.myPlayerData.troopData.GetAliveDeployedTroopObject();

			// A lone surviving trojan horse counts as nothing left, under the same hero
			// conditions.
			if (remainedTroops.Count() == 1 && remainedTroops[0].troopType == TroopType.TROJANHORSE) {
				if (this.myPlayerData.heroData.deployedHeroObjectCount == this.heroObjectsInHeroTemple.Count &&
					this.myPlayerData.heroData.deadHeroObjectCount == this.myPlayerData.heroData.deployedHeroObjectCount)
				{
					this.EndBattle(null);
					return;
				}
			}
		}

	}

	/// <summary>
	/// Runs on the hero's component. While the marker is active, its world rotation is kept at
	/// identity each frame, so it does not turn with the hero it is parented to.
	/// </summary>
	IEnumerator HeroSelectionEffectFixedRotation() {
		while (this._heroSelectionEffect != null && this._heroSelectionEffect.activeSelf) {
			this._heroSelectionEffect.transform.rotation = Quaternion.identity;
			yield return null;
		}
	}
	
	/// <summary>
	/// Fixed key for the scheduled server attack-start request. It differs from
	/// attackStartTimerKey, the scouting countdown.
	/// </summary>
	private string GetAttackStartTimerKey () {
		return "ATTACK_START_TIMER_KEY";
	}

	private void OnTimerRequestAttackStart (object arg) {
		NetworkManager.instance.RequestAttackStart(this.ResponseAttackStart);
	}

	/// <summary>
	/// Success needs no further step here. Membership errors show the error popup, and other errors
	/// are dropped.
	/// </summary>
	private void ResponseAttackStart (ServerErrorType errorType, object p_object) {
		if (errorType != ServerErrorType.NONE)
		{
			if (errorType == ServerErrorType.GuildWarNonGuildMember || errorType == ServerErrorType.GuildNotInMember)
			{
				this.ShowGuildWarErrorPopup();
			}
			return;
		}
	}

	/// <summary>
	/// Any troop click takes the deployed hero out of skill input mode. In the selected group,
	/// every button but the clicked type is unpressed, and the other group is unpressed entirely.
	/// </summary>
	public void OnDeployButtonClick(TroopType selectedButtonTroopType, bool isSelectedPresetTroop) {
		
		if (myDeployedHero != null && selectedButtonTroopType != TroopType.NONE) 
			myDeployedHero.isHeroSkillInputMode = false;
		
		if (isSelectedPresetTroop != isPresetTroop) {
			isPresetTroop = isSelectedPresetTroop;
		}
		
		// all false.
		foreach (AttackDeployButton deployButton in (isSelectedPresetTroop?_presetDeploybuttons:_deployButtons).Values) {
			
			if (deployButton.deployTroopType != selectedButtonTroopType)
				deployButton.isPressed = false;

		}
		foreach (AttackDeployButton deployButton in (!isSelectedPresetTroop?_presetDeploybuttons:_deployButtons).Values) {
			deployButton.isPressed = false;
		}
		
		// Hero branch. Hero buttons for other heroes are unpressed. selectedHero is dereferenced
		// when a marker exists, so it must be set before this call.
		if (selectedButtonTroopType == TroopType.HERO) {
			for (int i=0; i<this.heroObjectsInHeroTemple.Count; i++) {
				if (this._GuildWarUI.heroDeployButtons[i].currentHeroObject != selectedHero)
					this._GuildWarUI.heroDeployButtons[i].isPressed = false;
			}

			if (this._heroSelectionEffect != null) {
				if (selectedHero.isAlive) {
					this.SetHeroSelectEffect(selectedHero, true);
				} else {
					this.SetHeroSelectEffect(null, false);
				}
			}

			// When isHeroDeployed is false, a hero drop is armed. Otherwise the troop type is
			// cleared, and the product type stays HERO only while some temple hero is still
			// undeployed.
			if (this.isHeroDeployed == false) {
				this._toBeDeployTroopType = TroopType.HERO;
				this._selectedButtonTroopType = TroopType.HERO;
				this._toBeDeployProductType = ProductType.HERO;
			} else {
				this._toBeDeployTroopType = TroopType.NONE;
				this._selectedButtonTroopType = TroopType.NONE;
				
				bool isAllDeployed = true;
				
				foreach (HeroObject hero in this.heroObjectsInHeroTemple) {
					if (hero.isDeployed == false) {
						isAllDeployed = false;
						break;
					}
				}
				
				if (isAllDeployed) {
					this._toBeDeployProductType = ProductType.NONE;
				} else {
					this._toBeDeployProductType = ProductType.HERO;
				}
			}
			
		} else { // troop deploy button pressed
			
			// Troop branch. All hero buttons are unpressed, and the type is armed only if the base
			// class reports deployable troops of it; otherwise every selection field goes to NONE.
			int heroCount = this.heroObjectsInHeroTemple.Count;
			for (int i=0; i<heroCount; i++) {
				this._heroDeployButton[i].isPressed = false;
			}

			int deployableCount = this.GetDeployableTroopObjectCount (selectedButtonTroopType, isSelectedPresetTroop);
			if ( deployableCount > 0 ) {
				this._selectedButtonTroopType = selectedButtonTroopType;
				
				this._toBeDeployProductType = ProductType.TROOP;
				
				this._toBeDeployTroopType = selectedButtonTroopType;
			} 
			else {
				this._selectedButtonTroopType = TroopType.NONE;
				
				this._toBeDeployProductType = ProductType.NONE;
				
				this._toBeDeployTroopType = TroopType.NONE;
			}
		}
	}

	/// <summary>
	/// Creates the marker lazily and returns if that fails. With activate false it only hides the
	/// marker. It is shown only for a deployed hero, and it follows the hero by parenting when the
	/// hero's game object is active.
	/// </summary>
	public override void SetHeroSelectEffect( HeroObject selectedHero, bool activate) {
		
		if (this._heroSelectionEffect == null && string.IsNullOrEmpty(this.heroSelectionPrefabRes) == false) {
			this._heroSelectionEffect = (GameObject) GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.heroSelectionPrefabRes), Vector3.zero, Quaternion.identity);
			if (this._heroSelectionEffect != null) {
				this._heroSelectionEffect.SetActive(false);
			} else {
				return;
			}
		}
		
		if (activate == false) {
			this._heroSelectionEffect.SetActive(false);
			return;
		}
		
		if (selectedHero == null) {
			return;
		}
		
		this._heroSelectionEffect.transform.position = selectedHero.position;
		this._heroSelectionEffect.transform.localScale = Vector3.one;

		if (selectedHero.isDeployed) {
			this._heroSelectionEffect.SetActive(true);
		} else {
			this._heroSelectionEffect.SetActive(false);
		}
		
		if (selectedHero.compHeroObject != null &&
			selectedHero.compHeroObject.gameObject.activeSelf) { // not use selectedHero.isDeployed
			this._heroSelectionEffect.transform.parent = selectedHero.compHeroObject.transform;
			
			selectedHero.compHeroObject.StartCoroutine(this.HeroSelectionEffectFixedRotation());	
		}
	}

	/// <summary>
	/// Any nonzero starsFromBattle flips _winBattle once, and the end-battle button label then
	/// switches to the end-battle text. Init and NormalUI set it back to false.
	/// </summary>
	private void IsWin()
	{
		if (_winBattle == false)
		{
			// defender is exist hq
			if (myPlayerData.enemyPlayerData.bgData.starsFromBattle == 0)
			{
				return;
			}
			
			_winBattle = true;
			
			if (_GuildWarUI != null && _GuildWarUI.endBattleButtonGo.gameObject.activeInHierarchy)
				_GuildWarUI.endBattleButtonGo.GetComponentInChildren<UILabel>().text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_EndBattle);
		}
	}

	/// <summary>
	/// Destroys the marker object if it exists. OnDisable later drops the reference.
	/// </summary>
	private void DestroyHeroSelectionEffect () {
		if (this._heroSelectionEffect != null) {
			Destroy(this._heroSelectionEffect);
		}
	}

	#endregion

	public int GetGuildWarScore () {
		int rankScore = 0;

		if (this.guildTownType != Player.Guild.GuildTownType.NONE) {
			
		} else if (this.guildProtectorSlot != Player.Guild.ProtectorSlot.NONE) {
			
		}

		return rankScore;
	}
}
