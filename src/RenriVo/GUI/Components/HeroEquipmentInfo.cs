/*
 * Fills one equipment slot's widgets from a product table and an optional voucher table. Init
 * stores both tables and the new-flag, then SetEquipProperty writes the widgets in a single pass.
 * When a voucher is given, it supplies the name, thumbnail and background sprite; otherwise the
 * product table does. The bonus line comes only from the product table.
 */
#pragma warning disable 0618

using UnityEngine;
using LocalizationSystem;
using RenriVo.Manager;

namespace RenriVo.GUI.Components
{
	public class HeroEquipmentInfo : MonoBehaviour
	{
		public GameObject		newGo;
		public UISprite 		equipmentBackground;
		public UITexture		equipmentImage;
		public GameObject		equipmentLevelGo;
		public UILabel			equipmentLevelLabel;
		public UILabel			equipmentName;
		public UILabel			equipmentBonusLabel;
		
		private Player.Hero.HeroEquipmentProductTable	_heroEquipmentProductTable	= null;
		private Player.Hero.HeroEquipmentVoucherTable	_heroEquipmentVoucherTable	= null;
		private bool									_isNew						= false;
			
		/// <summary>
		/// isNew defaults to false, so callers that leave it out get the new marker hidden.
		/// </summary>
		public void Init(Player.Hero.HeroEquipmentProductTable heroEquipmentProductTable, Player.Hero.HeroEquipmentVoucherTable heroEquipmentVoucherTable, bool isNew = false)
		{
			_heroEquipmentProductTable	= heroEquipmentProductTable;
			_heroEquipmentVoucherTable	= heroEquipmentVoucherTable;
			_isNew						= isNew;
			
			SetEquipProperty();
		}
		
		private void SetEquipProperty()
		{		
			// The marker is switched off as well as on, so reusing this component for an older
			// item clears a marker left by an earlier Init.
			if(_isNew == true)
			{
				if(newGo != null)
					newGo.SetActive(true);
			}
			else
			{
				if(newGo != null)
					newGo.SetActive(false);
			}

			if(_heroEquipmentVoucherTable != null)
			{
				if(equipmentName != null)
					equipmentName.text = _heroEquipmentVoucherTable.name;
								
				equipmentImage.mainTexture = _heroEquipmentVoucherTable.thumbnail;
			}
			else
			{
				if(equipmentName != null)
					equipmentName.text = _heroEquipmentProductTable.name;
				
				equipmentImage.mainTexture = _heroEquipmentProductTable.thumbnail;
			}
			
			// Weapons show attack damage and other items show HP. Each goes through a localized
			// format string that takes the single value as its first argument. With no product
			// table, the label is blanked.
			if(_heroEquipmentProductTable != null)
			{
				if(_heroEquipmentProductTable.isWeapon == true)
				{
					equipmentBonusLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_DamageData), _heroEquipmentProductTable.attackDamage);	
				}
				else
				{
					equipmentBonusLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_HPData), _heroEquipmentProductTable.hp);	
				}	
			}
			else
			{
				equipmentBonusLabel.text = string.Empty;
			}
			
			string equipmentBgName = string.Empty;
				
			if(_heroEquipmentVoucherTable != null)
			{
				equipmentBgName = _heroEquipmentVoucherTable.equipmentBgName;
			}
			else
			{
				equipmentBgName = _heroEquipmentProductTable.equipmentBgName;
			}
			
			equipmentBackground.spriteName = equipmentBgName;
		}
	}
}
