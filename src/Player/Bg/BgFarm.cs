/*
 * Resource building that yields only nectar; gold, star and aether read as zero and ignore writes.
 * The nectar getter adds the base's computed production to the stored amount and caps it at the
 * table capacity, except during an upgrade. HarvestCallback checks that there is nectar and free
 * storage, then Harvest moves nectar into the storages through player data, applies the owner's
 * bonus, stamps the harvest time and logs the action. The returned storage list drives the
 * component's harvest display. Serialization saves the stored amount and the harvest time next to
 * the upgrade data.
 */
namespace Player.Bg
{
    using System.Collections.Generic;
    using UnityEngine;

    using RenriVo.Base;
    using RenriVo.Controller;
    using RenriVo.GUI;
    using RenriVo.Manager;
    using RenriVo.GUI.BaseSystem;
    using RenriVo.GUI.Windows;
    using RenriVo.AssistantSystem.J;

    public sealed class BgFarm : BgResource
    {
        //Definition=============================================

        public BgFarm() { }

        int _nectar;
        public override int nectar
        {
            get
            {
                // While an upgrade runs, production is not added, so only the stored amount is
                // shown.
                if (isBeingUpgraded == true)
                {
                    return _nectar;
                }

                int produced = base.CalculateProduction();
                // For example, 300 stored plus 900 produced with a capacity of 1000 gives 1000.
                int nectar = Mathf.Min(_nectar + produced, nectarCapacity);
                return nectar;
            }
            // Writes only the stored base amount; the getter still adds production on top of it.
            set { _nectar = value; }
        }

        public override int gold
        {
            get { return 0; }
            set { }
        }

        public override int star
        {
            get { return 0; }
            set { }
        }

        public override int aether
        {
            get { return 0; }
            set { }
        }

        public override int nectarCapacity { get { return bgProductTable.capacity; } }

        public override int goldCapacity { get { return 0; } }
        public override int aetherCapacity { get { return 0; } }

        public static BgObject CreateBgObject()
        {
            return new BgFarm();
        }

        //Info===================================================

        public CompBgFarm compBgFarm;
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgFarm = compBgObject as CompBgFarm;
        }

        public void HarvestCallback()
        {
            // Nothing happens at zero nectar; when storage is full, only a message is shown.
            if (nectar != 0)
            {
                if (bgData.isNectarStorageFull == false)
                {
                    List<BgStorage> harvestList = Harvest();

                    if (compBgFarm != null)
                    {
                        compBgFarm.Harvest(harvestList);
                    }
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedNectarStorage), 5f);
                }
            }
        }

        public override List<BgStorage> Harvest()
        {
            if (isMine)
            {
                // The bonus is computed from the current nectar only for the player's own farm; a
                // farm that is not the player's gets none.
                resourcesBonus = bgData.playerData.vipData.GetHarvestBonus(nectar);
            }
            else
            {
                resourcesBonus = 0;
            }

            int nonhavestResource = 0;
            List<BgStorage> harvestList = null;
            bool needNonHarvestRatioBonus = false;
            // Free room is the total capacity minus the total nectar held. This branch runs only
            // when a bonus exists and nectar plus bonus exceed that room.
            if (resourcesBonus > 0 && (nectar + resourcesBonus) > (bgData.totalNectarCapacity - bgData.totalNectar))
            {
                //하베스트 보너스를 계산한 자원이 총 자원 용량을 넘어가는 경우, 넘어가는 자원에 대한 보상으로 "[미회수배율(A/Q)]" 스킬의 효과를 계산함.
                int noharvestBonusResource = (bgData.totalNectarCapacity - bgData.totalNectar);
                //미회수 비율 보정을 넘어간 자원의 비율만큼 비율 보정한 것으로 함.
                int nonHarvestRatioBonus = Mathf.FloorToInt(noharvestBonusResource * bgData.playerData.vipData.GetharvestRatio());
                // Worked case with 500 free room and a ratio of 0.2: nonHarvestRatioBonus is 100,
                // resourcesCnt is 500, resourcesBonus becomes 400, 500 is offered to storage, and
                // the farm's nectar drops by 100.
                resourcesCnt = noharvestBonusResource;
                resourcesBonus = noharvestBonusResource - nonHarvestRatioBonus;
                harvestList = bgData.StoreNectar(resourcesCnt, out nonhavestResource);
                nectar = nectar - nonHarvestRatioBonus;
                needNonHarvestRatioBonus = true;
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedNectarStorage), 5f);
            }
            // When the overflow branch ran, its results stand and this plain store is skipped.
            if (needNonHarvestRatioBonus == false)
            {
                // StoreNectar reports what did not fit in nonhavestResource; for example, 800
                // offered into 600 room leaves 200, so resourcesCnt is 600 and 200 stays in the
                // farm.
                harvestList = bgData.StoreNectar(nectar + resourcesBonus, out nonhavestResource);
                resourcesCnt = (nectar + resourcesBonus) - nonhavestResource;
                if (nonhavestResource > 0)
                {
                    nectar = nonhavestResource;
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedNectarStorage), 5f);
                }
                else
                {
                    nectar = 0;
                }
            }

            // Server time, not device time, marks this harvest.
            lastTimeHarvest = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            // Logged after the local counts change, so the request sees this object's updated
            // values.
            NetworkManager.instance.RequestActionLogBuildingHarvest(this, ActionLogType.BUILDING_HARVEST_NECTAR);

            return harvestList;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject comp = bgGo.GetComponent<CompBgFarm>();
            if (comp == null)
            {
                return bgGo.AddComponent<CompBgFarm>();
            }
            return comp;
        }

        //Serialize==============================================

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serialization = base.Serialize();

            // Upgrade state is written into the same dictionary.
            _bgUpgradableObject.Serialize(serialization);

            // Saves _nectar rather than the property, so produced but unharvested nectar is not
            // stored as a base amount.
            serialization.Add("NECTAR", _nectar);
            // The key passes through the replacement table, and Deserialize must look it up the
            // same way.
            serialization.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), lastTimeHarvest);

            return serialization;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);

            if (bgObjectInfo.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST")))
            {
                lastTimeHarvest = bgObjectInfo.GetLong(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"));
            }
            else
            {
                // A missing key means harvest time 0.
                lastTimeHarvest = 0;
            }
            // Read after the harvest time; the setter writes only the stored field.
            nectar = bgObjectInfo.GetInt("NECTAR");

            _bgUpgradableObject.Deserialize(bgObjectInfo);
        }

        public override void OnDoubleTouched()
        {
            // A double tap opens the info window for this farm.
            BgInfoWindow window = WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
            window.SetBgInfoWindow(this);
        }
    }
}
