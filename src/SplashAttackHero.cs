/*
 * Attack handler whose DoAttack either fires a pooled shot at the target for ranged heroes or
 * deals direct damage for melee ones. Attack itself does nothing, and CancelAttack stops any
 * pending Invoke of DoAttack.
 */
using Player.Component.Interface;
using Player.Hero;
using Player.Hero.Handler;
using System.Collections;
using UnityEngine;

public class SplashAttackHero : AttackHandler
{
    public override void Attack()
    {
    }

    public override void CancelAttack()
    {
        if (IsInvoking("DoAttack"))
            CancelInvoke("DoAttack");
    }

    private IEnumerator OnAttackAnimFinished()
    {
        return null;
    }

    
    protected override void DoAttack()
    {
        // 원거리이면 무기를 발사한다.
        if (compHeroObject.heroObject.heroProductTable.isRangeAttack)
        {
            // Firing needs both a target and a shot origin point.
            if (compHeroObject.targetObject != null && compHeroObject.transformShot != null)
            {
                var bullet = JPool.instance.Spawn(heroObject.heroProductTable.shotName, compHeroObject.transformShot.position, Quaternion.identity, Vector3.zero);
                var compShot = bullet.GetComponent<CompShot>();
                compShot.Shoot(heroObject, compHeroObject.targetObject);
            }
        }
        else
        {
            // 근접이면 데미지를 준다.
            if (compHeroObject.targetObject != null && Main.instance.gameMode != Main.GameModeType.REPLAY)
                compHeroObject.targetObject.Damage(compHeroObject.heroObject.attackDamage, compHeroObject.transform.forward,
                    compHeroObject.heroObject);
        }
    }
}
