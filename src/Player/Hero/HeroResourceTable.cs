/*
 * Parses the named table into HeroResourceTable rows keyed by id, each naming a hero's thumbnail,
 * bone and controller assets plus the equipment resource for each equip slot. Face textures are
 * loaded through ResourceManager on first access and cached on the instance. Equipment ids are
 * resolved through HeroTable.instance while parsing, so the slot map holds only the tables that
 * lookup returned at that moment.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Manager;

namespace Player.Hero
{
	public class HeroResourceTable
	{
		public string id { get; private set; }
		public float rangeAttackDamageYOffset { get; private set; }
		public string heroFaceTextureName { get; private set; }//HeroTable에서 불러온 Resource파일 이름으로 조합해 texture읽어 Icon추가 가능
		private Texture2D _heroFaceTexture;
		public Texture2D heroFaceTexture
		{
			get
			{
				// A load that returns null is not cached, so each later read retries it. The gray
				// variant uses the same path with a "_Gray" suffix, so name X loads
				// "hero/texture/X_Gray".
				if (_heroFaceTexture == null)
				{
					string resourcePath = "hero/texture/" + heroFaceTextureName;
					_heroFaceTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>(resourcePath);
				}

				return _heroFaceTexture;
			}
		}

		private Texture2D _heroFaceGrayTexture;
		public Texture2D heroFaceGrayTexture
		{
			get
			{
				if (_heroFaceGrayTexture == null)
				{
					string resourcePath = "hero/texture/" + heroFaceTextureName + "_Gray";
					_heroFaceGrayTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>(resourcePath);
				}
				
				return _heroFaceGrayTexture;
			}
		}
		private string _bone;
		private string _controller;
		/// <summary>
		/// "A_B_C" gives "A/B/A_B_C". _bone must contain at least one underscore, or names[1]
		/// throws IndexOutOfRangeException.
		/// </summary>
		public string bone
		{
			get
			{
				string[] names = _bone.Split('_');
				string path = names[0] + "/" + names[1] + "/" + _bone;
				return path;
			}
		}
		public string controller
		{
			get
			{
				string[] names = _bone.Split('_');
				string path = names[0] + "/" + names[1] + "/" + _controller;
				return path;
			}
		}
		public string desc { get; private set; }

		public Dictionary<HeroEquipSlotType, HeroEquipmentResourceTable> heroEquipmentResourceTableForSlots = new Dictionary<HeroEquipSlotType, HeroEquipmentResourceTable>();
		
		public static Dictionary<string, HeroResourceTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			
			Dictionary<string, HeroResourceTable> tables = new Dictionary<string, HeroResourceTable>(table.rowCount);
			
			int slotCount = 22;
			
			// Each slot's column header is its HeroEquipSlotType name in lower case, for enum
			// values 0 up to slotCount minus one.
			string[] heroEquipSlotTypeNames = new string[slotCount];
			for (int i = 0; i < slotCount; i++)
			{
				heroEquipSlotTypeNames[i] = ((HeroEquipSlotType)i).ToString().ToLower();
			}
			
			int colId = table.GetKeyIndex("id", true);
			int colThumbnail = table.GetKeyIndex("thumbnail", true);
			int colRangeAttackDamageYOffset = table.GetKeyIndex("rangeAttackDamageYOffset", true);
			int colBone = table.GetKeyIndex("bone", true);
			int colController = table.GetKeyIndex("controller", true);
			
			// Row 0 holds the column names. Rows are stored by indexer, so a later duplicate id
			// replaces an earlier one.
			for (int i=1;i<table.Rows.Count;i++)
			{
				HeroResourceTable row = new HeroResourceTable();
				
				if (table.GetValue(i, 0) == string.Empty)
				{
					continue;
				}
				
				row.id = table.GetValue(i, colId);
				row.heroFaceTextureName = table.GetValue(i, colThumbnail);//Icon 없이 Thumbnail사용한다.
				// This cell has no empty check, so it must hold a number written with a period as
				// the decimal separator.
				row.rangeAttackDamageYOffset = System.Convert.ToSingle(table.GetValue(i, colRangeAttackDamageYOffset), System.Globalization.CultureInfo.InvariantCulture);
				row._bone = table.GetValue(i, colBone);
				row._controller = table.GetValue(i, colController);
				for (int j=0;j<heroEquipSlotTypeNames.Length;j++)
				{
					// Slot columns are optional. An empty cell, or an id the lookup cannot
					// resolve, leaves that slot out of the map.
					string equipId = table.GetValue(i, heroEquipSlotTypeNames[j], false);
					if (!string.IsNullOrEmpty(equipId))
					{
						HeroEquipmentResourceTable heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(equipId);
						if (heroEquipmentResourceTable != null)
						{
							row.heroEquipmentResourceTableForSlots[(HeroEquipSlotType)j] = heroEquipmentResourceTable;
						}
					}
				}
				
				tables[row.id] = row;
			}
			
			return tables;
		}
	}
}
