/*
 * Single-target attack handler. Ranged troops fire one pooled CompShot at the current target,
 * while melee troops damage the target directly with finalDamage. Attack runs DoAttack only while
 * the target is targetable, and both branches follow a hit with optional life steal and the
 * self-destruct check.
 */
using UnityEngine;
using System.Collections;

using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;

using Player.Bg;
using Player.Component;
using Player.Common.Interface;
using Player.Replay;


namespace Player.Troop.Handler
{
	public class SingleAttack : AttackHandler
	{
		#region implemented abstract members of AttackHandler

		/// <summary>
		/// Requires a non-null target; an untargetable one sends the FSM to LOST_TARGET.
		/// </summary>
		public override void Attack ()
		{
			if(_compTroopObject.targetObject.isTargetable)
			{
				DoAttack();
			}
			else
			{
				_compTroopObject.fsm.PerformTransition(Troop.FSM.TroopTransitionType.LOST_TARGET);
			}		
		}

		public override void CancelAttack ()
		{
			if(IsInvoking("DoAttack")){
				CancelInvoke("DoAttack");
			}
		}

		/// <summary>
		/// Has no yield, so calling it plays idle at once and returns null.
		/// </summary>
		IEnumerator OnAttackAnimFinished()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle();
			
			return null;
		}
		#endregion

		#region implemented abstract members of AttackHandler

		protected override void DoAttack ()
		{
			if(_troopObject.troopProductTable.isRangeAttack) {
				if(_compTroopObject.targetObject != null) {
					Vector3 rangedAttackYOffset = Vector3.zero;

					TroopResourceTable resTable = _compTroopObject.troopObject.troopResourceTable;
					rangedAttackYOffset = new Vector3(0.0f, resTable.rangeAttackYOffset, 0.0f);

					GameObject shotObj = 
						JPool.instance.Spawn(_troopObject.troopProductTable.shotName, _compTroopObject.transform.localPosition + rangedAttackYOffset, Quaternion.identity, Vector3.zero);
					if(shotObj != null) {
						CompShot compShot = shotObj.GetComponent<CompShot>();
						compShot.Shoot(_troopObject, _compTroopObject.targetObject);
						// 野蛮人王血球功能监听
						if (_compTroopObject.troopObject.canSuckBlood) {
							// Heals by finalDamage times bloodSuckRate, truncated to int, at the
							// moment the shot is fired.
							_compTroopObject.hp += (int)(_compTroopObject.finalDamage * _compTroopObject.troopObject.bloodSuckRate);
						}
						// 判断是否 自爆型野蛮人
						CheckForSelfDestruction();
					}
				}
			} else {
				if(_compTroopObject.targetObject != null) {
					// Replays skip the direct hit and everything that follows it.
					if(RenriVo.Controller.Main.instance.gameMode != Main.GameModeType.REPLAY) {
						// Sets the one-shot hook that the target's Damage calls and then clears;
						// the handler below leaves the damage unchanged.
						_compTroopObject.targetObject.onTargetDamaged = this.OnTargetDamaged;
						_compTroopObject.targetObject.Damage(_compTroopObject.finalDamage, _compTroopObject.transform.forward, _compTroopObject);

						if(_compTroopObject.troopObject.canSuckBlood) {
							_compTroopObject.hp += (int)(_compTroopObject.finalDamage * _compTroopObject.troopObject.bloodSuckRate);
						}

						CheckForSelfDestruction();
					}
				}
			}
		}


		/// <summary>
		/// Leaves damage as it is; it exists only to fill the hook.
		/// </summary>
		protected override void OnTargetDamaged(ref int damage, object attacker, object target)
		{
		}
		#endregion

	}
}
