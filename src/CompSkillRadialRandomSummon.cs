/*
 * Summons a prepared set of troops for the hero at random walkable points around a cast point.
 * Init asks the player's troop data to create the summoned troop objects for the table's
 * summonable troop types, passing a death callback only outside replay. Outside replay, UseSkill
 * shows the range marker and starts DeployTroop. That coroutine places one troop per summonDelay
 * and advances only when a placement succeeds. A timer started at the cast destructs every
 * still-alive summoned troop after troopLifeTime. OnDestroy deletes their shot pools and troop
 * game objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Troop;
using Player.Hero;

public class CompSkillRadialRandomSummon : CompSkillObject {
	public GameObject skillRangeEffectPrefab;
	private Vector3	_deployPosition;
	private int _summonIndex;
	private GameObject _skillRangeEffectGo;
	private Player.Skill.SkillRadialRandomSummonTable _skillTable;
	/// <summary>
	/// Filled in Init and deployed in list order, with _summonIndex marking the next troop to
	/// place.
	/// </summary>
	private List<Player.Troop.TroopObject> _summonedTroopList = new List<Player.Troop.TroopObject>();
	
	public override void Init(HeroObject heroObject, Player.Skill.SkillCommonTable skillTable) {
		base.Init(heroObject, skillTable);

		_skillTable = skillTable as Player.Skill.SkillRadialRandomSummonTable;
		_summonIndex = 0;

		if(skillRangeEffectPrefab != null)	{
			_skillRangeEffectGo = Instantiate(skillRangeEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			_skillRangeEffectGo.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			_skillRangeEffectGo.SetActive(false);
		}

		TroopData troopData = Main.instance.myPlayerDataManager.playerData.troopData;
		if(Main.instance.gameMode == Main.GameModeType.REPLAY)	{
			// Replay mode passes no death callback.
			_summonedTroopList = troopData.CreateSummonedTroopObjectList(heroObject.id, _skillTable.summonableTroops, null);
		}
		else	{
			_summonedTroopList = troopData.CreateSummonedTroopObjectList(heroObject.id, _skillTable.summonableTroops, Main.instance.currentBattleController.OnDeathMyTroop);
		}
		
		if(_summonedTroopList.Count == 0)	{
			Debug.LogWarning(heroObject.heroData.characterData.characterTable.name + " " + heroObject.heroData.characterData.level + "'s CompSkillRadialRandomSummon can't find matched troopClassType (" + string.Join(", ",_skillTable.summonableTroops.ToArray()) + ")");
		}
	}

	public override void Arrange() {
		base.Arrange();
	}

	/// <summary>
	/// Besides the base cleanup, the range marker is destroyed when forceDestruction is true and
	/// only hidden otherwise.
	/// </summary>
	public override void Destroy(bool forceDestruction = true) {
		base.Destroy(forceDestruction);
		
		if(_skillRangeEffectGo != null)	{
			if(forceDestruction)
				Object.Destroy (_skillRangeEffectGo);
			else
				_skillRangeEffectGo.SetActive(false);
		}
	}

	protected override void Awake()	{
		base.Awake();
	}
	
	protected override void Start()	{
		base.Start();
	}

	protected override void Update()	{
		base.Update();
		
	}
	
	protected void OnDestroy() {
		foreach(TroopObject item in _summonedTroopList)	{
			// A pool is deleted only for troops that have a shot prefab path, and only while a
			// JPool instance exists.
			if(!string.IsNullOrEmpty(item.troopProductTable.shotPrefabFullPath) && JPool.instance != null)	{
				JPool.instance.DeletePool(item.troopProductTable.shotName);
			}
			if(item.troopGo != null)	{
				Destroy(item.troopGo);
			}
		}
		
		_summonedTroopList.Clear();
    }
	
	public override void UseSkill(Vector3 pos) {
		base.UseSkill(pos);
		
		if(_skillRangeEffectGo != null)	{
			_skillRangeEffectGo.transform.position = pos;
			_skillRangeEffectGo.SetActive(true);
		}
		
		// Each cast walks the whole list again from the first troop.
		_summonIndex = 0;
		// In replay mode this method places no troops.
		if(Main.instance.gameMode != Main.GameModeType.REPLAY)	{
			StartCoroutine(DeployTroop(pos));
		}
	}
	
	IEnumerator DeployTroop(Vector3 pos)	{
		string timerKey = "uniqueKey" + pos;
		// The lifetime timer starts before any troop is placed, so later troops live for less than
		// troopLifeTime. For example, with summonDelay 0.5 and four troops, the last one appears
		// at 2 s and is removed along with the rest at troopLifeTime.
		TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnTroopLifeTimeDone, null, (long)(_skillTable.troopLifeTime*1000) );
		
		TroopData troopData = Main.instance.myPlayerDataManager.playerData.troopData;
		while (_summonIndex < _summonedTroopList.Count)	{
			// The wait comes before every placement, including the first.
			yield return new WaitForSeconds(_skillTable.summonDelay);
			
			// 배틀이 끝나도 여기서 생성하고 있음. 배틀이 끝나고 컨트롤러가 지워져서 참조 에러남.			
			if(Main.instance.currentBattleController != null && Main.instance.currentBattleController.isEndBattle)	{
				yield break;
			}
			
			Vector3 deployPos = pos;
			// The random offset lies within a square of half-width range and is then moved to a
			// walkable position.
			deployPos.x += Random.Range(-_skillTable.range, _skillTable.range);
			deployPos.z += Random.Range(-_skillTable.range, _skillTable.range);
			deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);
			
			TroopObject captureCandidate = _summonedTroopList[_summonIndex];
			// A troop still deployed from an earlier cast is re-arranged as an ArmyShip troop
			// before it is deployed again.
			if(captureCandidate.isDeploy)	{
				captureCandidate.ArrangeData(true, TroopObject.OwnedType.ArmyShip);
			}
			
			troopData.DeployExternalTroopObject(captureCandidate);
			
			// On failure the index stays put, so the same troop is tried again after the next
			// delay.
			if(CreateTroopGoWithEffect(captureCandidate, deployPos))	{
				_summonIndex++;
			}
		}
		
		// The range marker is hidden 5 seconds after the last troop is placed.
		yield return new WaitForSeconds(5.0f);
		
		if(_skillRangeEffectGo != null)	{
			_skillRangeEffectGo.SetActive(false);
		}
	}
	
	/// <summary>
	/// On success this records a replay DEPLOY command, activates and positions the troop, and
	/// marks it deployed. It then sends the LOST_TARGET transition so the troop picks a target
	/// again, and plays the deploy sound and a spawn effect, using the fever variant in attack mode
	/// with fever on. Without a troop component it shows a warning sound and a 5-second system
	/// message and returns false.
	/// </summary>
	bool CreateTroopGoWithEffect(TroopObject troopObject, Vector3 pos)	{
		bool success = true;
		if(troopObject != null && troopObject.compTroopObject != null)	{
			ReplayManager.instance.Record(Player.Replay.ReplayCommand.DEPLOY, (troopObject as TroopObject).compTroopObject, null, pos);
		
			troopObject.compTroopObject.gameObject.SetActive(true);
			
			troopObject.transformTroop.position = pos;
			troopObject.isDeploy = true;
			
			//리셋 애니메이션 (lost target 트리거 오면 다시 달림)
			troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, true);
			
			if(Settings.instance.sound && AudioController.IsValidAudioID(troopObject.troopProductTable.deploySoundId))
			{
				AudioController.Play(troopObject.troopProductTable.deploySoundId, Settings.instance.soundVolume, 0.0f, 0.0f);
			}
			
			if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode && Main.instance.gameMode == Main.GameModeType.ATTACK)	{
				JEffect.instance.Play("Troop_Spawn_fever", pos, Quaternion.identity, Vector3.one);
			}
			else	{
				JEffect.instance.Play("Troop_Spawn", pos, Quaternion.identity, Vector3.one);
			}
		}
		else	{
			if(Settings.instance.sound && AudioController.IsValidAudioID("Warning")) {
				AudioController.Play("Warning");
			}
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ChooseOtherTroop), 5f);
			success = false;
		}
		
		return success;
	}
	
	/// <summary>
	/// Only troops that are still alive are destructed.
	/// </summary>
	void OnTroopLifeTimeDone(object arg) {
		foreach (var troopObject in _summonedTroopList)
		{
			if(troopObject.isAlive)
				troopObject.compTroopObject.Destruct();
		}
	}
}
