/*
 * Fires one lightning beam that hops through a list of targets in order, dealing each target its
 * own damage from the troop's chainAttackDamage table. Shoot stores the list and starts at index
 * 0. SetChainShotInfo works out the current target's object, aim point and damage, and restarts
 * the flight timer from the current position. Each update, UpdateChainShot grows the beam toward
 * the aim point; on arrival it deals damage through the base ApplyDamage, whose SetTargetObject
 * override returns the current list entry. It then moves to the hit point and sets up the next
 * hop, or removes the object after the last one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;

using Player.Bg;
using Player.Common.Interface;
using Player.Component.Interface;

using Player.Troop;
using Player.Hero;
using Player.Component;
namespace Player.Component{
    public class CompShotChainLightning : CompShot
    {
        /// <summary>
        /// This is the list object passed to Shoot, not a copy; OnDestroy empties and releases it.
        /// </summary>
        private List<IDestructible> _targetObjects;
        /// <summary>
        /// Index of the hop in flight; it becomes -1 once every target has been hit, which stops
        /// further updates.
        /// </summary>
        private int _currentTargetIndex;

        /// <summary>
        /// Sets the shooter data and the list directly instead of going through the base Shot.
        /// </summary>
        public void Shoot(TroopObject shooter, List<IDestructible> targets)
        {
            _shooterPlayerData = shooter.troopData.playerData;

            _targetObjects = targets;
            _currentTargetIndex = 0;

            _shooter = shooter.compTroopObject;
            _compshooter = shooter.compTroopObject;

            SetChainShotInfo();
        }

        private void SetChainShotInfo()
        {

            GameObject targetGo = null;
            CompShot.TargetType targetType = CompShot.TargetType.NONE;
            Vector3 offset = new Vector3(0, 0, 0);
            Vector3 position = Vector3.zero;

            // An index past the end of the list leaves the whole flight state unchanged.
            if (_targetObjects.Count > _currentTargetIndex)
            {
                // Kinds are tested in the order hero, building, troop, and the first match wins. A
                // target that is none of these leaves the aim at the world origin.
                CompHeroObject compHeroObject = _targetObjects[_currentTargetIndex] as CompHeroObject;
                if (compHeroObject != null)
                {
                    targetGo = compHeroObject.baseHeroObject.heroObjectGo;
                    targetType = CompShot.TargetType.HERO;
                    offset.y = compHeroObject.baseHeroObject.heroResourceTable.rangeAttackDamageYOffset;
                    position = _targetObjects[_currentTargetIndex].attackablePosition + offset;
                }
                else
                {
                    BgObject bgObject = _targetObjects[_currentTargetIndex] as BgObject;
                    if (bgObject != null)
                    {
                        targetGo = bgObject.compBgObject.gameObject;
                        targetType = CompShot.TargetType.BUILDING;
                        float tileSize = bgObject.bgProductTable.bgResourceTable.innerTileSize * 0.5f;
                        // Same random spread as the base troop overload: up to a quarter of
                        // innerTileSize on x and z.
                        Vector3 randomPosition = new Vector3(UnityEngine.Random.Range(-tileSize, tileSize) * 0.5f, 0.0f, UnityEngine.Random.Range(-tileSize, tileSize) * 0.5f);
                        position = _targetObjects[_currentTargetIndex].attackablePosition + randomPosition;
                    }
                    else
                    {
                        CompTroopObject compTroopObject = _targetObjects[_currentTargetIndex] as CompTroopObject;
                        if (compTroopObject != null)
                        {
                            targetGo = compTroopObject.troopObject.troopGo;
                            targetType = CompShot.TargetType.TROOP;
                            offset.y = compTroopObject.troopObject.troopResourceTable.effectYOffset;
                            position = _targetObjects[_currentTargetIndex].attackablePosition + offset;
                        }
                    }
                }

                _targetGo = targetGo;
                _targetPosition = position;
                if (targetGo != null)
                {
                    _targetTransform = targetGo.transform;
                    _targetPositionOffset = position - targetGo.transform.position;
                }

                
                // Each hop starts from wherever the object stands; UpdateChainShot moves it to the
                // previous hit point before calling here.
                _startPosition = transform.position;
                _startTime = Time.time;

                _flyTime = Vector3.Distance(_startPosition, _targetPosition) / speed;
                _dirToTarget = _targetPosition - _startPosition;
                if (_shooter as CompTroopObject != null)
                {
                    // Hop k takes entry k of chainAttackDamage, so the table needs at least as
                    // many entries as the target list.
                    _damage = (_shooter as CompTroopObject).troopProductTable.chainAttackDamage[_currentTargetIndex].value;
                }
                else
                {
                    _damage = 0;
                }
                _isJPoolObject = GetComponent<JPoolObject>();

                UpdateCachedFollowPosition();

                transform.localScale = Vector3.zero;

                this.isAirAttack = isAirAttack;
                this.isGroundAttack = isGroundAttack;
                this.favoriteTargetCategoryType = favoriteTargetCategoryType;
                this.splashRange = splashRange;

                if (_shooter as CompTroopObject != null)
                {
                    // Used by GetFavoriteTargetDamage on each hop's direct hit.
                    this.damageMultiplier = (_shooter as CompTroopObject).troopProductTable.damageMultiplier;
                }
                else
                {
                    this.damageMultiplier = 1.0f;
                }
                _targetType = targetType;

                // The launch effect and sound play only for the first hop, not for each bounce.
                if (_currentTargetIndex == 0)
                {
                    if (!string.IsNullOrEmpty(this.firEffect))
                    {
                        JEffect.instance.Play(this.firEffect, _startPosition, Quaternion.Euler(0, 0, 0), Vector3.one);
                    }

                    if (Settings.instance.sound)
                    {
                        AudioController.Play(shootAudioId);
                    }
                }
            }
        }
	
        protected override void Awake() {
            base.Awake();
        }
		
        protected override void OnDestroy() {
            // Clear also empties the caller's list, since it is the same object.
            if(_targetObjects != null) {
                _targetObjects.Clear();
                _targetObjects = null;
            }
			
            base.OnDestroy();
        }

        protected override void UpdateMono () {
            UpdateChainShot();
        }

        private void UpdateChainShot() {
            float toTargetLength = 0;
            float flyTime = _flyTime;

            // After the last hop the index is -1, so later updates do nothing.
            if(_currentTargetIndex < _targetObjects.Count && _currentTargetIndex >= 0)
            {
                if (IsTrackTarget())
                {
                    if (_targetTransform != null)
                    {
                        _targetPosition = _targetTransform.position + _targetPositionOffset;
                    }

                    toTargetLength = Vector3.Distance(_startPosition, _targetPosition);
                    flyTime = toTargetLength / speed;
                }

                float diffTime = Time.time - _startTime;
                float t = diffTime / flyTime;

                if (t > 1.0f)
                {
                    // The hit effect is placed at the aim point rather than at the object, because
                    // the stretching beam stays at its start point while it grows.
                    if (JEffect.instance != null)
                    {
                        JEffect.instance.Play(targetHitEffect, _targetPosition + targetHitEffectOffset, Quaternion.Euler(0, 0, 0), targetHitEffectScale);
                    }

                    if (Settings.instance.sound)
                    {
                        AudioController.Play(targetHitAudioId);
                    }

                    if (IsShakeCamera())
                    {
                        Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Once);
                    }

                    // Damage is applied before the index advances because SetTargetObject reads
                    // the current index.
                    ApplyDamage();

                    ++_currentTargetIndex;

                    if (_currentTargetIndex >= _targetObjects.Count)
                    {
                        _currentTargetIndex = -1;

                        if (_isJPoolObject != null)
                        {
                            if (JPool.instance != null)
                            {
                                JPool.instance.Despawn(gameObject);
                            }
                        }
                        else
                        {
                            GameObject.Destroy(gameObject);
                        }
                    }
                    else
                    {
                        // Moving to the hit point first makes SetChainShotInfo use it as the next
                        // start position.
                        _cachedTransform.position = _targetPosition;

                        SetChainShotInfo();
                    }

                }
                else
                {
                    if (_cachedTransform != null)
                    {

                        if (IsRotateRequired())
                        {
                            Vector3 dir = _dirToTarget;
                            if (IsTrackTarget())
                            {
                                dir = _targetPosition - _startPosition;
                            }
                            _cachedTransform.rotation = Quaternion.LookRotation(dir);
                        }

                        if (IsStretchRequired())
                        {
                            // The beam grows along z with progress: a length of 8 at t = 0.25
                            // gives a z scale of 2, while its position stays at the start point.
                            _cachedTransform.localScale = new Vector3(scale.x, scale.y, Mathf.Lerp(0, toTargetLength, t));
                        }
                        else
                        {
                            // This branch is not taken in this class, whose IsStretchRequired
                            // returns true.
                            float shotHeight = GetShotHeightFromCurve(t);

                            _cachedTransform.position = Vector3.Lerp(_startPosition, _targetPosition, t);
                            _cachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y + shotHeight, _cachedTransform.position.z);

                            _cachedTransform.localScale = new Vector3(scale.x + shotHeight * 0.1f, scale.y + shotHeight * 0.1f, scale.z + shotHeight * 0.1f);
                        }
                    }
                }
            }
        }
	
        protected override float GetShotHeightFromCurve( float t ) {
            return 0f;
        }
		
        protected override bool IsTrackTarget() {
            return true;
        }
		
        protected override bool IsShakeCamera() {
            return false;
        }
		
        protected override bool IsRotateRequired() {
            return true;
        }
		
        protected override bool IsStretchRequired() {
            return true;
        }
		
        /// <summary>
        /// The direct hit in ApplyDamage goes to the current hop's target instead of a single
        /// stored object.
        /// </summary>
        protected override IDestructible SetTargetObject() {
            return _targetObjects[_currentTargetIndex];
        }
    }
}
