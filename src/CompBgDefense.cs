/*
 * Runs the targeting and firing loop that every defense building shares, and leaves the actual
 * shot to each subclass's AttackTarget. Other code feeds candidates through AddTarget and
 * RemoveTarget. In non-build modes, Update adds frame time to a timer and runs UpdateOffense only
 * while attacks are allowed and candidates exist. Once the timer passes the attack interval,
 * UpdateOffense checks the current target and rescans if it is missing, dead or out of range.
 * Otherwise it resets the timer, fires unless frozen, and records a replay entry when the target
 * changes.
 */
using System.Collections.Generic;
using Player;
using Player.Bg;
using Player.Common;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;
using RenriVo.Base;
using UnityEngine;

public abstract class CompBgDefense : CompBgTileObject, Player.Common.Interface.ITargetable, Player.Bg.Interface.ICompBgAttackable, Player.Bg.Interface.ICompBgDestructible, Player.Bg.Interface.ICompBgInformable, Player.Bg.Interface.ICompBgUpgradable
{
	private BgDefense _bgDefense;

	protected IDestructible _targetObject = null;
	/// <summary>
	/// Used only to notice a target change so that a replay ATTACK entry is recorded once per
	/// switch.
	/// </summary>
	protected IDestructible _previousTargetObject = null;

	/// <summary>
	/// Seconds since the last shot. It grows on every non-build frame that is not spent upgrading,
	/// even with no candidates, so the first target after a quiet spell can be shot on the first
	/// eligible tick.
	/// </summary>
	protected float _attackAccTime;

	private CompBgAttackableObject _compBgAttackableObject;
	private CompBgDestructibleObject _compBgDestructibleObject;
	private CompBgInformableObject _compBgInformableObject;
	private CompBgUpgradableObject _compBgUpgradableObject;

	protected abstract void AttackTarget();


	//===============================================================================//
	// ->ITargetable
	//===============================================================================//
	// そのオブジェクトを攻撃可能かを管理するリスト key:id, value:IDestructible
	private Dictionary<string, IDestructible> _targetList = new Dictionary<string, IDestructible>();

	public IDestructible targetObject
	{
		get
		{
			return _targetObject;
		}
	}

	/// <summary>
	/// While true, a due shot still resets the timer, but AttackTarget is skipped and nothing is
	/// recorded.
	/// </summary>
	public bool IsFreeze
	{
		get;
		set;
	}

	public virtual void Damage(int damage, Vector3 attackDirection)
	{
		_compBgDestructibleObject.Damage(damage, attackDirection);
	}
	//<-ITargetable
	//===============================================================================//


	public override void Init(BgObject bgObject)
	{
		_bgDefense = bgObject as BgDefense;

		base.Init(bgObject);

		_compBgAttackableObject = new CompBgAttackableObject(bgObject);
		_compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
		_compBgInformableObject = new CompBgInformableObject(bgObject);
		_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);


