/*
 * Fills the result screen shown after a replay: attacker and defender names, levels, guilds,
 * resources and trophies, plus the destruction rate, earned stars and a centered row of deployed
 * heroes and troops. Init accepts only a ReplayResultWindow.InitArguments value and stores it in
 * _initArguments, and a coroutine then pushes each part into the UI. SetResultWindow is virtual so
 * subclasses can change how the player panels are filled. Close turns all stars off again, because
 * UpdateStarUI only switches stars on. The two buttons hand control to the current replay
 * controller to exit or replay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Inbox;
using RenriVo.Base;
using Player.Troop;
using Player.BattleLog;

public class ReplayResultWindow : BaseWindow
{
	public GameObject returnButton;
	public GameObject replayButton;

	public UILabel attackUserNameLabel;
	public UILabel attackUserLevelLabel;
	public UILabel attackUserGuildNameLabel;
	public UITexture attackUserGuildIcon;
	public UILabel attackUserChangedTrophy;
	public UILabel attackUserObtainedGold;
	public UILabel attackUserObtainedNectar;

	public UILabel defenceUserNameLabel;
	public UILabel defenceUserLevelLabel;
	public UILabel defenceUserGuildNameLabel;
	public UITexture defenceUserGuildIcon;
	public UILabel defenceUserChangedTrophy;
	public UILabel defenceUserAvailableLootGold;
	public UILabel defenceUserAvailableLootNectar;
	
	public UILabel destroyedRateLabel;
	public UISlider destroyedRateBar;
	public GameObject[] starsGo;

	public UIGrid deployedUnitGridGo;
	public GameObject heroComponentPrefab;
	public GameObject troopComponentPrefab;
	/// <summary>
	/// Everything the screen displays, supplied by the caller as the window init argument.
	/// deployedHeroInfoList and deployedTroopObjectsCountByTroopType must be non-null, because
	/// SetDeployedHeroTroopList enumerates both.
	/// </summary>
	public struct InitArguments
	{
		public bool alreadyWin;
		public bool isAttackUserMe;

		public string attackUserName;
		public long attackUserGuildUid;
		public string attackUserGuildName;
		public string attackUserGuildSymbol;
		public int attackUserLevel;
		public int obtainedGold;
		public int obtainedNectar;
		public int attackUserChangedTrophy;


		public string defenceUserName;
		public long defenceUserGuildUid;
		public string defenceUserGuildName;
		public string defenceUserGuildSymbol;
		public int defenceUserLevel;
		public int availableLootGold;
		public int availableLootNectar;
		public int defenceUserChangedTrophy;

		public int destroyedRate;
		public int starCount;
		public Dictionary<TroopType, DeployedTroopInfo> deployedTroopObjectsCountByTroopType;
		public List<DeployedHeroInfo> deployedHeroInfoList;
	}

	#region Public Fields
	#endregion

	#region Private Fields
	/// <summary>
	/// Protected so that SetResultWindow overrides in subclasses can read the same arguments.
	/// </summary>
	protected ReplayResultWindow.InitArguments _initArguments = new ReplayResultWindow.InitArguments();
	#endregion

	#region Public Methods 

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// InitArgument 없는 경우 예외처리
		if (!(windowInitArg is ReplayResultWindow.InitArguments)) return;

		// Any other argument type, including null, leaves the UI untouched; the type check above
		// guarantees the cast in InitCoroutine succeeds.
		StartCoroutine(InitCoroutine(windowInitArg));
	}

	IEnumerator InitCoroutine(object arg)
	{
		_initArguments = (ReplayResultWindow.InitArguments)arg;

		UpdateDestroyedRateUI(_initArguments.destroyedRate);
		UpdateStarUI(_initArguments.starCount);

		SetResultWindow();
		SetDeployedHeroTroopList();

		yield return new WaitForSeconds(2f);
	}

	public override void Close()
	{
		base.Close();

		// Stars are reset on close so the next showing starts with no lit stars.
		InitStarUI();
	}

	protected virtual void SetResultWindow()
	{
		// 공격측
		UpdateAttackUserInfo(_initArguments.attackUserName, _initArguments.attackUserLevel);
		UpdateAttackUserGuildInfo(_initArguments.attackUserGuildUid, _initArguments.attackUserGuildName, _initArguments.attackUserGuildSymbol);
		UpdateAttackUserResources(_initArguments.obtainedGold, _initArguments.obtainedNectar);
		UpdateAttackUserTrophy(_initArguments.attackUserChangedTrophy);

		// 방어측
		UpdateDefenceUserInfo(_initArguments.defenceUserName, _initArguments.defenceUserLevel);
		UpdateDefenceUserGuildInfo(_initArguments.defenceUserGuildUid, _initArguments.defenceUserGuildName, _initArguments.defenceUserGuildSymbol);
		UpdateDefenceUserResources(_initArguments.availableLootGold, _initArguments.availableLootNectar);
		UpdateDefenceUserTrophy(_initArguments.defenceUserChangedTrophy);
	}

	#region AttackUserInfo
	public void UpdateAttackUserInfo(string nickname, int level)
	{
		attackUserNameLabel.text = nickname;
		attackUserLevelLabel.text = level.ToString();
	}

	public void UpdateAttackUserGuildInfo(long guildUid, string guildName, string guildSymbol)
	{
		// A guild uid of zero or less means the player has no guild, and the player data helper
		// fills the icon and name label for that case.
		if (guildUid > 0)
		{
			attackUserGuildNameLabel.text = guildName;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(attackUserGuildIcon, guildSymbol);
		}
		else
		{
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(attackUserGuildIcon, attackUserGuildNameLabel);
		}
	}

	public void UpdateAttackUserResources(int gold, int nectar)
	{
		attackUserObtainedGold.text = gold.ToString();
		attackUserObtainedNectar.text = nectar.ToString();
	}
	
	public void UpdateAttackUserTrophy(int trophy)
	{
		// The trophy label is optional; a window without one skips it.
		if(attackUserChangedTrophy != null) attackUserChangedTrophy.text = trophy.ToString();
	}

	#endregion

	#region DefenceUserInfo
	public void UpdateDefenceUserInfo(string nickname, int level)
	{
		defenceUserNameLabel.text = nickname;
		defenceUserLevelLabel.text = level.ToString();
	}
	
	public void UpdateDefenceUserGuildInfo(long guildUid, string guildName, string guildSymbol)
	{
		if (guildUid > 0)
		{
			defenceUserGuildNameLabel.text = guildName;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(defenceUserGuildIcon, guildSymbol);
		}
		else
		{
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(defenceUserGuildIcon, defenceUserGuildNameLabel);
		}
	}

	public void UpdateDefenceUserTrophy(int trophy)
	{
		if (defenceUserChangedTrophy != null) defenceUserChangedTrophy.text = trophy.ToString();
	}

	public void UpdateDefenceUserResources(int gold, int nectar)
	{
		defenceUserAvailableLootGold.text = gold.ToString();
		defenceUserAvailableLootNectar.text = nectar.ToString();
	}
	#endregion

	#region DeployedUnitGrid
	/// <summary>
	/// 출전 영웅 및 기병 정보 리스트를 보여준다.
	/// </summary>
	private void SetDeployedHeroTroopList()
	{
		// Old entries are removed before rebuilding. x is reset to 0 so the centering shift below
		// starts from a fixed origin instead of adding up across calls.
		RenriVoUtility.DeleteChildObject(deployedUnitGridGo.gameObject, true);

		deployedUnitGridGo.transform.localPosition = new Vector3(0, deployedUnitGridGo.transform.localPosition.y, deployedUnitGridGo.transform.localPosition.z);

		foreach (var deployedHeroInfo in _initArguments.deployedHeroInfoList)
		{
			GameObject componentGo = Instantiate(heroComponentPrefab) as GameObject;
			BattleLogHeroComponent deployedHeroComponent = componentGo.GetComponent<BattleLogHeroComponent>();
			deployedHeroComponent.transform.parent = deployedUnitGridGo.transform;
			componentGo.transform.localScale = Vector3.one;
			componentGo.transform.localPosition = Vector3.zero;

			deployedHeroComponent.Init(deployedHeroInfo.heroProductTableID);
		}

		foreach (var deployedTroopInfoItem in _initArguments.deployedTroopObjectsCountByTroopType)
		{
			// Heroes are always added in full, but troops stop once the grid holds 8 entries,
			// heroes included; 3 heroes leave room for 5 troop types.
			if(deployedUnitGridGo.transform.childCount >= 8) break;

			GameObject componentGo = Instantiate(troopComponentPrefab) as GameObject;
			BattleLogTroopComponent deployedTroopComponent = componentGo.GetComponent<BattleLogTroopComponent>();
			deployedTroopComponent.transform.parent = deployedUnitGridGo.transform;
			deployedTroopComponent.transform.localScale = Vector3.one;
			deployedTroopComponent.transform.localPosition = Vector3.zero;

			deployedTroopComponent.Init(deployedTroopInfoItem.Value.troopType, deployedTroopInfoItem.Value.deployedCount, deployedTroopInfoItem.Value.level);
		}

		deployedUnitGridGo.repositionNow = true;

		// 출전목록 중앙정렬: 셀 폭의 1/2에 (출전목록 개수 - 1)을 곱한 만큼 왼쪽으로 이동
		float cellWidth = (deployedUnitGridGo.cellWidth / 2) * (deployedUnitGridGo.transform.childCount-1) * deployedUnitGridGo.transform.localScale.x;
		deployedUnitGridGo.transform.localPosition = new Vector3(deployedUnitGridGo.transform.localPosition.x - cellWidth, deployedUnitGridGo.transform.localPosition.y, deployedUnitGridGo.transform.localPosition.z);
	}
	#endregion

	#region DestroyRate 파괴율
	/// <summary>
	/// 파괴율 프로그레스바를 업데이트 해준다.
	/// </summary>
	/// <param name="destroyedRate"></param>
	public void UpdateDestroyedRateUI(int destroyedRate)
	{
		// destroyedRate is a percentage from 0 to 100: 75 gives a slider value of 0.75 and the
		// text 75%.
		destroyedRateBar.sliderValue = destroyedRate / 100f;
		destroyedRateLabel.text = destroyedRate.ToString() + "%";
	}

	#endregion

	#region Star 별 상황

	public void UpdateStarUI(int gainedStarCount)
	{
		// Star objects are optional; without them, star updates are skipped.
		if (starsGo == null) return;

		// Only switches stars on, never off, and gainedStarCount must not exceed starsGo.Length;
		// stars lit by an earlier call stay lit until InitStarUI runs.
		for (int i = 0; i < gainedStarCount; i++)
		{
			if (!starsGo[i].activeSelf)
			{
				starsGo[i].SetActive(true);
			}
		}
	}

	protected void InitStarUI()
	{
		if (starsGo == null) return;

		for (int i = 0; i < starsGo.Length; i++)
		{
			starsGo[i].SetActive(false);
		}
	}

	#endregion

	#region UIButtonMessage functions
	private void OnClickReturnHomeButton()
	{
		// Asks the active replay controller to exit the replay.
		Main.instance.currentReplayController.Exit();
	}

	private void OnClickReplayButton()
	{
		// Asks the active replay controller to play the replay again.
		Main.instance.currentReplayController.Repeat();
	}

	#endregion

	#endregion
}
