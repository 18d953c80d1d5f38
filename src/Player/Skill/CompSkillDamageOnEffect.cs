/*
 * Plays a set of effect spots placed under this object and damages enemies around each spot on a
 * timed schedule after the skill is used. Arrange gives each spot a damage value that fades from
 * the table's startDamage at the centre to endDamage at the farthest spot. Awake creates hidden
 * effect instances, and UseSkill records the start time and resets per-spot flags. Update fires
 * each spot at its actionTime, then applies its damage and plays its sound once each, after their
 * delays. ApplyDamage hits enemy background objects, troops and heroes near the spot.
 */
using Player.Common.Interface;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Controller = RenriVo.Controller;
using Base = RenriVo.Base;

namespace Player.Skill
{
    public class CompSkillDamageOnEffect : CompSkillObject
    {
        private PlayerData _myPlayerData;
        private float _startTime;

        private Dictionary<string, IDestructible> _destructibleObjects = new Dictionary<string, IDestructible>();

        /// <summary>
        /// Cast in Init. Arrange and ApplyDamage read it without a null check, so Init must receive
        /// a SkillDamageOnEffectTable.
        /// </summary>
        private SkillDamageOnEffectTable _skillTable;

        public GameObject goEffect;

        /// <summary>
        /// One effect prefab for a spot plus its single reused instance. A scale of 0.1 or less
        /// leaves the prefab scale unchanged.
        /// </summary>
        [Serializable]
        public class SpotEffect
        {
            public GameObject goEffect;
            [NonSerialized]
            public GameObject goInstantiated;
            public bool inheritRotation = true;
            public float scale = 1f;
        }

        /// <summary>
        /// Spot timing is measured from UseSkill. A spot fires at actionTime, deals damage after
        /// actionTime + damageDelay and plays its sound after actionTime + soundDelay. Arrange sets
        /// damage, and the three flags are runtime state that UseSkill clears.
        /// </summary>
        [Serializable]
        public class Spot
        {
            public string name;
            public Transform trPosition;

            public List<SpotEffect> spotEffect;

            public string soundName;
            public float soundDelay;
            [NonSerialized]
            public float damage;
            public float damageDelay;
            /// <summary>
            /// When set, the spot's hits are checked against an empty damage list rather than one
            /// still holding earlier spots' targets.
            /// </summary>
            public bool clearDamageTargetList;
            [NonSerialized]
            public bool fired = false;
            [NonSerialized]
            public bool damageApplied = false;
            [NonSerialized]
            public bool soundPlayed = false;
            public float actionTime = 1;
        }

        public List<Spot> listSpot = new List<Spot>();
        public float lifeTime { get; private set; }

        public override void Init(Player.Hero.BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            _skillTable = skillTable as SkillDamageOnEffectTable;
            _myPlayerData = baseHeroObject.heroData.playerData;
        }

        public override void Arrange()
        {
            base.Arrange();

            lifeTime = _skillTable.lifeTime;
            // Sorts a copy so listSpot keeps its order. The Spot objects are shared, so damage set
            // through the copy lands on the list's entries.
            List<Spot> copyOfListSpot = listSpot.ToList();
            copyOfListSpot.Sort((cmp1, cmp2) => {
                float distance1 = Vector3.Distance(cmp1.trPosition.localPosition, Vector3.zero);
                float distance2 = Vector3.Distance(cmp2.trPosition.localPosition, Vector3.zero);
                return distance1.CompareTo(distance2);
            });
            // The last sorted entry is the farthest spot, so listSpot must hold at least one
            // entry.
            float maxDeltaPos = Mathf.Max(0, Vector3.Distance(Vector3.zero, copyOfListSpot[copyOfListSpot.Count-1].trPosition.localPosition) );
            foreach (Spot spot in copyOfListSpot)
            {
                float maxDistance = Vector3.Distance(Vector3.zero, spot.trPosition.localPosition);
                float maxPercent = 0.0f;

                // If every spot sits at the local origin, maxDeltaPos is 0 and every spot gets
                // startDamage, avoiding a division by zero.
                if(maxDeltaPos != 0f)
                {
                    maxPercent = maxDistance / maxDeltaPos;
                }

                // Linear blend by distance share. With startDamage 100 and endDamage 40, a spot 3
                // units out of a farthest 6 gets 0.5 × 100 + 0.5 × 40 = 70.
                spot.damage = ((1 - maxPercent) * _skillTable.startDamage) + (maxPercent * _skillTable.endDamage);
            }
        }

        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
        }

