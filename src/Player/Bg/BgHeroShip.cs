/*
 * Defines a placed tile object that can be damaged, informed and upgraded. Init builds three
 * helpers with this object as owner; every IDestructible, IBgInformable and IBgUpgradable member
 * delegates to them and then repeats the action on the view when the view implements the matching
 * ICompBg interface. Only upgrade state is added to the serialized dictionary. Finishing an
 * upgrade also marks hero dispatch as available in the local player's quest data. A double touch
 * goes to the background menu's hero ship handler.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Common;
using Player.Common.Interface;
using Player.Bg.Interface;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;

namespace Player.Bg
{
	public class BgHeroShip : BgTileObject, IRecordable, IDestructible, IBgInformable, IBgUpgradable
	{
		public CompBgHeroShip compBgHeroShip;

		public int rewardableMissionCount;


		#region private members

		/// <summary>
		/// Holds hp, targeting and damage callbacks. It is created in Init, so every IDestructible
		/// member needs Init to have run.
		/// </summary>
		private BgDestructibleObject _bgDestructibleObject;
		
		private BgInformableObject _bgInformableObject;
		
		private BgUpgradableObject _bgUpgradableObject;

		#endregion


		#region inherited functions

		//create
		public static BgObject CreateBgObject()
		{
			return new BgHeroShip();
		}

		//init
		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			base.Init(id, bgProductTable, bgData);

			// The base is initialised first, so each helper receives an owner whose id, table and
			// data are already set.
			this._bgDestructibleObject = new BgDestructibleObject(this);
			this._bgInformableObject = new BgInformableObject(this);
			this._bgUpgradableObject = new BgUpgradableObject(this);
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgHeroShip = compBgObject as CompBgHeroShip;
		}

		public override void ArrangeData(bool isMine)
		{
			// Does not call the base ArrangeData; it sets isMine itself and arranges all three
			// helpers in order.
			this.isMine = isMine;

			this._bgDestructibleObject.ArrangeData();
			this._bgInformableObject.ArrangeData();
			this._bgUpgradableObject.ArrangeData();
		}

		//reset Game play data
		public override void ResetGamePlayData()
		{
			this._bgDestructibleObject.ResetGamePlayData();
			this._bgInformableObject.ResetGamePlayData();
			this._bgUpgradableObject.ResetGamePlayData();
		}

		//serialize
		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> ret = base.Serialize();

			// Only the upgradable helper adds entries, so hp and other destructible state are not
			// written by this override.
			this._bgUpgradableObject.Serialize( ret);

			return ret;
		}

		//de-serialize
		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			base.Deserialize(bgObjectInfo);

			// Mirrors Serialize: the base keys are read first, then only the upgrade state.
			this._bgUpgradableObject.Deserialize( bgObjectInfo);
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgHeroShip>();
			if (null == ret)
				return bgGo.AddComponent<CompBgHeroShip>();
			return ret;
		}

		#endregion


		#region IDestructible implements

		#region IDestructible properties

		/// <summary>
		/// Each destructible property below reads or writes the destructible helper directly;
		/// maxHp, progressHP, isGroundType and attackablePosition are read-only.
		/// </summary>
		public int hp
		{
			get{return this._bgDestructibleObject.hp;}
			set{this._bgDestructibleObject.hp = value;}
		}

		public float hpBuffRate
		{
			get{return this._bgDestructibleObject.hpBuffRate;}
			set{this._bgDestructibleObject.hpBuffRate = value;}
		}

		public int maxHp
		{
			get{return this._bgDestructibleObject.maxHp;}
		}

		public bool isAlive
		{
			get{return this._bgDestructibleObject.isAlive;}
			set{this._bgDestructibleObject.isAlive = value;}
		}

		public bool isTargetable
		{
			get{return this._bgDestructibleObject.isTargetable;}
			set{this._bgDestructibleObject.isTargetable = value;}
		}

		public float progressHP
		{
			get{return this._bgDestructibleObject.progressHP;}
		}

		public bool isGroundType
		{
			get{return this._bgDestructibleObject.isGroundType;}
		}

		public Vector3 attackablePosition
		{
			get{return this._bgDestructibleObject.attackablePosition;}
		}
		
		/// <summary>
		/// The damage and destruction callbacks are stored on the helper, so assigning one replaces
		/// the delegate held there.
		/// </summary>
		public OnTargetDamaged onTargetDamaged
		{
			get{return this._bgDestructibleObject.onTargetDamaged;}
			set{this._bgDestructibleObject.onTargetDamaged = value;}
		}
		
		public System.Action<int, object>onTargetDamagedReflectSkill
		{
			get{return this._bgDestructibleObject.onTargetDamagedReflectSkill;}
			set{this._bgDestructibleObject.onTargetDamagedReflectSkill = value;}
		}
		
		public System.Action onTargetDestructed
		{
			get{return this._bgDestructibleObject.onTargetDestructed;}
			set{this._bgDestructibleObject.onTargetDestructed = value;}
		}

		#endregion


		#region IDestructible functions

		public bool Damage(int damage, Vector3 attackDirection, object attacker)
		{
			// The helper decides whether the hit counts. Only on true is the view given the damage
			// and direction; the attacker is never passed to the view.
			bool ret = this._bgDestructibleObject.Damage(damage, attackDirection, attacker);

			if(ret)
			{
				if(compBgObject != null)
				{
					ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
					if(compBgDestructible != null) compBgDestructible.Damage(damage, attackDirection);
				}
			}

			return ret;

		}

		public void Destruct()
		{
			// Destruction always reaches the view, with no check on the helper's result.
			this._bgDestructibleObject.Destruct();

			if(compBgObject != null)
			{
				ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
				if(compBgDestructible != null) compBgDestructible.Destruct();
			}
		}

		public void OnTargeted()
		{
			// The helper's OnTargeted maps to the view's OnSetTarget, a method with a different
			// name.
			this._bgDestructibleObject.OnTargeted();

			if(compBgObject != null)
			{
				ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
				if(compBgDestructible != null) compBgDestructible.OnSetTarget();
			}
		}

		#endregion

		#endregion


		#region IBgInformable implements
		
		public void Inform()
		{
			// Updates the data first, then the view when it implements ICompBgInformable.
			this._bgInformableObject.Inform();
			
			if(compBgObject != null)
			{
				ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;
				if(compBgInformable != null) compBgInformable.Inform();
			}
		}
		
		#endregion


		#region IBgUpgradable implements
			
			#region IBgUpgradable properties
			
		public bool isBeingUpgraded
		{
			get{return this._bgUpgradableObject.isBeingUpgraded;}
		}
		
		public long upgradeStartTime
		{
			get{return this._bgUpgradableObject.upgradeStartTime;}
			set{this._bgUpgradableObject.upgradeStartTime = value;}
		}
		
		public BgProductTable nextLevelBgProductTable
		{
			get{return this._bgUpgradableObject.nextLevelBgProductTable;}
			set{this._bgUpgradableObject.nextLevelBgProductTable = value;}
		}
		
		public string remainingUpgradeTimeString
		{
			get{return this._bgUpgradableObject.remainingUpgradeTimeString;}
		}
		
		public long remainingUpgradeTime
		{
			get{return this._bgUpgradableObject.remainingUpgradeTime;}
		}
		
		public float progressUpgrade
		{
			get{return this._bgUpgradableObject.progressUpgrade;}
		}
		
		/// <summary>
		/// Returns the helper instance itself rather than a copy of its values.
		/// </summary>
		public BgUpgradableObject cachedBgUpgradableObject
		{
			get{return this._bgUpgradableObject;}
		}
			
			#endregion
			
			
			#region IBgUpgradable functions
			
		public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
		{
			// Passes all three upgrade flags to the helper. The view is told to upgrade, with no
			// arguments, only when the helper returns true.
			bool ret = this._bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);
			
			if(ret)
			{
				if(compBgObject != null)
				{
					ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
					if(compBgUpgradable != null) compBgUpgradable.Upgrade();
				}
			}
			
			return ret;
		}
		
		
		public void CancelUpgrade()
		{
			this._bgUpgradableObject.CancelUpgrade();
			
			if(compBgObject != null)
			{
				ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
				if(compBgUpgradable != null) compBgUpgradable.CancelUpgrade();
			}
		}
		
		public void FinishUpgradeNow(bool isUpgradeOnly = true)
		{
			// isUpgradeOnly reaches only the helper, not the view.
			this._bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);
			
			if(compBgObject != null)
			{
				ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
				if(compBgUpgradable != null) compBgUpgradable.FinishUpgradeNow();
			}
			
			// Runs after both helper and view have finished. It writes the local player's data via
			// Main.instance, not this object's bgData, and runs even when there is no view.
			Main.instance.myPlayerDataManager.playerData.heroQuestData.isDispatchAvailable = true;
		}

			#endregion

		#endregion


		#region interfaces

		#region IRecordable implements

		/// <summary>
		/// Explicit interface members, visible only through an IRecordable reference; they return
		/// the inherited id and typeName.
		/// </summary>
		string IRecordable.id
		{
			get{return id;}
		}

		string IRecordable.typeName 
		{
			get{return typeName;}
		}

		#endregion

		#endregion


		#region other functions

		#region touch event functions
		
		public override void OnDoubleTouched()
		{
			// Forwards to the background menu's hero ship button handler instead of pushing a
			// window itself.
			RenriVo.GUI.NguiController.instance.bgMenuUi.OnClickHeroShipButton();
		}

		#endregion

		#endregion
	}
}
