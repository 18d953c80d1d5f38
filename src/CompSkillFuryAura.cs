/*
 * Keeps an attack bonus on the hero's own troops near the hero and recomputes it every frame.
 * Update first calls ResetTroopState, which takes the bonus back from listed troops that died,
 * left the range or lost their hero, or that in wall mode stopped targeting a wall. It then grants
 * the bonus through ApplySkill to qualifying troops in range that are not yet listed.
 * _affectedTroopObjects records who holds the bonus, so each grant adds it once and each removal
 * subtracts the same computed amount. An optional range indicator is created hidden in Init, moved
 * onto the hero and shown in LateUpdate, and destroyed in OnDestroy after all troops are restored.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg;
using Player.Troop;

public class CompSkillFuryAura : CompSkillObject
{
    private Player.Skill.SkillFuryAuraTable skillTable;

    private GameObject _passiveRangeEffectGo;

    /// <summary>
    /// Troops currently holding the bonus; Update's Contains check keeps a troop from receiving it
    /// twice.
    /// </summary>
    private List<TroopObject> _affectedTroopObjects = new List<TroopObject>();

    public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable)
    {
        base.Init(heroObject, skillTable);
        this.skillTable = skillTable as Player.Skill.SkillFuryAuraTable;

        // The indicator is built only when the base class says to show it and the table gives a
        // resource path.
        if (IsShowPassiveRangeEffect() && string.IsNullOrEmpty(skillTable.skillResourcePath) == false)
        {
            GameObject go = ResourceManager.instance.LoadResource<GameObject>(skillTable.skillResourcePath);

            if (go != null)
            {
                _passiveRangeEffectGo = Instantiate(go, heroObject.position, Quaternion.identity) as GameObject;

                if (_passiveRangeEffectGo == null)
                {
                    return;
                }

                if (heroObject.compHeroObject == null)
                {
                    return;
                }

                // Scales width and depth by the aura range and leaves the height at 1.
                Vector3 scale = new Vector3(this.skillTable.range, 1, this.skillTable.range);

                _passiveRangeEffectGo.transform.localScale = scale;

                _passiveRangeEffectGo.SetActive(false);
            }
        }
    }

    public override void Arrange()
    {
        base.Arrange();
    }

    protected override void Update()
    {
        ResetTroopState();

        // Queries the hero's own player's troops, not the enemy's.
        List<TroopObject> validTroopObjects = heroObject.playerData.troopData.GetAliveDeployedTroopObjectsWithinDistance(heroObject.position, skillTable.range);

        foreach (TroopObject troopObject in validTroopObjects)
        {
            if (IsTargetQualified(troopObject) == false)
            {
                continue;
            }

            if (_affectedTroopObjects.Contains(troopObject) == true)
            {
                continue;
            }

            ApplySkill(troopObject);            
        }
    }

    private void LateUpdate()
    {
        // Runs after Update each frame, so the indicator follows the hero's current position and
        // appears only once the hero is deployed.
        if (_passiveRangeEffectGo != null && heroObject.isDeployed == true)
        {
            _passiveRangeEffectGo.transform.position = heroObject.compHeroObject.transform.position;
            if (_passiveRangeEffectGo.activeSelf == false)
            {
                _passiveRangeEffectGo.SetActive(true);
            }
        }
    }

    // 영웅이 파괴되거나 퇴각한 경우 능력치를 원래대로 돌려놓는다.
    protected void OnDestroy()
    {
        ResetTroopState();
        RemoveAllEffect();

        if (_passiveRangeEffectGo != null)
        {
            Destroy(_passiveRangeEffectGo);
        }
    }

    // 이미 능력치가 부여된 부대원에 범위 또는 상태가 바뀐 경우 능력치를 원복한다.
    private void ResetTroopState()
    {
        // Walks backward so that RemoveAt does not shift entries that have not been checked yet.
        for (int i = _affectedTroopObjects.Count - 1; i >= 0; i--)
        {
            TroopObject troopObject = _affectedTroopObjects[i];
            if (skillTable.bgType == BgType.WALL && troopObject.isAffectedByWallbreakingAura)
            {
                float distance = Vector3.Distance(heroObject.position, troopObject.position);

                if (heroObject.isAlive == false ||
                    troopObject.isAlive == false ||
                    distance > skillTable.range ||
                    !(troopObject.compTroopObject.targetObject is BgWall))
                {
                    // The amount comes from the troop's base attack in its product table, not from
                    // its current attackDamage, so it matches what ApplySkill added. A base of 40
                    // with a rate of 0.33 gives 13.2, truncated to 13 both ways.
                    float damageAdditionalRate = (troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate);
                    troopObject.attackDamage -= (int)damageAdditionalRate;
                    troopObject.isAffectedByWallbreakingAura = false;

                    troopObject.compTroopObject.StopEffect();

                    _affectedTroopObjects.RemoveAt(i);
                }
            }
            else if (skillTable.bgType == BgType.ALL)
            {
                float distance = Vector3.Distance(heroObject.position, troopObject.position);
                if (heroObject.isAlive == false ||
                   distance > skillTable.range ||
                    troopObject.isAlive == false)
                {
                    float damageAdditionalRate = (troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate);
                    troopObject.attackDamage -= (int)damageAdditionalRate;

                    troopObject.compTroopObject.StopEffect();
                    _affectedTroopObjects.RemoveAt(i);
                }
            }
        }
    }

    // 영웅 직업별로 적합한 부대원들에게 스킬을 적용한다.
    private void ApplySkill(TroopObject troopObject)
    {
        // In wall mode only troops targeting a BgWall get the bonus. In ALL mode every qualified
        // troop in range does.
        if (skillTable.bgType == BgType.WALL && troopObject.compTroopObject.targetObject is BgWall)
        {
            float damageAdditionalRate = (troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate);
            troopObject.attackDamage += (int)damageAdditionalRate;
            // ResetTroopState reconsiders wall-mode entries only while this flag is set.
            troopObject.isAffectedByWallbreakingAura = true;

            _affectedTroopObjects.Add(troopObject);
            PlayEffect(troopObject);
        }
        else if (skillTable.bgType == BgType.ALL)
        {
            float damageAdditionalRate = (troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate);
            troopObject.attackDamage += (int)damageAdditionalRate;
            
            _affectedTroopObjects.Add(troopObject);
            PlayEffect(troopObject);
        }
    }

    //void Update() 안에서만 호출하소
    private void PlayEffect(TroopObject troopObject)
    {
        troopObject.compTroopObject.PlayEffect();
    }
    
    /// <summary>
    /// Stops the visual effects, takes back the attack bonus of troops still in the list and
    /// empties the list.
    /// </summary>
    private void RemoveAllEffect()
    {
        // Called after ResetTroopState in OnDestroy, so it restores whatever troops are still
        // listed and then empties the list.
        for (int i = 0; i < _affectedTroopObjects.Count; ++i)
        {
            TroopObject troopObject = _affectedTroopObjects[i];
            float damageAdditionalRate = (troopObject.troopProductTable.attackDamage * skillTable.damageIncreaseRate);
            troopObject.attackDamage -= (int)damageAdditionalRate;
            if (skillTable.bgType == BgType.WALL)
            {
                troopObject.isAffectedByWallbreakingAura = false;
            }

            troopObject.compTroopObject.StopEffect();
        }

        _affectedTroopObjects.Clear();
    }
}
