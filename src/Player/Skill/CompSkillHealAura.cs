/*
 * A passive aura that heals qualifying troops from the hero's own player data within range, once
 * every timeBetweenPulses seconds. Like the fury aura, it can show a range effect that follows the
 * hero. Here _affectedTroopObjects tracks which troops show the flicker effect, not who was
 * healed; PlayEffect adds to it and ResetTroopState prunes it every frame. A troop is healed on
 * every pulse while in range, but its effect starts only once while it stays listed.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Manager;
using RenriVo.Base;

namespace Player.Skill
{
    public class CompSkillHealAura : CompSkillObject
    {
        private SkillHealAuraTable skillTable;
        private GameObject _passiveRangeEffectGo;
        private List<Troop.TroopObject> _affectedTroopObjects = new List<Troop.TroopObject>();
        /// <summary>
        /// Seconds gathered since the last pulse. It is set to 0 on a pulse, so any overshoot is
        /// dropped. With a 1.0 s pulse and 0.3 s frames, the pulse comes after 1.2 s.
        /// </summary>
        private float deltaTime = 0f;

        public override void Init(Hero.BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this.skillTable = skillTable as SkillHealAuraTable;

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

                        Vector3 sv = new Vector3(this.skillTable.range, 1f, this.skillTable.range);

                        _passiveRangeEffectGo.transform.parent = this.transform;
                        _passiveRangeEffectGo.transform.localScale = sv;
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

        protected override void Update()
        {
            ResetTroopState();
            deltaTime += Time.deltaTime;
            // If timeBetweenPulses is 0 or less, a pulse happens every frame.
            if (deltaTime >= skillTable.timeBetweenPulses)
            {
                List<Troop.TroopObject> aliveDeployedTroopObjectsList = baseHeroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(baseHeroObject.position, skillTable.range);
                deltaTime = 0f;
                foreach (Troop.TroopObject troopObject in aliveDeployedTroopObjectsList)
                {
                    if (!IsTargetQualified(troopObject))
                    {
                        continue;
                    }
                    // PlayEffect also lists the troop, so its effect starts once per stay in
                    // range. ApplySkill below still heals it on every pulse.
                    if (!_affectedTroopObjects.Contains(troopObject))
                    {
                        PlayEffect(troopObject);
                    }
                    ApplySkill(troopObject);
                }
            }
        }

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

        protected void OnDestroy()
        {
            ResetTroopState();
            RemoveAllEffect();

            if (_passiveRangeEffectGo != null)
            {
                Destroy(_passiveRangeEffectGo);
            }
        }

        void ResetTroopState()
        {
            for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--)
            {
                Troop.TroopObject troopObject = _affectedTroopObjects[i];

                float distance = Vector3.Distance(baseHeroObject.position, troopObject.position);
                // Unlike the fury aura, this check does not look at whether the hero is alive.
                if (distance > skillTable.range || !troopObject.isAlive)
                {
                    troopObject.compTroopObject.StopEffect();
                    _affectedTroopObjects.RemoveAt(i);
                }

            }
        }

        void ApplySkill(Troop.TroopObject troopObject)
        {
            // healingPerPulse is cut to an int and the result is clamped to 0..maxHp. For example,
            // hp 95, maxHp 100 and a heal of 12.5 give 95 + 12 = 107, clamped to 100.
            troopObject.hp = Mathf.Clamp(troopObject.hp + (int)skillTable.healingPerPulse,0, troopObject.maxHp);
        }

        void PlayEffect(Troop.TroopObject troopObject)
        {
            _affectedTroopObjects.Add(troopObject);
            troopObject.compTroopObject.PlayFlickerEffect();
        }

        /// <summary>
        /// Stops the effect on every listed troop and empties the list. Healing already done is not
        /// taken back.
        /// </summary>
        void RemoveAllEffect()
        {
            for (int i = 0; i < _affectedTroopObjects.Count; i++)
            {
                _affectedTroopObjects[i].compTroopObject.StopEffect();
            }
            _affectedTroopObjects.Clear();
        }
    }
}
