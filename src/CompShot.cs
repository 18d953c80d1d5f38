/*
 * Moves one projectile from its spawn point to an impact point and applies damage when it lands. A
 * Shoot overload records the shooter, the target object and an aim point, then calls Shot, which
 * stores the flight data and plays the fire effect. Update calls UpdateShot every frame to move,
 * rotate and scale the projectile until its flight fraction passes 1. On impact UpdateShot plays
 * the hit effect and sound, returns the object to JPool or destroys it, and calls ApplyDamage.
 * ApplyDamage hits either the single target or the enemies in splash range, which it finds through
 * the battle's TrackingMap. The shot type decides tracking, the height curve, rotation and camera
 * shake.
 */
using UnityEngine;
using System.Collections.Generic;
using Player;
using Player.Bg;
using Player.Common.Interface;
using Player.Component.Interface;

public class CompShot : MonoBehaviour 
{
	public enum	ShotType
	{
		ARROW = 0,
		CANNON,
		MORTAR,
		LIGHTNING
	}

	public enum TargetType
	{
		NONE	 = 0x00,
		TROOP	 = 0x01,
		BUILDING = 0x02,
		HERO	 = 0x03,
		ALL		 = 0x04
	}
	
	/// <summary>
	/// Hold a hero, troop or building shooter and its component as plain objects; during splash the
	/// component is tested for ICompAttackable to decide which side gets hit.
	/// </summary>
	object _shooter;
	object _compshooter;
	
	/// <summary>
	/// Units per second; Shot divides the start-to-target distance by it to get the flight time.
	/// </summary>
	public float speed;
	public ShotType shotType;
	/// <summary>
	/// Sampled with the flight fraction 0..1 to give the height added above the straight line; not
	/// used for LIGHTNING.
	/// </summary>
	public AnimationCurve shotYCurve;
	/// <summary>
	/// Base local scale applied each frame in flight, grown by a tenth of the curve height.
	/// </summary>
	public Vector3 scale;

	// Shoot effect
	public string firEffect;
	public string shootAudioId;

	// Hit effect
	public string targetHitEffect;
	public string targetHitAudioId;
	public Vector3 targetHitEffectOffset;
	public Vector3 targetHitEffectScale = new Vector3(1.0f, 1.0f, 1.0f);
	
	GameObject _targetGo;
	Transform _targetTransform;
	Vector3 _targetPosition;
	/// <summary>
	/// The aim point minus the target's position at firing; it is added back each frame so a
	/// tracking shot keeps aiming at the same spot on a moving target.
	/// </summary>
	Vector3 _targetPositionOffset;
	
	Vector3 _startPosition;
	float	_startTime;
	/// <summary>
	/// Flight time computed once in Shot; only a non-tracking shot (MORTAR) uses it unchanged.
	/// </summary>
	float	_flyTime;
	
	int		_damage;
	
	/// <summary>
	/// Set when the projectile has a JPoolObject component; on impact it decides between despawning
	/// to the pool and Destroy.
	/// </summary>
	JPoolObject _isJPoolObject;
	IDestructible _targetObject;
	
	Transform _cachedTransform;
	
	TargetType	_targetType = TargetType.NONE;
	public bool isGroundAttack { get; set; }
	public bool isAirAttack { get; set; }
	public bool isSplash { get { return splashRange > 0.0f; } }
	public float splashRange { get; set; }
	public BgTargetCategoryType favoriteTargetCategoryType { get; set; }
	public float damageMultiplier { get; set; }

	PlayerData _shooterPlayerData;
	
	Vector3	_dirToTarget;

	/// <summary>
	/// Null outside battle modes, which turns off splash damage in ApplyDamage.
	/// </summary>
	TrackingMap	_currentTrackMap;
	
