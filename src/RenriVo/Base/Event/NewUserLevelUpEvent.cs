using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.Controller;
using Player;

namespace RenriVo.Base.Event
{
	/// <summary>
	/// Reward for a new player reaching the level named by placement. "products" maps GOLD,
	/// NECTAR, AETHER and GEM to amounts; ReceiveItem puts them into the player's storages and
	/// gems.
	/// </summary>
	public class NewUserLevelUpEvent : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			NewUserLevelUpEvent e = new NewUserLevelUpEvent ();
			e.Init (dic);
			return e;
		}

		public Dictionary<string, int> products = new Dictionary<string, int> ();

		public override void Init(Dictionary<string, object> dic)
		{
			base.Init (dic);
			products.Clear ();
			Dictionary<string, object> items = dic.ContainsKey ("products") ? dic.GetObject ("products") as Dictionary<string, object> : null;
			if (items != null) {
				foreach (KeyValuePair<string, object> item in items) {
					products[item.Key.ToUpperInvariant ()] = Convert.ToInt32 (item.Value);
				}
			}
		}

		public void ReceiveItem()
		{
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			int stored;

			foreach (KeyValuePair<string, int> product in products) {
				switch (product.Key) {
				case "GOLD":
					playerData.bgData.StoreGold (product.Value, out stored);
					break;
				case "NECTAR":
					playerData.bgData.StoreNectar (product.Value, out stored);
					break;
				case "AETHER":
					playerData.bgData.StoreAether (product.Value, out stored);
					break;
				case "GEM":
					playerData.basicData.AddGems (product.Value);
					break;
				}
			}
		}
	}
}
