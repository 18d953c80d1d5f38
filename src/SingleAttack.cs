/*
 * Deals one hit per call to the troop's current target. Ranged troops spawn a pooled shot object
 * that carries the hit, and melee troops damage the target directly. Attack runs DoAttack at once,
 * and CancelAttack stops only a DoAttack scheduled through Invoke. After a hit, both branches may
 * heal the attacker by a share of its final damage and then check for self-destruction.
 */
using UnityEngine;
using System.Collections;
using Player;
using Player.Troop;
using Player.Troop.Handler;

public class SingleAttack : AttackHandler {
	public SingleAttack()
	{
	}

	public override void Attack(){
		DoAttack ();
	}
	
	/// <summary>
	/// Cancel the attack.
	/// </summary>
	public override void CancelAttack(){
		// Cancel this attack if there's an attack invoke in progress.
		if (IsInvoking ("DoAttack")) {
			CancelInvoke ("DoAttack");
		}
	}
	
	private IEnumerator OnAttackAnimFinished() {
		_compTroopObject.compTroopAnimatorInterface.PlayIdle();
		return null;
	}
	
	/// <summary>
	/// Does the attack.
	/// </summary>
	protected override void DoAttack()
	{
		if (_troopObject.troopProductTable.isRangeAttack) {
			if (_compTroopObject.targetObject != null) {
				Vector3 yOffsetAdder = Vector3.zero;
				TroopResourceTable rt = _compTroopObject.troopObject.troopResourceTable;
				yOffsetAdder = new Vector3(0, rt.rangeAttackYOffset, 0);
				// The shot spawns at the troop's local position raised by the resource table's Y
				// offset; for example, an offset of 1.5 at (3,0,4) gives (3,1.5,4).
				GameObject shotObject = JPool.instance.Spawn(_troopObject.troopProductTable.shotName, _compTroopObject.transform.localPosition + yOffsetAdder, Quaternion.identity, Vector3.zero);
				if (shotObject != null) {
					CompShot compShot = shotObject.GetComponent<CompShot>();
					compShot.Shoot(_troopObject, _compTroopObject.targetObject);
					if (_compTroopObject.troopObject.canSuckBlood) {
						// The heal is cast to int, which drops the fraction: a finalDamage of 30
						// at a rate of 0.25 gives 7.5, so 7 hp are added.
						_compTroopObject.hp += (int)((float)_compTroopObject.finalDamage * _compTroopObject.troopObject.bloodSuckRate);
					}
                    CheckForSelfDestruction();
                }
            }
        } else {
            // 현재 CHECK_BUILD는 Corout으로 돌기 때문에 REPLAY빌딩 몬스터가 있을때는 Attack이 일어나지 않는다.
            if (_compTroopObject.targetObject != null
                && Main.instance.gameMode != Main.GameModeType.REPLAY) {
                // A melee hit lands at once, passing the troop's forward vector and the troop
                // object as the damage source.
                _compTroopObject.targetObject.Damage(_compTroopObject.finalDamage,
                                                    _compTroopObject.transform.forward,
                                                    _compTroopObject.troopObject);
                if (_compTroopObject.troopObject.canSuckBlood) {
                    _compTroopObject.hp += (int)((float)_compTroopObject.finalDamage * _compTroopObject.troopObject.bloodSuckRate);
                }
                // 자폭을 체크.
                CheckForSelfDestruction();
            }
        }
	}
}
