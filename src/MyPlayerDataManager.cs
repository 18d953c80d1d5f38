/*
 * Holds session state for the local player: user id, player data, flags for tutorial, VIP, HUD and
 * revenge attacks, and user ids of sent friend requests. SyncActionLogData sends player data to
 * the server through NetworkManager. In build mode it can first send troop state.
 * GetPlayerDataFromRes builds player data from a JSON text resource.
 */
#define DEBUG_GEM_TRACKING
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Player;
using Player.Troop;
using Map;
using Page;
using Main;
using Network;
using Event;
using CrewData;
using Village;
using Battle;
using ActiveTime;
using FriendData;
using Dungeon;
using JWWW;
using TMPro;


public class MyPlayerDataManager {
	
	public long userId {
		get; set;
	}

	public Player.PlayerData playerData {
		get; set;
	}
	
	private bool _loginAfterTutorialEnd;			//챕터 1 튜토리얼 완료후 로그인 기능 잠금 확인
	public bool loginAfterTutorialEnd{
		get { return _loginAfterTutorialEnd; }
		set { _loginAfterTutorialEnd = value; }
	}

	public bool vipOn{
		get; set;
	}

	public bool hudToggle{
		get; set;
	}

	public Player.Troop.TroopBalanceOption troopBalanceOption{
		get;set;
	}

	public long dailyRewardReceiveTime;
	private bool _showDailyReward;
	public bool showDailyReward{
		get{
			// The reward shows once server time reaches dailyRewardReceiveTime. With a receive
			// time of 1000, a server time of 1000 gives true and 999 gives false.
			if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= dailyRewardReceiveTime){
				_showDailyReward = true;
			}
			else{
				_showDailyReward = false;
			}
			
			return _showDailyReward;
		}
	}

	public Player.Guide.GuideType guideType{
		get;set;
	}

	public Main.BlockType blockType{
		get;set;
	}

	public bool revengeAttack = false;
	public int revengeBattleLogId = 0;

	public long availableTime{
		get;set;
	}

	public bool isTutorialComplete{
		get;set;
	}

	public Dictionary<string, object> enemyPlayerDataDic;

	public int userGemTrackingCount;

	public void SyncActionLogData(JWWW.DelegateCallback delegateFunction = null, bool saveTroopState = true, bool silent = false, bool resetInvoke = true){
		// Reads the player data through Main.instance's manager, not through this object's own
		// property.
		Player.PlayerData tempPlayerData = Main.instance.myPlayerDataManager.playerData;
		
		if(tempPlayerData != null){
			Dictionary<string, object> playerDataDic = null;
			// Player data goes into the sync only when this setting is on; otherwise the request
			// gets a null dictionary.
			if(Settings.instance.renriVoSettings.usePlayerDataForActionLog){
				playerDataDic = tempPlayerData.Serialize();
			}
			if(Main.instance.gameMode == Main.GameModeType.BUILD && saveTroopState){
				NetworkManager.instance.RequestActionLogTroopState(tempPlayerData.troopData, tempPlayerData.bgData, 0, null, null);
			}
			if(silent){
				// The silent path ignores failures, uses the exclusive channel and writes no log,
				// and it passes the caller's resetInvoke. The normal path passes true for both
				// flags.
				NetworkManager.instance.RequestSyncGameData(delegateFunction, playerDataDic, false, resetInvoke, JWWW.Options(JWWW.OptionType.IGNORE_FAIL, true,
			                                                                                                               JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, true,
			                                                                                                               JWWW.OptionType.SHOW_LOG, false));
			}
			else{
				NetworkManager.instance.RequestSyncGameData(delegateFunction, playerDataDic, true, true, null);
			}
		}
		else{
			// With no player data the sync still runs, sending no data.
			NetworkManager.instance.RequestSyncGameData(delegateFunction, null, true, true, null);
		}
	}

	public Dictionary<string, object> GetPlayerDataFromRes(string resPath){
		TextAsset txt = ResourceManager.instance.LoadResource<TextAsset>(resPath);
		if(txt == null){
			return null;
		}

		Dictionary<string, object> data = MiniJSON.Json.Deserialize(txt.text) as Dictionary<string, object>;

		// Dictionary.Add throws if the JSON already has a "uid" key.
		data.Add("uid",999);

		return data;
	}

	private List<long> _requestFriends = new List<long>();

	public bool isAlreadyRequestFriend(long uid)
	{
		// Rebuilds the list if it has been set to null, so Contains never runs on null.
		if(_requestFriends == null)
		{
			_requestFriends = new List<long>();
		}
		
		return _requestFriends.Contains(uid);
	}

	public void AddRequestFriendList(long uid )
	{
		// A user id is stored only once; repeat requests are ignored.
		if(isAlreadyRequestFriend(uid))
			return;
		
		_requestFriends.Add(uid);
	}
}
