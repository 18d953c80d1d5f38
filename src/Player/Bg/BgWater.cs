/*
 * Represents a water channel tile that combines three helpers, for information, upgrading and
 * attacking, all created in Init. ArrangeData and ResetGamePlayData drive each helper in turn
 * without calling the base versions. Serialize and Deserialize add only the upgrade helper's
 * fields to the base record. Actions run on a helper first and are then mirrored onto the view
 * component when it implements the matching component interface.
 */
using UnityEngine;
using System.Collections.Generic;

using Player.Common.Interface;
using Player.Bg.Interface;
using Player.Component.Interface;

using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;
using RenriVo.AssistantSystem.J;

namespace Player.Bg
{
	/// <summary>
	/// 수로。
	/// 	MVCT 적용. (V: MonoBehaviour Water, C: Script Water, M: This, T: nothing)
	/// </summary>
	public sealed class BgWater : BgTileObject,
		IBgUpgradable,
		IBgInformable,
		IBgMultiSelectable,
		IBgAttackable
	{
		public CompBgWater compBgWater;
		
		private BgAttackableObject _bgAttackableObject;
		private BgInformableObject _bgInformableObject;
		private BgUpgradableObject _bgUpgradableObject;

		public static BgObject CreateBgObject()
		{
			return new BgWater();
		}

		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			base.Init(id, bgProductTable, bgData);
			// The helpers are created after base.Init. The arrange, reset, inform, upgrade, attack
			// and record members use them, so Init must come first.
			_bgInformableObject = new BgInformableObject(this);
			_bgUpgradableObject = new BgUpgradableObject(this);
			_bgAttackableObject = new BgAttackableObject(this);
		}

		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgWater = this.compBgObject as CompBgWater;
		}

		public override void ArrangeData(bool isMine)
		{
			// isMine is set here directly rather than through base.ArrangeData. Each helper then
			// arranges its own data in the order informable, upgradable, attackable.
			this.isMine = isMine;
			_bgInformableObject.ArrangeData();
			_bgUpgradableObject.ArrangeData();
			_bgAttackableObject.ArrangeData();
		}
		
		public override void ResetGamePlayData()
		{
			// Only the three helpers are reset; the base reset is not called here.
			_bgInformableObject.ResetGamePlayData();
			_bgUpgradableObject.ResetGamePlayData();
			_bgAttackableObject.ResetGamePlayData();
		}

		#region IBgInformable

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
		
		public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
		{
			// The arguments pass straight to the helper. The view is told to upgrade only when the
			// helper reports success, and that same result is returned.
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
			// isUpgradeOnly reaches only the helper; the view's FinishUpgradeNow takes no
			// arguments.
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
		
		#region IBgAttackable
		
		public bool isAttackAllowed 
		{
			get{ return _bgAttackableObject.isAttackAllowed; }
			set{ _bgAttackableObject.isAttackAllowed = value; }
		}
		
		public bool Attack()
		{
			// An upgrade in progress blocks the attack and returns false. In every other case
			// Attack returns true, even when isAttackAllowed is false and nothing is done.
			if(this is IBgUpgradable)
			{
				if((this as IBgUpgradable).isBeingUpgraded)
					return false;
			}
			
			if(isAttackAllowed)
			{
				_bgAttackableObject.Attack();
			}
			
			// isAttackAllowed is read again after the helper's Attack, so the view plays the
			// attack only if the flag is still true at that point.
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

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgWater = bgGo.GetComponent<CompBgWater>();
			if(compBgWater == null)
				return bgGo.AddComponent<CompBgWater>();
			else
				return compBgWater;
		}

		#region IBgMultiSelectable

		public bool isActiveMultiSelect { get; set; }

		public bool didCheckConnecting { get; set; }

		public IntVector2 relativeCoodPosFromStandard { get; set; }
		
		/// <summary>
		/// Multi-select calls go to compBgWater, which is set only once CreateBgObjectGo has run.
		/// </summary>
		public void ArrangeByList(List<IntVector2> selectedTilePosList)
		{
			compBgWater.ArrangeByList(selectedTilePosList);
		}
		
		public void ArrangeByTileCoordinate(IntVector2 coordinate)
		{
			compBgWater.ArrangeByTileCoordinate(coordinate);
		}

		public void ArrangeToInitialTile()
		{
			compBgWater.ArrangeToInitialTile();
		}

		#endregion IBgMultiSelectable

		#region IRecordable

		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> ret = base.Serialize();

			// Only the upgrade helper adds fields, so informable and attackable state is not part
			// of the saved record.
			_bgUpgradableObject.Serialize(ret);

			return ret;
		}

		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			base.Deserialize(bgObjectInfo);

			_bgUpgradableObject.Deserialize(bgObjectInfo);
		}
		
		#endregion IRecordable

		public override void OnDoubleTouched()
		{
			BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
			bgInfoWindow.SetBgInfoWindow(this);
		}
	}
}
