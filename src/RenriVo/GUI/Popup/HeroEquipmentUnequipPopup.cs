/*
 * Unequips one item from a hero in exchange for gems. Init derives hero and item grades and looks
 * up the unequip cost for those grades at the item's upgrade level. It then fills the labels and
 * marks the cost when the player cannot afford it. On confirm, OnClickOkButton checks for
 * inventory space and charges the gems. It then logs and tracks the action, recreates the item as
 * an inventory entry carrying the equipped data, removes it from the hero and refreshes the
 * equipment window if that window is open.
 */
namespace RenriVo.GUI.Popup
{
	using Beebyte.Obfuscator;
	using RenriVo.GUI.BaseSystem;
	using Player.Hero;
	using UnityEngine;
	using RenriVo.GUI.Windows;

	public class HeroEquipmentUnequipPopup : BasePopup
	{
		/// <summary>
		/// isWeapon chooses between weapon and armor cost and stat text, but only for non-wing
		/// items. heroId names the hero that loses the item.
		/// </summary>
		public struct InitArguments
		{
			public HeroEquipmentObject heroEquipmentObject;
			public bool isWeapon;
			public string heroId;
		}

		public UILabel titleLabel;
		public UILabel descLabel1;
		public UILabel descLabel2;

		public UIImageButton mainButton;
		public UISprite mainButtonResourceSprite;
		public UILabel mainButtonLabel;
		public UIImageButton closeButton;

		public UITexture equipmentTexture;

		public UISprite equipmentBg;

		private HeroEquipmentObject _heroEquipmentObject;
		private bool _isWeapon;
		private string _heroId;
		/// <summary>
		/// Product table id of the item. It is used for the server log, the new inventory entry and
		/// the hero's UnequipEquipment call.
		/// </summary>
		private string _equipmentId;
		private int _heroGrade;
		/// <summary>
		/// Gem price taken from the unequip row. When no row matches, it keeps its previous value,
		/// which is 0 on first use.
		/// </summary>
		private int _unequipCost;
		private int _itemGrade;

