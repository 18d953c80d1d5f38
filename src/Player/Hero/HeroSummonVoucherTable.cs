/*
 * Parses the named table into HeroSummonVoucherTable rows keyed by id, storing localized offer and
 * inbox names, a term-voucher flag and a thumbnail path. The thumbnail texture itself is loaded
 * under "Icon/Result/" on first access and cached.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Hero
{
	public class HeroSummonVoucherTable
	{
		public string id{
			get; private set;
		}
		public string specialOfferName {
			get; private set;
		}
		public string inboxName {
			get; private set;
		}
		public string thumbnailPath {
			get; private set;
		}
		public bool isTermHeroVoucher {
			get; private set;
		}
		
		private Texture2D _thumbnail = null;
		public Texture2D thumbnail
		{
			get
			{
				// A null load result is not cached, so each read retries the load.
				if (_thumbnail == null)
				{
					_thumbnail = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/" + thumbnailPath);
				}

				return _thumbnail;
			}
		}
		
		public static Dictionary<string, HeroSummonVoucherTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			
			Dictionary<string, HeroSummonVoucherTable> tables = new Dictionary<string, HeroSummonVoucherTable>(table.rowCount);
			
			int colId = table.GetKeyIndex("id", true);
			int colSpecialOfferName = table.GetKeyIndex("specialOfferName", true);
			int colInboxName = table.GetKeyIndex("inboxName", true);
			int colIsTermHeroVoucher = table.GetKeyIndex("isTermHeroVoucher", true);
			
			for (int i=1;i<table.Rows.Count;i++)
			{
				HeroSummonVoucherTable row = new HeroSummonVoucherTable();
				
				if (table.GetValue(i, 0) == string.Empty)
				{
					continue;
				}
				
				string valueStr = string.Empty;
				
				row.id = table.GetValue(i, colId);
				valueStr = table.GetValue(i, colSpecialOfferName);
				// Both name cells hold localization keys, and the translated text is what gets
				// stored.
				row.specialOfferName = LocalizationSystem.LocalizationTable.instance.GetString(valueStr);
				valueStr = table.GetValue(i, colInboxName);
				row.inboxName = LocalizationSystem.LocalizationTable.instance.GetString(valueStr);
				valueStr = table.GetValue(i, colIsTermHeroVoucher);
				// Only "T", in either case, counts as true. An empty cell or any other value, such
				// as "TRUE", gives false.
				row.isTermHeroVoucher = string.IsNullOrEmpty(valueStr) ? false : valueStr.ToUpper().Equals("T");
				// The thumbnail column is found by name on each row rather than through a
				// precomputed index.
				row.thumbnailPath = table.GetValue(i, "thumbnail", true);
				
				tables.Add(row.id, row);
			}
			
			return tables;
		}
	}
}
