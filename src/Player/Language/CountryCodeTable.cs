/*
 * Provides a lazily fetched singleton table that loads country code records from the
 * Table/CountryCodeTable text resource and keeps them keyed by id. Init parses the resource
 * through CountryCodeTableRecord.Parse, and Destroy clears the cached instance so that the next
 * access fetches it from the TableManager again.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo;
using RenriVo.Base;
using Player.Inventory;

namespace Player.Language
{
	public class CountryCodeTable : Table
	{
		private static CountryCodeTable _instance;

		private Dictionary<string, CountryCodeTableRecord> _countryCodeRecordList = new Dictionary<string, CountryCodeTableRecord>();

		public Dictionary<string, CountryCodeTableRecord> countryCodeRecordList
		{
			get
			{
				return _countryCodeRecordList;
			}
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>
		/// The instance.
		/// </value>
		public static CountryCodeTable instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = RenriVo.Base.TableManager.instance.GetTable<CountryCodeTable>();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Init this instance.
		/// </summary>
		public override bool Init()
		{
			// countryCode table load.
			TextAsset countryCodeTableAsset = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/CountryCodeTable");
			// A missing resource makes Init report failure and leaves the earlier records in
			// place.
			if (countryCodeTableAsset == null)
			{
				return false;
			}

			_countryCodeRecordList = CountryCodeTableRecord.Parse(countryCodeTableAsset.text);

			return true;
		}

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		public override void Destroy()
		{
			_instance = null;
		}
	}
}
