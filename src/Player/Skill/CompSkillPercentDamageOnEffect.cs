/*
 * Runs a timed sequence of effect spots whose damage is a share of each target's maximum HP. Awake
 * creates the effects once and hides them. UseSkill records the start time and re-arms the spots
 * that fired. Update shows each spot at actionTime and applies its damage and sound after their
 * delays, until lifeTime ends and everything is hidden. ApplyDamage hits enemy buildings, except
 * the town hall, fort and hero temple types, and enemy troops within a radius taken from the
 * spot's scale; enemy heroes are not touched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Player.Bg;
using Player.Common.Interface;
using Player.Troop;
using Player.Hero;

namespace Player.Skill
{
    /// <summary>
    /// Must be made through the base Create, which calls Init and then Arrange; Arrange reads
    /// lifeTime from the table cast in Init.
    /// </summary>
    public class CompSkillPercentDamageOnEffect : CompSkillObject
    {
        private PlayerData _myPlayerData;
        private float _startTime;
        private SkillPercentDamageOnEffectTable _skillTable;
        private Dictionary<string, IDestructible> _destructibleObjects = new Dictionary<string, IDestructible>();

        /// <summary>
        /// Optional object switched on at each UseSkill; this class never switches it off.
        /// </summary>
        public GameObject goEffect;

        [Serializable]
        public class SpotEffect
        {
            public GameObject goEffect;
            [NonSerialized]
            public GameObject goInstantiated;
            /// <summary>
            /// True uses the spot's world rotation, false its local rotation.
            /// </summary>
            public bool inheritRotation = true;
            /// <summary>
            /// Values of 0.1 or less are ignored and leave the prefab scale unchanged.
            /// </summary>
            public float scale = 1f;
        }

        [Serializable]
        public class Spot
        {
            public string name;
            public Transform trPosition;
            public List<SpotEffect> spotEffect;
            public string soundName;
            public float soundDelay;
            public float damageDelay;
            /// <summary>
            /// When set, the shared target set is cleared just before this spot deals damage, so
            /// targets hit by earlier spots are hit again.
            /// </summary>
            public bool clearDamageTargetList;
            /// <summary>
            /// Runtime progress flags that Update sets and UseSkill resets for the spots that
            /// fired.
            /// </summary>
            [NonSerialized]
            public bool fired;
            [NonSerialized]
            public bool damageApplied;
            [NonSerialized]
            public bool soundPlayed; 
            /// <summary>
            /// Seconds after UseSkill at which this spot shows its effects.
            /// </summary>
            public float actionTime = 1f;
        }

        public List<Spot> listSpot = new List<Spot>();

        /// <summary>
        /// Set in Arrange; Update hides everything once this many seconds have passed since
        /// UseSkill.
        /// </summary>
        public float lifeTime { get; private set; }

        // Use this for initialization
        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);

            _skillTable = skillTable as SkillPercentDamageOnEffectTable;
            _myPlayerData = baseHeroObject.heroData.playerData;
        }

        public override void Arrange()
        {
            base.Arrange();
            lifeTime = _skillTable.lifeTime;
        }

        /// <summary>
        /// Only forwards to the base, which destroys or deactivates the GameObject.
        /// </summary>
        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
        }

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
                        // Made once here and moved into place on each firing; they have no parent,
                        // so OnDestroy has to remove them.
                        spotEffect.goInstantiated = Instantiate(spotEffect.goEffect, spot.trPosition.position, spotRotation) as GameObject;
                        spotEffect.goInstantiated.SetActive(false);

                        //Change the size of the effect
                        if (spotEffect.scale > 0.1f)
                        {
                            // A fresh instance has the prefab's scale, so this equals prefab scale
                            // times scale, the same value the firing code sets.
                            spotEffect.goInstantiated.transform.localScale = spotEffect.goInstantiated.transform.localScale * spotEffect.scale;
                        }
                    }
                }
            }
        }

        protected override void Start()
        {
        }

		/// <summary>
		/// Destroys the effect instances, which would otherwise stay in the scene after this object
		/// is gone.
		/// </summary>
		public void OnDestroy()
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

        protected override void Update()
        {
            // Zero until the first UseSkill, so nothing runs before the skill is used.
            if (_startTime == 0.0f)
            {
                return;
            }

            float total = Time.time - _startTime;

            // Past lifeTime all effects and the object are deactivated, and the object stays off
            // until the next UseSkill.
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
                        // Handles damage that comes due after the firing frame; damageApplied
                        // stops a second hit in the same cast.
                        if (!s.damageApplied && total > s.actionTime + s.damageDelay)
                        {
                            if(s.clearDamageTargetList){
                                ClearTargetList();
                            }
                            ApplyDamage(s);
                            s.damageApplied = true;
                        }

                        // Here the sound also needs a non-empty soundName; an empty name leaves
                        // soundPlayed false.
                        if (!s.soundPlayed && total > s.actionTime + s.soundDelay &&
                                RenriVo.Base.Settings.instance.sound && !string.IsNullOrEmpty(s.soundName))
                        {
                            AudioController.Play(s.soundName);
                            s.soundPlayed = true;
                        }
                    }
                    else
                    {
                        // A spot waits until total reaches actionTime; with actionTime 1 it fires
                        // on the first frame at or after 1 s.
                        if (s.actionTime > total)
                        {
                            continue;
                        }
                        else
                        {
                            if (!s.fired)
                            {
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
                                            // Rescaled from the prefab on each firing, so repeated
                                            // casts do not compound the scale.
                                            spotEffect.goInstantiated.transform.localScale = spotEffect.goEffect.transform.localScale * spotEffect.scale;
                                        }

                                        spotEffect.goInstantiated.transform.position = s.trPosition.position;
                                        spotEffect.goInstantiated.transform.rotation = spotRotation;
                                        spotEffect.goInstantiated.SetActive(true);
                                    }
                                }
                                s.fired = true;

                                // On the firing frame, damage and sound that are already due are
                                // handled at once, so a delay of zero takes effect without waiting
                                // a frame.
                                if (total > s.actionTime + s.damageDelay)
                                {
                                    if(s.clearDamageTargetList){
                                        ClearTargetList();
                                    }
                                    ApplyDamage(s);
                                    s.damageApplied = true;
                                }

                                if (total > s.actionTime + s.soundDelay &&
                                    RenriVo.Base.Settings.instance.sound && !string.IsNullOrEmpty(s.soundName))
                                {
                                    AudioController.Play(s.soundName);
                                    s.soundPlayed = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// base.UseSkill runs first; it activates the object and clears the base target set before
        /// the start time is taken.
        /// </summary>
        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);

            // 초기화
            _destructibleObjects.Clear();

            //Assume that physical location is already changed (Since we don't have to consider rotation)
            _startTime = Time.time;

            if (goEffect != null)
            {
                goEffect.SetActive(true);
            }

            // Only spots that have fired can hold set flags, so this re-arms every spot.
            foreach (var s in listSpot)
            {
                if (s.fired)
                {
                    s.fired = false;
                    s.damageApplied = false;
                    s.soundPlayed = false;
                }
            }
        }

        /// <summary>
        /// Replay mode deals no damage, yet the caller still marks the spot as damageApplied.
        /// </summary>
        private void ApplyDamage(Spot s)
        {
            //if replay screen, damage is not applicaple
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            // The radius is the spot's x scale divided by this object's x scale; for example, 2 /
            // 0.5 gives 4.
            float radius = s.trPosition.localScale.x / gameObject.transform.localScale.x;

            if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
            {
                List<BgObject> listBgObject = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(s.trPosition.position, radius, true);

                foreach (var bgObject in listBgObject)
                {
                    // These building types are skipped before they are added to the target set, so
                    // they are never recorded as hit.
                    if (bgObject.bgType == Bg.BgType.TOWNHALL
                     || bgObject.bgType == Bg.BgType.MISSIONTOWNHALL
                     || bgObject.bgType == Bg.BgType.GUILDTOWNHALL
                     || bgObject.bgType == Bg.BgType.GUILDFORT
                     || bgObject.bgType == Bg.BgType.GUILDHEROTEMPLE)
                    {
                        continue;
                    }

                    // Without allowMultipleDamage, a target recorded earlier in the cast is
                    // skipped. Damage is dmgPercent times the target's maxHp, truncated by the int
                    // cast, so 0.1 × 1234 = 123.4 deals 123.
                    if (!allowMultipleDamage)
                    {
                        if (!AddTargetToDamageList(bgObject as IDestructible))
                        {
                            continue;
                        }
                    }

                    (bgObject as IDestructible).Damage((int)(_skillTable.dmgPercent * (bgObject as IDestructible).maxHp), transform.forward, baseHeroObject);
                }
            }

            // Troops take the same share of their own maxHp; enemy heroes are never queried in
            // this class.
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
                    (troopObj.compTroopObject as IDestructible).Damage((int)(_skillTable.dmgPercent * troopObj.maxHp), transform.forward, baseHeroObject);
                }
            }
        }
    }
}
