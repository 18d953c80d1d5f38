/*
 * Defense tower that in Init reads a spawn point from the "effectposition/00" child of resourceGo.
 * Each AttackTarget spawns a pooled shot there at 0.2 scale, increments the shared BgDefense shot
 * counter, and fires the shot from this object at the current target.
 */
using RenriVo.AssistantSystem.J;
using UnityEngine;
using Player.Component;

namespace Player.Bg
{
    public sealed class CompBgTesla : CompBgDefense
    {
        private BgTesla _bgTesla;
        private Vector3 _effectStartPoint;

        public override void Init(BgObject bgObject)
        {
            _bgTesla = bgObject as BgTesla;
            base.Init(bgObject);

            if (resourceGo.transform.Find("effectposition") != null)
            {
                string find = "effectposition/00";
                Transform trans = resourceGo.transform.Find(find);
                if (trans != null)
                {
                    // Stored once as a world position, so later moves of the child are not
                    // followed; without the child the point stays Vector3.zero.
                    _effectStartPoint = trans.position;
                }
            }
        }

        protected override void AttackTarget()
        {
            var shotGo = JPool.instance.Spawn(_bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one * 0.2f);
            if (shotGo != null)
            {
                // The counter rises only when the pool returned an object.
                BgDefense.shotCount++;
                var compShot = shotGo.GetComponent<CompShot>();
                compShot.Shoot(_bgObject, _targetObject);
            }
        }

        protected override void OnDestroy()
        {
            // Here base cleanup runs before the local reference is cleared, the reverse of the
            // other subclasses.
            base.OnDestroy();

            _bgTesla = null;
        }
    }
}
