/*
 * Target search for wall-breaking troops. For attackers, SearchTarget builds a distance-ordered
 * list from bgData for the current wall type and tries its entries one by one, setting each as the
 * target and requesting a path with FoundPrePath as the callback. CheckPath accepts a path if a
 * later step lands where the path finder's penalty is not 1 and bgData has a tile. Otherwise
 * FoundPrePath calls SearchTarget again with a null callback to move to the next entry, and after
 * _maxSearchCount tries a fallback takes the nearest wall that is not jump-allowed. Defenders skip
 * this and chase the nearest enemy troop.
 */
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using System.Collections.Generic;
using UnityEngine;
using Player.Component.Interface;
using Player.Hero;
using RenriVo.Controller;
using RenriVo.AssistantSystem.PathFinder;

namespace Player.Troop.Handler
{
    public class WallBreakerFindTarget : FindTargetHandler
    {
        delegate void DelegateFindTarget(bool isInitialSearch);
        /// <summary>
        /// Candidates for the current search, nearest first; null for defenders, which turns off
        /// the retry loop.
        /// </summary>
        private List<BgObject> _closestBgObjects = null;
        /// <summary>
        /// Target whose path last passed CheckPath.
        /// </summary>
        private IDestructible _originalTarget = null;
        private int _searchCount = 0;
        /// <summary>
        /// Cap on candidates tried before the fallback. Each attacker search lowers it to the list
        /// size and stores the result back, so later searches use the smallest size seen so far,
        /// starting from 30.
        /// </summary>
        private int _maxSearchCount = 30;
        /// <summary>
        /// The caller's callback, kept across the asynchronous retries and cleared once it fires.
        /// </summary>
        private FindTargetCompleteEvent _findTargetCompleteEvent = null;

        /// <summary>
        /// Separate from the base field of the same name. It becomes GUILDWALL only in GUILD_ATTACK
        /// mode with a guild controller whose town type is not NONE.
        /// </summary>
        private BgType _currentBgWallType = BgType.WALL;

        public WallBreakerFindTarget(TroopObject troopObject, FindTargetHandlerType type)
        {
            Init(troopObject, type);

            _currentBgWallType = BgType.WALL;
            if ((Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK) &&
                 Main.instance.guildAttackController != null && Main.instance.guildAttackController.guildTownType != Player.Guild.GuildTownType.NONE)
            {
                _currentBgWallType = BgType.GUILDWALL;
            }
        }

