/*
 * A discount event with separate int values for hero weapons and hero armor, each read from its
 * own key after the shared fields and set to 0 when that key is absent.
 */
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class DiscountHeroEquipment : BaseEvent
	{
		#region Enums

		[Beebyte.Obfuscator.SkipAttribute]
		public enum DiscountType
		{
			HERO_WEAPON = 0,
			HERO_ARMOR,
		}

		#endregion

		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			DiscountHeroEquipment d = new DiscountHeroEquipment ();
			d.Init (dic);
			return d;
		}

		public int hero_weapon {
			get;
			private set;
		}

		public int hero_armor {
			get;
			private set;
		}

		/// <summary>
		/// The two keys are independent, so a record carrying only hero_weapon still gets
		/// hero_armor set to 0.
		/// </summary>
		public override void Init(Dictionary<string, object> dic)
		{
			base.Init (dic);
			if (dic.ContainsKey ("hero_weapon")) {
				hero_weapon = dic.GetInt ("hero_weapon");
			}
			else {
				hero_weapon = 0;
			}
			if (dic.ContainsKey ("hero_armor")) {
				hero_armor = dic.GetInt ("hero_armor");
			}
			else {
				hero_armor = 0;
			}
		}
	}
}
