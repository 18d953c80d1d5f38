/*
 * Moves a troop in a straight line along its target direction and makes it strike the first
 * opponent or background object it meets. Enter gives the troop a two-point path from its current
 * position to a point far out along targetDirection, then starts it moving. On each Act the troop
 * is checked in turn: first whether it left the map, then whether its tracking-map tile holds an
 * opposing unit, then whether a destructible background object is within attack range. In replay
 * mode the constructor skips caching the map data and Act does nothing, so only the movement
 * plays. Exit stops the troop.
 */
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;
using UnityEngine;

namespace Player.Troop.FSM
{
	public class MoveStraightAttack : State<TroopTransitionType, TroopStateType>
	{
		private CompTroopObject _compTroopObject;
		private TroopObject _troopObject;
		private TrackingMap _trackMap;
		private BgData _bgData;

		public MoveStraightAttack (CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.MOVE_STRAIGHT_ATTACK;

			_compTroopObject = compTroopObject;
			_troopObject = compTroopObject.troopObject;

			if(Main.instance.gameMode == Main.GameModeType.REPLAY)
				return;

			// These are set only outside replay; Act returns before reading them in replay mode.
			_bgData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData;
			_trackMap = Main.instance.currentBattleController.trackMap;
		}

		public override void Enter ()
		{
			var posList = new List<Vector3>();
			posList.Add(_compTroopObject.cachedTransform.localPosition);
			// Scaling the direction by 10000 puts the path's end far out along that direction, so
			// the troop keeps moving until the bounds check or a target stops it.
			posList.Add(_compTroopObject.targetDirection * 10000);
			_compTroopObject.SetPath(posList);

			// The tile index is the local x and the negated z, each doubled, which gives two tiles
			// per world unit; e.g. position (3.4, 0, -5.2) gives tile (6, 10).
			_compTroopObject.InitMove (new IntVector2((int)(_compTroopObject.cachedTransform.localPosition.x * 2), -(int)(_compTroopObject.cachedTransform.localPosition.z * 2)));
			_compTroopObject.Move ();
		}
		
		public override void Act (params object[] args)
		{
			if(Main.instance.gameMode == Main.GameModeType.REPLAY)
				return;

			var pos = _compTroopObject.cachedTransform.localPosition;

			// The bounds check uses whole world units (floored x and -z), not the doubled tile
			// index used below.
			int x = Mathf.FloorToInt(pos.x);
			int y = Mathf.FloorToInt(-pos.z);

			// Leaving the map bounds destroys the troop and ends this step, so no tile lookup
			// runs for that position.
			if (x < 0 || x > BgData.MAP_WIDTH || y < 0 || y > BgData.MAP_HEIGHT){
				_compTroopObject.Destruct();
				_compTroopObject.fsm.PerformTransition (TroopTransitionType.REACHED_TARGET, true);
				return;
			}

            var tileIndex = new IntVector2();

            tileIndex.x = (int)(_compTroopObject.cachedTransform.localPosition.x * 2);
            tileIndex.y = -(int)(_compTroopObject.cachedTransform.localPosition.z * 2);

            // This uses the same doubled index as Enter, so the lookup covers the tile the troop
            // is standing on.
            var trackingData = _trackMap.GetTrankingDataOnTile(tileIndex.x, tileIndex.y);

            var bgObjectsInRange = _bgData.GetTileObjectsInRange(_compTroopObject.cachedTransform.localPosition,
                                       _troopObject.troopProductTable.attackRange,
                                       _troopObject.troopProductTable.attackRange);

            IDestructible destructibleObject = null;
           
            // In defense modes the first attacker on the tile is taken; in every other mode, the
            // first defender. Only index 0 is examined.
            if(Main.instance.gameMode == Main.GameModeType.DEFENSE || Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
			{
				if(trackingData.compAttackerObjectList.Count > 0)
					destructibleObject = trackingData.compAttackerObjectList [0];
			}
			else
			{
				if (trackingData.compDefenderObjectList.Count > 0)
					destructibleObject = trackingData.compDefenderObjectList [0];
			}

            // A living unit on the tile takes priority over background objects; one Attack call is
            // made, then the state reports REACHED_TARGET.
            if (destructibleObject != null &&
                destructibleObject.isAlive)
            {
                _compTroopObject.targetObject = destructibleObject;

                _compTroopObject.Attack();
                _compTroopObject.fsm.PerformTransition(TroopTransitionType.REACHED_TARGET, true);
            }
            else if (bgObjectsInRange.Count > 0)
            {
                // Only the first object in range is examined; if it is marked isMine or is not a
                // living IDestructible, the troop keeps moving and checks again on the next Act.
                var obj = bgObjectsInRange.First();
                if (obj.isMine == false)
                {
                    destructibleObject = obj as IDestructible;
                    if (destructibleObject != null && destructibleObject.isAlive)
                    {
                        _compTroopObject.targetObject = destructibleObject;
                        _compTroopObject.Attack();
                        _compTroopObject.fsm.PerformTransition(TroopTransitionType.REACHED_TARGET, true);
                    }
                }
            }
        }

		public override void Exit ()
		{
			_compTroopObject.Stop ();
		}
	}
}
