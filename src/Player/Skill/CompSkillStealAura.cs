/*
 * Passive aura that raises the attack damage of the hero's own troops within range while their
 * current target is IBgPlunderable. Init can load a range-marker prefab, scale it to the range and
 * hide it; LateUpdate shows it and keeps it on the hero once deployed. Each Update first releases
 * troops that left range or died and restores their base damage. It then re-applies the bonus to
 * every qualified troop in range and starts a flicker effect the first time a troop enters.
 * _affectedTroopObjects tracks which troops the aura touched, so OnDestroy can restore them all.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Troop;
using RenriVo.Manager;
using Player.Bg.Interface;

namespace Player.Skill
{
	public class CompSkillStealAura : CompSkillObject
	{
		private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();
		private SkillStealAuraTable skillTable;

		private GameObject _passiveRangeEffectGo;

		public override void Init(Hero.BaseHeroObject baseHeroObject, Player.Skill.SkillCommonTable skillTable)
		{
			base.Init(baseHeroObject, skillTable);
			this.skillTable = skillTable as SkillStealAuraTable;

			if (IsShowPassiveRangeEffect() && string.IsNullOrEmpty(skillTable.skillResourcePath) == false)
			{
				GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
				if (prefab != null)
				{

					_passiveRangeEffectGo = Instantiate(prefab, baseHeroObject.position, Quaternion.identity) as GameObject;
					if (_passiveRangeEffectGo == null)
					{
						return;
					}

					if (baseHeroObject.compHeroObject == null)
					{
						return;
					}

					// A range of 5 gives a marker scale of (5, 1, 5); the height stays 1.
					Vector3 effectScale = new Vector3(this.skillTable.range, 1f, this.skillTable.range);
					_passiveRangeEffectGo.transform.parent = transform;
					_passiveRangeEffectGo.transform.localScale = effectScale;

					// The marker stays hidden until LateUpdate sees the hero deployed.
					_passiveRangeEffectGo.SetActive(false);
				}
				else
				{
					return;
				}
			}
		}

		public override void Arrange()
		{
			base.Arrange();
		}

		protected override void Update()
		{
			ResetTroopState();
			List<TroopObject> troopObjectsWithin = baseHeroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(baseHeroObject.position, skillTable.range);

			for (int i=0; i<troopObjectsWithin.Count; i++)
			{
				if (IsTargetQualified(troopObjectsWithin[i]) == false)
				{
					continue;
				}

				// ApplySkill runs every frame, so a troop that switches to a non-plunderable
				// target drops back to base damage on the next frame.
				ApplySkill(troopObjectsWithin[i], troopObjectsWithin[i].compTroopObject.targetObject is IBgPlunderable);

				// The troop is tracked and flickered only on entry, but its damage is rewritten
				// every frame.
				if (_affectedTroopObjects.Contains(troopObjectsWithin[i]) == false)
				{
					PlayEffect(troopObjectsWithin[i]);
				}
			}
		}

		private void LateUpdate()
		{
			//Effect activate
			if (_passiveRangeEffectGo != null && baseHeroObject.isDeployed)
			{
				_passiveRangeEffectGo.transform.position = baseHeroObject.compHeroObject.transform.position;
				if (_passiveRangeEffectGo.activeSelf == false)
				{
					_passiveRangeEffectGo.SetActive(true);
				}
			}
		}

		protected void OnDestroy()
		{
			ResetTroopState();
			RemoveAllEffect();
			if (_passiveRangeEffectGo != null)
			{
				Destroy(_passiveRangeEffectGo);
			}
		}

		private void ResetTroopState()
		{
			// Iterating backwards keeps indices valid while RemoveAt shrinks the list.
			for (int i=_affectedTroopObjects.Count-1; i>=0; i--)
			{
				TroopObject troopObject = _affectedTroopObjects[i];
				float dist = Vector3.Distance(baseHeroObject.position, troopObject.position);
				if (dist > skillTable.range || troopObject.isAlive == false)
				{
					// Damage is restored from the troop's product table, not from a saved value.
					troopObject.attackDamage = troopObject.troopProductTable.attackDamage;
					troopObject.compTroopObject.StopEffect();
					_affectedTroopObjects.RemoveAt(i);
				}
			}
		}

		private void ApplySkill(TroopObject troopObject, bool isResourceTypeTarget)
		{
			// The bonus is always computed from the table's base value, so it never stacks. Base
			// 100 and rate 0.2 give 120, truncated to int.
			troopObject.attackDamage = isResourceTypeTarget ? (int)(troopObject.troopProductTable.attackDamage * (1.0f + skillTable.damageIncreaseRate)) : troopObject.troopProductTable.attackDamage;
		}

		private void PlayEffect(TroopObject troopObject)
		{
			_affectedTroopObjects.Add(troopObject);
			troopObject.compTroopObject.PlayFlickerEffect();
		}

		private void RemoveAllEffect()
		{
			for (int i=0; i<_affectedTroopObjects.Count; i++)
			{
				_affectedTroopObjects[i].attackDamage = _affectedTroopObjects[i].troopProductTable.attackDamage;
				_affectedTroopObjects[i].compTroopObject.StopEffect();
			}

			_affectedTroopObjects.Clear();
		}
	}
}
