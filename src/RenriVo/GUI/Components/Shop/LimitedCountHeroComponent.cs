/*
 * Fills one hero card in the limited-count shop. Init picks a card background from the hero
 * product's grade, then works out which equipment slot types the hero's type uses and shows one
 * icon per slot, hiding any spare icon objects. The slot-type list that Init builds is kept and
 * shared with the four equipment tooltip handlers. Each handler reads the hero's slotEquipmentList
 * at one fixed position (0 to 3) of that list, so Init must run before any of them is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using Player.Hero;

namespace RenriVo.GUI.Components.Shop
{
	public class LimitedCountHeroComponent : MonoBehaviour
	{
		public UITexture heroBackground;
		/// <summary>
		/// The icon and background arrays are read by the same index as heroEquipmentGo. They need
		/// an entry for every shown slot, which is the smaller of this array's length and the
		/// slot-type count.
		/// </summary>
		public GameObject[] heroEquipmentGo;
		public UITexture[] heroEquipmentIcon;
		public UISprite[] heroEquipmentBackground;

		/// <summary>
		/// Kept from Init so the tooltip handlers can read the hero's equipment later.
		/// </summary>
		private HeroObject _heroObject;
		/// <summary>
		/// Holds one slot type per non-empty equipment list, in the order lists 1 to 4. The tooltip
		/// handlers use positions in this list, not the list numbers.
		/// </summary>
		private List<HeroEquipSlotType> _slotTypeList;
		#region initialize
		public void Init(HeroObject heroObject)
		{
			_heroObject = heroObject;

			string heroBackgroundResource = string.Empty;
			// Grades 6, 5 and 4 get the gold, silver and copper cards. Every other grade,
			// including lower ones, falls back to the normal card.
			switch(heroObject.heroProductTable.grade)
			{
			case 6:
				heroBackgroundResource = "HeroCard_gold";
				break;
			case 5:
				heroBackgroundResource = "HeroCard_silver";
				break;
			case 4:
				heroBackgroundResource = "HeroCard_copper";
				break;
			default:
				heroBackgroundResource = "HeroCard_normal";
				break;
			}
			// The texture path is the folder name joined with the chosen name, so grade 5 loads
			// GUIImages/Hero/HeroCard_silver.
			heroBackground.mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/" + heroBackgroundResource);

			// set equipment icon
			HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroObject.heroProductTable.heroType);
			_slotTypeList = new List<HeroEquipSlotType>();
			// Only the first entry of each list is looked up, just to learn that list's slot type.
			// An empty list adds nothing, so later slot types move down one position. For example,
			// if lists 1, 2 and 4 have entries, three slot types result and a fourth icon object
			// stays hidden.
			if(heroTypeInfoTable.heroEquipmentList1.Count > 0)
				_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType);
			if(heroTypeInfoTable.heroEquipmentList2.Count > 0)
				_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType);
			if(heroTypeInfoTable.heroEquipmentList3.Count > 0)
				_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType);
			if(heroTypeInfoTable.heroEquipmentList4.Count > 0)
				_slotTypeList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType);
			// The first _slotTypeList.Count icon objects are shown and filled, and the rest are
			// hidden.
			for(int i = 0; i < heroEquipmentGo.Length; ++i)
			{
				if(i < _slotTypeList.Count)
				{
					heroEquipmentGo[i].SetActive(true);
					// The icon shows the equipment stored on the hero for that slot type, not the
					// table entry looked up above.
					heroEquipmentIcon[i].mainTexture = heroObject.slotEquipmentList[_slotTypeList.ElementAt(i)].heroEquipmentProductTable.thumbnail;
					SetEquipmentBackground(heroEquipmentBackground[i], heroObject.slotEquipmentList[_slotTypeList.ElementAt(i)].heroEquipmentProductTable);
				}
				else
				{
					heroEquipmentGo[i].SetActive(false);
				}
			}
		}
		/// <summary>
		/// Sets a ticket sprite for the BAD, GOOD and BEST grades. Any other grade gets the common
		/// stroked button base.
		/// </summary>
		private void SetEquipmentBackground(UISprite background, HeroEquipmentProductTable productTable)
		{
			string resourceName = string.Empty;
			switch(productTable.grade)
			{
			case HeroEquipmentData.EquipmentGrade.BAD:
				resourceName = "TicketBaseBig_Bad";
				break;
			case HeroEquipmentData.EquipmentGrade.GOOD:
				resourceName = "TicketBaseBig_Good";
				break;
			case HeroEquipmentData.EquipmentGrade.BEST:
				resourceName = "TicketBaseBig_Best";
				break;
			default:
				resourceName = "CommonButton_BigBase_BigStroke2";
				break;
			}
			background.spriteName = resourceName;
		}
		#endregion // initialize

		#region tooltip message
		private void ShowTooltip(string tooltipText)
		{
			Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.NO_PIVOT);
		}
		#endregion // tooltip message

		#region show equipment tooltip
		/// <summary>
		/// Tooltip for the equipment at position 0 of the slot-type list. It shows the name up to
		/// its first backslash, a localized grade label from the key Equip_Lv plus the grade, and a
		/// damage line with attackDamage. Nothing is shown when the hero holds null for that slot.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void ShowWeaponInfo()
		{
			if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(0)] == null)
				return;

			HeroEquipmentProductTable equipmentInfo = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(0)].heroEquipmentProductTable;
			string itemName = string.Format("{0} ({1})\n{2}",
			                                equipmentInfo.name.Split('\\')[0],
			                                LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + equipmentInfo.grade.ToString()),
			                                string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Damage), equipmentInfo.attackDamage));
			ShowTooltip(string.Format("{0}", itemName));
		}
		/// <summary>
		/// Same layout as the tooltip above, for position 1, except the third line shows hp instead
		/// of damage.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void ShowFirstArmorInfo()
		{
			if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(1)] == null)
				return;
			HeroEquipmentProductTable equipmentInfo = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(1)].heroEquipmentProductTable;
			ShowTooltip(string.Format("{0} ({1})\n{2}", 
			                          equipmentInfo.name.Split('\\')[0],
			                          LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + equipmentInfo.grade.ToString()), 
			                          string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), equipmentInfo.hp)));
		}
		/// <summary>
		/// Same hp tooltip, for position 2 of the slot-type list.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void ShowSecondArmorInfo()
		{
			if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(2)] == null)
				return;
			HeroEquipmentProductTable equipmentInfo = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(2)].heroEquipmentProductTable;

			ShowTooltip(string.Format("{0} ({1})\n{2}", 
			                          equipmentInfo.name.Split('\\')[0], 
			                          LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + equipmentInfo.grade.ToString()), 
			                          string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), equipmentInfo.hp)));
		}
		/// <summary>
		/// Same hp tooltip, for position 3 of the slot-type list.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void ShowThirdArmorInfo()
		{
			if(_heroObject.slotEquipmentList[_slotTypeList.ElementAt(3)] == null)
				return;
			HeroEquipmentProductTable equipmentInfo = _heroObject.slotEquipmentList[_slotTypeList.ElementAt(3)].heroEquipmentProductTable;

			ShowTooltip(string.Format("{0} ({1})\n{2}", 
			                          equipmentInfo.name.Split('\\')[0], 
			                          LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + equipmentInfo.grade.ToString()), 
			                          string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), equipmentInfo.hp)));
		}
		#endregion // show equipment tooltip
	}
}
