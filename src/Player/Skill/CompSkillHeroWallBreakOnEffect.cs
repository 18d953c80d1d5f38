/*
 * Plays a timed, multi-spot area attack in which wall buildings take multiplied damage. Awake
 * creates every configured effect once and hides it. UseSkill stamps the start time and re-arms
 * the spots that fired in the last cast. Update measures time since that stamp and, for each spot,
 * shows its effects at actionTime, applies damage after actionTime plus damageDelay and plays its
 * sound after actionTime plus soundDelay. Once lifeTime passes, it hides everything. ApplyDamage
 * queries enemy buildings, troops and heroes within a radius taken from the spot's scale, and uses
 * the base class target set so each target is hit once per cast unless allowMultipleDamage is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Player.Bg;
using Player.Hero;
using Player.Troop;

namespace Player.Skill
{
    /// <summary>
    /// Must be built through the base Create, which calls Init and then Arrange, because Arrange
    /// reads lifeTime from the table that Init stored.
    /// </summary>
    public class CompSkillHeroWallBreakOnEffect : CompSkillObject
    {
        /// <summary>
        /// The owner's player data; ApplyDamage reaches the enemy's buildings, troops and heroes
        /// through its enemyPlayerData.
        /// </summary>
        private PlayerData _myPlayerData;
        /// <summary>
        /// Time.time at the last UseSkill; zero means the skill has not been used yet, and Update
        /// returns at once while it is zero.
        /// </summary>
        private float _startTime;
        /// <summary>
        /// Init must receive a SkillHeroWallBreakOnEffectTable; with any other table the as-cast
        /// yields null and Arrange throws when it reads lifeTime.
        /// </summary>
        private SkillHeroWallBreakOnEffectTable _skillTable;
        
        /// <summary>
        /// One visual effect for a spot: the prefab is set in the inspector, and the instance made
        /// from it in Awake is reused on every cast rather than spawned again.
        /// </summary>
        [Serializable]
        public class SpotEffect
        {
            //1.GameObject Resource
            public GameObject goEffect;

            //2.Instantiated GameObject
            [NonSerialized]
            public GameObject goInstantiated;
            /// <summary>
            /// When true the effect takes the spot's world rotation, otherwise the spot's rotation
            /// relative to its parent.
            /// </summary>
            public bool inheritRotation = true;
            /// <summary>
            /// Multiplier on the effect's local scale; values of 0.1 or less are ignored and leave
            /// the prefab scale unchanged.
            /// </summary>
            public float scale = 1f;
        }

        /// <summary>
        /// A timed point of the attack whose delays all count from the same UseSkill start; with
        /// actionTime 1, soundDelay 0.2 and damageDelay 0.5, the effects show once 1 s has passed,
        /// the sound plays after 1.2 s and damage lands after 1.5 s.
        /// </summary>
        [Serializable]
        public class Spot
        {
            public string name;
            /// <summary>
            /// Its world position is the centre of both the effects and the damage, and its local x
            /// scale sets the damage radius in ApplyDamage.
            /// </summary>
            public Transform trPosition;
            public List<SpotEffect> spotEffect;
            public string soundName;
            public float soundDelay;
            public float damageDelay;
            //Clear list of damage targeted objects
            public bool clearDamageTargetList;
            /// <summary>
            /// Per-cast progress flags that are not serialized; Update sets them so each step
            /// happens once per cast, and UseSkill resets them.
            /// </summary>
            [NonSerialized]
            public bool fired;
            [NonSerialized]
            public bool damageApplied;
            [NonSerialized]
            public bool soundPlayed;
            public float actionTime = 1f; //Effect playing start when the amount of time passed from UseSkill call reached this value
        }

        /// <summary>
        /// Spots are processed in list order each frame, so when several become due on the same
        /// frame the earlier ones deal damage first.
        /// </summary>
        public List<Spot> listSpot = new List<Spot>();
        
        /// <summary>
        /// Seconds after UseSkill at which Update hides all effects and deactivates the object.
        /// </summary>
        public float lifeTime { get; private set; }
        
        // Use this for initialization
        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);

            _skillTable = skillTable as SkillHeroWallBreakOnEffectTable;
            // Cached so ApplyDamage can reach the enemy's data without going back through the
            // hero.
            _myPlayerData = baseHeroObject.heroData.playerData;
        }

        public override void Arrange()
        {
            base.Arrange();
            // Create calls Arrange after Init, so _skillTable is already set when this line runs.
            lifeTime = _skillTable.lifeTime;
        }

        /// <summary>
        /// Uses only the serialized spot data, so it does not depend on Init having run.
        /// </summary>
        protected override void Awake()
        {
            foreach (var spot in listSpot)
            {
                foreach (var spotEffect in spot.spotEffect)
                {
                	Quaternion spotRotation = Quaternion.identity;
        			if (spotEffect.inheritRotation) {
				        spotRotation = spot.trPosition.rotation;
			        }
			        else {
				        spotRotation = spot.trPosition.localRotation;
			        }
			        
                    if (spotEffect.goEffect != null)
                    {
                        // Instances are created without a parent, so they do not follow this
                        // object, and OnDestroy has to remove them separately.
                        spotEffect.goInstantiated = Instantiate(spotEffect.goEffect, spot.trPosition.position, spotRotation) as GameObject;
                        // Kept hidden until the spot fires in Update.
                        spotEffect.goInstantiated.SetActive(false);
                        
                        //Change the size of the effect
                        if (spotEffect.scale > 0.1f)
                        {
                            // A fresh instance has the prefab's scale, so this is prefab scale
                            // times scale; for example, 1 × 1.5 gives 1.5.
                            spotEffect.goInstantiated.transform.localScale = spotEffect.goInstantiated.transform.localScale * spotEffect.scale;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Empty override; the base Start is empty as well.
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// Destroys every effect instance; the Unity bool check skips entries whose prefab was
        /// null, which leaves no instance.
        /// </summary>
        protected void OnDestroy()
        {
            foreach (var spot in listSpot)
            {
                foreach (var spotEffect in spot.spotEffect)
                {
                    if (spotEffect.goInstantiated)
                    {
                        GameObject.Destroy(spotEffect.goInstantiated);
                    }
                }
            }
        }

        /// <summary>
        /// Overrides the base Update without calling it, so the base's per-frame clearing of the
        /// target set does not happen here; the set empties only at UseSkill or at spots with
        /// clearDamageTargetList.
        /// </summary>
        protected override void Update()
        {
            if (_startTime == 0.0f)
            {
                return;
            }

            // Seconds since the last UseSkill; every spot compares its own times against this
            // value.
            float total = Time.time - _startTime;

            // After lifeTime the object deactivates itself, which stops further Update calls until
            // UseSkill activates it again.
            if (total > lifeTime)
            {
                foreach (var s in listSpot)
                {
                    foreach (var spotEffect in s.spotEffect)
                    {
                        if (spotEffect.goInstantiated)
                        {
                            spotEffect.goInstantiated.SetActive(false);
                        }
                        
                    }
                }
                gameObject.SetActive(false);
            }

            if (listSpot.Count > 0)
            {
                foreach (var s in listSpot)
                {
                    if (s.fired)
                    {
                        // Damage that comes due after the firing frame is applied here, on the
                        // first frame past actionTime plus damageDelay; damageApplied keeps it to
                        // once per cast.
                        if (!s.damageApplied && total > s.actionTime + s.damageDelay)
                        {
                            if(s.clearDamageTargetList){
                                ClearTargetList();
                            }
                            ApplyDamage(s);
                            s.damageApplied = true;
                        }

                        // While sound is off the flag stays false, so the sound can still play
                        // later in the same cast if sound is switched on.
                        if (!s.soundPlayed && total > s.actionTime + s.soundDelay &&
                                RenriVo.Base.Settings.instance.sound)
                        {
                            AudioController.Play(s.soundName);
                            s.soundPlayed = true;
                        }
                    }
                    else
                    {
                        if (s.actionTime > total)
                        {
                            //s.actionTime이 total보다 작을때까지 기다림
                            continue;
                        }
                        else
                        {
                            if (!s.fired)
                            {
                                // Reuses the instances from Awake and moves each one to the spot's
                                // current transform, so the effect appears where the spot is now.
                                foreach (var spotEffect in s.spotEffect)
                                {
                                	Quaternion spotRotation = Quaternion.identity;
        							if (spotEffect.inheritRotation) {
				        				spotRotation = s.trPosition.rotation;
			        				}
			        				else {
				        				spotRotation = s.trPosition.localRotation;
			        				}
			        
                                    if (spotEffect.goEffect != null)
                                    {
                                        //Change the size of the effect
                                        if (spotEffect.scale > 0.1f)
                                        {
                                            // Scale is set from the prefab's scale on each firing,
                                            // so repeated casts keep the same size.
                                            spotEffect.goInstantiated.transform.localScale = spotEffect.goEffect.transform.localScale * spotEffect.scale;
                                        }

                                        spotEffect.goInstantiated.transform.position = s.trPosition.position;
                                        spotEffect.goInstantiated.transform.rotation = spotRotation;
                                        spotEffect.goInstantiated.SetActive(true);
                                    }
                                }
                                
                                // Set after the effects are shown, so later frames take the fired
                                // branch.
                                s.fired = true;
                            }

                            // Damage and sound may land on the same frame the spot fires when
                            // their delays have already passed. Both damage paths clear the target
                            // list first, when clearDamageTargetList is set.
                            if (total > s.actionTime + s.damageDelay)
                            {
                                if(s.clearDamageTargetList){
                                    ClearTargetList();
                                }
                                ApplyDamage(s);
                                s.damageApplied = true;
                            }
                            // This check has no soundPlayed guard because the branch runs only on
                            // the frame the spot fires.
                            if (total > s.actionTime + s.soundDelay &&
                                RenriVo.Base.Settings.instance.sound)
                            {
                                AudioController.Play(s.soundName);
                                s.soundPlayed = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base UseSkill clears the target set, moves and activates the object, and may play
        /// the skill's start sound; the per-spot sounds come later from Update.
        /// </summary>
        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);

            foreach (var s in listSpot)
            {
                // Only a spot that has fired can have its damage or sound flag set, so resetting
                // the fired spots re-arms the whole list.
                if (s.fired)
                {
                    s.fired = false;
                    s.damageApplied = false;
                    s.soundPlayed = false;
                }
            }

            //Assume that physical location is already changed (Since we don't have to consider rotation)
            _startTime = Time.time;
        }

        /// <summary>
        /// Returns without damage in replay mode, but the caller still marks the spot as
        /// damageApplied, so a replay never deals that damage later.
        /// </summary>
        private void ApplyDamage(Spot s)
        {
            //if replay screen, damage is not applicaple
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            // The radius is the spot's x scale times this object's x scale; for example, 2 × 1.5
            // gives 3.
            float radius = s.trPosition.localScale.x * gameObject.transform.localScale.x;

            // Each query is skipped when the enemy has no objects of that kind.
            if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
            {
                List<BgObject> listBgObject = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(s.trPosition.position, radius, true);

                foreach (var bgObject in listBgObject)
                {
                    // With allowMultipleDamage off, a target already hit in this cast is skipped,
                    // so overlapping spots hit it only once unless a spot cleared the set first.
                    if (!allowMultipleDamage)
                    {
                        if (!AddTargetToDamageList(bgObject as Common.Interface.IDestructible))
                        {
                            continue;
                        }
                    }
                    // Walls take damage times factor, so damage 100 with factor 3 deals 300; every
                    // other building type takes the plain damage.
                    int damage = _skillTable.damage;
                    if(bgObject.bgType == BgType.WALL){
                        damage = _skillTable.damage * _skillTable.factor;
                    }
                    (bgObject as Common.Interface.IDestructible).Damage(damage, transform.forward, baseHeroObject);                
                }
            }

            if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0)
            {
                IEnumerable<TroopObject> iterTroopObj = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(s.trPosition.position, radius);

                foreach (var troopObj in iterTroopObj)
                {
                    if (!allowMultipleDamage)
                    {
                        if (!AddTargetToDamageList(troopObj.compTroopObject))
                        {
                            continue;
                        }
                    }
                    (troopObj.compTroopObject as Common.Interface.IDestructible).Damage(_skillTable.damage, transform.forward, baseHeroObject);
                }
            }

            // Enemy heroes, like troops, take the plain table damage with no wall factor.
            if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0)
            {
                List<BaseHeroObject> listBaseHeroObjects = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(s.trPosition.position, radius);

                foreach (var heroObj in listBaseHeroObjects)
                {
                    if (!allowMultipleDamage)
                    {
                        if (!AddTargetToDamageList(heroObj.compHeroObject))
                        {
                            continue;
                        }
                    }
                    (heroObj.compHeroObject as Common.Interface.IDestructible).Damage(_skillTable.damage, transform.forward, baseHeroObject);
                }
            }
        }
    }
}
