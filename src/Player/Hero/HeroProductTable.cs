/*
 * Turns each data row of the named table into a HeroProductTable keyed by id, holding a hero's
 * stats, targeting flags, prices and localized names. Parse resolves every column index once up
 * front, then converts each cell with a fixed rule per column: empty numbers become 0, floats use
 * the invariant culture, and display names go through LocalizationTable while parsing. hp,
 * attackDamage, attackInterval and movementSpeed are held in SecureInt and SecureFloat wrappers
 * behind their properties. heroTypeInfoTable is not parsed but looked up from HeroTable on first
 * use.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Hero
{
	public class HeroProductTable
	{
		public string id { get; private set; }
		public string resourceID;
		/// <summary>
		/// Parse never sets this field, so it is null on the rows Parse returns.
		/// </summary>
		public HeroResourceTable heroResourceTable;
		public string name;
		public string heroType { get; private set; }
		public long coolTime;
		public int level;
		public int grade;
		
		private HeroTypeInfoTable _heroTypeInfoTable = null;
		
		/// <summary>
		/// hp and the other wrapped stats are read and written through .value, so callers use them
		/// as a plain int or float.
		/// </summary>
		private SecureInt _hpValue = new SecureInt(false);
		public int hp
		{
			get { return _hpValue.value; }
			set { _hpValue.value = value; }
		}
		
		/// <summary>
		/// Puts the transcend count in front of the localized name: 3 and a name N give "+3 N". A
		/// count of 0 or less returns the name unchanged.
		/// </summary>
		public string GetTranscendName(int transcend)
		{
			if (transcend > 0)
			{
				return string.Format("+{0} ", transcend) + name;
			}
			
			return name;
		}

		private SecureInt _attackDamageValue = new SecureInt(false);
		public int attackDamage
		{
			get { return _attackDamageValue.value; }
			set { _attackDamageValue.value = value; }
		}
		/// <summary>
		/// An attackRange of exactly 1.0 or less counts as melee.
		/// </summary>
		public bool isRangeAttack { get { return attackRange > 1.0f; } }
		private SecureFloat _attackInterval = new SecureFloat(false);
		public float attackInterval { get { return _attackInterval.value; } private set { _attackInterval.value = value; } }
		public float attackAniTime { get; private set; }
		private SecureFloat _movementSpeed = new SecureFloat(false);
		public float movementSpeed { get { return _movementSpeed.value; } private set { _movementSpeed.value = value; } }
		public bool isGroundHero { get; private set; }
		
		public bool isAttackGround { get; private set; }
		public bool isAttackAir { get; private set; }
		
		public float damageMultiplier { get; private set; }
		public float attackRange { get; private set; }
		
		public float splashDamageRange { get; private set; }
		
		public string shotName { get; private set; }
		
		public Player.Bg.BgTargetCategoryType favoriteTargetBgCategory { get; set; }
		public string localizedFavoriteTarget { get; private set; }
		
		public int priceGem { get; private set; }
		public int sellPriceNectar { get; private set; }
		
		/// <summary>
		/// Fetches the table from HeroTable.instance by heroType on the first read and caches it. A
		/// null result is not cached, so the lookup repeats on each read until it returns a table.
		/// </summary>
		public HeroTypeInfoTable heroTypeInfoTable
		{
			get
			{
				if (_heroTypeInfoTable == null)
				{
					_heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(this.heroType);
				}
				
				return _heroTypeInfoTable;
			}
		}

		public static Dictionary<string, HeroProductTable> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			
			Dictionary<string, HeroProductTable> tables = new Dictionary<string, HeroProductTable>(table.rowCount);
			
			int colId 						= table.GetKeyIndex("id", true);
			int colResourceId 				= table.GetKeyIndex("resourceId", true);
			int colHeroType 				= table.GetKeyIndex("heroType", true);
			int colGrade 					= table.GetKeyIndex("grade", true);
			int colHp 						= table.GetKeyIndex("hp", true);
			int colName 					= table.GetKeyIndex("name", true);
			int colAttackDamage 			= table.GetKeyIndex("attackDamage", true);
			int colLevel 					= table.GetKeyIndex("level", true);
			int colCoolTime 				= table.GetKeyIndex("coolTime", true);
			int colMovementSpeed 			= table.GetKeyIndex("movementSpeed", true);
			int colIsGroundHero 			= table.GetKeyIndex("isGroundHero", true);
			int colIsAttackGround 			= table.GetKeyIndex("isAttackGround", true);
			int colIsAttackAir 				= table.GetKeyIndex("isAttackAir", true);
			int colAttackRange 				= table.GetKeyIndex("attackRange", true);
			int colAttackInterval 			= table.GetKeyIndex("attackInterval", true);
			int colAttackAniTime 			= table.GetKeyIndex("attackAniTime", true);
			int colSplashDamageRange		= table.GetKeyIndex("splashDamageRange", true);
			int colDamageMultiplier 		= table.GetKeyIndex("damageMultiplier", true);
			int colFavoriteTargetBgType 	= table.GetKeyIndex("favoriteBgTargetType", true);
			int colShotName 				= table.GetKeyIndex("shotName", true);
			int colSellPriceNectar 			= table.GetKeyIndex("sellPriceNectar", true);
			int colPriceGem 				= table.GetKeyIndex("priceGem", true);
			
			// Index 0 is never read as data, and a row whose first cell is empty is skipped and
			// leaves no entry.
			for (int i=1;i<table.Rows.Count;i++)
			{
				HeroProductTable row = new HeroProductTable();
				
				if (table.GetValue(i, 0) == string.Empty)
				{
					continue;
				}
				
				row.id = table.GetValue(i, colId);
				
				row.resourceID = table.GetValue(i, colResourceId);
				row.heroType = table.GetValue(i, colHeroType);
				
				string valueStr = table.GetValue(i, colGrade);
				row.grade = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
			
				valueStr = table.GetValue(i, colHp);
				row.hp = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
				
				valueStr = table.GetValue(i, colName);
				// The cell holds a localization key, and the translated text is what gets stored,
				// so name stays at whatever GetString returned during Parse.
				row.name = LocalizationSystem.LocalizationTable.instance.GetString(valueStr);
				
				valueStr = table.GetValue(i, colAttackDamage);
				row.attackDamage = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
				
				valueStr = table.GetValue(i, colLevel);
				row.level = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
				
				valueStr = table.GetValue(i, colCoolTime);
				// The cell is multiplied by 1000 before it is stored, so 5 becomes 5000.
				row.coolTime = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr) * 1000;
				
				valueStr = table.GetValue(i, colMovementSpeed);
				// InvariantCulture makes "1.5" parse as 1.5 whatever the device's decimal
				// separator is.
				row.movementSpeed = string.IsNullOrEmpty(valueStr) ? 0.0f : System.Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
				
				valueStr = table.GetValue(i, colIsGroundHero);
				// Only "T", in either case, counts as true. "TRUE" uppercases to itself and does
				// not equal "T", so it reads false.
				row.isGroundHero = string.IsNullOrEmpty(valueStr) ? false : valueStr.ToUpper().Equals("T");
				
				valueStr = table.GetValue(i, colIsAttackGround);
				// Any non-empty value, including "F", makes this true, and only an empty cell
				// gives false. isAttackAir follows the same rule.
				row.isAttackGround = string.IsNullOrEmpty(valueStr) ? false : true;
				
				valueStr = table.GetValue(i, colIsAttackAir);
				row.isAttackAir = string.IsNullOrEmpty(valueStr) ? false : true;
				
				valueStr = table.GetValue(i, colAttackRange);
				row.attackRange = string.IsNullOrEmpty(valueStr) ? 0.0f : System.Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
				
				valueStr = table.GetValue(i, colAttackInterval);
				row.attackInterval = string.IsNullOrEmpty(valueStr) ? 0.0f : System.Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
				
				valueStr = table.GetValue(i, colAttackAniTime);
				row.attackAniTime = string.IsNullOrEmpty(valueStr) ? 0.0f : System.Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
				
				valueStr = table.GetValue(i, colSplashDamageRange);
				row.splashDamageRange = string.IsNullOrEmpty(valueStr) ? 0.0f : System.Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
				
				valueStr = table.GetValue(i, colDamageMultiplier);
				row.damageMultiplier = string.IsNullOrEmpty(valueStr) ? 0.0f : System.Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
				
				valueStr = table.GetValue(i, colFavoriteTargetBgType);
				// An empty cell leaves favoriteTargetBgCategory at its enum default and
				// localizedFavoriteTarget null.
				if (valueStr != string.Empty)
				{
					// The value is uppercased before Enum.Parse, so "wall" matches WALL. A name
					// that is not a member of BgTargetCategoryType makes Enum.Parse throw
					// ArgumentException.
					row.favoriteTargetBgCategory = (Player.Bg.BgTargetCategoryType)System.Enum.Parse(typeof(Player.Bg.BgTargetCategoryType), valueStr.ToUpper());
					switch (row.favoriteTargetBgCategory)
					{
					case Player.Bg.BgTargetCategoryType.NORMAL:
						row.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetNormal");
						break;
					case Player.Bg.BgTargetCategoryType.DEFENSE:
						row.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetDefense");
						break;
					case Player.Bg.BgTargetCategoryType.RESOURCE:
						row.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetResource");
						break;
					case Player.Bg.BgTargetCategoryType.WALL:
						row.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetWall");
						break;
					// NONE, and any member without its own case, leave localizedFavoriteTarget
					// null.
					case Player.Bg.BgTargetCategoryType.NONE:
					default:
						break;
					}
				}
				
				valueStr = table.GetValue(i, colShotName);
				row.shotName = valueStr;
				
				valueStr = table.GetValue(i, colSellPriceNectar);
				// Like the other numeric columns, an empty sell price reads as 0.
				row.sellPriceNectar = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
				
				valueStr = table.GetValue(i, colPriceGem);
				row.priceGem = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
				
				// A repeated id makes Dictionary.Add throw ArgumentException.
				tables.Add(row.id, row);
			}
			
			return tables;
		}
		
		/// <summary>
		/// Builds a resource path from the first two underscore-separated parts of shotName:
		/// "A_B_C" gives "A/B/A_B_C/A_B_C_Prefab". A null or empty shotName returns an empty
		/// string. A name with no underscore has no splitNames[1] and throws
		/// IndexOutOfRangeException.
		/// </summary>
		public string shotPrefabFullPath
		{
			get
			{
				if( string.IsNullOrEmpty(shotName) )
				    return string.Empty;
				
				string[] splitNames = shotName.Split('_');
				string path = splitNames[0] + "/" + splitNames[1] + "/" + shotName + "/";
				return path + shotName + "_Prefab";
			}
		}
	}
}
