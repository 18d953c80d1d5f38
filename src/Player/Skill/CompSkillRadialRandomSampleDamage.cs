/*
 * Drops a set number of damage hits at random points around the skill's position over its
 * lifetime. InitAxes builds a pool of hit items once, each with its own copies of the first
 * listSpot entry's effects. On every cast it gives the items evenly spaced start times and new
 * random offsets. Update fires the hits in order; each Hit shows its effects, then applies damage
 * and plays sound either at once or through a TimerManager delay. A timer started in UseSkill
 * calls DestroySkill after lifeTime plus effectTime to hide everything.
 */
using RenriVo.Base;
using RenriVo.Controller;
using Player.Bg;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Skill
{

    public class CompSkillRadialRandomSampleDamage : CompSkillObject
    {
        #region Properties
        /// <summary>
        /// Prefab for the range marker; when null, no marker is created.
        /// </summary>
        public GameObject skillRangeEffectGo;

        private GameObject _rangeEffectGo;
        private SkillRadialRandomSampleDamageTable skillTable;
        private PlayerData _myPlayerData;
        /// <summary>
        /// Effect settings for a spot: the prefab, the instance made from it, whether it keeps this
        /// component's rotation, and a scale factor.
        /// </summary>
        [Serializable]
        public class SpotEffect
        {
            public GameObject goEffect;
            [NonSerialized]
            public GameObject goInstantiated;
            public bool inheritRotation = false;
            public float scale = 1f;
        }

        [Serializable]
        public class Spot
        {
            public string name;
            public Transform trPosition;
            public List<SpotEffect> spotEffect;
            public float actionTime = 1f;
            [NonSerialized]
            public float damage = 10f;
            public string soundName;

            #region Optional
            [NonSerialized]
            public bool fired = false;

            public float soundDelay = 0;
            public float damageDelay = 0;

            [NonSerialized]
            public string damageDelayTimerID;
            [NonSerialized]
            public string soundDelayTimerID;

            /// <summary>
            /// Destroys or hides the spot's effect instances and removes its pending delay timers,
            /// so a torn-down hit gets no late damage or sound from them.
            /// </summary>
            public void Destroy(bool destroy = true)
            {
                foreach (SpotEffect se in spotEffect)
                {
                    if (se != null && se.goInstantiated != null)
                    {
                        if (destroy)
                            UnityEngine.Object.Destroy(se.goInstantiated);
                        else
                            se.goInstantiated.SetActive(false);
                    }
                }

                if (!string.IsNullOrEmpty(damageDelayTimerID))
                {
                    TimerManager.instance.RemoveTimerItem(damageDelayTimerID);
                }

                if (!string.IsNullOrEmpty(soundDelayTimerID))
                {
                    TimerManager.instance.RemoveTimerItem(soundDelayTimerID);
                }
            }
            #endregion Optional
        }

        /// <summary>
        /// Only the first entry is used, as the template for every pooled spot, so InitAxes needs
        /// at least one entry here.
        /// </summary>
        public List<Spot> listSpot = new List<Spot>();

        #region HIT PATTERN
        /// <summary>
        /// startTime is in seconds after the cast; pos is an offset added to the component's
        /// position when the hit fires.
        /// </summary>
        public class HitItem
        {
            public float startTime;
            public Vector3 pos;
            public Spot spot;
        }

        private List<HitItem> hitItemList = new List<HitItem>();

        /// <summary>
        /// _skillStartTime holds Time.time at the cast, and _nextHitIndex is the index of the next
        /// hit item in time order.
        /// </summary>
        private float _skillStartTime;
        private int _nextHitIndex;

        #endregion HIT PATTERN

        #endregion Properties

        #region Public Methods
        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            this.skillTable = skillTable as SkillRadialRandomSampleDamageTable;

            if (Main.instance.gameMode != Main.GameModeType.BUILD)
            {
                // set effect area
                if (skillRangeEffectGo != null)
                {
                    _rangeEffectGo = Instantiate(skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
                    // Only x and z are scaled, so the marker stays flat and spans the range on the
                    // ground.
                    _rangeEffectGo.transform.localScale = new Vector3(this.skillTable.range, 1, this.skillTable.range);
                    _rangeEffectGo.SetActive(false);
                }
                // Building the pool here creates the effect instances before the first cast;
                // UseSkill calls InitAxes again to re-randomize.
                InitAxes();
            }
        }

        // 스킬 위치를 정해줌
        public override void Arrange()
        {
            base.Arrange();
        }
        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
        }

        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);

            // 이펙트 위치 조정
            _skillStartTime = Time.time;

            if (_rangeEffectGo != null)
            {
                _rangeEffectGo.transform.position = pos;
                _rangeEffectGo.SetActive(true);
            }

            InitAxes();

            // The delay is in milliseconds; lifeTime 3 and effectTime 1.5 give 4500. The argument
            // is this component, not a bool, so DestroySkill takes the hide path.
            TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetTimerID()
                                                , DestroySkill, this, (int)(1000f * (skillTable.lifeTime + skillTable.effectTime)));

            // ApplyDamage reads this, so damage can only be dealt after a cast.
            _myPlayerData = baseHeroObject.heroData.playerData;
            _nextHitIndex = 0;
        }

        private void DestroySkill(object args)
        {
            // Unity's overloaded null check is true once the component is destroyed, so a late
            // timer call does nothing.
            if (this == null)
                return;

            bool forceDestruction = false;
            if (args is bool)
                forceDestruction = (bool)args;


            foreach (var hitItem in hitItemList)
            {
                if (hitItem.spot != null)
                    hitItem.spot.Destroy(forceDestruction);
            }
            // The pool is only cleared on a forced destroy; after a hide it stays for the next
            // cast.
            if (forceDestruction)
                hitItemList.Clear();

            if (_rangeEffectGo != null)
            {
                if (forceDestruction) Destroy(_rangeEffectGo);
                else _rangeEffectGo.SetActive(false);
            }

            if (forceDestruction)
                Destroy(this.gameObject);
            else
                this.gameObject.SetActive(false);
        }

        #endregion Public Methods

        #region Initialization
        /// <summary>
        /// The empty overrides do not call the base methods, so the base class's Awake and Start do
        /// not run for this component.
        /// </summary>
        protected override void Awake()
        {
        }

        // Use this for initialization
        protected override void Start()
        {
        }
        #endregion Initialization

        #region Activation/Update
        // Update is called once per frame
        protected override void Update()
        {
            base.Update();

            // Once every hit has fired, Update does nothing more until the next cast resets the
            // index.
            if (_nextHitIndex >= hitItemList.Count)
                return;

            float timePassed = Time.time - _skillStartTime;

            // At most one hit fires per frame, so if several start times have passed they fire on
            // the frames that follow.
            if (timePassed > hitItemList[_nextHitIndex].startTime)
            {
                Hit(hitItemList[_nextHitIndex]);
                _nextHitIndex++;
            }
        }

        protected void OnDestroy()
        {
            // Passing a real bool selects the forced path, which destroys effects, the marker and
            // the GameObject.
            DestroySkill(true);
        }


        private void InitAxes()
        {
            int hitCount = skillTable.totalHit;
            float skillTime = skillTable.lifeTime;

            // Example: lifeTime 3 and totalHit 6 give 0.5 s, so start times are 0.5, 1.0 … 3.0,
            // and the last hit falls at the end of the lifetime.
            float hitInterval = skillTime / hitCount;
            float skillRange = skillTable.range;

            float timeAcc = 0;

            // The pool is built only while empty; later calls reuse its items and keep their
            // count.
            if (hitItemList.Count == 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    HitItem hitItem = new HitItem();

                    Spot sampleSpot = new Spot();
                    sampleSpot.name = "spot" + "_" + "" + i;
                    sampleSpot.spotEffect = new List<SpotEffect>();
                    foreach (var oldSpotEffect in listSpot[0].spotEffect)
                    {
                        SpotEffect spotEffect = new SpotEffect();
                        spotEffect.goEffect = oldSpotEffect.goEffect;
                        // Each instance is placed far away and kept inactive until its hit fires.
                        spotEffect.goInstantiated = Instantiate(oldSpotEffect.goEffect, new Vector3(-1000, -1000, 0), transform.rotation) as GameObject;
                        spotEffect.goInstantiated.SetActive(false);

                        spotEffect.inheritRotation = oldSpotEffect.inheritRotation;
                        spotEffect.scale = oldSpotEffect.scale;
                        sampleSpot.spotEffect.Add(spotEffect);
                    }
                    hitItem.spot = sampleSpot;
                    hitItemList.Add(hitItem);
                }
            }

            if (hitItemList.Count > 0)
            {
                foreach (var hitItem in hitItemList)
                {
                    float hitInterval_new = hitInterval;
                    hitItem.startTime = timeAcc + hitInterval_new;
                    timeAcc += hitInterval_new;

                    // Offsets are uniform in a square from -range to range on x and z, and y stays
                    // 0. For example, with range 5 a hit can land up to about 7.07 units from the
                    // center.
                    hitItem.pos.x = UnityEngine.Random.Range(-skillRange, skillRange);
                    hitItem.pos.z = UnityEngine.Random.Range(-skillRange, skillRange);

                    Spot sampledSpot = hitItem.spot;
                    if (sampledSpot != null)
                    {
                        // Per-cast table values are copied onto each spot, so later table changes
                        // apply on the next cast.
                        sampledSpot.damageDelay = skillTable.damageDelay;

                        sampledSpot.soundName = skillTable.spotEffectAudioId;
                        sampledSpot.soundDelay = skillTable.spotEffectAudioDelayTime;

                        foreach (var spotEffect in sampledSpot.spotEffect)
                        {
                            if (spotEffect.goInstantiated != null)
                            {
                                spotEffect.goInstantiated.transform.rotation = transform.rotation;
                                spotEffect.goInstantiated.SetActive(false);
                            }
                        }
                    }
                }
            }
            _nextHitIndex = 0;
        }

        private void Hit(HitItem hitItem)
        {
            // 이펙트 시작
            Vector3 appPos = hitItem.pos + transform.position;
            foreach (var spotEffect in hitItem.spot.spotEffect)
            {
                // 이펙트 표현
                if (spotEffect.goInstantiated)
                {
                    spotEffect.goInstantiated.transform.position = appPos;
                    spotEffect.goInstantiated.transform.rotation = transform.rotation;

                    // The scale is set from the prefab's scale, so a reused effect keeps its size;
                    // values up to 0.1 are ignored.
                    if (spotEffect.scale > 0.1f)
                    {
                        spotEffect.goInstantiated.transform.localScale = spotEffect.goEffect.transform.localScale * spotEffect.scale;
                    }

                    // The rotation set above is replaced with identity unless the effect inherits
                    // rotation.
                    if (!spotEffect.inheritRotation)
                        spotEffect.goInstantiated.transform.rotation = Quaternion.identity;

                    spotEffect.goInstantiated.SetActive(true);
                }
            }

            // A spot's timer ID combines this component's instance ID with the spot name, so it
            // is unique for each component.
            if (hitItem.spot.damageDelay > 0)
            {
                // Each pooled spot has a unique name, so each spot has at most one pending damage
                // timer ID.
                hitItem.spot.damageDelayTimerID = GetSpotDamageDelayTimerID(hitItem.spot);
                TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, hitItem.spot.damageDelayTimerID
                                                    , SpotDamageDelayTimerCallback, hitItem, (int)(1000f * hitItem.spot.damageDelay));
            }
            else
            {
                ApplyDamage(hitItem);
            }

            // Sound follows the same pattern as damage, and it plays only while the sound setting
            // is on.
            if (hitItem.spot.soundDelay > 0)
            {
                hitItem.spot.soundDelayTimerID = GetSpotSoundDelayTimerID(hitItem.spot);
                TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, hitItem.spot.soundDelayTimerID
                                                   , SpotSoundDelayTimerCallback, hitItem, (int)(1000f * hitItem.spot.soundDelay));
            }
            else if (Settings.instance.sound)
            {
                AudioController.Play(hitItem.spot.soundName);
            }
        }

        private void ApplyDamage(HitItem hitItem)
        {
            // In replay mode the effects still play but no damage is applied.
            if (Main.instance.gameMode == Main.GameModeType.REPLAY) { return; }

            Vector3 appPos = hitItem.pos + transform.position;

            // Enemy bg objects, troops and heroes within hitRange of the hit point are damaged in
            // turn; damagePerHit is truncated to int, so 12.7 deals 12.
            List<BgObject> bgObjectList = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(appPos, skillTable.hitRange, true);
            foreach (BgObject bgObject in bgObjectList)
            {
                // AddTargetToDamageList is consulted only when allowMultipleDamage is false, and a
                // false result from it skips that target.
                if (allowMultipleDamage == false && AddTargetToDamageList(bgObject as IDestructible) == false)
                {
                    continue;
                }

                (bgObject as IDestructible).Damage((int)skillTable.damagePerHit, transform.forward, baseHeroObject);

            }

            List<TroopObject> troopObjectList = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(appPos, skillTable.hitRange);
            foreach (TroopObject troopObject in troopObjectList)
            {
                if (allowMultipleDamage == false &&  AddTargetToDamageList(troopObject.compTroopObject as IDestructible) == false)
                {
                    continue;
                }
                (troopObject.compTroopObject as IDestructible).Damage((int)skillTable.damagePerHit, transform.forward, baseHeroObject);
            }

            List<BaseHeroObject> heroObjectList = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(appPos, skillTable.hitRange);
            foreach (BaseHeroObject other in heroObjectList)
            {
                if (allowMultipleDamage == false && AddTargetToDamageList(other.compHeroObject as IDestructible) == false)
                {
                    continue;
                }

                (other.compHeroObject as IDestructible).Damage((int)skillTable.damagePerHit, transform.forward, baseHeroObject);
            }
        }

        #endregion Activation/Update

        #region TimerCallback

        /// <summary>
        /// Delayed damage is measured from the component's position when the timer fires.
        /// </summary>
        private void SpotDamageDelayTimerCallback(object arg)
        {
            // arg=HitItem
            HitItem hitItem = arg as HitItem;
            ApplyDamage(hitItem);
        }

        private void SpotSoundDelayTimerCallback(object arg)
        {
            // arg=HitItem
            HitItem hitItem = arg as HitItem;
            if (Settings.instance.sound)
            {
                AudioController.Play(hitItem.spot.soundName);
            }
        }

        #endregion

        #region Private Methods
        private string GetSpotDamageDelayTimerID(Spot s)
        {
            // Gives an ID such as "SpotDamageDelayTimer_" followed by the instance ID and the spot
            // name, for example "_spot_3".
            return "SpotDamageDelayTimer_" + GetInstanceID() + "_" + s.name;
        }
        private string GetSpotSoundDelayTimerID(Spot s)
        {
            return "SpotSoundDelayTimer_" + GetInstanceID() + "_" + s.name;
        }
        /// <summary>
        /// The skill's lifetime timer is keyed by the hero's id and its GameObject instance ID.
        /// </summary>
        private string GetTimerID()
        {
            return baseHeroObject.id + "CompSkillRandomSampleDamage" + baseHeroObject.compHeroObject.gameObject.GetInstanceID();
        }
        #endregion Private Methods
    }
}