        /// <summary>
        /// A non-null callback starts a new search; a null callback, as FoundPrePath passes, means
        /// move to the next candidate.
        /// </summary>
        public override void SearchTarget(Vector3 position, float searchRange, FindTargetCompleteEvent findTargetCompleteEvent)
        {
            if (_compTroopObject == null)
            {
                return;
            }

            // 강제 타겟이 지정되어 있는 경우
            if (_compTroopObject.changeTargetObject != null)
            {
                SetTarget(_compTroopObject.changeTargetObject);
                _compTroopObject.changeTargetObject = null;

                // Unlike the base version, the callback may be null here.
                if (findTargetCompleteEvent != null)
                {
                    findTargetCompleteEvent.Invoke(true);
                }

                return;
            }

            if (findTargetCompleteEvent != null)
            {
                //외부에서 처음으로 호출한 경우...
                _findTargetCompleteEvent = findTargetCompleteEvent;

                if (_compTroopObject.isAttacker)
                {
                    _searchCount = 0;
                    // Restarts the counter and captures the candidates ordered from the troop's
                    // current local position.
                    _closestBgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(_currentBgWallType, _compTroopObject.transform.localPosition);
                    // Example: 12 candidates lower the cap from 30 to 12; an empty list makes it
                    // 0, so the fallback below runs at once.
                    _maxSearchCount = Mathf.Min(_closestBgObjects.Count, _maxSearchCount);
                }
                else
                {
                    // Defenders finish in this branch, and with the list null the retry block
                    // below is skipped.
                    _closestBgObjects = null;

                    // 방어측 트룹은 검색시 담을 무시하고 무조건 자기 위치 근처의 유닛이나 건물로 공격 가도록 한다.
                    TroopObject targetedTroopObject = GetPossibleTroopToAttack(_compTroopObject.cachedTransform.localPosition, float.MaxValue);
                    if (targetedTroopObject != null)
                    {
                        IDestructible iDestructible = targetedTroopObject.compTroopObject;
                        _compTroopObject.SetTarget(iDestructible);
                        _findTargetCompleteEvent.Invoke(true);
                        _findTargetCompleteEvent = null;
                    }
                    else
                    {
                        _findTargetCompleteEvent.Invoke(false);
                        _findTargetCompleteEvent = null;
                    }
                }
            }
            else
            {
                //검색 카운터 증가...
                _searchCount += 1;
            }


            if (_closestBgObjects != null)
            {
                // Reached after every candidate up to the cap has been rejected, or straight away
                // when the cap is 0.
                if (_searchCount == _maxSearchCount)
                {
                    if (_compTroopObject.isAttacker)
                    {
                        // The fallback first looks for walls of the current type within 1000 of
                        // position, then uses the broader distance-ordered query if that finds
                        // none.
                        _closestBgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsByTypeOrderByDistance(_currentBgWallType, position, 1000f);

                        if(_closestBgObjects.Count == 0)
                            _closestBgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(_currentBgWallType, position);

                        if (_closestBgObjects == null)
                        {
                            return;
                        }

                        for (int i = 0; i < _closestBgObjects.Count; i++)
                        {
                            if (_closestBgObjects[i] is BgWall)
                            {
                                if ((_closestBgObjects[i] as BgWall).isJumpAllowed)
                                {
                                    //만약 월브레이커들이 점프 가능한 벽일 경우(즉, 성벽일 경우),
                                    //무시하도록 한다...
                                    continue;
                                }
                            }

                            IDestructible iDestructible = _closestBgObjects[i] as IDestructible;
                            // The component's originalTarget and its target are both set to the
                            // first entry that is not a jump-allowed wall.
                            _compTroopObject.originalTarget = iDestructible;
                            _compTroopObject.SetTarget(iDestructible);

                            break;
                        }

                        // Reports true whether or not the loop found such an entry.
                        _findTargetCompleteEvent.Invoke(true);
                        _findTargetCompleteEvent = null;
                    }
                    else
                    {
                        // 방어측 트룹은 벽 생성이 불가능하기 때문에 무조건 트룹을 쫓게 한다.
                        TroopObject targetedTroopObject = GetPossibleTroopToAttack(_compTroopObject.cachedTransform.localPosition, float.MaxValue);
                        if (targetedTroopObject != null)
                        {
                            IDestructible iDestructible = targetedTroopObject.compTroopObject;
                            _compTroopObject.SetTarget(iDestructible);
                            _findTargetCompleteEvent.Invoke(true);
                            _findTargetCompleteEvent = null;
                        }
                        else
                        {
                            _findTargetCompleteEvent.Invoke(false);
                            _findTargetCompleteEvent = null;
                        }
                    }
                }
                else
                {
                    // Tries candidate number _searchCount by making it the target and requesting a
                    // path; FoundPrePath then accepts it or comes back here with the next index.
                    _compTroopObject.SetTarget(_closestBgObjects[_searchCount] as IDestructible);
                    _compTroopObject.FindPath(FoundPrePath, false);
                }
            }
        }

