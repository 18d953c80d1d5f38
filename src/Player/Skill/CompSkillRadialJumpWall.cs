/*
 * Lets the caster's own heroes and troops stop attacking enemy walls and turns off the penalty of
 * enemy walls in range for the skill's lifetime. UseSkill stamps the start time, re-arms the
 * one-time wall lookup and shows the marker. On the first active Update, enemy walls within range
 * of this component's own position get penaltyModifier 0. After that, each frame releases troops
 * that died or left range and applies the skill to heroes and troops in range that are not
 * tracked. When lifeTime passes, the walls are set back to 1, all troops are released and
 * Destroy(false) hides the skill.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.Controller;
using Player.Bg;
using Player.Hero;
using Player.Troop;

namespace Player.Skill {
	public class CompSkillRadialJumpWall : CompSkillObject {
		public GameObject skillRangeEffectPrefab;

		SkillRadialJumpWallTable _skillTable;
        GameObject _rangeEffectGo;

        PlayerData _playerData;
        float _timeStart;

        /// <summary>
        /// Stays false from UseSkill until Update has collected the walls, so the wall lookup runs
        /// once per cast.
        /// </summary>
        bool initWallPanelty = false;
        /// <summary>
        /// Chosen again on every cast: GUILDWALL in guild attack mode, WALL otherwise.
        /// </summary>
        BgType currentWallType;

        /// <summary>
        /// Tracked targets: troops are added in ApplySkill(TroopObject), and walls are added on the
        /// first active Update.
        /// </summary>
        List<BaseHeroObject> _affectedHeroObjectList = new List<BaseHeroObject>();
        List<TroopObject> _affectedTroopObjectList = new List<TroopObject>();
        List<BgTileObject> _affectedTileObjectList = new List<BgTileObject>();

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
		{	
			base.Init(baseHeroObject, skillTable);

            _skillTable = skillTable as SkillRadialJumpWallTable;
            // The player data is reached through heroData here, and Update uses it for both the
            // caster's side and the enemy side.
            _playerData = baseHeroObject.heroData.playerData;

            if(Main.instance.gameMode != Main.GameModeType.BUILD) {
                _rangeEffectGo = Instantiate(skillRangeEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                _rangeEffectGo.transform.localScale = new Vector3(_skillTable.range, _skillTable.range, _skillTable.range);
                _rangeEffectGo.SetActive(false);
            }
		}

		public override void Arrange() {
			base.Arrange();
		}

		public override void Destroy(bool forceDestruction = true) {
			base.Destroy(forceDestruction);

            // Walls are set back to penalty 1 here as well, so a skill destroyed before its
            // lifetime ends does not leave wall penalties off.
            _timeStart = 0.0f;
            for (int i = 0; i < _affectedTileObjectList.Count; i++)
            {
                BgWall wall = _affectedTileObjectList[i] as BgWall;
                if (wall != null) wall.compBgWall.penaltyModifier = 1;
            }
            _affectedTileObjectList.Clear();
            _affectedTroopObjectList.Clear();
            if(_rangeEffectGo != null) {
                if(forceDestruction) Destroy(_rangeEffectGo);
                else _rangeEffectGo.SetActive(false);
            }
        }

        /// <summary>
        /// Destroying the GameObject therefore also restores the walls and destroys the marker.
        /// </summary>
        void OnDestroy() {
            Destroy(true);
        }

        protected override void Update() {
            base.Update();

            // not in use
            if(_timeStart == 0.0f) return;

            // Runs before the expiry check and before new targets are applied, so a troop that
            // left range and later comes back is applied again and flickers again.
            ResetTroopState();

            float timePassed = Time.time - _timeStart;
            if (timePassed >= _skillTable.lifeTime)
            {
                // At expiry every collected wall is set back to penalty 1, and
                // ResetTroopState(true) releases every troop whatever its distance.
                for (int i = 0; i < _affectedTileObjectList.Count; i++)
                {
                    BgWall wall = _affectedTileObjectList[i] as BgWall;
                    if (wall != null)
                    {
                        wall.compBgWall.penaltyModifier = 1;
                    }
                }
                // initial setting
                ResetTroopState(true);
                _affectedTileObjectList.Clear();
                Destroy(false);
                return;
            }

            if (initWallPanelty == false) {
                currentWallType = BgType.WALL;

                if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK) {
                    currentWallType = BgType.GUILDWALL;
                }
                // Walls belong to the enemy player and are searched around transform.position, not
                // the pos given to UseSkill; entries that are not BgWall are skipped.
                List<BgObject> bgList = _playerData.enemyPlayerData.bgData.GetBgObjectsByTypeOrderByDistance(currentWallType, transform.position, _skillTable.range);

                for(int i = 0; i < bgList.Count; i++) {
                    BgWall wall = bgList[i] as BgWall;
                    if(wall != null) {
                        _affectedTileObjectList.Add(wall);

                        // The penalty stays at 0 until expiry or Destroy sets it back to 1.
                        wall.compBgWall.penaltyModifier = 0;
                    }
                }

                initWallPanelty = true;
            }

            List<BaseHeroObject> heroList = _playerData.heroData.GetAliveDeployedGroundBaseHeroObjectsOrderByDistance(transform.position, _skillTable.range);

            foreach(BaseHeroObject heroObject in heroList)
            {
                if (!_affectedHeroObjectList.Contains(heroObject))
                {
                    ApplySkill(heroObject);
                }
            }

            List<TroopObject> troopList = _playerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(transform.position, _skillTable.range);

            foreach(TroopObject troopObject in troopList)
            {
                // Each troop gets ApplySkill once while tracked.
                if (!_affectedTroopObjectList.Contains(troopObject))
                {
                    ApplySkill(troopObject);
                }
            }
        }

        public override void UseSkill(Vector3 pos)
        {
			base.UseSkill(pos);
			_timeStart = Time.time;
            initWallPanelty = false;

            if(_rangeEffectGo != null) {
                _rangeEffectGo.transform.position = pos;
                _rangeEffectGo.SetActive(true);
            }
        }

        #region Private Methods
        /// <summary>
        /// Only a hero whose current target is a BgWall with isJumpAllowed is forced into
        /// LOST_TARGET so its FSM picks a new target; other targets are left alone.
        /// </summary>
        void ApplySkill(BaseHeroObject heroObject)
        {
            if (heroObject.compHeroObject.targetObject != null)
            {
                if (heroObject.compHeroObject.targetObject is BgWall)
                {
                    BgWall wall = heroObject.compHeroObject.targetObject as BgWall;
                    if (wall.isJumpAllowed)
                        heroObject.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, true);
                }
            }
        }

        /// <summary>
        /// A wall breaker loses its target only if that target is one of the walls collected this
        /// cast; any other troop loses it if it targets a jumpable wall. In both cases the troop is
        /// tracked and flickers.
        /// </summary>
        void ApplySkill(TroopObject troopObject)
        {
            if (troopObject.troopType == Player.Troop.TroopType.WALLBREAKER)
            {

                // The cast gives null when the target is not a tile, and null never matches
                // because only walls are added to the list.
                if (_affectedTileObjectList.Contains(troopObject.compTroopObject.targetObject as BgTileObject))
                {
                    troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, true);
                }
            }
            else
            {
                if (troopObject.compTroopObject.targetObject != null)
                {
                    if (troopObject.compTroopObject.targetObject is BgWall)
                    {
                        BgWall wall = troopObject.compTroopObject.targetObject as BgWall;
                        if (wall.isJumpAllowed)
                            troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, true);
                    }
                }
            }

            _affectedTroopObjectList.Add(troopObject);
            troopObject.compTroopObject.PlayFlickerEffect();
        }

		/// <summary>
		/// With isForce every tracked troop is released; otherwise only those farther than range or
		/// no longer alive. Example: with range 4, a troop 4.5 units away is released and its
		/// effect stopped.
		/// </summary>
		void ResetTroopState(bool isForce = false) {
			if(_affectedTroopObjectList != null) {
				TroopObject troopObject;
				int count = _affectedTroopObjectList.Count;
				for(int i = count - 1; i >= 0; i--) {
					troopObject = _affectedTroopObjectList[i];

                    bool isRelease = isForce;
                    if(!isForce) {
                        float distance = Vector3.Distance(transform.position, troopObject.compTroopObject.transform.position);
                        if(distance > _skillTable.range || troopObject.isAlive == false)
                            isRelease = true;
                    }

					if(isRelease) { 
						if(troopObject != null) 
                        {
							troopObject.compTroopObject.StopEffect();
                            // Walking backwards keeps removal from shifting entries not yet visited.
                            _affectedTroopObjectList.Remove(troopObject);					
                        }
					}					
				}

                // Heroes use the same release rule as troops.
                for (int i = 0; i < _affectedHeroObjectList.Count; i++)
                {
                    bool isRelease = isForce;
                    if (!isForce)
                    {
                        float distance = Vector3.Distance(transform.position, _affectedHeroObjectList[i].compHeroObject.transform.position);
                        if (distance > _skillTable.range || _affectedHeroObjectList[i].isAlive == false)
                            isRelease = true;
                    }

                    if (isRelease && _affectedHeroObjectList[i] != null)
                    {
                        _affectedHeroObjectList.Remove(_affectedHeroObjectList[i]);
                    }
                }
			}
		}
        #endregion Private Methods
    }
}
