/*
 * Places an area that raises the attack damage of the caster's own deployed troops and heroes
 * while they stand inside it. Each Update first takes the bonus back from tracked units that died
 * or left the range, then ends the skill once its lifetime passes, and otherwise grants the bonus
 * to units newly inside. The exact bonus added to each unit is stored in a map, so the reset
 * subtracts that same amount. The affected lists keep a unit from being buffed twice while it
 * stays in range. Destroy strips every remaining bonus.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Player.Skill
{
	using Player.Hero;
	using Player.Skill;
	using Player.Component;
	
	public class CompSkillRadialDamageUp : CompSkillObject
	{
		public GameObject skillRangeEffectGo;
		
		SkillRadialDamageUpTable skillTable;
		private PlayerData _targetPlayerData;
		private float _startTime;
		
		private GameObject _rangeEffectGo;
		
		/// <summary>
		/// Units currently holding the bonus. Being in this list is what prevents a second
		/// ApplySkill on the same unit.
		/// </summary>
		private List<Player.Troop.TroopObject> _affectedTroopObjectList = new List<Player.Troop.TroopObject>();
		private List<Player.Hero.BaseHeroObject> _affectedHeroObjectList = new List<Player.Hero.BaseHeroObject>();
		/// <summary>
		/// The amount actually added to each unit, subtracted on reset so attack returns to its
		/// prior value.
		/// </summary>
		private Dictionary<Player.Troop.TroopObject, int> _troopBonusMap = new Dictionary<Player.Troop.TroopObject, int>();
		private Dictionary<Player.Hero.BaseHeroObject, int> _heroBonusMap = new Dictionary<Player.Hero.BaseHeroObject, int>();
		
		public float lifeTime
		{
			get;			
			private set;
		}
		
		public override void Init (BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
		{
			base.Init(baseHeroObject, skillTable);
			this.skillTable = skillTable as SkillRadialDamageUpTable;
			
			// Targets are the caster's own side.
			_targetPlayerData = baseHeroObject.heroData.playerData;
			if( RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD ) 
			{
				if( this.skillRangeEffectGo == null )
				{
					//no effect
					return;
				}
				
				_rangeEffectGo = Instantiate(this.skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
				_rangeEffectGo.transform.localScale = new Vector3(this.skillTable.range, this.skillTable.range, this.skillTable.range);
				_rangeEffectGo.SetActive(false);
			}
		}
	
		public override void Arrange ()
		{
			base.Arrange ();
			// The lifetime is copied from the table on each Arrange.
			this.lifeTime = this.skillTable.lifeTime;
		}

		public override void Destroy (bool forceDestruction = true)
		{
			base.Destroy (forceDestruction);
			// Forced resets release every tracked unit whatever its distance.
			ResetTroopState(true);
			ResetHeroState(true);
			
			if( _rangeEffectGo != null )
			{
				if( forceDestruction )
					Destroy(_rangeEffectGo);
				else
					_rangeEffectGo.SetActive(false);
			}
		}
		
		/// <summary>
		/// Empty overrides with no base call, so the base Awake and Start logic does not run for
		/// this skill.
		/// </summary>
		protected override void Awake ()
		{
		}

		protected override void Start ()
		{		
		}
		
		protected override void Update ()
		{
			// Nothing happens until UseSkill sets a start time.
			if( _startTime == 0f ) return;
			
			// Resetting before the expiry check and before new grants means a unit that left and
			// came back is buffed again from its restored attack.
			ResetTroopState();
			ResetHeroState();
			
			float diffTime = Time.time - _startTime;
			if( diffTime > this.lifeTime )
			{
				// Destroy(false) force-resets all bonuses and hides the range effect instead of
				// destroying it.
				Destroy(false);
				return;
			}
			
			
			//난입한 놈에게 버프를.
			List<Hero.BaseHeroObject> heroObjectList = _targetPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(transform.position, skillTable.range);
			for(int i=0; i<heroObjectList.Count; ++i)
			{
				// Only HeroObject instances are buffed; other BaseHeroObject kinds in range are
				// skipped.
				if( heroObjectList[i] is Hero.HeroObject )
				{
					Hero.HeroObject heroObject = heroObjectList[i] as Hero.HeroObject;
					if( !_affectedHeroObjectList.Contains(heroObject) )
					{
						CompHeroObject compHeroObject = heroObject.compHeroObject;
						if( compHeroObject != null )
						{
							ApplySkill(heroObject);
						}
					}
				}
			}
			
			List<Player.Troop.TroopObject> troopObjectList = _targetPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(transform.position, skillTable.range);
			for(int i=0; i<troopObjectList.Count; ++i)
			{
				if( !_affectedTroopObjectList.Contains( troopObjectList[i] ) )
				{
					CompTroopObject compTroopObject = troopObjectList[i].compTroopObject;
					if( compTroopObject != null )
					{
						ApplySkill(troopObjectList[i]);
					}
				}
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
		}
		
		void ApplySkill(Troop.TroopObject troopObject)
		{
			// The troop bonus comes from the table's base attack, not the current one. Example:
			// base 50 at rate 0.2 adds 10, so 60 becomes 70, and the map records the difference
			// after int truncation, which is 10.
			float increaseDamage = troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate;
			int beforeDamage = troopObject.attackDamage;
			troopObject.attackDamage = (int)(troopObject.attackDamage + increaseDamage);
			_troopBonusMap[troopObject] = troopObject.attackDamage - beforeDamage;
			troopObject.compTroopObject.PlayFlickerEffect();
			_affectedTroopObjectList.Add(troopObject);
		}
		
		void ApplySkill(BaseHeroObject heroObject)
		{
			// The hero bonus is based on the current attack, e.g. 100 becomes 120; the bonus is
			// kept so the reset takes back exactly that amount.
			int bonus = (int)(heroObject.attackDamage * skillTable.damageIncreaseRate);
			heroObject.attackDamage += bonus;
			_heroBonusMap[heroObject] = bonus;
			_affectedHeroObjectList.Add(heroObject);
		}
		void ResetTroopState(bool isForce = false)
		{
			// Walks backwards so RemoveAt does not shift entries not yet visited. Null entries are
			// left in the list.
			for(int i= _affectedTroopObjectList.Count-1; i>=0; --i)
			{
				Troop.TroopObject obj = _affectedTroopObjectList[i];
				if( obj != null )
				{
					float distance = Vector3.Distance(transform.position, obj.position);
					
					// Dead, out-of-range or force-released troops stop their flicker effect and
					// give back their recorded bonus.
					if( !obj.isAlive || distance > skillTable.range || isForce )
					{
						obj.compTroopObject.StopEffect();
						int troopBonus;
						if( _troopBonusMap.TryGetValue(obj, out troopBonus) )
						{
							obj.attackDamage -= troopBonus;
							_troopBonusMap.Remove(obj);
						}
						_affectedTroopObjectList.RemoveAt(i);
					}
				}
			}
		}
		
		void ResetHeroState(bool isForce = false)
		{
			for(int i= _affectedHeroObjectList.Count-1; i>=0; --i)
			{
				BaseHeroObject obj = _affectedHeroObjectList[i];
				if( obj != null )
				{
					float distance = Vector3.Distance(transform.position, obj.position);
					
					// Heroes follow the same release rule as troops, without an effect to stop.
					if( !obj.isAlive || distance > skillTable.range || isForce )
					{
						int heroBonus;
						if( _heroBonusMap.TryGetValue(obj, out heroBonus) )
						{
							obj.attackDamage -= heroBonus;
							_heroBonusMap.Remove(obj);
						}
						_affectedHeroObjectList.RemoveAt(i);
					}
				}
			}
		}
		
	}
}
