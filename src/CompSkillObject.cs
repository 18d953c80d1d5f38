/*
 * Base for hero skill components, with a factory that builds the matching component for a skill
 * table. Create picks a subclass by skill type, puts it on a new empty GameObject or a loaded
 * prefab, leaves it inactive, then calls Init and then Arrange; subclasses read their table in
 * Init and derive values in Arrange. UseSkill activates the object, places it, and plays the cast
 * sound. A shared set of already-damaged targets is emptied on Init, on each UseSkill and, by
 * default, every frame in Update, and lets subclasses damage each target once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Player;
using Player.Hero;
using Player.Skill;
using Player.Troop;
using Player.Common.Interface;

public abstract class CompSkillObject : MonoBehaviour
{
	/// <summary>
	/// When false, subclasses pass targets through AddTargetToDamageList so each is damaged once
	/// while the hit set lasts.
	/// </summary>
	public bool allowMultipleDamage = false;
	public bool inheritRotation = true;
	public bool useTouchPosition = true;
	
	/// <summary>
	/// HashSet makes a repeated target detectable in AddTargetToDamageList.
	/// </summary>
	private HashSet<IDestructible> _destructibleObjects = new HashSet<IDestructible>();
	
	public HeroObject heroObject {get; private set;}
	public SkillCategoryType skillCategory {get; private set;}
	public SkillType skillType {get; private set;}
	public SkillCommonTable skillCommonTable {get; private set;}


	///////////////////////////////////////////////////////////
	// pool + init

	public static CompSkillObject Create (HeroObject heroObject, SkillCommonTable skillTable)
	{
		CompSkillObject compSkillObject = null;
		
		// Null is returned here when the table or the hero's component is missing, and below when
		// the skill type has no case.
		if (skillTable == null || heroObject.compHeroObject == null) {
			return compSkillObject;
		}

		SkillType skillType = skillTable.skillType;
		switch (skillType) {
		case SkillType.FURYAURA:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillFuryAura>();
			break;

		case SkillType.STEAMPACKAURA:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillSteampackAura>();
			break;
			
		case SkillType.SHIELDAURA:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillShieldAura>();
			break;
			
		case SkillType.HEALAURA:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillHealAura>();
			break;
			
		case SkillType.STEALAURA:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillStealAura>();
			break;
			
		case SkillType.THUNDERAURA:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillThunderAura>();
			break;
			
		case SkillType.VAMPIRICAURA:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillVampiricAura>();
			break;
			
		case SkillType.RADIALHEAL:
			// Types given a resource path load a prefab; the aura types above get an empty object.
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialHeal>(skillTable.skillResourcePath);
			break;
			
		case SkillType.RADIALDAMAGEUP:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialDamageUp>(skillTable.skillResourcePath);
			break;
			
		case SkillType.DAMAGEONEFFECT:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillDamageOnEffect>(skillTable.skillResourcePath);
			break;
			
		case SkillType.DOTDAMAGEONEFFECT:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillDotDamageOnEffect>(skillTable.skillResourcePath);
			break;
			
		case SkillType.HERODAMAGEONEFFECT:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillHeroDamageOnEffect>(skillTable.skillResourcePath);
			break;
			
		case SkillType.RADIALFREEZE:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialFreeze>(skillTable.skillResourcePath);
			break;
			
		case SkillType.RADIALRANDOMSAMPLEDAMAGE:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialRandomSampleDamage>(skillTable.skillResourcePath);
			break;
			
		case SkillType.RADIALRANDOMSUMMON:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialRandomSummon>(skillTable.skillResourcePath);
			break;
			
		case SkillType.HERODAMAGESTRAIGHT:
			compSkillObject = CreateSkillAttachedDeactivatedGameObject<CompSkillHeroDamageStraight>(skillTable.skillResourcePath);
			break;
		}

		if (compSkillObject == null) {
			return compSkillObject;
		}
		
		// Init must run before Arrange, because subclasses read in Arrange the values they stored
		// in Init.
		compSkillObject.Init(heroObject, skillTable);
		compSkillObject.Arrange();
		
		return compSkillObject;
	}

	private static T CreateSkillAttachedDeactivatedGameObject<T>(string resourcePath = null) where T : UnityEngine.Component
	{
		T compSkill = (T)null;
		GameObject go = null;

		if(resourcePath != null) {
			// The prefab waits at (-1000, -1000, 0) until UseSkill moves it.
			go = (GameObject)Instantiate(ResourceManager.instance.LoadResource<GameObject>(resourcePath), new Vector3(-1000,-1000,0), Quaternion.identity);
		} else {
			go = new GameObject();
			go.name = "skill_passive_";
		}

		if (go != null) {
			// A prefab may already carry the component; otherwise one is added.
			compSkill = go.GetComponent<T>();
			if (compSkill == null) {
				compSkill = go.AddComponent<T>();
			}
			// Inactive, so its Update does not run until UseSkill activates it.
			go.SetActive(false);
		}
		
		return compSkill;
	}
	

	public virtual void Init (HeroObject heroObject, SkillCommonTable skillTable)
	{
		this.heroObject = heroObject;
		this.skillCommonTable = skillTable;
		this.skillCategory = skillTable.skillCategory;
		this.skillType = skillTable.skillType;
		
		_destructibleObjects.Clear();
	}
	
	/// <summary>
	/// Either destroys the GameObject or only hides it, keeping the component for reuse.
	/// </summary>
	public virtual void Destroy (bool forceDestruction = true)
	{
		if (forceDestruction) {
			Destroy(gameObject);
		}
		else {
			gameObject.SetActive(false);
		}
	}
	
	public virtual void Arrange ()
	{

	}
	
	public virtual bool IsShowPassiveRangeEffect ()
	{
		// Range markers show in training and attack modes, in replays only for the attacker's
		// hero, and in no other mode.
		if (Main.instance.gameMode == Main.GameModeType.TRAINING ||
		    Main.instance.gameMode == Main.GameModeType.ATTACK ||
		    Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION || 
		    Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK) {

			return true;
		}
		else if (Main.instance.gameMode == Main.GameModeType.REPLAY) {
			if(heroObject.playerData == Main.instance.currentReplayController.attackerPlayerData) {
				return true;
			} else {
				return false;
			}
		}
		else {
			return false;
		}
	}
	

	///////////////////////////////////////////////////////////
	// default internal methods

	protected virtual void Awake ()
	{
		
	}

	protected virtual void Start ()
	{
		
	}
	
	protected virtual void Update ()
	{
		// Because of this, subclasses that call base.Update block repeat hits only within one
		// frame, while those that override without calling it keep the set across frames.
		ClearTargetList();
	}

	///////////////////////////////////////////////////////////
	// use skill

	public virtual void UseSkill (Vector3 pos)
	{
		_destructibleObjects.Clear();
		
		transform.position = pos;
		
		Vector3 directionVector = pos - transform.position; // player touch position (world)
		if (directionVector.sqrMagnitude != 0) {
			transform.rotation = Quaternion.LookRotation(directionVector);
		}
		else {
			if (inheritRotation) {
				transform.rotation = heroObject.transformHero.rotation;
			}
		}
		
		gameObject.SetActive(true);
		
		// The cast sound needs sound enabled and a valid audio ID.
		if (Settings.instance.sound && AudioController.IsValidAudioID(skillCommonTable.skillAudioId)) {
			AudioController.Play(skillCommonTable.skillAudioId);
		}
		
		// tutorial
		if (Main.instance.tutorialController.enabled) {
			Main.instance.tutorialController.OnUseSkill(skillCommonTable);
		}
	}
	
	/// <summary>
	/// Activates without moving or rotating the object.
	/// </summary>
	public virtual void UseSkill ()
	{
		gameObject.SetActive(true);
		
		_destructibleObjects.Clear();
		
		// tutorial
		if (Main.instance.tutorialController.enabled) {
			Main.instance.tutorialController.OnUseSkill(skillCommonTable);
		}
	}
	

	///////////////////////////////////////////////////////////
	// damage util methods
	
	protected bool AddTargetToDamageList (IDestructible target)
	{
		// Returns false for a target already recorded, so callers skip it.
		if (_destructibleObjects.Contains(target)) {
			return false;
		}
		
		_destructibleObjects.Add(target);
		return true;
	}
	
	protected void ClearTargetList ()
	{
		_destructibleObjects.Clear();
	}
	
	protected bool IsTargetQualified (TroopObject troopObject)
	{
		// Ground-only skills accept ground troops, air-only skills accept troops not marked
		// ground, skills with both flags accept all, and a table with neither flag accepts none.
		if (skillCommonTable.groundTroop && !skillCommonTable.airTroop) {
			if (troopObject.troopProductTable.isGroundTroop) {
				return true;
			}
		}
		else if (!skillCommonTable.groundTroop && skillCommonTable.airTroop) {
			if (!troopObject.troopProductTable.isGroundTroop) {
				return true;
			}
		}
		else if (skillCommonTable.groundTroop && skillCommonTable.airTroop) {
			return true;
		}
		return false;
	}
}
