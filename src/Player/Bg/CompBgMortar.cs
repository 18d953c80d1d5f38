/*
 * Mortar defence component that fires pooled shots from an effect point on its model and targets
 * troops beyond its near range. AttackTarget spawns a shot at _effectStartPoint, counts it, and
 * launches it at the current target with an optional fire effect. FindTroopTarget first returns an
 * attackable trojan horse when the mortar attacks ground. Otherwise it takes the first living
 * troop in attack range that is farther than nearRange from the centre.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using Player.Common.Interface;
using Player.Component.Interface;
using Player.Component;
using Player.Common;

namespace Player.Bg
{
    public sealed class CompBgMortar : CompBgDefense
    {
        private BgMortar _bgMortar;
        private Vector3 _effectStartPoint;

        public CompBgMortar()
        {

        }
        
        public override void Init( BgObject bgObject ){
            _bgMortar = bgObject as BgMortar;
            
            base.Init( bgObject );

            // Checks for the effectposition child, then reads its 00 child; if effectposition is
            // missing, the start point stays Vector3.zero.
            if ( null != resourceGo.transform.Find( "effectposition" ) ){
                _effectStartPoint = resourceGo.transform.Find( "effectposition/00" ).position;
            }
        }
        
        protected override void AttackTarget(){
            // The shot is spawned with no rotation at 0.2 scale; a null spawn ends the attack
            // without counting a shot.
            GameObject go = JPool.instance.Spawn( _bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one * 0.2f );

            if( go == null ){
                return;
            }

            // The shared count rises once the shot object exists, even if it then has no CompShot
            // to launch it.
            BgDefense.shotCount++;

            CompShot compShot = go.GetComponent<CompShot>();
            if( compShot != null ){
                compShot.Shoot( _bgObject, _targetObject.attackablePosition );

                if (!string.IsNullOrEmpty(_bgProductTable.shotFireJEffectName))
                {
                    JEffect.instance.Play( _bgProductTable.shotFireJEffectName, _effectStartPoint, Quaternion.identity, Vector3.one );
                }
            }
        }
        
        #region FindTarget

        protected override IDestructible FindTroopTarget(){
            PlayerData playerData = _playerData.enemyPlayerData;
            IDestructible result = null;

            // There are no living deployed troops when the deployed count does not exceed the dead
            // count; for example, 5 deployed and 5 dead returns null without searching.
            bool isEmpty = playerData.troopData.deployedTroopObjectCount <= playerData.troopData.deadTroopObjectCount;
            if( isEmpty ) {
                return null;
            }

            bool isAttackGround = _bgObject.bgProductTable.isAttackGround;
            bool isAttackAir = _bgObject.bgProductTable.isAttackAir;

            Vector3 attackStartPosition = GetAttackStartPosition();
            
            if( isAttackGround )
            {
                // A ground-attacking mortar prefers a trojan horse over any troop.
                IDestructible _attackableTrojanHorse = FindAttackableTrojanHorse();
                if( _attackableTrojanHorse != null )
                {
                    return _attackableTrojanHorse;
                }
            }
            
            // If the mortar attacks neither ground nor air, the list stays null and the result is
            // null.
            List<Player.Troop.TroopObject> list = null;
            // With both ground and air set, ground and air troops are asked for together.
            if( isAttackGround && isAttackAir ) {
                list = playerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(attackStartPosition, _bgObject.attackRange);
            }
            else if( isAttackGround && !isAttackAir ) {
                list = playerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(attackStartPosition, _bgObject.attackRange);
            }
            else if( !isAttackGround && isAttackAir ) {
                list = playerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(attackStartPosition, _bgObject.attackRange);
            }

            if (list != null)
            {
                foreach (Player.Troop.TroopObject t in list)
                {
                    // Distance is measured from centerPoint, although the list was queried from
                    // the attack start position. The first troop in list order strictly beyond
                    // nearRange wins: with nearRange 3, troops at 2 and 5 give the one at 5.
                    float _dist = Vector3.Distance(t.transformTroop.position, centerPoint);
                    if (_dist > _bgMortar.bgProductTable.nearRange)
                    {
                        result = t.compTroopObject;
                        break;
                    }
                }
            }
            
            return result;
        }
        
        #endregion

        protected override void OnDestroy()
        {
            _bgMortar = null;
            
            base.OnDestroy();
        }
    
    }
}
