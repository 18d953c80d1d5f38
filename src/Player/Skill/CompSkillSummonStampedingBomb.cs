/*
 * Summons a fixed set of bomb troops along a line through the hero, with each troop facing a
 * chosen point. Init creates summonCount troop objects up front, plus a hidden cast effect.
 * UseSkill shows the effect aimed at the target, resets the summon index and, outside replay mode,
 * starts the DeployTroop coroutine. That coroutine places one troop per summonDelay and records
 * each summon for replay. It stops when the list is used up, the battle ends or the hero dies.
 * Destroy and OnDestroy tear down live bombs and the effect.
 */
namespace Player.Skill
{
    using RenriVo;
    using RenriVo.AssistantSystem.J;
    using RenriVo.Base;
    using RenriVo.Controller;
    using RenriVo.GUI;
    using Player.Hero;
    using Player.Replay;
    using Player.Troop;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;
    using RenriVo.Manager;
    using Player.Bg;

    public class CompSkillSummonStampedingBomb : CompSkillObject
    {
        public GameObject skillEffectPrefab;
        private GameObject _skillEffectGo;
        private SkillSummonStampedingBombTable _skillTable;
        private List<TroopObject> _bombTroopList;
        /// <summary>
        /// Position in _bombTroopList of the next troop to place; it moves forward only when a
        /// placement succeeds.
        /// </summary>
        private int _summonIndex;

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this._skillTable = skillTable as SkillSummonStampedingBombTable;
            this._summonIndex = 0;
            if (this.skillEffectPrefab != null)
            {
                this._skillEffectGo = Instantiate<GameObject>(this.skillEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                this._skillEffectGo.transform.localScale = Vector3.one;
                this._skillEffectGo.SetActive(false);
            }
            TroopData troopData = Main.instance.myPlayerDataManager.playerData.troopData;
            // In replay mode the troops get no death callback to the battle controller.
            if (Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                this._bombTroopList = troopData.CreateSummonedTroopObjectList(baseHeroObject.id, this._skillTable.troopId, this._skillTable.summonCount, TroopRaceType.HUMAN, null, true);
            }
            else
            {
                this._bombTroopList = troopData.CreateSummonedTroopObjectList(baseHeroObject.id, this._skillTable.troopId, this._skillTable.summonCount, TroopRaceType.HUMAN, new CallbackTroopObjectDelegate(Main.instance.currentBattleController.OnDeathMyTroop), true);
            }
        }

        public override void Arrange()
        {
            base.Arrange();
        }

        /// <summary>
        /// Destructs only bombs that are alive and deployed. When forceDestruction is false the
        /// effect is only hidden, so a later UseSkill can show it again.
        /// </summary>
        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
            foreach (TroopObject to in this._bombTroopList)
            {
                if (to.isAlive && to.isDeploy && (to.compTroopObject != null))
                {
                    to.compTroopObject.Destruct();
                }
            }
            if (this._skillEffectGo != null)
            {
                if (forceDestruction)
                {
                    Destroy(this._skillEffectGo);
                }
                else
                {
                    this._skillEffectGo.SetActive(false);
                }
            }
        }

