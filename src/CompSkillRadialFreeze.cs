/*
 * Freezes enemy defense buildings, troops and heroes inside a radius around the cast point for the
 * skill's lifetime, then releases them all. UseSkill starts the timer and applies one pulse at
 * once. Update then repeats the pulse roughly every INTERVAL seconds until lifeTime passes, at
 * which point it unfreezes everything, hides the range marker and deactivates its own game object.
 * Three dictionaries keyed by object id remember what has been frozen, so the effect and the FSM
 * transition happen once per object, and _effectList holds every spawned effect for despawning.
 * Destroy and OnDestroy also unfreeze, so frozen units are released however the skill ends.
 */
using UnityEngine;
using Player.Skill;
using System.Collections.Generic;
using Player;
using Player.Bg;
using Player.Troop;
using Player.Hero;
using Player.Hero.FSM;

public class CompSkillRadialFreeze : CompSkillObject
{
	/// <summary>
	/// Spacing between freeze pulses, in seconds.
	/// </summary>
	private const float INTERVAL = 0.05f;

    public float lifeTime { get; private set; }
    
	// ====================================
	// member field
	private PlayerData _myPlayerData = null;
	private float _startTime = 0f;
	private float _intervalDeltaTime = 0f;
	private GameObject _rangeEffectGo = null;
	private SkillRadialFreezeTable _skillTable = null;
	
	private List<GameObject> _effectList = new List<GameObject>();
	
	/// <summary>
	/// Entries are keyed by id, so an object seen on many pulses is entered only once. Entries are
	/// never removed when an object leaves range, so it stays frozen until UnfreezeAll runs.
	/// </summary>
	private Dictionary<string, BgObject> _freezedBgObjects = new Dictionary<string, BgObject>();
	private Dictionary<string, TroopObject> _freezedTroopObjects = new Dictionary<string, TroopObject>();
	private Dictionary<string, HeroObject> _freezedHeroObjects = new Dictionary<string, HeroObject>();

    public GameObject skillRangeEffectGo;
    public string troopJEffectName;
	
