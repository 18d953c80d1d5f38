/*
 * Chooses what a hero attacks and stores the choice on its CompHeroObject. SearchTarget first
 * finds the nearest attackable enemy hero. For an own hero in attack mode it then weighs an enemy
 * Bg object against the best troop; otherwise it takes the nearest visible troop in range. An
 * enemy hero replaces that pick only when it is strictly closer. The winner goes through
 * SetTarget, and the callback then learns whether anything was found. Init must run first, since
 * every search reads the cached component and player data; Create returns a ground or air subclass
 * that supplies FindPath.
 */
using Player;
using Player.Troop;
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.PathFinder;
using Player.Component;
using Player.Common.Interface;
using System.Linq;
using Player.Bg;
using RenriVo.Controller;
using Player.Skill;

namespace Player.Hero.Handler
{
    public class FindTargetHandler
        : Player.Component.Interface.ICompFindTarget
    {
        // 캐싱 변수
        protected Player.Component.CompHeroObject _compHeroObject;
        protected BaseHeroObject _baseHeroObject;
        protected PlayerData _myPlayerData;
        /// <summary>
        /// Set by Init: GUILDWALL in guild attack mode, WALL otherwise.
        /// </summary>
        protected BgType _currentBgType = BgType.WALL;

        /// <summary>
        /// Set true only by SetTargetAndFindPath and reset to false by Init.
        /// </summary>
        private bool _isChangeTarget;

        public FindTargetHandler(BaseHeroObject baseHeroObject)
        {
            Init(baseHeroObject);
        }

        /// <summary>
        /// Returns null for any type other than GROUND or AIR, so callers must check the result;
        /// both subclasses run Init through the base constructor.
        /// </summary>
        public static Player.Component.Interface.ICompFindTarget Create(BaseHeroObject baseHeroObject, Player.Component.Interface.FindTargetHandlerType type)
        {
            Player.Component.Interface.ICompFindTarget retVal = null;

            switch (type)
            {
                case Component.Interface.FindTargetHandlerType.GROUND:
                    retVal = new GroundFindTargetHero(baseHeroObject);
                    break;
                case Component.Interface.FindTargetHandlerType.AIR:
                    retVal = new AirFindTargetHero(baseHeroObject);
                    break;
            }

            return retVal;
        }

        public void Init(BaseHeroObject baseHeroObject)
        {
            _baseHeroObject = baseHeroObject;
            _compHeroObject = baseHeroObject.compHeroObject;
            _myPlayerData = baseHeroObject.playerData;

            _currentBgType = BgType.WALL;

            // Reads the global Main.instance, so Init needs it to exist.
            if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
            {
                _currentBgType = BgType.GUILDWALL;
            }

            _isChangeTarget = false;
        }

        /// <summary>
        /// Calls findTargetCompleteEvent once per search; when nothing is found the previous
        /// targetObject is left in place and false is reported.
        /// </summary>
        public virtual void SearchTarget(Vector3 position, float searchRange, Component.Interface.FindTargetCompleteEvent findTargetCompleteEvent)
        {
            Player.Common.Interface.IDestructible targetObject = null;
            // 캐릭터의 피격 대상 찾기
            _compHeroObject.originalTarget = null;
            BaseHeroObject nearHeroObject = null;

            nearHeroObject = GetPossibleBaseHeroToAttack(position, searchRange);

            // Measured from the hero's own position, and float.MaxValue when no hero is found, so
            // the comparison at the end can never pick a missing hero.
            float nearHeroDistance = nearHeroObject != null ? Vector3.Distance(_compHeroObject.transform.localPosition, nearHeroObject.compHeroObject.attackablePosition) : float.MaxValue;
            float minTargetDistance = float.MaxValue;

            // 공격 모드 일때만 Bg 를 찾음.
            if (_compHeroObject.baseHeroObject.isMine && _compHeroObject.isAttackMode)
            {
                // 내가 하드웨어를 공격할때 하드웨어 찾기
                BgObject nearBgObject = null;

                // A favourite category other than NORMAL is looked up first, within 1000 of the
                // hero's own position; without a hit, the nearest alive Bg excluding walls around
                // position is used.
                if (_baseHeroObject.heroProductTable.favoriteTargetBgCategory != BgTargetCategoryType.NORMAL)
                {
                    nearBgObject = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectByCategoryTypeOrderByDistance(_baseHeroObject.heroProductTable.favoriteTargetBgCategory, _compHeroObject.transform.localPosition, 1000f);
                }

                if (nearBgObject == null)
                {
                    nearBgObject = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectOrderByDistanceWithoutAllWall(position);
                }
                
                if (nearBgObject != null)
                {
                    // The call also adds this hero's damage to the returned troop's
                    // targetedDamageAmount, even when the Bg object wins below.
                    TroopObject nearTroopObject = GetPossibleTroopToAttack(position, float.MaxValue);
                    minTargetDistance = Vector3.Distance(position, nearBgObject.compBgObject.centerPoint);

                    if (nearTroopObject != null)
                    {
                        float troopDistance = Vector3.Distance(position, nearTroopObject.compTroopObject.attackablePosition);
                        // Ties go to the troop: with Bg and troop both at distance 5 the
                        // comparison is false and the troop becomes the target.
                        if (troopDistance > minTargetDistance)
                        {
                            targetObject = nearBgObject as Player.Common.Interface.IDestructible;
                        }
                        else
                        {
                            minTargetDistance = troopDistance;
                            targetObject = nearTroopObject.compTroopObject;
                        }
                    }
                    else
                    {
                        targetObject = nearBgObject as Player.Common.Interface.IDestructible;
                    }
                }
            }
            // 방어 모드일때 병사 찾기
            else
            {
                // Range is checked from position but ranking uses distance from the hero itself;
                // because of <=, a later troop at equal distance replaces an earlier one, and
                // invisible troops are skipped.
                List<TroopObject> deployedTroopList = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObject();

                foreach (TroopObject troopObject in deployedTroopList)
                {
                    if(troopObject.transformTroop == null)
                    {
                        continue;
                    }
                    float diatance = Vector3.Distance (position, troopObject.transformTroop.localPosition);

                    if (diatance <= searchRange)
                    {
                        
                        diatance = Vector3.Distance(_compHeroObject.transform.localPosition, troopObject.transformTroop.localPosition);

                        if(diatance <= minTargetDistance && !troopObject.isAffectedBySkillInvisible)
                        {
                            targetObject = troopObject.compTroopObject;
                            minTargetDistance = diatance;
                        }
                    }
                }
            }

            // Example: a chosen troop at 4 and an enemy hero at 3 gives the hero; with no earlier
            // pick minTargetDistance stays float.MaxValue, so any found hero wins. The two
            // distances can come from different reference points.
            if (minTargetDistance > nearHeroDistance)
            {
                targetObject = nearHeroObject.compHeroObject;
            }

            bool retVal = false;

            // 타겟이 잡혔을 경우
            if (targetObject != null)
            {
                SetTarget(targetObject);
                retVal = true;
            }

            findTargetCompleteEvent.Invoke(retVal);
        }

        /// <summary>
        /// Clearing targetPosition to zero matters because GetTargetPosition and FindPath treat
        /// Vector3.zero as no position target.
        /// </summary>
        public void SetTarget(Player.Common.Interface.IDestructible target)
        {
            _compHeroObject.targetObject = target;
            _compHeroObject.targetPosition = Vector3.zero;
        }

        /// <summary>
        /// Same as SetTarget but also raises _isChangeTarget.
        /// </summary>
        public void SetTargetAndFindPath(Player.Common.Interface.IDestructible target)
        {
            _isChangeTarget = true;
            _compHeroObject.targetObject = target;
            _compHeroObject.targetPosition = Vector3.zero;
        }

        /// <summary>
        /// Drops the object target so the position is used; passing Vector3.zero leaves the hero
        /// with no target at all.
        /// </summary>
        public void SetTargetByPosition(Vector3 targetPosition)
        {
            _compHeroObject.targetObject = null;
            _compHeroObject.targetPosition = targetPosition;
        }

        /// <summary>
        /// Scores each alive deployed troop the hero can hit (ground troops when isAttackGround,
        /// others when isAttackAir) by distance from the hero's own position plus any damage
        /// already reserved beyond its max HP. Returns the lowest scorer, or null. Example: 10
        /// units away, 150 reserved and 100 max HP scores 10 + 50 = 60.
        /// </summary>
        public TroopObject GetPossibleTroopToAttack(Vector3 searchPosition, float searchRange)
        {
            List<TroopObject> deployedTroopList = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObject();

            TroopObject result = null;
            float minDamageTargetScore = float.MaxValue;

            foreach (TroopObject troop in deployedTroopList)
            {
                if(_baseHeroObject.heroProductTable.isAttackGround && troop.troopProductTable.isGroundTroop)
                {
                    float newScore = Vector3.Distance(troop.position, _baseHeroObject.position) + Mathf.Max(0, troop.targetedDamageAmount - troop.maxHp);

                    if (newScore < minDamageTargetScore && !troop.isAffectedBySkillInvisible)
                    {
                        result = troop;
                        minDamageTargetScore = newScore;
                    }
                }
                else if(_baseHeroObject.heroProductTable.isAttackAir && !troop.troopProductTable.isGroundTroop)
                {
                    float newScore = Vector3.Distance(troop.position, _baseHeroObject.position) + Mathf.Max(0, troop.targetedDamageAmount - troop.maxHp);

                    if (newScore < minDamageTargetScore && !troop.isAffectedBySkillInvisible)
                    {
                        result = troop;
                        minDamageTargetScore = newScore;
                    }
                }
            }

            if (result != null)
            {
                // Reserves this hero's attack damage on the pick, so troops already due to take
                // more than their HP score worse in later searches.
                result.targetedDamageAmount += _baseHeroObject.attackDamage;
            }

            return result;
        }

        /// <summary>
        /// An object target wins over a position target; Vector3.zero is returned when neither is
        /// set.
        /// </summary>
        public Vector3 GetTargetPosition()
        {
            Vector3 position = new Vector3(0, 0, 0);
            if(_compHeroObject.targetObject != null)
            {
                position = _compHeroObject.targetObject.attackablePosition;
            }
            else if(!_compHeroObject.targetPosition.Equals(new Vector3(0, 0, 0)))
            {
                position = _compHeroObject.targetPosition;
            }

            return position;
        }

        /// <summary>
        /// The base handler starts no request and returns -1.
        /// </summary>
        public virtual int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {
            return -1;
        }

        /// <summary>
        /// Picks the enemy hero query that matches what this hero can hit; a hero that attacks
        /// neither ground nor air gets null.
        /// </summary>
        public BaseHeroObject GetPossibleBaseHeroToAttack(Vector3 searchPosition, float searchRange)
        {
            BaseHeroObject heroObject = null;

            if (_baseHeroObject.heroProductTable.isAttackGround && _baseHeroObject.heroProductTable.isAttackAir)
            {
                heroObject = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectOrderByDistance(searchPosition, searchRange);
            }
            else if (_baseHeroObject.heroProductTable.isAttackGround && !_baseHeroObject.heroProductTable.isAttackAir)
            {
                heroObject = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedGroundBaseHeroObjectOrderByDistance(searchPosition, searchRange);
            }
            else if (!_baseHeroObject.heroProductTable.isAttackGround && _baseHeroObject.heroProductTable.isAttackAir)
            {
                heroObject = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedAirBaseHeroObjectOrderByDistance(searchPosition, searchRange);
            }

            return heroObject;
        }
    }
}
