/*
 * Slime attack that holds its target frozen while attacking. The first DoAttack freezes the target
 * and every DoAttack deals damage. CancelAttack unfreezes the target and shrinks the slime back.
 * The _isFreezed flag pairs FreezeTarget with UnfreezeTarget, and the TroopObjectSlime flag
 * isTransformChanged lets the grow animation run once per engagement. On melee hits the slime
 * grows to a size set by the target building's tile size.
 */
using UnityEngine;
using System.Collections;

using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using Player.Bg;
using Player.Common.Interface;
using Player.Replay;
using Player.Component;
using Player.Troop.FSM;

namespace Player.Troop.Handler
{
	public class SlimeAttack : AttackHandler
	{
		#region private member variables

		/// <summary>
		/// True between FreezeTarget and UnfreezeTarget; it keeps DoAttack from freezing again on
		/// every hit.
		/// </summary>
		private bool _isFreezed;

		#endregion

		#region implemented abstract members of AttackHandler

		/// <summary>
		/// No isTargetable check here: FreezeTarget clears the target's targetable flag, so such a
		/// check would stop the slime after its first hit.
		/// </summary>
		public override void Attack ()
		{
			DoAttack();
			
		}
		
		public override void CancelAttack ()
		{
			// Unfreezes only a target that this handler froze and that still exists.
			if(_compTroopObject.targetObject != null && _isFreezed) {
				UnfreezeTarget();
			}

			// The troop must be a TroopObjectSlime, because the cast result is dereferenced. If
			// the slime grew, any running iTween is paused and the slime bounces back to orgScale
			// over 1 second. The flag is then cleared so the next attack can grow it again.
			if((_compTroopObject.troopObject as TroopObjectSlime).isTransformChanged){
				if(_compTroopObject.GetComponent<iTween>()!=null)
					_compTroopObject.GetComponent<iTween>().isPaused=true;	
				iTween.ScaleTo(_compTroopObject.gameObject,
					iTween.Hash("scale", _compTroopObject.orgScale,
					            "time", 1f,
					            "easetype", iTween.EaseType.easeInOutBounce));
				(_compTroopObject.troopObject as TroopObjectSlime).isTransformChanged=false;
			}

			if(IsInvoking("DoAttack")){
				CancelInvoke("DoAttack");
			}
		}

		IEnumerator OnAttackAnimFinished()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle();
			
			return null;
		}
		#endregion

		#region implemented abstract members of AttackHandler

		protected override void DoAttack ()
		{
			// Runs once per engagement, before the first hit.
			if(!_isFreezed){
				FreezeTarget();
			}
			

			if(_troopObject.troopProductTable.isRangeAttack) {
				if(_compTroopObject.targetObject != null) {
					Vector3 rangedAttackYOffset = Vector3.zero;

					TroopResourceTable resTable = _compTroopObject.troopObject.troopResourceTable;
					rangedAttackYOffset = new Vector3(0.0f, resTable.rangeAttackYOffset, 0.0f);

					GameObject shotObj = 
						JPool.instance.Spawn(_troopObject.troopProductTable.shotName, _compTroopObject.transform.localPosition + rangedAttackYOffset, Quaternion.identity, Vector3.zero);
					if(shotObj != null) {
						CompShot compShot = shotObj.GetComponent<CompShot>();
						// Life steal in this branch has no canSuckBlood check; bloodSuckRate alone
						// sets the heal.
						compShot.Shoot(_troopObject, _compTroopObject.targetObject);

						// 野蛮人王血球功能监听
						_compTroopObject.hp += (int)(_compTroopObject.finalDamage * _compTroopObject.troopObject.bloodSuckRate);
					}
				}
			}
			else
			{
				if(_compTroopObject.targetObject != null) {
					// Replays skip the damage, but the heal and the growth below still run.
					if(RenriVo.Controller.Main.instance.gameMode != Main.GameModeType.REPLAY) {
						_compTroopObject.targetObject.Damage(_compTroopObject.finalDamage, _compTroopObject.transform.forward, _compTroopObject);
					}
					_compTroopObject.hp += (int)(_compTroopObject.finalDamage * _compTroopObject.troopObject.bloodSuckRate);
					// Grows only once until CancelAttack clears the flag, and only when the
					// current scale is exactly orgScale.
					if((_compTroopObject.troopObject as TroopObjectSlime).isTransformChanged==false){	
						(_compTroopObject.troopObject as TroopObjectSlime).isTransformChanged=true;
						if(_compTroopObject.transform.localScale==_compTroopObject.orgScale){
							if(_compTroopObject.targetObject as BgObject !=null){
								// Building targets scale the slime by their innerTileSize, so 3
								// makes it three times orgScale; other targets double it. Both
								// animations take 1 second.
								iTween.ScaleTo(_compTroopObject.gameObject,
									iTween.Hash("scale", _compTroopObject.orgScale*(float)(_compTroopObject.targetObject as BgObject).bgResourceTable.innerTileSize,
									            "time", 1f,
									            "easetype", iTween.EaseType.easeInOutBounce));
							}
							else{
								iTween.ScaleTo(_compTroopObject.gameObject,
									iTween.Hash("scale", _compTroopObject.orgScale*2,
									            "time", 1f,
									            "easetype", iTween.EaseType.easeInOutBounce));
							}
						}
					}					
				}
			}

		}

		/// <summary>
		/// Heroes keep their targetable flag. Defense buildings get IsFreeze; troops get IsFreeze,
		/// lose targetability on their TroopObject and enter the FREEZE state. _isFreezed is set
		/// even when there is no target.
		/// </summary>
		private void FreezeTarget() {
			if(_compTroopObject.targetObject != null && _compTroopObject.targetObject.isAlive && !(_compTroopObject.targetObject is CompHeroObject)) {
				_compTroopObject.targetObject.isTargetable = false;
			}

			_isFreezed = true;

			if(_compTroopObject.targetObject is BgObject &&
			   (_compTroopObject.targetObject as BgObject).compBgObject is CompBgDefense) {
				((_compTroopObject.targetObject as BgObject).compBgObject as CompBgDefense).IsFreeze = true;
			} else if(_compTroopObject.targetObject is CompTroopObject) {
				(_compTroopObject.targetObject as CompTroopObject).IsFreeze = true;
				(_compTroopObject.targetObject as CompTroopObject).troopObject.isTargetable = false;
				(_compTroopObject.targetObject as CompTroopObject).fsm.PerformTransition(TroopTransitionType.FREEZE);
			}
		}



		/// <summary>
		/// Reverses FreezeTarget: a frozen troop goes to LOST_TARGET so it picks a target again.
		/// Targetability is restored only for a live target.
		/// </summary>
		private void UnfreezeTarget() {
			if( _compTroopObject.targetObject != null && _compTroopObject.targetObject.isAlive){
				_compTroopObject.targetObject.isTargetable = true;
			}
			
			_isFreezed = false;

			if(_compTroopObject.targetObject is BgObject &&
			   (_compTroopObject.targetObject as BgObject).compBgObject is CompBgDefense) {
				((_compTroopObject.targetObject as BgObject).compBgObject as CompBgDefense).IsFreeze = false;
			} else if(_compTroopObject.targetObject is CompTroopObject) {
				(_compTroopObject.targetObject as CompTroopObject).IsFreeze = false;
				(_compTroopObject.targetObject as CompTroopObject).troopObject.isTargetable = true;
				(_compTroopObject.targetObject as CompTroopObject).fsm.PerformTransition(TroopTransitionType.LOST_TARGET);
			}
		}
		#endregion

	}
}
