/*
 * Reads a named table into shop records keyed by shopId, one record per data row. Each field is
 * looked up by column name. A missing or empty text cell becomes String.Empty, and a missing or
 * empty price cell becomes 0.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;

namespace RenriVo.Base
{
	public class GuildGuardianShopTableRecord
	{
		/// <summary>
		/// Rows start at 1, so row 0 is never stored. A row is skipped only when its first cell is
		/// empty, not when shopId is empty. A repeated shopId makes Dictionary.Add throw. A price
		/// cell with text that is not a number makes Convert.ToInt32 throw.
		/// </summary>
		public static Dictionary<string, GuildGuardianShopTableRecord> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			Dictionary<string, GuildGuardianShopTableRecord> tempDic = new Dictionary<string, GuildGuardianShopTableRecord>(table.rowCount);

            for (int u = 1; u < table.Rows.Count; ++u)
            {
                GuildGuardianShopTableRecord data = new GuildGuardianShopTableRecord();
				if(table.GetValue(u, 0) == string.Empty)
				{
					continue;
				}
                string value;
                value = table.GetValue(u, "shopId", true);
                data.shopId = (!String.IsNullOrEmpty(value)) ? value : String.Empty;
                value = table.GetValue(u, "productType", true);
                data.productType = (!String.IsNullOrEmpty(value)) ? value : String.Empty;
                value = table.GetValue(u, "heroType", true);
                data.heroType = (!String.IsNullOrEmpty(value)) ? value : String.Empty;
                value = table.GetValue(u, "productInfo", true);
                data.productInfo = (!String.IsNullOrEmpty(value)) ? value : String.Empty;
                value = table.GetValue(u, "priceStar", true);
                data.priceStar = (!String.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;
                value = table.GetValue(u, "priceGem", true);
                data.priceGem = (!String.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;

                // shopId can be String.Empty here, so at most one record with an empty shopId fits
                // before Add throws.
                tempDic.Add(data.shopId, data);
            }

            return tempDic;
        }

		public string shopId { get; private set; }		// 상품ID
		public string productType { get; private set; }
		public string heroType { get; private set; }
		public string productInfo { get; private set; }
		public int priceStar { get; private set; }		// 구매에 필요한 별 개수
		public int priceGem { get; private set; }		// 구매에 필요한 유료개

	}
}
