/*
 * Heals the hero's own deployed troops within a radius in timed pulses, and keeps an effect
 * running on each healed troop while it stays in range. Each frame Update first drops troops that
 * died or left range, then counts toward the next pulse. _affectedTroopObjects records which
 * troops have a running effect, and OnDestroy stops every one of them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player;
using Player.Skill;
using Player.Troop;

public class CompSkillHealAura : CompSkillObject
{
	///////////////////////////////////////////////////////////
	// variables

	private SkillHealAuraTable skillTable;

	private GameObject _passiveRangeEffectGo;
	private float deltaTime;
	/// <summary>
	/// Each troop is added at most once, by PlayEffect, and removed by ResetTroopState or
	/// RemoveAllEffect.
	/// </summary>
	private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();


	///////////////////////////////////////////////////////////
	// init

	public override void Init (HeroObject heroObject, SkillCommonTable skillTable)
	{
		base.Init(heroObject, skillTable);

		this.skillTable = skillTable as SkillHealAuraTable;

		if (IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath)) {
			GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
			if (prefab != null) {
				_passiveRangeEffectGo = Instantiate(prefab, heroObject.position, Quaternion.identity) as GameObject;

				if (_passiveRangeEffectGo == null) {
					return;
				}

				if (heroObject.compHeroObject == null) {
					return;
				}

				// Scaled by range on x and z only; hidden until LateUpdate sees the hero deployed.
				Vector3 scale = new Vector3(this.skillTable.range, 1f, this.skillTable.range);
				_passiveRangeEffectGo.transform.localScale = scale;
				_passiveRangeEffectGo.SetActive(false);
			}
		}
	}

	public override void Arrange ()
	{
		base.Arrange();
	}


	///////////////////////////////////////////////////////////
	// behaviour

	protected override void Update ()
	{
		ResetTroopState();

		// skill
		deltaTime += Time.deltaTime;
		if (deltaTime >= skillTable.timeBetweenPulses) {
			List<TroopObject> troopObjectList = heroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(heroObject.position, skillTable.range);

			// Reset to zero rather than reduced, so leftover time is dropped: with 1 s between
			// pulses and 0.4 s frames, the total reaches 1.2, one pulse fires, and the next count
			// starts from 0.
			deltaTime = 0f;

			foreach (var each in troopObjectList) {
				if (IsTargetQualified(each) == false) {
					continue;
				}

				// The effect starts once per stay in range, while healing repeats every pulse.
				if (_affectedTroopObjects.Contains(each) == false) {
					PlayEffect(each);
				}

				ApplySkill(each);
			}
		}
	}

	void LateUpdate ()
	{
		if (_passiveRangeEffectGo != null && heroObject.isDeployed) {
			_passiveRangeEffectGo.transform.position = heroObject.compHeroObject.transform.position;
			if (_passiveRangeEffectGo.activeSelf == false) {
				_passiveRangeEffectGo.SetActive(true);
			}
		}
	}

	protected void OnDestroy ()
	{
		ResetTroopState();
		RemoveAllEffect();
		if (_passiveRangeEffectGo != null) {
			Destroy(_passiveRangeEffectGo);
		}
	}

	void ResetTroopState ()
	{
		TroopObject troopObject;
		// Runs backwards so RemoveAt does not shift entries still to be checked.
		for (int i = _affectedTroopObjects.Count-1; i >= 0; i--) {
			troopObject = _affectedTroopObjects[i];

			float distance = Vector3.Distance(heroObject.position, troopObject.position);
			if (distance > skillTable.range || troopObject.isAlive == false) {
				troopObject.compTroopObject.StopEffect();
				_affectedTroopObjects.RemoveAt(i);
			}
		}
	}


	///////////////////////////////////////////////////////////
	// skill

	void ApplySkill (TroopObject troopObject)
	{
		// Heal is truncated to an int, then capped: hp 90, heal 20.7, maxHp 100 gives 110, clamped
		// to 100.
		troopObject.hp = Mathf.Clamp(troopObject.hp + (int)skillTable.healingPerPulse, 0, troopObject.maxHp);
	}


	///////////////////////////////////////////////////////////
	// effect

	void PlayEffect (TroopObject troopObject)
	{
		_affectedTroopObjects.Add(troopObject);
		troopObject.compTroopObject.PlayEffect();
	}

	void RemoveAllEffect ()
	{
		for (int i = 0; i < _affectedTroopObjects.Count; i++) {
			_affectedTroopObjects[i].compTroopObject.StopEffect();
		}

		_affectedTroopObjects.Clear();
	}
}
