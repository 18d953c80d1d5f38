/*
 * Heals the caster's own troops and heroes inside a radius around the cast point, in pulses, for
 * the skill's lifetime. UseSkill starts the timer, shows the range marker and heals once straight
 * away. Update then calls IntervalHeal whenever accumulated frame time reaches timeBetweenPulses,
 * after first dropping effects from targets that left range or died. The two dictionaries track
 * only which targets have a visible effect attached; healing is applied to whatever the range
 * queries return on each pulse. When lifeTime passes, Update deactivates the object and despawns
 * all effects.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Skill;
using Player.Bg;
using Player.Troop;
using Player.Hero;

public class CompSkillRadialHeal : CompSkillObject
{
    public float lifeTime { get; private set; }
    
	// ====================================
	// member field
	private Player.PlayerData _targetPlayerData = null;
	private float _startTime = 0f;
	/// <summary>
	/// Seconds between heal pulses, copied from the table in Arrange.
	/// </summary>
	private float _intervalTime = 0f;
	private float _intervalDeltaTime = 0f;
	private GameObject _rangeEffectGo = null;
    private SkillRadialHealTable skillTable = null;
    private IEnumerable<TroopObject> troopObjects;
    
    public GameObject skillRangeEffectGo;
    public string troopJEffectName;
    
    public Dictionary<TroopObject, GameObject> troopEffectList = new Dictionary<TroopObject, GameObject>();
    public Dictionary<HeroObject, GameObject> heroEffectList = new Dictionary<HeroObject, GameObject>();

    public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable)
    {
        base.Init(heroObject, skillTable);
		this.skillTable = skillTable as SkillRadialHealTable;
		
        // The caster's own player data is used, so this heals allies.
        _targetPlayerData = heroObject.heroData.playerData;
        if (Main.instance.gameMode != Main.GameModeType.BUILD)
        {
			// For 피스풀모드(readonly 모드)
	        if (skillRangeEffectGo != null)
	        {
	        	_rangeEffectGo = Instantiate(skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
		
				// The marker spans range on x and z and keeps a height of 1.
				_rangeEffectGo.transform.localScale = new Vector3(this.skillTable.range, 1f, this.skillTable.range);
				_rangeEffectGo.SetActive(false);
			}
        }
    }
    
	public override void Arrange()
	{
		base.Arrange();
		
		lifeTime = skillTable.lifeTime;
		_intervalTime = skillTable.timeBetweenPulses;
	}
	
	/// <summary>
	/// Unity calls this on destruction; Destroy(true) despawns the effects and destroys the marker.
	/// </summary>
	public void OnDestroy()
	{
		Destroy(true);
	}
	
	public override void Destroy(bool forceDestruction = true)
	{
		base.Destroy(forceDestruction);

		RemoveAllEffect();
		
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
		// On expiry, deactivating the object stops Update. Health already granted is not undone.
		if (deltaTime > lifeTime)
		{
		    gameObject.SetActive(false);
		    
		    if (_rangeEffectGo != null)
		    {
		    	_rangeEffectGo.SetActive(false);
		    }
			
			RemoveAllEffect();
			return;
		}

		// Effects are cleaned up before the pulse, so a target that returns to range gets a fresh
		// effect on the next pulse that reaches it.
		RemoveEffectFromOutOfRangeTarget();
		
		// With timeBetweenPulses of 1 and 0.25 s frames, the accumulator reaches 1.0 on the fourth
		// frame and the heal fires on the fifth. A value of 0 heals every frame, since 0 >= 0.
		if (_intervalDeltaTime >= _intervalTime)
		{
			_intervalDeltaTime = 0f;
			IntervalHeal();
		}
		else
		{
			_intervalDeltaTime += Time.deltaTime;
		}
	}
	
    public override void UseSkill(Vector3 pos)
    {
		base.UseSkill(pos);
		
        _startTime = Time.time;
		if (_rangeEffectGo != null)
		{
			_rangeEffectGo.transform.position = pos;
        	_rangeEffectGo.SetActive(true);
        }
        
		_intervalDeltaTime = 0f;
        // This heals immediately on cast, and the accumulator reset above schedules the next pulse
        // from now.
        IntervalHeal();
    }
	
    private void IntervalHeal()
    {
		// The count checks skip the range queries when nothing is deployed.
		if (_targetPlayerData.troopData.deployedTroopObjectCount > 0)
		{
			IntervalHealTroop();
		}
		
		if (_targetPlayerData.heroData.deployedHeroObjectCount > 0)
		{
			IntervalHealHero();
		}		
	}
	
	private void IntervalHealTroop()
	{
        IEnumerable<TroopObject> troopObjectOrderByDistance = 
				_targetPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(
				transform.position, 
				skillTable.range);
			
		foreach (TroopObject troopObject in troopObjectOrderByDistance)
		{
            // Healing is truncated, then hp is clamped. With hp 90, maxHp 100 and healingPerPulse
            // 25.7, 25 is added to give 115, which clamps to 100.
            troopObject.hp = Mathf.Clamp(troopObject.hp + (int)skillTable.healingPerPulse, 0, troopObject.maxHp);

            PlayEffect(troopObject);                
		}
	}
	
	private void IntervalHealHero()
	{
		// Heroes come from a different query than troops, one named for ground heroes, and a null
		// result is skipped.
		List<HeroObject> heroObjectsOrderByDistance = 
				_targetPlayerData.heroData.GetAliveDeployedGroundHeroObjectsOrderByDistance(
				transform.position, 
				skillTable.range);
		
		if (heroObjectsOrderByDistance != null)
		{
		    foreach (HeroObject heroObject in heroObjectsOrderByDistance)
		    {
				heroObject.hp = Mathf.Clamp(heroObject.hp + (int)skillTable.healingPerPulse, 0, heroObject.maxHp);
	
				PlayEffect(heroObject);		        
		    }
		}
	}
	
	private void PlayEffect(TroopObject troopObject)
	{
		// A target gets an effect only once while it is tracked, but it is still healed on every
		// pulse.
		if (troopEffectList.ContainsKey(troopObject))
		{
			return;
		}
		
		GameObject jEffectGo = JEffect.instance.Play(
			this.troopJEffectName, 
			troopObject.position + new Vector3(0f, 0.2f, 0f), 
			Quaternion.identity, 
			Vector3.one);

		if (jEffectGo == null)
		{
			return;
		}
		
		jEffectGo.transform.parent = troopObject.transformTroop;
		
		troopEffectList.Add(troopObject, jEffectGo);
	}

	private void PlayEffect(HeroObject heroObject)
	{
		if (heroEffectList.ContainsKey(heroObject))
		{
			return;
		}
		
		GameObject jEffectGo = JEffect.instance.Play(
			this.troopJEffectName, 
			heroObject.position + new Vector3(0f, 0.2f, 0f), 
			Quaternion.identity, 
			Vector3.one);

		if (jEffectGo == null)
		{
			return;
		}
		
		// The hero effect is parented to the transform of compHeroObject.
		jEffectGo.transform.parent = heroObject.compHeroObject.transform;
		
		heroEffectList.Add(heroObject, jEffectGo);
	}
	
	private void RemoveAllEffect()
	{
        foreach (KeyValuePair<TroopObject, GameObject> pair in troopEffectList)
        {
            if (pair.Value != null)
            {
                pair.Value.SetActive(false);
				JPool.instance.Despawn(pair.Value);
            }
        }
        
        troopEffectList.Clear();

		// ----------------------------
		
        foreach (KeyValuePair<HeroObject, GameObject> pair in heroEffectList)
        {
            if (pair.Value != null)
            {
                pair.Value.SetActive(false);
				JPool.instance.Despawn(pair.Value);
            }
        }
        
        heroEffectList.Clear();
	}

	/// <summary>
	/// Like the release passes in the damage skill, but this touches only effects and never changes
	/// hp.
	/// </summary>
	private void RemoveEffectFromOutOfRangeTarget()
	{
		// ----------------------------
		// troop
		List<TroopObject> removeTargetList = new List<TroopObject>();

        foreach (KeyValuePair<TroopObject, GameObject> pair in troopEffectList)
        {
            float distance = Vector3.Distance(transform.position, pair.Key.position);
            if (distance > skillTable.range || !pair.Key.isAlive)
            {
                if (pair.Value != null)
                {
                    pair.Value.SetActive(false);
					JPool.instance.Despawn(pair.Value);
                }

                removeTargetList.Add(pair.Key);
            }
        }
        
        // Removal is deferred until after the loop, because the dictionary cannot change while it
        // is being enumerated.
        foreach (TroopObject removeTarget in removeTargetList)
        {
            troopEffectList.Remove(removeTarget);
        }
		
		// ----------------------------
		// hero
		List<HeroObject> heroRemoveTargetList = new List<HeroObject>();

        foreach (KeyValuePair<HeroObject, GameObject> pair in heroEffectList)
        {
            float distance = Vector3.Distance(transform.position, pair.Key.position);
            if (distance > skillTable.range || !pair.Key.isAlive)
            {
                if (pair.Value != null)
                {
                    pair.Value.SetActive(false);
					JPool.instance.Despawn(pair.Value);
                }

                heroRemoveTargetList.Add(pair.Key);
            }
        }
        
        foreach (HeroObject removeTarget in heroRemoveTargetList)
        {
            heroEffectList.Remove(removeTarget);
        }
	}
}
