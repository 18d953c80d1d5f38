/*
 * Makes the caster's own troops near a cast point invisible for the skill's lifetime. Init creates
 * a hidden range marker, except in build mode. UseSkill records the start time, shows the marker,
 * and flags and plays an effect on every alive deployed troop within range. Update keeps those
 * troops flagged each frame until lifeTime passes, then calls Destroy(false), which clears the
 * flags, stops the effects and hides the marker. A start time of zero means the skill is idle.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.Controller;
using Player.Troop;
using Player.Hero;

namespace Player.Skill {
	public class CompSkillRadialInvisible : CompSkillObject {
		public GameObject skillRangeEffectPrefab; 

        /// <summary>
        /// Result of casting the table passed to Init; it is null if that table is of another type.
        /// </summary>
        SkillRadialInvisibleTable _skillTable;
        PlayerData _playerData;
        List<TroopObject> _affectedTroopObjectList;

        GameObject _rangeEffectGo;
        /// <summary>
        /// Time.time of the last UseSkill; Destroy sets it back to 0, which Update treats as
        /// inactive.
        /// </summary>
        float _timeStart;

		public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable) {
			base.Init(baseHeroObject, skillTable);
            _playerData = baseHeroObject.playerData;

            _skillTable = skillTable as SkillRadialInvisibleTable;

            // In build mode no marker is made, so _rangeEffectGo stays null and UseSkill and
            // Destroy skip it.
            if(Main.instance.gameMode != Main.GameModeType.BUILD) {
                _rangeEffectGo = Instantiate(skillRangeEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                // The scale is uniform, so a range of 3 makes the marker three times its prefab
                // size on every axis.
                _rangeEffectGo.transform.localScale = new Vector3(_skillTable.range, _skillTable.range, _skillTable.range);
                _rangeEffectGo.SetActive(false);
            }
        }

		public override void Arrange() {
			base.Arrange();
		}

		public override void Destroy(bool forceDestruction = true) {
			base.Destroy(forceDestruction);

            // Troops are released before the timer is cleared, so no troop keeps the invisible
            // flag after the skill ends.
            ResetTroopState();
            _timeStart = 0.0f;
            if(_rangeEffectGo != null) {
                // A forced destroy removes the marker; otherwise it is only hidden so the next
                // UseSkill can show it again.
                if(forceDestruction) Destroy(_rangeEffectGo);
                else _rangeEffectGo.SetActive(false);
            }
        }

        protected override void Update() {
            base.Update();

            // not in use
            if(_timeStart == 0.0f) return;

            float timePassed = Time.time - _timeStart;
            // Example: a cast at Time.time 10.0 with lifeTime 5 expires on the first frame at or
            // after 15.0.
            if(timePassed >= _skillTable.lifeTime) {
                Destroy(false);
                return;
            }

            // Only troops collected at cast time are refreshed; a troop that walks into range
            // later is never added.
            int count = _affectedTroopObjectList.Count;
            for(int i = 0; i < count; i++) {
                _affectedTroopObjectList[i].isAffectedBySkillInvisible = true;
            }
        }

        public override void UseSkill(Vector3 pos) {
			base.UseSkill(pos);
			_timeStart = Time.time;

            if(_rangeEffectGo != null) {
                _rangeEffectGo.transform.position = pos;
                _rangeEffectGo.SetActive(true);
            }
            
            // Tag the troop objects which are affected
            _affectedTroopObjectList = _playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(pos, _skillTable.range);

            int count = _affectedTroopObjectList.Count;
            for (int i = 0; i < count; i++)
            {
                _affectedTroopObjectList[i].isAffectedBySkillInvisible = true;
                _affectedTroopObjectList[i].compTroopObject.PlayInvisibleEffect();
            }
		}

        #region Private Methods
        /// <summary>
        /// Clears each troop's flag, stops its effect and empties the list; the list is null if
        /// UseSkill has never run.
        /// </summary>
        void ResetTroopState() {
            if(_affectedTroopObjectList != null) {
                TroopObject troopObject;
                int count = _affectedTroopObjectList.Count;
                for(int i = 0; i < count; i++) {
                    troopObject = _affectedTroopObjectList[i];
                    if(troopObject != null) {
                        troopObject.isAffectedBySkillInvisible = false;
                        troopObject.compTroopObject.StopEffect();
                    }
                }
                _affectedTroopObjectList.Clear();
            }
        }
        #endregion Private Methods
    }
}
