/*
 * A passive aura that raises the attack damage of qualifying troops from the hero's own player
 * data while they stay within skillTable.range of the hero. It can also show a range effect that
 * follows the hero. Each Update first calls ResetTroopState to take the bonus back from troops
 * that no longer qualify, then calls ApplySkill on qualified troops in range that are not yet
 * listed, so a troop holds the bonus at most once. _affectedTroopObjects records which troops
 * currently hold the bonus. OnDestroy takes the bonus back from every listed troop and destroys
 * the range effect. In WALL mode only troops currently targeting a wall get the bonus; in ALL mode
 * every qualified troop does.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Manager;
using RenriVo.Base;

namespace Player.Skill
{
    public class CompSkillFuryAura : CompSkillObject
    {
        /// <summary>
        /// Cast with "as" in Init, so it is null when the table passed in is of another type.
        /// </summary>
        private SkillFuryAuraTable skillTable;
        private GameObject _passiveRangeEffectGo;
        /// <summary>
        /// Each entry is a troop whose attackDamage this aura has raised once and not yet lowered
        /// again; removing an entry without subtracting the bonus would leave it raised for good.
        /// </summary>
        private List<Troop.TroopObject> _affectedTroopObjects = new List<Troop.TroopObject>();

        /// <summary>
        /// The range effect is created only when IsShowPassiveRangeEffect is true, a resource path
        /// is set and the prefab loads. On the early returns the instance stays as created, at the
        /// hero's position and unparented, but it is still destroyed in OnDestroy.
        /// </summary>
        public override void Init(Hero.BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this.skillTable = skillTable as SkillFuryAuraTable;

            if (IsShowPassiveRangeEffect())
            {
                if (!string.IsNullOrEmpty(skillTable.skillResourcePath))
                {
                    GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
                    if (prefab != null)
                    {
                        _passiveRangeEffectGo = Instantiate(prefab, baseHeroObject.position, Quaternion.identity) as GameObject;
                        if (_passiveRangeEffectGo == null)
                        {
                            return;
                        }
                        // you set the object we're going to follow as a child of the following game object
                        if (baseHeroObject.compHeroObject == null)
                        {
                            return;
                        }

                        // Only X and Z follow the range, so the effect spreads on the ground
                        // plane; a range of 5 gives a scale of (5, 1, 5).
                        Vector3 sv = new Vector3(this.skillTable.range, 1f, this.skillTable.range);

                        _passiveRangeEffectGo.transform.parent = this.transform;
                        _passiveRangeEffectGo.transform.localScale = sv;
                        // Stays hidden until LateUpdate sees the hero deployed.
                        _passiveRangeEffectGo.SetActive(false);
                    }
                    else
                    {
                    }
                }
            }
        }

        public override void Arrange()
        {
            base.Arrange();
        }

        /// <summary>
        /// The reset must run first so that troops that left range or died drop out of the list; a
        /// troop that comes back can then get the bonus again in the same pass.
        /// </summary>
        protected override void Update()
        {
            ResetTroopState();

            List<Troop.TroopObject> aliveDeployedTroopObjectsList = baseHeroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(baseHeroObject.position, skillTable.range);
            foreach (Troop.TroopObject troopObject in aliveDeployedTroopObjectsList)
            {
                if (!IsTargetQualified(troopObject))
                {
                    continue;
                }

                // The Contains check keeps the bonus from stacking on the same troop every frame.
                if (!_affectedTroopObjects.Contains(troopObject))
                {
                    ApplySkill(troopObject);
                }
            }
        }

        /// <summary>
        /// Runs after every Update each frame, moves the effect onto the hero and turns it on the
        /// first time the hero is deployed.
        /// </summary>
        void LateUpdate()
        {
            if (_passiveRangeEffectGo != null && baseHeroObject.isDeployed)
            {
                _passiveRangeEffectGo.transform.position = baseHeroObject.compHeroObject.transform.position;
                if (!_passiveRangeEffectGo.activeSelf)
                {
                    _passiveRangeEffectGo.SetActive(true);
                }
            }
        }

        /// <summary>
        /// ResetTroopState removes the troops that already fail its checks, and RemoveAllEffect
        /// then undoes the bonus for those left, so no troop is lowered twice.
        /// </summary>
        protected void OnDestroy()
        {
            ResetTroopState();
            RemoveAllEffect();

            if (_passiveRangeEffectGo != null)
            {
                Destroy(_passiveRangeEffectGo);
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries that are still to be visited.
        /// </summary>
        void ResetTroopState()
        {
            for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--)
            {
                Troop.TroopObject troopObject = _affectedTroopObjects[i];

                // In WALL mode only troops flagged by this aura are checked; they lose the bonus
                // when the hero or troop dies, the troop moves out of range, or its target is no
                // longer a wall.
                if (skillTable.bgType == Bg.BgType.WALL && troopObject.isAffectedByWallbreakingAura)
                {
                    float distance = Vector3.Distance(baseHeroObject.position, troopObject.position);

                    if (!baseHeroObject.isAlive || !troopObject.isAlive || distance > skillTable.range || !(troopObject.compTroopObject.targetObject is Bg.BgWall))
                    {
                        // Uses the same formula as ApplySkill, so the subtraction cancels the
                        // earlier addition as long as the table values are unchanged. For example,
                        // a base attackDamage of 40 and a rate of 0.25 give 10 added and 10 taken
                        // away.
                        float damageIncreaseValue = troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate;
                        troopObject.attackDamage -= (int)damageIncreaseValue;
                        troopObject.isAffectedByWallbreakingAura = false;
                        troopObject.compTroopObject.StopEffect();
                        _affectedTroopObjects.RemoveAt(i);
                    }
                }
                else if (skillTable.bgType == Bg.BgType.ALL)
                {
                    float distance = Vector3.Distance(baseHeroObject.position, troopObject.position);
                    if (!baseHeroObject.isAlive || distance > skillTable.range || !troopObject.isAlive)
                    {
                        float damageIncreaseValue = troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate;
                        troopObject.attackDamage -= (int)damageIncreaseValue;
                        troopObject.compTroopObject.StopEffect();
                        _affectedTroopObjects.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// A troop that matches neither branch is not listed, so Update tries it again on later
        /// frames. In WALL mode it gets the bonus once it targets a wall.
        /// </summary>
        void ApplySkill(Troop.TroopObject troopObject)
        {
            if (skillTable.bgType == Bg.BgType.WALL && troopObject.compTroopObject.targetObject is Bg.BgWall)
            {
                float damageIncreaseValue = troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate;
                troopObject.attackDamage += (int)damageIncreaseValue;
                troopObject.isAffectedByWallbreakingAura = true;
                _affectedTroopObjects.Add(troopObject);
                PlayEffect(troopObject);
            }
            else if (skillTable.bgType == Bg.BgType.ALL)
            {
                float damageIncreaseValue = troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate;
                troopObject.attackDamage += (int)damageIncreaseValue;
                _affectedTroopObjects.Add(troopObject);
                PlayEffect(troopObject);
            }
        }

        void PlayEffect(Troop.TroopObject troopObject)
        {
            troopObject.compTroopObject.PlayFlickerEffect();
        }

        /// <summary>
        /// Undoes the bonus for every listed troop, whatever its state, then empties the list.
        /// </summary>
        void RemoveAllEffect()
        {
            for (int i = 0; i < _affectedTroopObjects.Count; i++)
            {
                Troop.TroopObject troopObject = _affectedTroopObjects[i];
                float damageIncreaseValue = troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate;
                troopObject.attackDamage -= (int)damageIncreaseValue;
                if (skillTable.bgType == Bg.BgType.WALL)
                {
                    troopObject.isAffectedByWallbreakingAura = false;
                }
                troopObject.compTroopObject.StopEffect();
            }
            _affectedTroopObjects.Clear();
        }
    }
}
