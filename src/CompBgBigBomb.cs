/*
 * Big bomb trap that waits while charged, picks an enemy troop or hero in range, then counts up to
 * its attack interval before exploding and hiding itself. Init caches the attack interval and the
 * state sprite and matches the visuals to the charge flag. UpdateAttack runs the search through
 * FindTarget, which merges FindTroopTarget and FindHeroTarget. After ActivateTrap, UpdateAttack
 * drives the countdown to AttackTargetsInRange. The explosion calls DisarmTrap, which deactivates
 * the GameObject, and Recharge resets the timer and restores the charged look.
 */
using UnityEngine;

using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;

public sealed class CompBgBigBomb : CompBgTrap
{
    private BgBigBomb _bgBigBomb = null;
    /// <summary>
    /// Child sprite whose frame shows on or off; it stays null if no child name matches, and sprite
    /// updates are then skipped.
    /// </summary>
    private JSprite _bombStateSprite = null;

    private float _attackInterval;
    private float _attackAccTime;



    public CompBgBigBomb()

    {

    }

    public override void Init(BgObject bgObject)
    {
        _bgBigBomb = bgObject as BgBigBomb;
        base.Init(bgObject);

        _attackInterval = _bgProductTable.attackInterval;

        // Searches inactive children too and keeps the first JSprite whose name contains the bomb
        // sprite name.
        JSprite[] jSpriteList = resourceGo.transform.GetComponentsInChildren<JSprite>(true);
        foreach (JSprite jSprite in jSpriteList)
        {
            if (jSprite.name.Contains("bg_trap_bomb_bigbomb"))
            {
                _bombStateSprite = jSprite;
                break;
            }
        }

        UpdateBombState();
    }

    /// <summary>
    /// A charged bomb shows its JSpritePlane children and the on frame, while an uncharged one
    /// hides the planes and shows off. Both mainSpriteId and the displayed sprite are set.
    /// </summary>
    private void UpdateBombState()
    {
        JSpritePlane[] jSpritePlanes = GetComponentsInChildren<JSpritePlane>(true);

        foreach (JSpritePlane jSpritePlane in jSpritePlanes)
        {
            jSpritePlane.gameObject.SetActive(_bgBigBomb.isCharged);
        }

        if (_bombStateSprite != null)
        {
            if (_bgBigBomb.isCharged)
            {
                _bombStateSprite.mainSpriteId = "on";
                _bombStateSprite.SetSprite("on");
            }
            else
            {                
                _bombStateSprite.mainSpriteId = "off";
                _bombStateSprite.SetSprite("off");
            }
        }
    }

    /// <summary>
    /// With both candidates, the one nearer to centerPoint wins and a tie goes to the troop; for
    /// example, a troop at 3.0 and a hero at 2.0 picks the hero. With neither, _targetObject stays
    /// null.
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

        // A deployed count at or below the dead count means no troop is alive, so the range
        // queries are skipped.
        if (enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount)
        {
            return null;
        }

        bool attackGround = _bgObject.bgProductTable.isAttackGround;
        bool attackAir = _bgObject.bgProductTable.isAttackAir;
        Vector3 attackStartPosition = GetAttackStartPosition();

        // A ground-attacking trap takes a trojan horse in range ahead of any other troop.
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

        // The query matches the trap's ground and air flags; with both flags off, no troop is
        // chosen.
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

        bool haveNoActiveHero = _playerData.enemyPlayerData.heroData.deployedHeroObjectCount <= 
                                _playerData.enemyPlayerData.heroData.deadHeroObjectCount;
        if (haveNoActiveHero)
        {
            return null;
        }

        bool attackGround = _bgObject.bgProductTable.isAttackGround;
        Vector3 attackStartPosition = GetAttackStartPosition();

        // Only ground-attacking traps target heroes.
        if (attackGround) // case for hero
        {
            // The search radius of 1000 is measured from the attack start position. The range
            // check below measures from centerPoint and needs a distance strictly less than
            // attackRange.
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

        if (Settings.instance.sound && AudioController.IsValidAudioID("BgExplosion"))
        {
            AudioController.Play("BgExplosion");
        }

        // The effect scale is twice the inner tile size on every axis; for example, innerTileSize
        // 2 gives (4, 4, 4).
        float attackCenterPointEffectSize = _bgObject.bgResourceTable.innerTileSize * 2;

        JEffect.instance.Play(_bgObject.bgProductTable.explosionEffect, centerPoint, Quaternion.identity, new Vector3(attackCenterPointEffectSize, attackCenterPointEffectSize, attackCenterPointEffectSize));

        DisarmTrap();
    }

    /// <summary>
    /// A target is searched for only while none is held and the bomb is charged; finding none
    /// returns before any time is counted.
    /// </summary>
    protected override void UpdateAttack()
    {
        if (_targetObject == null && _bgBigBomb.isCharged == true)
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
            // Time builds up only between trigger and explosion, and the attack fires on the first
            // frame the sum passes _attackInterval. With an interval of 0.5 and 0.2 second frames,
            // it fires on the third frame, at 0.6.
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

        // Deactivating the whole GameObject hides the spent bomb.
        gameObject.SetActive(false);
    }

    public override void Recharge()
    {
        base.Recharge();

        // Reset so the next trigger waits a full interval again.
        _attackAccTime = 0.0f;

        JSpritePlane[] jSpritePlanes = GetComponentsInChildren<JSpritePlane>(true);
        foreach (JSpritePlane jSpritePlane in jSpritePlanes)
        {
            jSpritePlane.gameObject.SetActive(true);
        }

        if (_bombStateSprite != null)
        {
            _bombStateSprite.mainSpriteId = "on";
            _bombStateSprite.SetSprite("on");
        }        
    }

    protected override void OnDestroy()
    {
        _bgBigBomb = null;
        _bombStateSprite = null;

        base.OnDestroy();
    }
}
