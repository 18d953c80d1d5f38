/*
 * Models a building that accrues aether over time and moves it into aether storages when
 * harvested. The aether getter adds the production accrued since lastTimeHarvest to the stored
 * amount and caps the sum at capacity; while an upgrade runs, it shows only the stored amount.
 * HarvestCallback checks that a storage exists and has room, then calls Harvest and hands the
 * filled storages to the view component. Harvest stores what fits, keeps the overflow as the
 * stored amount and resets lastTimeHarvest, so accrual starts again. Serialize and Deserialize
 * persist the raw stored amount together with the harvest time.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.GUI;

using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;



using RenriVo.Manager;

using RenriVo.Controller;

using RenriVo.Base;


using RenriVo.AssistantSystem.J;

using Player.Bg.Interface;

namespace Player.Bg
{
	public sealed class BgAetherSpring : BgResource
	{	
		/// <summary>
		/// Aether left over from earlier harvests; accrued production is added when the value is
		/// read, not kept here.
		/// </summary>
		private int _aether = 0;
		
		public CompBgAetherSpring compBgAether = null;
		
		/// <summary>
		/// This building holds only aether, so nectar, gold and star all read as 0 and any write to
		/// them is dropped.
		/// </summary>
		public override int nectar
		{
			get
			{
				return 0;
			}
			
			set
			{
				return;
			}
		}
		
		public override int gold
		{
			get
			{
				return 0;
			}
			
			set
			{
				return;
			}
		}
		
		public override int star
		{
			get
			{
                return 0;
			}
			
			set
			{
				return;
			}
		}
        
        /// <summary>
        /// Reads as the stored amount plus accrued production, capped at aetherCapacity; e.g. 100
        /// stored, 250 accrued and capacity 300 give 300. The setter writes only the stored part
        /// and leaves lastTimeHarvest alone.
        /// </summary>
        public override int aether
        {
            get
            {
                // While an upgrade runs, accrual is not counted, so only the stored amount is
                // visible.
                if (isBeingUpgraded) return _aether;

                return Mathf.Min(_aether + CalculateProduction(), aetherCapacity);
            }
            
            set
            {
                _aether = value;
            }
        }
		
		public override int nectarCapacity
		{
			get
			{
				return 0;
			}
		}
		
		public override int goldCapacity
		{
			get
			{
				return 0;
			}
		}
		
		public override int aetherCapacity
		{
			get
			{
				return bgProductTable.capacity;
			}
		}
		
		/// <summary>
		/// Turns the hourly rate into an amount for the time since the last harvest. Multiplying
		/// before dividing keeps fractional hours, and the int cast truncates whatever is left.
		/// With produceHour 600 and an elapsed time of half the hour constant, the result is 300.
		/// </summary>
		public override int CalculateProduction()
		{
			// Replays measure against a fixed moment instead of the live server clock, so a
			// replayed base shows the amount for that moment.
			if(Main.instance.gameMode == Main.GameModeType.REPLAY)
			{
				if(specificTimeForProductCalculation > lastTimeHarvest)
				{
					long elapsedTime = specificTimeForProductCalculation - lastTimeHarvest;
					
					return (int)(bgProductTable.produceHour * elapsedTime / JWWW.TIME_VALUE_MILLISECOND_HOUR);
				}
				else
				{
					// A moment at or before the last harvest yields 0 rather than a negative
					// amount.
					return 0;
				}
			}
			else
			{
				int product = (int)(bgProductTable.produceHour * JWWW.instance.serverTimestamp.GetDuration(lastTimeHarvest) / JWWW.TIME_VALUE_MILLISECOND_HOUR);

				return product;
			}
		}
		
		public static BgObject CreateBgObject()
		{
			return new BgAetherSpring();
		}
		
		public override void CreateBgObjectGo()
		{
            base.CreateBgObjectGo();
            
			compBgAether = compBgObject as CompBgAetherSpring;
		}
		
		/// <summary>
		/// Does nothing unless there is aether to collect. Each of the two checks shows a
		/// five-second system message and changes nothing: one when no aether storage exists, the
		/// other when the storages are full.
		/// </summary>
		public void HarvestCallback()
		{
            if (aether != 0)
            {
                List<BgObject> aetherStorages = bgData.GetBgObjectsByBgType(BgType.AETHERSTORAGE);
                
                if (aetherStorages == null || aetherStorages.Count == 0)
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NoAetherStorage), 5f);
                    
                    return;
                }
                
                if (bgData.isAetherStorageFull)
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedAetherStorage), 5f);
                    
                    return;
                }

                // The view receives the storages that Harvest filled; without a view component
                // only the data changes.
                List<BgStorage> bgStorages = Harvest();
            
                if (compBgAether != null) compBgAether.Harvest(bgStorages);
            }
		}
        
        /// <summary>
        /// Moves the current aether, accrued part included, into storages through
        /// bgData.StoreAether, which returns what did not fit as residual. Example: aether 300 with
        /// room for 250 gives residual 50 and resourcesCnt 300 - 50 = 250. The stored amount
        /// becomes 50 and the storage-full message appears.
        /// </summary>
        public override List<BgStorage> Harvest()
        {
            resourcesBonus = 0;

            int residual = 0;
            
            List<BgStorage> bgStorages = null;
            
            bool needVipBonus = false;

            if (resourcesBonus > 0)
            {
                if (aether + resourcesBonus > bgData.totalAetherCapacity - bgData.totalAether)
                {
                    int maxAether = (bgData.totalAetherCapacity - bgData.totalAether);
                    int maxAetherWithBonus = Mathf.FloorToInt(maxAether * bgData.playerData.vipData.GetharvestRatio());

                    resourcesCnt = maxAether;

                    resourcesBonus = (maxAether - maxAetherWithBonus);
                
                    bgStorages = bgData.StoreAether(resourcesCnt, out residual);

                    aether -= maxAetherWithBonus;

                    needVipBonus = true;

                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedAetherStorage), 5f);
                }
            }

            if (!needVipBonus)
            {
                bgStorages = bgData.StoreAether(aether + resourcesBonus, out residual);
   
                resourcesCnt = aether + resourcesBonus - residual;

                if (residual > 0)
                {
                    aether = residual;

                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedAetherStorage), 5f);
                }
                else
                {
                    aether = 0;
                }
            }

			// This reset must come after the amount has been read and stored. From here accrual
			// restarts at zero, so the getter then shows just the residual that was kept.
			lastTimeHarvest = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			
			// Logged after resourcesCnt and lastTimeHarvest are updated, so the log sees the final
			// values.
			NetworkManager.instance.RequestActionLogBuildingHarvest(this, ActionLogType.BUILDING_HARVEST_AETHER);
			
			return bgStorages;
		}
		
		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			return bgGo.AddComponent<CompBgAetherSpring>();
		}
		
		/// <summary>
		/// Writes the raw stored amount, not the accrued total, along with the harvest time; the
		/// getter needs both to rebuild its value after loading.
		/// </summary>
		public override Dictionary<string, object> Serialize()
        {
            var serializedBgObject = base.Serialize();

			_bgUpgradableObject.Serialize(serializedBgObject);

            serializedBgObject.Add("AETHER", _aether);
			serializedBgObject.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), lastTimeHarvest);
            
            return serializedBgObject;		
		}
		
		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			base.Deserialize(bgObjectInfo);

			// Data without a harvest time gets 0, so the elapsed time runs from timestamp 0 and
			// the readable amount caps at capacity.
			if (bgObjectInfo.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST")))
			{
                lastTimeHarvest = bgObjectInfo.GetLong(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"));
			}
			else
			{
			    lastTimeHarvest = 0L;
			}

            // Goes through the setter, so this restores only the stored part.
            aether = bgObjectInfo.GetInt("AETHER");

			_bgUpgradableObject.Deserialize(bgObjectInfo);
		}
        
        public override void OnDoubleTouched()
        {
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
            
            bgInfoWindow.SetBgInfoWindow(this);
        }
	}
}
