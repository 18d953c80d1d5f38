/*
 * Drives a guild wizard hand defense that fires pooled shots at its target and shows a charge
 * effect while an enemy is targeted or near. Outside build, edit and guild-fort modes, and when
 * the model is not being upgraded, Init schedules a per-object timer. Its callback reschedules
 * itself, so the check repeats until the model is no longer alive or OnDisable or OnDestroy
 * removes the timer. The range check, FindTarget, AttackTarget and Destruct all route through
 * SetChargeEffect, which reuses one effect object.
 */
using Player.Bg;
using Player.Hero;
using Player.Troop;
using UnityEngine;
using Player.Component;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;

namespace Player.Bg;

public sealed class CompBgGuildWizardHand : CompBgDefense
{
    /// <summary>
    /// Extra distance beyond attackRange, so the charge effect lights up before an enemy is
    /// actually in attack range.
    /// </summary>
    const float ADDITIONAL_RANGE_FOR_CHARGE_EFFECT = 2.0f;
    const long ENEMY_IN_RANGE_CHECK_INTERVAL = 2000;

    BgGuildWizardHand _bgGuildWizardHand = null;
    Vector3 _effectStartPoint = new Vector3();
    GameObject _chargeEffectGo = null;

    //------------------------------------------------------------------------------

    public override void Init( BgObject bgObject )
    {
        _bgGuildWizardHand = bgObject as BgGuildWizardHand;

        base.Init( bgObject );

        // Without an "effectposition" child, the start point for shots and effects stays the zero
        // vector.
        if( resourceGo.transform.Find( "effectposition" ) != null )
        {
            _effectStartPoint = resourceGo.transform.Find( "effectposition/00" ).position;
        }

        if( Main.instance.gameMode != Main.GameModeType.BUILD &&
            Main.instance.gameMode != Main.GameModeType.EDIT &&
            Main.instance.gameMode != Main.GameModeType.EDIT_GUILD &&
            Main.instance.gameMode != Main.GameModeType.GUILD_FORT &&
            _bgGuildWizardHand.isBeingUpgraded == false )
        {
            TimerManager.instance.AddTimerItem(
                TimerManager.TimerType.LocalGameTime,
                GetEnemyInRangeCheckTimerKey(),
                new TimerManager.InvokeDelegate( OnTimerCheckEnemyInRange ),
                this,
                ENEMY_IN_RANGE_CHECK_INTERVAL );
        }
    }

    //------------------------------------------------------------------------------

    protected override void OnDestroy()
    {
        // TimerManager.instance is tested for null before use, and the timer is removed only if it
        // exists.
        if( ( TimerManager.instance != null ) &&
            ( TimerManager.instance.IsTimerExist( GetEnemyInRangeCheckTimerKey() ) == true ) )
        {
            TimerManager.instance.RemoveTimerItem( GetEnemyInRangeCheckTimerKey() );
        }

        _bgGuildWizardHand = null;
        _chargeEffectGo = null;

        base.OnDestroy();
    }

    //------------------------------------------------------------------------------

    protected override void OnDisable()
    {
        if( ( TimerManager.instance != null ) &&
            ( TimerManager.instance.IsTimerExist( GetEnemyInRangeCheckTimerKey() ) == true ) )
        {
            TimerManager.instance.RemoveTimerItem( GetEnemyInRangeCheckTimerKey() );
        }

        // Disabling also hides the charge effect.
        SetChargeEffect( false );

        base.OnDisable();
    }

    //------------------------------------------------------------------------------

    string GetEnemyInRangeCheckTimerKey()
    {
        // Suffixing the object id gives each wizard hand its own timer key, so instances do not
        // overwrite or remove each other's timers.
        return "wizardHand_enemy_in_range_check_timer_key_" + _bgObject.id;
    }

