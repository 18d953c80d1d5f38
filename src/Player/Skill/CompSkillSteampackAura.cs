/*
 * Speeds up the player's troops near the hero by raising movement speed and handing an
 * attack-interval rate to each troop's Steampack. Update runs ResetTroopState to restore troops
 * that left range or died. It then applies the buff to qualified troops in range that are not yet
 * in _affectedTroopObjects. ApplySkill must set _attackIntervalWithdrawRate before calling
 * PlayEffect, which reads that field when it starts the steampack. OnDestroy restores all
 * remaining troops and destroys the range effect.
 */
using Player.Troop;
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Manager;
using Player.Hero;
using Player.Common.Interface;

namespace Player.Skill
{
    /// <summary>
    /// Steampack Aura Skill Component
    /// </summary>
    public class CompSkillSteampackAura : CompSkillObject
    {
        //--------------------------------------------------------------------------------
        // Private variables
        //--------------------------------------------------------------------------------
        private SkillSteampackAuraTable skillTable;

        private GameObject _passiveRangeEffectGo;
        private List<TroopObject> _affectedTroopObjects
            = new List<TroopObject>();
        /// <summary>
        /// One rate shared by all troops. ApplySkill sets it from the table just before PlayEffect
        /// reads it, and any removal in ResetTroopState sets it back to 0.
        /// </summary>
        private float _attackIntervalWithdrawRate;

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

            this.skillTable = skillTable as SkillSteampackAuraTable;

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

                    // Scales the effect to range on x and z and keeps it hidden until LateUpdate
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
            // Runs before the scan so only troops still holding the buff count as already
            // affected.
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
                    // Listed troops are skipped, so the speed bonus is never added on top of
                    // itself frame after frame.
                    ApplySkill(troop);
                }
            }
        }

        //--------------------------------------------------------------------------------
        // Unity methods
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Update the position of the parent.
        /// </summary>
        private void LateUpdate()
        {
            // The effect follows the hero each frame and is turned on once the hero is deployed.
            if (_passiveRangeEffectGo != null && baseHeroObject.isDeployed)
            {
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
            // Troops still in range have their effect stopped and their movement speed reset.
            RemoveAllEffect();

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
                // Iterates from the end so RemoveAt leaves the remaining indices intact.
                troop = _affectedTroopObjects[i];
                float distance = Vector3.Distance(baseHeroObject.position, troop.position);

                // Check whether troops should return to normal state.
                if (distance > skillTable.range || troop.isAlive == false)
                {
                    // Reset troops' state
                    _attackIntervalWithdrawRate = 0;
                    // Movement speed returns to orgMovementSpeed, the same base the buff was added
                    // to.
                    troop.movementSpeed = troop.orgMovementSpeed;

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
            // movementIncreaseMultiplier calc
            float movementSpeedIncrease = troopObject.troopProductTable.movementSpeed * skillTable.movementSpeedIncreaseRate;

            _attackIntervalWithdrawRate = skillTable.attackIntervalWithdrawRate;

            // Buff
            troopObject.movementSpeed = troopObject.orgMovementSpeed + movementSpeedIncrease;

            // The speed set above is orgMovementSpeed plus table speed times
            // movementSpeedIncreaseRate: table speed 2 with rate 0.5 gives orgMovementSpeed + 1.
            PlayEffect(troopObject);
        }

        private void PlayEffect(TroopObject troopObject)
        {
            _affectedTroopObjects.Add(troopObject);
            troopObject.compTroopObject.PlayFlickerEffect();
            // Steampack receives the table's attackIntervalWithdrawRate through the field that
            // ApplySkill stored just before this call.
            troopObject.compTroopObject.Steampack(_attackIntervalWithdrawRate);
        }

        private void RemoveAllEffect()
        {
            for (int i = 0; i < _affectedTroopObjects.Count; i++)
            {
                // Applies the same restore as ResetTroopState to every troop still listed after
                // it, without the range test.
                _affectedTroopObjects[i].movementSpeed = _affectedTroopObjects[i].orgMovementSpeed;
                _affectedTroopObjects[i].compTroopObject.StopEffect();
            }

            _affectedTroopObjects.Clear();
        }
    }
}
