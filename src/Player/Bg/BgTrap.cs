/*
 * Builds traps from five helpers, for attacking, information, upgrade, recharging and taking
 * damage. Init creates them, and ArrangeData and ResetGamePlayData drive them together. After each
 * such pass, a trap that is being upgraded or is not charged has its attack permission turned off.
 * Actions change helper data first, then forward to the view component when it implements the
 * matching interface. Serialization keeps recharge and upgrade state.
 */
using UnityEngine;
using System.Collections.Generic;

using Player.Common.Interface;
using Player.Bg.Interface;
using Player.Component.Interface;

using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
	/// <summary>
	/// 덫을 나타내는 클래스.
	/// </summary>
	public abstract class BgTrap : BgTileObject,
		IRecordable,
		IDestructible,
		IBgAttackable,
		IBgInformable,
		IBgRechargeable,
		IBgUpgradable
	{
		public CompBgTrap compBgTrap;

		/// <summary>
		/// All five helpers are created in Init; every member below uses them, so nothing here may
		/// run before Init.
		/// </summary>
		private BgAttackableObject _bgAttackableObject;
		private BgInformableObject _bgInformableObject;
		private BgUpgradableObject _bgUpgradableObject;
		private BgRechargeableObject _bgRechargeableObject;
		private BgDestructibleObject _bgDestructibleObject;

		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			base.Init(id, bgProductTable, bgData);
			_bgAttackableObject = new BgAttackableObject(this);
			_bgInformableObject = new BgInformableObject(this);
			_bgUpgradableObject = new BgUpgradableObject(this);
			_bgRechargeableObject = new BgRechargeableObject(this);
			_bgDestructibleObject = new BgDestructibleObject(this);
		}

		public override void CreateBgObjectGo() {
			base.CreateBgObjectGo();
			compBgTrap = this.compBgObject as CompBgTrap;
		}

		public override void ArrangeData(bool isMine)
		{
			// isMine is set before the helpers run, so each of them sees the current owner.
			this.isMine = isMine;
			_bgAttackableObject.ArrangeData();
			_bgInformableObject.ArrangeData();
			_bgUpgradableObject.ArrangeData();
			_bgRechargeableObject.ArrangeData();
			_bgDestructibleObject.ArrangeData();

			// Checked after every helper has run, so an uncharged or upgrading trap always ends
			// with attacks off, whatever the attack helper set. Example: a charged trap in the
			// middle of an upgrade gets isAttackAllowed false.
			if(isBeingUpgraded || isCharged == false)
			{
				isAttackAllowed = false;
			}
		}

		public override void ResetGamePlayData() {
			_bgAttackableObject.ResetGamePlayData();
			_bgInformableObject.ResetGamePlayData();
			_bgUpgradableObject.ResetGamePlayData();
			_bgRechargeableObject.ResetGamePlayData();
			_bgDestructibleObject.ResetGamePlayData();

			// The same rule is applied again after a reset, so resetting play data cannot turn
			// attacks back on for a trap that is upgrading or uncharged.
			if(isBeingUpgraded || isCharged == false)
			{
				isAttackAllowed = false;
			}
		}

		#region IBgAttackable

		public bool isAttackAllowed 
		{
			get{ return _bgAttackableObject.isAttackAllowed; }
			set{ _bgAttackableObject.isAttackAllowed = value; }
		}

		/// <summary>
		/// Refused with false while upgrading; otherwise returns true even when attacks are off and
		/// nothing fires. Callers therefore cannot tell a fired trap from a disarmed one by the
		/// result.
		/// </summary>
		public bool Attack()
		{
			if(this is IBgUpgradable)
			{
				if((this as IBgUpgradable).isBeingUpgraded)
					return false;
			}

			if(isAttackAllowed)
			{
				_bgAttackableObject.Attack();
			}

			if(compBgObject != null)
			{
				ICompAttackable compAttackable = compBgObject as ICompAttackable;
				if(isAttackAllowed)
				{
					compAttackable.Attack();
				}
			}
			return true;
		}

		#endregion IBgAttackable


		#region IBgInformable

		/// <summary>
		/// Without an ICompBgInformable view, only the data side is informed.
		/// </summary>
		public void Inform()
		{
			_bgInformableObject.Inform();

			if(compBgObject != null)
			{
				ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;
				if(compBgInformable != null)
				{
					compBgInformable.Inform();
				}
			}
		}

		#endregion IBgInformable

		#region IBgUpgradable

		public bool isBeingUpgraded
		{
			get{ return _bgUpgradableObject.isBeingUpgraded; }
		}

		public long upgradeStartTime
		{
			get{ return _bgUpgradableObject.upgradeStartTime; }
			set{ _bgUpgradableObject.upgradeStartTime = value; }
		}

		public BgProductTable nextLevelBgProductTable
		{
			get{ return _bgUpgradableObject.nextLevelBgProductTable; }
			set{ _bgUpgradableObject.nextLevelBgProductTable = value; }
		}

		public string remainingUpgradeTimeString
		{
			get{ return _bgUpgradableObject.remainingUpgradeTimeString; }
		}

		public long remainingUpgradeTime
		{
			get{ return _bgUpgradableObject.remainingUpgradeTime; }
		}

		public float progressUpgrade
		{
			get{ return _bgUpgradableObject.progressUpgrade; }
		}

		public BgUpgradableObject cachedBgUpgradableObject 
		{
			get{ return _bgUpgradableObject; }
		}
		
		/// <summary>
		/// The view's Upgrade runs only when the helper accepts the upgrade.
		/// </summary>
		public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
		{
			bool isScceded = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);
			if(isScceded && compBgObject != null)
			{
				ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
				if(compBgUpgradable != null)
				{
					compBgUpgradable.Upgrade();
				}
			}
			return isScceded;
		}

		/// <summary>
		/// Cancel and finish reach the view whatever the outcome, because the helper returns
		/// nothing.
		/// </summary>
		public void CancelUpgrade()
		{
			_bgUpgradableObject.CancelUpgrade();

			if(compBgObject != null)
			{
				ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
				if(compBgUpgradable != null)
				{
					compBgUpgradable.CancelUpgrade();
				}
			}
		}

		public void FinishUpgradeNow(bool isUpgradeOnly = true)
		{
			_bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);

			if(compBgObject != null)
			{
				ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
				if(compBgUpgradable != null)
				{
					compBgUpgradable.FinishUpgradeNow();
				}
			}
		}

		#endregion IBgUpgradable

		#region IBgRechargeable

		/// <summary>
		/// Together with isBeingUpgraded, this is what ArrangeData and ResetGamePlayData check
		/// before turning attacks off.
		/// </summary>
		public bool isCharged
		{
			get { return _bgRechargeableObject.isCharged; }
			set { _bgRechargeableObject.isCharged = value; }
		}

		/// <summary>
		/// isFree goes to the helper unchanged; the view's Recharge runs only when the helper
		/// reports success, and that result is returned.
		/// </summary>
		public bool Recharge(bool isFree)
		{
			bool isScceded = _bgRechargeableObject.Recharge(isFree);
			if(isScceded && compBgObject != null)
			{
				ICompBgRechargeable compBgRechargeable = compBgObject as ICompBgRechargeable;
				if(compBgRechargeable != null)
				{
					compBgRechargeable.Recharge();
				}
			}
			return isScceded;
		}

		/// <summary>
		/// The cost comes straight from the recharge helper; this class adds nothing to it.
		/// </summary>
		public int GetRechargeCost()
		{
			return _bgRechargeableObject.GetRechargeCost();
		}

		public bool IsAutoRechargeOn()
		{
			return _bgRechargeableObject.IsAutoRechargeOn();
		}

		#endregion IBgRechargeable

		#region IBgDestructible

		public int hp 
		{
			get{ return _bgDestructibleObject.hp; }
			set{ _bgDestructibleObject.hp = value; }
		}

		public float hpBuffRate 
		{
			get{ return _bgDestructibleObject.hpBuffRate; }
			set{ _bgDestructibleObject.hpBuffRate = value; }
		}

		public int maxHp 
		{
			get{ return _bgDestructibleObject.maxHp; }
		}
		
		public bool isAlive 
		{
			get{ return _bgDestructibleObject.isAlive; }
			set{ _bgDestructibleObject.isAlive = value; }
		}

		public bool isTargetable 
		{
			get{ return _bgDestructibleObject.isTargetable; }
			set{ _bgDestructibleObject.isTargetable = value; }
		}

		public float progressHP 
		{
			get{ return _bgDestructibleObject.progressHP; }
		}

		/// <summary>
		/// Unlike defenses, which always report ground type, traps take this value from the
		/// destructible helper.
		/// </summary>
		public bool isGroundType 
		{
			get { return _bgDestructibleObject.isGroundType; }
		}

		public Vector3 attackablePosition
		{
			get { return _bgDestructibleObject.attackablePosition; }
		}

		public OnTargetDamaged onTargetDamaged
		{
			get { return _bgDestructibleObject.onTargetDamaged; }
			set { _bgDestructibleObject.onTargetDamaged = value; }
		}

		public System.Action<int, object> onTargetDamagedReflectSkill
		{
			get { return _bgDestructibleObject.onTargetDamagedReflectSkill; }
			set { _bgDestructibleObject.onTargetDamagedReflectSkill = value; }
		}

		public System.Action onTargetDestructed
		{
			get { return _bgDestructibleObject.onTargetDestructed; }
			set { _bgDestructibleObject.onTargetDestructed = value; }
		}
		
		/// <summary>
		/// The view shows the hit only when the helper reports that the damage was applied.
		/// </summary>
		public bool Damage(int damage, Vector3 attackDirection, object attacker) {
			bool isScceded = _bgDestructibleObject.Damage(damage, attackDirection, attacker);
			if(isScceded && compBgObject != null)
			{
				ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
				if(compBgDestructible != null)
				{
					compBgDestructible.Damage(damage, attackDirection);
				}
			}
			return isScceded;
		}

		/// <summary>
		/// The data is destroyed first, and the view's Destruct follows when the component supports
		/// it; traps have no garrison mark to remove.
		/// </summary>
		public void Destruct()
		{
			_bgDestructibleObject.Destruct();

			if(compBgObject != null)
			{
				ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
				if(compBgDestructible != null)
				{
					compBgDestructible.Destruct();
				}
			}
		}

		/// <summary>
		/// Marks the trap as targeted, then calls the view's OnSetTarget when the view supports
		/// ICompBgDestructible.
		/// </summary>
		public void OnTargeted()
		{
			_bgDestructibleObject.OnTargeted();

			if(compBgObject != null)
			{
				ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
				if(compBgDestructible != null)
				{
					compBgDestructible.OnSetTarget();
				}
			}
		}

		#endregion IBgDestructible

		#region IRecordable

		/// <summary>
		/// Recharge state is written before upgrade state, and Deserialize reads them in the same
		/// order after the base data; attack, hp and information state are not persisted here.
		/// </summary>
		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> ret = base.Serialize();

			_bgRechargeableObject.Serialize(ret);
			_bgUpgradableObject.Serialize(ret);

			return ret;
		}

		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			base.Deserialize(bgObjectInfo);

			_bgRechargeableObject.Deserialize(bgObjectInfo);
			_bgUpgradableObject.Deserialize(bgObjectInfo);
		}

		/// <summary>
		/// These explicit IRecordable members forward the object's own id and typeName.
		/// </summary>
		string IRecordable.id
		{
			get { return id; }
		}

		string IRecordable.typeName
		{
			get { return typeName; }
		}

		#endregion IRecordable
	}
}
