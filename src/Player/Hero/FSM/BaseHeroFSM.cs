/*
 * Shared base for hero states. It caches the hero component, its base hero object and that
 * object's player data at construction, sets stateId to IDLE by default, and supplies empty Enter,
 * Act and Exit. Subclasses override these and set their own stateId after this constructor runs.
 */
using UnityEngine;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using Player.Component;
using Player.Common.Interface;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.PathFinder;
using Player.Component.Interface;
using RenriVo.Controller;

namespace Player.Hero.FSM
{
    public class BaseHeroFSM : State<HeroTransitionType, HeroStateType>//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        protected CompHeroObject      _compHeroObject;
        protected BaseHeroObject      _baseHeroObject;
        protected PlayerData         _myPlayerData;

        public BaseHeroFSM(CompHeroObject compHeroObject)
        {
            stateId                  = HeroStateType.IDLE;
            _compHeroObject          = compHeroObject;

            _baseHeroObject          = compHeroObject.baseHeroObject;
            // compHeroObject and its baseHeroObject must be set when the state is built, because
            // both are dereferenced here. A baseHeroObject replaced later is not seen through
            // these cached fields.
            _myPlayerData            = compHeroObject.baseHeroObject.playerData;
        }

        public override void Enter()
        {
        }

        public override void Act(params object[] args)
        {
        }

        public override void Exit()
        {
        }
    }
}
