/*
 * Gives qualifying deployed troops in range a flat attack bonus once, when they enter, and takes
 * it back when they leave range or die. Damage is changed by adding and subtracting damageToAdd
 * rather than recomputed from a base. The affected-troop list is therefore what keeps a troop from
 * being boosted twice. Update skips troops already in it, and each removal path subtracts once
 * before dropping the entry. The range marker is set up in Init and placed by LateUpdate in the
 * same way as the other aura components.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Skill;
using Player.Troop;
using Player.Hero;

public class CompSkillThunderAura : CompSkillObject
{
    SkillThunderAuraTable skillTable;
    GameObject _passiveRangeEffectGo;
    /// <summary>
    /// Membership means the bonus is currently included in that troop's attackDamage, so adding to
    /// or removing from this list must stay paired with the damage change.
    /// </summary>
    List<TroopObject> _affectedTroopObjects = new List<TroopObject>();

    public override void Init (HeroObject heroObject, SkillCommonTable skillTable)
    {
        base.Init (heroObject, skillTable) ;
        this.skillTable = skillTable as SkillThunderAuraTable;
        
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
                
                // X and Z follow the range and Y stays 1, so the marker's footprint grows with the
                // skill range.
                Vector3 scale = new Vector3(this.skillTable.range, 1.0f, this.skillTable.range);
                _passiveRangeEffectGo.transform.localScale = scale;
                _passiveRangeEffectGo.SetActive(false);
            }
        }
    }

    public override void Arrange ()
    {
        base.Arrange();
    }

    protected override void Update ()
    {
        // Releases stale troops first; a troop that leaves and later comes back is re-added and
        // boosted again rather than skipped.
        ResetTroopState();
        
        var deployedObjects = heroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(heroObject.position, skillTable.range);
        foreach (var deployedObject in deployedObjects) {
            if (!IsTargetQualified(deployedObject)) {
                continue;
            }
            
            // Without this check the bonus would be added again on every frame the troop stays in
            // range.
            if (_affectedTroopObjects.Contains(deployedObject)) {
                continue;
            }
            
            ApplySkill(deployedObject);
        }
    }
    
    void LateUpdate()
    {
        if (_passiveRangeEffectGo != null && heroObject.isDeployed ) {
            // Keeps the marker on the hero and shows it the first time the hero is seen deployed.
            _passiveRangeEffectGo.transform.position = heroObject.compHeroObject.transform.position;
            if (!_passiveRangeEffectGo.activeSelf) {
                _passiveRangeEffectGo.SetActive(true);
            }
        }
    }
    
    protected void OnDestroy () 
    {
        // ResetTroopState resets troops that are out of range or dead; RemoveAllEffect removes the
        // added damage from troops still inside range.
        ResetTroopState();
        RemoveAllEffect();
        if (_passiveRangeEffectGo != null)
        {
            Destroy( _passiveRangeEffectGo );
        }
    }

    void ResetTroopState ()
    {
        // Backward iteration keeps RemoveAt from skipping entries.
        for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--) {
            TroopObject affectedObject = _affectedTroopObjects[i];
            float distance = Vector3.Distance(heroObject.position, affectedObject.position);
            if (distance > skillTable.range || !affectedObject.isAlive) {
                // Subtracts the same truncated amount ApplySkill added, so a damageToAdd of 7.9
                // adds 7 and removes 7, restoring the earlier value.
                affectedObject.attackDamage = affectedObject.attackDamage - (int)skillTable.damageToAdd;
                affectedObject.compTroopObject.StopEffect();
                _affectedTroopObjects.RemoveAt(i);
            }
        }
    }
    
    void ApplySkill (TroopObject troopObject)
    {
        // The float bonus is cast toward zero before adding; PlayEffect then records the troop so
        // it is not boosted again.
        troopObject.attackDamage = troopObject.attackDamage + (int)skillTable.damageToAdd;
        PlayEffect(troopObject);
    }

    void PlayEffect (TroopObject troopObject)
    {
        _affectedTroopObjects.Add(troopObject);
        troopObject.compTroopObject.PlayEffect();
    }

    void RemoveAllEffect ()
    {
        // A forward loop works here because the list is cleared only after every entry has been
        // released.
        for (int i = 0; i < _affectedTroopObjects.Count; i++) {
            _affectedTroopObjects[i].attackDamage = _affectedTroopObjects[i].attackDamage - (int)skillTable.damageToAdd;
            _affectedTroopObjects[i].compTroopObject.StopEffect();
        }
        _affectedTroopObjects.Clear();
    }
}
