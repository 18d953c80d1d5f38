/*
 * Handles removing a base object for a reward. ArrangeData picks one reward from the sell prices,
 * and Remove spends the object's gold and nectar price and stamps a server start time. The
 * removeStartTime setter compares elapsed time with the table's upgradeTime. Mid-removal, in BUILD
 * mode, it arms a server-time timer and occupies a builder. The timer's CompleteRemove goes
 * through the owning object's FinishRemoveNow, which frees the builder, grants the reward and exp,
 * plays effects and deletes the object. CancelRemove refunds both prices in full.
 */
using System.Collections.Generic;
using RenriVo.Manager;
using RenriVo.Base;
using UnityEngine;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using Player.Bg.Interface;
using Player.Boosting;

namespace Player.Bg {
	public class BgRemovableObject : IBgRemovable {


		BgObject _bgObject;
		IBgRemovable _bgRemovable;

		long _removeStartTime;

		public int reward { get; private set; }
		public RemoveRewardType rewardType { get; private set; }
		public bool isBeingRemove { get; set; }
		public bool isComplete { get; set; }
		
		public long removeStartTime 
		{ 
			get { return _removeStartTime; }
			set 
			{ 
				_removeStartTime = value;
				
				if( value == 0 ) {
					if( TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
						TimerManager.instance.RemoveTimerItem( GetTimerID() );
					}
					isBeingRemove = false;
				} else {
					long duration = JWWW.instance.serverTimestamp.GetDuration( _removeStartTime );
					// Example: upgradeTime 300 and 120 elapsed leaves 180, so the removal is in
					// progress and a 180 timer is armed.
					long remainingTime = (_bgObject.bgProductTable.upgradeTime - duration);
					isBeingRemove = remainingTime > 0 ? true : false;
					if( isBeingRemove == true ) {
						if( Main.instance.gameMode == Main.GameModeType.BUILD &&
						    TimerManager.instance.IsTimerExist( GetTimerID() ) == false ) 
						{						
							TimerManager.instance.AddTimerItem( TimerManager.TimerType.ServerTime, GetTimerID(), CompleteRemove, this, remainingTime);
							// The builder is marked as working only when the timer is newly added,
							// which pairs with the FreeBuilder calls in cancel and finish.
							_bgObject.bgData.WorkBuilder( _bgObject, true );
						}
					} else {
						// Writes the field directly, so the zero branch of the setter does not
						// run. It only flags completion and does not delete the object or grant a
						// reward.
						_removeStartTime = 0;
						isBeingRemove = false;
						isComplete = true;
					}
				}
			} 
		}
		
		public string remainingRemoveTimeString {
			get {
				if( removeStartTime != 0 && TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
					long remainingTime = TimerManager.instance.GetRemainingTime( GetTimerID() );
					if( remainingTime > 0 ) {
						return JWWW.instance.serverTimestamp.GetRemainingTimeToString( remainingTime );
					}
				}
				return "0s";
			}
		}
		
		public long remainingRemoveTime {
			get {
				// Unlike remainingRemoveTimeString, this checks only whether the timer exists, not
				// the start time.
				if( TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
					return TimerManager.instance.GetRemainingTime( GetTimerID() );
				}
				return 0;
			}
		}
		
		public float progressRemove {
			get {
				if( TimerManager.instance.IsTimerExist( GetTimerID() ) ) {
					long remainingTime = TimerManager.instance.GetRemainingTime( GetTimerID() );
					long totalTime = _bgObject.bgProductTable.upgradeTime;
					// Example: upgradeTime 300 with 180 remaining gives (300 − 180) / 300 = 0.4.
					return (float)( totalTime - remainingTime ) / (float)totalTime;
				}
				return 0.0f;
			}
		}

		public BgRemovableObject( BgObject bgObject )
		{
			_bgObject = bgObject;
			_bgRemovable = bgObject as IBgRemovable;
		}
		
		public void ArrangeData() 
		{
			// Gem takes priority over gold, and gold over nectar. If all three are zero, reward
			// and rewardType keep their prior values, which are 0 and the enum default unless set.
			if( _bgObject.bgProductTable.sellPriceGem > 0 ) {
				reward = _bgObject.bgProductTable.sellPriceGem;
				rewardType = RemoveRewardType.GEM;
			} else if( _bgObject.bgProductTable.sellPriceGold > 0 ) {
				reward = _bgObject.bgProductTable.sellPriceGold;
				rewardType = RemoveRewardType.GOLD;
			} else if( _bgObject.bgProductTable.sellPriceNectar > 0 ) {
				reward = _bgObject.bgProductTable.sellPriceNectar;
				rewardType = RemoveRewardType.NECTAR;
			}
		}
		
		public void ResetGamePlayData() { }

		public void Remove()
		{
			// Leaves move mode before any price is spent.
			Main.instance.buildController.QuitSelectMoveMode();

			BgProductTable productTable = _bgObject.bgProductTable;
			
			if( productTable.priceGold > 0 ) {
				_bgObject.bgData.SpendGold( productTable.priceGold );
			}
			if( productTable.priceNectar > 0 ) {
				_bgObject.bgData.SpendNectar( productTable.priceNectar );
			}
			
			// Timing starts only if no removal is running and the table gives a non-zero duration.
			if( removeStartTime == 0 && productTable.upgradeTime != 0 ) { 
				removeStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			}
		}

