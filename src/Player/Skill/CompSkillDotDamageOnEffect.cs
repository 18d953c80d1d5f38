/*
 * Deals repeated damage around a set of effect spots, once per interval, for the skill's lifetime.
 * Arrange reads lifeTime and interval from the table, and Awake creates a hidden effect instance
 * per spot effect. UseSkill restarts the clock, hides and repositions the instances through Reset
 * and runs a first tick at once. Update accumulates frame time and calls IntervalDamage each time
 * it reaches the interval, until lifeTime passes and the object is switched off. Each tick shows
 * effects for spots past their actionTime, plays each spot's sound once and damages enemies near
 * the spot with the table's flat damage.
 */
using Player.Common.Interface;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Controller = RenriVo.Controller;
using Base = RenriVo.Base;

namespace Player.Skill
{
    public class CompSkillDotDamageOnEffect : CompSkillObject
    {
        public string soundName;
        
        private PlayerData _myPlayerData;
        private float _startTime;
        /// <summary>
        /// _intervalTime is the tick length from the table. _intervalDeltaTime is the time gathered
        /// since the last tick.
        /// </summary>
        private float _intervalTime;
        private float _intervalDeltaTime;

        private SkillDotDamageOnEffectTable _skillTable;

        public GameObject goEffect;

        [Serializable]
        public class SpotEffect
        {
            public GameObject goEffect;
            [NonSerialized]
            public GameObject goInstantiated;
            public bool inheritRotation = false;
            public float scale = 1f;
        }

        /// <summary>
        /// Spot timing is measured from UseSkill. The damage dealt comes from the table, not from
        /// the spot, and only soundPlayed is reset between uses.
        /// </summary>
        [Serializable]
        public class Spot
        {
            public string name;
            public Transform trPosition;

            public float range;

            public List<SpotEffect> spotEffect;

            public string soundName;
            public float soundDelay;
            public float damageDelay;
            [NonSerialized]
            public bool fired = false;
            [NonSerialized]
            public bool damageApplied = false;
            [NonSerialized]
            public bool soundPlayed = false;
            public float actionTime = 1;
            [NonSerialized]
            public float damage = 10;
        }

        public List<Spot> listSpot = new List<Spot>();
        public float lifeTime { get; private set; }

        public override void Init(Player.Hero.BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            _skillTable = skillTable as SkillDotDamageOnEffectTable;
            _myPlayerData = baseHeroObject.heroData.playerData;
        }

        public override void Arrange()
        {
            base.Arrange();

            lifeTime = _skillTable.lifeTime;
            _intervalTime = _skillTable.interval;
        }

        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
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

