/*
 * Detects a double tap on the same building by remembering the last touched object and the time of
 * the last touch that began with a ray hit. Update checks only the first finger on each call. A
 * second touch on the same tile or external object within ConfigDataTable's interval runs that
 * object's double-touch callback and, unless conveying, clears all finger inputs.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.AssistantSystem.J;
using static RenriVo.AssistantSystem.J.JGUI;
using RenriVo.Base;
using RenriVo.Controller;
using System.Linq;

namespace Player.Bg
{
	public class DoubleTouchController
	{
		private float _doubleTapStartTime;
		private BgObject _lastSelectedBgObject;
		private bool _isConveying;

		public DoubleTouchController( bool isConveying )
		{
			_isConveying = isConveying;
		}

		/// <summary>
		/// Returns true only on the call where a double tap is handled. With an interval of 0.3, a
		/// first tap at 10.0 and a second on the same building at 10.2 gives 10.2 &lt; 10.3, so it
		/// fires; a second tap at 10.4 does not.
		/// </summary>
		public bool Update()
		{
			bool isDoubleTouchDetected = false;
			if( JGUI.instance.fingerInputs.Count > 0 ) {
				FingerInput fingerOne = JGUI.instance.fingerInputs.ElementAt( 0 ).Value;
				if( fingerOne.touchPhase == TouchPhase.Began && fingerOne.isRayhit == true ) {
					BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
					// check that it has already touched the floor
				
					BgTileObject currentBgTileObject = bgData.GetBgTileObject( Main.instance.quarterMapSubController.ConvertToTileCoord( fingerOne.currentRayhitPosition ) );



					// check whether it has already selected the building object in the previous touch			
					if( currentBgTileObject != null && _lastSelectedBgObject != null && currentBgTileObject == _lastSelectedBgObject ) {
						// check that it didn't push timeout tiem
						if( Time.time < ( _doubleTapStartTime + ConfigDataTable.instance.doubleTouchedIntervalTime ) ) {
							_lastSelectedBgObject = null;
							isDoubleTouchDetected = true;
						}
					}

					if( currentBgTileObject != null ) {
						// After a detection this sets the field back to the touched object, which
						// is the object ProcessDoubleTouch then acts on.
						_lastSelectedBgObject = currentBgTileObject;
					}

					// External objects are tested only when no tile object was touched, so tiles
					// take priority.
					if( currentBgTileObject == null ) {
						// check whether it's bg external objects
						BgObject currentBgExternalObject = CheckExternalObjectTouched( fingerOne );
						if( currentBgExternalObject != null && _lastSelectedBgObject != null && currentBgExternalObject == _lastSelectedBgObject ) {
							// check that it didn't push timeout tiem
							if( Time.time < ( _doubleTapStartTime + ConfigDataTable.instance.doubleTouchedIntervalTime ) ) {
								_lastSelectedBgObject = null;
								isDoubleTouchDetected = true;
							}
						}

						if( currentBgExternalObject != null ) {
							_lastSelectedBgObject = currentBgExternalObject;
						}
					}

					// The timer restarts on every began touch with a ray hit, including taps on
					// empty floor, which keep the previous selection.
					_doubleTapStartTime = Time.time;
				}
			}

			if( isDoubleTouchDetected == true ) {
				ProcessDoubleTouch();
				return true;
			}
		
			return false;
		}

		/// <summary>
		/// Calls OnDoubleTouched only when the object implements IBgDoubleTouchable, is repaired if
		/// it is repairable, and is not mid-upgrade if it is upgradable.
		/// </summary>
		private void ProcessDoubleTouch()
		{
			// call for bg object
			if( _lastSelectedBgObject != null && _lastSelectedBgObject is IBgDoubleTouchable ) {

				// check if it's repairable bag object, so call back only when it's repaired.
				bool isRepaired = true;
				bool isBeingUpgraded = false;
				if( _lastSelectedBgObject is IBgRepairable ) {
					isRepaired = ( _lastSelectedBgObject as IBgRepairable ).isRepaired;
				}

				if( _lastSelectedBgObject is IBgUpgradable ) {
					isBeingUpgraded = ( _lastSelectedBgObject as IBgUpgradable ).isBeingUpgraded;
				}

				if( isRepaired == true && isBeingUpgraded == false ) {
					IBgDoubleTouchable bgDoubleTouchable = _lastSelectedBgObject as IBgDoubleTouchable;
					bgDoubleTouchable.OnDoubleTouched();
				}
			}
			
			// remove inputs
			if( _isConveying == false ) {
				JGUI.instance.fingerInputs.Clear();
			}

		}

		private BgObject CheckExternalObjectTouched( FingerInput fingerInput )
		{
			if( Main.instance.myPlayerDataManager.playerData != null && Main.instance.myPlayerDataManager.playerData.bgData != null ) {
				// The first cached external object whose collider is hit wins, so list order
				// decides between overlapping objects.
				foreach( var bgExternalObject in Main.instance.myPlayerDataManager.playerData.bgData.cachedBgExternalObjects ) {
					if( bgExternalObject.compBgExternalObject.IsHit( fingerInput ) ) {
						return bgExternalObject;
					}
				}
			}

			return null;
		}
	}
}
