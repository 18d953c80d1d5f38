/*
 * Summons a skill's troops in timed waves around a target point, either at one random spot or at
 * every child spot of the skill's root. Init builds all troop objects up front into
 * _summonedTroopList, one block of troopTotalCount entries per spot, and prepares hidden range
 * effects. UseSkill shows those effects and, outside replay mode, starts DeployTroop. DeployTroop
 * places one troop per spot per wave and arms a life-time timer whose callback,
 * OnTroopLifeTimeDone, destructs the survivors. CreateTroopGoWithEffect activates and records each
 * placement, and OnDestroy tears down the troops and their shot pools.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using Player.Hero;
using Player.Troop;
using Player.Replay;

namespace Player.Skill
{
    /// <summary>
    /// Component skill radial random summon
    /// </summary>
    public class CompSkillRadialRandomSummon : CompSkillObject
    {
        //--------------------------------------------------------------------------------
        // Inspector variables
        //--------------------------------------------------------------------------------
        public GameObject skillRangeEffectPrefab;
        /// <summary>
        /// Optional child spots of the skill's root. When the array has entries, every wave deploys
        /// one troop at each spot. When it is empty, a single random point around the use position
        /// is used instead.
        /// </summary>
        public GameObject[] summonSpot;

        //--------------------------------------------------------------------------------
        // Private variables
        //--------------------------------------------------------------------------------
        private Vector3 _deployPosition;            // Deploy position
        /// <summary>
        /// Wave counter that DeployTroop uses as the offset inside each spot's block of
        /// _summonedTroopList. It is reset to 0 in Init and at every UseSkill.
        /// </summary>
        private int _summonIndex;                   // Current pool index
        /// <summary>
        /// Lone range effect, created only when summonSpot is empty. With spots, each spot gets its
        /// own child effect and this field stays null.
        /// </summary>
        private GameObject _skillRangeEffectGo;     // Skill area display effect
        // Troop list
        private List<TroopObject> _summonedTroopList = new List<TroopObject>();

        /// <summary>
        /// Obtained with an as cast, so it is null when Init receives a table of another type.
        /// </summary>
        private SkillRadialRandomSummonTable _skillTable;

        //--------------------------------------------------------------------------------
        // Public methods
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="baseHeroObject">Base hero object</param>
        /// <param name="skillTable">Skill property table</param>
        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);

            _skillTable = skillTable as SkillRadialRandomSummonTable;
            
            // Initializes the current pool index
            _summonIndex = 0;

            // Display skill areas if exists
            if (skillRangeEffectPrefab != null)
            {
                // Each spot gets its own copy of the effect, scaled to range on all three axes and
                // parented to the spot at its local origin. The spot itself is then hidden until
                // UseSkill shows it.
                if (summonSpot.Length > 0)
                {
                    for (int i = 0; i < summonSpot.Length; i++)
                    {
                        var go = Instantiate(skillRangeEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;

                        go.transform.localScale = new Vector3(_skillTable.range, _skillTable.range, _skillTable.range);
                        go.transform.parent = summonSpot[i].transform;
                        go.transform.localPosition = Vector3.zero;
                        
                        summonSpot[i].SetActive(false);
                    }
                }
                else
                {
                    // Without spots the effect stays unparented at the origin; UseSkill moves it
                    // to the use position before showing it.
                    _skillRangeEffectGo = Instantiate(skillRangeEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;

                    _skillRangeEffectGo.transform.localScale = new Vector3(_skillTable.range, _skillTable.range, _skillTable.range);
                    _skillRangeEffectGo.SetActive(false);
                }
            }

            // Get all troops in the list
            var playerTroop = baseHeroObject.playerData.troopData;
            // In replay mode no death callback is handed to the summoned troops, so the battle
            // controller's OnDeathMyTroop is only wired in live play.
            var onDeath = (RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.REPLAY)
                ? new CallbackTroopObjectDelegate(RenriVo.Controller.Main.instance.currentBattleController.OnDeathMyTroop)
                : null;

            if (summonSpot.Length > 0)
            {
                // Builds one block per spot and appends the blocks in spot order, passing
                // troopTotalCount * i as the last argument. DeployTroop later reads spot s at
                // offset troopTotalCount * (s - 1) in this list.
                for (int i = 0; i < summonSpot.Length; i++)
                {
                    _summonedTroopList.AddRange(playerTroop.CreateSummonedTroopObjectList(baseHeroObject, _skillTable.summonableTroops, TroopRaceType.DARK, onDeath, _skillTable.troopTotalCount * i));
                }
            }
            else
            {
                // Without spots the list is replaced by a single block created with offset 0.
                _summonedTroopList = playerTroop.CreateSummonedTroopObjectList(baseHeroObject, _skillTable.summonableTroops, TroopRaceType.DARK, onDeath, 0);
            }
        }

        /// <summary>
        /// Rearranging the state
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();
        }

        /// <summary>
        /// Destroying
        /// </summary>
        /// <param name="forceDestruction">Force destruction</param>
        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);

            // Stop of the skill usage
            if (_skillRangeEffectGo != null)
            {
                // Forced destruction destroys the spot objects, with their child effects, or the
                // lone effect. Otherwise they are only hidden, so a later UseSkill can show them
                // again.
                if (forceDestruction)
                {
                    if (summonSpot.Length > 0)
                    {
                        for (int i = 0; i < summonSpot.Length; i++)
                        {
                            Destroy(summonSpot[i]);
                        }
                    }
                    else
                    {
                        Destroy(_skillRangeEffectGo);
                    }
                }
                else
                {
                    if (summonSpot.Length > 0)
                    {
                        for (int i = 0; i < summonSpot.Length; i++)
                        {
                            summonSpot[i].SetActive(false);
                        }
                    }
                    else
                    {
                        _skillRangeEffectGo.SetActive(false);
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------
        // Unity methods
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Wake
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Start
        /// </summary>
        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Update
        /// </summary>
        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Destroy
        /// </summary>
        protected void OnDestroy()
        {
            // Destroy all the summoned troops
            foreach (var summonedTroop in _summonedTroopList)
            {
                // Summoned troops still alive are destructed only when the hero had been deployed
                // and has died. In every other case only their pooled shots and game objects are
                // released below.
                if (baseHeroObject.isDeployed && !baseHeroObject.isAlive && summonedTroop.isAlive)
                {
                    summonedTroop.compTroopObject.Destruct();
                }
                // A troop type with a shot prefab path has a JPool pool under its shot name; it is
                // deleted here if the pool singleton still exists.
                if (!string.IsNullOrEmpty(summonedTroop.troopProductTable.shotPrefabFullPath) && JPool.instance != null)
                {
                    JPool.instance.DeletePool(summonedTroop.troopProductTable.shotName);
                }

                if (summonedTroop.troopGo != null)
                {
                    Destroy(summonedTroop.troopGo);
                }
            }
            
            _summonedTroopList.Clear();
            // Nulled after clearing, so a life-time timer that fires after destruction returns
            // early in OnTroopLifeTimeDone.
            _summonedTroopList = null;
        }

        /// <summary>
        /// Using skill
        /// </summary>
        /// <param name="pos">Use position</param>
        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);

            // Display the skill area effect
            if (summonSpot.Length > 0)
            {
                // The root takes the use position and the hero's rotation. This carries the spot
                // children along and is also the rotation DeployTroop applies to each spot's local
                // offset.
                transform.position = pos;
                transform.rotation = baseHeroObject.compHeroObject.transform.rotation;

                for (int i = 0; i < summonSpot.Length; i++)
                {
                    summonSpot[i].SetActive(true);
                }
            }
            else if (_skillRangeEffectGo != null)
            {
                _skillRangeEffectGo.transform.position = pos;
                _skillRangeEffectGo.SetActive(true);
            }

            // Start the sequential summon process
            _summonIndex = 0;

            // Deployment runs only outside replay mode; each placement made there is recorded
            // through ReplayManager as a DEPLOY command.
            if (RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                StartCoroutine(DeployTroop(pos));
            }
        }

        //--------------------------------------------------------------------------------
        // Private methods
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sequential deployment of the troops
        /// </summary>
        /// <param name="pos">Deploy position</param>
        private IEnumerator DeployTroop(Vector3 pos)
        {
            // The timer key is built from the use position's text form, so two casts at the same
            // position produce the same key.
            var uniqueKey = "uniqueKey" + pos;
            // Arms the summon life time once per cast, converting troopLifeTime from seconds to
            // milliseconds (2.5 becomes 2500). When it expires, OnTroopLifeTimeDone destructs
            // every summoned troop still alive.
            TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime,
                                                uniqueKey,
                                                OnTroopLifeTimeDone,
                                                null,
                                                (long)(_skillTable.troopLifeTime * 1000));

            var troopData = baseHeroObject.playerData.troopData;

            // While summon index is less than troop total count...
            while (_summonIndex < _skillTable.troopTotalCount)
            {
                // Battle is over.
                if (RenriVo.Controller.Main.instance.currentBattleController != null &&
                    RenriVo.Controller.Main.instance.currentBattleController.isEndBattle)
                {
                    // Ending the battle stops deployment at once, which also skips hiding the
                    // range effects at the end of this coroutine.
                    yield break;
                }

                // With no spots the inner loop still runs once, so each wave places exactly one
                // troop near pos.
                int spotCount = (summonSpot.Length == 0) ? 1 : summonSpot.Length;
                // Walks the spots from last to first. The counter moves on after every attempt, so
                // a troop that cannot be placed is skipped for this wave.
                while (spotCount > 0)
                {
                    var deployPos = pos;
                    if (summonSpot.Length > 0)
                    {
                        // The spot's local offset is turned by the root rotation, so the spot layout
                        // follows the hero's facing like the spot markers do.
                        deployPos += transform.rotation * summonSpot[spotCount - 1].transform.localPosition;
                    }

                    // Each axis gets an independent offset in [-range, range], so troops land
                    // anywhere in a square of side 2 * range around the point, not a circle; y is
                    // left unchanged.
                    deployPos.x += UnityEngine.Random.Range(-_skillTable.range, _skillTable.range);
                    deployPos.z += UnityEngine.Random.Range(-_skillTable.range, _skillTable.range);

                    // Clamping in the hades area
                    if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.HADES_MISSION &&
                        RenriVo.Controller.Main.instance.hadesMissionController != null)
                    {
                        // In Hades missions the point is clamped into the mission area before the
                        // walkable-position lookup.
                        deployPos.x = RenriVo.Controller.Main.instance.hadesMissionController.GetClampPosX(deployPos.x);
                        deployPos.z = RenriVo.Controller.Main.instance.hadesMissionController.GetClampPosZ(deployPos.z);
                    }

                    // Calculate walkable position
                    deployPos = RenriVo.Controller.Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);

                    // Picks this wave's entry inside the current spot's block. With
                    // troopTotalCount 4 and 3 spots, wave 1 at spot 3 reads entry 1 + 4 * 2 = 9.
                    var troopObject = _summonedTroopList[_summonIndex + _skillTable.troopTotalCount * (spotCount - 1)];
                    // An entry already flagged as deployed, such as one placed by an earlier cast,
                    // is rearranged with the player's ownership flag and OwnedType.ArmyShip before
                    // it is handed to the troop data again.
                    if (troopObject.isDeploy)
                    {
                        troopObject.ArrangeData(troopData.playerData.isMine, TroopObject.OwnedType.ArmyShip);
                    }
                    troopData.DeployExternalTroopObject(troopObject);

                    CreateTroopGoWithEffect(troopObject, deployPos);
                    --spotCount;
                }
                
                // The wave counter advances once after all spots are served, and the summonDelay
                // wait spaces out the waves.
                _summonIndex ++;
                
                // Waits for a short while
                yield return new WaitForSeconds(_skillTable.summonDelay);
            }

            // After the last wave the range effects stay visible for five more seconds before
            // being hidden.
            yield return new WaitForSeconds(5.0f);

            if (summonSpot.Length > 0)
            {
                for (int i = 0; i < summonSpot.Length; i++)
                {
                    summonSpot[i].SetActive(false);
                }
            }
            else if (_skillRangeEffectGo != null)
            {
                _skillRangeEffectGo.SetActive(false);
            }
        }

        /// <summary>
        /// Creates the troopGo and its effects, and deploys.
        /// </summary>
        /// <param name="troopObject">Troop object</param>
        /// <param name="pos">Deploy position</param>
        private bool CreateTroopGoWithEffect(TroopObject troopObject, Vector3 pos)
        {
            // Placement needs both the troop object and its component. The replay record is taken
            // first, with the final walkable position.
            if (troopObject != null && troopObject.compTroopObject != null)
            {
                // Record a replay
                RenriVo.Manager.ReplayManager.instance.Record(ReplayCommand.DEPLOY, troopObject.compTroopObject, null, pos);

                troopObject.compTroopObject.gameObject.SetActive(true);
                troopObject.transformTroop.position = pos;
                // This flag is what sends a reused entry through ArrangeData in DeployTroop on a
                // later cast.
                troopObject.isDeploy = true;

                // Initiation FSM
                troopObject.compTroopObject.fsm.PerformTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, true);

                // Play sound of deploying troop
                if (RenriVo.Base.Settings.instance.sound)
                    AudioController.Play(troopObject.troopProductTable.deploySoundId, RenriVo.Base.Settings.instance.soundVolume, 0f, 0f);

                // Deploy effects
                if (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.feverMode &&
                    RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK)
                {
                    // Play the effects
                    JEffect.instance.Play("Troop_Spawn_fever", pos, Quaternion.identity, Vector3.one);
                }
                else
                {
                    // Play the effects
                    JEffect.instance.Play("Troop_Spawn", pos, Quaternion.identity, Vector3.one);
                }
            }
            else
            {
                // Choose other troop
                if (RenriVo.Base.Settings.instance.sound) AudioController.Play("Warning");
                // On the failure path a warning sound plays if sound is on, then the
                // choose-other-troop system message shows for five seconds and false is returned.
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ChooseOtherTroop), 5.0f);
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Timer callback that only kills troops still alive. It returns at once when OnDestroy has
        /// already nulled the list.
        /// </summary>
        private void OnTroopLifeTimeDone(object arg)
        {
            if (_summonedTroopList == null)
            {
                return;
            }

            foreach (var summonedTroop in _summonedTroopList)
            {
                if (summonedTroop.isAlive)
                {
                    summonedTroop.compTroopObject.Destruct();
                }
            }
        }
    }
}
