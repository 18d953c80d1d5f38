/*
 * Damages enemies around each targeted enemy hero on a fixed tick for the skill's lifetime.
 * Arrange picks the target heroes by game mode and side, then builds one effect holder per target
 * in the same index order, so targetHeroObjects and _instanceSkillEffect stay aligned. UseSkill
 * starts ProccedSkill. Each frame it moves effects onto live targets, drops lost targets from both
 * collections and calls ApplyDamage whenever the tick counter runs out. ApplyDamage gathers
 * objects from the battle track map and enemy background tiles, damages each one once and heals
 * the caster by a share of the damage.
 */
using Player.Common.Interface;
using Player.Hero;
using Player.Bg;
using RenriVo.AssistantSystem.J;
using Player.Component.Utilities;
using RenriVo.Controller;
using RenriVo.Base;
using Controller = RenriVo.Controller;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Player.Skill
{
	public class CompSkillDamageAroundHero : CompSkillObject
    {
        private PlayerData _myPlayerData;
        private float _startTime;
        /// <summary>
        /// Cast in Init. Init must receive a SkillDamageAroundHeroTable, because Arrange,
        /// ApplyDamage and ProccedSkill read this field without a null check.
        /// </summary>
        private SkillDamageAroundHeroTable _skillTable;

        public GameObject goEffect;
        /// <summary>
        /// One holder per entry of targetHeroObjects, at the same index. ProccedSkill removes
        /// entries from both together.
        /// </summary>
        public GameObject[] _instanceSkillEffect;

        /// <summary>
        /// Enemy heroes the skill centres on. Arrange fills it, and ProccedSkill shrinks it as
        /// targets die or leave the field.
        /// </summary>
        private List<BaseHeroObject> targetHeroObjects;
        private int deltaRange;

        public float lifeTime { get; private set; }

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            _skillTable = skillTable as SkillDamageAroundHeroTable;
            _myPlayerData = baseHeroObject.heroData.playerData;
        }

        public override void Arrange()
        {
            base.Arrange();

            // Area of a circle of radius range, truncated. Range 2 gives (int)(4 × 3.1415927) =
            // 12, so ApplyDamage scans 24 offsets around each target.
            deltaRange = (int)((_skillTable.range * _skillTable.range) * 3.1415927f);
            
            targetHeroObjects = new List<Player.Hero.BaseHeroObject>();
            // In the Hades mission the owner's side aims at enemy bosses and the other side at the
            // enemy's attacking heroes. In guild attack the owner's side aims at temple heroes
            // plus guardians. Replay takes every enemy hero object, and other modes take the
            // temple heroes.
            if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.HADES_MISSION)
            {
                if (baseHeroObject.isMine)
                {
                    foreach (BossHeroObject bossHeroObject in _myPlayerData.enemyPlayerData.heroData.bossHeroObjects)
                    {
                        targetHeroObjects.Add(bossHeroObject);
                    }
                }
                else
                {
                    foreach (HeroObject heroObject in _myPlayerData.enemyPlayerData.heroData.attackHeroList)
                    {
                        targetHeroObjects.Add(heroObject);
                    }
                }
            }
            else if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_ATTACK)
            {
                if (baseHeroObject.isMine == true)
                {
                    foreach (HeroObject heroObject in _myPlayerData.enemyPlayerData.heroData.GetHeroObjectListInTemple())
                    {
                        targetHeroObjects.Add(heroObject);
                    }
                    foreach (GuardianHeroObject guardianHeroObject in _myPlayerData.enemyPlayerData.heroData.guardianHeroObjects)
                    {
                        targetHeroObjects.Add(guardianHeroObject);
                    }
                }
                else
                {
                    foreach (HeroObject heroObject in _myPlayerData.enemyPlayerData.heroData.attackHeroList)
                    {
                        targetHeroObjects.Add(heroObject);
                    }
                }
            }
            else if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.REPLAY)
            {
                foreach (HeroObject heroObject in _myPlayerData.enemyPlayerData.heroData.heroObjects)
                {
                    targetHeroObjects.Add(heroObject);
                }
            }
            else
            {
                foreach (HeroObject heroObject in _myPlayerData.enemyPlayerData.heroData.GetHeroObjectListInTemple())
                {
                    targetHeroObjects.Add(heroObject);
                }
            }

            // With no targets no effects are built, and ProccedSkill's target loop then never
            // indexes the array.
            if (targetHeroObjects.Count > 0)
            {
                _instanceSkillEffect = new GameObject[targetHeroObjects.Count];
           
                for (int i = 0; i < targetHeroObjects.Count; i++)
                {
                    // Each target gets an empty holder named by its index, placed at this object's
                    // local origin, with a copy of goEffect under it. ProccedSkill later moves the
                    // holder, and the copy follows it.
                    GameObject instance = GameObject.Instantiate(goEffect) as GameObject;
                    _instanceSkillEffect[i] = new GameObject(i.ToString());
                    _instanceSkillEffect[i].transform.parent = transform;
                    _instanceSkillEffect[i].transform.localPosition = Vector3.zero;
                    _instanceSkillEffect[i].transform.localScale = Vector3.one;
                    
                    instance.transform.parent = _instanceSkillEffect[i].transform;
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localScale = Vector3.one;

                    // Only the first child's ParticleSystem is resized, to 4.5 × range, so range 2
                    // gives a start size of 9. A range of 0 or below keeps the prefab size.
                    if (_skillTable.range > 0)
                        instance.transform.GetChild(0).GetComponent<ParticleSystem>().startSize = 4.5f * _skillTable.range;
		        }
            }
        }

        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
        }

        /// <summary>
        /// Awake, Start and Update override without calling the base, so the base versions never
        /// run for this skill. All per-frame work happens in ProccedSkill.
        /// </summary>
        protected override void Awake()
        {
        }

        protected override void Start()
        {
        }

        public void OnDestroy()
        {
        }

        protected override void Update()
        {
        }

        /// <summary>
        /// Runs the base handling, then starts the coroutine that drives the effects and damage
        /// ticks until the lifetime ends.
        /// </summary>
        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);

            StartCoroutine(ProccedSkill());
        }

        /// <summary>
        /// Builds one de-duplicated list of IDestructible objects for this tick and damages each
        /// one. With range 0, only the live, deployed target heroes are hit, all at full damage.
        /// Otherwise the area around each target is scanned, and targets can take a scaled hit
        /// instead.
        /// </summary>
        void ApplyDamage()
        {
            // Replays deal no damage, but ProccedSkill still runs the visuals.
            if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.REPLAY)
            {
                return ;
            }

            // Both branches below depend on this check, so without a battle controller or track
            // map the tick does nothing, even with range 0.
            if(Controller.Main.instance.currentBattleController == null || Controller.Main.instance.currentBattleController.trackMap == null)
            {
                return;
            }

            // damageTarget takes the full damage. scaledTarget records heroes already hit with the
            // scaled amount.
            List<IDestructible> damageTarget = new List<IDestructible>();
            List<IDestructible> scaledTarget = new List<IDestructible>();

            if(_skillTable.range == 0)
            {
                foreach(Player.Hero.BaseHeroObject v in targetHeroObjects)
                {
                    if(v.isAlive == false || v.isDeployed == false)
                    {
                        continue;
                    }

                    damageTarget.Add(v.compHeroObject);
                }
            }
            else
            {
                foreach(Player.Hero.BaseHeroObject v in targetHeroObjects)
                {
                    if(v.isAlive == false || v.isDeployed == false)
                    {
                        continue;
                    }

                    // The track map is indexed at twice the world position with z negated. The
                    // casts truncate before the sign change, so (3.4, 0, 5.2) becomes (6, -10).
                    IntVector2 centerPos = new IntVector2((int)(v.compHeroObject.attackablePosition.x * 2), -(int)(v.compHeroObject.attackablePosition.z * 2));

                    // Walks deltaRange × 2 entries of the DeltaCache offset tables around the
                    // centre, so those tables must hold at least that many entries.
                    for (int i=0; i < deltaRange * 2; i++)
                    {
                        int x_pos = centerPos.x + DeltaCache.CacheX[i];
                        int y_pos = centerPos.y + DeltaCache.CacheY[i];

                        TrackingData trackingData = Controller.Main.instance.currentBattleController.trackMap.GetTrankingDataOnTile(x_pos, y_pos);

                        // An attacking caster collects defenders on the tile, and a defending
                        // caster collects attackers. Contains stops an object found under several
                        // offsets or targets from being listed twice.
                        if (baseHeroObject.compHeroObject.isAttacker)
                        {
                            for(int j = 0; j < trackingData.compDefenderObjectList.Count; j++)
                            {
                                if (damageTarget.Contains(trackingData.compDefenderObjectList[j]) == false)
                                {
                                    damageTarget.Add(trackingData.compDefenderObjectList[j]);
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < trackingData.compAttackerObjectList.Count; j++)
                            {
                                if (damageTarget.Contains(trackingData.compAttackerObjectList[j]) == false)
                                {
                                    damageTarget.Add(trackingData.compAttackerObjectList[j]);
                                }
                            }
                        }

                        // Background tiles are checked only on even offsets. They are read at the
                        // undoubled world position plus the offset, not at the track-map centre. A
                        // null list from GetTileList skips the tile.
                        if (i%2 == 0)
                        {
                            List<BgTileObject> tileBgObjectList = _myPlayerData.enemyPlayerData.bgData.GetTileList((int)v.compHeroObject.attackablePosition.x + DeltaCache.CacheX[i], -(int) v.compHeroObject.attackablePosition.z + DeltaCache.CacheY[i]);

                            if(tileBgObjectList != null)
                            {
                                for(int j = 0; j < tileBgObjectList.Count; j++)
                                {
                                    BgTileObject bgTileObject = tileBgObjectList[j];

                                    if (bgTileObject != null)
                                    {
                                        if(bgTileObject is Player.Common.Interface.IDestructible)
                                        {
                                            Player.Common.Interface.IDestructible shouldDamageObject = bgTileObject as Player.Common.Interface.IDestructible;

                                            if(damageTarget.Contains(shouldDamageObject) == false)
                                            {
                                                damageTarget.Add(shouldDamageObject);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // When targetHeroDamage differs from 1, the target hero is taken out of the
                    // list and hit at once with damage × targetHeroDamage, so damage 200 at 0.5
                    // deals 100. This only happens if the scans so far put the hero in
                    // damageTarget.
                    if(_skillTable.targetHeroDamage != 1f)
                    {
                        if(damageTarget.Remove(v.compHeroObject) == true)
                        {
                            scaledTarget.Add(v.compHeroObject);
                            v.compHeroObject.Damage((int)(_skillTable.damage * _skillTable.targetHeroDamage), Vector3.forward, null);
                        }
                    }
                }
            }

            

            // Centre heroes already hit with scaled damage stay out of the full damage pass.
            damageTarget.RemoveAll(t => scaledTarget.Contains(t));

            // Each remaining object takes the table damage truncated to int. Null entries are
            // skipped.
            for (int i = 0; i < damageTarget.Count; i++)
            {
                if(damageTarget[i] != null)
                {
                    damageTarget[i].Damage((int)_skillTable.damage, Vector3.forward, null);
                }
            }   

            // The heal counts only full-damage targets, not scaled ones. Damage 100, 3 targets and
            // a rate of 0.1 add 30 hp, capped at maxHp.
            if (_skillTable.bloodSuckRate > 0)
            {
                baseHeroObject.hp = Mathf.Min(baseHeroObject.maxHp, baseHeroObject.hp + (int)(_skillTable.damage * damageTarget.Count * _skillTable.bloodSuckRate));
            }
        }

        /// <summary>
        /// Coroutine that runs once per frame for lifeTime seconds. If the enemy has no deployed
        /// heroes, or all of them are dead, it hides the skill without dealing any damage.
        /// </summary>
        IEnumerator ProccedSkill()
        {
            if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount == 0 || _myPlayerData.enemyPlayerData.heroData.isAllDeployedHeroObjectsDead == true)
            {
                gameObject.SetActive(false);
                yield break;
            }

            lifeTime = _skillTable.lifeTime;

            // tick counts down alongside lifeTime, so the first damage lands a full tick after the
            // cast, not at cast time. With a tick of 0.5, hits fall near 0.5 s, 1 s and 1.5 s.
            float tick = _skillTable.tick;
            
            while (lifeTime > 0)
            {
                lifeTime -= Time.deltaTime;
                tick -= Time.deltaTime;

                // Walks backwards so that removing index i leaves the unvisited lower indices in
                // place, keeping the target list and the effect array aligned.
                for (int i = targetHeroObjects.Count -1; i >= 0; i--)
                {
                    if(targetHeroObjects[i].isAlive == false || targetHeroObjects[i].isDeployed == false)
                    {
                        _instanceSkillEffect[i].SetActive(false);

                        // In guild attack, a lost target on the owner's side keeps its slot with
                        // its effect hidden. Every other lost target is dropped from both
                        // collections.
                        if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_ATTACK)
                        {
                            if(targetHeroObjects[i].isMine == false)
                            {
                                targetHeroObjects.Remove(targetHeroObjects[i]);
                                _instanceSkillEffect = _instanceSkillEffect.Where((e, k) => k != i).ToArray();
                            }
                        }
                        else
                        {
                            targetHeroObjects.Remove(targetHeroObjects[i]);
                            _instanceSkillEffect = _instanceSkillEffect.Where((e, k) => k != i).ToArray();
                        }
                    }
                    else
                    {
                        // In the Hades mission, while the town hall still stands, reaching a live
                        // target hides its effect and ends the coroutine. This path leaves the
                        // object active and runs no further ticks.
                        if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.HADES_MISSION && Controller.Main.instance.hadesMissionController.isDestroyHadesTownhall == false)
                        {
                            _instanceSkillEffect[i].SetActive(false);
                            yield break;
                        }

                        _instanceSkillEffect[i].SetActive(true);
                        // A live target keeps its effect shown and moved to the target's current
                        // position each frame.
                        _instanceSkillEffect[i].transform.position = targetHeroObjects[i].position;
                    }
                }

                // Damage runs after the effects are moved. The counter restarts from the full
                // tick, so any overshoot past zero is discarded.
                if(tick <= 0)
                {
                    tick = _skillTable.tick;
                    ApplyDamage();
                }

                yield return null;
            }

            // Reached only when lifeTime runs out.
            gameObject.SetActive(false);
        }
    }
}
