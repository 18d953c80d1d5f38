/*
 * Loads a named data table into a lookup of nickname-change products keyed by product ID, and
 * exposes each row's values as read-only properties. Parse reads each column's position by header
 * name once, then builds one record per data row, localizing the name and description text and
 * turning the cooldown count into a duration. The thumbnail texture is loaded only when first
 * asked for, and the loaded texture is then reused.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using static RenriVo.GUI.NguiController;
using RenriVo.Manager;

namespace RenriVo.Base
{
	public class ChangeNicknameTable
	{
		public static ChangeNicknameTable instance;
		public Dictionary<int, ChangeNicknameTable> changeNickNameTables = new Dictionary<int, ChangeNicknameTable>();

		/// <summary>
		/// Returns a new dictionary on each call. A repeated productId makes Dictionary.Add throw,
		/// and a cooldown cell that is not a number makes Convert.ToInt64 throw.
		/// </summary>
		public static Dictionary<string, ChangeNicknameTable> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, ChangeNicknameTable> tempDic = new Dictionary<string, ChangeNicknameTable>(table.rowCount);
            
            int productIdIndex = table.GetKeyIndex("productId", true);
            int nameIndex = table.GetKeyIndex("name", true);
            int thumbnailPathIndex = table.GetKeyIndex("thumbnailPath", true);
            int costIndex = table.GetKeyIndex("cost", true);
            int cooldownIndex = table.GetKeyIndex("cooldown", true);
            int descIndex = table.GetKeyIndex("desc", true);
			
            // The loop starts at row 1, so row 0 is never read as a record.
            for(int u = 1 ; u < table.Rows.Count ; ++ u)
            {
            	ChangeNicknameTable data = new ChangeNicknameTable();

				// A row whose first cell is empty is skipped before any other column is read.
				if(table.GetValue(u, 0) == string.Empty)
				{
					continue;
				}
				
                data.productId = table.GetValue(u, productIdIndex);
                data.name = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(u, nameIndex));
                data.thumbnailPath = table.GetValue(u, thumbnailPathIndex);
                data.price = table.GetValue(u, costIndex);
				long c = System.Convert.ToInt64(table.GetValue(u, cooldownIndex));
                // The stored cooldown is the table count multiplied by
                // JWWW.TIME_VALUE_MILLISECOND_DAY, so a cell of 3 stores three times that
                // constant.
                data.cooldown = c * JWWW.TIME_VALUE_MILLISECOND_DAY; // 1일
                // The raw count c, not the scaled cooldown, goes into the localized description's
                // format placeholder.
                data.desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(u, descIndex)), c);
                
                tempDic.Add(data.productId.ToString(), data);
            }

            return tempDic;
        }
		
		public string productId { get; private set; }
		
		public string name { get; private set; }
		
		public string thumbnailPath { get; private set; }
		Texture2D _productThumbnail = null;
		
		public Texture2D thumbnail { 
			get {
				// The load is retried on each get while the cached value is still null.
				if( _productThumbnail == null)
				{
					_productThumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/" + thumbnailPath);
				}
				return _productThumbnail;
			}
		}
		
		public string price { get; private set; }
		
		public long cooldown { get; private set; }
		
		/// <summary>
		/// Every record reports GEM as its cost type, whatever the table holds.
		/// </summary>
		public CostType productCostType { get { return CostType.GEM; } }
		
		public string desc { get; private set; }		
	}
}
