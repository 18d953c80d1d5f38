/*
 * Drives a defensive background object that fires pooled shots from a fixed effect point and shows
 * a charge effect while it has a target or an enemy is near. Init registers a timer with the
 * enemy-check interval, but only outside build and edit modes and when the object is not being
 * upgraded. Each tick re-registers the timer, then turns the effect on if the base class already
 * holds a target, or if an enemy troop or hero lies within attack range plus two. FindTarget and
 * AttackTarget also switch the effect on, while OnDisable and Destruct switch it off; OnDisable
 * and OnDestroy drop the timer by its per-object key.
 */
using Player.Bg;
using UnityEngine;
using Player.Component;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;

namespace Player.Bg;

public sealed class CompBgWizardHand : CompBgDefense
{
    /// <summary>
    /// Extra radius added to attackRange for the charge-effect check only, so the effect can show
    /// for enemies just outside attack range.
    /// </summary>
    private const float ADDITIONAL_RANGE_FOR_CHARGE_EFFECT = 2f;
    /// <summary>
    /// Delay passed to TimerManager for each enemy-in-range check; the callback re-adds itself with
    /// this same delay.
    /// </summary>
    private const long ENEMY_IN_RANGE_CHECK_INTERVAL = 2000L;

    private BgWizardHand _bgWizardHand;
    private Vector3 _effectStartPoint;

    private GameObject _chargeEffectGo;

    public override void Init(BgObject bgObject)
    {
        // Kept as the derived type so isAlive and isBeingUpgraded can be read later.
        _bgWizardHand = bgObject as BgWizardHand;

        base.Init(bgObject);

        // The effect point is captured once here as a world position and stays at Vector3.zero
        // when the model has no effectposition child; both the charge effect and spawned shots
        // start from it.
        if (resourceGo.transform.Find("effectposition") != null)
        {
            _effectStartPoint = resourceGo.transform.Find("effectposition/00").position;
        }

        // In build and edit modes, or during an upgrade, no timer is registered, so only
        // FindTarget and AttackTarget switch the effect on.
        if (Main.instance.gameMode != Main.GameModeType.BUILD
            && Main.instance.gameMode != Main.GameModeType.EDIT
            && Main.instance.gameMode != Main.GameModeType.EDIT_GUILD
            && !_bgWizardHand.isBeingUpgraded)
        {
            TimerManager.instance.AddTimerItem(
                TimerManager.TimerType.LocalGameTime,
                GetEnemyInRangeCheckTimerKey(),
                OnTimerCheckEnemyInRange,
                this,
                ENEMY_IN_RANGE_CHECK_INTERVAL);
        }
    }

    protected override void OnDestroy()
    {
        // Guarded because the timer may never have been added (build or edit mode) or may not have
        // been re-added after the object died.
        if (TimerManager.instance != null)
            if (TimerManager.instance.IsTimerExist(GetEnemyInRangeCheckTimerKey()))
                TimerManager.instance.RemoveTimerItem(GetEnemyInRangeCheckTimerKey());

        _bgWizardHand = null;
        _chargeEffectGo = null;

        base.OnDestroy();
    }

    protected override void OnDisable()
    {
        if (TimerManager.instance != null)
            if (TimerManager.instance.IsTimerExist(GetEnemyInRangeCheckTimerKey()))
                TimerManager.instance.RemoveTimerItem(GetEnemyInRangeCheckTimerKey());

        SetChargeEffect(false);

        base.OnDisable();
    }

    private string GetEnemyInRangeCheckTimerKey()
    {
        // Suffixing the object id keeps each instance's timer separate; the same key is used to
        // add, test and remove it.
        return "wizardHand_enemy_in_range_check_timer_key_" + _bgObject.id;
    }

