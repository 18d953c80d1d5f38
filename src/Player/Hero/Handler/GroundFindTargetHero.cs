/*
 * Pathfinding for ground heroes: FindPath turns the current target into a destination and radius,
 * sends a request with y zeroed and z negated, and keeps the returned token. FoundPath accepts
 * only the answer for the latest token, flips z back and hands the path to the stored callback.
 */
using Player;
using Player.Troop;
using RenriVo.AssistantSystem.PathFinder;
using UnityEngine;
using System.Collections.Generic;
using Player.Bg;
using RenriVo.Controller;
using Player.Component;
using Player.Component.Interface;
using Player.Skill;

namespace Player.Hero.Handler
{
    public class GroundFindTargetHero
        : FindTargetHandler
    {
        private PathFinder.FindPathFinished _findPathFinished;

        /// <summary>
        /// Token of the latest request; a newer FindPath overwrites it, so answers to earlier
        /// requests are dropped.
        /// </summary>
        protected int _token;

        public GroundFindTargetHero(BaseHeroObject baseHeroObject) : base(baseHeroObject)
        {


        }

        public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {
            _findPathFinished = findPathCompleteEvent;
            // Radius is twice the attack range, truncated: attackRange 1.5 gives 3. A Bg target
            // adds its innerTileSize, and a position target uses 1.
            int _destinationRadius = (int)(_compHeroObject.baseHeroObject.heroProductTable.attackRange * 2);
            _compHeroObject.IsMoveableTarget = false;
            Vector3 destinationPos = Vector3.zero;

            
            
            // With no object and a zero targetPosition, the request goes to Vector3.zero with the
            // attack radius.
            if (_compHeroObject.targetObject is BgObject)
            {
                destinationPos = (_compHeroObject.targetObject as BgObject).compBgObject.centerPoint;
                _destinationRadius += (_compHeroObject.targetObject as BgObject).bgResourceTable.innerTileSize;
            }
            else if(_compHeroObject.targetObject != null)
            {
                _compHeroObject.IsMoveableTarget = true;

                destinationPos = _compHeroObject.targetObject.attackablePosition;
                
            }
            else if (_compHeroObject.targetPosition != Vector3.zero)
            {
                destinationPos = _compHeroObject.targetPosition;
                _destinationRadius = 1;
            }

            Vector3 heroPos = _compHeroObject.transform.localPosition;
            Vector3 targetPos = destinationPos;

            // The pathfinder's plane uses negated z and a y of 0; FoundPath undoes the z flip.
            heroPos.z = -heroPos.z;
            heroPos.y = 0;

            targetPos.y = 0;
            targetPos.z = -targetPos.z;

            _token = Main.instance.quarterMapSubController.pathFinder.FindPath(heroPos, targetPos, _destinationRadius, FoundPath, ignoreWall);
            return _token;
        }

        private void FoundPath(int token, List<Vector3> path)
        {
                  
            // Answers carrying any other token are ignored.
            if (_token == token)
            {
                Vector3 pos;

                for (int i = 0; i < path.Count; i++)
                {
                    pos = path[i];
                    path[i] = new Vector3(pos.x, pos.y, -pos.z);
                }

                if (_findPathFinished != null)
                {
                    PathFinder.FindPathFinished finished = _findPathFinished;
                    // Cleared before delivery so one request reaches the caller at most once.
                    _findPathFinished = null;
                    finished(token, path);
                }

            }
        }
    }
}