        /// <summary>
        /// Creates one hidden copy per effect at the spot's position, using the spot's world
        /// rotation, or its local rotation when inheritRotation is off. The copies have no parent,
        /// which is why OnDestroy destroys them explicitly.
        /// </summary>
        protected override void Awake()
        {
            foreach (Spot spot in listSpot)
            {
                foreach (SpotEffect spotEffect in spot.spotEffect)
                {
                    Quaternion rotation = Quaternion.identity;
                    if (spotEffect.inheritRotation)
                        rotation = spot.trPosition.rotation;
                    else
                        rotation = spot.trPosition.localRotation;

                    if (spotEffect.goEffect != null)
                    {
                        spotEffect.goInstantiated = (GameObject)GameObject.Instantiate(spotEffect.goEffect, spot.trPosition.position, rotation);
                        spotEffect.goInstantiated.SetActive(false);

                        if(spotEffect.scale > 0.1f)
                        {
                            spotEffect.goInstantiated.transform.localScale *= spotEffect.scale;
                        }
                    }
                }
            }
        }

        protected override void Start()
        {
        }

        public void OnDestroy()
        {
            foreach (Spot spot in listSpot)
            {
                foreach (SpotEffect spotEffect in spot.spotEffect)
                {
                    if (spotEffect.goInstantiated)
                    {
                        GameObject.Destroy(spotEffect.goInstantiated);
                    }
                }
            }
        }

