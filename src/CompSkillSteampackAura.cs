/*
 * Boosts the movement speed of the hero's qualifying friendly troops within range and applies a
 * steampack attack-interval effect to them. The structure matches the shield aura: each Update
 * releases troops that left range or died, restoring orgMovementSpeed, then boosts untracked
 * qualifying troops in range. The boost adds the product table's movementSpeed times
 * movementSpeedIncreaseRate to orgMovementSpeed. For example, a table speed of 2 and a rate of 0.5
 * give orgMovementSpeed + 1.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Troop;

public class CompSkillSteampackAura : CompSkillObject {
	private Player.Skill.SkillSteampackAuraTable skillTable;
	
	private GameObject _passiveRangeEffectGo;

	/// <summary>
	/// A single value shared by all troops. ApplySkill sets it before PlayEffect passes it to
	/// Steampack, so that call order must be kept.
	/// </summary>
	private float _attackIntervalWithdrawRate;
	/// <summary>
	/// Troops currently boosted. Membership stops Update from stacking the boost each frame.
	/// </summary>
	private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();
	
	public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable) {
		base.Init(heroObject, skillTable);
		this.skillTable = skillTable as Player.Skill.SkillSteampackAuraTable;
		// passive range effect
		if(IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath)) {
			GameObject effectGo = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
			if(effectGo != null) {
				_passiveRangeEffectGo = Instantiate(effectGo, heroObject.position, Quaternion.identity) as GameObject;
				if(_passiveRangeEffectGo == null)	return;
				if(heroObject.compHeroObject == null)	return;
				Vector3 applyRange = new Vector3(this.skillTable.range, 1.0f, this.skillTable.range);
				_passiveRangeEffectGo.transform.localScale = applyRange;
				_passiveRangeEffectGo.SetActive(false);
			}
			else	{
				Debug.LogError("can't find skill Effect :" + skillTable.name);
			}
		}
		
	}
	
	public override void Arrange() {
		base.Arrange();
	}
	
	protected override void Update() {
		ResetTroopState(); // 스킬 범위가 넘었거나 계속 체크.
		
		// 범위에 유니트만 적용
		List<TroopObject> myTroopObjects = heroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(heroObject.position, skillTable.range);
		foreach(TroopObject item in myTroopObjects)	{
			if(IsTargetQualified(item) == false)	continue;
			
			if(_affectedTroopObjects.Contains(item) == true)	continue;
			
			ApplySkill(item);
		}
	}
	
	void LateUpdate ()	{
		if(_passiveRangeEffectGo != null)	{
			if(heroObject.isDeployed)	{
				_passiveRangeEffectGo.transform.position = heroObject.compHeroObject.transform.position;

				if(_passiveRangeEffectGo.activeSelf == false)	{
					_passiveRangeEffectGo.SetActive(true);
				}	
			}
		}
	}
	
	protected void OnDestroy(){
		ResetTroopState();
		RemoveAllEffect();
		
		if(_passiveRangeEffectGo != null)	{
			Destroy(_passiveRangeEffectGo);
		}
	}
	
	private void ResetTroopState()	{
		// The loop runs backwards so that RemoveAt does not shift entries that are still
		// unchecked.
		for(int i = _affectedTroopObjects.Count - 1;i >= 0;i--)	{
			TroopObject item = _affectedTroopObjects[i];
			float distance = Vector3.Distance(heroObject.position, item.position);
			if(distance > skillTable.range || item.isAlive == false)	{
				// This clears the shared rate for every troop, but a troop that still has the
				// effect keeps the rate it was given earlier, and the next ApplySkill sets it
				// again.
				_attackIntervalWithdrawRate = 0f;
				item.movementSpeed = item.orgMovementSpeed;
				item.compTroopObject.StopEffect();
				
				_affectedTroopObjects.RemoveAt(i);
			}
		}
	}
	
	private void ApplySkill(TroopObject troopObject)	{
		float incAmount = troopObject.troopProductTable.movementSpeed * skillTable.movementSpeedIncreaseRate;
		_attackIntervalWithdrawRate = skillTable.attackIntervalWithdrawRate;
		
		// The boost is added to orgMovementSpeed rather than the current speed, so applying it
		// again cannot compound.
		troopObject.movementSpeed = troopObject.orgMovementSpeed + incAmount;
		PlayEffect(troopObject);
	}
	
	void PlayEffect(TroopObject troopObject)	{
		_affectedTroopObjects.Add(troopObject);
		
		troopObject.compTroopObject.PlayEffect();
		troopObject.compTroopObject.Steampack(_attackIntervalWithdrawRate);
	}
	/// <summary>
	/// Restores the stored base speed and stops the effect for every tracked troop, including those
	/// still in range during OnDestroy.
	/// </summary>
	void RemoveAllEffect()	{
		for(int i = 0;i < _affectedTroopObjects.Count;i++)	{
			_affectedTroopObjects[i].movementSpeed = _affectedTroopObjects[i].orgMovementSpeed;
			_affectedTroopObjects[i].compTroopObject.StopEffect();
		}
		_affectedTroopObjects.Clear();
	}
}
