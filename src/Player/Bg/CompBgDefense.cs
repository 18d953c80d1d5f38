/*
 * Base class for defensive buildings. Outside build and guild fort modes it adds frame time each
 * update. Once the attack interval is exceeded, it checks or re-picks a target and calls the
 * subclass's AttackTarget. Candidates sit in _targetList, keyed by id, which AddTarget and
 * RemoveTarget keep up to date. FindAttackableTarget picks the nearest live, targetable, visible
 * candidate within the range band that the building can hit, and an in-range Trojan horse takes
 * priority. In replay mode the class never searches for targets: it only drops them, and a new
 * target arrives through SetTarget.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Bg;
using Player.Common;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using Player.Bg.Interface;
using Player.Troop;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Replay;
using RenriVo.AssistantSystem.J;

namespace Player.Bg
{
	public abstract class CompBgDefense : CompBgTileObject, ICompAttackable, ITargetable, ICompBgDestructible, ICompBgGarrison, ICompBgInformable, ICompBgUpgradable
	{
		#region data

		protected BgDefense _bgDefense;
		/// <summary>
		/// Current target; null means a search happens on the next interval check.
		/// </summary>
		protected IDestructible _targetObject;
		/// <summary>
		/// Last target actually attacked; it limits replay recording to target changes and feeds
		/// the replay range check.
		/// </summary>
		protected IDestructible _previousTargetObject;
		protected SecureFloat _attackInterval = new SecureFloat(false);
		/// <summary>
		/// Seconds since the last attack; it is reset only when an attack goes ahead.
		/// </summary>
		protected float _attackAccTime;
		private CompBgAttackableObject _compBgAttackableObject;
		private CompBgDestructibleObject _compBgDestructibleObject;
		private CompBgGarrisonObject _compBgGarrisonObject;
		private CompBgInformableObject _compBgInformableObject;
		private CompBgUpgradableObject _compBgUpgradableObject;

		/// <summary>
		/// Keyed by IDestructible.id, so each target appears at most once.
		/// </summary>
		private Dictionary<string, IDestructible> _targetList = new Dictionary<string, IDestructible>();
		#endregion

		#region properity

		/// <summary>
		/// When true, the timer still resets at each interval but AttackTarget is not called.
		/// </summary>
		public bool IsFreeze { set; get; }

		public IDestructible targetObject
		{
			get
			{
				return _targetObject;
			}

			set
			{
				_targetObject = value;
			}
		}

		public float attackInterval
		{
			get
			{
				return _attackInterval.value;
			}

			set
			{
				_attackInterval.value = value;
			}
		}

		#endregion

		#region public method

		public override void Init(BgObject bgObject)
		{
			_bgDefense = bgObject as BgDefense;

			base.Init(bgObject);


			// Clears any candidates left from an earlier Init.
			InitTarget();


			_compBgAttackableObject = new CompBgAttackableObject(bgObject);
			_compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
			_compBgInformableObject = new CompBgInformableObject(bgObject);
			_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
			_compBgGarrisonObject = new CompBgGarrisonObject(bgObject);

			IsFreeze = false;
			// In attack-type modes a building counts as an attacker when it belongs to this
			// player; in other modes it counts when it does not; REPLAY leaves the value as it is.
			switch (Main.instance.gameMode)
			{
				case Main.GameModeType.ATTACK:
				case Main.GameModeType.ATTACK_MISSION:
				case Main.GameModeType.TRAINING:
				case Main.GameModeType.GUILD_ATTACK:
				case Main.GameModeType.HADES_MISSION:
					isAttacker = bgObject.isMine;
					break;

				case Main.GameModeType.REPLAY:
					break;

				default:
					isAttacker = !bgObject.isMine;
					break;
			}

			// For example, an interval of 2.0 with a buff of 25 gives 2 − 2 × 25 × 0.01 = 1.5. The
			// result is floored at 0.01, so a buff of 100 or more gives 0.01.
			attackInterval = Mathf.Max(0.01f, _bgObject.bgProductTable.attackInterval - _bgObject.bgProductTable.attackInterval * _bgDefense.attackIntervalBuffRate * 0.01f);
		}

		public override void Arrange()
		{
			base.Arrange();
			_compBgDestructibleObject.Arrange();
			_compBgGarrisonObject.Arrange();

			if (Main.instance.currentBattleController != null)
			{
				// Registers this building with the current battle's track map, when a battle
				// controller exists.
				Main.instance.currentBattleController.trackMap.RegisterDefenseBuilding(this as CompBgDefense);
			}
		}
		#endregion

		#region protected method

		protected abstract void AttackTarget();

		protected override void UpdateMono()
		{
			base.UpdateMono();

			// 건축모드/길드거점 에서는 수행하지 않음
			if (Main.instance.gameMode != Main.GameModeType.BUILD &&
				Main.instance.gameMode != Main.GameModeType.GUILD_FORT)
			{
				// While the building upgrades, the timer does not advance and nothing is attacked.
				if (_bgDefense is IBgUpgradable && _bgDefense.isBeingUpgraded)
				{
					return;
				}

				_attackAccTime += Time.deltaTime;

				if(Main.instance.gameMode == Main.GameModeType.REPLAY)
				{
					// Replay skips the candidate-list and permission checks.
					UpdateOffense();
				}

				else if (_bgDefense.isAttackAllowed)
				{
					if (_targetList.Count > 0)
					{
						RenriVoUtility.tempValue = true;
						UpdateOffense();
					}
					else
					{
						// With no candidates the target is dropped, but the timer keeps running,
						// so a new arrival can be attacked without waiting a full interval.
						_targetObject = null;
					}
				}
				else
				{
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
			_compBgGarrisonObject = null;
			base.OnDestroy();
		}

		// 광역 탄 발사 시 바운딩 박스의 센터 포인트에서 발사됨을 수정
		protected virtual Vector3 GetAttackStartPosition()
		{
			return centerPoint;
		}

		protected virtual void FindTarget()
		{
			_targetObject = FindAttackableTarget();
		}		
		
		//Tool attck 유닛만 군함으로 설정되어 있어
		//혼동을 방지하기 위해 Troop로 명명한다.
		protected virtual IDestructible FindTroopTarget()
		{
			// Unlike FindAttackableTarget, this asks the enemy troop data directly by distance
			// instead of reading _targetList.
			PlayerData enemy = _playerData.enemyPlayerData;
			IDestructible target = null;
			
			//도착한 유닛이 없다면
			bool b1 = enemy.troopData.deployedTroopObjectCount <= enemy.troopData.deadTroopObjectCount;
			// If the deployed count is at or below the dead count, no troop is alive.
			if (b1)
			{
				return null;
			}

			bool isAttackGround = _bgObject.bgProductTable.isAttackGround;
			bool isAttackAir = _bgObject.bgProductTable.isAttackAir;
			Vector3 attackStartPos = GetAttackStartPosition();

			//지상킬수 있는 방어시설

			//먼 지상유닛에 대한 트로이목마의 침투 확인
			if(isAttackGround == true)
			{
				IDestructible trojanHorseTarget = FindAttackableTrojanHorse();

				if (trojanHorseTarget != null)
				{
					target = trojanHorseTarget;
					return target;
				}
			}

			TroopObject targetTroopObject = null;

			// A building that attacks neither ground nor air gets no troop target.
			if (isAttackGround && isAttackAir)
			{
				targetTroopObject = enemy.troopData.
													GetAliveDeployedTroopObjectOrderByDistance(attackStartPos, _bgObject.attackRange);
			}

			else if (isAttackGround && !isAttackAir)
			{
				targetTroopObject = enemy.troopData.
													GetAliveDeployedGroundTroopObjectOrderByDistance(attackStartPos, _bgObject.attackRange);
			}

			else if (!isAttackGround && isAttackAir)
			{
				targetTroopObject = enemy.troopData.
													GetAliveDeployedAirTroopObjectOrderByDistance(attackStartPos, _bgObject.attackRange);
			}
			
			if (targetTroopObject != null)
			{
				float dist = Vector3.Distance(targetTroopObject.transformTroop.position, centerPoint);

				// The query already limits troops to attackRange; here troops inside nearRange of
				// centerPoint are rejected.
				if(dist > _bgDefense.bgProductTable.nearRange)
				{
					target = targetTroopObject.compTroopObject;
				}
			}

			return target;
		}

		protected IDestructible FindHeroTarget()
		{
			IDestructible heroTarget = null;
			// If the deployed count is at or below the dead count, no hero is alive.
			bool b1 = _playerData.enemyPlayerData.heroData.deployedHeroObjectCount <= _playerData.enemyPlayerData.heroData.deadHeroObjectCount;
			if (b1)
			{
				return null;
			}

			bool isAttackGround = _bgObject.bgProductTable.isAttackGround;
			Vector3 attackStartPos = GetAttackStartPosition();

			// Only buildings that attack ground look for heroes.
			if (isAttackGround)
			{
				Player.Hero.BaseHeroObject heroTargetObject = 
					_playerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectOrderByDistance(attackStartPos, 1000);
				if (heroTargetObject != null)
				{
					// The query searches a radius of 1000 from the attack start point; the range
					// band is then checked against centerPoint, keeping only distances strictly
					// between nearRange and attackRange.
					float distance = Vector3.Distance(heroTargetObject.position, centerPoint);
					if (distance < _bgObject.attackRange && distance > _bgDefense.bgProductTable.nearRange)
					{
						heroTarget = heroTargetObject.compHeroObject;
					}
				}
			}

			return heroTarget;
		}

		protected virtual IDestructible FindAttackableTarget()
		{
			PlayerData pd = _playerData.enemyPlayerData;
			IDestructible target = null;

			bool isAttackGround = _bgObject.bgProductTable.isAttackGround;

			bool isAttackAir = _bgObject.bgProductTable.isAttackAir;

			Vector3 attackStartPos = GetAttackStartPosition();

			//지상킬수 있는 방어시설

			//먼 지상유닛에 대한 트로이목마의 침투 확인
			if (isAttackGround == true)
			{
				IDestructible trojanHorseTarget = FindAttackableTrojanHorse();

				if (trojanHorseTarget != null)
				{
					target = trojanHorseTarget;
					return target;
				}
			}

			// Holds the smallest distance accepted so far.
			float nearestTargetElapsedTime = float.MaxValue;
			foreach (IDestructible pair in _targetList.Values)
			{
				if (!pair.isAlive || !pair.isTargetable)
				{
					continue;
				}

				// Troops under the invisibility skill are never chosen.
				if (pair is CompTroopObject &&
					(pair as CompTroopObject).troopObject != null &&
					(pair as CompTroopObject).troopObject.isAffectedBySkillInvisible)
				{
					continue;
				}	



				float distance = Vector3.Distance(attackStartPos, pair.attackablePosition);
                // Accepts nearRange ≤ distance ≤ attackRange. For example, with attackRange 10 and
                // nearRange 2, distances 2 and 10 pass, while 1.5 and 10.1 are skipped.
                if (distance > _bgObject.attackRange || distance < _bgDefense.bgProductTable.nearRange)
                { 
					continue;
				}
				// A ground target counts only if the building attacks ground, and an air target
				// only if it attacks air; on equal distances the first one found wins.
				if (isAttackGround && pair.isGroundType)
				{
					if (distance < nearestTargetElapsedTime)
					{
						nearestTargetElapsedTime = distance;
						target = pair;
					}
				}
				else if (isAttackAir && !pair.isGroundType)
				{
					if (distance < nearestTargetElapsedTime)
					{
						nearestTargetElapsedTime = distance;
						target = pair;
					}
				}
			}
			return target;
		}

		protected IDestructible FindAttackableTrojanHorse()
		{
			IDestructible target = null;

			//죽지 않은 트로이목마중 가장 가까이 있는 트로이목마를 찾아낸다.
			TroopObject troopObject = _playerData.enemyPlayerData.troopData.
														GetAliveDeployedTroopObjectByCategoryTypeOrderByDistance(TroopType.TROJANHORSE, GetAttackStartPosition(), _bgObject.attackRange);

			if (troopObject != null)
			{
				target = troopObject.compTroopObject;
			}

			return target;
		}

		protected virtual void UpdateOffense()
		{
			RenriVoUtility.tempValue = false;
			// Compared strictly, so an attack needs more time than the interval itself.
			if (_attackAccTime > attackInterval)
			{
				if(Main.instance.gameMode == Main.GameModeType.REPLAY)
				{
					if(_targetObject == null)
					{
						return;
					}

					if(_targetObject.hp <= 0)
					{
						SetTarget(null);
						return;
					}
				}

				// A target found here is attacked on the next update, because the timer is not
				// reset on this return.
				if (_targetObject == null)
				{
					FindTarget();
					return;
				}

				if (_targetObject.hp <= 0)
				{
					FindTarget();
					return;
				}

				if(_targetObject is CompTroopObject && 
					(_targetObject as CompTroopObject).troopObject != null && 
					(_targetObject as CompTroopObject).troopObject.isAffectedBySkillInvisible)
				{
					FindTarget();
					return;
				}

				if (_targetObject != null)
				{
					// These range checks measure from centerPoint, while the search measures from
					// GetAttackStartPosition.
					bool isInvalidRange = Vector3.Distance(_targetObject.attackablePosition, centerPoint) > _bgObject.attackRange;
                    float range = _bgObject.bgProductTable.nearRange;

                    bool isNearRange = Vector3.Distance(_targetObject.attackablePosition, centerPoint) <= range;

                    if (Main.instance.gameMode == Main.GameModeType.REPLAY)
					{
						// This reads as (isInvalidRange && _previousTargetObject != null) ||
						// isNearRange; either case clears both targets without searching.
						if (isInvalidRange && _previousTargetObject != null || isNearRange)
						{
							_previousTargetObject = null;
							_targetObject = null;
							return;
						}
					}
					else
					{
                        if (isInvalidRange || isNearRange)
						{
							FindTarget();
							return;
						}
					}
				}
				
				// The timer is reset before the freeze check, so a frozen building also loses its
				// interval.
				_attackAccTime = 0;

				if (IsFreeze == false)
				{
					AttackTarget();

					// An attack is recorded only when the target differs from the last one
					// attacked.
					if (_targetObject != null && _targetObject != _previousTargetObject)
					{
						ReplayManager.instance.Record(ReplayCommand.ATTACK, _bgDefense, _targetObject, null);
					}

					// Only updated when the building is not frozen.
					_previousTargetObject = _targetObject;
				}
			}

		}		
		#endregion

		#region ICompAttackable interface method

		public bool isAttacker { get; set; }

		public void Attack()
		{
			_compBgAttackableObject.Attack();
		}

		public void CancelAttack()
		{
		}

		#endregion

		#region ICompBgDestructible interface method

		public virtual void Damage(int damage, Vector3 attackDirection)
		{
			_compBgDestructibleObject.Damage(damage, attackDirection);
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

		#endregion


		#region ICompBgGarrison interface method
		public void ShowGarrisonMark()
		{
			_compBgGarrisonObject.ShowGarrisonMark();
		}

		public void RemoveGarrisonMark()
		{
			_compBgGarrisonObject.RemoveGarrisonMark();
		}
		#endregion

		//ICompBgInformable interface method
		public void Inform()
		{
			_compBgInformableObject.Inform();
		}
		#region ICompBgUpgradable interface method

		public void Upgrade()
		{
			_compBgUpgradableObject.Upgrade();
			// Pauses the building's animation for the duration of the upgrade.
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

		#endregion

		public virtual void SetTarget(IDestructible target)
		{
			// In replay mode this is the only way a target is assigned.
			targetObject = target;
		}

		public void InitTarget()
		{
			_targetList.Clear();
		}

		public void AddTarget(IDestructible target)
		{
			// Adding an id that is already present is ignored; removing an id that is absent does
			// nothing.
			if (_targetList.ContainsKey(target.id) == false)
			{
				_targetList.Add(target.id, target);
			}
			else
			{
				// 벌써 처리됨
			}
		}

		public void RemoveTarget(IDestructible target)
		{
			if (_targetList.ContainsKey(target.id))
			{
				_targetList.Remove(target.id);
			}
			else
			{
				// 벌써 처리됨
			}
		}
	}
}
