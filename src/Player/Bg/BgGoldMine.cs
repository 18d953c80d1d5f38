/*
 * Resource building that yields only gold; nectar, star and aether read as zero and ignore writes.
 * The gold getter adds the base's computed production to the stored amount and caps it at the
 * table capacity, except during an upgrade. HarvestCallback requires gold and a gold storage that
 * is not full, then Harvest stores gold through player data, applies the owner's bonus, stamps the
 * server time and logs the action. The storage list it returns is passed to the component for
 * display. Serialization keeps the stored amount, the harvest time and the upgrade data.
 */
namespace Player.Bg
{
    using System.Collections.Generic;
    using UnityEngine;

    using RenriVo.AssistantSystem.J;
    using RenriVo.Base;
    using RenriVo.Controller;
    using RenriVo.GUI.BaseSystem;
    using RenriVo.GUI.Windows;
    using RenriVo.GUI;
    using RenriVo.Manager;
    using RenriVo;

    public sealed class BgGoldMine : BgResource
    {
        //Definition=============================================

        public BgGoldMine() { }

        public override int nectar
        {
            get { return 0; }
            set { }
        }

        int _gold;
        public override int gold
        {
            get
            {
                // Production is not added while upgrading; only the stored value is returned.
                if (isBeingUpgraded == true)
                {
                    return _gold;
                }

                int produced = base.CalculateProduction();
                // For example, 1200 stored plus 500 produced with a capacity of 1500 gives 1500.
                int gold = Mathf.Min(_gold + produced, goldCapacity);
                return gold;
            }
            // Sets only the stored base amount; production is still added by the getter.
            set { _gold = value; }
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

        public override int nectarCapacity { get { return 0; } }

        public override int goldCapacity { get { return bgProductTable.capacity; } }

        public override int aetherCapacity { get { return 0; } }

        public static BgObject CreateBgObject()
        {
            return new BgGoldMine();
        }

        //Info===================================================

        public CompBgGoldMine compBgGoldMine;
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGoldMine = compBgObject as CompBgGoldMine;
        }

        public void HarvestCallback()
        {
            // Zero gold does nothing; a full gold storage only shows a message.
            if (gold != 0)
            {
                if (bgData.isGoldStorageFull == false)
                {
                    List<BgStorage> harvestList = Harvest();

                    if (compBgGoldMine != null)
                    {
                        compBgGoldMine.Harvest(harvestList);
                    }
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FullGoldStorage), 5f);
                }
            }
        }

        public override List<BgStorage> Harvest()
        {
            if (isMine)
            {
                // Only the local player's own mine gets the harvest bonus, computed from the
                // current gold.
                resourcesBonus = bgData.playerData.vipData.GetHarvestBonus(gold);
            }
            else
            {
                resourcesBonus = 0;
            }
            int nonhavestResource = 0;
            List<BgStorage> harvestList = null;
            bool needNonHarvestRatioBonus = false;
            // Room is the total gold capacity minus the gold already held; this branch needs a
            // positive bonus and gold plus bonus above that room.
            if (resourcesBonus > 0 && (gold + resourcesBonus) > (bgData.totalGoldCapacity - bgData.totalGold))
            {
                //하베스트 보너스를 계산한 자원이 총 자원 용량을 넘어가는 경우, 넘어가는 자원에 대한 보상으로 "[미회수배율(A/Q)]" 스킬의 효과를 계산함.
                int noharvestBonusResource = (bgData.totalGoldCapacity - bgData.totalGold);
                //미회수 비율 보정을 넘어간 자원의 비율만큼 비율 보정한 것으로 함.
                int nonHarvestRatioBonus = Mathf.FloorToInt(noharvestBonusResource * bgData.playerData.vipData.GetharvestRatio());
                // Worked case with 1000 room and a ratio of 0.1: nonHarvestRatioBonus is 100,
                // resourcesCnt is 1000, resourcesBonus becomes 900, 1000 is offered to storage,
                // and the mine's gold is lowered by 100.
                resourcesCnt = noharvestBonusResource;
                resourcesBonus = noharvestBonusResource - nonHarvestRatioBonus;
                harvestList = bgData.StoreGold(resourcesCnt, out nonhavestResource);
                gold = gold - nonHarvestRatioBonus;
                needNonHarvestRatioBonus = true;
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedGoldStorage), 5f);
            }
            // Skipped when the overflow branch already stored gold.
            if (needNonHarvestRatioBonus == false)
            {
                // StoreGold returns what did not fit; for example, 700 offered into 400 room
                // leaves 300, giving resourcesCnt 400 and 300 kept in the mine.
                harvestList = bgData.StoreGold(gold + resourcesBonus, out nonhavestResource);
                resourcesCnt = (gold + resourcesBonus) - nonhavestResource;
                if (nonhavestResource > 0)
                {
                    gold = nonhavestResource;
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedGoldStorage), 5f);
                }
                else
                {
                    gold = 0;
                }
            }

            // Uses server time for the new harvest stamp.
            lastTimeHarvest = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            // Logged after the counts change, so the request carries the updated values.
            NetworkManager.instance.RequestActionLogBuildingHarvest(this, ActionLogType.BUILDING_HARVEST_GOLD);

            return harvestList;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject comp = bgGo.GetComponent<CompBgGoldMine>();
            if (comp == null)
            {
                return bgGo.AddComponent<CompBgGoldMine>();
            }
            return comp;
        }

        //Serialize==============================================

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serialization = base.Serialize();

            // Upgrade fields go into the same dictionary.
            _bgUpgradableObject.Serialize(serialization);

            // The raw _gold is saved, so unharvested production is not written as stored gold.
            serialization.Add("GOLD", _gold);
            // The replaced key must match the one Deserialize looks up.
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
                // A missing key resets the harvest time to 0.
                lastTimeHarvest = 0;
            }
            // Restored through the setter, which touches only the stored field.
            gold = bgObjectInfo.GetInt("GOLD");

            _bgUpgradableObject.Deserialize(bgObjectInfo);
        }

        public override void OnDoubleTouched()
        {
            // A double tap opens the info window for this mine.
            BgInfoWindow window = WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
            window.SetBgInfoWindow(this);
        }
    }
}
