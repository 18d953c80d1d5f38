/*
 * Moves a projectile from its launch point to a target over time and deals damage when it arrives.
 * Each Shoot overload (hero, troop or building shooter) records who fired and works out the
 * target's game object, aim point and kind. It then hands these to Shot, which stores the flight
 * state, sets the scale to zero and plays the launch effect and sound. Each update a subclass
 * calls UpdateShot, which interpolates toward the aim point and adds the subclass's arc height; on
 * arrival it plays the hit effect, removes the object and calls ApplyDamage. ApplyDamage either
 * damages every enemy in a disc of tracking-map cells, when splashRange is positive, or damages
 * the single target from SetTargetObject. Subclasses choose tracking, rotation, stretching, camera
 * shake and arc height through the abstract hooks.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;

using Player.Bg;
using Player.Common.Interface;
using Player.Component.Interface;
using Player.Component.Utilities;

using Player.Troop;
using Player.Hero;
namespace Player.Component {

    public abstract class CompShot : MonoController
    {
        /// <summary>
        /// Passed as the attacker to Damage. It holds the hero's or troop's component, or the
        /// BgObject itself for a building shooter; a troop component here also makes splash damage
        /// be worked out per target.
        /// </summary>
        protected object _shooter;
        /// <summary>
        /// Always the shooter's component; ApplyDamage checks it for ICompAttackable to decide
        /// which side's units the splash hits.
        /// </summary>
        protected object _compshooter;
        /// <summary>
        /// World units per second; flight time is distance divided by this, so a target 10 units
        /// away at speed 20 is reached after 0.5 seconds.
        /// </summary>
        public float speed;
        /// <summary>
        /// Sampled by subclasses at flight progress t to lift the shot above the straight line; the
        /// lift also enlarges non-stretching shots by a tenth of its value.
        /// </summary>
        public AnimationCurve shotYCurve;
        /// <summary>
        /// Base local scale written during flight; Shot sets localScale to zero, so the shot is
        /// invisible until the first UpdateShot call writes the scale back.
        /// </summary>
        public Vector3 scale;
        /// <summary>
        /// Effect name played at the launch point by Shot; skipped when null or empty.
        /// </summary>
        public string firEffect;
        public string shootAudioId;
        public string targetHitEffect;
        public string targetHitAudioId;
        /// <summary>
        /// Added to the shot's position on arrival before the hit effect is played there.
        /// </summary>
        public Vector3 targetHitEffectOffset;
        public Vector3 targetHitEffectScale = new Vector3(1f, 1f, 1f);

        protected GameObject _targetGo;
        protected Transform _targetTransform;
        /// <summary>
        /// Aim point; tracking shots recompute it each update from the target's transform plus
        /// _targetPositionOffset.
        /// </summary>
        protected Vector3 _targetPosition;
        /// <summary>
        /// Aim point minus the target object's position at launch, so a moving target keeps being
        /// hit at the same relative spot, including any y offset added by Shoot.
        /// </summary>
        protected Vector3 _targetPositionOffset;
        protected Vector3 _startPosition;
        protected float _startTime;
        /// <summary>
        /// Flight duration fixed at launch; tracking shots derive their own each update from the
        /// current distance instead.
        /// </summary>
        protected float _flyTime;
        /// <summary>
        /// Damage dealt on arrival; a troop shooter's splash overwrites it for each target.
        /// </summary>
        protected int _damage;
        /// <summary>
        /// Non-null when the object carries a JPoolObject; on arrival the shot is then despawned to
        /// JPool instead of destroyed.
        /// </summary>
        protected JPoolObject _isJPoolObject;
        /// <summary>
        /// Direct-hit target returned by the base SetTargetObject; cleared after damage is applied.
        /// </summary>
        private IDestructible _targetObject;
        protected Transform _cachedTransform;
        protected CompShot.TargetType _targetType;
        protected PlayerData _shooterPlayerData;
        /// <summary>
        /// Launch direction, used for facing by shots that rotate but do not track.
        /// </summary>
        protected Vector3 _dirToTarget;
        /// <summary>
        /// Battle tracking map set in Awake; it is null in build, replay and visit modes, and a
        /// null map makes the splash step damage nothing.
        /// </summary>
        protected TrackingMap _currentTrackMap;
        /// <summary>
        /// Follow components under the shot; each Shot resets them to the launch point so a reused
        /// pooled shot does not start from its old place.
        /// </summary>
        protected JTransform_FollowPosition[] _cachedFollowPos;

        /// <summary>
        /// Extra height at flight progress t (0 at launch, 1 on arrival), added to the y of the
        /// interpolated position.
        /// </summary>
        protected abstract float GetShotHeightFromCurve(float t);
        /// <summary>
        /// When true, the aim point follows the target's transform and flight time is recomputed
        /// from the current distance each update.
        /// </summary>
        protected abstract bool IsTrackTarget();
        protected abstract bool IsShakeCamera();
        protected abstract bool IsRotateRequired();
        protected abstract bool IsStretchRequired();

        public bool isGroundAttack { get; set; }
        public bool isAirAttack { get; set; }
        public float splashRange { get; set; }
        public BgTargetCategoryType favoriteTargetCategoryType { get; set; }
        /// <summary>
        /// A direct hit on a building of favoriteTargetCategoryType deals the damage times this.
        /// </summary>
        public float damageMultiplier { get; set; }

        /// <summary>
        /// The three type checks are separate ifs, so a target matching several takes the last
        /// matching kind. A target matching none keeps a null object, type NONE and the world
        /// origin as aim point.
        /// </summary>
        public virtual void Shoot(BaseHeroObject baseHeroObjectShooter, IDestructible target)
        {
            _shooterPlayerData = baseHeroObjectShooter.heroData.playerData;
            _targetObject = target;
            _shooter = baseHeroObjectShooter.compHeroObject;
            _compshooter = baseHeroObjectShooter.compHeroObject;

            GameObject targetGo = null;
            CompShot.TargetType targetType = CompShot.TargetType.NONE;
            Vector3 offset = new Vector3(0, 0, 0);
            Vector3 position = Vector3.zero;

            CompHeroObject compHeroObject = target as CompHeroObject;
            if (compHeroObject != null)
            {
                targetGo = compHeroObject.baseHeroObject.heroObjectGo;
                targetType = CompShot.TargetType.HERO;
                // The hero's table y offset raises the aim point above attackablePosition; an
                // offset of 1.2 aims 1.2 units higher.
                offset.y = compHeroObject.baseHeroObject.heroResourceTable.rangeAttackDamageYOffset;
                position = target.attackablePosition + offset;
            }

            BgObject bgObject = target as BgObject;
            if (bgObject != null)
            {
                targetGo = bgObject.compBgObject.gameObject;
                targetType = CompShot.TargetType.BUILDING;
                // Hero shooters aim at a building's attackablePosition with no offset or spread.
                position = target.attackablePosition;
            }

            CompTroopObject compTroopObject = target as CompTroopObject;
            if (compTroopObject != null)
            {
                targetGo = compTroopObject.troopObject.troopGo;
                targetType = CompShot.TargetType.TROOP;
                offset.y = compTroopObject.troopResourceTable.effectYOffset;
                position = target.attackablePosition + offset;
            }

            // Hero shots pass the hero's own damage together with its table's ground/air flags,
            // splash range, favourite category and multiplier.
            Shot(baseHeroObjectShooter.attackDamage, targetGo, position, targetType,
                baseHeroObjectShooter.heroProductTable.isAttackGround,
                baseHeroObjectShooter.heroProductTable.isAttackAir,
                baseHeroObjectShooter.heroProductTable.splashDamageRange,
                baseHeroObjectShooter.heroProductTable.favoriteTargetBgCategory,
                baseHeroObjectShooter.heroProductTable.damageMultiplier);
        }

        /// <summary>
        /// Resolves the target the same way as the hero overload, except that buildings are aimed
        /// at a random point near their attackable position.
        /// </summary>
        public void Shoot(TroopObject shooter, IDestructible target)
        {
            _shooterPlayerData = shooter.troopData.playerData;
            _targetObject = target;
            _shooter = shooter.compTroopObject;
            _compshooter = shooter.compTroopObject;

            GameObject targetGo = null;
            CompShot.TargetType targetType = CompShot.TargetType.NONE;
            Vector3 offset = new Vector3(0, 0, 0);
            Vector3 position = Vector3.zero;

            CompHeroObject compHeroObject = target as CompHeroObject;
            if (compHeroObject != null)
            {
                targetGo = compHeroObject.baseHeroObject.heroObjectGo;
                targetType = CompShot.TargetType.HERO;
                offset.y = compHeroObject.baseHeroObject.heroResourceTable.rangeAttackDamageYOffset;
                position = target.attackablePosition + offset;
            }

            BgObject bgObject = target as BgObject;
            if (bgObject != null)
            {
                targetGo = bgObject.compBgObject.gameObject;
                targetType = CompShot.TargetType.BUILDING;
                // The x and z offsets each lie within a quarter of innerTileSize either way:
                // innerTileSize 4 gives tileSize 2, Random.Range(-2, 2) times 0.5, so up to 1 unit
                // off.
                float tileSize = bgObject.bgProductTable.bgResourceTable.innerTileSize * 0.5f;
                Vector3 randomPosition = new Vector3(UnityEngine.Random.Range(-tileSize, tileSize) * 0.5f, 0.0f, UnityEngine.Random.Range(-tileSize, tileSize) * 0.5f);
                position = target.attackablePosition + randomPosition;
            }

            CompTroopObject compTroopObject = target as CompTroopObject;
            if (compTroopObject != null)
            {
                targetGo = compTroopObject.troopObject.troopGo;
                targetType = CompShot.TargetType.TROOP;
                offset.y = compTroopObject.troopObject.troopResourceTable.effectYOffset;
                position = target.attackablePosition + offset;
            }

            Shot(shooter.attackDamage, targetGo, position, targetType,
                shooter.troopProductTable.isAttackGround,
                shooter.troopProductTable.isAttackAir,
                shooter.troopProductTable.splashDamageRange,
                shooter.troopProductTable.favoriteTargetBgCategory,
                shooter.troopProductTable.damageMultiplier);
        }

        /// <summary>
        /// Only hero and troop targets are resolved here. For any other target the offset stays
        /// zero and targetGo stays null, so the shot aims at attackablePosition without following
        /// anything.
        /// </summary>
        public void Shoot(BgObject shooter, IDestructible target)
        {
            _shooterPlayerData = shooter.bgData.playerData;
            _targetObject = target;
            _shooter = shooter;
            _compshooter = shooter.compBgObject;

            GameObject targetGo = null;
            CompShot.TargetType targetType = CompShot.TargetType.NONE;
            Vector3 offset = new Vector3(0, 0, 0);

            CompHeroObject compHeroObject = target as CompHeroObject;
            if (compHeroObject != null)
            {
                targetGo = compHeroObject.baseHeroObject.heroObjectGo;
                targetType = CompShot.TargetType.HERO;
                offset.y = compHeroObject.baseHeroObject.heroResourceTable.rangeAttackDamageYOffset;
            }

            CompTroopObject compTroopObject = target as CompTroopObject;
            if (compTroopObject != null)
            {
                targetGo = compTroopObject.troopObject.troopGo;
                targetType = CompShot.TargetType.TROOP;
                offset.y = compTroopObject.troopResourceTable.effectYOffset;
            }

            // Favourite category NONE with multiplier 1 makes GetFavoriteTargetDamage return a
            // building shot's damage unchanged.
            Shot(GetBgAttackDamage(shooter), targetGo, target.attackablePosition + offset, targetType,
                shooter.bgProductTable.isAttackGround,
                shooter.bgProductTable.isAttackAir,
                shooter.bgProductTable.splashRange,
                BgTargetCategoryType.NONE, 1f);
        }

        /// <summary>
        /// Returns the table damage plus the buff share, truncated to int, read through the
        /// shooter's BgDefense cast. attackDamage 10 with dmgBuffRate 0.15 gives 10 + (int)1.5 =
        /// 11.
        /// </summary>
        private int GetBgAttackDamage(BgObject bgObject)
        {
            float buffDamage = bgObject.bgProductTable.attackDamage * (bgObject as BgDefense).dmgBuffRate;
            int damage = bgObject.bgProductTable.attackDamage + (int)buffDamage;
            return damage;
        }

        /// <summary>
        /// Fires at a fixed ground point with no target object. _targetGo is null, so the aim never
        /// moves and ApplyDamage deals damage only through the splash path.
        /// </summary>
        public virtual void Shoot(BgObject shooter, Vector3 targetPos)
        {
            _shooterPlayerData = shooter.bgData.playerData;
            _shooter = shooter;
            _compshooter = shooter.compBgObject;

            Shot(GetBgAttackDamage(shooter), null, targetPos, CompShot.TargetType.TROOP,
                shooter.bgProductTable.isAttackGround,
                shooter.bgProductTable.isAttackAir,
                shooter.bgProductTable.splashRange,
                BgTargetCategoryType.NONE, 1f);
        }

        /// <summary>
        /// Launch step shared by every Shoot overload. It reads _startPosition from
        /// transform.position, so the object must already stand at the launch point when this runs.
        /// </summary>
        public void Shot(int damage, GameObject targetGo, Vector3 targetPos, CompShot.TargetType targetType, bool isGroundAttack, bool isAirAttack, float splashRange, BgTargetCategoryType favoriteTargetCategoryType = BgTargetCategoryType.NONE, float favoriteTargetDamageMultiplier = 1f)
        {
            _targetGo = targetGo;
            _targetPosition = targetPos;
            // Without a target object the transform and offset are reset, so a pooled shot does
            // not keep following the previous target.
            if (targetGo != null)
            {
                _targetTransform = targetGo.transform;
                _targetPositionOffset = targetPos - targetGo.transform.position;
            }
            else
            {
                _targetTransform = null;
                _targetPositionOffset = Vector3.zero;
            }

            _startPosition = transform.position;
            _startTime = Time.time;

            _flyTime = Vector3.Distance(_startPosition, _targetPosition) / speed;
            _dirToTarget = _targetPosition - _startPosition;
            _damage = damage;
            // Looked up on every launch; it decides on arrival whether the object is despawned or
            // destroyed.
            _isJPoolObject = GetComponent<JPoolObject>();

            UpdateCachedFollowPosition();

            transform.localScale = Vector3.zero;

            this.isAirAttack = isAirAttack;
            this.isGroundAttack = isGroundAttack;
            this.favoriteTargetCategoryType = favoriteTargetCategoryType;
            this.splashRange = splashRange;
            this.damageMultiplier = favoriteTargetDamageMultiplier;
            _targetType = targetType;

            if (!string.IsNullOrEmpty(firEffect))
            {
                JEffect.instance.Play(firEffect, _startPosition, Quaternion.Euler(0, 0, 0), Vector3.one);
            }

            // The launch sound needs both the global sound setting and a non-empty id.
            if (Settings.instance.sound && !string.IsNullOrEmpty(shootAudioId))
            {
                AudioController.Play(shootAudioId);
            }
        }

        /// <summary>
        /// Passes the current position as the start point to every cached follow component; does
        /// nothing when none were found.
        /// </summary>
        protected void UpdateCachedFollowPosition()
        {
            if (_cachedFollowPos != null && _cachedFollowPos.Length > 0)
            {
                for (int i = 0; i < _cachedFollowPos.Length; i++)
                {
                    _cachedFollowPos[i].SetStartPoint(transform.position);
                }
            }
        }

        /// <summary>
        /// Caches the transform and the follow components, including inactive children, and picks
        /// the tracking map by game mode.
        /// </summary>
        protected virtual void Awake()
        {
            _cachedTransform = transform;
            _cachedFollowPos = GetComponentsInChildren<JTransform_FollowPosition>(true);

            // Modes not listed leave _currentTrackMap unset, which is null on a fresh component.
            switch (Main.instance.gameMode)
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
                case Main.GameModeType.HADES_MISSION:
                    _currentTrackMap = Main.instance.currentBattleController.trackMap;
                    break;
            }
        }

        /// <summary>
        /// Dropping the cached transform makes any later UpdateShot skip movement and the hit
        /// effect.
        /// </summary>
        protected virtual void OnDestroy()
        {
            _cachedTransform = null;
            _currentTrackMap = null;
        }

        /// <summary>
        /// Progress is based on elapsed time rather than per-update steps: t is the seconds since
        /// launch over flight time, and t above 1 means arrival. Example: speed 20, target 10 units
        /// away, 0.25 s after launch gives t = 0.5, so the shot is halfway plus the curve height at
        /// 0.5.
        /// </summary>
        protected void UpdateShot()
        {
            float toTargetLength = 0;
            float flyTime = _flyTime;

            if (IsTrackTarget())
            {
                if (_targetTransform != null)
                {
                    _targetPosition = _targetTransform.position + _targetPositionOffset;
                }

                // Tracking shots measure from the fixed launch point to the moved aim point, so a
                // target moving away lengthens the flight and lowers t.
                toTargetLength = Vector3.Distance(_startPosition, _targetPosition);
                flyTime = toTargetLength / speed;
            }

            float diffTime = Time.time - _startTime;
            float t = diffTime / flyTime;

            // Arrival is handled in a single update, in this order: hit effect at the shot's
            // current position, sound, optional camera shake, removal, then damage.
            if (t > 1.0f)
            {
                if (_cachedTransform != null && JEffect.instance != null)
                {
                    JEffect.instance.Play(targetHitEffect, _cachedTransform.position + targetHitEffectOffset, Quaternion.Euler(0, 0, 0), targetHitEffectScale);
                }

                if (Settings.instance.sound)
                {
                    AudioController.Play(targetHitAudioId);
                }

                if (IsShakeCamera())
                {
                    Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Once);
                }

                if (_isJPoolObject != null)
                {
                    if (JPool.instance != null)
                    {
                        JPool.instance.Despawn(gameObject);
                    }
                }
                else
                {
                    // Unity destroys the object at the end of the frame, so ApplyDamage below can
                    // still read transform.forward.
                    GameObject.Destroy(gameObject);
                }

                // Replays show the hit but deal no damage.
                if (Main.instance.gameMode != Main.GameModeType.REPLAY)
                {
                    ApplyDamage();
                }
            }
            else if (_cachedTransform != null)
            {
                float shotHeight = GetShotHeightFromCurve(t);

                // The position is interpolated along a straight line first; the curve height is
                // then added to y only.
                _cachedTransform.position = Vector3.Lerp(_startPosition, _targetPosition, t);
                _cachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y + shotHeight, _cachedTransform.position.z);

                if (IsRotateRequired())
                {
                    Vector3 dir = _dirToTarget;
                    if (IsTrackTarget())
                    {
                        // A tracking shot faces the current aim point, measured from the launch
                        // point rather than from the shot's own position.
                        dir = _targetPosition - _startPosition;
                    }
                    _cachedTransform.rotation = Quaternion.LookRotation(dir);
                }

                if (IsStretchRequired())
                {
                    // Stretching shots keep the x and y scale and set z to toTargetLength, the
                    // start-to-target distance measured in this update.
                    _cachedTransform.localScale = new Vector3(scale.x, scale.y, toTargetLength);
                }
                else
                {
                    // Non-stretching shots grow by a tenth of the arc height on every axis: a
                    // height of 2 adds 0.2 to each scale component.
                    _cachedTransform.localScale = new Vector3(scale.x + shotHeight * 0.1f, scale.y + shotHeight * 0.1f, scale.z + shotHeight * 0.1f);
                }
            }
        }

        /// <summary>
        /// A splash shot never falls through to the direct hit below. The replay check here also
        /// covers callers, such as the chain shot, that call this without checking the mode
        /// themselves.
        /// </summary>
        protected void ApplyDamage()
        {
            if (Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                _targetObject = null;
                return;
            }

            if (splashRange > 0f)
            {
                // Splash damages the shooter's enemy player; without one, nothing is damaged.
                PlayerData enemyPlayerData = _shooterPlayerData.enemyPlayerData;
                if (enemyPlayerData == null)
                {
                    return;
                }

                if (_currentTrackMap != null)
                {
                    List<IDestructible> targets = new List<IDestructible>();
                    // Cells are half a world unit wide with z negated, and the casts truncate
                    // toward zero: aim (3.7, 0, -5.2) gives center (7, 10).
                    IntVector2 center = new IntVector2((int)(_targetPosition.x * 2f), -(int)(_targetPosition.z * 2f));
                    // This is the cell count of a disc of radius splashRange world units, twice
                    // that in cells. splashRange 2 gives round(50.265) = 50 cells, read from the
                    // precomputed offsets in DeltaCache.
                    int cellCount = Mathf.RoundToInt(splashRange * 2f * splashRange * 2f * 3.1415927f);

                    // Each of the first cellCount DeltaCache entries is read as an offset from
                    // center.
                    for (int cell = 0; cell < cellCount; cell++)
                    {
                        int tileX = center.x + DeltaCache.CacheX[cell];
                        int tileY = center.y + DeltaCache.CacheY[cell];
                        // Cells outside the doubled map size are skipped before the tracking map
                        // is read.
                        if (tileX < 0 || tileX >= BgData.MAP_WIDTH * 2 || tileY < 0 || tileY >= BgData.MAP_HEIGHT * 2)
                        {
                            continue;
                        }

                        TrackingData trackingData = _currentTrackMap.GetTrankingDataOnTile(tileX, tileY);
                        if (_compshooter is ICompAttackable)
                        {
                            ICompAttackable compAttackable = _compshooter as ICompAttackable;
                            // An attacking shooter hits defender units and enemy buildings. A
                            // defending shooter hits attacker units, and enemy buildings only in
                            // HADES_MISSION.
                            if (compAttackable.isAttacker)
                            {
                                targets.AddRange(trackingData.compDefenderObjectList);
                                // The building lookup halves the cell to a tile, so the cells
                                // (6,10), (7,10), (6,11) and (7,11) all return tile (3,5);
                                // Contains keeps each building from being added more than once.
                                List<BgTileObject> bgTileObjects = enemyPlayerData.bgData.GetBgTileObjects(new IntVector2(tileX / 2, tileY / 2));
                                if (bgTileObjects != null)
                                {
                                    for (int i = 0; i < bgTileObjects.Count; i++)
                                    {
                                        BgTileObject bgTileObject = bgTileObjects[i];
                                        if (bgTileObject != null && bgTileObject is IDestructible)
                                        {
                                            IDestructible destructible = bgTileObject as IDestructible;
                                            if (!targets.Contains(destructible))
                                            {
                                                targets.Add(destructible);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                targets.AddRange(trackingData.compAttackerObjectList);
                                if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
                                {
                                    BgTileObject bgTileObject = enemyPlayerData.bgData.GetBgTileObject(new IntVector2(tileX / 2, tileY / 2));
                                    if (bgTileObject != null && bgTileObject is IDestructible)
                                    {
                                        IDestructible destructible = bgTileObject as IDestructible;
                                        if (!targets.Contains(destructible))
                                        {
                                            targets.Add(destructible);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    for (int i = 0; i < targets.Count; i++)
                    {
                        // A troop shooter recomputes damage for each target through
                        // GetFinalDamage, overwriting _damage before every hit.
                        if (_shooter is CompTroopObject)
                        {
                            _damage = (_shooter as CompTroopObject).GetFinalDamage(targets[i]);
                        }

                        // Defense buildings get this shot's OnTargetDamaged as their damage hook
                        // before they are hit.
                        if (targets[i] is BgDefense)
                        {
                            targets[i].onTargetDamaged = OnTargetDamaged;
                        }

                        // The ground and air flags filter targets by type; splash damage does not
                        // apply the favourite-target multiplier.
                        if (isGroundAttack && targets[i].isGroundType)
                        {
                            targets[i].Damage(_damage, transform.forward, _shooter);
                        }
                        else if (isAirAttack && !targets[i].isGroundType)
                        {
                            targets[i].Damage(_damage, transform.forward, _shooter);
                        }
                    }
                }
                return;
            }

            // A direct hit needs a target object to have been set and a live target, and it
            // applies the favourite multiplier.
            if (_targetGo)
            {
                IDestructible target = SetTargetObject();
                if (target != null && target.isAlive)
                {
                    target.Damage(GetFavoriteTargetDamage(target), transform.forward, _shooter);
                }
            }
            // In the base class, a second call after this finds no direct target.
            _targetObject = null;
        }

        /// <summary>
        /// NONE and NORMAL name no favourite. Example: 20 damage with multiplier 2 gives 40.
        /// </summary>
        private int GetFavoriteTargetDamage(IDestructible target)
        {
            BgObject bgObject = target as BgObject;
            if (bgObject != null && favoriteTargetCategoryType != BgTargetCategoryType.NONE && favoriteTargetCategoryType != BgTargetCategoryType.NORMAL && bgObject.bgTargetCategory == favoriteTargetCategoryType)
            {
                return (int)(_damage * damageMultiplier);
            }
            return _damage;
        }

        /// <summary>
        /// Subclasses override this to choose the direct-hit target; the base returns the object
        /// stored by Shoot.
        /// </summary>
        protected virtual IDestructible SetTargetObject()
        {
            return _targetObject;
        }

        /// <summary>
        /// Hook assigned to BgDefense targets hit by splash; it does nothing in the base class.
        /// </summary>
        protected virtual void OnTargetDamaged(ref int damage, object attacker, object target)
        {
        }

        /// <summary>
        /// Draws the splash cells as 0.4-unit cubes by mapping each cell back to world space: cell
        /// (7, 10) is drawn at (3.5, 0, -5).
        /// </summary>
        private void OnDrawGizmos()
        {
            IntVector2 center = new IntVector2((int)(_targetPosition.x * 2f), -(int)(_targetPosition.z * 2f));
            int cellCount = Mathf.RoundToInt(splashRange * 2f * splashRange * 2f * 3.1415927f);
            for (int cell = 0; cell < cellCount; cell++)
            {
                int tileX = center.x + DeltaCache.CacheX[cell];
                int tileY = center.y + DeltaCache.CacheY[cell];
                Gizmos.DrawCube(new Vector3(tileX / 2f, 0f, -tileY / 2f), Vector3.one * 0.4f);
            }
        }

        [Beebyte.Obfuscator.Skip]
        public enum TargetType
        {
            NONE = 0,
            TROOP = 1,
            BUILDING = 2,
            HERO = 3,
            ALL = 4,
        }
    }
}
