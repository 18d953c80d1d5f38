/*
 * Steers a hero without following a path. While moving, UpdateMono pushes it forward every frame.
 * Only when the hero enters a new half-unit tile does it update the track map and pathfinder
 * penalties and choose a new heading from its target position, its target object, the tile's
 * potential field or a fixed point. Ground units then bend that heading away from blocked
 * neighbour tiles. Init must run before InitMove and Move, and CleanUp removes the hero from the
 * track map.
 */
using UnityEngine;
using Player.Component.Interface;
using Player.Common.Interface;
using System;
using Player.Hero;
using Player.Troop;
using RenriVo.AssistantSystem;
using J = RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using System.Collections.Generic;
using Player.Component.Utilities;
using RenriVo.Base;
using RenriVo.Controller;

namespace Player.Hero.Handler
{
    public class HadesMoveHandler
        : MonoController
        , ICompMovable
    {
        /// <summary>
        /// Eased toward the hero's forward while moving and snapped to it when stopped; exposed
        /// through targetDirection.
        /// </summary>
        private Vector3 _targetDirection;

        private Player.Component.Utilities.TrackingMap _currentTrackMap;
        private Player.Component.CompHeroObject _compHeroObject;
        private RenriVo.AssistantSystem.J.IntVector2 _currentTilePos;
        private float _speed;
        private Vector3 _straightDirection;
        private bool _canMove;
        private Vector3 _potentialDirection;
        private PathFinder _pathFinder;
        /// <summary>
        /// Amount added to or taken from the x heading for each blocked side neighbour.
        /// </summary>
        private int penelty = 1;

        public HadesMoveHandler()
        {
            
        }

        /// <summary>
        /// Own heroes start facing +z and others -z; movement stays off until Move.
        /// </summary>
        public void Init(BaseHeroObject baseHeroObject)
        {
            _compHeroObject = baseHeroObject.compHeroObject;
            _speed = baseHeroObject.speed;

            if (baseHeroObject.isMine)
            {
                _straightDirection = Vector3.forward;
            }
            else
            {
                _straightDirection = -Vector3.forward;
            }

            _targetDirection = _straightDirection;

            _currentTrackMap = Main.instance.currentBattleController.trackMap;
            _canMove = false;
            RotateTowards(_straightDirection);
            _potentialDirection = _straightDirection;
            _pathFinder = Main.instance.quarterMapSubController.pathFinder;
            
        }

        /// <summary>
        /// Heading work happens only on tile changes, so between changes the hero keeps a straight
        /// line.
        /// </summary>
        protected override void UpdateMono()
        {
            if (_canMove)
            {
                _compHeroObject.transform.localPosition += _compHeroObject.transform.forward * _speed * Time.deltaTime;

                // Tiles are half a unit wide and the casts truncate toward zero: x 3.7 and z 2.3
                // give (7, -4).
                J.IntVector2 tilePos = new J.IntVector2((int)(_compHeroObject.transform.localPosition.x * 2), -(int)(_compHeroObject.transform.localPosition.z * 2));
                if (!_currentTilePos.Equals(tilePos))
                {
                    // The old tile is read before _currentTilePos is replaced, so the track map
                    // move and the penalty removal apply to the tile just left, and the penalty is
                    // then added on the new one.
                    _currentTrackMap.MoveUnit(_compHeroObject, _compHeroObject.isAttacker, _currentTilePos, tilePos);
                    _pathFinder.RemovePanelty(_currentTilePos.x, _currentTilePos.y);
                    _currentTilePos = tilePos;
                    _pathFinder.AddPanelty(_currentTilePos.x, _currentTilePos.y);

                    // Starts from the current facing, which the branches below replace or add to.
                    _potentialDirection = _compHeroObject.transform.forward;

              
                    if (_compHeroObject.baseHeroObject.isMine)
                    {
                        // An own hero heads to targetPosition first, then toward targetObject;
                        // otherwise it adds the node's potential vector, or the straight direction
                        // when that vector is zero.
                        if (_compHeroObject.targetPosition != Vector3.zero)
                        {
                            _potentialDirection = (_compHeroObject.targetPosition - _compHeroObject.attackablePosition).normalized;
                        }
                        else if (_compHeroObject.targetObject != null)
                        {
                            _potentialDirection = (_compHeroObject.targetObject.attackablePosition - _compHeroObject.transform.position).normalized;
                        }
                        else
                        {
                            
                            PathNode currentNode = _pathFinder.GetNode(_currentTilePos.x, _currentTilePos.y);
                            Vector3 panelty = new Vector3(currentNode.potentialX, 0, currentNode.potentialY);

                            if (panelty != Vector3.zero)
                            {
                                _potentialDirection += panelty;
                            }
                            else
                            {
                                _potentialDirection += _straightDirection;
                            }
                        }

                    }
                    else
                    {
                        if (_compHeroObject.targetObject != null)
                        {
                            _potentialDirection = (_compHeroObject.targetObject.attackablePosition - _compHeroObject.transform.position).normalized;
                        }
                        else
                        {
                            // An enemy hero without a target adds the unit direction toward a
                            // fixed point to its current facing.
                            _potentialDirection += (new Vector3(22, 0, -10) - _compHeroObject.transform.position).normalized;
                        }
                    }

                    if(_compHeroObject.isGroundType)
                    {
                        CalculateBlockedVector(tilePos);
                    }
                    
                    RotateTowards(_potentialDirection);
                }

                // Uses Time.deltaTime as the Slerp fraction, so the eased direction lags behind
                // the real facing.
                _targetDirection = Vector3.Slerp(_targetDirection, _compHeroObject.transform.forward, Time.deltaTime);
            }
            else
            {
                _targetDirection = _compHeroObject.transform.forward;
            }
        }

        /// <summary>
        /// Keeps only the yaw of dir; a zero vector is skipped, leaving the rotation unchanged.
        /// </summary>
        private void RotateTowards(Vector3 dir)
        {
            if (dir != Vector3.zero)
            {
                Quaternion result = Quaternion.LookRotation(dir);
                var eulerAngles = result.eulerAngles;
                eulerAngles.z = 0;
                eulerAngles.x = 0;
                result = Quaternion.Euler(eulerAngles);

                _compHeroObject.transform.rotation = result;
            }
        }

        /// <summary>
        /// Checks the eight neighbours, and a null node counts as blocked. Blocked tiles on the x-1
        /// side push x up by penelty and those on the x+1 side push it down. A blocked tile
        /// straight ahead or behind in y zeroes z, and open x±1 tiles in the same row add a random
        /// nudge of up to penelty. Example: only the left tile blocked and the right one open gives
        /// x += 1 plus a random 0 to 1.
        /// </summary>
        private void CalculateBlockedVector(J.IntVector2 currentTilePos)
        {
            PathNode node = _pathFinder.GetNode(currentTilePos.x - 1, currentTilePos.y - 1);
            if (node == null || !node.walkable)
            {
                _potentialDirection.x += penelty;
            }

            node = _pathFinder.GetNode(currentTilePos.x, currentTilePos.y - 1);
            if (node == null || !node.walkable)
            {
                _potentialDirection.z = 0;
            }

            node = _pathFinder.GetNode(currentTilePos.x + 1, currentTilePos.y - 1);
            if (node == null || !node.walkable)
            {
                _potentialDirection.x -= penelty;
            }

            node = _pathFinder.GetNode(currentTilePos.x - 1, currentTilePos.y);
            if (node == null || !node.walkable)
            {
                _potentialDirection.x += penelty;
            }
            else
            {
                _potentialDirection.x -= penelty * UnityEngine.Random.value;
            }

            node = _pathFinder.GetNode(currentTilePos.x + 1, currentTilePos.y);
            if (node == null || !node.walkable)
            {
                _potentialDirection.x -= penelty;
            }
            else
            {
                _potentialDirection.x += penelty * UnityEngine.Random.value;
            }

            node = _pathFinder.GetNode(currentTilePos.x - 1, currentTilePos.y + 1);
            if (node == null || !node.walkable)
            {
                _potentialDirection.x += penelty;
            }

            node = _pathFinder.GetNode(currentTilePos.x, currentTilePos.y + 1);
            if (node == null || !node.walkable)
            {
                _potentialDirection.z = 0;
            }

            node = _pathFinder.GetNode(currentTilePos.x + 1, currentTilePos.y + 1);
            if (node == null || !node.walkable)
            {
                _potentialDirection.x -= penelty;
            }
        }

        public Vector3 targetDirection
        {
            get
            {
                return _targetDirection;
            }

            set
            {
                _targetDirection = value;
            }
        }

        /// <summary>
        /// Sets the starting tile that UpdateMono compares against; call it before Move so the
        /// first tile change is measured from the right place.
        /// </summary>
        public void InitMove(J.IntVector2 tilePos)
        {
            _currentTilePos = tilePos;
        }

        public void Move()
        {
            _canMove = true;
        }

        public void Stop()
        {

            _canMove = false;
        }

        /// <summary>
        /// Path-related members hold no state: this always reports arrival, GetDestinationNode
        /// returns zero, and ForcePath and SetPath do nothing.
        /// </summary>
        public bool IsReachedDestination()
        {
            return true;
        }

        public bool IsMoving()
        {
            return _canMove;
        }

        public void SetSpeed(float speed)
        {
            _speed = speed;
        }

        public float GetSpeed()
        {
            return _speed;
        }

        public void ForcePath(List<Vector3> path)
        {
        }

        public Vector3 GetDestinationNode()
        {
            return Vector3.zero;
        }

        public void SetPath(List<Vector3> path)
        {
        }

        /// <summary>
        /// Unregisters only when Init has set the track map.
        /// </summary>
        public void CleanUp()
        {
            if (_currentTrackMap != null)
            {
                _currentTrackMap.UnRegisterUnit(_compHeroObject, _compHeroObject.isAttacker);
            }
        }
    }
}
