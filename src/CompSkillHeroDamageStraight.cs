/*
 * Moves a damage effect in a straight line from the hero to the touched point over moveDuration,
 * then holds it there for stayDuration, damaging every enemy background object, troop and hero
 * within range at fixed intervals during each phase. UseSkill sets start, direction and speed and
 * starts the clock; Update moves the object and advances one interval timer per phase; ApplyDamage
 * spawns an explosion effect and hits targets. Explosions are kept in _effectGoList until
 * OnDestroy destroys them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player;
using Player.Skill;
using Player.Common.Interface;
using Player.Bg;
using Player.Troop;
using Player.Hero;

public class CompSkillHeroDamageStraight : CompSkillObject
{
	///////////////////////////////////////////////////////////
	// variables
	
	public GameObject skillEffectGo;
	public GameObject explosionEffectGo;
	
	private Vector3 _startPosition;
	private Vector3 _endPosition;
	private Vector3 _direction;
	private float _velocity;
	private float _startTime;
	private float _moveInterval;
	private float _stayInterval;
	
	private List<GameObject> _effectGoList = new List<GameObject>();
	
	private PlayerData _myPlayerData;
	private SkillHeroDamageStraightTable _skillTable;


	///////////////////////////////////////////////////////////
	// init
	
	public override void Init (HeroObject heroObject, SkillCommonTable skillTable)
	{
		base.Init(heroObject, skillTable);
		
		_skillTable = skillTable as SkillHeroDamageStraightTable;
		
		_myPlayerData = heroObject.heroData.playerData;
		
		// Uniform scale from the table on all three axes.
		skillEffectGo.transform.localScale = new Vector3(_skillTable.skillScale, _skillTable.skillScale, _skillTable.skillScale);
		
		_startTime = 0f;
		_moveInterval = 0f;
		_stayInterval = 0f;
		_velocity = 0f;
		
		_startPosition = Vector3.zero;
		_endPosition = Vector3.zero;
		_direction = Vector3.zero;
	}

	public override void Arrange ()
	{
		base.Arrange();
	}

	protected override void Awake () {
	}
	
	protected override void Start () {
	}

	protected void OnDestroy ()
	{
		if (_effectGoList.Count > 0) {
			for (int i = 0; i < _effectGoList.Count; i++) {
				GameObject go = _effectGoList[i];
				Destroy(go);
			}
			
			_effectGoList.Clear();
		}
	}


	///////////////////////////////////////////////////////////
	// behaviour
	
	protected override void Update ()
	{
		base.Update();
		
		// Zero means UseSkill has not run yet.
		if (_startTime == 0f) {
			return;
		}
		
		float passTime = Time.time - _startTime;
		// Past both phases the object deactivates; neither branch below runs in that frame.
		if (passTime > _skillTable.moveDuration + _skillTable.stayDuration) {
			gameObject.SetActive(false);
		}
		
		if (passTime < _skillTable.moveDuration) {
			_moveInterval += Time.deltaTime;
			
			if (_moveInterval >= _skillTable.moveDamageInterval) {
				ApplyDamage(_skillTable.moveDamage);
				// Subtracting keeps the overshoot: with a 0.5 s interval and frames adding up to
				// 0.6, damage fires and 0.1 carries over; at most one tick fires per frame.
				_moveInterval -= _skillTable.moveDamageInterval;
			}
			
			// The direction is in world space, so the move is applied in world space.
			transform.Translate(_direction * _velocity * Time.deltaTime, Space.World);
		}
		else if (passTime < _skillTable.moveDuration + _skillTable.stayDuration) {
			_stayInterval += Time.deltaTime;
			
			if (_stayInterval >= _skillTable.stayDamageInterval) {
				ApplyDamage(_skillTable.stayDamage);
				_stayInterval -= _skillTable.stayDamageInterval;
			}
		}
	}
	
	public override void UseSkill (Vector3 pos)
	{
		base.UseSkill(pos);
		
		// base.UseSkill placed the object at the touch point; it is moved back to the hero so the
		// flight starts there.
		transform.position = heroObject.transformHero.position;
		
		_startPosition = heroObject.transformHero.position;
		_endPosition = pos;
		_direction = (_endPosition - _startPosition).normalized;
		_startTime = Time.time;
		_moveInterval = 0f;
		_stayInterval = 0f;
		
		float distance = (_endPosition - _startPosition).magnitude;
		float duration = _skillTable.moveDuration;
		// Speed covers the distance in exactly moveDuration: 10 units over 2 s gives 5 units per
		// second.
		_velocity = distance / duration;
	}

	
	///////////////////////////////////////////////////////////
	// effect
	
	void ApplyDamage (float damage)
	{
		if (Main.instance.gameMode == Main.GameModeType.REPLAY) {
			return;
		}
		
		// Each tick leaves a new explosion object, tracked for cleanup in OnDestroy.
		GameObject explosionEffect = Instantiate(explosionEffectGo) as GameObject;
		explosionEffect.transform.position = transform.position;
		
		_effectGoList.Add(explosionEffect);
		
		// Bgs
		if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0) {
			// No hit set is used, so every target in range takes damage on every tick, truncated
			// to an int.
			List<BgObject> bgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(transform.position, _skillTable.range, true);
			
			foreach (BgObject bgObject in bgObjects) {
				(bgObject as IDestructible).Damage((int)damage, transform.forward, heroObject);
			}
		}
		
		// Troops
		if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0) {
			IEnumerable<TroopObject> aliveTroopObjects = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(transform.position, _skillTable.range);
			
			foreach (TroopObject troopObject in aliveTroopObjects) {
				((IDestructible)troopObject.compTroopObject).Damage((int)damage, transform.forward, heroObject);
			}
		}
		
		// Heroes
		if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0) {
			IEnumerable<HeroObject> aliveHeroObjects = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance(transform.position, _skillTable.range);
			
			foreach (HeroObject enemyHeroObject in aliveHeroObjects) {
				((IDestructible)enemyHeroObject.compHeroObject).Damage((int)damage, transform.forward, heroObject);
			}
		}
	}
}
