/*
 * Sets a life-steal rate on qualifying deployed troops within the skill's range while the hero
 * lives, and sets it back to zero when a troop leaves range, dies, or the hero dies. Update runs
 * the base update and clears stale entries, then stops if the hero is dead. Otherwise it starts
 * the effect once per newly affected troop and assigns the rate every frame. Teardown goes through
 * the Destroy override, which OnDestroy calls with true, so troops are released and the marker
 * removed when Unity destroys the component.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Skill;
using Player.Troop;
using Player.Hero;

public class CompSkillVampiricAura : CompSkillObject
{   
    SkillVampiricAuraTable skillTable;
    GameObject _passiveRangeEffectGo;
    /// <summary>
    /// Troops whose bloodSuckRate this skill has set and whose effect is playing.
    /// </summary>
    List<TroopObject> _affectedTroopObjects = new List<TroopObject>();
    
    public override void Init (HeroObject heroObject, SkillCommonTable skillTable)
    {
        base.Init (heroObject, skillTable) ;
        this.skillTable = skillTable as SkillVampiricAuraTable;
        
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
                
                // X and Z take the range and Y stays 1, so the marker scales with the skill
                // radius.
                Vector3 scale = new Vector3(this.skillTable.range, 1.0f, this.skillTable.range);
                _passiveRangeEffectGo.transform.localScale = scale;
                _passiveRangeEffectGo.SetActive(false);
            }
        }
    }
    
    public override void Arrange ()
    {
        base.Arrange ();
    }

    void OnDestroy()
    {
        Destroy(true);
    }

    public override void Destroy (bool forceDestruction = true)
    {
        // Base teardown runs first, then affected troops are released and the marker is destroyed.
        base.Destroy (forceDestruction);
        
        ResetTroopState();
        RemoveAllEffect();
        if( _passiveRangeEffectGo != null )
        {
            // The argument is a GameObject, so this resolves to Unity's Object.Destroy, not the
            // bool override, and does not recurse.
            Destroy( _passiveRangeEffectGo );
        }
    }

    protected override void Update ()
    {
        base.Update ();
        
        // Runs before the alive check so troops lose their rate on the same frame the hero dies.
        ResetTroopState();
        
        if (!heroObject.isAlive) {
            return;
        }
        
        var deployedObjects = heroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(heroObject.position, skillTable.range);
        foreach (var deployedObject in deployedObjects) {
            if (!IsTargetQualified(deployedObject)) {
                continue;
            }

            // PlayEffect also adds the troop to the list, so the effect starts only once while the
            // troop stays in range.
            if (!_affectedTroopObjects.Contains(deployedObject)) {
                PlayEffect(deployedObject);
            }

            // A plain assignment, so repeating it every frame does not accumulate.
            ApplySkill(deployedObject);
        }
    }

    void LateUpdate()
    {
        if (_passiveRangeEffectGo != null && heroObject.isDeployed ) {
            _passiveRangeEffectGo.transform.position = heroObject.compHeroObject.transform.position;
            if (!_passiveRangeEffectGo.activeSelf) {
                _passiveRangeEffectGo.SetActive(true);
            }
        }
    }

    void ResetTroopState ()
    {
        for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--) {
            TroopObject affectedObject = _affectedTroopObjects[i];
            float distance = Vector3.Distance(heroObject.position, affectedObject.position);
            
            // A dead hero releases every entry, whatever its distance.
            if (!heroObject.isAlive || distance > skillTable.range || !affectedObject.isAlive) {
                // Zero is the value every release path writes, here and in RemoveAllEffect.
                affectedObject.bloodSuckRate = 0.0f;
                affectedObject.compTroopObject.StopEffect();
                _affectedTroopObjects.RemoveAt(i);
            }
        }
    }

    void ApplySkill (TroopObject troopObject)
    {
        troopObject.bloodSuckRate = skillTable.bloodSuckingRate;
    }
    
    void PlayEffect (TroopObject troopObject)
    {
        _affectedTroopObjects.Add(troopObject);
        troopObject.compTroopObject.PlayEffect();
    }

    void RemoveAllEffect ()
    {
        for (int i = 0; i < _affectedTroopObjects.Count; i++) {
            _affectedTroopObjects[i].bloodSuckRate = 0.0f;
            _affectedTroopObjects[i].compTroopObject.StopEffect();
        }
        _affectedTroopObjects.Clear();
    }
}
