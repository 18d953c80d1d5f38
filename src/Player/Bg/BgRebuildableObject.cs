/*
 * Runs the rebuilding of a base object, using the troop product tables of one troop type and the
 * object's level. The rebuildStartTime setter decides the state from elapsed server time against
 * the table's trainTime. Mid-rebuild, it arms a server-time timer in BUILD mode whose callback
 * finishes through the owning object's FinishRebuildNow. If the time has already passed, it marks
 * the object rebuilt. Setting it to 0 removes the timer. Deserialize assigns through that setter,
 * so a loaded start time re-arms or completes the rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using Player.Bg.Interface;
using LocalizationSystem;
using Player.Troop;

namespace Player.Bg {
	public class BgRebuildableObject : IBgRebuildable {
		BgObject _bgObject;
		IBgRebuildable _bgRebuildable;

		/// <summary>
		/// Filled once in the constructor with the tables of the given troop type;
		/// GetTroopProductTable searches it by level.
		/// </summary>
		List<TroopProductTable> _troopProductTables;
		TroopProductTable _currentRebuildingTroopProductTable;

		public bool isRebuilt { get; set; }			
		public bool isRebuilding { get; private set; }

		long _rebuildStartTime;
		public long rebuildStartTime 
		{ 
			get { return _rebuildStartTime; }
			set 
			{ 
				_rebuildStartTime = value;
				
				// Zero means no rebuild is running, so any pending timer for this object is
				// dropped.
				if( value == 0 ) {
					// 리빌딩이 캔슬됨.
					if( TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
						TimerManager.instance.RemoveTimerItem( GetTimerID() );
					}
					isRebuilding = false;
				} else {
					// Chosen lazily because Deserialize can set a start time before Rebuild has
					// ever picked a table.
					if( _currentRebuildingTroopProductTable == null )
						_currentRebuildingTroopProductTable = GetTroopProductTable( _bgObject.bgProductTable.level );

					// Example: trainTime 600 and 200 elapsed gives isRebuilding true and a 400
					// timer; 700 elapsed falls to the completed branch.
					isRebuilding = JWWW.instance.serverTimestamp.GetDuration( _rebuildStartTime ) < _currentRebuildingTroopProductTable.trainTime; 
					if( isRebuilding == true ) {
						// A timer is added only in BUILD mode and only if none exists under this
						// id, so repeated assignments don't stack timers.
						if( Main.instance.gameMode == Main.GameModeType.BUILD &&
						    TimerManager.instance.IsTimerExist( GetTimerID() ) == false ) 
						{
							long duration = JWWW.instance.serverTimestamp.GetDuration( _rebuildStartTime );
							long remainingTime = _currentRebuildingTroopProductTable.trainTime - duration;
 
							if( remainingTime > 0 ) {
								TimerManager.instance.AddTimerItem( TimerManager.TimerType.ServerTime, GetTimerID(), RebuildCompleteCallback, this, remainingTime );
							}
						}
					} else {
						// 이미 리빌딩이 완료된 상태.
						rebuildStartTime = 0;
						isRebuilding = false;
						isRebuilt = true;
					}
				}
			} 
		}

		public string remainingRebuildTimeString {
			get {
				// Falls back to "0s" when no rebuild is running or no timer exists.
				if( _rebuildStartTime != 0 && TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
					long remainingTime = TimerManager.instance.GetRemainingTime( GetTimerID() );
					if( remainingTime > 0 ) {
						return JWWW.instance.serverTimestamp.GetRemainingTimeToString( remainingTime );
					}
				}
				return "0s";
			}
		}
		
		public long remainingBuildTime {
			get {
				if( _rebuildStartTime != 0 && TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
					return TimerManager.instance.GetRemainingTime( GetTimerID() );
				}
				return 0;
			}
		}
		
		public float progressRebuild {
			get {
				if( _rebuildStartTime != 0 && TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
					long remainingTime = TimerManager.instance.GetRemainingTime( GetTimerID() );
					long totalTime = _currentRebuildingTroopProductTable.trainTime;
					// Example: total 600 with 150 remaining gives (600 − 150) / 600 = 0.75.
					return (float)( totalTime - remainingTime ) / (float)totalTime;
				}
				return 0.0f;
			}
		}

		public BgRebuildableObject( BgObject bgObject, TroopType troopTypeForRebuilding )
		{
			_bgObject = bgObject;
			_bgRebuildable = bgObject as IBgRebuildable;

			// Filters the dictionary's entries by troop type and keeps only their table values.
			_troopProductTables = TroopTable.instance.troopProductTables.Where(troopProductTable => troopProductTable.Value.troopResourceTable.troopType == troopTypeForRebuilding)
				.Select(troopProductTable => troopProductTable.Value).ToList();
		}

		public void ArrangeData() { }
		
		public void ResetGamePlayData() { }
		
		public bool Rebuild()
		{
			// Starts only when no rebuild is running and the object is not yet rebuilt, but true
			// is returned in every case.
			if( rebuildStartTime == 0 && isRebuilt == false ) {
				_currentRebuildingTroopProductTable = GetTroopProductTable( _bgObject.bgProductTable.level );
                if (_currentRebuildingTroopProductTable.trainTime == 0)
                {
                    // A zero trainTime finishes at once, spends no nectar and sets no start time.
                    // The call goes through the interface, so the owning object's implementation
                    // runs.
                    _bgRebuildable.FinishRebuildNow();
                }
                else
                {
                    // Assigning the start time runs the setter, which arms the completion timer in
                    // BUILD mode.
                    rebuildStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                    Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_currentRebuildingTroopProductTable.trainNectar);
                }
            }
            return true;
		}
		
		public void CancelRebuild()
		{
			isRebuilding = false;
			rebuildStartTime = 0;
			int nectarToStore;
			// Refunds half the trainNectar with integer division, so 75 returns 37.
			Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar( _currentRebuildingTroopProductTable.trainNectar / 2, out nectarToStore );
		}

		public void FinishRebuildNow()
		{
			isRebuilding = false;
			isRebuilt = true;
			// Clearing the start time also removes any pending timer.
			rebuildStartTime = 0;
		}

		public TroopProductTable GetTroopProductTableForRebuild()
		{
			return GetTroopProductTable(_bgObject.bgProductTable.level);
		}

		TroopProductTable GetTroopProductTable( int level )
		{
			// Returns the first table whose level matches, or null if none does.
			for (int i = 0; i < _troopProductTables.Count; i++) {
				if( _troopProductTables[ i ].level == level ) {
					return _troopProductTables[ i ];
				}
			}

			return null;
		}

		void RebuildCompleteCallback( object arg )
		{
			_bgRebuildable.FinishRebuildNow();
		}

		string GetTimerID()
		{
			// The "rebuild" prefix plus the object id keeps this timer apart from other timers for
			// the same object.
			return "rebuild" + _bgObject.id;
		}

		public void Serialize( Dictionary<string, object> bgObjectInfo )
		{
			if( rebuildStartTime != 0 ) {
				// The start time is written only while it is non-zero, but IS_REBUILT is always
				// written.
				bgObjectInfo.Add( "REBUILD_START_TIME", rebuildStartTime );
			}
			bgObjectInfo.Add( "IS_REBUILT", isRebuilt );
		}
		
		public void Deserialize( Dictionary<string, object> bgObjectInfo )
		{
			if( bgObjectInfo.ContainsKey( "IS_REBUILT" ) ) {
				// Once isRebuilt is true locally, a loaded false never clears it.
				if( isRebuilt == false ) {
					isRebuilt = bgObjectInfo.GetBool( "IS_REBUILT" );
				}
			}

			if( bgObjectInfo.ContainsKey( "REBUILD_START_TIME" ) ) {
				// Read after IS_REBUILT; the setter may itself set isRebuilt to true if the loaded
				// time has already elapsed.
				rebuildStartTime = bgObjectInfo.GetLong( "REBUILD_START_TIME" );
			}
		}
	}
}
