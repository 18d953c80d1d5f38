/*
 * Keeps a charged flag for a base object, which starts true. ArrangeData recharges the player's
 * own objects when trap auto-refill is on. Recharge charges the product table's produce value in
 * gold unless the recharge is free. The flag round-trips through the "ISCHARGED" key.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using RenriVo.Controller;
using Player.Bg.Interface;

namespace Player.Bg {
	public class BgRechargeableObject : IBgRechargeable {
		BgObject _bgObject;
		IBgRechargeable _bgRechargeable;

		public bool isCharged { get; set; }

		public BgRechargeableObject( BgObject bgObject )
		{
			_bgObject = bgObject;
			_bgRechargeable = bgObject as IBgRechargeable;

			isCharged = true;
		}

		public void ArrangeData()
		{
			if( _bgObject.isMine && IsAutoRechargeOn() ) {
				isCharged = true;
			}
		}

		public void ResetGamePlayData() { }

		public bool Recharge( bool isFree )
		{
			// Already charged returns true at no cost.
			if( isCharged == true )
				return true;
			
			if( isFree == false ) {
				int price = GetRechargeCost();
				// A missing table or a zero price skips spending. A failed gold spend returns
				// false and leaves the object uncharged.
				if( price > 0 && _bgObject.bgData.SpendGold( price ) == false )
					return false;
			}
			
			isCharged = true;
			return true;
		}
		
		public int GetRechargeCost()
		{
			if( _bgObject.bgProductTable != null )
				return _bgObject.bgProductTable.produce;
			
			return 0;
		}
		
		public bool IsAutoRechargeOn()
		{
			return _bgObject.bgData.playerData.basicData.IsTrapAutoRefillOn();
		}

		public void Serialize( Dictionary<string, object> bgObjectInfo )
		{
			bgObjectInfo.Add( "ISCHARGED", isCharged );
		}
		
		public void Deserialize( Dictionary<string, object> bgObjectInfo )
		{
			if( bgObjectInfo.ContainsKey( "ISCHARGED" ) ) {
				isCharged = bgObjectInfo.GetBool( "ISCHARGED" );
			}
		}
	}
}
