/*
 * Models the guild hall by building four helper objects, for damage, info, upgrade and repair
 * state, and forwarding its interface members to them. Init must run first: it creates the
 * helpers, and ArrangeData, ResetGamePlayData, Serialize, Deserialize and every forwarding member
 * use them. Each action updates the helper's state first. Then, if a scene component is attached
 * and implements the matching ICompBg interface, the same action is replayed on it. Damage,
 * Upgrade and Repair reach the component only when the helper reports success, while the other
 * actions always forward when a component is there.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Common.Interface;
using Player.Bg.Interface;
using RenriVo.Controller;
using Player.Troop;

namespace Player.Bg
{
	/// <summary>
	/// Each interface below is implemented by delegating to one helper field. The informable and
	/// repairable helpers are the same types used by the altar and sword buildings.
	/// </summary>
	public sealed class BgGuildHall : BgTileObject, IRecordable, IDestructible, IBgInformable, IBgRepairable, IBgUpgradable
	{
		/// <summary>
		/// Set in CreateBgObjectGo from compBgObject. It stays null until then, and also stays null
		/// if the attached component is not a CompBgGuildHall.
		/// </summary>
		public CompBgGuildHall compBgGuildHall;

		/// <summary>
		/// All four helpers are null until Init runs, and each is built with this building as its
		/// owner.
		/// </summary>
		private BgDestructibleObject _bgDestructibleObject = null;
		private BgInformableObject _bgInformableObject = null;
		private BgUpgradableObject _bgUpgradableObject = null;
		private BgRepairableObject _bgRepairableObject = null;

		/// <summary>
		/// Read from bgProductTable on every get, so the value follows whatever table the object
		/// currently holds.
		/// </summary>
		public int troopCapacity
		{
			get { return bgProductTable.capacity; }
		}

		#region Factory Method
		/// <summary>
		/// Returns a bare instance with null helpers, so Init has to be called before anything else
		/// touches it.
		/// </summary>
		public static BgObject CreateBgObject()
		{
			return new BgGuildHall();
		}
		#endregion

		#region BgObject
		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			// The base fields are set before the helpers are built from this.
			base.Init(id, bgProductTable, bgData);
			
			_bgDestructibleObject = new BgDestructibleObject(this);
			_bgInformableObject = new BgInformableObject(this);
			_bgUpgradableObject = new BgUpgradableObject(this);
			_bgRepairableObject = new BgRepairableObject(this);
		}

		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			
			// The as-cast yields null instead of throwing when compBgObject is some other
			// component type.
			compBgGuildHall = compBgObject as CompBgGuildHall;
		}
		
		public override void ArrangeData(bool isMine)
		{
			// isMine is stored before the helpers arrange their data, so it is already set on the
			// owner when they run.
			this.isMine = isMine;
		
			_bgDestructibleObject.ArrangeData();
			_bgInformableObject.ArrangeData();
			_bgUpgradableObject.ArrangeData();
			_bgRepairableObject.ArrangeData();
		}
		
		public override void ResetGamePlayData()
		{
			_bgDestructibleObject.ResetGamePlayData();
			_bgInformableObject.ResetGamePlayData();
			_bgUpgradableObject.ResetGamePlayData();
			_bgRepairableObject.ResetGamePlayData();
		}
	
		public override Dictionary<string, object> Serialize()
		{
			// Base entries are written first, then the upgrade and repair helpers add their keys
			// to the same dictionary. The destructible and informable helpers write nothing here.
			Dictionary<string, object> bgObjectInfo = base.Serialize();
		
			_bgUpgradableObject.Serialize(bgObjectInfo);
			_bgRepairableObject.Serialize(bgObjectInfo);
		
			return bgObjectInfo;
		}

		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			// Reads in the same order Serialize writes: base first, then upgrade, then repair.
			base.Deserialize(bgObjectInfo);
		
			_bgUpgradableObject.Deserialize(bgObjectInfo);
			_bgRepairableObject.Deserialize(bgObjectInfo);
		}
		#endregion

		#region IRecordable

		/// <summary>
		/// The explicit implementation exposes the base id and typeName through IRecordable only.
		/// </summary>
		string IRecordable.id
		{
			get { return id; }
		}

		string IRecordable.typeName
		{
			get { return typeName; }
		}

		#endregion

		#region IDestructible

		/// <summary>
		/// Every IDestructible member below reads or writes the destructible helper directly, and
		/// the building keeps no copy of its own.
		/// </summary>
		public int hp
		{
			get { return _bgDestructibleObject.hp; }
			set { _bgDestructibleObject.hp = value; }
		}

		public float hpBuffRate
		{
			get { return _bgDestructibleObject.hpBuffRate; }
			set { _bgDestructibleObject.hpBuffRate = value; }
		}

		public int maxHp
		{
			get { return _bgDestructibleObject.maxHp; }
		}

		public bool isAlive
		{
			get { return _bgDestructibleObject.isAlive; }
			set { _bgDestructibleObject.isAlive = value; }
		}

		public bool isTargetable
		{
			get { return _bgDestructibleObject.isTargetable; }
			set { _bgDestructibleObject.isTargetable = value; }
		}

		public float progressHP
		{
			get { return _bgDestructibleObject.progressHP; }
		}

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
		/// Returns the helper's result unchanged. The component plays its damage response only when
		/// that result is true and an ICompBgDestructible component is attached.
		/// </summary>
		public bool Damage(int damage, Vector3 attackDirection, object attacker)
		{
			bool damageResult = _bgDestructibleObject.Damage(damage, attackDirection, attacker);
			
			if (damageResult && compBgObject != null)
			{
				var compBgDestructible = compBgObject as ICompBgDestructible;
				if (compBgDestructible != null)
					compBgDestructible.Damage(damage, attackDirection);
			}
			
			return damageResult;
		}

		public void Destruct()
		{
			// Destruct has no result to check, so the component is told whenever it exists and
			// implements ICompBgDestructible.
			_bgDestructibleObject.Destruct();
		
			if (compBgObject != null)
			{
				var compBgDestructible = compBgObject as ICompBgDestructible;
				if (compBgDestructible != null)
					compBgDestructible.Destruct();
			}
		}

		public void OnTargeted()
		{
			// The helper's OnTargeted is mirrored on the component as OnSetTarget.
			_bgDestructibleObject.OnTargeted();
			
			if (compBgObject != null)
			{
				var compBgDestructible = compBgObject as ICompBgDestructible;
				if (compBgDestructible != null)
					compBgDestructible.OnSetTarget();
			}
		}

		#endregion

		#region IBgInformable
		
		public void Inform()
		{
			// Helper first, then the ICompBgInformable component if one is attached.
			_bgInformableObject.Inform();
			
			if (compBgObject != null)
			{
				var compBgInformable = compBgObject as ICompBgInformable;
				if (compBgInformable != null)
					compBgInformable.Inform();
			}
		}

		#endregion

		#region IBgUpgradable

		public bool isBeingUpgraded
		{
			get { return _bgUpgradableObject.isBeingUpgraded; }
		}

		public long upgradeStartTime
		{
			get { return _bgUpgradableObject.upgradeStartTime; }
			set { _bgUpgradableObject.upgradeStartTime = value; }
		}

		public BgProductTable nextLevelBgProductTable
		{
			get { return _bgUpgradableObject.nextLevelBgProductTable; }
			set { _bgUpgradableObject.nextLevelBgProductTable = value; }
		}

		public string remainingUpgradeTimeString
		{
			get { return _bgUpgradableObject.remainingUpgradeTimeString; }
		}

		public long remainingUpgradeTime
		{
			get { return _bgUpgradableObject.remainingUpgradeTime; }
		}

		public float progressUpgrade
		{
			get { return _bgUpgradableObject.progressUpgrade; }
		}
		
		/// <summary>
		/// Hands out the helper itself, for callers that need members this class does not forward.
		/// </summary>
		public BgUpgradableObject cachedBgUpgradableObject
		{
			get { return _bgUpgradableObject; }
		}

		/// <summary>
		/// All three arguments pass straight through to the helper. The component's Upgrade runs
		/// only if the helper returns true.
		/// </summary>
		public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
		{
			bool result = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);

			if (result && compBgObject != null)
			{
				// this.compBgObject is the field, and the local of the same name holds its cast.
				var compBgObject = this.compBgObject as ICompBgUpgradable;
				if (compBgObject != null)
					compBgObject.Upgrade();
			}
			
			return result;
		}
		
		/// <summary>
		/// Cancel and finish have no result, so the component is notified whenever it implements
		/// ICompBgUpgradable.
		/// </summary>
		public void CancelUpgrade()
		{
			_bgUpgradableObject.CancelUpgrade();
			
			if (compBgObject != null)
			{
				var compBgUpgradable = compBgObject as ICompBgUpgradable;
				if (compBgUpgradable != null)
					compBgUpgradable.CancelUpgrade();
			}
		}

		public void FinishUpgradeNow(bool isUpgradeOnly = true)
		{
			_bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);
			
			if (compBgObject != null)
			{
				var compBgUpgradable = compBgObject as ICompBgUpgradable;
				if (compBgUpgradable != null)
					compBgUpgradable.FinishUpgradeNow();
			}
		}

		#endregion

		#region IBgRepairable
		/// <summary>
		/// Every IBgRepairable member below reads or writes the repair helper directly.
		/// </summary>
		public BgProductTable nextRepairableBgProductTable
		{
			get { return _bgRepairableObject.nextRepairableBgProductTable; }
		}
		
		public bool repairable
		{
			get { return _bgRepairableObject.repairable; }
		}
		
		public bool isRepaired
		{
			get { return _bgRepairableObject.isRepaired; }
			set { _bgRepairableObject.isRepaired = value; }
		}
		
		public bool isBeingRepaired
		{
			get { return _bgRepairableObject.isBeingRepaired; }
		}
		
		public long repairStartTime
		{
			get { return _bgRepairableObject.repairStartTime; }
			set { _bgRepairableObject.repairStartTime = value; }
		}
		
		public string remainingRepairTimeString
		{
			get { return _bgRepairableObject.remainingRepairTimeString; }
		}
		
		public long remainingRepairTime
		{
			get { return _bgRepairableObject.remainingRepairTime; }
		}
		
		public float progressRepair
		{
			get { return _bgRepairableObject.progressRepair; }
		}

		/// <summary>
		/// startTime is passed through as given. The component's Repair runs only when the helper
		/// returns true.
		/// </summary>
		public bool Repair(long startTime = 0)
		{
			bool result = _bgRepairableObject.Repair(startTime);
			
			if (result && compBgObject != null)
			{
				var compBgObject = this.compBgObject as ICompBgRepairable;
				if (compBgObject != null)
					compBgObject.Repair();
			}
			
			return result;
		}
		
		/// <summary>
		/// The local named compBgUpgradable holds the ICompBgRepairable cast, and it is called
		/// whenever it is non-null.
		/// </summary>
		public void CancelRepair()
		{
			_bgRepairableObject.CancelRepair();
			
			if (compBgObject != null)
			{
				var compBgUpgradable = compBgObject as ICompBgRepairable;
				if (compBgUpgradable != null)
					compBgUpgradable.CancelRepair();
			}
		}
		
		public void FinishRepairNow()
		{
			_bgRepairableObject.FinishRepairNow();
			
			if (compBgObject != null)
			{
				var compBgUpgradable = compBgObject as ICompBgRepairable;
				if (compBgUpgradable != null)
					compBgUpgradable.FinishRepairNow();
			}
		}

	    #endregion

        #region AddComponent

        /// <summary>
        /// Reuses a CompBgGuildHall already on the GameObject, because Unity's AddComponent would
        /// otherwise attach a second one.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var compBgObject = bgGo.GetComponent<CompBgGuildHall>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildHall>();
            }

            return compBgObject;
        }

        #endregion

		#region IBgTouchable

        public override void OnDoubleTouched()
        {
			// Checks the local player's own cached guild hall, not this instance. Nothing opens if
			// that hall is missing or not yet repaired.
			if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
				return;
			
			if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
			{
				return;
			}
			
			// 길드에 가입한 상태
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
            {
				// The member window opens with isNew and setFirstTab both false.
				RenriVo.GUI.Windows.GuildJoinUserWindow.InitArguments paramGuildJoinUserWindow = new RenriVo.GUI.Windows.GuildJoinUserWindow.InitArguments();
				paramGuildJoinUserWindow.isNew = false;
				paramGuildJoinUserWindow.setFirstTab = false;
				RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.GuildJoinUserWindow>(paramGuildJoinUserWindow, true);
            }
            else
            {
				// The guest window is pushed with no arguments.
				RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.GuildGuestWindow>(null, true);
            }
		}
		#endregion
	}
}