    public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable)
    {
        base.Init(heroObject, skillTable);
		_skillTable = skillTable as SkillRadialFreezeTable;
        _myPlayerData = heroObject.heroData.playerData;
        if (Main.instance.gameMode != Main.GameModeType.BUILD)
        {
			// For 피스풀모드(readonly 모드)
        	if (skillRangeEffectGo != null)
			{
	        	_rangeEffectGo = Instantiate(skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
		
				// The marker spans freezeRange on x and z and keeps a height of 1.
				_rangeEffectGo.transform.localScale = new Vector3(_skillTable.freezeRange, 1f, _skillTable.freezeRange);
				_rangeEffectGo.SetActive(false);
			}
        }
    }
    
	public override void Arrange()
	{
		base.Arrange();
		
		lifeTime = _skillTable.lifeTime;
	}
        
        
	public override void Destroy(bool forceDestruction = true)
	{
		// Everything is unfrozen and all effects are despawned before base.Destroy runs.
		UnfreezeAll();
		
		if (_rangeEffectGo != null)
		{
			if (forceDestruction)
			{
				Destroy(_rangeEffectGo);
			}
			else
			{
			    _rangeEffectGo.SetActive(false);
			}
		}
		
		base.Destroy(forceDestruction);
	}


	// ====================================
	// unitycallback
	protected override void Awake()
	{
		// default awake function is need not to execute
	}

	protected override void Start()
	{
		// default start function is need not to execute
	}

	protected override void Update ()
	{
		if (_startTime == 0f)
		{
			return;
		}
		
        float deltaTime = Time.time - _startTime;
		if (deltaTime > lifeTime)
		{
			// ApplySkill(false) goes straight to UnfreezeAll. Deactivating the game object stops
			// further Update calls, so this branch runs once per use.
			ApplySkill(false);

			if (_rangeEffectGo != null)
			{
				_rangeEffectGo.SetActive(false);
			}
			
			gameObject.SetActive(false);
			
		}
		else
		{
			// Frame time accumulates until it reaches INTERVAL, then resets. With 0.02 s frames
			// the accumulator reaches 0.06 after three frames and the pulse fires on the fourth,
			// so pulses come every 0.08 s rather than every 0.05 s.
			if (_intervalDeltaTime >= INTERVAL)
			{
				_intervalDeltaTime = 0f;
				
				ApplySkill(true);
			}
			else
			{
				_intervalDeltaTime += Time.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Unity calls this when the object is destroyed; routing it to Destroy(true) releases any
	/// units that are still frozen.
	/// </summary>
	public void OnDestroy()
	{
		Destroy(true);
	}
	
	public override void UseSkill(Vector3 pos)
	{
		base.UseSkill(pos);
		
		_startTime = Time.time;
		// The accumulator is reset so the first timed pulse follows the immediate one below.
		_intervalDeltaTime = 0f;
		
		if (_rangeEffectGo != null)
		{
			_rangeEffectGo.transform.position = pos;
        	_rangeEffectGo.SetActive(true);
		}
		// This immediate pulse freezes targets on the same frame the skill is cast.
		ApplySkill(true);
	}
	
	/// <summary>
	/// False releases everything. True freezes in-range targets, and since that same flag is
	/// written to each IsFreeze, it is always true on that path.
	/// </summary>
	protected void ApplySkill(bool bValue)
	{
		if (bValue == false)
		{
			UnfreezeAll();
			return;
		}
		
		
		// Targets come from the enemy player's data. The count checks skip the range queries when
		// nothing is deployed.
		if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
		{
			List<BgObject> bgObjects = 
					_myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(
					transform.position, 
					_skillTable.freezeRange, 
					true);
			
			if (bgObjects != null)
			{
			    foreach (BgObject bgObject in bgObjects)
			    {
					if (bgObject == null || bgObject.compBgObject == null)
						continue;

					// Only buildings whose component is a CompBgDefense are frozen, so every entry
					// added to _freezedBgObjects holds one, which UnfreezeAll relies on when it
					// casts.
					if (!(bgObject.compBgObject is CompBgDefense))
						continue;
			        	
	            	(bgObject.compBgObject as CompBgDefense).IsFreeze = bValue;
					// IsFreeze is reasserted on every pulse, but the effect is spawned only the
					// first time. It is placed at the building's centerPoint rather than its
					// object position.
					if (!_freezedBgObjects.ContainsKey(bgObject.id))
					{
						_freezedBgObjects.Add(bgObject.id, bgObject);
						
						GameObject effectGo = AddEffect(bgObject.compBgObject.gameObject);
						if (effectGo)
						{
							effectGo.transform.position = bgObject.compBgObject.centerPoint;
						}
					}
			    }
			}
		}

		if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0)
		{
			List<TroopObject> troopObjectsOrderByDistance = 
					_myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(
					transform.position, 
					_skillTable.freezeRange);
			
			if (troopObjectsOrderByDistance != null)
			{
				foreach (TroopObject troopObject in troopObjectsOrderByDistance)
				{
					if (troopObject == null || troopObject.compTroopObject == null)
						continue;
					
				    troopObject.compTroopObject.IsFreeze = bValue;
				    // The first time a troop is seen, it gets an effect and is forced into the
				    // FREEZE state; later pulses only reassert IsFreeze.
				    if (!_freezedTroopObjects.ContainsKey(troopObject.id))
					{
						AddEffect(troopObject.troopGo);
						
						_freezedTroopObjects.Add(troopObject.id, troopObject);
						troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.FREEZE, true);
					}
				}
			}
		}
		
		if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0)
		{
			List<HeroObject> heroObjectsOrderByDistance = 
					_myPlayerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance(
					transform.position, 
					_skillTable.freezeRange);
				
			if (heroObjectsOrderByDistance != null)
			{
				foreach (HeroObject heroObject in heroObjectsOrderByDistance)
				{
					if (heroObject == null || heroObject.compHeroObject == null)
						continue;
					
				    heroObject.compHeroObject.isFreeze = bValue;
				    if (!_freezedHeroObjects.ContainsKey(heroObject.id))
					{
						// Heroes use the lower-case isFreeze and their own FREEZE transition.
						heroObject.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.FREEZE, true);
						
						_freezedHeroObjects.Add(heroObject.id, heroObject);
						AddEffect(heroObject.heroObjectGo);
					}
				}
			}
		}
	}
	
	private void UnfreezeAll()
	{
		RemoveAllEffect();
		
		// Buildings only have IsFreeze cleared; they get no state transition.
		foreach (KeyValuePair<string, BgObject> pair in _freezedBgObjects)
		{
            BgObject bgObject = pair.Value;

	        (bgObject.compBgObject as CompBgDefense).IsFreeze = false;
	    }
	
	    _freezedBgObjects.Clear();
	
	
		// ---------------------
	
	    foreach (KeyValuePair<string, TroopObject> pair in _freezedTroopObjects)
		{
			TroopObject troopObject = pair.Value;
			
			troopObject.compTroopObject.IsFreeze = false;
			// Troops and heroes are sent LOST_TARGET so they choose a new target once thawed.
			troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, true);
		}
		
		_freezedTroopObjects.Clear();
		
		// ---------------------
		
	    foreach (KeyValuePair<string, HeroObject> pair in _freezedHeroObjects)
		{
			HeroObject heroObject = pair.Value;
			
			heroObject.compHeroObject.isFreeze = false;
			heroObject.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, true);
		}
		
		_freezedHeroObjects.Clear();
	}
	
	protected GameObject AddEffect(GameObject go)
	{
		GameObject jEffectGo = JEffect.instance.Play(
			this.troopJEffectName, 
			go.transform.position + new Vector3(0f, 0.2f, 0f), 
			Quaternion.identity, 
			Vector3.one);

		if (jEffectGo == null)
		{
			return null;
		}
		
		// Parenting the effect to the target keeps it following the target. A null return, when
		// JEffect spawns nothing, is checked by the building branch before it positions the
		// effect.
		jEffectGo.transform.parent = go.transform;
		
		_effectList.Add(jEffectGo);
		
		return jEffectGo;
	}
	
	/// <summary>
	/// Despawns each recorded effect, skipping any that Unity has already destroyed, then clears
	/// the list.
	/// </summary>
	protected void RemoveAllEffect()
	{
		foreach (GameObject effect in _effectList)
		{
			if (effect != null)
			{
				JPool.instance.Despawn(effect);
			}
		}
		
		_effectList.Clear();
	}
}
