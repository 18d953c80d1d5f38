/*
 * Scans near the hero for opposing units and enemy tiles and then closes in on the chosen one. Act
 * runs FindTarget every repeatTime seconds while there is no target. FindTarget reads trackMap
 * cells and tiles at DeltaCache offsets around the hero. It takes the first living, targetable
 * candidate of a kind the hero can attack for which HasObstacleOnPath returns true. FindTarget
 * also leaves fixedRange and IsMoveableTarget set, and Act uses them for its range test. A
 * defender that collects no candidates walks toward a fixed point, or stops once near it.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.AssistantSystem.J;

using Player.Bg;

using Player.Component;
using Player.Component.Interface;
using Player.Common.Interface;
using Player.Component.Utilities;

using RenriVo.Controller;
using RenriVo.Base;

namespace Player.Hero.FSM
{
    /// <summary>
    /// Every 0.5 s, scans nearby tracking cells and enemy tiles for a target. It then reports
    /// REACHED_TARGET when within attackRange + fixedRange (fixedRange alone for a tile), and drops the target beyond 12 units.
    /// </summary>
    public class SearchTarget : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        private float accumulateTime;
        private float repeatTime = 0.5f;

        /// <summary>
        /// Reused for every scan and cleared at its start. Units are added with no duplicate check;
        /// tiles are added only if not already present.
        /// </summary>
        private List<IDestructible> targetList = new List<IDestructible>();

        /// <summary>
        /// Number of DeltaCache offsets scanned: π·r² truncated, with r taken from the config. For
        /// example, r=3 gives 28.27, so entries 0 to 27 are used.
        /// </summary>
        private int deltaRange;
        private float fixedRange;

        public SearchTarget(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.SEARCH_TARGET;

            if (_baseHeroObject is BossHeroObject)
            {
                deltaRange = (int)(ConfigDataTable.instance.hadesMissionBossAttackRange
                             * ConfigDataTable.instance.hadesMissionBossAttackRange
                             * 3.1415927f);
            }
            else
            {
                deltaRange = (int)(ConfigDataTable.instance.hadesMissionHeroAttackRange
                             * ConfigDataTable.instance.hadesMissionHeroAttackRange
                             * 3.1415927f);
            }
        }

        public override void Enter()
        {
            _compHeroObject.targetObject = null;

            if (_compHeroObject.isAttacker)
            {
                _compHeroObject.ChangeAnimation("Walk", false);
                _compHeroObject.Move();
            }
            else
            {
                _compHeroObject.ChangeAnimation("Idle", false);
            }
        }

        public override void Act(params object[] args)
        {
            if (_compHeroObject.targetObject == null)
            {
                // The first scan comes once accumulateTime reaches 0.5. Enter does not reset it,
                // so time left over from a previous visit carries forward.
                if (accumulateTime < repeatTime)
                {
                    accumulateTime += Time.deltaTime;
                }
                else
                {
                    accumulateTime = 0.0f;
                    FindTarget();
                }
            }
            else
            {
                // A dead target is dropped, and scanning resumes on later frames.
                if (!_compHeroObject.targetObject.isAlive)
                {
                    _compHeroObject.targetObject = null;
                    return;
                }

                float _distance = Vector3.Distance(_compHeroObject.attackablePosition, _compHeroObject.targetObject.attackablePosition);
                // fixedRange comes from the last FindTarget call. For a tile it already holds
                // attackRange plus half the tile's inner size, so range is measured to the tile's edge.
                if (_distance < (_compHeroObject.targetObject is BgObject ? 0f : _baseHeroObject.heroProductTable.attackRange) + fixedRange)
                {
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                }
                else if (_distance > 12f)
                {
                    _compHeroObject.targetObject = null;
                }
            }
        }

        public override void Exit()
        {
            _compHeroObject.Stop();
        }

        private void FindTarget()
        {
            // Hero position in the doubled grid with z negated. For example, (3.2,0,-4.6) gives
            // (6, 9), since -(int)(-9.2) is 9.
            IntVector2 _position = new IntVector2((int)(_compHeroObject.transform.localPosition.x * 2), -(int)(_compHeroObject.transform.localPosition.z * 2));

            targetList.Clear();
            for (int i = 0; i < deltaRange; i++)
            {
                TrackingData _tmpTrackingData
                    = Main.instance.currentBattleController.trackMap.GetTrankingDataOnTile(_position.x + DeltaCache.CacheX[i],
                                                                                            _position.y + DeltaCache.CacheY[i]);

                if (_compHeroObject.isAttacker)
                {
                    targetList.AddRange(_tmpTrackingData.compDefenderObjectList);
                }
                else
                {
                    targetList.AddRange(_tmpTrackingData.compAttackerObjectList);
                }

                // 인간급은 지형을 공격목표로 찾음
                if (i % 2 != 0)
                {
                    BgObject _targetTile
                        = _myPlayerData.enemyPlayerData.bgData.GetBgTileObject(new IntVector2((_position.x + DeltaCache.CacheX[i]) / 2,
                                                                                                (_position.y + DeltaCache.CacheY[i]) / 2));

                    if (_targetTile != null &&
                        _targetTile.bgType != BgType.MISSIONWALL &&
                        !targetList.Contains(_targetTile as IDestructible))
                    {
                        targetList.Add(_targetTile as IDestructible);
                    }
                }
            }

            if (targetList.Count > 0)
            {
                for (int i = 0; i < targetList.Count; i++)
                {
                    if (targetList[i] == null || !targetList[i].isAlive || !targetList[i].isTargetable)
                    {
                        continue;
                    }

                    // Sets IsMoveableTarget and fixedRange only for kinds the hero can attack.
                    // Other candidates are skipped.
                    if (_baseHeroObject.heroProductTable.isAttackGround && targetList[i].isGroundType
                        || _baseHeroObject.heroProductTable.isAttackAir && !targetList[i].isGroundType)
                    {
                        if (targetList[i] is BgObject)
                        {
                            BgObject tile = (targetList[i]) as BgObject;
                            _compHeroObject.IsMoveableTarget = false;
                            // Example: innerTileSize 2 and attackRange 1.5 give fixedRange
                            // (2+3)*0.5=2.5, so Act needs a distance below 2.5. For a unit,
                            // fixedRange is 1.0, so the distance must be below 1.5+1.0=2.5.
                            fixedRange = (tile.bgResourceTable.innerTileSize + _baseHeroObject.heroProductTable.attackRange * 2) * 0.5f;
                        }
                        else
                        {
                            _compHeroObject.IsMoveableTarget = true;
                            fixedRange = 1.0f;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    // The tested end point is the target's position pulled back toward the hero by
                    // fixedRange. A candidate is taken only when HasObstacleOnPath returns true;
                    // otherwise the loop tries the next one.
                    if (Main.instance.quarterMapSubController.pathFinder
                        .HasObstacleOnPath(_compHeroObject.transform.position, targetList[i].attackablePosition + (_compHeroObject.transform.position - targetList[i].attackablePosition).normalized * fixedRange, false))
                    {
                        // Attackers are already walking from Enter, so only defenders are started
                        // moving here.
                        if (!_compHeroObject.isAttacker)
                        {
                            _compHeroObject.ChangeAnimation("Walk", false);
                            _compHeroObject.Move();
                        }

                        _compHeroObject.targetPosition = Vector3.zero;
                        _compHeroObject.targetObject = targetList[i];

                        break;
                    }
                }
            }
            else if (!_compHeroObject.isAttacker)
            {
                // A hero farther than 3 units from (22,0,-10) starts walking if not already
                // moving; within 3 units, a moving hero stops and goes Idle.
                if (Vector3.Distance(new Vector3(22, 0, -10), _compHeroObject.transform.position) > 3)
                {
                    if (!_compHeroObject.IsMoving())
                    {
                        _compHeroObject.ChangeAnimation("Walk", false);
                        _compHeroObject.Move();
                    }
                }
                else if (_compHeroObject.IsMoving())
                {
                    _compHeroObject.ChangeAnimation("Idle", false);
                    _compHeroObject.Stop();
                }
            }
        }
    }
}