    void OnTimerCheckEnemyInRange( object arg )
    {
        // Returning before the timer is added again ends the repeating check once the object is
        // dead.
        if( _bgGuildWizardHand.isAlive == false )
        {
            return;
        }

        TimerManager.instance.AddTimerItem(
            TimerManager.TimerType.LocalGameTime,
            GetEnemyInRangeCheckTimerKey(),
            new TimerManager.InvokeDelegate( OnTimerCheckEnemyInRange ),
            this,
            ENEMY_IN_RANGE_CHECK_INTERVAL );

        // An existing target keeps the effect on without a range search; otherwise the effect
        // follows the enemy search.
        if( targetObject != null )
        {
            SetChargeEffect( true );
        }
        else if( IsEnemyInChargeRange() == true )
        {
            SetChargeEffect( true );
        }
        else
        {
            SetChargeEffect( false );
        }
    }

    void SetChargeEffect( bool activate )
    {
        if( activate == true )
        {
            // Reuses the one effect object by toggling it. A new effect is played only when none
            // is cached and the table names one. Turning off only deactivates it and keeps the
            // reference.
            if( _chargeEffectGo != null )
            {
                if( _chargeEffectGo.activeSelf == false )
                {
                    _chargeEffectGo.SetActive( true );
                }
            }
            else if( string.IsNullOrEmpty( _bgProductTable.shotFireJEffectName ) == false )
            {
                _chargeEffectGo = JEffect.instance.Play( _bgProductTable.shotFireJEffectName, _effectStartPoint, Quaternion.identity, Vector3.one );
            }
        }
        else if( ( _chargeEffectGo != null ) && ( _chargeEffectGo.activeSelf == true ) )
        {
            _chargeEffectGo.SetActive( false );
        }
    }

    bool IsEnemyInChargeRange()
    {
        // Example: an attackRange of 5 gives a search range of 7.
        float range = _bgProductTable.attackRange + ADDITIONAL_RANGE_FOR_CHARGE_EFFECT;
        Player.PlayerData enemyPlayerData = _playerData.enemyPlayerData;
        bool isAttackGround = _bgProductTable.isAttackGround;
        bool isAttackAir = _bgProductTable.isAttackAir;
        Vector3 attackStartPosition = GetAttackStartPosition();

        TroopObject troopObject = null;
        BaseHeroObject heroObject = null;

        // Troops are searched first, and heroes only if no troop is found. If the table allows
        // neither ground nor air, both stay null and the result is false.
        if( isAttackGround && isAttackAir )
        {
            troopObject = enemyPlayerData.troopData.GetAliveDeployedTroopObjectOrderByDistance( attackStartPosition, range );
            if( troopObject == null )
                heroObject = enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectOrderByDistance( attackStartPosition, range );
        }
        else if( isAttackGround && ( isAttackAir == false ) )
        {
            troopObject = enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectOrderByDistance( attackStartPosition, range );
            if( troopObject == null )
                heroObject = enemyPlayerData.heroData.GetAliveDeployedGroundBaseHeroObjectOrderByDistance( attackStartPosition, range );
        }
        else if( ( isAttackGround == false ) && isAttackAir )
        {
            troopObject = enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectOrderByDistance( attackStartPosition, range );
            if( troopObject == null )
                heroObject = enemyPlayerData.heroData.GetAliveDeployedAirBaseHeroObjectOrderByDistance( attackStartPosition, range );
        }

        if( ( troopObject != null ) || ( heroObject != null ) )
        {
            return true;
        }

        return false;
    }

    //------------------------------------------------------------------------------

    protected override void AttackTarget()
    {
        // The shot is taken from the pool at the effect start point, scaled to 0.2. If the pool
        // yields nothing, no shot is fired.
        GameObject shotObject = JPool.instance.Spawn( _bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one * 0.2f );

        if( shotObject == null )
            return;

        CompShot compShot = shotObject.GetComponent<CompShot>();
        compShot.Shoot( _bgObject, _targetObject );

        if( Main.instance.gameMode == Main.GameModeType.REPLAY )
        {
            SetChargeEffect( true );
        }
    }

    protected override void FindTarget()
    {
        base.FindTarget();

        // Only switches the effect on. Finding no target leaves it as the timer check last set it.
        if( _targetObject != null )
        {
            SetChargeEffect( true );
        }
    }

    public override void Destruct()
    {
        base.Destruct();

        SetChargeEffect( false );
    }
}
