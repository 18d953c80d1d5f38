/*
 * Marks troops near the hero as affected by the suicide bomb aura and shows a range marker that
 * follows the hero. Init loads the marker and hides it. Each frame, Update scans the local
 * player's alive deployed troops within the table range and flags any qualifying troop that is not
 * yet in the affected list. LateUpdate moves the marker onto the hero and reveals it once the hero
 * is deployed. Flags stay set until the component is destroyed, when OnDestroy clears them and
 * stops each troop's effect.
 */
namespace Player.Skill
{
    using Player.Hero;
    using Player.Troop;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class CompSkillSuicideBombAura : CompSkillObject
    {
        public GameObject rangeEffectGo;
        private GameObject _rangeEffectGo;
        private SkillSuicideBombAuraTable _skillTable;
        /// <summary>
        /// Troops already flagged by this aura. Update checks this list so each troop is flagged
        /// and flickered only once, and nothing leaves it until ResetTroopState clears it.
        /// </summary>
        private List<TroopObject> _affectedTroopObjectList;

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this._skillTable = skillTable as SkillSuicideBombAuraTable;
            this._affectedTroopObjectList = new List<TroopObject>();
            // The marker is built only when passive range display is on and the table names a
            // resource; otherwise _rangeEffectGo stays null and LateUpdate skips it.
            if (this.IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath))
            {
                GameObject gameObject = RenriVo.Manager.ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
                if (gameObject != null)
                {
                    this._rangeEffectGo = Instantiate<GameObject>(gameObject, baseHeroObject.position, Quaternion.identity) as GameObject;
                    if (this._rangeEffectGo == null)
                    {
                        return;
                    }
                    if (baseHeroObject.compHeroObject == null)
                    {
                        return;
                    }
                    // Scales X and Z by the range and keeps Y at 1, so a range of 3 gives a local
                    // scale of (3, 1, 3).
                    Vector3 vector = new Vector3(this._skillTable.range, 1f, this._skillTable.range);
                    this._rangeEffectGo.transform.parent = base.transform;
                    this._rangeEffectGo.transform.localScale = vector;
                    this._rangeEffectGo.SetActive(false);
                }
            }
        }

        public override void Arrange()
        {
            base.Arrange();
        }

        private void OnDestroy()
        {
            // Troop flags are cleared before the list is nulled, since ResetTroopState reads that
            // list.
            this.ResetTroopState();
            if ((this._rangeEffectGo != null))
            {
                Destroy(this._rangeEffectGo);
                this._rangeEffectGo = null;
            }
            if ((this._affectedTroopObjectList != null))
            {
                this._affectedTroopObjectList.Clear();
                this._affectedTroopObjectList = null;
            }
        }

        protected override void Update()
        {
            base.Update();
            // Reads the local player's troop data, not the hero's own playerData, and measures
            // distance from the hero's scene transform.
            TroopData troopData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData;
            List<TroopObject> aliveDeployedTroopObjectsWithinDistance = troopData.GetAliveDeployedTroopObjectsWithinDistance(this.baseHeroObject.compHeroObject.transform.position, this._skillTable.range);
            for (int i = 0; i < aliveDeployedTroopObjectsWithinDistance.Count; i++)
            {
                if (!this.IsTargetQualified(aliveDeployedTroopObjectsWithinDistance[i]))
                {
                    continue;
                }
                if (!this._affectedTroopObjectList.Contains(aliveDeployedTroopObjectsWithinDistance[i]))
                {
                    this.ApplySkill(aliveDeployedTroopObjectsWithinDistance[i]);
                }
            }
        }

        private void LateUpdate()
        {
            if ((this._rangeEffectGo != null) && this.baseHeroObject.isDeployed)
            {
                // Runs after movement each frame, so the marker sits on the hero's final position.
                this._rangeEffectGo.transform.position = this.baseHeroObject.compHeroObject.transform.position;
                if (!this._rangeEffectGo.activeSelf)
                {
                    this._rangeEffectGo.SetActive(true);
                }
            }
        }

        private void ApplySkill(TroopObject troopObject)
        {
            this._affectedTroopObjectList.Add(troopObject);
            troopObject.isAffectedBySuicideBombAura = true;
            troopObject.compTroopObject.PlayFlickerEffect();
        }

        private void ResetTroopState()
        {
            if (this._affectedTroopObjectList != null)
            {
                for (int i = 0; i < this._affectedTroopObjectList.Count; i++)
                {
                    var affectedTroopObject = this._affectedTroopObjectList[i];

                    if (affectedTroopObject != null)
                    {
                        affectedTroopObject.isAffectedBySuicideBombAura = false;                        
                        affectedTroopObject.compTroopObject.StopEffect();                                      
                    }
                }
                this._affectedTroopObjectList.Clear();
            }
        }
    }
}
