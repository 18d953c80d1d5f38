/*
 * Bomb trap that, while charged, looks for an enemy troop or hero in range, arms itself, and
 * explodes once its attack interval has passed. FindTarget merges the results of FindTroopTarget
 * and FindHeroTarget, and UpdateAttack runs the search and the countdown. AttackTargetsInRange
 * plays the sound and effect before DisarmTrap deactivates the GameObject. A single fire-effect
 * plane follows the charge state, and Recharge resets the countdown and shows the plane again.
 */
using UnityEngine;

using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;

public sealed class CompBgBomb : CompBgTrap
{
    private BgBomb _bgBomb = null;

    /// <summary>
    /// The first JSpritePlane child, including inactive ones; it is shown only while the bomb is
    /// charged.
    /// </summary>
    private JSpritePlane _fireEffect = null;

    private float _attackInterval;
    private float _attackAccTime;



    public CompBgBomb()

    {

    }

    public override void Init(BgObject bgObject)
    {
        _bgBomb = bgObject as BgBomb;
        base.Init(bgObject);

        _attackInterval = _bgProductTable.attackInterval;

        _fireEffect = GetComponentsInChildren<JSpritePlane>(true)[0];
        _fireEffect.gameObject.SetActive(_bgBomb.isCharged);
    }

    /// <summary>
    /// Keeps whichever candidate is closer to centerPoint, and equal distances keep the troop. For
    /// example, a troop 1.5 away and a hero 4.0 away gives the troop.
    /// </summary>
    protected override void FindTarget()
    {
        _targetObject = null;

        IDestructible troopTarget = FindTroopTarget();
        IDestructible heroTarget = FindHeroTarget();

        if (troopTarget == null && heroTarget != null)
        {
            _targetObject = heroTarget;
        }
        else if (troopTarget != null && heroTarget == null)
        {
            _targetObject = troopTarget;
        }
        else if (troopTarget != null && heroTarget != null)
        {
            float troopDistance = Vector3.Distance(troopTarget.attackablePosition, centerPoint);
            float heroDistance = Vector3.Distance(heroTarget.attackablePosition, centerPoint);

            _targetObject = (troopDistance > heroDistance) ? heroTarget : troopTarget;
        }
    }

    private IDestructible FindTroopTarget()
    {
        PlayerData enemyPlayerData = _playerData.enemyPlayerData;
        
        IDestructible findTargetObject = null;

        // A deployed count at or below the dead count means no troop is alive, so no query runs.
        if (enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount)
        {
            return null;
        }

        bool attackGround = _bgObject.bgProductTable.isAttackGround;
        bool attackAir = _bgObject.bgProductTable.isAttackAir;
        Vector3 attackStartPosition = GetAttackStartPosition();

        // For ground-attacking traps, a trojan horse in range is returned at once, before the
        // regular distance query.
        if (attackGround)
        {
            IDestructible trojanTarget = FindAttackableTrojanHorse();
            if (trojanTarget != null)
            {
                findTargetObject = trojanTarget;
                return findTargetObject;
            }
        }

        TroopObject selectedTroopObject = null;

        // Which alive-troop query runs depends on the ground and air flags; if neither is set,
        // null is returned.
        if (attackGround && attackAir)
        {
            selectedTroopObject = enemyPlayerData.troopData.GetAliveDeployedTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
        }
        else if (attackGround && !attackAir)
        {
            selectedTroopObject = enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
        }
        else if (!attackGround && attackAir)
        {
            selectedTroopObject = enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
        }

        if (selectedTroopObject != null)
        {
            findTargetObject = selectedTroopObject.compTroopObject;
        }

        return findTargetObject;
    }

    private IDestructible FindHeroTarget()
    {
        IDestructible findTargetObject = null;

        // The same live-or-dead count check as for troops, applied to heroes.
        bool haveNoActiveHero = _playerData.enemyPlayerData.heroData.deployedHeroObjectCount <= 
                                _playerData.enemyPlayerData.heroData.deadHeroObjectCount;
        if (haveNoActiveHero)
        {
            return null;
        }

        bool attackGround = _bgObject.bgProductTable.isAttackGround;
        Vector3 attackStartPosition = GetAttackStartPosition();

        if (attackGround) // case for hero
        {
            // Finds the nearest alive hero within 1000 of the attack start. It accepts that hero
            // only if it is strictly closer than attackRange to centerPoint.
            HeroObject selectedHeroObject = _playerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectOrderByDistance(attackStartPosition, 1000.0f);
            if (selectedHeroObject != null)
            {
                float distance = Vector3.Distance(selectedHeroObject.position, centerPoint);

                if (distance < _bgObject.bgProductTable.attackRange)
                {
                    findTargetObject = selectedHeroObject.compHeroObject;
                }
            }
        }

        return findTargetObject;
    }

    private IDestructible FindAttackableTrojanHorse()
    {
        IDestructible findTargetObject = null;

        TroopObject selectedTroopObject = _playerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectByCategoryTypeOrderByDistance(TroopType.TROJANHORSE, GetAttackStartPosition(), _bgProductTable.attackRange);
        if (selectedTroopObject != null)
        {
            findTargetObject = selectedTroopObject.compTroopObject;
        }

        return findTargetObject;
    }

    protected override void AttackTargetsInRange()
    {
        base.AttackTargetsInRange();

        if( Settings.instance.sound &&  AudioController.IsValidAudioID( "BgExplosion") )
        {
            AudioController.Play( "BgExplosion" );
        }

        // The effect size is uniform and twice innerTileSize; for example, 1.5 gives 3 on each
        // axis.
        float attackCenterPointEffectSize = _bgObject.bgResourceTable.innerTileSize * 2;

        JEffect.instance.Play(_bgObject.bgProductTable.explosionEffect, centerPoint, Quaternion.identity, new Vector3(attackCenterPointEffectSize, attackCenterPointEffectSize, attackCenterPointEffectSize));

        DisarmTrap();
    }

    protected override void UpdateAttack()
    {
        // The search runs only while no target is held and the bomb is charged; without a target,
        // the method returns and no time builds up.
        if (_targetObject == null && _bgBomb.isCharged == true)
        {
            FindTarget();

            if (_targetObject != null)
            {
                ActivateTrap();
            }
            else
            {
                return;
            }
        }

        // update attack        
        if (isTrapTriggered == true && isTrapExploded == false)
        {
            // Counts only after the trap triggers and before it explodes. With an interval of 1.0
            // and 0.4 second frames, the attack lands on the third frame, at 1.2.
            _attackAccTime += Time.deltaTime;

            if (_attackAccTime > _attackInterval)
            {
                AttackTargetsInRange();
            }
        }
    }

    protected override void DisarmTrap()
    {
        base.DisarmTrap();

        // The spent bomb is hidden by deactivating its GameObject.
        gameObject.SetActive(false);
    }

    public override void Recharge()
    {
        base.Recharge();

        // Zeroing the timer makes the next trigger wait the full interval.
        _attackAccTime = 0.0f;
        _fireEffect.gameObject.SetActive(true);
    }

    protected override void OnDestroy()
    {
        _bgBomb = null;
        _fireEffect = null;

        base.OnDestroy();
    }
}
