/*
 * Fires a defence building's shots from the effect start point nearest to the current target. Init
 * collects start points from the model. AttackTarget, an override from CompBgDefense, keeps using
 * the chosen point until the target's attack position changes, then spawns a pooled shot there.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Bg;

public sealed class CompBgTesla : CompBgDefense
{
    private BgTesla _bgTesla;

    /// <summary>
    /// Target position and start point from the last choice. The start point is recomputed only
    /// when the target position differs from the stored one.
    /// </summary>
    private Vector3 _lastAttackPos;
    private Vector3 _lastEffectStartPoint;

    List<Vector3> _effectStartPoints = new List<Vector3>();

    public override void Init(BgObject bgObject)
    {
        _bgTesla = bgObject as BgTesla;
        base.Init(bgObject);

        _lastAttackPos = Vector3.zero;

        // Only the child at effectposition/00 is looked up; a model without it leaves the list
        // empty.
        if(resourceGo.transform.Find("effectposition") != null)
        {
            var ePos = "effectposition/00";
            Transform point = resourceGo.transform.Find(ePos);
            if(point != null)
            {
                _effectStartPoints.Add(point.position);
            }
        }
    }

    protected override void AttackTarget()
    {
        if(_lastAttackPos != _targetObject.attackablePosition)
        {
            _lastAttackPos = _targetObject.attackablePosition;
            Vector3 minDistStartPos = Vector3.zero;
            float minDist = float.MaxValue;

            // Nearest-point search. Because the test is <=, a tie goes to the later point, and an
            // empty list leaves the start at Vector3.zero.
            for(int i=0; i<_effectStartPoints.Count; ++i)
            {
                float dist = Vector3.Distance(_effectStartPoints[i], _targetObject.attackablePosition);
                if(dist <= minDist )
                {
                    minDist = dist;
                    minDistStartPos = _effectStartPoints[i];
                }
            }
            _lastEffectStartPoint = minDistStartPos;
        }
        // Spawns the pooled shot at 0.2 scale and hands it this building and the target. If the
        // pool returns null, no shot is fired.
        GameObject shotObject = JPool.instance.Spawn(_bgProductTable.shotName, _lastEffectStartPoint, Quaternion.identity, Vector3.one * 0.2f);
        if(shotObject != null)
        {
            var shot = shotObject.GetComponent<CompShot>();
            shot.Shoot(_bgObject, _targetObject);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _bgTesla = null;

        _effectStartPoints.Clear();
    }
}
