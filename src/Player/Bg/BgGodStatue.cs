/*
 * Statue that grants gems on a fixed cycle, whose length is the product table's produce value in
 * minutes, turned into milliseconds. Harvest checks locally that a cycle has passed since
 * lastTimeHarvest and that the player's trophy count reaches the GOD_1 league's ranking points,
 * then asks the server. ResponseHarvest applies the reply: it takes the server's harvest time,
 * adds gems, plays effects and starts a timer keyed by the object's id, which shows the gem effect
 * again when it runs out. progressHarvest reads that same timer. Serialization adds only the
 * harvest time.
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
    using Player.Social;

    public sealed class BgGodStatue : BgDecoration
    {
        public CompBgGodStatue compBgGodStatue;

        /// <summary>
        /// Starts at the current server time, so a new statue is not ready until a full cycle
        /// passes.
        /// </summary>
        private long _lastTimeHarvest = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

        public BgGodStatue() { }

        public float progressHarvest
        {
            get
            {
                // A harvest time of zero shows no progress.
                if (lastTimeHarvest != 0)
                {
                    long remainingTime = TimerManager.instance.GetRemainingTime(id);
                    // For example, produce 60 gives 3,600,000 ms; with 900,000 ms left the result
                    // is 0.75.
                    long time = bgProductTable.produce * 60 * 1000;
                    return (float)(time - remainingTime) / (float)time;
                }

                return 0;
            }
        }

        public long lastTimeHarvest
        {
            get { return _lastTimeHarvest; }
            set { _lastTimeHarvest = value; }
        }

        public bool readyToHarvest
        {
            get
            {
                // Elapsed time since lastTimeHarvest is compared with the cycle length; an exactly
                // equal value counts as ready.
                if (JWWW.instance.serverTimestamp.GetDuration(lastTimeHarvest) >= bgProductTable.produce * 60 * 1000)
                {
                    return true;
                }

                return false;
            }
        }

        public bool enoughTrophy
        {
            get
            {
                // Compares the local player's trophies with the GOD_1 league's ranking points from
                // the social table.
                return (Main.instance.myPlayerDataManager.playerData.basicData.trophy >= SocialTable.instance.GetLeagueTable("GOD_1").rankingPoint);
            }
        }

        public bool isTimerExist
        {
            get
            {
                // Timers are keyed by this object's id, the same key ResponseHarvest uses when it
                // adds one.
                return TimerManager.instance.IsTimerExist(id);
            }
        }

        public static BgObject CreateBgObject()
        {
            return new BgGodStatue();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGodStatue = compBgObject as CompBgGodStatue;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject comp = bgGo.GetComponent<CompBgGodStatue>();
            if (comp == null)
            {
                return bgGo.AddComponent<CompBgGodStatue>();
            }
            return comp;
        }

        public override void OnDoubleTouched()
        {
            BgInfoWindow window = WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
            window.SetBgInfoWindow(this);
        }

        public void Harvest()
        {
            // The server can still reject with the same errors, which ResponseHarvest reports.
            if (readyToHarvest)
            {
                if (enoughTrophy)
                {
                    NetworkManager.instance.RequestHarvestLeagueStatue(this, ResponseHarvest);
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_InvalidLeague), 5f);
                }
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_CannotHarvestYet), 5f);
            }
        }

        public void ResponseHarvest(ServerErrorType errorType, Dictionary<string, object> data)
        {
            switch (errorType)
            {
                case ServerErrorType.Succeed:

                    // The server's LHT value replaces the local time, so the next cycle counts
                    // from the server's harvest moment.
                    lastTimeHarvest = data.GetLong("LHT");

                    int gem = data.GetInt("gem");
                    NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_GodGemSuccess), gem), 5f);

                    // Half a unit above hpPos; used for both the effect and the floating number.
                    var effectPos = compBgGodStatue.hpPos + new Vector3(0f, 0.5f, 0f);

                    JEffect.instance.Play("bg_obstacle_destroy_Gem", effectPos, Quaternion.identity, Vector3.one);
                    NguiController.instance.CreateUIGoldNectarGem(this, gem.ToString(), new Color(110f / 255f, 210f / 255f, 0 / 255f), effectPos);

                    // Gems are added locally from the amount in the reply.
                    Main.instance.myPlayerDataManager.playerData.basicData.AddGems(gem);

                    // Starts a new timer of one cycle length; when it runs out, CreateGemEffect
                    // shows that gems are ready again. The 60L and 1000L keep the multiplication
                    // in long.
                    TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, id, compBgGodStatue.CreateGemEffect, null,
                        bgProductTable.produce * 60L * 1000L);

                    // The ready effect is removed now that the gems are collected.
                    compBgGodStatue.DeleteGemEffect();
                    break;
                case ServerErrorType.InvalidLeague:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_InvalidLeague), 5f);
                    break;
                case ServerErrorType.InvalidGameObject:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_InvalidGameObject), 5f);
                    break;
                case ServerErrorType.CannotHarvestYet:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_CannotHarvestYet), 5f);
                    break;
                // Other error types are dropped without a message.
                default:
                    break;
            }
        }

        //Serialize==============================================
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serialization = base.Serialize();

            serialization.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), lastTimeHarvest);

            return serialization;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);

            // A missing key keeps the construction-time value, whereas the resource buildings set
            // 0.
            if (bgObjectInfo.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST")))
            {
                lastTimeHarvest = bgObjectInfo.GetLong(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"));
            }
        }
    }
}
