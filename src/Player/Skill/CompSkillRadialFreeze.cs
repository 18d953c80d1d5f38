/*
 * Freezes enemy defensive background objects, troops and heroes inside a radius for a fixed
 * lifetime. UseSkill freezes whatever is in range at once. Update repeats the scan roughly every
 * 0.05 seconds, so units that walk in later are caught too. Frozen objects are kept in id-keyed
 * dictionaries; each is added once, and that is when troops and heroes get their FREEZE
 * transition. When the lifetime ends, or on Destroy, UnfreezeAll clears every flag, sends troops
 * and heroes a LOST_TARGET transition and empties the dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Player.Skill
{
	using Player.Bg;
	using Player.Hero;
	using Player.Troop;
	using Player.Skill;
	
	public class CompSkillRadialFreeze : CompSkillObject
	{
		/// <summary>
		/// Seconds between rescans of the freeze area.
		/// </summary>
		private const float INTERVAL = 0.05f;
		public GameObject skillRangeEffectGo;
		
		private PlayerData _myPlayerData;
		private float _startTime;
		private float _intervalDeltaTime;
		private GameObject _rangeEffectGo;
		
		private SkillRadialFreezeTable _skillTable;
		private BaseHeroObject _baseHeroObject;
		private int deltaRange;
		
		/// <summary>
		/// Keyed by object id, so each object is recorded, and given its FREEZE transition, only
		/// once per cast. Once recorded, an object stays frozen until UnfreezeAll, even if it
		/// leaves the range.
		/// </summary>
		private Dictionary<string, BgObject> _freezedBgObjects = new Dictionary<string, BgObject>();
		private Dictionary<string, TroopObject> _freezedTroopObjects = new Dictionary<string, TroopObject>();
		private Dictionary<string, BaseHeroObject> _freezedHeroObjects = new Dictionary<string, BaseHeroObject>();
		
		public float lifeTime
		{ get; private set; }
		
		public override void Init (BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
		{
			base.Init(baseHeroObject, skillTable);
			_skillTable = skillTable as SkillRadialFreezeTable;
			_myPlayerData = baseHeroObject.heroData.playerData;
			_baseHeroObject = baseHeroObject;
			if( RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD && this.skillRangeEffectGo != null )
			{
				_rangeEffectGo = Instantiate(this.skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
				// Flat marker: x and z take the radius, and y stays at 1.
				_rangeEffectGo.transform.localScale = new Vector3(_skillTable.freezeRange, 1f, _skillTable.freezeRange);
				_rangeEffectGo.SetActive(false);
			}
			
			// Disc area from the radius: a freezeRange of 3 gives 3 * 3 * pi ≈ 28.27, which
			// truncates to 28.
			deltaRange = (int)(_skillTable.freezeRange * _skillTable.freezeRange * Mathf.PI);
		}
		
		public override void Arrange ()
		{
			base.Arrange ();
			this.lifeTime = _skillTable.lifeTime;
		}
		
		public override void Destroy (bool forceDestruction = true)
		{
			// Unfreezing before base.Destroy releases every held object, whether the range object
			// is then destroyed or only hidden.
			UnfreezeAll();
			if( _rangeEffectGo != null )
			{
				if( forceDestruction )
					Destroy(_rangeEffectGo);
				else
					_rangeEffectGo.SetActive(false);
			}
			
			base.Destroy (forceDestruction);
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
			
			// On expiry everything is released and this object deactivates itself, which stops
			// further Updates.
			if( diffTime > this.lifeTime )
			{
				ApplySkill(false);
				if( _rangeEffectGo != null )
				{
					_rangeEffectGo.SetActive(false);
				}
				gameObject.SetActive(false);
			}
			else if( _intervalDeltaTime >= INTERVAL )
			{
				// The timer counts up by frame time. It rescans on the first frame after reaching
				// 0.05 seconds, then restarts at zero.
				_intervalDeltaTime = 0f;
				ApplySkill(true);
			}
			else
			{
				_intervalDeltaTime += Time.deltaTime;
			}
			
		}
		
		public void OnDestroy()
		{
			Destroy(true);
		}

		public override void UseSkill (Vector3 pos)
		{
			base.UseSkill (pos);
			_startTime = Time.time;
			_intervalDeltaTime = 0f;
			
			if( _rangeEffectGo != null )
			{
				_rangeEffectGo.transform.position = pos;
				_rangeEffectGo.SetActive(true);
			}
			
			// Freezes targets in range right away instead of waiting for the first interval.
			ApplySkill(true);

		}
		
		protected void ApplySkill(bool bValue)
		{
			// False means release everything, not a rescan that clears flags.
			if( !bValue )
			{
				UnfreezeAll();
				return;
			}
			
			if( _myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0 )
			{
				List<Player.Bg.BgObject> bgList = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(this.transform.position, _skillTable.freezeRange, true);
				if( bgList != null )
				{
					foreach(Player.Bg.BgObject bg in bgList )
					{
						if( bg == null || bg.compBgObject == null ) continue;
						
						// Only defense-type background objects are frozen; other objects in range
						// are ignored.
						if( bg.compBgObject is Player.Bg.CompBgDefense )
						{
							(bg.compBgObject as Player.Bg.CompBgDefense).IsFreeze = bValue;
							if( _freezedBgObjects.ContainsKey(bg.id) == false )
								_freezedBgObjects.Add(bg.id, bg);
						}
					}
				}
			}
			
			if( _myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0 )
			{
				List<Troop.TroopObject> troopList = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(this.transform.position, _skillTable.freezeRange);
				if( troopList != null )
				{
					foreach(Troop.TroopObject troop in troopList )
					{
						if( troop == null ) continue;
						
						if( troop.compTroopObject != null )
						{
							// The flag is set on every scan, but the FSM transition happens only
							// when the troop is first recorded, so a frozen troop is not pushed
							// into FREEZE again.
							troop.compTroopObject.IsFreeze = bValue;
							if( _freezedTroopObjects.ContainsKey(troop.id) == false )
							{
								_freezedTroopObjects.Add(troop.id, troop);
								troop.compTroopObject.fsm.PerformTransition(Troop.FSM.TroopTransitionType.FREEZE, false);
							}
						}
					}
				}
			}
			
			if( _myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0 )
			{
				List<Hero.BaseHeroObject> heroList = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(this.transform.position, _skillTable.freezeRange);
				if( heroList != null )
				{
					foreach(Hero.BaseHeroObject hero in heroList )
					{
						if( hero == null ) continue;
						
						if( hero.compHeroObject != null )
						{
							hero.compHeroObject.isFreeze = bValue;
							if( _freezedHeroObjects.ContainsKey(hero.id) == false )
							{
								// Heroes follow the same once-per-cast FREEZE rule as troops.
								hero.compHeroObject.fsm.PerformTransition(Hero.FSM.HeroTransitionType.FREEZE, false);
								
								_freezedHeroObjects.Add(hero.id, hero);
							}
						}
						
					}
				}
			}
		}
		
		void UnfreezeAll()
		{
			// Every stored background object passed the CompBgDefense check when it was added, so
			// this cast holds for each entry.
			foreach( var kv in _freezedBgObjects )
			{	
				BgObject bg = kv.Value;
				(bg.compBgObject as Player.Bg.CompBgDefense).IsFreeze = false;
				
			}
			_freezedBgObjects.Clear();
			
			foreach( var kv in _freezedTroopObjects )
			{	
				TroopObject troop = kv.Value;
				troop.compTroopObject.IsFreeze = false;
				
				// LOST_TARGET sends unfrozen troops and heroes back to choosing a target. Units
				// without an FSM only have the flag cleared.
				if( troop.compTroopObject.fsm != null )
					troop.compTroopObject.fsm.PerformTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, true);
			}
			
			_freezedTroopObjects.Clear();
			
			foreach( var kv in _freezedHeroObjects )
			{	
				BaseHeroObject hero = kv.Value;
				hero.compHeroObject.isFreeze = false;
				
				if( hero.compHeroObject.fsm != null )
					hero.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, true);
			}
			
			_freezedHeroObjects.Clear();
		}
		
		
	}
}
