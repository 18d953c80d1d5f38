/*
 * Each frame, finds the hero's live deployed troops within the skill's range and sets the attack
 * damage of each qualifying one. Troops whose current target is plunderable get their table damage
 * raised by the damage increase rate, and the rest get plain table damage. An affected-troop list
 * makes each troop's visual effect start once on entry, and it drives resetting damage and effect
 * when a troop leaves range or dies. Init must run before Update because it supplies the hero and
 * the table. An optional range marker is spawned hidden, scaled to the range, and shown by
 * LateUpdate once the hero is deployed.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Skill;
using Player.Troop;
using Player.Hero;
using Player.Bg.Interface;

public class CompSkillStealAura : CompSkillObject
{
    SkillStealAuraTable skillTable;
    GameObject _passiveRangeEffectGo;
    
    /// <summary>
    /// Troops whose effect has been started and not yet stopped; a troop is listed at most once
    /// because PlayEffect is only called when it is absent.
    /// </summary>
    List<TroopObject> _affectedTroopObjects = new List<TroopObject>();
    
    public override void Init (HeroObject heroObject, SkillCommonTable skillTable)
    {
        base.Init (heroObject, skillTable) ;
        this.skillTable = skillTable as SkillStealAuraTable;
        
        if (IsShowPassiveRangeEffect() && !string.IsNullOrEmpty(skillTable.skillResourcePath)) {
            var loadedGameObject = ResourceManager.instance.LoadResource<GameObject>( skillTable.skillResourcePath );
            if( loadedGameObject != null )
            {
                _passiveRangeEffectGo = Instantiate( loadedGameObject, heroObject.position, Quaternion.identity) as GameObject;
                if( _passiveRangeEffectGo == null ) 
                    return;

                if(heroObject.compHeroObject == null) {
                    return;
                }

                // X and Z follow the range while Y stays 1, so for range 3 the marker's scale is
                // (3, 1, 3).
                Vector3 scale = new Vector3(this.skillTable.range, 1.0f, this.skillTable.range);
                _passiveRangeEffectGo.transform.localScale = scale;
                // Kept hidden until LateUpdate sees the hero deployed.
                _passiveRangeEffectGo.SetActive(false);
            }
        }
    }
    
    public override void Arrange ()
    {
        base.Arrange ();
    }

    protected override void Update ()
    {
        // Runs before the scan so troops that left range or died since the last frame go back to
        // table damage first.
        ResetTroopState();
        
        var deployedObjects = heroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(heroObject.position, skillTable.range);
        foreach (var deployedObject in deployedObjects) {
            if (!IsTargetQualified(deployedObject)) {
                continue;
            }

            var isResourceTypeTarget = deployedObject.compTroopObject.targetObject is IBgPlunderable;
            // Damage is recomputed from the table value every frame rather than added to, so a
            // troop whose target changes between plunderable and not switches cleanly between
            // boosted and base damage.
            ApplySkill(deployedObject, isResourceTypeTarget);

            // The list check starts the effect only on the first frame a troop is in range.
            if (!_affectedTroopObjects.Contains(deployedObject)) {
                PlayEffect(deployedObject);
            }
        }
    }
    
    void LateUpdate()
    {
        // Follows the hero's transform every frame and turns the marker on the first time the hero
        // is seen deployed.
        if (_passiveRangeEffectGo != null && heroObject.isDeployed ) {
            _passiveRangeEffectGo.transform.position = heroObject.compHeroObject.transform.position;
            if (!_passiveRangeEffectGo.activeSelf) {
                _passiveRangeEffectGo.SetActive(true);
            }
        }
    }
    
    protected void OnDestroy () 
    {
        // ResetTroopState releases troops that left range or died, then RemoveAllEffect releases
        // the ones still inside.
        ResetTroopState();
        RemoveAllEffect();
        if (_passiveRangeEffectGo != null)
        {
            Destroy( _passiveRangeEffectGo );
        }
    }

    void ResetTroopState ()
    {
        // Walks backward so RemoveAt does not shift an unvisited element into the current index.
        for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--) {
            TroopObject affectedObject = _affectedTroopObjects[i];
            float distance = Vector3.Distance(heroObject.position, affectedObject.position);
            if (distance > skillTable.range || !affectedObject.isAlive) {
                affectedObject.attackDamage = affectedObject.troopProductTable.attackDamage;
                affectedObject.compTroopObject.StopEffect();
                _affectedTroopObjects.RemoveAt(i);
            }
        }
    }
    
    void ApplySkill (TroopObject troopObject, bool isResourceTypeTarget)
    {
        // Example: table damage 100 and rate 0.25 give (int)(100 * 1.25) = 125; the cast drops any
        // fraction.
        troopObject.attackDamage = isResourceTypeTarget ? (int)(troopObject.troopProductTable.attackDamage * (1.0f + skillTable.damageIncreaseRate)) : troopObject.troopProductTable.attackDamage;
    }

    void PlayEffect (TroopObject troopObject)
    {
        _affectedTroopObjects.Add(troopObject);
        troopObject.compTroopObject.PlayEffect();
    }

    void RemoveAllEffect ()
    {
        for (int i = 0; i < _affectedTroopObjects.Count; i++) {
            _affectedTroopObjects[i].attackDamage = _affectedTroopObjects[i].troopProductTable.attackDamage;
            _affectedTroopObjects[i].compTroopObject.StopEffect();
        }
        _affectedTroopObjects.Clear();
    }
}
