/*
 * Keeps a hero at its temple. Enter handles sleep by calling Sleep or CompleteSleep according to
 * the hero's HeroState. Every Act pins the hero's localPosition to the temple center, except while
 * isWait is set or when the base object is not a HeroObject. No transitions happen in this state.
 */
using UnityEngine;

using RenriVo.AssistantSystem.PathFinder;
using Player.Component;
using Player.Bg;
using RenriVo.Controller;

namespace Player.Hero.FSM
{
    public class StayInTemple : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        private const float intervalTimeMin = 5;
        private const float intervalTimeMax = 10;

        /// <summary>
        /// Set only when the base object is a HeroObject; otherwise Act returns at once.
        /// </summary>
        private HeroObject _heroObject;

        public StayInTemple(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.STAY_IN_TEMPLE;
            if (compHeroObject.baseHeroObject is HeroObject)
            {
                _heroObject = compHeroObject.baseHeroObject as HeroObject;
            }
        }

        /// <summary>
        /// 업그레이드 리스트에서의 SelectedHero 레이블이 존재할 때 대기상태.
        /// </summary>
        public bool isWait
        { get; set; }

        private void CheckSleep()
        {
            if (_compHeroObject != null && _compHeroObject.baseHeroObject != null)
            {
                // A hero whose state is SLEEPING plays its sleep; any other state runs
                // CompleteSleep.
                if (_compHeroObject.baseHeroObject.state == HeroState.SLEEPING)
                {
                    _compHeroObject.Sleep();
                }
                else
                {
                    _compHeroObject.CompleteSleep();
                }
            }
            else
            {
                _compHeroObject.ChangeAnimation("Idle", false);
            }
        }
        
        public override void Enter()
        {
            CheckSleep();
        }

        public override void Act(params object[] args)
        {
            if (isWait) return;
            if (_heroObject == null || _compHeroObject == null) return;

            if (_heroObject.currentBgHeroTemple != null)
            {
                // The position is rewritten every frame, so any other movement is undone while in
                // this state.
                _compHeroObject.transform.localPosition = _heroObject.currentBgHeroTemple.compBgObject.centerPoint;
            }
        }

        public override void Exit()
        {
        }
    }

}
