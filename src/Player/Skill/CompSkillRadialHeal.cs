/*
 * Heals the caster's own deployed troops and ground heroes inside a circle, in pulses over a fixed
 * lifetime. UseSkill heals once right away. Update then pulses every timeBetweenPulses seconds
 * until the lifetime passes, at which point the object and its range effect deactivate. Healed
 * units are recorded in affected lists so a troop's flicker effect starts only once per stay in
 * the circle. Each frame, entries that died or left the range are dropped and their effect
 * stopped, so a unit that comes back flickers again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Player.Skill
{
	using Player.Hero;
	using Player.Skill;
	using Player.Component;
	
	public class CompSkillRadialHeal : CompSkillObject
	{
		public GameObject skillRangeEffectGo;
		
		SkillRadialHealTable skillTable;
		
		private PlayerData _targetPlayerData;
		
		private float _startTime;
		/// <summary>
		/// Seconds between pulses, taken from the table on Arrange.
		/// </summary>
		private float _intervalTime;
		/// <summary>
		/// Time gathered since the last pulse.
		/// </summary>
		private float _intervalDeltaTime;
		
		private GameObject _rangeEffectGo;
		
		public List<Player.Troop.TroopObject> _affectedTroopObjectList = new List<Player.Troop.TroopObject>();
		public List<Player.Hero.BaseHeroObject> _affectedHeroObjectList = new List<Player.Hero.BaseHeroObject>();
		
		public float lifeTime
		{
			get;			
			private set;
		}
		
		public override void Init (BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
		{
			base.Init(baseHeroObject, skillTable);
			this.skillTable = skillTable as SkillRadialHealTable;
			
			_targetPlayerData = baseHeroObject.heroData.playerData;
			// No range object is made in BUILD mode or when there is no prefab; every later use
			// checks for null.
			if( RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD && this.skillRangeEffectGo != null )
			{
				_rangeEffectGo = Instantiate(this.skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
				// Flat marker: x and z follow the range, and y stays at 1.
				_rangeEffectGo.transform.localScale = new Vector3(this.skillTable.range, 1f, this.skillTable.range);
				_rangeEffectGo.SetActive(false);
			}
		}
		
		public override void Arrange ()
		{
			base.Arrange ();
			
			this.lifeTime = skillTable.lifeTime;
			_intervalTime = skillTable.timeBetweenPulses;
		}
		
		public void OnDestroy()
		{
			Destroy(true);
		}

		public override void Destroy (bool forceDestruction = true)
		{
			base.Destroy (forceDestruction);
			
			// Forced removal stops every flicker effect whatever the distance.
			RemoveEffectFromOutOfRangeTarget(true);
			
			if( _rangeEffectGo != null )
			{
				if( forceDestruction )
					Destroy(_rangeEffectGo);
				else
					_rangeEffectGo.SetActive(false);
			}
		}
	
		
		protected override void Awake ()
		{
		}

		protected override void Start ()
		{
		}
		
		protected override void Update ()
		{
			if( _startTime == 0f ) return;
			
			float diffTime = Time.time - _startTime;
			
			// Past the lifetime, all effects are stopped and the object is deactivated; no further
			// pulse happens.
			if( diffTime > this.lifeTime )
			{
				gameObject.SetActive(false);
				if( _rangeEffectGo != null )
				{
					_rangeEffectGo.SetActive(false);
				}
				
				RemoveEffectFromOutOfRangeTarget(true);
				
				return;
			}
			
			// Drops units that left before the pulse, so a stale entry does not block a returning
			// unit's flicker.
			RemoveEffectFromOutOfRangeTarget(false);
			
			// Example with a 1 second interval: deltaTime adds up frame by frame, the pulse runs
			// on the first frame after the sum reaches 1, and then the sum restarts at zero.
			if( _intervalDeltaTime >= _intervalTime )
			{
				_intervalDeltaTime = 0f;
				IntervalHeal();
			}
			else
			{
				_intervalDeltaTime += Time.deltaTime;
			}
			
		}

		public override void UseSkill (Vector3 pos)
		{
			base.UseSkill (pos);
			_startTime = Time.time;
			
			
			if( _rangeEffectGo != null )
			{
				_rangeEffectGo.transform.position = pos;
				_rangeEffectGo.SetActive(true);
			}
			
			_intervalDeltaTime  = 0f;
			IntervalHeal();
		}
		
		void IntervalHeal()
		{
			if( _targetPlayerData.troopData.deployedTroopObjectCount > 0 )
			{
				IntervalHealTroop();
			}
			
			if( _targetPlayerData.heroData.deployedHeroObjectCount > 0 )
			{
				IntervalHealHero();
			}
		}
		
		void IntervalHealTroop()
		{
			IEnumerable<Player.Troop.TroopObject> listOrderedByDistance = _targetPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(this.transform.position, skillTable.range);
			foreach( Player.Troop.TroopObject troopObject in listOrderedByDistance )
			{
				// Healing is truncated to an int and hp is clamped to [0, maxHp]: hp 90, maxHp 100
				// and healing 25 give 100.
				troopObject.hp = Mathf.Clamp(troopObject.hp + (int)skillTable.healingPerPulse, 0, troopObject.maxHp);
				PlaySkillEffect(troopObject);
			}
		}
		
		void IntervalHealHero()
		{
			// Only ground heroes are queried for healing.
			List<Hero.BaseHeroObject> listOrderedByDistance = _targetPlayerData.heroData.GetAliveDeployedGroundBaseHeroObjectsOrderByDistance(this.transform.position, skillTable.range);
			if( listOrderedByDistance != null )
			{
				foreach( Hero.BaseHeroObject heroObject in listOrderedByDistance )
				{
					heroObject.hp = Mathf.Clamp(heroObject.hp + (int)skillTable.healingPerPulse, 0, heroObject.maxHp);
					PlaySkillEffect(heroObject);
				}
			}
		}
		
		void PlaySkillEffect(Troop.TroopObject troopObject)
		{
			if( _affectedTroopObjectList.Contains(troopObject) )
				return;
			
			troopObject.compTroopObject.PlayFlickerEffect();
			_affectedTroopObjectList.Add(troopObject);
		}
		
		/// <summary>
		/// Heroes are only recorded; they get no visual effect.
		/// </summary>
		void PlaySkillEffect(Player.Hero.BaseHeroObject heroObject)
		{
			if( _affectedHeroObjectList.Contains(heroObject) )
				return;
			
			_affectedHeroObjectList.Add(heroObject);
		}
		
		void RemoveEffectFromOutOfRangeTarget(bool isForce = false)
		{
			// Reverse loops keep RemoveAt from skipping entries. Null entries stay in the lists.
			for(int i= _affectedTroopObjectList.Count-1; i>=0; --i)
			{
				Troop.TroopObject obj = _affectedTroopObjectList[i];
				if( obj != null )
				{
					float distance = Vector3.Distance(transform.position, obj.position);				
					
					if( !obj.isAlive || distance > skillTable.range || isForce )
					{
						obj.compTroopObject.StopEffect();
						_affectedTroopObjectList.RemoveAt(i);
					}
				}
			}
			
			for(int i= _affectedHeroObjectList.Count-1; i>=0; --i)
			{
				Hero.BaseHeroObject obj = _affectedHeroObjectList[i];
				if( obj != null )
				{
					float distance = Vector3.Distance(transform.position, obj.position);				
					
					if( !obj.isAlive || distance > skillTable.range || isForce )
					{
						_affectedHeroObjectList.RemoveAt(i);
					}
				}
			}
		}
		
	}
}
