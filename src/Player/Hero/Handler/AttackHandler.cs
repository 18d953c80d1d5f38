/*
 * Base for hero attack components. Create adds a SingleAttackHero or SplashAttackHero component to
 * the hero's GameObject and calls Init, and it returns null for any other type. Attack marks the
 * handler as attacking and runs DoAttack, whose base version only drops targets that have turned
 * invisible; subclasses call or replace it to deal damage.
 */
using UnityEngine;
using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Hero;
using Player.Hero.FSM;
using Player.Common.Interface;
using Player.Skill;
using Player.Troop;
using Player.Bg;

namespace Player.Hero.Handler
{
	public abstract class AttackHandler : MonoBehaviour, ICompAttackable
	{
		protected CompHeroObject compHeroObject;

		public bool isAttacker{get{return _isAttacker;}}

		protected BaseHeroObject _baseHeroObject;
		protected PlayerData _myPlayerData;
		protected bool isAttack = false;
		private bool _isAttacker = false;

		public virtual void Attack()
		{
			isAttack = true;
			DoAttack();
		}

		public virtual void CancelAttack()
		{
			isAttack = false;
		}

		protected virtual void DoAttack()
		{
			if(compHeroObject.targetObject is CompTroopObject)
			{
				var compTroopObject = (compHeroObject.targetObject as CompTroopObject);
				var troopObject = compTroopObject.troopObject;
				// Dead or missing troops are left alone; only a living troop under the
				// invisibility skill triggers the lost-target transition.
				if(troopObject != null && troopObject.isAlive && troopObject.isAffectedBySkillInvisible)
				{
					compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET);
				}
			}
		}

		protected void OnTargetDamaged(ref int damage,object attacker,object target)
		{
		}

		public static ICompAttackable Create( AttackHandlerType type, BaseHeroObject baseHeroObject){
			
			AttackHandler compHandler = null;
			switch(type)
			{
			case AttackHandlerType.SINGLE_ATTACK:
				compHandler = baseHeroObject.compHeroObject.gameObject.AddComponent<SingleAttackHero>();
				break;
			case AttackHandlerType.SPLASH_ATTACK:
				compHandler = baseHeroObject.compHeroObject.gameObject.AddComponent<SplashAttackHero>();
				break;
			default:
				break;
			}
			
			// Components added through AddComponent get no constructor arguments, so Init binds
			// the hero afterwards; DoAttack needs compHeroObject to be set.
			if(compHandler != null)
				compHandler.Init(baseHeroObject);
			
			return compHandler;
		}

		public virtual void Init( BaseHeroObject baseHeroObject ){
			_baseHeroObject = baseHeroObject;
			compHeroObject = baseHeroObject.compHeroObject;
		}

	}
}
