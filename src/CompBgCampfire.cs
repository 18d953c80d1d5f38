/*
 * Campfire trap that, while charged, lures one eligible enemy troop in range and, after its attack
 * interval, starts a timed attraction that ends by disarming the trap. FindTarget filters troops
 * and records the chosen one for replay. UpdateAttack drives the search and the countdown into
 * AttractTargetsInRange. That method shows a Duration progress bar and schedules EndAttractTargets
 * through TimerManager, which later hides the campfire and removes the bar. Fire and food sprite
 * planes follow the charge state.
 */
using System.Collections.Generic;
using UnityEngine;

using Player;
using Player.Bg;
using Player.Common;
using Player.Common.Interface;
using Player.Replay;
using Player.Troop;

public sealed class CompBgCampfire : CompBgTrap
{
    private BgCampfire _bgCampfire;

    private JSpritePlane _fireEffect;
    private JSpritePlane _foodEffect;

    /// <summary>
    /// Length of the attraction, passed to TimerManager as the timer duration.
    /// </summary>
    private long _attackDuration;

    private float _attackInterval;
    private float _attackAccTime;

    private UIProgressInfo progressInfo = null;

    private float _lastAttractedTime = 0;



    public CompBgCampfire()

    {

    }

    public override void Init(BgObject bgObject)
    {
        _bgCampfire = bgObject as BgCampfire;
        base.Init(bgObject);

        _lastAttractedTime = 0;

        _attackInterval = _bgProductTable.attackInterval;
        // The table's attackDamage value serves as the duration, scaled by 1000; a value of 5
        // gives 5000.
        _attackDuration = _bgProductTable.attackDamage * 1000;

        // Up to two planes are used, the first as the fire effect and the second as the food
        // effect; each starts visible only if the campfire is charged.
        JSpritePlane[] plane = GetComponentsInChildren<JSpritePlane>(true);
        if (plane.Length > 0)
        {
            _fireEffect = GetComponentsInChildren<JSpritePlane>(true)[0];
            _fireEffect.gameObject.SetActive(_bgCampfire.isCharged);
        }
        if (plane.Length > 1)
        {
            _foodEffect = GetComponentsInChildren<JSpritePlane>(true)[1];
            _foodEffect.gameObject.SetActive(_bgCampfire.isCharged);
        }
    }

    protected override void FindTarget()
    {
        PlayerData enemyPlayerData = _playerData.enemyPlayerData;        

        // With no live troops, the target is cleared and the search ends.
        if (enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount)
        {            
            _targetObject = null;
            return;
        }

        bool attackGround = _bgObject.bgProductTable.isAttackGround;
        bool attackAir = _bgObject.bgProductTable.isAttackAir;
        Vector3 attackStartPosition = GetAttackStartPosition();

        TroopObject selectedTroopObject = null;

        // 가까운 순서대로 캠프파이어에 끌어들인다.
        // 골렘 / 트로이 목마 / 캠프파이어 공격 타워 값 보다 큰 유닛 제외
        List<TroopObject> troopObjectList = enemyPlayerData.troopData.GetAliveDeployedTroopObject();
        // Takes the first troop, in list order, that passes every filter and is closer than
        // attackRange to the attack start. A ground-attacking campfire skips non-ground troops,
        // and an air-attacking one skips ground troops.
        for (int i = 0; i < troopObjectList.Count; i++)
        {
            if (attackGround && troopObjectList[i].compTroopObject.isGroundType == false)
                continue;

            if (attackAir && troopObjectList[i].compTroopObject.isGroundType == true)
                continue;

            // For example, a capacity of 5 skips a troop with housing space 6 but accepts one with
            // 5.
            if (troopObjectList[i].troopProductTable.housingSpace > _bgProductTable.capacity)
                continue;

            if (troopObjectList[i].troopType == TroopType.GOLEM)
                continue;

            if (troopObjectList[i].troopType == TroopType.TROJANHORSE)
                continue;            

            if (Vector3.Distance(troopObjectList[i].position, attackStartPosition) < _bgProductTable.attackRange)
            {
                selectedTroopObject = troopObjectList[i];

                break;
            }
        }

        if (selectedTroopObject != null)
        {
            _targetObject = selectedTroopObject.compTroopObject;

            // The chosen target is recorded as a MOVE command for replays.
            ReplayManager.instance.Record(ReplayCommand.MOVE, this, _targetObject);
        }
    }

    protected override void AttackTargetsInRange()
    {
        base.AttackTargetsInRange();

        // Stores the current server timestamp as the trap's activation time before the effects
        // play.
        _bgCampfire.trapActivatedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

        if (Settings.instance.sound && AudioController.IsValidAudioID("BgExplosion"))
        {
            AudioController.Play("BgExplosion");
        }

        float attackCenterPointEffectSize = _bgObject.bgResourceTable.innerTileSize * 2;

        JEffect.instance.Play(_bgObject.bgProductTable.explosionEffect, centerPoint, Quaternion.identity, new Vector3(attackCenterPointEffectSize, attackCenterPointEffectSize, attackCenterPointEffectSize));

        DisarmTrap();
    }

    protected override void AttractTargetsInRange()
    {
        base.AttractTargetsInRange();

        // UpdateAttack calls this every frame once the interval has passed, so isTrapExploded
        // limits the sound, progress bar and timer to the first call.
        if (isTrapExploded == false)
        {
            isTrapExploded = true;

			_bgCampfire.trapActivatedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            if( Settings.instance.sound &&  AudioController.IsValidAudioID( "BgExplosion") )
            {
                AudioController.Play( "BgExplosion" );
            }

            progressInfo = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.Duration, _bgCampfire);

			// The timer is keyed by the campfire id and calls EndAttractTargets after
			// _attackDuration, with a null argument.
			TimerManager.instance.AddTimerItem (TimerManager.TimerType.LocalGameTime, _bgCampfire.id, EndAttractTargets, null, _attackDuration);
		}
    }

	/// <summary>
	/// Timer callback that ignores its argument, hides the campfire through DisarmTrap, and removes
	/// the Duration bar keyed by the same id.
	/// </summary>
	void EndAttractTargets (object arg)
	{
		DisarmTrap ();

		NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.Duration, _bgCampfire.id);
	}

    protected override void UpdateAttack()
    {
        if (_targetObject == null && _bgCampfire.isCharged == true)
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
   
        // Unlike the bombs, the countdown also requires the GameObject to be active, so it is
        // skipped once DisarmTrap has hidden it.
        if (isTrapTriggered == true && gameObject.activeSelf == true)
        {
            _attackAccTime += Time.deltaTime;

            if (_attackAccTime > _attackInterval)
            {
                AttractTargetsInRange();
            }
        }
    }

    protected override void DisarmTrap()
    {
        base.DisarmTrap();

        gameObject.SetActive(false);
    }

    public override void Recharge()
    {
        base.Recharge();

        _fireEffect.gameObject.SetActive(true);
        _foodEffect.gameObject.SetActive(true);
    }

    protected override void OnDestroy()
    {
        _bgCampfire = null;
        _fireEffect = null;
        _foodEffect = null;

        base.OnDestroy();
    }
}
