/*
 * Shared target selection and path delivery for troops. Create picks the handler subclass by
 * FindTargetHandlerType, and Init binds it to one troop, its component and its player data.
 * SearchTarget decides what the troop should attack and writes that into the component's
 * targetObject; a subclass FindPath then turns the target into a path request. Results come back
 * through FoundPath, which drops any result whose token is not the latest _token, flips z back and
 * fires the one-shot _findPathFinished callback. GetPossibleTroopToAttack also books the caller's
 * damage on the troop it returns, so heavily targeted enemies score worse in later searches.
 */
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Controller;
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using Player.Guild;
using Player.Hero;
using Player.Troop;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player.Troop.Handler
{
    public class FindTargetHandler : ICompFindTarget
    {
        protected CompTroopObject _compTroopObject;
        protected TroopObject _troopObject;
        protected PlayerData _myPlayerData;
        /// <summary>
        /// Pending path callback; FindPath overrides set it and FoundPath clears it just before
        /// invoking it.
        /// </summary>
        protected PathFinder.FindPathFinished _findPathFinished;
        /// <summary>
        /// Token of the most recent path request; FoundPath ignores results that carry any other
        /// token.
        /// </summary>
        protected int _token;
        FindTargetHandlerType _compFindTargetHandlerType;

        public FindTargetHandlerType _findTargetHandlerType
        {
            get { return _compFindTargetHandlerType; }
            set { _compFindTargetHandlerType = value; }

        }

        /// <summary>
        /// Init switches this to GUILDWALL in GUILD_ATTACK mode.
        /// </summary>
        BgType _currentBgWallType = BgType.WALL;

        /// <summary>
        /// Lets subclasses construct without arguments; each subclass constructor calls Init
        /// itself.
        /// </summary>
        public FindTargetHandler()
        {

        }

        public FindTargetHandler(TroopObject troopObject, FindTargetHandlerType type)
        {
            Init(troopObject, type);
        }

        /// <summary>
        /// GROUND maps to GroundTroopFindTarget; a type without a case here yields null.
        /// </summary>
        public static ICompFindTarget Create(TroopObject troopObject, FindTargetHandlerType type)
        {
            ICompFindTarget compFindTarget = null;

            switch(type)
            {
                case FindTargetHandlerType.SLIME:
                    compFindTarget = new SlimeFindTarget(troopObject, type);
                    break;

                case FindTargetHandlerType.WALLBREAKER:
                    compFindTarget = new WallBreakerFindTarget(troopObject, type);
                    break;

                case FindTargetHandlerType.GROUND:
                    compFindTarget = new GroundTroopFindTarget(troopObject, type);
                    break;

                case FindTargetHandlerType.AIR:
                    compFindTarget = new AirTroopFindTarget(troopObject, type);
                    break;
            }
            return compFindTarget;
        }

        /// <summary>
        /// Must run before any other member, since every method reads the component and player data
        /// set here. Calling it again rebinds the handler and resets the wall type.
        /// </summary>
        public void Init(TroopObject troopObject, FindTargetHandlerType type)
        {
            _troopObject = troopObject;

            _compTroopObject = troopObject.compTroopObject;
            _myPlayerData = troopObject.troopData.playerData;
            _findTargetHandlerType = type;
            _currentBgWallType = BgType.WALL;

            if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
            {
                _currentBgWallType = BgType.GUILDWALL;
            }
        }

        /// <summary>
        /// Picks one target and reports through findTargetCompleteEvent whether one was found. A
        /// forced target from changeTargetObject wins outright. Next, an attacker with a favourite
        /// building category takes the nearest live building of that category. Otherwise the
        /// nearest troop or building candidate competes with the nearest attackable hero, and the
        /// hero wins only when strictly closer.
        /// </summary>
        public virtual void SearchTarget(Vector3 position, float searchRange, FindTargetCompleteEvent findTargetCompleteEvent)
        {
            // If the component is null the callback is never invoked.
            if (_compTroopObject == null)
                return;

            // 강제 타겟이 지정되어 있는 경우
            if (_compTroopObject.changeTargetObject != null)
            {
                SetTarget(_compTroopObject.changeTargetObject);
                // The forced target is consumed, so it applies to one search only.
                _compTroopObject.changeTargetObject = null;

                findTargetCompleteEvent.Invoke(true);

                return;
            }

            IDestructible iDestructible = null;
            // Cleared on every search that gets past the forced-target check.
            _compTroopObject.originalTarget = null;

            // 가장 높은 우선 순위로 찾는 대상을 먼저 찾는다.
            if (_compTroopObject.isAttacker && _compTroopObject.troopProductTable.favoriteTargetBgCategory != BgTargetCategoryType.NORMAL)
            {
                // A null from this lookup falls through to the hero and troop comparison below.
                iDestructible = GetAliveFavoriteTargetBgObject(_compTroopObject.troopObject) as IDestructible;
            }

            // 우선타겟을 못 찾고 Hero가 있을경우 
            if (iDestructible == null)
            {
                // The hero lookup honours searchRange, while the troop searches below pass
                // float.MaxValue and so have no range limit.
                BaseHeroObject heroObject = GetPossibleHeroToAttack(position, searchRange);

                // float.MaxValue marks a missing candidate, so the final comparison can never pick
                // a side that has nothing.
                float distanceToHeroObject = float.MaxValue;
                float distanceToTroopObject = float.MaxValue;
                if (heroObject != null && heroObject.compHeroObject != null)
                {
                    // Measured from the troop's local position, whereas the other candidates are
                    // measured from the position argument.
                    distanceToHeroObject = Vector3.Distance(_compTroopObject.transform.localPosition, heroObject.compHeroObject.attackablePosition);
                }

                // 디펜스 모드면 영웅에 버금가는 우선순위로 트룹 체크
                if (Main.instance.gameMode == Main.GameModeType.DEFENSE || Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
                {
                    // In defense modes the nearest enemy troop is found first; attackers then also
                    // weigh the nearest non-wall building.
                    TroopObject troopObject = GetPossibleTroopToAttack(position, float.MaxValue);

                    if (troopObject != null && troopObject.compTroopObject != null)
                    {
                        distanceToTroopObject = (Vector3.Distance(position, troopObject.compTroopObject.transform.localPosition));
                        iDestructible = troopObject.compTroopObject;
                    }

                    // 공격측이면 id -1 은 벽파괴 유닛에게만 한정된다.
                    // 이때는 방어측 트룹이 빈영역 포탑보다 우선이다. 위에서 갱신된 TroopObject가 멀다면 포탑을 길게 먼저 친다.

                    float distanceToBgObject = float.MaxValue;
                    BgObject attackBgObject = null;
                    if (_compTroopObject.isAttacker)
                    {
                        attackBgObject = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectOrderByDistanceWithoutAllWall(position);

                        if (attackBgObject != null && attackBgObject.compBgObject != null)
                        {
                            distanceToBgObject = Vector3.Distance(position, attackBgObject.compBgObject.centerPoint);
                        }
                    }
                    // Strict comparison, so a tie keeps the troop. If neither candidate exists
                    // both distances stay float.MaxValue and iDestructible stays null.
                    if (distanceToBgObject < distanceToTroopObject)
                    {
                        iDestructible = attackBgObject as IDestructible;
                        distanceToTroopObject = distanceToBgObject;
                    }
                }
                else
                {
                    IDestructible attackDestructible = null;

                    // 공격측이면 id -1 은 벽파괴 유닛에게만 한정된다.
                    // 이때는 방어측 트룹이 빈영역 포탑보다 우선이다. 위에서 갱신된 TroopObject가 멀다면 포탑을 길게 먼저 친다.
                    if (_compTroopObject.isAttacker)
                    {
                        // Attackers take the nearest non-wall building unless an enemy troop is
                        // strictly closer to position.
                        attackDestructible = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectOrderByDistanceWithoutAllWall(position) as IDestructible;

                        if (attackDestructible != null)
                        {
                            float bgObjDistance = Vector3.Distance(position, attackDestructible.attackablePosition);
                            // This call books damage on the returned troop even when the building
                            // is kept.
                            TroopObject nearTroop = GetPossibleTroopToAttack(position, float.MaxValue);
                            if (nearTroop != null && nearTroop.compTroopObject != null)
                            {
                                if (bgObjDistance > Vector3.Distance(position, nearTroop.compTroopObject.attackablePosition))
                                    attackDestructible = nearTroop.compTroopObject;
                            }
                        }
                    }
                    else
                    {
                        TroopObject nearTroop = GetPossibleTroopToAttack(position, float.MaxValue);
                        if (nearTroop != null && nearTroop.compTroopObject != null)
                        {
                            attackDestructible = nearTroop.compTroopObject;
                        }
                    }


                    if (attackDestructible != null)
                    {
                        // Recomputed from the chosen object's attackablePosition so it can be
                        // compared with the hero distance below.
                        distanceToTroopObject = Vector3.Distance(position, attackDestructible.attackablePosition);
                        iDestructible = attackDestructible;
                    }
                }


                // Example: a building at 6 and a hero at 4 gives the hero, while a hero at 6 and a
                // building at 6 keeps the building. With no hero, distanceToHeroObject is
                // float.MaxValue and nothing changes.
                if (distanceToTroopObject > distanceToHeroObject)
                {
                    if (heroObject != null)
                    {
                        iDestructible = heroObject.compHeroObject;
                    }
                    else
                    {
                        iDestructible = null;
                    }
                }
            }

            bool result = false;
            if (iDestructible != null)
            {
                SetTarget(iDestructible);
                result = true;
            }

            // Invoked exactly once on every route that gets past the null-component check.
            findTargetCompleteEvent.Invoke(result);
        }

        /// <summary>
        /// Clears targetPosition so GetTargetPosition and the FindPath overrides follow the object
        /// rather than an old point.
        /// </summary>
        public void SetTarget(IDestructible target)
        {
            _compTroopObject.targetObject = target;
            _compTroopObject.targetPosition = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Only queues the target; the next SearchTarget call applies it and reports success.
        /// </summary>
        public void SetTargetAndFindPath(IDestructible target)
        {
            _compTroopObject.changeTargetObject = target;
        }

        /// <summary>
        /// Clears targetObject so the FindPath overrides fall through to their position branch,
        /// where a zero vector counts as no target.
        /// </summary>
        public void SetTargetByPosition(Vector3 targetPosition)
        {
            _compTroopObject.targetPosition = targetPosition;
            _compTroopObject.targetObject = null;
        }

        /// <summary>
        /// Checks, in order, a building, a troop component, a hero component, then a non-zero
        /// targetPosition; the zero vector doubles as nothing to aim at.
        /// </summary>
        public Vector3 GetTargetPosition()
        {
            if (_compTroopObject.targetObject is BgObject)
            {
                return (_compTroopObject.targetObject as BgObject).position;
            }
            else if (_compTroopObject.targetObject is CompTroopObject)
            {
                return (_compTroopObject.targetObject as CompTroopObject).transform.position;
            }
            else if (_compTroopObject.targetObject is CompHeroObject)
            {
                return (_compTroopObject.targetObject as CompHeroObject).transform.position;
            }
            else if (!_compTroopObject.targetPosition.Equals(new Vector3(0, 0, 0)))
            {
                return _compTroopObject.targetPosition;
            }

            return new Vector3(0, 0, 0);
        }

        /// <summary>
        /// The base handler does no path planning and returns -1 without calling the callback;
        /// subclasses override this.
        /// </summary>
        public virtual int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {
            return -1;
        }


        /// <summary>
        /// All live buildings in the troop's favourite category within a range of 1000 of the
        /// troop, nearest first, copied into a list.
        /// </summary>
        protected List<BgObject> GetAliveFavoriteTargetBgObjects(TroopObject troop)
        {
            return _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsByCategoryTypeOrderByDistance(troop.troopProductTable.favoriteTargetBgCategory, _compTroopObject.transform.localPosition, 1000f).ToList();
        }

        /// <summary>
        /// Nearest such building, or null when any link in the player data chain is missing.
        /// </summary>
        protected BgObject GetAliveFavoriteTargetBgObject(TroopObject troop)
        {
            if (troop == null || _compTroopObject == null || _myPlayerData == null || _myPlayerData.enemyPlayerData == null)
            {
                return null;
            }

            return _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectByCategoryTypeOrderByDistance(troop.troopProductTable.favoriteTargetBgCategory, _compTroopObject.transform.localPosition, 1000f);
        }

        // 실제로 공격 가능한 Hero tory 이것을 찾는다.
        public BaseHeroObject GetPossibleHeroToAttack(Vector3 searchPosition, float searchRange)
        {
            if (_myPlayerData == null || _myPlayerData.enemyPlayerData == null || _myPlayerData.enemyPlayerData.heroData == null)  return null;
            if (_troopObject == null) return null;

            BaseHeroObject heroObject = null;

            // The troop's ground and air flags choose which hero lookup runs; a troop that attacks
            // neither gets null.
            if (_troopObject.troopProductTable.isAttackGround == true && _troopObject.troopProductTable.isAttackAir == true)
            {
                heroObject = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectOrderByDistance(searchPosition, searchRange);
            }
            else if (_troopObject.troopProductTable.isAttackGround == true && _troopObject.troopProductTable.isAttackAir == false)
            {
                heroObject = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedGroundBaseHeroObjectOrderByDistance(searchPosition, searchRange);
            }
            else if (_troopObject.troopProductTable.isAttackGround == false && _troopObject.troopProductTable.isAttackAir == true)
            {
                heroObject = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedAirBaseHeroObjectOrderByDistance(searchPosition, searchRange);
            }

            return heroObject;
        }

        /// <summary>
        /// Returns the enemy troop with the lowest score. The score is its distance to this troop
        /// plus the amount by which damage already booked against it exceeds its max HP. Example:
        /// an enemy 5 away with 130 booked against 100 HP scores 35, and one 20 away with nothing
        /// booked scores 20, so the second wins.
        /// </summary>
        public TroopObject GetPossibleTroopToAttack(Vector3 searchPosition, float searchRange)
        {
            if (_troopObject == null || _myPlayerData == null)
            {
                return null;
            }
            if (_myPlayerData.enemyPlayerData == null) return null;

            List<TroopObject> troopList = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObject();
            TroopObject targetedTroopObject = null;
            float targetedDistance = float.MaxValue;
            //트룹의 경로를 기반으로 남은 체력이 높은 놈에게 먼저 공격하자
            // 공격 유닛의 우선권이 중요하다. 타겟이 공격유닛일 경우 수식을 바꾸어야 한다.
            foreach (TroopObject tempTroopObject in troopList)
            {
                // Null or untargetable entries are skipped.
                if (tempTroopObject != null && tempTroopObject.isTargetable == true)
                {
                    // A ground candidate is weighed only by troops that attack ground, and an air
                    // candidate only by troops that attack air.
                    if (_troopObject.troopProductTable.isAttackGround == true && tempTroopObject.troopProductTable.isGroundTroop == true)
                    {
                        // 방어건물 트룹 공격대상 선정 규칙
                        // 타겟의 level에 따라서 가중치가 달라진다. 공격자의 우선권이 낮을수록 유리해진다.

                        // 1. 1차 필터 트룹의 위치와 더해지는 가중치.. 포탑 위치로 선택되는거 방지
                        // 2. 2차 가중치 경로로 계산된 값을 고려해야 하는데 계산량이 많아짐. 일단은 배제.
                        // 3. 3차 잔여 HP와 더해서 정확성을 보완, 특히 방어 포탑에 맞은 적기를 먼저 쫓게 한다.
                        

                        float distanceToTroopObject = Vector3.Distance(tempTroopObject.position, _troopObject.position) + Mathf.Max(0, tempTroopObject.targetedDamageAmount - tempTroopObject.maxHp);
                        

                        // Strict less-than keeps the earlier entry in list order on a tie.
                        if (distanceToTroopObject < targetedDistance)
                        {
                            targetedTroopObject = tempTroopObject;
                            targetedDistance = distanceToTroopObject;
                        }
                    }
                    else if (_troopObject.troopProductTable.isAttackAir == true && tempTroopObject.troopProductTable.isGroundTroop == false)
                    {
                        float distanceToTroopObject = Vector3.Distance(tempTroopObject.position, _troopObject.position) + Mathf.Max(0, tempTroopObject.targetedDamageAmount - tempTroopObject.maxHp);

                        if (distanceToTroopObject< targetedDistance)
                        {
                            targetedTroopObject = tempTroopObject;
                            targetedDistance = distanceToTroopObject;
                        }
                    }
                }
            }

            if (targetedTroopObject != null)
            {
                // Books this troop's damage on the winner on every call, whether or not the caller
                // then targets it.
                targetedTroopObject.targetedDamageAmount += _troopObject.attackDamage;
            }


            return targetedTroopObject;
        }

        /// <summary>
        /// Drops results whose token differs from _token, so a newer request supersedes one still
        /// in flight. The path is edited in place to undo the z flip made for the path finder.
        /// </summary>
        protected void FoundPath(int token, List<Vector3> path)
        {
            if (_token == token)
            {
                for (int i = 0; i < path.Count; i++)
                {
                    Vector3 pathTemp = path[i];

                    path[i] = new Vector3(pathTemp.x, pathTemp.y, -pathTemp.z);
                }

                if (_findPathFinished != null)
                {
                    // The field is cleared before invoking, so a new FindPath started inside the
                    // callback keeps its own callback, and a second result for the same token
                    // finds null and is ignored.
                    PathFinder.FindPathFinished tempFindPathFinished = _findPathFinished;
                    _findPathFinished = null;
                    tempFindPathFinished(token, path);
                }
            }
        }
    }
}
