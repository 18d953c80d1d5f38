using Player.Troop;

namespace RenriVo.Base
{
	/// <summary>
	/// Second copy of each troop product table, checked the same way as BgSecure checks the
	/// building tables. The copy is taken before the resource table and thumbnails are linked;
	/// those links are not part of the check.
	/// </summary>
	public static class TroopSecure
	{
		public static TroopProductTable Clone(TroopProductTable table)
		{
			return BgSecure.CloneTable(table);
		}

		public static bool Check(TroopProductTable table, TroopProductTable copy)
		{
			return BgSecure.CheckTable(table, copy);
		}
	}
}