		public override void Init(object arg)
		{
			base.Init(arg);
			// Any other argument type leaves the popup unfilled.
			if (!(arg is InitArguments))
				return;

			InitArguments initArgs = (InitArguments)arg;

			_heroEquipmentObject = initArgs.heroEquipmentObject;
			_isWeapon = initArgs.isWeapon;
			_equipmentId = _heroEquipmentObject.heroEquipmentProductTable.id;
			_heroId = initArgs.heroId;

			// The gem icon is shown whenever mainButton is assigned, because unequipping is always
			// charged in gems.
			if (mainButton != null)
			{
				mainButtonResourceSprite.gameObject.SetActive(true);
				mainButtonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
			}

			if (_heroEquipmentObject.isWing)
			{
				_heroGrade = _heroEquipmentObject.wingHeroGrade;
				_itemGrade = _heroEquipmentObject.wingGrade;
				equipmentBg.spriteName = _heroEquipmentObject.wingBgName;
			}
			else
			{
				HeroProductTable prodTable = HeroTable.instance.GetHeroProductTable(_heroEquipmentObject.heroEquipmentProductTable.heroType);
				if (prodTable != null)
					_heroGrade = prodTable.grade;

				_itemGrade = _heroEquipmentObject.heroEquipmentProductTable.grade;
				equipmentBg.spriteName = _heroEquipmentObject.heroEquipmentProductTable.equipmentBgName;
			}

			equipmentTexture.mainTexture = _heroEquipmentObject.heroEquipmentProductTable.thumbnail as Texture;

			descLabel1.text = _heroEquipmentObject.heroEquipmentProductTable.inboxName;

			// The row is chosen by hero grade, item grade and upgrade level. For example, grades 4
			// and 3 at upgrade level 2 select one row, and its weaponCost or armorCost applies.
			HeroEquipmentUnequipTable unEquipTable = HeroTable.instance.GetHeroEquipmentUnequipTable(_heroGrade, _itemGrade, _heroEquipmentObject.upgradeLevel);
			if (unEquipTable != null)
			{
				// Wings are priced by armorCost and show their current wing stat text. Other items
				// show damage when they are weapons and HP when they are armor.
				if (_heroEquipmentObject.isWing)
				{
					_unequipCost = unEquipTable.armorCost;
					descLabel2.text = _heroEquipmentObject.currentWingStatText;
				}
				else
				{
					if (_isWeapon)
					{
						_unequipCost = unEquipTable.weaponCost;
						descLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_DamageData), _heroEquipmentObject.GetFinalDamage());
					}
					else
					{
						_unequipCost = unEquipTable.armorCost;
						descLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_HPData), _heroEquipmentObject.GetFinalHp());
					}
				}
			}

			// A shortfall only marks the label red. Payment is still attempted through UseResource
			// on click.
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < _unequipCost)
			{
				mainButtonLabel.text = "[FF0000]" + _unequipCost.ToString();
			}
			else
			{
				mainButtonLabel.text = _unequipCost.ToString();
			}

			closeButton.gameObject.SetActive(true);
		}

		public override void Close()
		{
			base.Close();

			titleLabel.text = null;
			descLabel1.text = null;
			mainButtonResourceSprite.spriteName = null;
			mainButtonLabel.text = null;
		}

		public override void BackButton()
		{
			OnClickCloseButton();
		}

		[SkipRename]
		void OnClickOkButton()
		{
			Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
			// Checked before charging so that no gems are spent when the item has no inventory
			// slot to go to.
			if (playerData.inventoryData.isFull)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_MaxEquipInBox));
				return;
			}

			// Passes itself as the callback. Everything below runs only when UseResource returns
			// true.
			if (PopupHelper.instance.UseResource(NguiController.CostType.GEM, _unequipCost, OnClickOkButton))
			{
				Player.Hero.HeroObject heroObject = playerData.heroData.GetHeroObjectByHeroID(_heroId);
				Manager.NetworkManager.instance.RequestActionLogHeroEquipmentUnequip(_heroId, _equipmentId);
				// Any exception thrown by the tracking calls is caught and ignored, so the unequip
				// still completes.
				try
				{
					RenriVo.Manager.FiveRocksManager.instance.TrackUseGem(RenriVo.Manager.FiveRocksManager.GEM_USE_TYPE.UNEQUIP, _unequipCost);

					// 트래킹 해제
					RenriVo.Manager.FiveRocksManager.EQUIP_TYPE tmpEquipType = RenriVo.Manager.FiveRocksManager.EQUIP_TYPE.ARMOR;
					// Armor is the default. Wings take priority over the weapon flag.
					if (_heroEquipmentObject.isWing)
					{
						tmpEquipType = RenriVo.Manager.FiveRocksManager.EQUIP_TYPE.WING;
					}
					else if (_heroEquipmentObject.heroEquipmentProductTable.isWeapon)
					{
						tmpEquipType = RenriVo.Manager.FiveRocksManager.EQUIP_TYPE.WEAPON;
					}

					RenriVo.Manager.FiveRocksManager.instance.TrackUnEquip(_heroEquipmentObject.heroEquipmentProductTable.grade, tmpEquipType, _unequipCost);
				}
				catch (System.Exception)
				{
				}
				// The entry type is WING or EQUIPMENT. When the entry is created, SetData copies
				// the equipped object's data into it.
				Player.Inventory.InventoryItem inventoryItem = null;
				if (_heroEquipmentObject.isWing)
				{
					inventoryItem = playerData.inventoryData.CreateInventoryItem(_equipmentId, Player.Inventory.InventoryItemType.WING);
				}
				else
				{
					inventoryItem = playerData.inventoryData.CreateInventoryItem(_equipmentId, Player.Inventory.InventoryItemType.EQUIPMENT);
				}
				if (inventoryItem != null)
				{
					inventoryItem.heroEquipmentObject.SetData(_heroEquipmentObject);
				}

				HeroEquipmentProductTable unequippedEquipment = null;
				// If the hero is not found, unequippedEquipment stays null and is still passed to
				// the window refresh.
				if (heroObject != null)
				{
					unequippedEquipment = heroObject.UnequipEquipment(_equipmentId);
				}

				// The refresh happens only when the equipment window is open.
				HeroEquipmentManageWindow equipmentManageWindow = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
				if (equipmentManageWindow != null)
				{
					equipmentManageWindow.RefreshHeroEquipmentsAndItemList(unequippedEquipment);
				}
				OnClickCloseButton();
			}
		}

		[SkipRename]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