	/// <summary>
	/// Tests the target as a hero, a building, then a troop; a later match overwrites an earlier
	/// one. A target that matches none leaves targetGo null and the type NONE, so Shot does not
	/// track it and ApplyDamage deals it no single-target damage.
	/// </summary>
	public void Shoot(Player.Hero.HeroObject shooter, IDestructible target)
	{
		_shooterPlayerData = shooter.heroData.playerData;
		
		_targetObject = target;
		_shooter = shooter;
		_compshooter = shooter.compHeroObject;
		
		GameObject targetGo = null;
		TargetType targetType = TargetType.NONE;
		Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);
		Vector3 attackablePos = Vector3.zero;
		
		// Heroes are aimed at their attackable position raised by the hero's ranged-attack Y
		// offset.
		CompHeroObject compHero = target as CompHeroObject;
		if(compHero != null)
		{
			targetGo = compHero.heroObject.heroObjectGo;
			targetType = TargetType.HERO;
			offset.y = compHero.heroObject.heroResourceTable.rangeAttackDamageYOffset;
			attackablePos = target.attackablePosition + offset;
		}
		
		var compBgObject = target as BgObject;
		if (compBgObject != null)
		{
			targetGo = compBgObject.compBgObject.gameObject;
			targetType = TargetType.BUILDING;
			attackablePos = target.attackablePosition;
		}
		
		CompTroopObject compTroop = target as CompTroopObject;
		if(compTroop != null)
		{
			targetGo = compTroop.troopObject.troopGo;
			targetType = TargetType.TROOP;
			offset.y = compTroop.troopResourceTable.effectYOffset;
			attackablePos = target.attackablePosition + offset;
		}


