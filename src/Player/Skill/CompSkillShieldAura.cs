/*
 * Lowers the damage taken by the player's troops while they stay near the hero. Update calls
 * ResetTroopState to clear troops that left range or died. It then gives the table's
 * damageReductionRate to each qualified troop in range that is not yet in _affectedTroopObjects.
 * ApplySkill sets the rate, and PlayEffect records the troop and starts its flicker. The hero's
 * death alone does not clear troops here. OnDestroy resets the remaining troops, and LateUpdate
 * keeps the optional range effect on the hero.
 */
using System.Collections.Generic;
using RenriVo.Manager;
using Player.Hero;
using Player.Troop;
using UnityEngine;
using Player.Common.Interface;

namespace Player.Skill
{
    /// <summary>
    /// Shield Aura Skill Component
    /// </summary>
    public class CompSkillShieldAura : CompSkillObject
    {
        //--------------------------------------------------------------------------------
        // Private variables
        //--------------------------------------------------------------------------------
        private SkillShieldAuraTable skillTable;

        private GameObject _passiveRangeEffectGo;
        /// <summary>
        /// Troops holding the reduction; the Contains check in Update keeps each one from being
        /// reapplied every frame.
        /// </summary>
        private List<TroopObject> _affectedTroopObjects
            = new List<TroopObject>();

        //--------------------------------------------------------------------------------
        // Public methods
        //--------------------------------------------------------------------------------

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this.skillTable = skillTable as SkillShieldAuraTable;

            if (IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath))
            {
                var effectObject = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
                if (effectObject != null)
                {
                    this._passiveRangeEffectGo = Instantiate(effectObject, baseHeroObject.position, Quaternion.identity) as GameObject;

                    if (this._passiveRangeEffectGo == null)
                    {
                        return;
                    }

                    if (this.baseHeroObject.compHeroObject == null)
                    {
                        return;
                    }

                    // Scales the effect to range on x and z only and hides it until LateUpdate
                    // finds the hero deployed.
                    var scale = new Vector3(this.skillTable.range,
                                            1.0f,
                                            this.skillTable.range);
                    _passiveRangeEffectGo.transform.parent = this.transform;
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
            // Stale entries go first, so a troop that died or walked out is not treated as already
            // shielded.
            ResetTroopState();

            // Get my all troops' in range
            List<TroopObject> myTroops = baseHeroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(
                baseHeroObject.position, skillTable.range);

            foreach (var troop in myTroops)
            {
                if (IsTargetQualified(troop) == false)
                {
                    continue;
                }

                // First launch
                if (_affectedTroopObjects.Contains(troop) == false)
                {
                    ApplySkill(troop);
                }
            }
        }

        // lateUpdate
        void LateUpdate()
        {
            // Follows the hero every frame and turns the effect on the first time the hero is seen
            // deployed.
            if (_passiveRangeEffectGo != null && baseHeroObject.isDeployed)
            {
                _passiveRangeEffectGo.transform.position = this.baseHeroObject.compHeroObject.transform.position;
                if (_passiveRangeEffectGo.activeSelf == false)
                {
                    _passiveRangeEffectGo.SetActive(true);
                }
            }
        }

        protected void OnDestroy()
        {
            ResetTroopState();
            // Troops still in range have their effect stopped. Their damageReductionRate is
            // reset as well.
            RemoveAllEffect();

            if (_passiveRangeEffectGo != null)
            {
                Destroy(_passiveRangeEffectGo);
            }
        }

        //--------------------------------------------------------------------------------
        // Private methods
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Reset all troops' state.
        /// Check whether troops should return to normal state.
        /// </summary>
        private void ResetTroopState()
        {
            TroopObject troop;

            // Check all troops
            for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps indices valid while RemoveAt shrinks the list.
                troop = _affectedTroopObjects[i];
                // Only distance and the troop's own death end the reduction. The rate is reset to
                // 0, not to any earlier value the troop held.
                float distance = Vector3.Distance(baseHeroObject.position, troop.position);

                // Check whether troops should return to normal state.
                if (distance > skillTable.range || troop.isAlive == false)
                {
                    // Damage reduction rate
                    troop.damageReductionRate = 0;

                    // Remove effect
                    troop.compTroopObject.StopEffect();

                    _affectedTroopObjects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Apply skill to troops.
        /// </summary>
        /// <param name="troopObject"></param>
        private void ApplySkill(TroopObject troopObject)
        {
            // Damage reduction rate
            troopObject.damageReductionRate = skillTable.damageReductionRate;
            // ApplySkill is the only caller of PlayEffect, which is what adds the troop to the
            // list, so the rate and the list entry are set together.
            PlayEffect(troopObject);
        }

        private void PlayEffect(TroopObject troopObject)
        {
            _affectedTroopObjects.Add(troopObject);
            troopObject.compTroopObject.PlayFlickerEffect();
        }

        private void RemoveAllEffect()
        {
            for (int i = 0; i < _affectedTroopObjects.Count; i++)
            {
                _affectedTroopObjects[i].damageReductionRate = 0;
                _affectedTroopObjects[i].compTroopObject.StopEffect();
            }

            // Cleared after the loop so no troop references remain once the component is
            // destroyed.
            _affectedTroopObjects.Clear();
        }
    }
}
