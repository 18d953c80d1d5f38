/*
 * Builds the server requests for ending an attack, ending a match, daily rewards, tutorial
 * completion, push settings and several friend actions, and parses what the server sends back.
 * Each Request method packs its parameters into a string-keyed dictionary. It then calls Request
 * with a path and a WWWCallback that pairs the matching Response method with the caller's
 * delegate. Each Response method runs CheckServerError, reads item.objDownloaded as a dictionary,
 * updates player data or opens windows, calls the delegate and hides the progress dialog. Two
 * friend reads may first run an action-log sync, keeping the path, callback and parameters in
 * shared fields.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using JWWW;
using Player;
using Player.Basic;
using Player.Hero;
using Player.Social;
using Player.Troop;
using Player.Bg;
using Player.Bg.Interface;
using Player.Inbox;
using Player.Inventory;

public partial class NetworkManager : MonoBehaviour
{
	/// <summary>
	/// Reports the end of an attack by reading the current battle state from the enemy player data,
	/// the attack controller, the battle controller and the replay manager. It builds one
	/// dictionary from that state and posts it to /game/attackend. It also changes local state
	/// before any reply arrives: plundered gold and nectar go into the local player's stores, and
	/// deployed heroes get a new sleep start time.
	/// </summary>
	public void RequestAttackResult(AttackController.AttackResultDelegate attackResultCallback, int revengeBattleId, string eventId = null)
	{
		PlayerData localPlayerData = Main.instance.myPlayerDataManager.playerData;
		var enemyPlayerData = localPlayerData.enemyPlayerData;

		Dictionary<string,object> dic = new Dictionary<string, object>();
		dic.Add("uid", localPlayerData.userId);
		dic.Add("matching_uid", enemyPlayerData.userId);
		dic.Add("destruction_rate", enemyPlayerData.bgData.destroyedRate);
		dic.Add("startTime", Main.instance.attackController.battleStartTime);
        // -1 means no revenge battle, so battle_id is left out of the request entirely.
        if (revengeBattleId != -1) dic.Add("battle_id", revengeBattleId);

        if (eventId != null)
            dic.Add("event_id", eventId);

		// 메인 마을 건물 파괴정보
		Dictionary<string, object> destructionBgData = new Dictionary<string, object>();
		// Counts destroyed objects per product table id, so several buildings of one kind become a
		// single entry; for example three destroyed objects of product 101 and one of 205 give
		// {"101":3,"205":1}.
		foreach(BgObject bgObject in enemyPlayerData.bgData.GetDestroyedBgObjects())
		{
			if(destructionBgData.ContainsKey(bgObject.bgProductTable.id.ToString()) == true)
			{
				int count = destructionBgData.GetInt (bgObject.bgProductTable.id.ToString());
				++count;
				destructionBgData [bgObject.bgProductTable.id.ToString()] = count;
			}
			else
			{
				destructionBgData.Add (bgObject.bgProductTable.id.ToString(), 1);
			}
		}
		dic.Add("destructionBgData", destructionBgData);

		// 메인 마을 건물 파괴 비율
		dic.Add("damagedBgData", enemyPlayerData.bgData.GetDamagedBgObject());

		// 영웅 죽음
		dic.Add("killedHero", enemyPlayerData.heroData.deadHeroObjectCount);

		List<string> triggeredTrapIdList = new List<string>();
		// The list is typed as BgObject, and the foreach casts each element to BgTrap. Traps are
		// reported by object id, not product id.
		List<BgObject> bgObjects = enemyPlayerData.bgData.GetBgObjectsByType<BgTrap>();
		foreach (BgTrap bgObject in bgObjects)
		{
			CompBgTrap compBgTrap = bgObject.compBgTrap;
			if (compBgTrap.isTrapTriggered == true)
			{
				triggeredTrapIdList.Add(bgObject.id);
			}
		}
		dic.Add ("triggeredTraps", triggeredTrapIdList);

		int plunderedGold = enemyPlayerData.bgData.totalPlunderedGold;
		int plunderedNectar = enemyPlayerData.bgData.totalPlunderedNectar;

		// Gold and nectar are summed before the comparison; for example 3000 gold plus 2000 nectar
		// checks 5000 against the configured threshold. When it is reached, a persistent
		// SHOW_REVIEW flag is written and saved at once.
		if(plunderedGold + plunderedNectar >= ConfigDataTable.instance.reviewConditionPlunder)
		{
			PlayerPrefs.SetInt("SHOW_REVIEW", 1);
			PlayerPrefs.Save ();
		}

		// 건물 단위로 얻은 약탈 자원
		Dictionary<string, object> resource = new Dictionary<string, object>();
		// Each building reports the larger of its plundered gold and nectar; a storage with 400
		// gold and 0 nectar reports 400. Storages, resources and the town hall share one
		// dictionary, so their ids must differ, because Add throws on a repeated key.
		foreach(var storageObj in enemyPlayerData.bgData.cachedBgStorages)
		{
			int max = Mathf.Max (storageObj.currentPlunderedGold, storageObj.currentPlunderedNectar);
			resource.Add (storageObj.id, max);
		}

		foreach(var resourceObj in enemyPlayerData.bgData.cachedBgResources)
		{
			int max = Mathf.Max (resourceObj.currentPlunderedGold, resourceObj.currentPlunderedNectar);
			resource.Add (resourceObj.id, max);
		}

		// The town hall is dereferenced without a check, so the enemy base must have one cached.
		BgTownHall townHall = enemyPlayerData.bgData.cachedBgTownHall;
		int tmax = Mathf.Max (townHall.currentPlunderedGold, townHall.currentPlunderedNectar);
		resource.Add (townHall.id, tmax);

		dic.Add("resource", resource);

		dic.Add("resourcePlunderableRatio", enemyPlayerData.bgData.resourcePlunderableRatio);
		dic.Add("storagePlunderableRatio", enemyPlayerData.bgData.storagePlunderableRatio);
		dic.Add("townhallPlunderableRatio", enemyPlayerData.bgData.townhallPlunderableRatio);
		
		int restGold = 0;
		// 메인 에서 최종 획득 골드, 넥타 저장
		Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(plunderedGold, out restGold);
		Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(plunderedNectar, out restGold);

		BgObject bgTownHall = enemyPlayerData.bgData.cachedBgTownHall;
		//append town hall socialdata
		IBgPlunderable bgPlunderableObject = bgTownHall as IBgPlunderable;
		if(bgPlunderableObject != null)
		{
			Dictionary<string, object> socialData = enemyPlayerData.socialData.GetPlunderList(bgPlunderableObject.destroyedRatio);
			dic.Add("socialData", socialData);
		}

		// 남아있는 일반 군대 정보
		Dictionary<string, object> deployedTroop = new Dictionary<string, object>();
		TroopData tempTroopData = localPlayerData.troopData;
		bool isTrojanHorseDeployed = false;
		// Skips external troops, DONATION-type troops, donation-flagged troops and any troop
		// without a product table. The rest are counted per product id, in the same way as
		// destroyed buildings.
		foreach(var tempTroopObject in tempTroopData.deployedTroopObjects)
		{
			if (tempTroopObject.isExternal == true)
				continue;

			if(tempTroopObject.troopType == TroopType.DONATION)
				continue;
		
			if(tempTroopObject.isDonationTroop == true)
				continue;
			
			if(tempTroopObject.troopProductTable == null)
				continue;

			if(deployedTroop.ContainsKey(tempTroopObject.troopProductTable.id.ToString()) == true)
			{
				int count = deployedTroop.GetInt(tempTroopObject.troopProductTable.id.ToString());
				++count;
				deployedTroop[tempTroopObject.troopProductTable.id.ToString()] = count;
			}
			else
			{
				deployedTroop.Add(tempTroopObject.troopProductTable.id.ToString(), 1);
			}

			// The flag is set if any counted troop is a TROJANHORSE. Skipped troops never set it.
			if (tempTroopObject.troopType == TroopType.TROJANHORSE)
			{
				isTrojanHorseDeployed = true;
			}
		}
		dic.Add ("deployedTroop", deployedTroop);
		dic.Add("isTrojanHorseDeployed", isTrojanHorseDeployed);

		// 남아있는 영웅 정보
		List<string> deployedHero = new List<string>();
		HeroData tempHeroData = localPlayerData.heroData;
		foreach(var tempHeroObject in tempHeroData.deployedHeroObjects)
		{
			// Building the request has a side effect: each deployed hero's sleep start is stamped
			// with the current server timestamp.
			tempHeroObject.sleepStartTime = (long)JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			deployedHero.Add(tempHeroObject.id);
		}
		dic.Add ("deployedHero", deployedHero);

		//사망한 아군
		Dictionary<string, object> deadTroop = new Dictionary<string, object>();
		// Unlike the deployed-troop loop, this one skips only external and DONATION troops. Every
		// other dead troop must have a product table, or the id lookup throws.
		foreach(TroopObject to in Main.instance.attackController.deadTroopObjects)
		{
			if (to.isExternal == true)
				continue;

			if(to.troopType == TroopType.DONATION)
				continue;
			
			string troopId = to.troopProductTable.id.ToString();
			if(deadTroop.ContainsKey(troopId) == true)
			{
				int count = deadTroop.GetInt(troopId);
				++count;
				deadTroop[troopId] = count;
			}
			else
			{
				deadTroop.Add(troopId, 1);
			}
		}

		dic.Add("deadTroop", deadTroop);

		//무덤 정보

		List<Dictionary<string, object>> tombList = new List<Dictionary<string, object>>();
		List<BgObject> tombBgObjects = Main.instance.attackController.newTombsCreated;
		foreach(BgObject bgObject in tombBgObjects)
		{
			// Only BgTomb entries are sent. Each position is converted to tile coordinates in the
			// enemy base, and the list's key name comes from the replace-key table rather than a
			// literal.
			if(bgObject is BgTomb)
			{
				IntVector2 tilePos = enemyPlayerData.bgData.ConvertPosToTilePos(bgObject.position);
				Dictionary<string, object> _tombData = new Dictionary<string, object>();
				_tombData.Add ("isHero", (bgObject as BgTomb).isTombOwnerHero);
				List<float> _pos = new List<float>();
				_pos.Add(tilePos.x);
				_pos.Add(tilePos.y);
				_tombData.Add (OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), _pos);
				tombList.Add (_tombData);
			}
		}

		dic.Add ("tomb", tombList);

		//GuildHall Deployed Troop

		if (Main.instance.attackController.isDeployedDonationTroops)
		{
			// Nests counts as troop type name, then level string, then count; for example two
			// troops of one type at level 3 and one at level 5 give {type: {"3":2,"5":1}}.
			Dictionary<string, object> donationDeployedTroops = new Dictionary<string, object>();

			List<TroopObject> deployedTroopObjectsInDonation = Main.instance.attackController.deployedTroopObjectsInDonation;
			foreach(TroopObject to in deployedTroopObjectsInDonation)
			{
				string troopType = to.troopType.ToString();
				string troopLevel = to.troopProductTable.level.ToString();
				if(donationDeployedTroops.ContainsKey(troopType) == true)
				{
					// The stored value is the Dictionary<string,int> inserted in the else branch
					// below, so the as-cast gets back that same instance, and updating it updates
					// the outer entry.
					Dictionary<string, int> levelDic = donationDeployedTroops.GetObject(troopType) as Dictionary<string, int>;
					if(levelDic.ContainsKey(troopLevel) == true)
					{
						int count = levelDic.GetInt(troopLevel);
						count += 1;
						levelDic[troopLevel] = count;
					}
					else
					{
						levelDic.Add (troopLevel, 1);
					}
				}
				else
				{
					Dictionary<string, int> levelDic = new Dictionary<string, int>();
					levelDic.Add (troopLevel, 1);
					donationDeployedTroops.Add(troopType, levelDic);
				}
			}

			dic.Add ("deployedGuildTroop", donationDeployedTroops);
			// Sent only with guild troops, and it needs the local player's guild hall to be
			// cached.
			BgGuildHall guildHall = localPlayerData.bgData.cachedGuildHall;
			dic.Add ("guildhallLevel", guildHall.bgProductTable.level);
		}

		// Counts the defender's donation troops from the current battle controller, not the attack
		// controller. Only troops whose isAlive is false are counted, in the same type then level
		// shape as above.
		if(Main.instance.currentBattleController.deployedTroopObjectsInDonationForDefender.Count > 0){
			Dictionary<string, object> donationDeadTroops = new Dictionary<string, object>();
			List<TroopObject> deployedTroopObjectsInDonation = Main.instance.currentBattleController.deployedTroopObjectsInDonationForDefender;
			foreach(TroopObject to in deployedTroopObjectsInDonation)
			{
				if(to.isAlive == false){
					
					string troopType = to.troopType.ToString();
					string troopLevel = to.troopProductTable.level.ToString();
					if(donationDeadTroops.ContainsKey(troopType) == true)
					{
						Dictionary<string, int> levelDic = donationDeadTroops.GetObject(troopType) as Dictionary<string, int>;
						if(levelDic.ContainsKey(troopLevel) == true)
						{
							int count = levelDic.GetInt(troopLevel);
							count += 1;
							levelDic[troopLevel] = count;
						}
						else
						{
							levelDic.Add (troopLevel, 1);
						}
					}
					else
					{
						Dictionary<string, int> levelDic = new Dictionary<string, int>();
						levelDic.Add (troopLevel, 1);
						donationDeadTroops.Add(troopType, levelDic);
					}
				}
			}
			dic.Add("DEADTROOPS_IN_GUILDHALL",donationDeadTroops);
		}

		// The serialized replay goes with the result. ResponseAttackResult flushes it after the
		// reply.
		string data = ReplayManager.instance.serializedReplayRecordingData;	
		dic.Add ("replayData", data);

		dic.Add("hp",RenriVo.Base.RenriVoUtility.hp);

		// The caller's delegate travels as the callback object and is invoked by
		// ResponseAttackResult with the parsed server values.
		Request ("/game/attackend", new WWWCallback (ResponseAttackResult, attackResultCallback), dic);

	}

	/// <summary>
	/// On a server error it returns at once: the delegate is not called, the replay is not flushed
	/// and the progress dialog stays. On success each known key is copied when present, and absent
	/// keys leave the parameter's defaults.
	/// </summary>
	public void ResponseAttackResult(WWWItem item, object callbackObject)
	{
		if (CheckServerError(item) == false)
		{
			return;
		}

		AttackController.AttackResultServerParam attackResultServerParam = new AttackController.AttackResultServerParam();

		Dictionary<string, object> recvData = item.objDownloaded as Dictionary<string,object>;
		if (recvData != null)
		{
			if (recvData.ContainsKey("rewards"))
			{
				attackResultServerParam.rewards = new List<AttackController.AttackReward>();

				Dictionary<string,object> _rewards = recvData.GetObject("rewards") as Dictionary<string,object>;
				// Rewards are read only at the fixed keys "0", "1" and "2", in that order. Missing
				// keys are skipped, so the list holds zero to three entries and other keys are
				// ignored.
				if(_rewards.ContainsKey("0"))
				{
					AttackController.AttackReward attackReward0 = this.ParseAttackReward(_rewards.GetObject("0") as Dictionary<string,object>);
					attackResultServerParam.rewards.Add(attackReward0);
				}
				
				if (_rewards.ContainsKey("1"))
				{
					AttackController.AttackReward attackReward1 = this.ParseAttackReward(_rewards.GetObject("1") as Dictionary<string,object>);
					attackResultServerParam.rewards.Add(attackReward1);
				}
				
				if (_rewards.ContainsKey("2"))
				{
					AttackController.AttackReward attackReward2 = this.ParseAttackReward(_rewards.GetObject("2") as Dictionary<string,object>);
					attackResultServerParam.rewards.Add(attackReward2);
				}
			}

			if (recvData.ContainsKey("next_fever"))
			{
				attackResultServerParam.next_fever = recvData.GetBool("next_fever");
			}

			if(recvData.ContainsKey("trophy_result"))
			{
				attackResultServerParam.trophyToAdd = recvData.GetInt("trophy_result");
			}

			if(recvData.ContainsKey("defender_th_lv"))
			{
				attackResultServerParam.defenderTownhallLevel = recvData.GetInt("defender_th_lv");
			}

			if(recvData.ContainsKey("heroes"))
			{
				Dictionary<string, int> _heroes = new Dictionary<string, int>();

				Dictionary<string,object> heroesINFO = recvData.GetObject("heroes") as Dictionary<string,object>;
				// Maps hero id to the EXP value, using 0 when EXP is absent. Entries with an empty
				// id are dropped.
				foreach(var heroKeyVal in heroesINFO)
				{
					string _heroId = heroKeyVal.Key;
					int _expNumber = 0;
					Dictionary<string,object> heroINFO = heroKeyVal.Value as Dictionary<string,object>;
					if(heroINFO.ContainsKey("EXP"))
					{
						_expNumber = heroINFO.GetInt("EXP");
					}

					if(!string.IsNullOrEmpty(_heroId))
					{
						_heroes.Add(_heroId,_expNumber);
					}
				}

				attackResultServerParam.deployedHeroExpList = _heroes;
			}

			if (recvData.ContainsKey("gold"))
			{
				attackResultServerParam.finalGold = recvData.GetInt("gold");
			}

			if (recvData.ContainsKey("nectar"))
			{
				attackResultServerParam.finalNectar = recvData.GetInt("nectar");
			}

			if(recvData.ContainsKey("attack_event_type"))
			{
				// The server's integer is cast straight to BattleController.EventType.
				attackResultServerParam.eventType = (BattleController.EventType) recvData.GetInt("attack_event_type");
			}
		}
		
		
		// The delegate runs even when the body was not a dictionary, and then gets a parameter
		// with only default values.
		if (callbackObject != null)
		{
			(callbackObject as AttackController.AttackResultDelegate)(attackResultServerParam);
		}
				
		ReplayManager.instance.FlushSerialziedData();
		NguiController.instance.HideProgressDialog();
	}

	/// <summary>
	/// Only the first key found is read, in the order nectar, gold, expstone, voucher, equipment,
	/// heroVoucher; {"gold":100,"nectar":50} yields a reward with nectar 50 and no gold. Id-based
	/// rewards with an empty string leave their field unset.
	/// </summary>
	private AttackController.AttackReward ParseAttackReward(Dictionary<string,object> rewardInfo)
	{
		AttackController.AttackReward _retObj = new AttackController.AttackReward();

		if(rewardInfo.ContainsKey("nectar"))
		{
			_retObj.nectar = rewardInfo.GetInt("nectar");
		}
		else if(rewardInfo.ContainsKey("gold"))
		{
			_retObj.gold = rewardInfo.GetInt("gold");
		}
		else if(rewardInfo.ContainsKey("expstone"))
		{
			_retObj.expstone = rewardInfo.GetInt("expstone");
		}
		else if(rewardInfo.ContainsKey("voucher"))
		{
			string voucherId = rewardInfo.GetString("voucher");
			if(!string.IsNullOrEmpty(voucherId))
			{
				_retObj.voucher = HeroTable.instance.GetHeroEquipmentVoucherTable(voucherId);
			}
		}
		else if(rewardInfo.ContainsKey("equipment"))
		{
			string equipmentId = rewardInfo.GetString("equipment");
			if(!string.IsNullOrEmpty(equipmentId))
			{
				_retObj.equipment = HeroTable.instance.GetEquipmentProductTable(equipmentId);
			}
		}
		else if(rewardInfo.ContainsKey("heroVoucher"))
		{
			string voucherId = rewardInfo.GetString("heroVoucher");
			if(!string.IsNullOrEmpty(voucherId))
			{
				_retObj.heroVoucher = HeroTable.instance.GetHeroSummonVoucherTable(voucherId);
			}
		}
		return _retObj;
	}

	/// <summary>
	/// As with revenge battles, -1 leaves battle_id out of the request.
	/// </summary>
	public void RequestMatchingEnd(DelegateCallbackObject2 callbackFunction, long enemyUid, int battleLogId)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("prev_uid", enemyUid);
        if (battleLogId != -1) dic.Add("battle_id", battleLogId);

		Request("/game/matchingend", new WWWCallback(ResponseMatchingEnd, callbackFunction), dic);
	}

	/// <summary>
	/// The delegate gets null on both paths, so callers learn only that the call finished. The
	/// progress dialog is hidden here only after a successful reply.
	/// </summary>
	public void ResponseMatchingEnd(WWWItem item, object callbackObject)
	{
		if (CheckServerError(item) == false)
		{
			if (callbackObject != null)
			{
				(callbackObject as DelegateCallbackObject2)(null);
            }
            return;
		}

		item.Unload();

		if (callbackObject != null)
		{
			(callbackObject as DelegateCallbackObject2)(null);
		}
		NguiController.instance.HideProgressDialog();
	}

	public void RequestDailyReward()
	{
		Request("/game/dailyreward", new WWWCallback(ResponseDailyReward));
	}
	
	/// <summary>
	/// Builds the daily reward list and pushes DailyRewardWindow, and may also push
	/// NewUserDailyRewardWindow for an accumulated-reward day.
	/// </summary>
	public void ResponseDailyReward(WWWItem item)
	{
		if(CheckServerError(item) == false)
		{

            return;
        }

        Dictionary<string, object> recvData = item.objDownloaded as Dictionary<string,object>;
		item.Unload();
		
		if(recvData != null)
		{
			int maxSelectBox = 0;
			int continuous_cnt = 0;
			int total_cnt = 0;
			bool isView = false;
			List<DailyRewardWindow.DailyReward> dailyRewardList = new List<DailyRewardWindow.DailyReward>();	
			if(recvData.ContainsKey("rewards"))
			{
				Dictionary<string, object> rewards = recvData.GetObject("rewards") as Dictionary<string, object>;

                // With no rewards, the next check time is set to the current server time plus the
                // time left until midnight; for example 1000 plus 3600 gives 4600.
                if (rewards == null || rewards.Count == 0)
                {
                    NguiController.instance.HideProgressDialog();

                    Main.instance.myPlayerDataManager.dailyRewardReceiveTime = (long)JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + (long)JWWW.instance.serverTimestamp.GetRemainingMidnightTimestamp();
            
                    return;
                }

				if(rewards.ContainsKey("max_select_box"))
				{
					maxSelectBox =  rewards.GetInt("max_select_box");
				}

				if(rewards.ContainsKey("continuous_cnt"))
				{
					continuous_cnt =  rewards.GetInt("continuous_cnt");
				}
				// cnt is the total count, and it controls the accumulated-reward window below.
				if(rewards.ContainsKey("cnt"))
				{
					total_cnt =  rewards.GetInt("cnt");
				}
				else
				{
					total_cnt = 0;
				}

				if(rewards.ContainsKey("view"))
				{
					isView =  rewards.GetBool("view");
				}
				
				if(rewards.ContainsKey("box"))
				{
					Dictionary<string, object> boxs = rewards.GetObject("box") as Dictionary<string, object>;
					// Box keys "0" through "8" are tried, and BoxReward appends one entry for each
					// key that is present.
					for(int i = 0; i < 9; i++)
					{
						this.BoxReward(boxs, i.ToString(), dailyRewardList);
					}

					// Fewer than nine boxes means no window opens, and this return also skips the
					// HideProgressDialog call at the end.
					if(dailyRewardList.Count < 9)
					{
						return;
					}				
				

					DailyRewardWindow.InitArguments data = new DailyRewardWindow.InitArguments();					
					data.maxSelectBox = maxSelectBox;
					data.continuous_cnt = continuous_cnt;
					data.dailyRewardList = dailyRewardList;
					data.total_cnt = total_cnt;
					data.view = isView;

					WindowManager.instance.PushWindow<DailyRewardWindow>(data);

					if(data.view && total_cnt > 0)
					{
						AccumulatedRewardTable tempTable = null;
						// Looks up table keys 1 to Count and opens the accumulated window for the
						// first entry whose day equals total_cnt; with total_cnt 7, an entry with
						// day 7 opens it with totalCount 7.
						for (int i = 0; i < BasicTable.instance.accumulatedRewardTable.Count; i++)
						{
							if(BasicTable.instance.accumulatedRewardTable.TryGetValue(i+1, out tempTable) == true)
							{
								if(tempTable.day == total_cnt)
								{
									NewUserDailyRewardWindow.InitArguments param;
									param = new NewUserDailyRewardWindow.InitArguments();
									param.totalCount = total_cnt;
									WindowManager.instance.PushWindow<NewUserDailyRewardWindow>(param);
									break;
								}

							}
						}
					}
				}
			}
		}
		
		NguiController.instance.HideProgressDialog();
	}
	
	/// <summary>
	/// Checks gold, then nectar, then gem, and each later match overwrites type and count, so a box
	/// with both gold and gem becomes a gem reward. An entry is appended even when none of the
	/// three keys exists, with default type and count.
	/// </summary>
	void BoxReward(Dictionary<string, object> box, string key, List<DailyRewardWindow.DailyReward> dailyRewardList)
	{
		if(box.ContainsKey(key))
		{			
			Dictionary<string, object> reward = box[key] as Dictionary<string, object>;
			DailyRewardWindow.DailyReward dailyReward = new DailyRewardWindow.DailyReward();
            if (reward.ContainsKey("gold"))
            {
                dailyReward.inboxItemType = InboxItemType.GOLD;
                dailyReward.count = reward.GetInt("gold");

            }

            if (reward.ContainsKey("nectar"))
            {
                dailyReward.inboxItemType = InboxItemType.NECTAR;
                dailyReward.count = reward.GetInt("nectar");
            }

            if (reward.ContainsKey("gem"))
            {
                dailyReward.inboxItemType = InboxItemType.GEM;
                dailyReward.count = reward.GetInt("gem");
            }

            dailyRewardList.Add(dailyReward);
		}
	}
	
	public void RequestNewUserDailyReward()
	{
	}
	
	private void ResponseNewUserDailyReward(WWWItem item)
	{
		if(CheckServerError(item) == false)
		{
			return;
		}

		Dictionary<string, object> recvData = item.objDownloaded as Dictionary<string,object>;
		item.Unload();
	}
	
	/// <summary>
	/// Sends the nickname with the device's time zone name and country code.
	/// </summary>
	public void RequestTutorialEnd(string nickName, TutorialController.TutorialEndResultDelegate callback)
	{
		Dictionary<string,object> dic = new Dictionary<string, object>();
		dic.Add ("nickname", nickName);
		string offset = Main.GetTimeZoneInfo ();

		dic.Add ("timezone_name", offset);
		dic.Add ("cn" , UnityPluginManager.instance.GetCountryCode()); // Country Code.
		Request("/game/tutorialend", new WWWCallback(ResponseTutorialEnd, callback), dic);		
	}

	public void ResponseTutorialEnd(WWWItem item, object callback)
	{
		
		// Success or failure, the server dictionary is handed to the callback with errorcode and
		// isSuccess added. A null body is replaced by an empty dictionary.
		Dictionary<string, object> recvData = item.objDownloaded as Dictionary<string, object>;
		if (recvData == null)
			recvData = new Dictionary<string, object>();
		if (callback != null)
		{
			if(CheckServerError(item) == false)
			{
				recvData.Add ("errorcode", item.gameServerResponseError);
				recvData.Add ("isSuccess", false);
				(callback as TutorialController.TutorialEndResultDelegate)(recvData);
			}
			else
			{
				recvData.Add ("errorcode", 0);
				recvData.Add ("isSuccess", true);
				(callback as TutorialController.TutorialEndResultDelegate)(recvData);
			}
		}
		item.Unload();
		NguiController.instance.HideProgressDialog();		
	}
	
	/// <summary>
	/// Writes the three notification toggles in a single request.
	/// </summary>
	public void RequestPushSetting(bool isBattle, bool isGuild, bool isEvent)
	{
		Dictionary<string,object> senddata = new Dictionary<string, object>();
		senddata.Add ("noti_battle", isBattle);
		senddata.Add ("noti_guild", isGuild);
		senddata.Add ("noti_event", isEvent);
		Request("/game/setting/write", new WWWCallback(ResponseSetting), senddata);
	}
	
	/// <summary>
	/// The progress dialog is hidden only when the reply has no error.
	/// </summary>
	public void ResponseSetting(WWWItem item)
	{
		if(CheckServerError(item) == false)
		{
			return;
		}
		NguiController.instance.HideProgressDialog();	
	}
	
	public void RequestFriendBoostingResourceRead(DelegateCallbackObjectData callbackFunction)
	{
		// With the action log on, no request is sent here. The path, callback and an empty
		// parameter set are stored in shared fields, and SyncActionLogData is started with
		// ResponseActionLogSync as its callback.
		if (isActionLog) {
			tempProtocalName = "/friend/resource/read";
			tempCallbackObjectData = callbackFunction;
			tempDicData = null;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		} else {
			Request("/friend/resource/read", new WWWCallback(ResponseFriendBoostingResourceRead, callbackFunction));
		}
	}

	/// <summary>
	/// Copies the socialData block into the local player's social data; it must be present, since
	/// it is dereferenced without a check. The version is updated only when sent, while both
	/// resource levels are always overwritten.
	/// </summary>
	public void ResponseFriendBoostingResourceRead(WWWItem item, object callbackFunction)
	{
		if(CheckServerError(item) == false)
		{
			(callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		Dictionary<string, object> recvData = item.objDownloaded as Dictionary<string,object>;
		item.Unload();
		
		Dictionary<string, object> socialData = recvData.GetObject("socialData") as Dictionary<string, object>;
		SocialData currentSocialData = Main.instance.myPlayerDataManager.playerData.socialData;

		if(socialData.ContainsKey("SOCIALDATA_VERSION"))
			currentSocialData.version = socialData.GetInt("SOCIALDATA_VERSION");

		currentSocialData.socialResourceGoldLevel = socialData.GetInt("SOCIAL_RESOURCE_GOLD_LEVEL");
		currentSocialData.socialResourceNectarlevel = socialData.GetInt("SOCIAL_RESOURCE_NECTAR_LEVEL");
		if(socialData.ContainsKey("BOOSTING"))
		{
			List<object> boosting = socialData.GetObject("BOOSTING") as List<object>;
			
			// The list is cleared and rebuilt, so only entries from this reply remain. Index is
			// each entry's position in the server list.
			currentSocialData.boostingDataList.Clear();
			int mySocialBoostingCount = 0;
			int totalSocialBoostingCount = 0;
			for(int i = 0; i < boosting.Count; i++)
			{
				Dictionary<string, object> input = boosting[i] as Dictionary<string, object>;
				SocialBoostingData boostingData = new SocialBoostingData();
				boostingData.Index = i;
				boostingData.isMine = input.GetBool("isMy");
				boostingData.boostingTime = input.GetLong("bt");
				boostingData.fuid = input.GetInt("fuid");
				boostingData.level = input.GetInt("lv");
				boostingData.nickname = input.GetString("nick");
				boostingData.type = input.GetString("type");
				boostingData.resourceValue = input.GetInt("value");
				boostingData.guildUid = input.GetLong("guild_uid");
				boostingData.guildName = input.GetString("guild_name");
				boostingData.guildTextureId = input.GetString("guild_symbol");
				currentSocialData.boostingDataList.Add(boostingData);
				// The total counts every entry, and the own count only those flagged isMy; three
				// entries with one flagged give total 3 and own 1.
				++totalSocialBoostingCount;
				if(boostingData.isMine)
					++mySocialBoostingCount;
			}
			currentSocialData.mySocialBoostingCount = mySocialBoostingCount;
			currentSocialData.totalSocialBoostingCount = totalSocialBoostingCount;
		}
		
		if (callbackFunction != null)
		{
	        (callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, recvData);
		}
		NguiController.instance.HideProgressDialog();	
	}
	
	public void RequestFriendVisit(long friendUid, DelegateCallbackObjectData callbackFunction)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("target_uid", friendUid);
		// Like the resource read, but the target uid dictionary is kept too, for use once the sync
		// finishes.
		if (isActionLog) {
			tempProtocalName = "/game/visitread";
			tempCallbackObjectData = callbackFunction;
			tempDicData = dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		} else {
			Request("/game/visitread", new WWWCallback(ResponseFriendVisit, callbackFunction), dic);
		}
	}
	
	
	/// <summary>
	/// Hands the raw reply dictionary to the caller without parsing it.
	/// </summary>
	public void ResponseFriendVisit(WWWItem item, object callbackFunction)
	{
		if(CheckServerError(item) == false)
		{
			(callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		Dictionary<string, object> recvData = item.objDownloaded as Dictionary<string,object>;
		
		item.Unload();

		if (callbackFunction != null)
		{
			(callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, recvData);
		}
		NguiController.instance.HideProgressDialog();
	}
	
	public void RequestFriendBoosting(long friendUid, string resource_type, int resource_value, DelegateCallbackObjectData callbackFunction)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add ("friend_uid", friendUid);
		dic.Add ("resource_type", resource_type);
		dic.Add ("resource_value", resource_value);

		Request("/friend/boosting", new WWWCallback(ResponseFriendBoosting, callbackFunction), dic);
	}

	/// <summary>
	/// The callback's data is a bool: false on a server error and true on success.
	/// </summary>
	public void ResponseFriendBoosting(WWWItem item, object callbackFunction)
	{
		if(CheckServerError(item) == false)
		{
			(callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, false);
			return;
		}
		item.Unload();
		if (callbackFunction != null)
		{
			(callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, true);
		}
		NguiController.instance.HideProgressDialog();
	}

	public void RequestFriendFind(string nickname, DelegateCallbackObjectData callbackFunction)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add ("nick", nickname);
		Request("/friend/find_nick", new WWWCallback(ResponseFriendFind, callbackFunction),dic);
	}
	
	/// <summary>
	/// Turns find_data into FriendInfo entries; when the key is absent the caller gets an empty
	/// list, not null.
	/// </summary>
	public void ResponseFriendFind(WWWItem item, object callbackFunction)
	{
		if(CheckServerError(item) == false)
		{
			(callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		Dictionary<string, object> recvData = item.objDownloaded as Dictionary<string,object>;
		item.Unload();

		List<FriendInfo> friend = new List<FriendInfo>();

		if (recvData.ContainsKey("find_data"))
		{
			List<object> findList = recvData.GetObject("find_data") as List<object>;
			
			for(int i = 0; i < findList.Count; i++)
			{
				Dictionary<string, object> input = findList[i] as Dictionary<string, object>;
				FriendInfo data = new FriendInfo();
				data.level = input.GetInt("level");
				data.nick = input.GetString("nick");
				data.trophy = input.GetInt("trophy");
				data.uid = input.GetInt("uid");
                data.guildUid = input.GetLong("guild_uid");
	            data.guildName = input.GetString("guild_name");
	            data.guildTextureId = input.GetString("guild_symbol");
				friend.Add(data);
			}
		}
			
		if (callbackFunction != null)
		{
			(callbackFunction as DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, friend);
		}
		NguiController.instance.HideProgressDialog();
	}
}
