/*
 * Searches the whole map for a target and routes the hero toward it. Act calls SearchTarget every
 * frame until FoundTarget reports a hit. A target already in range then gives REACHED_TARGET;
 * otherwise a path request ends in FoundPath and FOUND_TARGET. For ground heroes, CheckPath cuts
 * the path at the first blocked point that holds an enemy tile. That tile becomes the target and
 * the earlier target is kept in originalTarget.
 */
using UnityEngine;
using System.Collections.Generic;

using Player.Bg;

using Player.Component;
using Player.Common.Interface;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.PathFinder;
using Player.Component.Interface;

using RenriVo.Controller;
using RenriVo.AssistantSystem.J;

namespace Player.Hero.FSM
{
    public class FindTarget : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        private bool isTargetFound;
        /// <summary>
        /// Never reset, so OnTargeted is called at most once over this state object's lifetime, not
        /// once per entry.
        /// </summary>
        private bool isFirstSearching = true;

        public FindTarget(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.FIND_TARGET;
        }

        public override void Enter()
        {
            isTargetFound              = false;
            _compHeroObject.targetObject = null;
        }

        public override void Act(params object[] args)
        {
            if (!isTargetFound)
            {
                // A radius of float.MaxValue puts no limit on distance; the search repeats each
                // frame until a target is found.
                _compHeroObject.SearchTarget(_compHeroObject.transform.localPosition, float.MaxValue, FoundTarget);
            }
        }

        public override void Exit()
        {
        }

        #region FoundTarget
        private void FoundTarget(bool isFound)
        {
            if (isFound)
            {
                isTargetFound = true;

                if (_compHeroObject.canAttackTartget)
                {
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                }
                else
                {
                    _compHeroObject.FindPath(FoundPath, !_compHeroObject.isAttacker);
                }
            }
        }

        private void FoundPath(int token, List<Vector3> path)
        {
            if (_compHeroObject == null) return;

            // Only ground heroes have their path checked against terrain.
            if (_compHeroObject.isGroundType)
            {
                CheckPath(ref path);
            }

            // OnTargeted is called on whichever target is current after CheckPath, which may be
            // the tile it picked.
            if (_compHeroObject.targetObject != null && isFirstSearching)
            {
                isFirstSearching = false;
                _compHeroObject.targetObject.OnTargeted();
            }

            _compHeroObject.SetPath(path);
            _compHeroObject.fsm.PerformTransition(HeroTransitionType.FOUND_TARGET, true);
        }

        private void CheckPath(ref List<Vector3> _path)
        {
            // Points use the same grid mapping as elsewhere: doubled x, and doubled negated z as
            // y. Index 0 is skipped. A blocked point without an enemy tile is passed over, and the
            // scan goes on.
            for (int i = 1; i < _path.Count; i++)
            {
                Vector3 _pos = _path[i];
                int x = (int)_pos.x;
                int y = (int)(-_pos.z);
                int walkableIndex;
                // 이동 경로에 있는 지형을 체크한다.
                walkableIndex = Main.instance.quarterMapSubController.pathFinder.GetPenalty(x * 2, y * 2);

                // 지형 찾음
                if (walkableIndex != 1)
                {
                    BgTileObject _enemyTile = _myPlayerData.enemyPlayerData.bgData.GetTile(x, y);
                    if (_enemyTile != null)
                    { 
                        _compHeroObject.originalTarget = _compHeroObject.targetObject;
                        _compHeroObject.SetTarget(_enemyTile as IDestructible);

                        // FoundPath의 보정치에서 마지막에서 2번째 포인트를 사용할때 벽끝으로 부터 공격거리만큼 떨어진 거리에서 공격하기 떄문에
                        // 이를 보완하기 위해서 마지막에서 2번째 포인트도 벽의 끝에 설정해줬다.

                        if (i != 1)
                        {
                            // Example: path[i-2]=(0,0,0), path[i-1]=(4,0,0), attackRange 1.5. The
                            // point moves min(4, 1.5)=1.5 toward path[i-2] and ends at (2.5,0,0).
                            // Taking the minimum keeps it from passing path[i-2].
                            float __attackRange = Mathf.Min((_path[i - 2] - _path[i - 1]).magnitude, _compHeroObject.baseHeroObject.heroProductTable.attackRange);
                            _path[i - 1] += (_path[i - 2] - _path[i - 1]).normalized * __attackRange;
                        }


                        // This leaves path[i-1] as the last point. Count now equals i, so the loop
                        // ends after this point.
                        _path.RemoveRange(i, _path.Count - i);
                    }
                }
            }
        }

        #endregion FoundTarget
    }

}