        protected void OnDestroy()
        {
            // Here Destroy is the engine's object destroy applied to each troop's GameObject, not
            // this class's Destroy(bool) override.
            foreach (TroopObject to in this._bombTroopList)
            {
                if ((to.troopGo != null))
                {
                    Destroy(to.troopGo);
                }
            }
            this._bombTroopList.Clear();
            this._bombTroopList = null;
            if ((this._skillEffectGo != null))
            {
                Destroy(this._skillEffectGo);
                this._skillEffectGo = null;
            }
        }

        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);
            if (this._skillEffectGo != null)
            {
                this._skillEffectGo.SetActive(true);
                this._skillEffectGo.transform.localPosition = this.baseHeroObject.transformHero.localPosition;
                this._skillEffectGo.transform.LookAt(pos);
            }
            // Restarting at zero means a second cast walks the same troop list from the start.
            this._summonIndex = 0;
            if (Main.instance.gameMode != Main.GameModeType.REPLAY)
            {
                base.StartCoroutine(this.DeployTroop(pos));
            }
        }

        private IEnumerator DeployTroop(Vector3 pos)
        {
            TroopData troopData = this.baseHeroObject.playerData.troopData;
            // Direction, origin and right axis are captured once at cast time, so later hero
            // movement does not shift where the remaining bombs land.
            Vector3 direction = pos - this.baseHeroObject.transformHero.position;
            Vector3 heroPosition = baseHeroObject.transformHero.position;
            Vector3 heroRight = baseHeroObject.transformHero.right;

            while (this._summonIndex < this._bombTroopList.Count)
            {
                if ((Main.instance.currentBattleController != null) && Main.instance.currentBattleController.isEndBattle)
                {
                    yield break;
                }
                if (!baseHeroObject.isAlive)
                {
                    // Calls this class's Destroy(bool) with false, which destructs live bombs and
                    // only hides the effect.
                    Destroy(false);
                    yield break;
                }
                Vector3 deployPos = Vector3.zero;
                while (true)
                {
                    // Picks a point on the hero's right axis, up to range on either side. With
                    // range 4 and a random value of -1.5, the point lies 1.5 units to the hero's
                    // left.
                    float random = UnityEngine.Random.Range(-_skillTable.range, _skillTable.range);
                    deployPos = heroPosition + (heroRight * random);

                    // Tile indices use x and negated z, so (12.7, 0, -5.2) maps to tile (12, 5).
                    // They are taken before the Hades clamp below, so the bounds test sees the
                    // unclamped point.
                    int PosX = Mathf.FloorToInt(deployPos.x);
                    int posY = Mathf.FloorToInt(-deployPos.z);

                    if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION && Main.instance.hadesMissionController != null)
                    {                        
                        deployPos.x = Main.instance.hadesMissionController.GetClampPosX(deployPos.x);
                        deployPos.z = Main.instance.hadesMissionController.GetClampPosZ(deployPos.z);
                    }

                    if ((PosX >= 0) && (PosX <= BgData.MAP_WIDTH) && (posY >= 0) && (posY <= BgData.MAP_HEIGHT))
                    {
                        break;
                    }                    

                }

                TroopObject troopObject = this._bombTroopList[this._summonIndex];
                // A troop already marked deployed from an earlier cast is rearranged as an
                // ArmyShip-owned troop of this player before it is deployed again.
                if (troopObject.isDeploy)
                {
                    troopObject.ArrangeData(troopData.playerData.isMine, TroopObject.OwnedType.ArmyShip);
                }
                troopData.DeployExternalTroopObject(troopObject);
                if (this.CreateTroopGoWithEffect(troopObject, deployPos, direction))
                {
                    // On failure the index stays put, so the same troop is tried again after the
                    // delay.
                    this._summonIndex++;
                }
                yield return new WaitForSeconds(this._skillTable.summonDelay);
            }
        }

        private bool CreateTroopGoWithEffect(TroopObject troopObject, Vector3 deployPos, Vector3 direction)
        {
            bool flag = false;
            if ((troopObject != null) && (troopObject.compTroopObject != null))
            {
                flag = true;
                Dictionary<string, object> dictionary = new Dictionary<string, object> {
                    { "position", deployPos },
                    { "direction", direction }
                };
                // Recorded before activation, with both position and direction in the data.
                ReplayManager.instance.Record(ReplayCommand.SUMMON, troopObject.compTroopObject, null, dictionary);
                troopObject.compTroopObject.gameObject.SetActive(true);
                troopObject.compTroopObject.moveHandler.targetDirection = direction;
                troopObject.transformTroop.position = deployPos;
                troopObject.isDeploy = true;
                // Forces the LOST_TARGET transition so the troop's state machine starts from that
                // state at its new position.
                troopObject.compTroopObject.fsm.PerformTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, true);
                // The fever spawn effect appears only in attack mode with fever mode on; every
                // other case uses the normal spawn effect.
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
                // Failure is reported with a warning sound, when sound is on, and a five-second
                // system message.
                flag = false;
                if (Settings.instance.sound)
                {
                    AudioController.Play("Warning");
                }
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ChooseOtherTroop), 5f);
            }
            return flag;
        }
    }
}
