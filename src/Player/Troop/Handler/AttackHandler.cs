/*
 * Base component for troop attack behaviours. Create adds the component that matches an
 * AttackHandlerType to the troop's game object and initializes it; for types it does not handle,
 * it returns null. Subclasses supply Attack, CancelAttack and DoAttack, and can count attacks
 * toward self-destruction through CheckForSelfDestruction. In the editor, lines are drawn from the
 * troop to its original and current targets.
 */
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using UnityEngine;

namespace Player.Troop.Handler
{
	public abstract class AttackHandler : MonoBehaviour, ICompAttackable
	{
		protected TroopObject _troopObject;
		protected CompTroopObject _compTroopObject;
		private bool _isAttacker;
		
		public bool isAttacker { get { return _isAttacker; } }

		public static ICompAttackable Create(AttackHandlerType type, TroopObject troopObject)
		{
			AttackHandler instance = null;
			
			switch (type) {
				case AttackHandlerType.SINGLE_ATTACK:
					instance = troopObject.compTroopObject.gameObject.AddComponent<SingleAttack>();
					break;
				case AttackHandlerType.SPLASH_ATTACK:
					instance = troopObject.compTroopObject.gameObject.AddComponent<SplashAttack>();
					break;
				case AttackHandlerType.CHAIN_ATTACK:
					instance = troopObject.compTroopObject.gameObject.AddComponent<ChainAttack>();
					break;	
				case AttackHandlerType.SLIME_ATTACK:
					instance = troopObject.compTroopObject.gameObject.AddComponent<SlimeAttack>();
					break;		
				default:
					break;
			}
		
			// Init is called only on an added component, so the returned handler already holds its
			// troop references.
			if (instance != null)
				instance.Init(troopObject);
			
			return instance;
		}

		public virtual void Init (TroopObject troopObject)
		{
			_troopObject = troopObject;
			_compTroopObject = troopObject.compTroopObject;
		}

		public abstract void Attack ();
		
		public abstract void CancelAttack ();

		protected void CheckForSelfDestruction ()
		{
			// A limit of 0 or less turns counting off; e.g. with a limit of 3, the third counted
			// attack destructs the troop.
			int numMaxAttackBeforeSelfDestruction = _troopObject.troopProductTable.numAttackBeforeDestruction;
			
			if (numMaxAttackBeforeSelfDestruction > 0)
				_compTroopObject.numOfAttack++;
			else
				return;
			
			if (numMaxAttackBeforeSelfDestruction > 0 && _compTroopObject.numOfAttack >= numMaxAttackBeforeSelfDestruction){
				// The troop component itself is the IDestructible that is destroyed.
				IDestructible destructible = _compTroopObject;
				
				if (destructible != null)
					destructible.Destruct ();
			}
		}

		/// <summary>
		/// This is an override point; the base leaves damage unchanged.
		/// </summary>
		protected virtual void OnTargetDamaged (ref int damage, object attacker, object target)
		{
		}

		protected abstract void DoAttack ();
		
		/// <summary>
		/// In the scene view, this draws a cube at the troop's attack position, a red line to
		/// originalTarget and a blue line to targetObject when they are set.
		/// </summary>
		private void OnDrawGizmos ()
		{
			Gizmos.DrawCube (_compTroopObject.attackablePosition, new Vector3(0.3f, 0.3f, 0.3f));

			if (_compTroopObject.originalTarget != null){
				Gizmos.color = Color.red;
				Gizmos.DrawLine (_compTroopObject.attackablePosition, _compTroopObject.originalTarget.attackablePosition);
			}

			if (_compTroopObject.targetObject != null){
				Gizmos.color = Color.blue;
				Gizmos.DrawLine (_compTroopObject.attackablePosition, _compTroopObject.targetObject.attackablePosition);
			}
		}
	}
}
