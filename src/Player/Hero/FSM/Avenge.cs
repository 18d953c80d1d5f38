/*
 * Decides in Enter alone where a hero goes next with respect to its target. If it has a target
 * within attack range, it fires REACHED_TARGET. If the target is out of range, it asks for a path,
 * and FoundPath either follows that path or reports CANT_REACH_TARGET. With no target, it swaps
 * targetObject and originalTarget and fires CANT_REACH_TARGET. Act and Exit do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using Player.Component;
using Player.Component.Interface;
using Player.Common.Interface;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Controller;
using Player.Common;
using RenriVo.Base;

namespace Player.Hero.FSM
{
    public class Avenge : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        public Avenge(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.AVENGE;
        }

        public override void Enter()
        {
            if (_compHeroObject.targetObject != null)
            {
                if (_compHeroObject.canAttackTartget)
                {
                    // 이미 사거리 안에 있음
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                    return;
                }
                else
                {
                    // FindPath reports through FoundPath, which makes the transition; the second
                    // argument is the negation of isAttacker.
                    _compHeroObject.FindPath(FoundPath, !_compHeroObject.isAttacker);
                    return;
                }
            }
            else
            {
                // Because targetObject is null here, the swap leaves originalTarget null and makes
                // the former originalTarget the current target.
                IDestructible __temp = _compHeroObject.originalTarget;

                _compHeroObject.originalTarget = _compHeroObject.targetObject;
                _compHeroObject.SetTarget(__temp);

                _compHeroObject.fsm.PerformTransition(HeroTransitionType.CANT_REACH_TARGET, true);
                return;
            }
        }

        public override void Act(params object[] args)
        {
        }

        public override void Exit()
        {
        }

        public void FoundPath(int token, List<Vector3> path)
        {
            // The wall check runs only when _baseHeroObject.isMine is set. A blocked path swaps
            // the targets just as Enter does and reports CANT_REACH_TARGET instead of moving.
            if (_baseHeroObject.isMine && IsWallOnPath(ref path))
            {
                IDestructible __temp = _compHeroObject.originalTarget;

                _compHeroObject.originalTarget = _compHeroObject.targetObject;
                _compHeroObject.SetTarget(__temp);

                _compHeroObject.fsm.PerformTransition(HeroTransitionType.CANT_REACH_TARGET, true);
                return;
            }

            _compHeroObject.SetPath(path);
            _compHeroObject.fsm.PerformTransition(HeroTransitionType.FOUND_TARGET, true);
        }

        private bool IsWallOnPath(ref List<Vector3> _path)
        {
            // Index 0, the start point, is skipped. Each later point maps to grid x from x and
            // grid y from -z, each doubled for the pathfinder grid. For example, (3.7, 0, -2.2)
            // gives x=3, y=2 and GetPenalty(6, 4). Any penalty other than 1 counts as a wall.
            for (int i = 1; i < _path.Count; i++)
            {
                Vector3 _pos = _path[i];
                int x = (int)_pos.x;
                int y = (int)(-_pos.z);
                int walkableIndex;
                // 이동 경로를 체크한다.
                walkableIndex = Main.instance.quarterMapSubController.pathFinder.GetPenalty(x * 2, y * 2);

                if (walkableIndex != 1)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
