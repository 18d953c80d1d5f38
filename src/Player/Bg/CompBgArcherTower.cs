/*
 * Archer tower that fires pooled shots from the firing point nearest the target. Init reads up to
 * eight world positions from children "effectposition/00" to "effectposition/07"; AttackTarget
 * picks among them and caches the choice while the target position stays the same.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Component;
using Player.Troop;
using System.Collections.Generic;
using UnityEngine;


namespace Player.Bg
{
	public sealed class CompBgArcherTower : CompBgDefense
	{
		BgArcherTower _bgArcherTower;
        Vector3 _lastAttackPos;
        Vector3 _lastEffectStartPoint;
        List<Vector3> _effectStartPoints = new List<Vector3>();

		public override void Init(BgObject bgObject)
		{
			_bgArcherTower = bgObject as BgArcherTower;
			base.Init(bgObject);

            _lastAttackPos = Vector3.zero;

            _effectStartPoints.Clear();

			if (resourceGo.transform.Find("effectposition") != null)
			{
                // Missing children are skipped, so the list may hold fewer than eight points or
                // none.
                for (int i = 0; i < 8; i++)
                {
                    string name = "effectposition/0" + i;

                    Transform transform = resourceGo.transform.Find(name);
                    if(transform != null)
                    {
                        _effectStartPoints.Add(transform.position);
                    }
                }
			}
		}

		protected override void AttackTarget()
		{
                // The nearest point is recomputed only when the target's attackable position has
                // changed; otherwise the cached start point is reused.
                if (_lastAttackPos != _targetObject.attackablePosition)
                {
                    _lastAttackPos = _targetObject.attackablePosition;

                    Vector3 nearestPoint = Vector3.zero;
                    float distance = float.MaxValue;

                    for (int i = 0; i < _effectStartPoints.Count; ++i)
                    {
                        float tempDistance = Vector3.Distance(_effectStartPoints[i], _targetObject.attackablePosition);

                        // With <=, ties go to the later point; an empty list leaves the start
                        // point at the zero vector.
                        if (tempDistance <= distance)
                        {
                            distance = tempDistance;
                            nearestPoint = _effectStartPoints[i];
                        }
                    }

                    _lastEffectStartPoint = nearestPoint;
                }

                GameObject go = JPool.instance.Spawn(_bgProductTable.shotName, _lastEffectStartPoint, Quaternion.identity, Vector3.one * 0.2f);

                if (go != null)
                {
                    BgDefense.shotCount++;

                    CompShot compShot = go.GetComponent<CompShot>();
                    compShot.Shoot(_bgObject, _targetObject);
                }
            }

		protected override void OnDestroy()
		{
			_bgArcherTower = null;

			base.OnDestroy();
		}
	}
}
