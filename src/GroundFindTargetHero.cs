/*
 * Builds a ground path for a hero toward its current target and hands the result back through a
 * one-shot callback. FindPath picks a destination and stop distance from the hero's target,
 * mirrors z into the path finder's frame and asks the quarter-map path finder for a path.
 * FoundPath mirrors z back and fires the stored callback once. The token returned by FindPath is
 * kept so that only the newest request's answer is delivered.
 */
using System.Collections.Generic;
using AI;
using Player.Hero;
using Player.Hero.Handler;
using UnityEngine;

public class GroundFindTargetHero : FindTargetHandler
{
    private PathFinder.FindPathFinished _findPathFinished;
    /// <summary>
    /// Token of the newest request; answers carrying any other token are dropped.
    /// </summary>
    protected int _token;

    public GroundFindTargetHero(HeroObject _heroObject) : base(_heroObject)
    {
    }

    /// <summary>
    /// Returns the request token; the path itself comes back through findPathCompleteEvent by way
    /// of FoundPath.
    /// </summary>
    public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
    {
        _findPathFinished = findPathCompleteEvent;

        

        // Stop distance is twice attackRange, cast to int, so attackRange 1.5 gives 3. A building
        // target adds its innerTileSize, and a bare target position overrides it to 1.
        var attackableDistance = (int)(_compHeroObject.heroObject.heroProductTable.attackRange * 2);
        // Stays false unless the target is an object that is not a building.
        _compHeroObject.IsMoveableTarget = false;

        Vector3 targetPosition = Vector3.zero;

        if (_compHeroObject.targetObject is Player.Bg.BgObject)
        {
            targetPosition = (_compHeroObject.targetObject as Player.Bg.BgObject).compBgObject.centerPoint;
            attackableDistance += (_compHeroObject.targetObject as Player.Bg.BgObject).bgResourceTable.innerTileSize;
        }
        else if (_compHeroObject.targetObject != null)
        {
            _compHeroObject.IsMoveableTarget = true;
            targetPosition = _compHeroObject.targetObject.attackablePosition;
        }
        else if (_compHeroObject.targetPosition != Vector3.zero)
        {
            targetPosition = _compHeroObject.targetPosition;
            attackableDistance = 1;
        }

        Vector3 selfPosition = _compHeroObject.transform.localPosition;
        Vector3 destPosition = targetPosition;

        // The path finder works with height flattened to 0 and z negated, so both ends are
        // converted here and FoundPath undoes the mirror.
        selfPosition.z = -selfPosition.z;
        selfPosition.y = 0f;
        destPosition.y = 0f;
        destPosition.z = -destPosition.z;
        _token = Main.instance.quarterMapSubController.pathFinder.FindPath(selfPosition, destPosition, attackableDistance, FoundPath, ignoreWall);

        return _token;
    }



    private void FoundPath(int token, List<Vector3> path)
    {
        // An answer for an older request is ignored, because _token is overwritten on every
        // FindPath call.
        if (_token == token)
        {
            // z 수정. 
            for(int i =0; i< path.Count; ++i)
            {
                var point = path[i];
                // Undo the z mirror so points are back in the hero's local transform space.
                path[i] = new Vector3(point.x, point.y, -point.z);
            }

            if (_findPathFinished != null)
            {
                // The field is cleared before the call, so the callback fires once and a FindPath
                // made inside it can install a new callback without that one being wiped.
                PathFinder.FindPathFinished finished = _findPathFinished;
                _findPathFinished = null;
                finished(token, path);
            }
        }

        

    }
}
