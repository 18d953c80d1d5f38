/*
 * Summons troops around the hero at a fixed interval and shows a range marker that follows the
 * hero. Init creates maxSummonCount troop objects once, plus a hidden marker, and OnEnable starts
 * the timer. Update calls DeployTroop every summonInterval seconds, except in replay mode or after
 * the battle ends. Each round reuses inactive troops from the list and places at most summonCount
 * of them, so the list size caps how many summons are active at once. OnDestroy frees shot pools,
 * destroys the marker and tears down the summoned troops.
 */
namespace Player.Skill
{
    using RenriVo;
    using RenriVo.AssistantSystem.J;
    using RenriVo.Base;
    using RenriVo.Controller;
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Hero;
    using Player.Replay;
    using Player.Troop;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using RenriVo.Manager;

    public class CompSkillSummonTroopAura : CompSkillObject
    {
        public GameObject rangeEffectPrefab;
        public GameObject _rangeEffectGo;
        private SkillSummonTroopAuraTable _skillTable;
        private List<TroopObject> _summonedTroopList;
        /// <summary>
        /// Time.time of the last summon round or of enabling; Update compares the elapsed time with
        /// summonInterval.
        /// </summary>
        private float _timeStart;
        private int _summonIndex;

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this._skillTable = skillTable as SkillSummonTroopAuraTable;
            this._timeStart = 0f;
            TroopData TroopData = Main.instance.myPlayerDataManager.playerData.troopData;
            if (Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                // In replay mode the troops get no death callback to the battle controller.
                this._summonedTroopList = TroopData.CreateSummonedTroopObjectList(baseHeroObject.id, this._skillTable.troopId, this._skillTable.maxSummonCount, TroopRaceType.HUMAN, null, false);
            }
            else
            {
                this._summonedTroopList = TroopData.CreateSummonedTroopObjectList(baseHeroObject.id, this._skillTable.troopId, this._skillTable.maxSummonCount, TroopRaceType.HUMAN, new CallbackTroopObjectDelegate(Main.instance.currentBattleController.OnDeathMyTroop), false);
            }
            if (this.IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath))
            {
                GameObject gameObject = RenriVo.Manager.ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);
                if (gameObject != null)
                {
                    this._rangeEffectGo = Instantiate<GameObject>(gameObject, baseHeroObject.position, Quaternion.identity) as GameObject;
                    if (this._rangeEffectGo == null)
                    {
                        return;
                    }
                    if (baseHeroObject.compHeroObject == null)
                    {
                        return;
                    }
                    // A range of 5 gives a local scale of (5, 1, 5): X and Z follow the range, and
                    // Y stays 1.
                    Vector3 vector = new Vector3(this._skillTable.range, 1f, this._skillTable.range);
                    this._rangeEffectGo.transform.parent = base.transform;
                    this._rangeEffectGo.transform.localScale = vector;
                    this._rangeEffectGo.SetActive(false);
                }

            }
        }

        public override void Arrange()
        {
            base.Arrange();
        }

        private void OnEnable()
        {
            // Resetting here makes the first round wait a full summonInterval after the component
            // is enabled.
            this._timeStart = Time.time;
        }

        private void OnDestroy()
        {
            Destroy(this._rangeEffectGo);
            this._rangeEffectGo = null;
            // Shot pools are released per troop type, using the number of troops of that type, and
            // only when that type's first troop has a shot prefab path.
            Dictionary<TroopType, List<TroopObject>> troopObjectTypes = GetTroopObjectTypes();
            foreach (var pair in troopObjectTypes)
            {
                if (pair.Value.Count > 0)
                {
                    TroopObject to = pair.Value[0];
                    if ((to != null) && !string.IsNullOrEmpty(to.troopProductTable.shotPrefabFullPath) && (JPool.instance != null))
                    {
                        JPool.instance.DeletePool(to.troopProductTable.shotName, pair.Value.Count);
                    }
                }
            }                        
            foreach (TroopObject to in this._summonedTroopList)
            {
                // Live summons are destructed only when the hero was deployed and has died.
                if (this.baseHeroObject.isDeployed && !this.baseHeroObject.isAlive && to.isAlive && to.isDeploy)
                {
                    to.compTroopObject.Destruct();
                }
                // A troop's GameObject is destroyed only when its component implements
                // IDestructible and the object still exists.
                if ((to.compTroopObject is IDestructible) && (to.troopGo != null))
                {
                    Destroy(to.troopGo);
                }
            }            
            this._summonedTroopList.Clear();
            this._summonedTroopList = null;         
        }

        /// <summary>
        /// Groups the non-null summoned troops by troopType, keeping list order within each group;
        /// OnDestroy uses the group sizes as pool counts.
        /// </summary>
        protected Dictionary<TroopType, List<TroopObject>> GetTroopObjectTypes()
        {
            Dictionary<TroopType, List<TroopObject>> dictionary = new Dictionary<TroopType, List<TroopObject>>();
            for (int i = 0; i < this._summonedTroopList.Count; i++)
            {
                if (this._summonedTroopList[i] != null)
                {
                    if (dictionary.ContainsKey(this._summonedTroopList[i].troopType))
                    {
                        dictionary[this._summonedTroopList[i].troopType].Add(this._summonedTroopList[i]);
                    }
                    else
                    {
                        List<TroopObject> list = new List<TroopObject>();
                        list.Add(this._summonedTroopList[i]);
                        dictionary.Add(this._summonedTroopList[i].troopType, list);
                    }
                }
            }
            return dictionary;
        }

        protected override void Update()
        {
            base.Update();
            if ((Main.instance.currentBattleController != null) && Main.instance.currentBattleController.isEndBattle)
            {
                return;
            }
            if (Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                return;
            }
            // Example: with summonInterval 8 and the last round at 20.0 seconds, the difference
            // reaches 8 at 28.0 and a new round starts from the hero's current position.
            float num = Time.time - this._timeStart;
            if (num >= this._skillTable.summonInterval)
            {
                this.DeployTroop(this.baseHeroObject.compHeroObject.transform.position);
                this._timeStart = Time.time;
            }
        }

        private void LateUpdate()
        {
            if ((this._rangeEffectGo != null) && this.baseHeroObject.isDeployed)
            {
                this._rangeEffectGo.transform.position = this.baseHeroObject.compHeroObject.transform.position;
                if (!this._rangeEffectGo.activeSelf)
                {
                    this._rangeEffectGo.SetActive(true);
                }
            }
        }

        private void DeployTroop(Vector3 pos)
        {
            TroopData data = this.baseHeroObject.playerData.troopData;
            int summonedCount = 0;
            Vector3 spawnPos = Vector3.zero;
            foreach (TroopObject to in this._summonedTroopList)
            {
                int tryCount = 0;
                while (true)
                {
                    // Each try starts again from the hero position, so a clamp from a failed try
                    // is not carried over.
                    spawnPos = pos;
                    // The same offset goes to both x and z, so spawns fall on a diagonal through
                    // pos. For example, pos (10, 0, -10) with offset 2 gives (12, 0, -8), which is
                    // tile (12, 8).
                    float offset = UnityEngine.Random.Range(-this._skillTable.range, this._skillTable.range);
                    spawnPos.x += offset;
                    spawnPos.z += offset;
                    int tileX = Mathf.FloorToInt(spawnPos.x);
                    int tileZ = Mathf.FloorToInt(-spawnPos.z);
                    if (((tileX >= 0) && (tileX <= BgData.MAP_WIDTH)) && ((tileZ >= 0) && (tileZ <= BgData.MAP_HEIGHT)))
                    {
                        break;
                    }
                    // The clamped spawnPos is kept only when the try limit below ends the loop;
                    // otherwise the next try overwrites it.
                    if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION && Main.instance.hadesMissionController != null)
                    {
                        spawnPos.x = Main.instance.hadesMissionController.GetClampPosX(spawnPos.x);
                        spawnPos.z = Main.instance.hadesMissionController.GetClampPosZ(spawnPos.z);
                    }

                    tryCount++;
                    // After more than 0x186a0 (100,000) failed tries, the last point is used
                    // anyway, clamped if this is a Hades mission.
                    if (tryCount > 0x186a0)
                    {
                        break;
                    }
                }
                // A position is computed for every troop, but only troops whose GameObject is
                // inactive are summoned; active ones are still in play and are skipped.
                if (!to.compTroopObject.gameObject.activeSelf)
                {
                    // The check comes before each placement, so with a summonCount of 2 the round
                    // stops after two placements and the rest of the list waits for a later round.
                    if (summonedCount == this._skillTable.summonCount)
                    {
                        break;
                    }
                    if (Main.instance.gameMode != Main.GameModeType.REPLAY)
                    {
                        Main.instance.currentBattleController.trackMap.RegisterUnit(to.compTroopObject, to.compTroopObject.isAttacker);
                    }
                    if (to.isDeploy)
                    {
                        to.ArrangeData(data.playerData.isMine, TroopObject.OwnedType.ArmyShip);
                    }
                    data.DeployExternalTroopObject(to);
                    // Only successful creations count toward summonCount.
                    if (this.CreateTroopGoWithEffect(to, spawnPos))
                    {
                        summonedCount++;
                    }
                }
            }
            // Update also resets the timer after this call, so both point at the end of this
            // round.
            this._timeStart = Time.time;
        }

        private bool CreateTroopGoWithEffect(TroopObject troopObject, Vector3 deployPos)
        {
            bool flag = false;
            if ((troopObject != null) && (troopObject.compTroopObject != null))
            {
                flag = true;
                // Recorded as DEPLOY with only the position; no direction is set for these troops.
                ReplayManager.instance.Record(ReplayCommand.DEPLOY, troopObject.compTroopObject, null, deployPos);
                troopObject.compTroopObject.gameObject.SetActive(true);
                troopObject.compTroopObject.transform.position = deployPos;
                troopObject.isDeploy = true;
                troopObject.compTroopObject.fsm.PerformTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, true);
                if (Settings.instance.sound)
                {
                    // Plays the troop type's own deploy sound at the configured volume.
                    AudioController.Play(troopObject.troopProductTable.deploySoundId, Settings.instance.soundVolume, 0f, 0f);
                }
                if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode && Main.instance.gameMode == Main.GameModeType.ATTACK)
                {
                    JEffect.instance.Play("Troop_Spawn_fever", deployPos, Quaternion.identity, Vector3.one);
                }
                else
                {
                    JEffect.instance.Play("Troop_Spawn", deployPos, Quaternion.identity, Vector3.one);
                }
            }
            else
            {
                flag = false;
                if (Settings.instance.sound)
                {
                    AudioController.Play("Warning");
                }
                RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ChooseOtherTroop), 5f);
            }
            return flag;
        }
    }
}