		// Clearing candidates and freeze here lets a re-initialized component start from an empty
		// state.
		_targetList.Clear();
		IsFreeze = false;
	}

	public override void Arrange()
	{
		base.Arrange();

		_compBgDestructibleObject.Arrange();


		// Only replay and the listed battle modes register this building with a track map; BUILD
		// and other modes skip it.
		switch (Main.instance.gameMode)
		{
			case Main.GameModeType.REPLAY:
				{
					Main.instance.currentReplayController.trackMap.RegisterDefenseBuilding(this);
					break;
				}
			case Main.GameModeType.ATTACK:
			case Main.GameModeType.ATTACK_MISSION:
			case Main.GameModeType.TRAINING:
			case Main.GameModeType.DEFENSE:
			case Main.GameModeType.DEFENSE_MISSION:
			case Main.GameModeType.GUILD_ATTACK:
				{
					Main.instance.currentBattleController.trackMap.RegisterDefenseBuilding(this);
					break;
				}
		}

	}

	protected override void Update()
	{
		base.Update();

		if (Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT)
		{
			Player.Bg.Interface.IBgUpgradable iBgUpgradable = _bgDefense as Player.Bg.Interface.IBgUpgradable;
			if (iBgUpgradable != null)
			{
				// While an upgrade is in progress the defense neither advances its timer nor
				// attacks.
				if (iBgUpgradable.isBeingUpgraded)
				{
					return;
				}
			}
			// For example, with attackInterval 1.0 at 60 frames per second, the timer first
			// exceeds the interval after 61 frames.
			_attackAccTime += Time.deltaTime;
			if (_bgDefense.isAttackAllowed && _targetList.Count > 0)
			{
				RenriVoUtility.tempValue = true;

				UpdateOffense();
			}
			else
			{
				// Dropping the target here makes the next eligible tick start with a fresh search.
				_targetObject = null;
			}
		}
	}

	protected override void OnDestroy()
	{
		_bgDefense = null;
		_targetObject = null;
		_previousTargetObject = null;
		_compBgAttackableObject = null;
		_compBgDestructibleObject = null;
		_compBgInformableObject = null;
		_compBgUpgradableObject = null;
		_targetList.Clear();

		base.OnDestroy();
	}

	protected virtual Vector3 GetAttackStartPosition()
	{
		return centerPoint;
	}

	public virtual void SetTarget(IDestructible target)
	{
		_targetObject = target;
	}

	protected virtual void FindTarget()
	{
		_targetObject = FindAttackableTarget();
	}

	// 攻撃可能なターゲット（ゴブリンタンク以外）を探す。
	protected virtual IDestructible FindTroopTarget()
	{
		PlayerData playerData = _playerData.enemyPlayerData;
		IDestructible destructible = null;

		// When the deployed count is no greater than the dead count, no troop can be alive, so the
		// search stops early.
		bool allTroopObjectDestroyed = playerData.troopData.deployedTroopObjectCount <= playerData.troopData.deadTroopObjectCount;
		if (allTroopObjectDestroyed)
		{
			return null;
		}

		bool canAttackGround = _bgObject.bgProductTable.isAttackGround;
		bool canAttackAir = _bgObject.bgProductTable.isAttackAir;
		Vector3 attackStartPosition = GetAttackStartPosition();

		if (canAttackGround)
		{
			// A ground-capable defense always prefers a TROJANHORSE troop within range over any
			// other troop.
			IDestructible destructible2 = FindAttackableTrojanHorse();
			if (destructible2 != null)
			{
				destructible = destructible2;
				return destructible;
			}
		}

		TroopObject targetTroopObject = null;
		// If the defense can attack neither ground nor air, no query runs and the result stays
		// null.
		if (canAttackGround && canAttackAir)
		{
			targetTroopObject = playerData.troopData.GetAliveDeployedTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}
		else if (canAttackGround && !canAttackAir)
		{
			targetTroopObject = playerData.troopData.GetAliveDeployedGroundTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}
		else if (!canAttackGround && canAttackAir)
		{
			targetTroopObject = playerData.troopData.GetAliveDeployedAirTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}

		if (targetTroopObject != null)
		{
			float distance = Vector3.Distance(targetTroopObject.transformTroop.position, centerPoint);
			// The range query measures from the attack start position, but this minimum-range
			// check measures from centerPoint.
			if (distance > _bgDefense.bgProductTable.nearRange)
			{
				destructible = targetTroopObject.compTroopObject;
			}
		}
		return destructible;
	}

	// 攻撃可能なヒーローオブジェクトを探す。
	protected IDestructible FindHeroTarget()
	{
		IDestructible destructible = null;
		
		bool allHeroObjectDestroyed = _playerData.enemyPlayerData.heroData.deployedHeroObjectCount <= _playerData.enemyPlayerData.heroData.deadHeroObjectCount;
		if (allHeroObjectDestroyed)
		{
			return null;
		}

		bool canAttackGround = _bgObject.bgProductTable.isAttackGround;
		Vector3 attackStartPosition = GetAttackStartPosition();

		if (canAttackGround)
		{
			// The lookup radius of 1000 only finds the nearest hero; the real range rules come
			// next. For example, with attackRange 10 and nearRange 2, a hero at 1.5 or at 10 is
			// rejected and one at 5 is accepted.
			HeroObject heroObject = _playerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectOrderByDistance(attackStartPosition, 1000);
			if (heroObject != null)
			{
				float distance = Vector3.Distance(heroObject.position, centerPoint);
				bool isWithinRange = distance < _bgObject.bgProductTable.attackRange;
				bool isHeroMinimalDistance = distance > _bgDefense.bgProductTable.nearRange;
				if (isWithinRange && isHeroMinimalDistance)
				{
					destructible = heroObject.compHeroObject;
				}
			}
		}
		return destructible;
	}

	// ターゲット候補(_targetList)から、最も近い対象をターゲットにする。 
	protected virtual IDestructible FindAttackableTarget()
	{
		PlayerData playerData = _playerData.enemyPlayerData;
		IDestructible destructible = null;

		// Unlike the troop search, this one scans only the registered candidates.
		bool canAttackGround = _bgObject.bgProductTable.isAttackGround;
		bool canAttackAir = _bgObject.bgProductTable.isAttackAir;
		Vector3 attackStartPosition = GetAttackStartPosition();

		if (canAttackGround)
		{
			IDestructible destructible2 = FindAttackableTrojanHorse();
			if (destructible2 != null)
			{
				destructible = destructible2;
				return destructible;
			}
		}

		// 最も近い対象までの距離
		float minDist = float.MaxValue;

		// FindTargetが呼ばれて、 _targetListに基づいて、ターゲットを決める。

		foreach (var d in _targetList.Values)
		{
			if (!d.isAlive)
			{
				continue;
			}

			float targetDist = Vector3.Distance(attackStartPosition, d.attackablePosition);
			// Candidates at exactly nearRange or exactly attackRange pass this filter; only
			// distances strictly below nearRange or above attackRange are skipped.
			bool isOutOfAttackRange = targetDist > _bgObject.bgProductTable.attackRange;
			bool isBelowMinAttackRange = targetDist < _bgDefense.bgProductTable.nearRange;
			// 射程範囲外（最小射程未満、最大射程外）は対象外
			if (isOutOfAttackRange || isBelowMinAttackRange)
			{
				continue;
			}

			// 距離が、以前よりちかい場合は、ターゲットを、変更する。
			if (canAttackGround && d.isGroundType)
			{
				if (targetDist < minDist)
				{
					minDist = targetDist;
					destructible = d;
				}
			}
			else if (canAttackAir && !d.isGroundType)
			{
				if (targetDist < minDist)
				{
					minDist = targetDist;
					destructible = d;
				}
			}
		}

		return destructible;
	}

	// ゴブリンタンクを手動でdepolyしていた場合のもの。
	protected IDestructible FindAttackableTrojanHorse()
	{
		IDestructible destructible = null;

		TroopObject troopObject = _playerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectByCategoryTypeOrderByDistance(TroopType.TROJANHORSE, GetAttackStartPosition(), _bgObject.bgProductTable.attackRange);
		if (troopObject != null)
		{
			destructible = troopObject.compTroopObject;
		}

		return destructible;
	}

	protected virtual void UpdateOffense()
	{
		RenriVoUtility.tempValue = false;

		// The timer is not reset on the retarget paths below, so while no valid target exists the
		// search runs again on every tick.
		if (_attackAccTime > _bgObject.bgProductTable.attackInterval)
		{
			// In REPLAY this method does not search when the target is missing or dead; it clears
			// a dead target and waits.
			if (Main.instance.gameMode == Main.GameModeType.REPLAY)
			{
				if (_targetObject == null)
				{
					return;
				}
				if (_targetObject.hp <= 0)
				{
					SetTarget(null);
					return;
				}
			}
			// もし、ターゲットが無い場合は
			if (_targetObject == null)
			{
				// 攻撃可能な対象を探し、ターゲットにする。
				FindTarget();
				return;
			}

			// もし、ターゲットが、HPなし
			if (_targetObject.hp <= 0)
			{
				// 攻撃可能な対象を探し、ターゲットにする。
				FindTarget();
				return;
			}

			// あるいは、ターゲットが射程範囲外
			if (_targetObject != null)
			{
				// A retarget happens when the target is farther than attackRange from centerPoint
				// or no farther than nearRange.
				bool isWithinAttackRange = Vector3.Distance(_targetObject.attackablePosition, centerPoint) > _bgObject.bgProductTable.attackRange;
				bool isAboveMinAttackRnage = Vector3.Distance(_targetObject.attackablePosition, centerPoint) <= _bgObject.bgProductTable.nearRange;
				if (isWithinAttackRange || isAboveMinAttackRnage)
				{

					// 攻撃可能な対象を探し、ターゲットにする。
					FindTarget();
					return;
				}
			}
			_attackAccTime = 0.0f;

			if (!IsFreeze)
			{
				if (this is CompBgMortar)
				{
					_attackAccTime = 0.0f;
				}

				AttackTarget();
				// The replay command is recorded only when the target differs from the one shot
				// last time.
				if (_targetObject != null && _targetObject != _previousTargetObject)
				{
					// ターゲットが切り替わる場合だけ Record する
					ReplayManager.instance.Record(Player.Replay.ReplayCommand.ATTACK, _bgDefense, _targetObject, null);
				}
				_previousTargetObject = _targetObject;
			}
		}
	}

	public void Attack()
	{
		_compBgAttackableObject.Attack();
	}

	public virtual void Destruct()
	{
		_compBgDestructibleObject.Destruct();
	}

	public void OnSetTarget()
	{
		_compBgDestructibleObject.OnSetTarget();
	}

	public void ShowResource()
	{
		_compBgDestructibleObject.ShowResource();
	}

	public void RemoveWreckage()
	{
		_compBgDestructibleObject.RemoveWreckage();
	}

	public void ShowDamagedBgObject()
	{
		_compBgDestructibleObject.ShowDamagedBgObject();
	}

	public void Inform()
	{
		_compBgInformableObject.Inform();
	}

	public void Upgrade()
	{
		_compBgUpgradableObject.Upgrade();
		// Starting an upgrade pauses the animations, and cancelling or finishing it resumes them.
		AnimationStop();
	}

	public void CancelUpgrade()
	{
		_compBgUpgradableObject.CancelUpgrade();
		AnimationStart();
	}

	public void FinishUpgradeNow()
	{
		_compBgUpgradableObject.FinishUpgradeNow();
		AnimationStart();
	}

	public void HideBgUpgradableSign()
	{
		_compBgUpgradableObject.HideBgUpgradableSign();
	}

	public void CheckBgUpgradableSign()
	{
		_compBgUpgradableObject.CheckBgUpgradableSign();
	}

	/// <summary>
	/// Candidates are keyed by id, so adding the same id twice keeps one entry.
	/// </summary>
	public void AddTarget(IDestructible target)
	{
		// すでに追加されている場合は追加しない
		if (!_targetList.ContainsKey(target.id))
		{
			_targetList.Add(target.id, target);
		}
		else
		{
		}
	}

	public void RemoveTarget(IDestructible target)
	{
		// 登録されていなかったら気にしない
		if (_targetList.ContainsKey(target.id))
		{
			_targetList.Remove(target.id);
		}
		else
		{
		}
	}
}