    private void OnTimerCheckEnemyInRange(object arg)
    {
        // Returning before the re-add ends the timer chain for good once the object is dead.
        if (!_bgWizardHand.isAlive) return;

        // Re-added before the checks so the cycle continues whichever branch runs below.
        TimerManager.instance.AddTimerItem(
            TimerManager.TimerType.LocalGameTime,
            GetEnemyInRangeCheckTimerKey(),
            OnTimerCheckEnemyInRange,
            this,
            ENEMY_IN_RANGE_CHECK_INTERVAL);

        // A current target is enough reason for the effect, so the distance search is skipped.
        if (targetObject != null)
        {
            SetChargeEffect(true);
            return;
        }

        if (IsEnemyInChargeRange())
        {
            SetChargeEffect(true);
        }
        else
        {
            SetChargeEffect(false);
        }
    }

    /// <summary>
    /// The effect is created once, on the first activation, and only toggled afterwards; if the
    /// table has no effect name, nothing is created and every later call does nothing.
    /// </summary>
    private void SetChargeEffect(bool activate)
    {
        if (activate)
        {
            if (_chargeEffectGo != null)
            {
                if (!_chargeEffectGo.activeSelf)
                {
                    _chargeEffectGo.SetActive(true);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_bgProductTable.shotFireJEffectName))
                {
                    _chargeEffectGo = JEffect.instance.Play(
                        _bgProductTable.shotFireJEffectName,
                        _effectStartPoint,
                        Quaternion.identity,
                        Vector3.one);
                }
            }
        }
        else
        {
            if (_chargeEffectGo != null && _chargeEffectGo.activeSelf)
            {
                _chargeEffectGo.SetActive(false);
            }
        }
    }

    private bool IsEnemyInChargeRange()
    {
        // Example: an attackRange of 10 gives a search radius of 12 around the attack start
        // position.
        float attackRange = _bgProductTable.attackRange + ADDITIONAL_RANGE_FOR_CHARGE_EFFECT;
        Player.PlayerData enemy = _playerData.enemyPlayerData;
        bool isAttackGround = _bgProductTable.isAttackGround;
        bool isAttackAir = _bgProductTable.isAttackAir;
        Vector3 startPos = GetAttackStartPosition();

        Player.Troop.TroopObject targetATObject = null;
        Player.Hero.BaseHeroObject targetAHObject = null;
        // Troops are searched first and heroes only when no troop is found, using the variant that
        // matches the ground and air flags; if neither flag is set, both stay null and the result
        // is false.
        if (isAttackGround && isAttackAir)
        {
            targetATObject = enemy.troopData.GetAliveDeployedTroopObjectOrderByDistance(startPos, attackRange);
            if (targetATObject == null)
                targetAHObject = enemy.heroData.GetAliveDeployedBaseHeroObjectOrderByDistance(startPos, attackRange);
        }
        else if (isAttackGround && !isAttackAir)
        {
            targetATObject = enemy.troopData.GetAliveDeployedGroundTroopObjectOrderByDistance(startPos, attackRange);
            if (targetATObject == null)
                targetAHObject = enemy.heroData.GetAliveDeployedGroundBaseHeroObjectOrderByDistance(startPos, attackRange);
        }
        else if (!isAttackGround && isAttackAir)
        {
            targetATObject = enemy.troopData.GetAliveDeployedAirTroopObjectOrderByDistance(startPos, attackRange);
            if (targetATObject == null)
                targetAHObject = enemy.heroData.GetAliveDeployedAirBaseHeroObjectOrderByDistance(startPos, attackRange);
        }

        if (targetATObject != null || targetAHObject != null)
        {
            return true;
        }

        return false;
    }

    protected override void AttackTarget()
    {
        // Shots spawn at the effect point at one fifth of unit scale; a null spawn skips the
        // attack.
        GameObject go = JPool.instance.Spawn(_bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one * 0.2f);
        if (go == null)
            return;

        CompShot shot = go.GetComponent<CompShot>();

        shot.Shoot(_bgObject, _targetObject);

        // In replay mode each shot also turns the charge effect on.
        if (Main.instance.gameMode == Main.GameModeType.REPLAY)
        {
            SetChargeEffect(true);
        }
    }

    protected override void FindTarget()
    {
        base.FindTarget();

        if (_targetObject != null)
        {
            SetChargeEffect(true);
        }
    }

    public override void Destruct()
    {
        base.Destruct();

        SetChargeEffect(false);
    }
}
