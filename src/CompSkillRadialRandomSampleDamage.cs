/*
 * Casts a skill that strikes a number of random points around this object's transform at evenly
 * spaced times. Each strike shows effects, plays a sound and damages enemy buildings, troops and
 * heroes near that point. InitAxes builds one HitItem per hit, with effect instances copied from
 * the first listSpot entry, and each UseSkill rerolls their times and offsets. Update then fires
 * the items in list order as elapsed time passes each start time, and Hit either applies damage
 * and sound at once or schedules them on TimerManager. A lifetime timer calls DestroySkill to hide
 * everything, while OnDestroy calls it with true to destroy the effects and this object.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Troop;
using Player.Hero;

public class CompSkillRadialRandomSampleDamage : CompSkillObject {	
	/// <summary>
	/// Range marker prefab. Init instantiates it once outside build mode, and UseSkill moves it to
	/// each cast point.
	/// </summary>
	public GameObject skillRangeEffectGo;
	private GameObject _rangeEffectGo;
	private Player.Skill.SkillRadialRandomSampleDamageTable skillTable;
	private Player.PlayerData _myPlayerData;
	/// <summary>
	/// Time.time at the last cast; Update subtracts it to get seconds since the cast and compares
	/// that with each HitItem.startTime.
	/// </summary>
	private float _skillStartTime;
	/// <summary>
	/// Index of the next HitItem to fire. Hits fire strictly in list order, and both InitAxes and
	/// UseSkill reset this to 0.
	/// </summary>
	private int _nextHitIndex;
	
	[System.Serializable]
	public class SpotEffect {
		public GameObject goEffect;
		[System.NonSerialized]
		public GameObject goInstantiated;
		public bool inheritRotation = false;
		public float scale = 1.0f;		
	}
	
    [System.Serializable]
    public class Spot
    {
        public string name;
		public Transform trPosition;

		public List<SpotEffect> spotEffect;

		public string soundName;
		public float soundDelay = 0f;
		public float damageDelay = 0f;

        //options
        public float actionTime = 1f;
		
		[System.NonSerialized]		
        public bool fired  = false;
		[System.NonSerialized]		
        public string damageDelayTimerID;
		[System.NonSerialized]		
        public string soundDelayTimerID;		
		[System.NonSerialized]		
        public float damage = 10f;
		
        /// <summary>
        /// With destroy true the effect instances are destroyed; otherwise they are only
        /// deactivated so the next cast can reuse them. Either way, any damage or sound timer still
        /// registered under the stored IDs is removed.
        /// </summary>
        public void Destroy(bool destroy = true)
        {
			foreach(SpotEffect se in spotEffect)	{
				if(se == null || se.goInstantiated == null)	continue;
				if(destroy)
					Object.Destroy(se.goInstantiated);
				else
					se.goInstantiated.SetActive(false);
			}
			if(!string.IsNullOrEmpty(damageDelayTimerID))
				TimerManager.instance.RemoveTimerItem(damageDelayTimerID);
			if(!string.IsNullOrEmpty(soundDelayTimerID))
				TimerManager.instance.RemoveTimerItem(soundDelayTimerID);
        }
    }
	
	public List<Spot> listSpot = new List<Spot>();
	/// <summary>
	/// Built once on the first InitAxes call and reused for every later cast, so the effect
	/// instances inside it persist between casts.
	/// </summary>
	private List<HitItem> hitItemList = new List<HitItem>();
	/// <summary>
	/// startTime is in seconds after the cast. pos is an offset from this object's position with
	/// only x and z set.
	/// </summary>
	public class HitItem {
		public float startTime;
		public Vector3 pos;
		public CompSkillRadialRandomSampleDamage.Spot spot;
	}

	public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable) {
		base.Init(heroObject, skillTable);
		this.skillTable = skillTable as Player.Skill.SkillRadialRandomSampleDamageTable;
		
		// Build mode makes neither the range marker nor the hit items here. In that case the first
		// UseSkill builds the items through its own InitAxes call.
		if(Main.instance.gameMode != Main.GameModeType.BUILD)	{
			if(skillRangeEffectGo != null)	{
				_rangeEffectGo = Instantiate(skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
				// The skill range becomes the x and z scale, while y stays 1.
				Vector3 applyRange = new Vector3(this.skillTable.range, 1.0f, this.skillTable.range);
				_rangeEffectGo.transform.localScale = applyRange;
	
				_rangeEffectGo.SetActive(false);
			}

			InitAxes();
		}
	}

	public override void Arrange() {
		base.Arrange ();
	}

	public override void Destroy(bool forceDestruction = true) {
		base.Destroy(forceDestruction);
	}
	
    public override void UseSkill(Vector3 pos) {
		base.UseSkill(pos);
				
		_skillStartTime = Time.time;
		
		if(_rangeEffectGo != null)	{
			_rangeEffectGo.transform.position = pos;
			_rangeEffectGo.SetActive(true);
		}

		// Rerolls every hit's offset and start time, so each cast strikes a new pattern.
		InitAxes();

		// Schedules the cleanup after lifeTime plus effectTime, in milliseconds; for example,
		// lifeTime 3 and effectTime 0.5 give 3500. The argument passed is this component and not a
		// bool, so DestroySkill takes its hide-only path.
		TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetTimerID(), DestroySkill, this, (int)((skillTable.lifeTime + skillTable.effectTime)*1000) );

		// Cached so ApplyDamage can reach the enemy player's buildings, troops and heroes.
		_myPlayerData = heroObject.heroData.playerData;
		_nextHitIndex = 0;
	}
	
	void DestroySkill(object args)	{
		// at Battle done, this object is already destory.
		// fix for crash to call ondestroy at _rangeEffectGo.
		if(this == null)	{
			return;
		}

		// destroy is true, if called at ondestroy.
		bool destroy = false;
		// Only OnDestroy passes true. The lifetime timer passes the component itself, which leaves
		// destroy false.
		if(args is bool)	{
			destroy = (bool)args;
		}
		
		foreach(HitItem hitItem in hitItemList)	{
			if(hitItem.spot == null)	continue;
			hitItem.spot.Destroy(destroy);
		}
		// The list is kept when only hiding, because InitAxes reuses its hidden effect instances
		// on the next cast.
		if(destroy)	{
			hitItemList.Clear();
		}
		
		if(_rangeEffectGo != null)	{
			if(destroy)	{
				Destroy(_rangeEffectGo);
			}
			else	{
				_rangeEffectGo.SetActive(false);
			}
		}
		
		if(destroy)	{
			Destroy(this.gameObject);	
		}
		else	{
			this.gameObject.SetActive(false);
		}
	}
	
	protected override void Awake()	{
	}
	
	protected override void Start()	{
	}

	protected override void Update()	{
		base.Update ();

		if(_nextHitIndex >= hitItemList.Count)	{
			return;
		}

		float currentTime = Time.time - _skillStartTime;
		// At most one hit fires per frame, and only once elapsed time is strictly past its start
		// time. If frames are longer than the gap between hits, later hits fall behind schedule.
		if(currentTime > hitItemList[_nextHitIndex].startTime)	{
			Hit(hitItemList[_nextHitIndex]);
			_nextHitIndex++;
		}
	}
	
	protected void OnDestroy() {
		DestroySkill(true);
    }

	/// <summary>
	/// Spacing is lifeTime / totalHit, and item i starts at (i + 1) times that spacing, so the
	/// first hit waits one interval and the last lands at lifeTime. For example, lifeTime 2 and
	/// totalHit 4 give start times of 0.5, 1.0, 1.5 and 2.0.
	/// </summary>
	private void InitAxes() {
		int totalHit = skillTable.totalHit;
		float totalHitDurationTime = skillTable.lifeTime;

		float eachAxesTime = totalHitDurationTime / totalHit;
		float range = skillTable.range;
		
		float startTime = 0f;
		// Runs only while the list is empty, and it requires at least one entry in listSpot.
		if(hitItemList.Count == 0)	{
			for(int i = 0;i < totalHit;i++)	{
				HitItem hitItem = new HitItem();
				Spot spot = new Spot();
				spot.name = "spot_"+i;
				spot.spotEffect = new List<SpotEffect>();
				foreach(SpotEffect se in listSpot[0].spotEffect)	{
					SpotEffect newSe = new SpotEffect();
					newSe.goEffect = se.goEffect;
					// Each instance is parked far off at (-1000, -1000, 0) and kept inactive until
					// Hit moves it into place.
					newSe.goInstantiated = Instantiate(se.goEffect, new Vector3(-1000,-1000,0), transform.rotation) as GameObject;
					newSe.goInstantiated.SetActive(false);
					newSe.inheritRotation = se.inheritRotation;
					newSe.scale = se.scale;
					spot.spotEffect.Add(newSe);
				}
				hitItem.spot = spot;
				hitItemList.Add(hitItem);
			}
		}
		
		if(hitItemList.Count > 0)	{
			foreach(HitItem hitItem in hitItemList) {
				float diffTime = eachAxesTime;
				hitItem.startTime = startTime + diffTime;
				startTime += eachAxesTime;
				// The offsets are uniform over a square of half-width range, so corner hits can
				// lie up to range times the square root of 2 from the centre.
				hitItem.pos.x = Random.Range(-range, range);
				hitItem.pos.z = Random.Range(-range, range);
				
				Spot spot = hitItem.spot;
				if(spot != null)	{
					// Delay and sound settings are copied from the table again on every call.
					spot.damageDelay = skillTable.damageDelay;
					spot.soundName = skillTable.spotEffectAudioId;
					spot.soundDelay = skillTable.spotEffectAudioDelayTime;
					
					foreach(SpotEffect se in spot.spotEffect)	{
						if(se.goInstantiated != null)	{
							se.goInstantiated.transform.rotation = transform.rotation;
							se.goInstantiated.SetActive(false);
						}
					}
				}
			}			
		}
		
		_nextHitIndex = 0;
	}

	void Hit(HitItem hitItem)	{
		// The offset is added to this object's current position, so hits follow the object if it
		// moves after the cast.
		Vector3 hitPosition = hitItem.pos + transform.position;
		foreach(SpotEffect se in hitItem.spot.spotEffect)	{
			if(se.goInstantiated)	{
			
				se.goInstantiated.transform.position = hitPosition;
				se.goInstantiated.transform.rotation = transform.rotation;
				
				// Scale is set from the prefab's scale, so a reused effect keeps its size on every
				// cast; values at or below 0.1 are ignored.
				if(se.scale > 0.1f)
					se.goInstantiated.transform.localScale = se.goEffect.transform.localScale * se.scale;
				
				if(!se.inheritRotation)
					se.goInstantiated.transform.rotation = Quaternion.identity;
				
				se.goInstantiated.SetActive(true);
			}

		}
		
		// A positive delay schedules ApplyDamage through a timer that carries this HitItem. Zero
		// or a negative value applies the damage immediately.
		if(hitItem.spot.damageDelay > 0f)	{
			// Timer IDs combine this component's instance ID with the spot name, so they are
			// unique for each component.
			hitItem.spot.damageDelayTimerID = GetSpotDamageDelayTimerID(hitItem.spot);
			
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, hitItem.spot.damageDelayTimerID, SpotDamageDelayTimerCallback, hitItem, (int)(hitItem.spot.damageDelay * 1000) );
		}
		else	{
			ApplyDamage(hitItem);
		}
		
		if(hitItem.spot.soundDelay > 0f)	{
			hitItem.spot.soundDelayTimerID = GetSpotSoundDelayTimerID(hitItem.spot);
			
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, hitItem.spot.soundDelayTimerID, SpotSoundDelayTimerCallback, hitItem, (int)(hitItem.spot.soundDelay * 1000) );
		}
		else	{
			if(Settings.instance.sound && AudioController.IsValidAudioID(hitItem.spot.soundName)) {
				AudioController.Play(hitItem.spot.soundName);
			}
		}
	}
	
	/// <summary>
	/// For enemy buildings, then deployed troops, then deployed heroes, the code gets the alive
	/// ones within hitRange of the strike point, ordered by distance. Each one takes damagePerHit
	/// truncated to an int. When allowMultipleDamage is false, a target is skipped whenever
	/// AddTargetToDamageList returns false.
	/// </summary>
	void ApplyDamage(HitItem hitItem)	{
		if(Main.instance.gameMode == Main.GameModeType.REPLAY)	 {
			return;
		}

		Vector3 position = hitItem.pos + transform.position;
		List<Player.Bg.BgObject> bgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(position, skillTable.hitRange, true);
		foreach(Player.Bg.BgObject item in bgObjects)	 {
			if(allowMultipleDamage == false && !AddTargetToDamageList(item as Player.Common.Interface.IDestructible))	{
				continue;
			}					
			(item as Player.Common.Interface.IDestructible).Damage((int)skillTable.damagePerHit, this.transform.forward, heroObject);
		}

		List<TroopObject> enemyTroopObjects = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance( position, skillTable.hitRange );
		foreach(TroopObject item in enemyTroopObjects)	 {
			if(allowMultipleDamage == false && !AddTargetToDamageList(item.compTroopObject))	{
				continue;
			}
			item.compTroopObject.Damage((int)skillTable.damagePerHit, this.transform.forward, heroObject);
		}

		List<HeroObject> enemyHeroObjects = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance( position, skillTable.hitRange );
		foreach(HeroObject item in enemyHeroObjects)	 {
			if(allowMultipleDamage == false && !AddTargetToDamageList(item.compHeroObject))	{
				continue;
			}
			item.compHeroObject.Damage((int)skillTable.damagePerHit, this.transform.forward, heroObject);
		}
	}
	
	/// <summary>
	/// arg is the HitItem that Hit registered with the timer.
	/// </summary>
	void SpotDamageDelayTimerCallback(object arg)	{
		HitItem hitItem = arg as HitItem;
		ApplyDamage(hitItem);
	}

	void SpotSoundDelayTimerCallback(object arg)	{
		HitItem hitItem = arg as HitItem;
		if(Settings.instance.sound && AudioController.IsValidAudioID(hitItem.spot.soundName)) {
			AudioController.Play(hitItem.spot.soundName);
		}
	}
	
	string GetSpotDamageDelayTimerID(Spot s)	{
		return "SpotDamageDelayTimer_" + GetInstanceID() + "_" + s.name;
	}
	string GetSpotSoundDelayTimerID(Spot s)	{
		return "SpotSoundDelayTimer_" + GetInstanceID() + "_" + s.name;
	}

	/// <summary>
	/// Combines the hero's id with its game object's instance ID, so there is one lifetime timer
	/// key per hero for this skill.
	/// </summary>
	string GetTimerID() {
		return heroObject.id + "CompSkillRandomSampleDamage" + heroObject.compHeroObject.gameObject.GetInstanceID();
	}
}