        /// <summary>
        /// Uses the same goal selection as the ground handlers, but the range is always the doubled
        /// attack range plus building size, and DestinationRadius is not consulted.
        /// </summary>
        public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {
            _findPathFinished = findPathCompleteEvent;
            // Example: an attack range of 1.2 gives (int)2.4 = 2.
            int attackRange = (int)(_compTroopObject.troopObject.attackRange * 2); //공격 거리.
            Vector3 goal = Vector3.zero; //목적지.

            _compTroopObject.IsMoveableTarget = false;

            if (_compTroopObject.targetObject is BgObject)
            {
                // BgObject 공격시.

                //목적지 설정.
                goal = (_compTroopObject.targetObject as BgObject).compBgObject.centerPoint;
                attackRange += (_compTroopObject.targetObject as BgObject).bgResourceTable.innerTileSize;
            }
            else if (_compTroopObject.targetObject != null)
            {
                //Attack할 슬롯을 타겟으로 한 경우.

                _compTroopObject.IsMoveableTarget = true;
                goal = _compTroopObject.targetObject.attackablePosition;
            }
            else if (_compTroopObject.targetPosition != Vector3.zero)
            {
                // 해당 world 좌표로 공격.
                goal = _compTroopObject.targetPosition;
            }

            _compTroopObject.Stop();

            var originPos = _compTroopObject.transform.localPosition;
            originPos.z = -originPos.z;

            var goalPos = goal;
            goalPos.z = -goalPos.z;

            // The stored token lets FoundPrePath ignore results for candidates tried earlier.
            _token = Main.instance.quarterMapSubController.pathFinder.FindPath(originPos,
                                                                                    goalPos,
                                                                                   attackRange, FoundPath, ignoreWall);


            return _token;

        }

        /// <summary>
        /// Result handler for each candidate's path. The path keeps the path finder's z orientation
        /// because FoundPath is not involved.
        /// </summary>
        void FoundPrePath(int token, List<Vector3> path)
        {
            if (_compTroopObject == null)
            {
                return;
            }

            // Results from superseded requests are dropped, so only the newest candidate's path is
            // judged.
            if (_token == token)
            {
                if (CheckPath(ref path))
                {
                    _findTargetCompleteEvent.Invoke(true);
                    _findTargetCompleteEvent = null;
                }
                else
                {
                    // A null callback advances _searchCount by one and tries the next candidate or
                    // the fallback.
                    SearchTarget(_compTroopObject.transform.localPosition, float.MaxValue, null);
                }
            }
        }

        /// <summary>
        /// Scans the path from its second point, skipping the start. y is the negated path z,
        /// undoing the flip made before the request. A point passes when the penalty at twice its
        /// integer coordinates is not 1 and bgData holds a tile at those coordinates. The first
        /// passing point accepts the whole path and records the current target as _originalTarget.
        /// </summary>
        bool CheckPath(ref List<Vector3> path)
        {
            for (int i = 1; i < path.Count; i++)
            {
                Vector3 pathTemp = path[i];
                int x = (int)pathTemp.x;
                int y = (int)-pathTemp.z;

                int getPenaltyValue = Main.instance.quarterMapSubController.pathFinder.GetPenalty(x * 2, y * 2);

                if (getPenaltyValue != 1)
                {
                    BgTileObject bgTileObject = _myPlayerData.enemyPlayerData.bgData.GetTile(x, y);
                    if (bgTileObject != null)
                    {
                        _originalTarget = _compTroopObject.targetObject;
                        return true;
                    }
                }
            }

            return false;
        }

        bool IsRecentTargetWall()
        {
            if (_compTroopObject.targetObject is BgObject)
            {
                if ((_compTroopObject.targetObject as BgObject).bgType == _currentBgWallType)
                {
                    return true;
                }
            }

            return false;
        }

        bool IsRecentTargetDead()
        {
            bool isAlive = false;

            if (_compTroopObject.targetObject != null)
            {
                isAlive = _compTroopObject.targetObject.isAlive;
            }

            if (isAlive == false)
            {
                return true;
            }

            return false;
        }



        bool IsOriginalTargetAlive()
        {
            if (_originalTarget == null)
            {
                return false;
            }

            return _originalTarget.isAlive;
        }
    }
}