		public void CompleteRemove( object sender )
		{
			_bgRemovable.FinishRemoveNow();

			// The UI is torn down only when this object is the one selected for moving; popups and
			// windows are then cleared.
			if( Main.instance.currentController.selectedMoveBgObject == _bgObject ) {
				Main.instance.currentController.QuitSelectMoveMode();
				
				if( PopupManager.instance.IsPopupActive() )
					PopupManager.instance.Clear();
				
				if( WindowManager.instance.IsWindowActive() ) {
					WindowManager.instance.PopAllWindow();
				}
			}
			// The completion is logged only for the local player's own objects.
			if( _bgObject.bgData.playerData.isMine ) {
				NetworkManager.instance.RequestBuildingActionLog( _bgObject, ActionLogType.BUILDING_OBSTACLE_REMOVE_COMPLETE );
			}
		}

		public void CancelRemove()
		{
			int nectarToStore = 0;
			int goldToStore = 0;
			// Clearing the start time first removes the pending timer before the refunds.
			removeStartTime = 0;
			// Refunds the gold price and the nectar price in full, each when it is set.
			if( _bgObject.bgProductTable.priceGold > 0 ) {
				Main.instance.myPlayerDataManager.playerData.bgData.StoreGold( _bgObject.bgProductTable.priceGold, out goldToStore );
			}
			if( _bgObject.bgProductTable.priceNectar > 0 ) {
				Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar( _bgObject.bgProductTable.priceNectar, out nectarToStore );
			}
			_bgObject.bgData.FreeBuilder( _bgObject, true );
			Main.instance.buildController.QuitSelectMoveMode();
		}
		
		public int FinishRemoveNow()
		{
			// Stops the timer before the builder is released.
			removeStartTime = 0;
			_bgObject.bgData.FreeBuilder( _bgObject, true );
			
			// With a reward, the exp popup is placed at an offset from the center, and a gem
			// reward is offset the opposite way. With no reward, only the exp popup and the normal
			// effect appear, at the center.
			if( reward > 0 ) {
				switch (rewardType) {
				case RemoveRewardType.GEM:
					Main.instance.myPlayerDataManager.playerData.basicData.AddGems(reward);
					FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.OBSTACLE, reward);
					NguiController.instance.SystemMessage( string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FindGem), 
					                                                     _bgObject.bgProductTable.name, reward), 5.0f );
					Vector3 gemPoint = _bgObject.compBgObject.centerPoint + new Vector3( -0.5f, 0.0f, 0.5f );
					JEffect.instance.Play("bg_obstacle_destroy_Gem", gemPoint, Quaternion.identity, Vector3.one );
					NguiController.instance.CreateUIGoldNectarGem( _bgObject, reward.ToString(), new Color( 0.43137255f, 0.8235294f, 0.0f ), gemPoint );
					break;
					
				case RemoveRewardType.GOLD:
					int goldToStore;
					Main.instance.myPlayerDataManager.playerData.bgData.StoreGold( reward, out goldToStore );
					NguiController.instance.SystemMessage( string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FindGold), 
					                                                     _bgObject.bgProductTable.name, reward), 5.0f );
					break;
					
				case RemoveRewardType.NECTAR:
					int nectarToStore;
					Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar( reward, out nectarToStore );
					NguiController.instance.SystemMessage( string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FindNectar), 
					                                                     _bgObject.bgProductTable.name, reward), 5.0f );
					break;
				}

				Vector3 exptPoint = _bgObject.compBgObject.centerPoint + new Vector3( 0.5f, 0.0f, -0.5f );
				JEffect.instance.Play("bg_obstacle_destroy_Normal", exptPoint, Quaternion.identity, Vector3.one );
				NguiController.instance.CreateUIGoldNectarGem( _bgObject, _bgObject.bgProductTable.gainExp.ToString(), new Color( 1.0f, 1.0f, 1.0f ), exptPoint );
			} else {
				NguiController.instance.CreateUIGoldNectarGem( _bgObject, _bgObject.bgProductTable.gainExp.ToString(), new Color( 1.0f, 1.0f, 1.0f ), _bgObject.compBgObject.centerPoint );
				JEffect.instance.Play("bg_obstacle_destroy_Normal", _bgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one );
			}
			// Deletion comes after the effects and popups, which read the object's center point.
			Main.instance.myPlayerDataManager.playerData.bgData.DeleteBgObject( _bgObject );
			
			//장애물 일정 개수를 제거하면 업적 달성
			Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount( "remove_obstacle" );
			
			_bgObject.bgData.playerData.basicData.AddPlayerExp( _bgObject.bgProductTable.gainExp );
			
			// Returns the reward even when it is 0.
			return reward;
		}

		public string GetTimerID()
		{
			// The "remove" prefix plus the object id names this object's removal timer.
			return "remove" + _bgObject.id;
		}

		public void Serialize( Dictionary<string, object> bgObjectInfo )
		{
			if( removeStartTime != 0 ) {
				// The key is written only while a removal is in progress.
				bgObjectInfo.Add( "REMOVE_START_TIME", removeStartTime );
			}
		}
		
		public void Deserialize( Dictionary<string, object> bgObjectInfo )
		{
			if( bgObjectInfo.ContainsKey( "REMOVE_START_TIME" ) ) {
				// Goes through the setter, so a loaded time either re-arms the timer or marks the
				// removal complete.
				removeStartTime = bgObjectInfo.GetLong( "REMOVE_START_TIME" );
			}
		}
	}
}