        /// <summary>
        /// Creates one hidden copy per effect at the spot, with world or local rotation by
        /// inheritRotation. The copies are unparented, so OnDestroy removes them explicitly.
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
                        spotEffect.goInstantiated =
                            (GameObject)GameObject.Instantiate(spotEffect.goEffect, spot.trPosition.position, rotation);
                        spotEffect.goInstantiated.SetActive(false);
                    }
                }
            }
        }

        protected override void Start()
        {
        }

        protected override void Update()
        {
            // Zero means no active use. It is set back to 0 when the lifetime ends, so Update
            // stays idle until the next UseSkill.
            if (_startTime == 0)
                return;

            float deltaTime = Time.time - _startTime;

            // Past lifeTime the instances are hidden and the object switched off, and the return
            // skips the tick check for this frame.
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
                _startTime = 0;
                return;
            }

            // The frame that triggers a tick adds no time, so ticks run a frame late. With
            // interval 0.5 and 0.125 s frames, the sum reaches 0.5 on the fourth frame and the
            // tick runs on the fifth, 0.625 s apart.
            if (_intervalDeltaTime >= _intervalTime)
            {
                _intervalDeltaTime = 0;
                IntervalDamage();
            }
            else
            {
                _intervalDeltaTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Clears the damage list first, so the allowMultipleDamage check spans only this tick's
        /// spots and a target can be hit again on the next tick.
        /// </summary>
        public void IntervalDamage()
        {
            ClearTargetList();

            if (listSpot.Count > 0)
            {
                float deltaTime = Time.time - _startTime;

                foreach (Spot spot in listSpot)
                {
                    // A spot before its actionTime does nothing this tick.
                    if (deltaTime < spot.actionTime)
                        continue;

                    Vector3 position = spot.trPosition.position;

                    // Distance queries get the spot's x scale over this object's x scale, so 3
                    // over 1.5 gives 2.
                    float rangeAdjustment = spot.trPosition.localScale.x / gameObject.transform.localScale.x;

                    foreach (SpotEffect spotEffect in spot.spotEffect)
                    {
                        // An instance is placed and shown only while hidden. After Reset it
                        // appears on the first tick past actionTime and then stays where it was
                        // put.
                        if (spotEffect.goEffect && spotEffect.goInstantiated != null && !spotEffect.goInstantiated.activeSelf)
                        {
                            Quaternion rotation = Quaternion.identity;
                            if (spotEffect.inheritRotation)
                                rotation = spot.trPosition.rotation;
                            else
                                rotation = spot.trPosition.localRotation;

                            spotEffect.goInstantiated.transform.position = position;
                            spotEffect.goInstantiated.transform.rotation = rotation;
                            spotEffect.goInstantiated.SetActive(true);
                        }
                    }

                    // Sound plays once per use. With sound disabled, it is retried on later ticks.
                    if (!spot.soundPlayed && deltaTime > spot.actionTime + spot.soundDelay)
                        if (Base.Settings.instance.sound)
                        {
                            AudioController.Play(spot.soundName);
                            spot.soundPlayed = true;
                        }

                    // Damage needs deltaTime strictly past actionTime + damageDelay and is skipped
                    // in replays. Background objects are hit with this object's forward as the
                    // direction, while troops and heroes use the spot's forward.
                    if (Controller.Main.instance.gameMode != Controller.Main.GameModeType.REPLAY && deltaTime > spot.actionTime + spot.damageDelay)
                    {
                        if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
                        {
                            List<Player.Bg.BgObject> bgObjList =
                                _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(position, rangeAdjustment, true);
                            foreach (Player.Bg.BgObject v in bgObjList)
                            {
                                if (!allowMultipleDamage && !AddTargetToDamageList(v as IDestructible))
                                {
                                    continue;
                                }
                                    
                                (v as IDestructible).Damage((int)_skillTable.damage, transform.forward, baseHeroObject);
                            }
                        }

                        if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0)
                        {
                            IEnumerable<Player.Troop.TroopObject> troopObjectList =
                                _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(position, rangeAdjustment);
                            foreach (Player.Troop.TroopObject v in troopObjectList)
                            {
                                if (!allowMultipleDamage && !AddTargetToDamageList(v.compTroopObject))
                                    continue;

                                v.compTroopObject.Damage((int)_skillTable.damage, spot.trPosition.forward, baseHeroObject);
                            }
                        }

                        if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0)
                        {
                            List<Player.Hero.BaseHeroObject> baseHeroObjectList =
                                _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(position, rangeAdjustment);
                            foreach (Player.Hero.BaseHeroObject v in baseHeroObjectList)
                            {
                                if (!allowMultipleDamage && !AddTargetToDamageList(v.compHeroObject))
                                    continue;

                                v.compHeroObject.Damage((int)_skillTable.damage, spot.trPosition.forward, baseHeroObject);
                            }
                        }                       
                    }
                }
            }
        }

        /// <summary>
        /// The immediate tick runs at deltaTime 0, so it only reaches spots with actionTime 0.
        /// Those deal no damage unless damageDelay is negative, since damage needs deltaTime to
        /// exceed it. With the default actionTime of 1, this first tick does nothing.
        /// </summary>
        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);
            _startTime = Time.time;
            Reset();

            _intervalDeltaTime = 0;
            IntervalDamage();
        }

        /// <summary>
        /// Hides every instance, snaps it back to its spot and clears soundPlayed, so later ticks
        /// show the effects again and replay the sounds for this use.
        /// </summary>
        void Reset()
        {
            foreach (Spot spot in listSpot)
            {
                spot.soundPlayed = false;

                foreach (SpotEffect spotEffect in spot.spotEffect)
                {
                    Quaternion rotation = Quaternion.identity;
                    if (spotEffect.inheritRotation)
                        rotation = spot.trPosition.rotation;
                    else
                        rotation = spot.trPosition.localRotation;

                    // The instance exists whenever goEffect is set, because Awake creates one for
                    // each such effect.
                    if (spotEffect.goEffect != null)
                    {
                        spotEffect.goInstantiated.transform.position = spot.trPosition.position;
                        spotEffect.goInstantiated.transform.rotation = rotation;
                        spotEffect.goInstantiated.SetActive(false);
                    }
                }
            }
        }
    }
}