        protected override void Update()
        {
            // A zero start time means UseSkill has not run yet, so nothing is timed.
            if (_startTime == 0)
                return;

            float deltaTime = Time.time - _startTime;

            // After lifeTime the instances are hidden and the object is deactivated, but the spot
            // loop below still runs for the rest of this frame.
            if (deltaTime > lifeTime)
            {
                foreach (Spot spot in listSpot)
                {
                    foreach (SpotEffect spotEffect in spot.spotEffect)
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
                foreach (Spot spot in listSpot)
                {
                    // A fired spot waits out its delays. Damage and sound each happen once per
                    // use, guarded by their flags.
                    if (spot.fired)
                    {
                        if (!spot.damageApplied && deltaTime > spot.actionTime + spot.damageDelay)
                        {
                            if (spot.clearDamageTargetList)
                                ClearTargetList();

                            ApplyDamage(spot);
                            spot.damageApplied = true;
                        }

                        // soundPlayed is set only when the sound actually plays. With sound off or
                        // no sound name, this check repeats every frame without playing anything.
                        if (!spot.soundPlayed && deltaTime > spot.actionTime + spot.soundDelay)
                            if (Base.Settings.instance.sound && !String.IsNullOrEmpty(spot.soundName))
                            {
                                AudioController.Play(spot.soundName);
                                spot.soundPlayed = true;
                            }
                    }
                    else
                    {
                        // Unfired spots wait until deltaTime reaches actionTime. With actionTime 1
                        // and damageDelay 0.5, the spot fires on the first frame at or after 1 s
                        // and deals damage on the first frame past 1.5 s.
                        if (spot.actionTime > deltaTime)
                            continue;

                        if (!spot.fired)
                        {
                            // Firing moves each instance onto the spot's current transform and
                            // shows it. The spot is read at this moment, so a spot moved since
                            // Awake shows in its new place.
                            foreach (SpotEffect spotEffect in spot.spotEffect)
                            {
                                Quaternion rotation = Quaternion.identity;
                                if (spotEffect.inheritRotation)
                                    rotation = spot.trPosition.rotation;
                                else
                                    rotation = spot.trPosition.localRotation;

                                if (spotEffect.goEffect != null)
                                {
                                    // The scale is set from the prefab each firing, so it does not
                                    // compound across uses.
                                    if(spotEffect.scale > 0.1f)
                                    {
                                        spotEffect.goInstantiated.transform.localScale = spotEffect.goEffect.transform.localScale * spotEffect.scale;
                                    }

                                    spotEffect.goInstantiated.transform.position = spot.trPosition.position;
                                    spotEffect.goInstantiated.transform.rotation = rotation;
                                    spotEffect.goInstantiated.SetActive(true);
                                }
                            }

                            spot.fired = true;

                            // clearDamageTargetList is honoured here when damage lands in the same
                            // frame the spot fires, and on the delayed path above otherwise.
                            if (deltaTime > spot.actionTime + spot.damageDelay)
                            {
                                if (spot.clearDamageTargetList)
                                    ClearTargetList();

                                ApplyDamage(spot);
                                spot.damageApplied = true;
                            }

                            if (deltaTime > spot.actionTime + spot.soundDelay)
                                if (Base.Settings.instance.sound && !String.IsNullOrEmpty(spot.soundName))
                                {
                                    AudioController.Play(spot.soundName);
                                    spot.soundPlayed = true;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepares a new use by restarting the clock, showing goEffect and clearing per-spot
        /// state, so every spot fires, deals damage and plays its sound again.
        /// </summary>
        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);
            _destructibleObjects.Clear();

            _startTime = Time.time;

            if (goEffect != null)
                goEffect.SetActive(true);

            // Only fired spots need resetting, because damageApplied and soundPlayed are set only
            // after a spot fires.
            foreach (Spot spot in listSpot)
            {
                if (spot.fired)
                {
                    spot.fired = false;
                    spot.damageApplied = false;
                    spot.soundPlayed = false;
                }
            }
        }


        /// <summary>
        /// Damages enemy background objects, troops and heroes near the spot. Each takes the spot's
        /// damage truncated to int, so 70.8 deals 70, with this object's forward as the direction
        /// and the casting hero as the source. Replays skip all damage.
        /// </summary>
        void ApplyDamage(Spot s)
        {
            if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            // The value passed to the distance queries is the spot's x scale divided by this
            // object's x scale. A spot scaled 2 under an object scaled 1 gives 2.
            float rangeAdjustment = s.trPosition.localScale.x / gameObject.transform.localScale.x;

            if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
            {
                List<Player.Bg.BgObject> bgObjList =
                    _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(s.trPosition.position, rangeAdjustment, true);
                foreach (Player.Bg.BgObject v in bgObjList)
                {
                    // With allowMultipleDamage off, a target is hit only when
                    // AddTargetToDamageList accepts it. Each background object must also be an
                    // IDestructible.
                    if (!allowMultipleDamage && !AddTargetToDamageList(v as IDestructible))
                    {
                        continue;
                    }

                    (v as IDestructible).Damage((int)s.damage, transform.forward, baseHeroObject);
                }
            }

            // Each enemy group is queried only when its own count shows something deployed or
            // present.
            if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0)
            {
                IEnumerable<Player.Troop.TroopObject> troopObjectList =
                    _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(s.trPosition.position, rangeAdjustment);
                foreach (Player.Troop.TroopObject v in troopObjectList)
                {
                    if (!allowMultipleDamage && !AddTargetToDamageList(v.compTroopObject))
                        continue;

                    v.compTroopObject.Damage((int)s.damage, transform.forward, baseHeroObject);
                }
            }

            if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0)
            {
                List<Player.Hero.BaseHeroObject> baseHeroObjectList =
                    _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(s.trPosition.position, rangeAdjustment);
                foreach (Player.Hero.BaseHeroObject v in baseHeroObjectList)
                {
                    if (!allowMultipleDamage && !AddTargetToDamageList(v.compHeroObject))
                        continue;

                    v.compHeroObject.Damage((int)s.damage, transform.forward, baseHeroObject);
                }
            }

            
        }
    }
}
