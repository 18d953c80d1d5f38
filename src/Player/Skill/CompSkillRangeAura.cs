/*
 * Extends the attack range of the player's range-attack troops while they stand near the hero.
 * Each Update first runs ResetTroopState, which restores troops that left the range or died, or
 * all of them once the hero is dead. It then buffs qualified range-attack troops in range that are
 * not yet in _affectedTroopObjects. That list records who holds the buff, so a troop is buffed
 * once per stay in range. LateUpdate keeps the optional range effect on the hero, and OnDestroy
 * returns the remaining troops to their table range.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Hero;
using Player.Troop;
using Player.Common.Interface;

namespace Player.Skill
{
    /// <summary>
    /// Range Aura Skill Component
    /// </summary>
    public class CompSkillRangeAura : CompSkillObject
    {
        //--------------------------------------------------------------------------------
        // Private variables
        //--------------------------------------------------------------------------------
        private SkillRangeAuraTable _rangeAuraTable;

        private GameObject _passiveRangeEffectGo;
        /// <summary>
        /// Troops currently holding the buff; membership is what stops ApplySkill from stacking the
        /// bonus every frame.
        /// </summary>
        private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();

        //--------------------------------------------------------------------------------
        // Public methods
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="baseHeroObject">Base hero object</param>
        /// <param name="skillTable">Skill property table</param>
        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);

            this._rangeAuraTable = skillTable as SkillRangeAuraTable;

            if (IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(_rangeAuraTable.skillResourcePath))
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

                    // The effect is scaled to range on x and z only, parented to this skill and
                    // hidden until LateUpdate sees the hero deployed.
                    var scale = new Vector3(_rangeAuraTable.range,
                                            1.0f,
                                            _rangeAuraTable.range);
                    _passiveRangeEffectGo.transform.parent = this.transform;
                    _passiveRangeEffectGo.transform.localScale = scale;
                    _passiveRangeEffectGo.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Rearranging the state
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();
        }

        /// <summary>
        /// Update
        /// </summary>
        protected override void Update()
        {
            // Stale entries are dropped before the scan, so the Contains check below only sees
            // troops whose buff is still valid.
            ResetTroopState();

            // Get my all troops' in range
            List<TroopObject> myTroops = baseHeroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(
                                baseHeroObject.position, _rangeAuraTable.range);

            foreach (var troop in myTroops)
            {
                if (IsTargetQualified(troop) == false)
                {
                    continue;
                }

                // Only troops whose product table marks them as range attackers get the bonus.
                if (troop.troopProductTable.isRangeAttack)
                {
                    // First launch
                    if (_affectedTroopObjects.Contains(troop) == false)
                    {
                        ApplySkill(troop);
                    }
                }
            }
        }

        /// <summary>
        /// Destroying
        /// </summary>
        /// <param name="forceDestruction">Force destruction</param>
        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
        }

        //--------------------------------------------------------------------------------
        // Unity methods
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Update the position of the parent.
        /// </summary>
        private void LateUpdate()
        {
            if (_passiveRangeEffectGo != null && baseHeroObject.isDeployed)
            {
                // Each frame the effect follows the hero, and it is switched on the first time the
                // hero is found deployed.
                _passiveRangeEffectGo.transform.position = this.baseHeroObject.compHeroObject.transform.position;
                if (_passiveRangeEffectGo.activeSelf == false)
                {
                    _passiveRangeEffectGo.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Destroy - Reset all troops' state.
        /// </summary>
        protected void OnDestroy()
        {
            ResetTroopState();

            for (int i = 0; i < _affectedTroopObjects.Count; i++)
            {
                // After the reset, only troops still in range stay in the list. Their attack range
                // is given back and their effect is stopped here.
                _affectedTroopObjects[i].attackRange = _affectedTroopObjects[i].troopProductTable.attackRange;
                _affectedTroopObjects[i].compTroopObject.StopEffect();
            }

            _affectedTroopObjects.Clear();

            if (_passiveRangeEffectGo != null)
            {
                Destroy(_passiveRangeEffectGo);
            }
        }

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
                // Iterating from the end lets RemoveAt drop entries without skipping the next one.
                troop = _affectedTroopObjects[i];
                // Distance is taken from the hero's current position each frame, so the buff ends
                // as soon as either one moves beyond range.
                float distance = Vector3.Distance(baseHeroObject.position, troop.position);

                // Check whether troops should return to normal state.
                if  (baseHeroObject.isAlive == false ||
                     troop.isAlive == false ||
                     distance > _rangeAuraTable.range)
                {
                    // Reset troops' state
                    troop.attackRange = troop.troopProductTable.attackRange;

                    // Remove effect
                    troop.compTroopObject.StopEffect();

                    // The range above was set back to the table value rather than reduced by the
                    // bonus.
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
            // Buff
            troopObject.attackRange 
                += troopObject.troopProductTable.attackRange * _rangeAuraTable.rangeMultiplier;

            // The bonus is the table range times rangeMultiplier, added to the current range:
            // table 5 with multiplier 0.2 turns 5 into 6.
            _affectedTroopObjects.Add(troopObject);
            // The flicker marks buffed troops; StopEffect ends it when the buff is removed.
            troopObject.compTroopObject.PlayFlickerEffect();
        }
    }
}
