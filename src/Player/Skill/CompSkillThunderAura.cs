/*
 * Raises the attack damage of qualifying troops while they stay within range of the hero, and
 * shows a range marker that follows the hero. Each Update first removes the bonus from tracked
 * troops that have died or left range. It then adds the bonus to qualifying troops in range that
 * are not yet tracked, so a troop carries at most one bonus at a time. OnDestroy removes every
 * remaining bonus and the marker.
 */
namespace Player.Skill
{
    using RenriVo;
    using Player.Hero;
    using Player.Troop;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using RenriVo.Manager;

    public class CompSkillThunderAura : CompSkillObject
    {
        private SkillThunderAuraTable skillTable;
        private GameObject _passiveRangeEffectGo;
        /// <summary>
        /// Troops currently holding the bonus. Adding and removing entries alongside each damage
        /// change is what keeps the bonus balanced.
        /// </summary>
        private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this.skillTable = skillTable as SkillThunderAuraTable;
            if (IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath))
            {
                GameObject resource = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
                if (resource != null)
                {
                    _passiveRangeEffectGo = Instantiate(resource, baseHeroObject.position, Quaternion.identity) as GameObject;
                    if (_passiveRangeEffectGo == null)
                    {
                        return;
                    }
                    if (baseHeroObject.compHeroObject == null)
                    {
                        return;
                    }
                    // A range of 4 gives a scale of (4, 1, 4); the marker stays hidden until
                    // LateUpdate sees the hero deployed.
                    Vector3 scale = new Vector3(this.skillTable.range, 1f, this.skillTable.range);
                    _passiveRangeEffectGo.transform.parent = transform;
                    _passiveRangeEffectGo.transform.localScale = scale;
                    _passiveRangeEffectGo.SetActive(false);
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
            // Uses the hero's own player troop data and the hero's position.
            List<TroopObject> list = baseHeroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(baseHeroObject.position, skillTable.range);
            foreach (TroopObject troopObject in list)
            {
                // Qualification is checked only when a troop enters; a tracked troop keeps the
                // bonus until it dies or leaves range.
                if (!IsTargetQualified(troopObject))
                {
                    continue;
                }
                if (!_affectedTroopObjects.Contains(troopObject))
                {
                    ApplySkill(troopObject);
                }
            }
        }

        private void LateUpdate()
        {
            if ((_passiveRangeEffectGo != null) && baseHeroObject.isDeployed)
            {
                _passiveRangeEffectGo.transform.position = baseHeroObject.compHeroObject.transform.position;
                if (!_passiveRangeEffectGo.activeSelf)
                {
                    _passiveRangeEffectGo.SetActive(true);
                }
            }
        }

        protected void OnDestroy()
        {
            // Reverts only troops that are out of range or dead. Troops still in range are
            // reverted by RemoveAllEffect, which also stops their effects.
            ResetTroopState();
            RemoveAllEffect();
            if (_passiveRangeEffectGo != null)
                Destroy(_passiveRangeEffectGo);
        }

        private void ResetTroopState()
        {
            // Walks backward so RemoveAt does not skip the next entry.
            for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--)
            {
                var affectedObj = _affectedTroopObjects[i];
                var distance = Vector3.Distance(baseHeroObject.position, affectedObj.position);
                // Range is inclusive, so a troop exactly at the range distance keeps the bonus.
                if (distance <= skillTable.range && affectedObj.isAlive)
                    continue;

                // damageToAdd is truncated to int before it is added or removed, so both move
                // attack damage by the same whole amount.
                affectedObj.attackDamage = affectedObj.attackDamage - (int)skillTable.damageToAdd;
                affectedObj.compTroopObject.StopEffect();
                _affectedTroopObjects.RemoveAt(i);
            }
        }

        private void ApplySkill(TroopObject troopObject)
        {
            // With a damageToAdd of 2.7 the bonus is 2, and the same 2 is subtracted later.
            troopObject.attackDamage = troopObject.attackDamage + (int)skillTable.damageToAdd;
            PlayEffect(troopObject);
        }

        private void PlayEffect(TroopObject troopObject)
        {
            // Adding the troop here is what stops Update from applying the bonus again next frame.
            _affectedTroopObjects.Add(troopObject);
            troopObject.compTroopObject.PlayFlickerEffect();
        }

        private void RemoveAllEffect()
        {
            for (int i = 0; i < _affectedTroopObjects.Count; i++)
            {
                var affectedObj = _affectedTroopObjects[i];
                affectedObj.attackDamage = affectedObj.attackDamage - (int)skillTable.damageToAdd;
                affectedObj.compTroopObject.StopEffect();
            }

            _affectedTroopObjects.Clear();
        }
    }
}
