/*
 * Gives the hero's qualifying, alive, deployed friendly troops within range a damage reduction
 * rate while they stay near the hero. Every Update first releases troops that have left range or
 * died, then applies the rate to qualifying troops in range that are not yet tracked. LateUpdate
 * keeps the optional range marker centred on the deployed hero. OnDestroy releases every tracked
 * troop and destroys the marker.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Troop;

public class CompSkillShieldAura : CompSkillObject {
	private Player.Skill.SkillShieldAuraTable skillTable;
	
	private GameObject _passiveRangeEffectGo;

	/// <summary>
	/// Troops currently holding the reduction. Membership stops Update from applying it again each
	/// frame.
	/// </summary>
	private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();
	
	public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable) {
		base.Init(heroObject, skillTable);
		this.skillTable = skillTable as Player.Skill.SkillShieldAuraTable;
		// passive range effect
		if(IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath)) {
			GameObject effectGo = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
			if(effectGo != null)	{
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
			// The marker is shown once the hero is deployed and then follows it every frame.
			if(heroObject.isDeployed)	{
				_passiveRangeEffectGo.transform.position = heroObject.compHeroObject.transform.position;

				if(_passiveRangeEffectGo.activeSelf == false)	{
					_passiveRangeEffectGo.SetActive(true);
				}	
			}
		}
	}
	
	protected void OnDestroy()	{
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
				// The rate is reset to 0, not to a stored earlier value.
				item.damageReductionRate = 0;
				item.compTroopObject.StopEffect();

				_affectedTroopObjects.RemoveAt(i);
			}
		}
	}
	
	private void ApplySkill(TroopObject troopObject)	{
		troopObject.damageReductionRate = skillTable.damageReductionRate;
		PlayEffect(troopObject);
	}
	void PlayEffect(TroopObject troopObject)	{
		_affectedTroopObjects.Add(troopObject);
		
		troopObject.compTroopObject.PlayEffect();
	}
	/// <summary>
	/// Runs after ResetTroopState in OnDestroy, so it also releases troops that are still in range
	/// and alive.
	/// </summary>
	void RemoveAllEffect()	{
		for(int i = 0;i < _affectedTroopObjects.Count;i++)	{
			_affectedTroopObjects[i].damageReductionRate = 0;
			_affectedTroopObjects[i].compTroopObject.StopEffect();
		}
		_affectedTroopObjects.Clear();
	}
}
