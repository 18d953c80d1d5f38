/*
 * Performs one hit per Attack call: Attack sets isAttack and immediately runs DoAttack. Ranged
 * heroes spawn their shot through JPool at transformShot and aim it at the target. Melee heroes
 * damage the target directly and play a hit sound when sound is on and the clip exists.
 * CancelAttack only clears isAttack.
 */
using Player.Component.Interface;
using Player.Hero;
using Player.Hero.Handler;
using UnityEngine;

public class SingleAttackHero : AttackHandler
{
    public override void Attack()
    {
        isAttack = true;
        DoAttack();
    }

    public override void CancelAttack()
    {
        isAttack = false;
    }

    protected override void DoAttack()
    {
        if (compHeroObject.heroObject.heroProductTable.isRangeAttack)
        {
            if (compHeroObject.targetObject != null && compHeroObject.transformShot != null)
            {
                var bullet =
                    JPool.instance.Spawn(heroObject.heroProductTable.shotName,
                        compHeroObject.transformShot.position, Quaternion.identity, Vector3.zero);
                // A failed spawn, or a shot object without CompShot, ends the attack with no
                // effect.
                if (bullet != null)
                {
                    var compShot = bullet.GetComponent<CompShot>();
                    if (compShot != null)
                        compShot.Shoot(heroObject, compHeroObject.targetObject);
                }
            }
        }
        else
        {
            // Nothing happens without a target, and melee damage is not applied in REPLAY mode.
            if (compHeroObject.targetObject != null && Main.instance.gameMode != Main.GameModeType.REPLAY)
            {
                compHeroObject.targetObject.Damage(compHeroObject.heroObject.attackDamage,
                    compHeroObject.transform.forward, compHeroObject.heroObject);
                if (Settings.instance.sound)
                    if (AudioController.IsValidAudioID("BgHit"))
                        AudioController.Play("BgHit");
            }
        }
    }
}
