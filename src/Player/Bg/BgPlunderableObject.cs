/*
 * Tracks how much nectar, gold and aether can be taken from a base object and how much has been
 * taken so far. ArrangeData picks a ratio by the object's kind, then floors each held amount times
 * that ratio into a per-resource cap. Plunder sets the taken amounts as a fraction of those caps
 * and asks bgData to refresh its totals.
 */
using UnityEngine;
using RenriVo.GUI;
using Player.Bg.Interface;

namespace Player.Bg {
	public class BgPlunderableObject : IBgPlunderable
	{
		BgObject _bgObject;
		IBgPlunderable _bgPlunderable;
		IBgResource _bgResourceObject;

		public int maxPlunderableNectar { get; set; }
		public int maxPlunderableGold { get; set; }
		public int maxPlunderableAether { get; set; }

		public int currentPlunderedNectar { get; set; }
		public int currentPlunderedGold { get; set; }
		public int currentPlunderedAether { get; set; }

		public float plunderableRatio { get; set; }

		/// <summary>
		/// Reads the first resource with a non-zero cap, checking gold, then nectar, then aether,
		/// and divides the amount taken by the amount held, not by the cap. With 1000 gold, ratio
		/// 0.2 and Plunder(0.5), the result is 100/1000 = 0.1.
		/// </summary>
		public float destroyedRatio
		{
			get{
				if(maxPlunderableGold != 0){
					return (float)currentPlunderedGold / (float)_bgResourceObject.gold;
				}
				else if(maxPlunderableNectar != 0){
					return (float)currentPlunderedNectar / (float)_bgResourceObject.nectar;
				}
				else if(maxPlunderableAether != 0){
					return (float)currentPlunderedAether / (float)_bgResourceObject.aether;
				}
				return 0.0f;
			}
		}

		public BgPlunderableObject( BgObject bgObject )
		{
			_bgObject = bgObject;
			_bgPlunderable = _bgObject as IBgPlunderable;
			// ArrangeData and destroyedRatio read _bgResourceObject, so the object passed in is
			// expected to implement IBgResource.
			_bgResourceObject = _bgObject as IBgResource;

			currentPlunderedNectar = 0;
			currentPlunderedGold = 0;
			currentPlunderedAether = 0;
		}
		
		public void ArrangeData()
		{ 
			// If the object is none of these three kinds, plunderableRatio keeps its prior value,
			// which is 0 unless it was set, and every cap becomes 0.
			if ( _bgObject is BgStorage ) {
				plunderableRatio = _bgObject.bgData.storagePlunderableRatio;
			} else if ( _bgObject is BgResource ) {
				plunderableRatio = _bgObject.bgData.resourcePlunderableRatio;
			} else if ( _bgObject is BgTownHall ) {
				plunderableRatio = _bgObject.bgData.townhallPlunderableRatio;
			}
			
			// Example: 1234 nectar at ratio 0.2 gives 246.8, floored to 246.
			maxPlunderableNectar = Mathf.FloorToInt( _bgResourceObject.nectar * plunderableRatio );
			maxPlunderableGold = Mathf.FloorToInt( _bgResourceObject.gold * plunderableRatio );
			maxPlunderableAether = Mathf.FloorToInt( _bgResourceObject.aether * plunderableRatio );
		}

		public void ResetGamePlayData()
		{
		}

		public void Plunder( float destroyedRate ) {
			// Overwrites rather than adds, and the int cast truncates: a cap of 246 at rate 0.5
			// gives 123.
			currentPlunderedNectar = (int)( maxPlunderableNectar * destroyedRate );
			currentPlunderedGold = (int)( maxPlunderableGold * destroyedRate );
			currentPlunderedAether = (int)( maxPlunderableAether * destroyedRate );
			_bgObject.bgData.UpdateTotalPlunderedResource();
		}



	}
}