		Shot(shooter.attackDamage,
		     targetGo,
		     attackablePos,
		     targetType,
		     shooter.heroProductTable.isAttackGround,
		     shooter.heroProductTable.isAttackAir,
		     shooter.heroProductTable.splashDamageRange,
		     shooter.heroProductTable.favoriteTargetBgCategory,
		     shooter.heroProductTable.damageMultiplier);
	}
	
	/// <summary>
	/// Same flow as the hero overload, except that a building target gets a random horizontal
	/// spread around its attackable position.
	/// </summary>
	public void Shoot(Player.Troop.TroopObject shooter, IDestructible target)
	{
		_shooterPlayerData = shooter.troopData.playerData;
		
		_targetObject = target;
		_shooter = shooter;
		_compshooter = shooter.compTroopObject;

		GameObject targetGo = null;
		TargetType targetType = TargetType.NONE;
		Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);
		Vector3 attackablePos = Vector3.zero;
		
		CompHeroObject compHero = target as CompHeroObject;
		if(compHero != null)
		{
			targetGo = compHero.heroObject.heroObjectGo;
			targetType = TargetType.HERO;
			offset.y = compHero.heroObject.heroResourceTable.rangeAttackDamageYOffset;
			attackablePos = target.attackablePosition + offset;
		}
		
		var compBgObject = target as BgObject;
		if (compBgObject != null)
		{
			targetGo = compBgObject.compBgObject.gameObject;
			targetType = TargetType.BUILDING;
			
			float fHalfInnerTileSize = compBgObject.bgProductTable.bgResourceTable.innerTileSize * 0.5f;
			// Each of x and z gets a random value within half the inner tile size, halved again,
			// so the spread is a quarter tile each way; innerTileSize 2 gives offsets from -0.5 to
			// 0.5.
			Vector3 shotPosOffset = new Vector3(UnityEngine.Random.Range(-fHalfInnerTileSize,fHalfInnerTileSize) * 0.5f,
			                                    0.0f,
			                                    UnityEngine.Random.Range(-fHalfInnerTileSize,fHalfInnerTileSize) * 0.5f);
			attackablePos = target.attackablePosition + shotPosOffset;
		}
		
		CompTroopObject compTroop = target as CompTroopObject;
		if(compTroop != null)
		{
			targetGo = compTroop.troopObject.troopGo;
			targetType = TargetType.TROOP;
			offset.y = compTroop.troopObject.troopResourceTable.rangeAttackYOffset;
			attackablePos = target.attackablePosition + offset;
		}
		
		Shot(shooter.attackDamage,
		     targetGo,
		     attackablePos,
		     targetType,
		     shooter.troopProductTable.isAttackGround,
		     shooter.troopProductTable.isAttackAir,
		     shooter.troopProductTable.splashDamageRange,
		     shooter.troopProductTable.favoriteTargetBgCategory,
		     shooter.troopProductTable.damageMultiplier);
	}
	
	/// <summary>
	/// Only hero and troop targets are matched here. Any other target keeps targetGo null and the
	/// type NONE and is aimed at its attackable position plus a zero offset; no favourite category
	/// is passed, so the multiplier is 1.
	/// </summary>
	public void Shoot(Player.Bg.BgObject shooter, IDestructible target)
	{
		_shooterPlayerData = shooter.bgData.playerData;
		
		_targetObject = target;
		_shooter = shooter;
		_compshooter = shooter.compBgObject;

		GameObject targetGo = null;
		TargetType targetType = TargetType.NONE;
		Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);
		
		CompHeroObject compHero = target as CompHeroObject;
		if(compHero != null)
		{
			targetGo = compHero.heroObject.heroObjectGo;
			targetType = TargetType.HERO;
			offset.y = compHero.heroObject.heroResourceTable.rangeAttackDamageYOffset;
		}
		
		CompTroopObject compTroop = target as CompTroopObject;
		if(compTroop != null)
		{
			targetGo = compTroop.troopObject.troopGo;
			targetType = TargetType.TROOP;
			offset.y = compTroop.troopResourceTable.effectYOffset;
		}

		Shot(shooter.bgProductTable.attackDamage,
		     targetGo,
		     target.attackablePosition + offset,
		     targetType,
		     shooter.bgProductTable.isAttackGround,
		     shooter.bgProductTable.isAttackAir,
		     shooter.bgProductTable.splashRange,
		     BgTargetCategoryType.NONE);
	}
	
	/// <summary>
	/// Fires at a bare position with no target object, typed as TROOP. _targetObject is not set
	/// here, and with a null targetGo the shot can deal damage only through splash.
	/// </summary>
	public void Shoot(Player.Bg.BgObject shooter, Vector3 targetPos)
	{
		_shooterPlayerData = shooter.bgData.playerData;
		
		_shooter = shooter;
		_compshooter = shooter.compBgObject;

		Shot(shooter.bgProductTable.attackDamage,
		     null,
		     targetPos,
		     TargetType.TROOP,
		     shooter.bgProductTable.isAttackGround,
			 shooter.bgProductTable.isAttackAir, 
		     shooter.bgProductTable.splashRange,
		     BgTargetCategoryType.NONE);
	}

	/// <summary>
	/// Stores the flight and damage settings and starts the flight from the current position at the
	/// current time; UpdateShot reads every value set here.
	/// </summary>
	public void Shot(int damage,
	                 GameObject targetGo,
	                 Vector3 targetPos,
	                 TargetType targetType,
	                 bool isGroundAttack,
	                 bool isAirAttack,
	                 float splashRange,
	                 BgTargetCategoryType favoriteTargetCategoryType = BgTargetCategoryType.NONE,
	                 float favoriteTargetDamageMultiplier = 1.0f)
	{
		_targetGo = targetGo;
		_targetPosition = targetPos;
		if(targetGo != null)
		{
			_targetTransform = targetGo.transform;
			_targetPositionOffset = targetPos - targetGo.transform.position;
		}

		_startPosition = transform.position;
		_startTime = Time.time;
		// Example: a start 10 units from the target with speed 5 gives a 2 s flight.
		_flyTime = Vector3.Distance(_startPosition, _targetPosition) / speed;
		
		_dirToTarget = _targetPosition - _startPosition;

		_damage = damage;
		
		_isJPoolObject = GetComponent<JPoolObject>();
		
		// Tells child components where the flight starts; children without a SetStartPoint method
		// are ignored.
		BroadcastMessage("SetStartPoint", 
		                 transform.position,
		                 SendMessageOptions.DontRequireReceiver);
		
		// Hidden until UpdateShot applies its in-flight scale.
		transform.localScale = Vector3.zero;
		
		this.isAirAttack = isAirAttack;
		this.isGroundAttack = isGroundAttack;

		this.favoriteTargetCategoryType = favoriteTargetCategoryType;

		this.splashRange = splashRange;

		this.damageMultiplier = favoriteTargetDamageMultiplier;
		
		this._targetType = targetType;

		if(string.IsNullOrEmpty(firEffect) == false)
		{
			JEffect.instance.Play(firEffect,
			                      _startPosition,
			                      Quaternion.Euler(0, 0, 0), 
			                      Vector3.one);
		}
		
		// The shoot sound plays only when sound is on in Settings and AudioController knows the
		// id.
		if( Settings.instance.sound == true &&  AudioController.IsValidAudioID(shootAudioId) == true)
		{
			AudioController.Play(shootAudioId);
		}
	}
	
	// Use this for initialization
	void Awake() 
	{
		_cachedTransform = transform;
		
		// Only battle modes get the battle controller's TrackingMap; BUILD, REPLAY, VISIT and any
		// unlisted mode leave it null.
		switch(Main.instance.gameMode)
		{
		case Main.GameModeType.BUILD:
		case Main.GameModeType.REPLAY:
		case Main.GameModeType.VISIT:
			_currentTrackMap = null;
			break;
		case Main.GameModeType.ATTACK:
		case Main.GameModeType.ATTACK_MISSION:
		case Main.GameModeType.TRAINING:
		case Main.GameModeType.DEFENSE:
		case Main.GameModeType.DEFENSE_MISSION:
		case Main.GameModeType.GUILD_ATTACK:
			_currentTrackMap = Main.instance.currentBattleController.trackMap;
			break;
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
		UpdateShot();
	}
	
	/// <summary>
	/// Computes the flight fraction p as elapsed time over total flight time. A tracking shot
	/// recomputes the total each frame from the target's current position: after 1 s, with the
	/// target 10 units from the start and speed 5, p is 0.5. Once p passes 1 the shot lands; until
	/// then it is placed on the straight line and lifted by the curve.
	/// </summary>
	void UpdateShot()
	{
		float TotalTargetDistance = 0.0f;
		float TotalFlyTime = _flyTime;
		
		if(IsTrackTarget() == true)
		{
			if(_targetTransform != null)
			{
				_targetPosition = _targetTransform.position + _targetPositionOffset;
			}
			// TotalTargetDistance stays 0 for MORTAR; it is read only by the stretch branch.
			TotalTargetDistance = Vector3.Distance(_startPosition, _targetPosition);
			TotalFlyTime = TotalTargetDistance / speed;
		}
		
		float delta = Time.time - _startTime;
		float	p = delta / TotalFlyTime;
		
		// On impact the effect, sound and camera shake come first, then the object is returned or
		// destroyed, then damage is applied from the stored fields.
		if(p > 1.0f)
		{
			if(_cachedTransform != null && JEffect.instance != null)
			{
				JEffect.instance.Play(targetHitEffect,
				                      _cachedTransform.position + targetHitEffectOffset,
				                      Quaternion.Euler(0, 0, 0), 
				                      targetHitEffectScale);
			}
			
			if( Settings.instance.sound == true )
			{	
				if ( AudioController.IsValidAudioID(targetHitAudioId) == true)
				{
					AudioController.Play(targetHitAudioId);
				}
			}
			
			if(IsShakeCamera() == true)
			{
				Main.instance.quarterMapSubController.ShakeCamera();
			}
			
			if(_isJPoolObject != null)
			{
				if(JPool.instance != null)
				{
					JPool.instance.Despawn(gameObject);
				}
			}
			else
			{
				// Unity carries out Destroy after the current update, so ApplyDamage below still
				// runs on this object.
				Destroy(gameObject);
			}

			ApplyDamage();
		}
		else if(_cachedTransform != null)
		{
			// h is the curve value at p; the position is the straight-line lerp with h added to y.
			float h = GetShotHeightFromCurve(p);
			
			_cachedTransform.position = Vector3.Lerp(_startPosition, _targetPosition, p);
			_cachedTransform.position = new Vector3(_cachedTransform.position.x, 
			                                        _cachedTransform.position.y + h, 
			                                        _cachedTransform.position.z);
			
			if(IsRotateRequired() == true)
			{
				Vector3 dirToTarget = _dirToTarget;
				
				if(IsTrackTarget() == true)
				{
					dirToTarget = _targetPosition - _startPosition;
				}
				
				// Arrows and lightning face from the start point toward the current target point.
				_cachedTransform.rotation = Quaternion.LookRotation(dirToTarget);
			}
			
			if(IsStretchRequired() == true)
			{
				_cachedTransform.localScale = new Vector3(scale.x, scale.y, TotalTargetDistance);
			}
			else
			{
				// Scale grows with height: a base scale of (1,1,1) at h 2 gives 1.2 on each axis.
				_cachedTransform.localScale = new Vector3(scale.x + (h * 0.1f), 
				                                          scale.y + (h * 0.1f), 
				                                          scale.z + (h * 0.1f));
			}
		}
	}

	/// <summary>
	/// Lightning flies flat; every other type reads shotYCurve at the flight fraction.
	/// </summary>
	float GetShotHeightFromCurve(float t)
	{
		if(shotType == ShotType.LIGHTNING)
		{
			return 0.0f;
		}
		return shotYCurve.Evaluate(t);
	}

	/// <summary>
	/// MORTAR flies to the position fixed at firing; every other type follows its target.
	/// </summary>
	bool IsTrackTarget()
	{
		if(shotType == ShotType.MORTAR)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only a MORTAR impact shakes the camera.
	/// </summary>
	bool IsShakeCamera()
	{
		if(shotType == ShotType.MORTAR)
		{
			return true;
		}
		return false;
	}

	bool IsRotateRequired()
	{
		if(shotType == ShotType.ARROW || shotType == ShotType.LIGHTNING)
		{
			return true;
		}
		return false;
	}

	bool IsStretchRequired()
	{
		if(shotType == ShotType.LIGHTNING)
		{
			return false;
		}
		
		return false;
	}

	/// <summary>
	/// Replays deal no damage. With a splash range, it collects enemies on a square of tiles around
	/// the impact and damages those in range. Without one, it damages the stored target only if a
	/// target GameObject was given and the target is still alive. The stored target is cleared at
	/// the end.
	/// </summary>
	void ApplyDamage()
	{
		if(Main.instance.gameMode == Main.GameModeType.REPLAY)
		{
			_targetObject = null;
			return;
		}

		if(splashRange > 0.0f)
		{
			// Splash stops here when the shooter's player has no enemy player data.
			PlayerData targetPlayerData = _shooterPlayerData.enemyPlayerData;

			if (targetPlayerData == null)
				return;

			if(_currentTrackMap != null)
			{
				List<IDestructible> splashTargets = new List<IDestructible>();
				
				// The square's side covers the range on both sides plus a margin: splashRange 1.5
				// gives 5 tiles, from the rounded impact tile minus 2 to plus 2.
				int splashRangeCount = (int)(splashRange * 2) + 2;
				// The tile's y index is the rounded, negated world z.
				IntVector2 tileIndex = new IntVector2(Mathf.RoundToInt(_targetPosition.x), Mathf.RoundToInt(-_targetPosition.z));
				for(int x = 0; x < splashRangeCount; ++x)
				{
					int tileX = tileIndex.x - (int)splashRange + x - 1;
					for(int y = 0; y < splashRangeCount; ++y)
					{
						int tileY = tileIndex.y - (int)splashRange + y - 1;
						
						// Tiles outside 0..43 on either axis are skipped.
						if(tileX < 0 || tileX >= 44 || tileY < 0 || tileY >= 44)
						{
							continue;
						}
						
						TrackingData currentTrackingData = _currentTrackMap.GetTrankingDataOnTile(tileX, tileY);

						// An attacking shooter hits defenders plus any destructible building
						// object on that tile from the enemy's background data. A defending
						// shooter, or one whose component is not ICompAttackable, hits attackers.
						if (_compshooter is ICompAttackable)
						{
							ICompAttackable shooter = _compshooter as ICompAttackable;
							if (shooter.isAttacker)
							{
								splashTargets.AddRange(currentTrackingData.compDefenderObjectList);

								BgTileObject bgObject = targetPlayerData.bgData.GetBgTileObject(new IntVector2(tileX, tileY));
								if (bgObject != null && bgObject is IDestructible)
								{
									IDestructible iBgObject = bgObject as IDestructible;
									if (!splashTargets.Contains(iBgObject))
									{
										splashTargets.Add(iBgObject);
									}
								}
							}
							else
							{
								splashTargets.AddRange(currentTrackingData.compAttackerObjectList);
							}
						}
						else
						{
							splashTargets.AddRange(currentTrackingData.compAttackerObjectList);
						}
					}
				}
				
				foreach(IDestructible target in splashTargets)
				{
					// Ground targets need a ground-attacking shot and take the favourite-category
					// damage; buildings are measured to their edge by subtracting half their inner
					// tile size.
					if(this.isGroundAttack == true && target.isGroundType == true)
					{
						// The impact y is flattened so that height does not count in the distance.
						_targetPosition.y = 0.0f;
						float tileInnerSize = 0.0f;
						if(target is BgTileObject)
						{
							tileInnerSize = (target as BgTileObject).bgResourceTable.innerTileSize * 0.5f;
						}
						if(Vector3.Distance(_targetPosition, target.attackablePosition) - tileInnerSize <= splashRange)
						{
							target.Damage(GetFavoriteTargetDamage(target), transform.forward, _shooter);
						}
					}
					else if(this.isAirAttack == true && target.isGroundType == false)
					{
						// Air targets take the plain damage, without the favourite multiplier.
						_targetPosition.y = 0.0f;
						if(Vector3.Distance(_targetPosition, target.attackablePosition) <= splashRange)
						{
							target.Damage(_damage, transform.forward, _shooter);
						}
					}
				}
			}
		}
		else
		{
			if(_targetGo != null)
			{
				IDestructible targetObject = _targetObject;
				
				if(targetObject != null && targetObject.isAlive)
				{
					targetObject.Damage(GetFavoriteTargetDamage(targetObject), transform.forward, _shooter);
				}
			}
		}

		_targetObject = null;
	}

	/// <summary>
	/// A building of the favourite category takes the damage times the multiplier; NONE and NORMAL
	/// name no favourite. Example: 20 damage with multiplier 2 gives 40.
	/// </summary>
	int GetFavoriteTargetDamage(IDestructible target)
	{
		// The cast truncates: 15 damage times 1.5 gives 22.
		BgObject bgObject = target as BgObject;
		if(bgObject != null && favoriteTargetCategoryType != BgTargetCategoryType.NONE && favoriteTargetCategoryType != BgTargetCategoryType.NORMAL && bgObject.bgTargetCategory == favoriteTargetCategoryType)
		{
			return (int)(_damage * damageMultiplier);
		}
		return _damage;
	}
}
