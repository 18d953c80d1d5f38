/*
 * Passive aura that gives the hero's own troops within range the table's bloodSuckingRate. It
 * follows the steal aura's flow: a range marker created hidden in Init and shown in LateUpdate,
 * and a per-frame pass that releases troops out of range or dead. The same pass re-applies the
 * rate to qualified troops in range, and a list of affected troops is used to undo it. Here a dead
 * hero also releases every troop, Update runs base.Update first, and cleanup sits in the Destroy
 * override, which OnDestroy calls with force.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Troop;
using RenriVo.Manager;
using Player.Bg.Interface;

namespace Player.Skill
{
	public class CompSkillVampiricAura : CompSkillObject
	{
		private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();
		private SkillVampiricAuraTable skillTable;

		private GameObject _passiveRangeEffectGo;

		public override void Init(Hero.BaseHeroObject baseHeroObject, Player.Skill.SkillCommonTable skillTable)
		{
			base.Init(baseHeroObject, skillTable);
			this.skillTable = skillTable as SkillVampiricAuraTable;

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

					// A range of 4 gives a marker scale of (4, 1, 4).
					Vector3 effectScale = new Vector3(this.skillTable.range, 1f, this.skillTable.range);
					_passiveRangeEffectGo.transform.parent = transform;
					_passiveRangeEffectGo.transform.localScale = effectScale;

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

		private void OnDestroy()
		{
			Destroy (true);
		}

		/// <summary>
		/// After base.Destroy, this clears the rate on every touched troop, stops their effects and
		/// destroys the marker.
		/// </summary>
		public override void Destroy (bool forceDestruction = true)
		{
			base.Destroy(forceDestruction);
			ResetTroopState();
			RemoveAllEffect();

			if (_passiveRangeEffectGo != null)
			{
				Destroy(_passiveRangeEffectGo);
			}
		}

		protected override void Update()
		{
			base.Update();
			ResetTroopState();

			List<TroopObject> troopObjectsWithin = baseHeroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(baseHeroObject.position, skillTable.range);

			for (int i=0; i<troopObjectsWithin.Count; i++)
			{
				if (IsTargetQualified(troopObjectsWithin[i]) == false)
				{
					continue;
				}

				// The effect starts before ApplySkill here, and the rate is still rewritten every
				// frame for each troop in range.
				if (_affectedTroopObjects.Contains(troopObjectsWithin[i]) == false)
				{
					PlayEffect(troopObjectsWithin[i]);
				}
				ApplySkill(troopObjectsWithin[i]);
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

		private void ResetTroopState()
		{
			// Backwards iteration keeps indices valid across RemoveAt.
			for (int i=_affectedTroopObjects.Count-1; i>=0; i--)
			{
				TroopObject troopObject = _affectedTroopObjects[i];
				float dist = Vector3.Distance(baseHeroObject.position, troopObject.position);
				// Once the hero is dead, every tracked troop is released on the next pass.
				if (baseHeroObject.isAlive == false || dist > skillTable.range || troopObject.isAlive == false)
				{
					// Release writes 0, not a previously saved rate.
					troopObject.bloodSuckRate = 0f;
					troopObject.compTroopObject.StopEffect();
					_affectedTroopObjects.RemoveAt(i);
				}
			}
		}

		private void ApplySkill(TroopObject troopObject)
		{
			troopObject.bloodSuckRate = skillTable.bloodSuckingRate;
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
				_affectedTroopObjects[i].bloodSuckRate = 0f;
				_affectedTroopObjects[i].compTroopObject.StopEffect();
			}

			_affectedTroopObjects.Clear();
		}
	}
}
