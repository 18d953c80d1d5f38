/*
 * Raises the attack damage of the caster's own troops and heroes while they stand within a radius
 * of the point where the skill is used, and takes the bonus back when they leave that radius, die
 * or the skill ends. Init reads the table and prepares a hidden range marker, and Arrange copies
 * the lifetime. UseSkill records the start time and shows the marker; Update does nothing until
 * that has happened. Each frame, Update first releases units that are out of range or dead, then
 * gives the bonus to in-range units that are not yet tracked. The two dictionaries record which
 * units currently carry the bonus.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Skill;
using Player.Hero;
using Player.Troop;

public class CompSkillRadialDamageUp : CompSkillObject
{
    /// <summary>
    /// Seconds after UseSkill before the buff expires. Arrange sets it from the table, so Arrange
    /// must run before Update compares against it.
    /// </summary>
    public float lifeTime { get; private set; }
    
	// ====================================
	// member field
	private Player.PlayerData _targetPlayerData = null;
	/// <summary>
	/// Zero means the skill has not been used yet; Update returns at once until UseSkill sets it.
	/// </summary>
	private float _startTime = 0f;
	private GameObject _rangeEffectGo = null;
    private SkillRadialDamageUpTable skillTable = null;
    
    public GameObject skillRangeEffectGo;
    public string troopJEffectName;

    /// <summary>
    /// A key's presence marks a troop as buffed. The value is the pooled effect attached to it, or
    /// null when none spawned. Each key must leave through ResetTroopState so that its bonus is
    /// subtracted exactly once.
    /// </summary>
    public Dictionary<TroopObject, GameObject> troopEffectList = new Dictionary<TroopObject, GameObject>();
    public Dictionary<HeroObject, GameObject> heroEffectList = new Dictionary<HeroObject, GameObject>();
    
    public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable)
    {
        base.Init(heroObject, skillTable);
		// The cast yields null if the table is of another type, and range and lifeTime are read
		// from this field later.
		this.skillTable = skillTable as SkillRadialDamageUpTable;
		
        // Targets come from the caster's own player data, so this skill buffs allies rather than
        // enemies.
        _targetPlayerData = heroObject.heroData.playerData;
        // In BUILD mode no range marker is created and _rangeEffectGo stays null; every later use
        // of it checks for null.
        if (Main.instance.gameMode != Main.GameModeType.BUILD)
        {
			// For 피스풀모드(readonly 모드)
	        if (skillRangeEffectGo == null)
	        {
	        	return;
	        }
		
	        _rangeEffectGo = Instantiate(skillRangeEffectGo, Vector3.zero, Quaternion.identity) as GameObject;
		
	        // The marker is scaled uniformly by range on all three axes, so a range of 4 gives a
	        // scale of (4, 4, 4).
	        _rangeEffectGo.transform.localScale = new Vector3(this.skillTable.range, this.skillTable.range, this.skillTable.range);
			_rangeEffectGo.SetActive(false);
        }
    }
    
	public override void Arrange()
	{
		base.Arrange();
		
		lifeTime = skillTable.lifeTime;
	}
        
        
	public override void Destroy(bool forceDestruction = true)
	{
		base.Destroy(forceDestruction);
		
        // A forced reset subtracts the bonus from every tracked unit regardless of distance and
        // empties both dictionaries, so no unit keeps the extra damage after the skill ends.
        ResetTroopState(true);
        ResetHeroState(true);
		
		if (_rangeEffectGo != null)
		{
			// True destroys the marker. False only hides it, so a later UseSkill can show it
			// again.
			if (forceDestruction)
			{
				Destroy(_rangeEffectGo);
			}
			else
			{
			    _rangeEffectGo.SetActive(false);
			}
		}
		
		RemoveAllEffect();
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
		
		// The release pass runs before the apply pass, so the dictionaries hold only still-valid
		// units when ContainsKey is checked below. A unit released earlier can be buffed again
		// once it re-enters range.
		ResetTroopState();
		ResetHeroState();
		
        float deltaTime = Time.time - _startTime;
		// Once the lifetime has passed, Destroy(false) strips all bonuses and hides the marker
		// instead of destroying it.
		if (deltaTime > this.lifeTime)
		{
			Destroy(false);
		}
        else
        {
            // The ContainsKey check stops the bonus from stacking on the same troop every frame.
            IEnumerable<TroopObject> troopObjectOrderByDistance = _targetPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(this.transform.position, this.skillTable.range);
            foreach (TroopObject troopObject in troopObjectOrderByDistance)
            {
                if (!troopEffectList.ContainsKey(troopObject))
                {
                    this.ApplySkill(troopObject);
                }
            }

            // This query returns a single hero or null, so at most one hero can gain the bonus per
            // frame.
            HeroObject heroObject = _targetPlayerData.heroData.GetAliveDeployedHeroObjectOrderByDistance(this.transform.position, this.skillTable.range);
            if (heroObject != null)
            {
                // GUARD : 광역기가 걸리지 않은 영웅면 진행
                if (heroEffectList.ContainsKey(heroObject) == false)
                {
                    this.ApplySkill(heroObject);
                }
            }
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
	}

    private void ApplySkill(TroopObject troopObject)
    {
        // The bonus is computed from the table's base attack damage, not the current attackDamage,
        // so it does not compound. For example, a base of 40 at a rate of 0.25 adds 10.
        float increaseDamage = troopObject.troopProductTable.attackDamage * this.skillTable.damageIncreaseRate;
        // The bonus is truncated to int before it is added, so add and remove always move attack
        // damage by the same whole amount.
        troopObject.attackDamage = troopObject.attackDamage + (int)increaseDamage;
        
        PlayEffect(troopObject);
        if (!troopEffectList.ContainsKey(troopObject))
        {
            troopEffectList.Add(troopObject, null);
        }
    }
    
    private void ApplySkill(HeroObject heroObject)
    {
        float increaseDamage = heroObject.heroProductTable.attackDamage * this.skillTable.damageIncreaseRate;
        // Heroes follow the same rule: the bonus comes from the hero product table's damage and is
        // truncated.
        heroObject.attackDamage = heroObject.attackDamage + (int)increaseDamage;
        
        PlayEffect(heroObject);
        if (!heroEffectList.ContainsKey(heroObject))
        {
            heroEffectList.Add(heroObject, null);
        }
    }
    
    private void ResetTroopState(bool isForce = false)
    {
        List<TroopObject> removeTargetList = new List<TroopObject>();
        
        foreach (KeyValuePair<TroopObject, GameObject> pair in this.troopEffectList)
        {
            bool isRelease = isForce;
            if (!isForce)
            {
                // A unit is released when it is farther than range from this object or no longer
                // alive. A dead unit still has its bonus subtracted.
                float distance = Vector3.Distance(this.transform.position, pair.Key.position);
                if (distance > this.skillTable.range || !pair.Key.isAlive)
                {
                    isRelease = true;
                }
            }
            if (isRelease)
            {
                // For example, a base damage of 50 at a rate of 0.15 gives 7.5, so 7 comes off,
                // matching the 7 that was added.
                float decreaseDamage = pair.Key.troopProductTable.attackDamage * this.skillTable.damageIncreaseRate;
                pair.Key.attackDamage = pair.Key.attackDamage - (int)decreaseDamage;
                
                if (pair.Value != null)
                {
                    pair.Value.SetActive(false);
                    JPool.instance.Despawn(pair.Value);
                }

                // Keys are collected here and removed after the loop, because a Dictionary cannot
                // be modified while it is being enumerated.
                removeTargetList.Add(pair.Key);
            }
        }
        
        foreach (TroopObject removeTarget in removeTargetList)
        {
            this.troopEffectList.Remove(removeTarget);
        }
    }
    
    private void ResetHeroState(bool isForce = false)
    {
        List<HeroObject> removeTargetList = new List<HeroObject>();
        
        foreach (KeyValuePair<HeroObject, GameObject> pair in this.heroEffectList)
        {
            bool isRelease = isForce;
            if (!isForce)
            {
                float distance = Vector3.Distance(this.transform.position, pair.Key.position);
                if (distance > this.skillTable.range || !pair.Key.isAlive)
                {
                    isRelease = true;
                }
            }
            
            if (isRelease)
            {
                float decreaseDamage = pair.Key.heroProductTable.attackDamage * this.skillTable.damageIncreaseRate;
                pair.Key.attackDamage = pair.Key.attackDamage - (int)decreaseDamage;
                
                if (pair.Value != null)
                {
                    pair.Value.SetActive(false);
                    JPool.instance.Despawn(pair.Value);
                }

                removeTargetList.Add(pair.Key);
            }
        }
        
        foreach (HeroObject removeTarget in removeTargetList)
        {
            this.heroEffectList.Remove(removeTarget);
        }
    }

    private void PlayEffect(TroopObject troopObject)
    {
		GameObject jEffectGo = JEffect.instance.Play(
			this.troopJEffectName, 
			troopObject.position + new Vector3(0f, 0.2f, 0f), 
			Quaternion.identity, 
			Vector3.one);

		if (jEffectGo == null)
		{
			return;
		}
		
		// Parenting the effect to the troop's transform makes it follow the troop as it moves.
		jEffectGo.transform.parent = troopObject.transformTroop;
		
		// Registered here when the effect spawned; if JEffect returns null, ApplySkill registers
		// the unit with no effect so it is still tracked.
		this.troopEffectList.Add(troopObject, jEffectGo);
    }
    
    private void PlayEffect(HeroObject heroObject)
    {
		GameObject jEffectGo = JEffect.instance.Play(
			this.troopJEffectName, 
			heroObject.position + new Vector3(0f, 0.2f, 0f), 
			Quaternion.identity, 
			Vector3.one);

		if (jEffectGo == null)
		{
			return;
		}
		
		// Heroes use the same effect name as troops, parented to transformHero.
		jEffectGo.transform.parent = heroObject.transformHero;
		
		this.heroEffectList.Add(heroObject, jEffectGo);
    }
    
	/// <summary>
	/// This despawns attached effects and clears both dictionaries without touching attackDamage.
	/// It must run only after the reset passes have taken the bonuses back, as Destroy does;
	/// otherwise units would keep the bonus.
	/// </summary>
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
        
		// -------------------
        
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
}
