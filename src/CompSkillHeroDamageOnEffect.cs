/*
 * Plays a timed multi-point attack for a hero: each configured spot shows its effects, damages
 * nearby enemy background objects, troops and heroes, and plays a sound, each at its own delay
 * after the skill is used. Arrange gives each spot a damage value interpolated by its distance
 * from the skill's origin, Awake creates the hidden effect objects once, and UseSkill rearms the
 * spots and starts the clock that Update reads. Spots share the base class's hit set, so unless
 * allowMultipleDamage is set a target hit by one spot is skipped by later spots until a spot with
 * clearDamageTargetList empties it. The object deactivates after lifeTime.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player;
using Player.Skill;
using Player.Common.Interface;
using Player.Bg;
using Player.Troop;
using Player.Hero;

public class CompSkillHeroDamageOnEffect : CompSkillObject
{
	[Serializable]
	public class SpotEffect {
		public GameObject goEffect;
		[NonSerialized]
		public GameObject goInstantiated;
		public bool inheritRotation = true; // rotation follow HeroTransform, else LocalRotation
		public float scale = 1f;
	}

	[Serializable]
	public class Spot {
		public string name;
		public Transform trPosition;
		public List<SpotEffect> spotEffect;
		[NonSerialized]
		public bool fired = false; // internal var
		public string soundName;
		public float soundDelay;
		[NonSerialized]
		public bool soundPlayed = false;
		public float actionTime = 1.0f;
		public float damageDelay;
		[NonSerialized]
		public float damage = 10f;
		[NonSerialized]
		public bool damageApplied = false;
		/// <summary>
		/// When set, the shared hit set is emptied just before this spot deals damage, so targets
		/// already hit by earlier spots can be hit again.
		/// </summary>
		public bool clearDamageTargetList;
	}
	public List<Spot> listSpot = new List<Spot> ();

	///////////////////////////////////////////////////////////
	// variables
	private PlayerData _myPlayerData;
	private float _startTime;
	private SkillHeroDamageOnEffectTable _skillTable;

	public float lifeTime {get; private set;}

	///////////////////////////////////////////////////////////
	// init
	public override void Init (HeroObject heroObject, SkillCommonTable skillTable)
	{
		base.Init(heroObject, skillTable);

		_skillTable = skillTable as SkillHeroDamageOnEffectTable;

		_myPlayerData = heroObject.heroData.playerData;
	}
	public override void Arrange ()
	{
		base.Arrange();
		
		lifeTime = _skillTable.lifeTime;

		// calc damage per point.
		List<Spot> copylist = listSpot.ToList();
		copylist.Sort((cmp1, cmp2) => {
			float a = Vector3.Distance(cmp1.trPosition.localPosition, Vector3.zero);
			float b = Vector3.Distance(cmp2.trPosition.localPosition, Vector3.zero);
			return a.CompareTo(b);
		});

		// After sorting, the last spot is the farthest from the origin and sets the range for the
		// interpolation; listSpot needs at least one entry here.
		float maxRange = Mathf.Max(0f, Vector3.Distance(Vector3.zero, copylist.ElementAt(copylist.Count-1).trPosition.localPosition));

		foreach (Spot eachSpot in copylist) {
			float curDistance = Vector3.Distance(Vector3.zero, eachSpot.trPosition.localPosition);

			float lerpValue = 0f;
			// When every spot sits at the origin maxRange is 0, the lerp stays 0 and each spot
			// gets startDamage.
			if (maxRange != 0) {
				lerpValue = curDistance/maxRange;
			}

			// Linear from startDamage at the origin to endDamage at the farthest spot: spots at 0,
			// 2 and 4 with startDamage 100 and endDamage 40 give the middle spot lerp 0.5 and 70
			// damage.
			eachSpot.damage = (1f-lerpValue) * _skillTable.startDamage + (lerpValue) * _skillTable.endDamage;
		}

	}
	protected override void Awake () {
		foreach (Spot eachSpot in listSpot) {
			foreach (SpotEffect eachSpotEffect in eachSpot.spotEffect) {
				Quaternion eachRotation = Quaternion.identity;
				if(eachSpotEffect.inheritRotation) {
					eachRotation = eachSpot.trPosition.rotation;
				} else {
					eachRotation = eachSpot.trPosition.localRotation;
				}

				if(eachSpotEffect.goEffect != null) {
					// Created once and hidden; Update repositions and shows the same instance on
					// every cast.
					eachSpotEffect.goInstantiated = (GameObject)Instantiate(eachSpotEffect.goEffect, eachSpot.trPosition.position, eachRotation);
					eachSpotEffect.goInstantiated.SetActive(false);

					// Scales at or below 0.1 leave the prefab scale as it is.
					if(eachSpotEffect.scale > 0.1f) {
						eachSpotEffect.goInstantiated.transform.localScale *= eachSpotEffect.scale;
					}
				}
			}
		}
	}
	
	protected override void Start () {
	}

	protected void OnDestroy () {
		foreach (Spot eachSpot in listSpot) {
			foreach (SpotEffect eachSpotEffect in eachSpot.spotEffect) {
				if(eachSpotEffect.goInstantiated) {
					Destroy (eachSpotEffect.goInstantiated);
				}
			}
		}
	}
	
	///////////////////////////////////////////////////////////
	// behaviour
	protected override void Update ()
	{
		// Zero means UseSkill has not run yet, so nothing is timed.
		if (_startTime == 0f) {
			return;
		}

		float passTime = Time.time - _startTime;
		if (passTime > lifeTime) {
			foreach (Spot eachSpot in listSpot) {
				foreach (SpotEffect eachSpotEffect in eachSpot.spotEffect) {
					if(eachSpotEffect.goInstantiated) {
						eachSpotEffect.goInstantiated.SetActive(false);
					}
				}
			}

			
			// Deactivating stops further Update calls, but the spot loop below still runs once in
			// this frame.
			gameObject.SetActive(false);
		}


		if (listSpot.Count > 0) {
			foreach (Spot eachSpot in listSpot) {
				if (eachSpot.fired == true) {
					// Damage fires once actionTime plus damageDelay has passed: actionTime 1 and
					// damageDelay 0.5 deal damage on the first frame after 1.5 s.
					if (eachSpot.damageApplied == false && passTime > eachSpot.actionTime + eachSpot.damageDelay) {
						if(eachSpot.clearDamageTargetList) {
							ClearTargetList();
						}
						ApplyDamage(eachSpot);
						eachSpot.damageApplied = true;
					}

					if (eachSpot.soundPlayed == false && passTime > eachSpot.actionTime + eachSpot.soundDelay && Settings.instance.sound == true && AudioController.IsValidAudioID(eachSpot.soundName) == true) {
						AudioController.Play(eachSpot.soundName);
						eachSpot.soundPlayed = true;
					}
				}
				else {
					// A spot does nothing until its actionTime.
					if (eachSpot.actionTime > passTime) {
						continue;
					}
					// Effects take the spot's world position and rotation at firing time; damage
					// and sound can also fire in this same frame if their delays have already
					// passed.
					if (eachSpot.fired == false) {
						foreach (SpotEffect eachSpotEffect in eachSpot.spotEffect) {
							Quaternion eachRotation = Quaternion.identity;
							if(eachSpotEffect.inheritRotation) {
								eachRotation = eachSpot.trPosition.rotation;
							} else {
								eachRotation = eachSpot.trPosition.localRotation;
							}
		
							if(eachSpotEffect.goEffect != null) {
								if(eachSpotEffect.scale > 0.1f) {
									// This sets the prefab scale times the spot scale, so the size
									// stays the same on each firing.
									eachSpotEffect.goInstantiated.transform.localScale = eachSpotEffect.goEffect.transform.localScale * eachSpotEffect.scale;
								}

								eachSpotEffect.goInstantiated.transform.position = eachSpot.trPosition.position;
								eachSpotEffect.goInstantiated.transform.rotation = eachRotation;
								eachSpotEffect.goInstantiated.SetActive(true);
							}
						}
		
						eachSpot.fired = true;
					}
		
					if (passTime > eachSpot.actionTime + eachSpot.damageDelay) {
						if(eachSpot.clearDamageTargetList) {
							ClearTargetList();
						}
						
						ApplyDamage(eachSpot);
						eachSpot.damageApplied = true;
					}

					if (passTime > eachSpot.actionTime + eachSpot.soundDelay && Settings.instance.sound == true && AudioController.IsValidAudioID(eachSpot.soundName) == true) {
						AudioController.Play(eachSpot.soundName);
						eachSpot.soundPlayed = true;
					}
				}
			}
		}
	}
	
	public override void UseSkill (Vector3 pos)
	{
		base.UseSkill(pos);

		foreach (Spot eachSpot in listSpot) {
			// Only fired spots need rearming; an unfired spot still has its flags clear.
			if (eachSpot.fired == true) {
				eachSpot.fired = false;
				eachSpot.damageApplied = false;
				eachSpot.soundPlayed = false;
			}
		}
		
		// Every spot's actionTime, damageDelay and soundDelay are measured from this moment.
		_startTime = Time.time;
	}

	///////////////////////////////////////////////////////////
	// skill
	void ApplyDamage (Spot s)
	{
		// Replays skip damage entirely; effects and sounds still play.
		if (Main.instance.gameMode == Main.GameModeType.REPLAY) {
			return;
		}	

		// Radius
		float radius = s.trPosition.localScale.x * gameObject.transform.localScale.x;
		
		// Bgs
		if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0) {
			List<BgObject> bgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(s.trPosition.position, radius, true);
			
			// Damage is truncated to an int, so 70.9 deals 70.
			foreach (BgObject bgObject in bgObjects) {
				// This class's Update does not call base.Update, so the hit set is not cleared
				// each frame and lasts the whole cast unless a spot clears it.
				if(allowMultipleDamage == false) {
					if(AddTargetToDamageList(bgObject as IDestructible) == false) {
						continue;
					}
				}

				(bgObject as IDestructible).Damage((int)s.damage, transform.forward, heroObject);
			}
		}
		
		// Troops
		if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0) {
			IEnumerable<TroopObject> aliveTroopObjects = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(s.trPosition.position, radius);
			
			foreach (TroopObject troopObject in aliveTroopObjects) {
				if(allowMultipleDamage == false) {
					if(AddTargetToDamageList(troopObject.compTroopObject) == false) {
						continue;
					}
				}

				((IDestructible)troopObject.compTroopObject).Damage((int)s.damage, transform.forward, heroObject);
			}
		}
		
		// Heroes
		if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0) {
			IEnumerable<HeroObject> aliveHeroObjects = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance(s.trPosition.position, radius);
			
			foreach (HeroObject enemyHeroObject in aliveHeroObjects) {
				if(allowMultipleDamage == false) {
					if(AddTargetToDamageList(enemyHeroObject.compHeroObject) == false) {
						continue;
					}
				}

				((IDestructible)enemyHeroObject.compHeroObject).Damage((int)s.damage, transform.forward, heroObject);
			}
		}
	}
}
