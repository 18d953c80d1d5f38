/*
 * Shows how one hero equipment item breaks down into experience stones, and performs the breakdown
 * when the player confirms. Init reads display data from either a voucher table or an equipment
 * object and derives a hero grade and an item grade. Those two grades select a breakdown table row
 * that fixes the stone grade, the stone count and the resource cost. OnClickOkButton charges that
 * cost through PopupHelper. Complete then credits the stones, removes the item, logs and tracks
 * the action, closes this popup and queues a result popup, using fields that Init filled in.
 */
namespace RenriVo.GUI.Popup
{
	using Beebyte.Obfuscator;
	using RenriVo.GUI.BaseSystem;
	using Player.Hero;
	using UnityEngine;

	public class HeroEquipmentBreakdownPopup : BasePopup
	{
		/// <summary>
		/// Arguments handed to Init. If both heroEquipmentObject and heroEquipmentVoucherTable are
		/// null, Init returns before filling anything. itemId is the inventory entry that Complete
		/// removes and reports to the server.
		/// </summary>
		public class InitArgs
		{
			public Components.HeroEquipmentComponent heroEquipmentComponent;
			public HeroEquipmentVoucherTable heroEquipmentVoucherTable;
			public HeroEquipmentObject heroEquipmentObject;
			public string itemId;
			public int upgradeLv;
		}

		private InitArgs _initArgs;
		/// <summary>
		/// Set from the hero grade and item grade in Init. When no row matches it is null, and
		/// OnClickOkButton then returns without charging anything.
		/// </summary>
		private HeroEquipmentBreakdownTable _heroEquipmentBreakdownTable;
		private HeroExpStoneTable _heroExpStoneTable;
		/// <summary>
		/// _heroGrade and _itemGrade are the two keys of the breakdown lookup, and both are also
		/// passed to the tracking call in Complete.
		/// </summary>
		private int _heroGrade;
		private int _itemGrade;
		/// <summary>
		/// The equipment kind and the spent resource are kept only for the tracking call in
		/// Complete. The voucher path never assigns _equipType.
		/// </summary>
		private RenriVo.Manager.FiveRocksManager.EQUIP_TYPE _equipType;
		private RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE _usedResourceType;
		private int _usedResourceValue;
		public UILabel prevEquipmentNameLable;
		public UISprite prevEquipmentBg;
		public UITexture prevEquipmentTexture;
		public GameObject prevEquipmentUpgradeLvGo;
		public UILabel prevEquipmentUpgradeLvLabel;
		public UILabel nextExpStoneNameLabel;
		public UILabel nextExpStoneCntLabel;
		public UITexture nextExpStoneTexture;
		public UILabel makeExpStoneRequiredResourceCntLabel;
		public UISprite makeExpStoneRequiredResourceType;
		/// <summary>
		/// Stone count copied from the breakdown row's getStoneCnt. Complete credits this many
		/// stones and hands the same count to the result popup.
		/// </summary>
		private int makeCnt;
		/// <summary>
		/// Blocks a second confirmation once the cost has been paid. Only Init clears it.
		/// </summary>
		private bool isOnclick;

		public override void Init(object arg)
		{
			base.Init(arg);
			isOnclick = false;

			_initArgs = (InitArgs)arg;
			// Without either source there is no name, grade or cost to show, so the labels stay as
			// they were.
			if (_initArgs.heroEquipmentObject == null && _initArgs.heroEquipmentVoucherTable == null)
				return;

			// An upgrade level of 0 or less hides the badge. For example, upgradeLv 3 shows "+3".
			if (0 < _initArgs.upgradeLv)
			{
				prevEquipmentUpgradeLvGo.SetActive(true);
				prevEquipmentUpgradeLvLabel.text = "+" + _initArgs.upgradeLv.ToString();
			}
			else
				prevEquipmentUpgradeLvGo.SetActive(false);

			// Voucher path: the name, background, thumbnail and hero grade come from the voucher,
			// while the item grade comes from the equipment object's product table.
			if (_initArgs.heroEquipmentVoucherTable != null)
			{
				prevEquipmentNameLable.text = _initArgs.heroEquipmentVoucherTable.inboxName;
				prevEquipmentBg.spriteName = _initArgs.heroEquipmentVoucherTable.equipmentBgName;
				prevEquipmentTexture.mainTexture = _initArgs.heroEquipmentVoucherTable.thumbnail as Texture;

				_heroGrade = _initArgs.heroEquipmentVoucherTable.heroGrade;
				_itemGrade = _initArgs.heroEquipmentObject.heroEquipmentProductTable.grade;
			}
			else
			{
				prevEquipmentNameLable.text = _initArgs.heroEquipmentObject.heroEquipmentProductTable.inboxName;
				prevEquipmentTexture.mainTexture = _initArgs.heroEquipmentObject.heroEquipmentProductTable.thumbnail as Texture;

				// Wings carry their own hero grade, item grade and background, and use them in
				// place of the product table values.
				if (_initArgs.heroEquipmentObject.isWing)
				{
					_heroGrade = _initArgs.heroEquipmentObject.wingHeroGrade;
					_itemGrade = _initArgs.heroEquipmentObject.wingGrade;
					prevEquipmentBg.spriteName = _initArgs.heroEquipmentObject.wingBgName;
					_equipType = RenriVo.Manager.FiveRocksManager.EQUIP_TYPE.WING;
				}
				else
				{
					prevEquipmentBg.spriteName = _initArgs.heroEquipmentObject.heroEquipmentProductTable.equipmentBgName;

					// The hero grade comes from the product table of the hero type the equipment
					// belongs to. If that table is missing, _heroGrade keeps its earlier value.
					HeroProductTable prodTable = HeroTable.instance.GetHeroProductTable(_initArgs.heroEquipmentObject.heroEquipmentProductTable.heroType);
					if (prodTable != null)
						_heroGrade = prodTable.grade;

					_itemGrade = _initArgs.heroEquipmentObject.heroEquipmentProductTable.grade;

					if (_initArgs.heroEquipmentObject.heroEquipmentProductTable.isWeapon)
					{
						_equipType = RenriVo.Manager.FiveRocksManager.EQUIP_TYPE.WEAPON;
					}
					else
					{
						_equipType = RenriVo.Manager.FiveRocksManager.EQUIP_TYPE.ARMOR;
					}
				}
			}

			// For example, hero grade 3 with item grade 2 selects the (3, 2) row. That row's
			// getStoneGrade, getStoneCnt, costType and cost drive the rest of Init.
			_heroEquipmentBreakdownTable = HeroTable.instance.GetHeroEquipmentBreakdownTable(_heroGrade, _itemGrade);
			if (_heroEquipmentBreakdownTable != null)
			{
				// The stone table is looked up by the stone grade converted to a string.
				_heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(_heroEquipmentBreakdownTable.getStoneGrade.ToString());
				nextExpStoneNameLabel.text = _heroExpStoneTable.name;
				nextExpStoneTexture.mainTexture = _heroExpStoneTable.thumbnail as Texture;

				// The localized Item_Count text is a format string, and the stone count fills
				// placeholder 0.
				nextExpStoneCntLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Item_Count), _heroEquipmentBreakdownTable.getStoneCnt.ToString());
				makeCnt = _heroEquipmentBreakdownTable.getStoneCnt;


				// Set when the player's balance of the cost resource is below the cost. It only
				// changes how the label looks.
				bool useMaterialOver = false;

				Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
				// Each cost type picks its icon, compares the matching balance with cost and
				// records the resource for tracking. Gold, nectar and aether balances come from
				// bgData, and gem from basicData. For example, a 500 gold cost with totalGold 300
				// sets useMaterialOver. A cost type outside these four changes neither the icon
				// nor the tracked resource.
				switch (_heroEquipmentBreakdownTable.costType)
				{
					case NguiController.CostType.GOLD:
						makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Gold";

						if (playerData.bgData.totalGold < _heroEquipmentBreakdownTable.cost)
							useMaterialOver = true;

						_usedResourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.GOLD;

						break;
					case NguiController.CostType.NECTAR:
						makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Nectar";

						if (playerData.bgData.totalNectar < _heroEquipmentBreakdownTable.cost)
							useMaterialOver = true;

						_usedResourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.NECTAR;

						break;
					case NguiController.CostType.AETHER:
						makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Aether";

						if (playerData.bgData.totalAether < _heroEquipmentBreakdownTable.cost)
							useMaterialOver = true;

						_usedResourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.AETHER;

						break;
					case NguiController.CostType.GEM:
						makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Gem";

						if (playerData.basicData.gem < _heroEquipmentBreakdownTable.cost)
							useMaterialOver = true;

						_usedResourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.GEM;

						break;
				}

				_usedResourceValue = _heroEquipmentBreakdownTable.cost;

				// A shortfall adds the NGUI color prefix so the cost appears red. The actual
				// charge happens only in OnClickOkButton.
				if (useMaterialOver)
				{
					makeExpStoneRequiredResourceCntLabel.text = "[FF0000]" + _heroEquipmentBreakdownTable.cost.ToString();
				}
				else
				{
					makeExpStoneRequiredResourceCntLabel.text = _heroEquipmentBreakdownTable.cost.ToString();
				}
			}
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// The device back button behaves like the close button.
		/// </summary>
		public override void BackButton()
		{
			OnClickCloseButton();
		}

		/// <summary>
		/// Passes itself to UseResource as the callback. If UseResource returns false, isOnclick
		/// stays clear and a later click can try again. Once it returns true, further clicks are
		/// ignored until the next Init.
		/// </summary>
		[SkipRename]
		void OnClickOkButton()
		{
			if (isOnclick)
				return;

			// Without a breakdown row, neither the cost nor the reward is known.
			if (_heroEquipmentBreakdownTable == null)
				return;

			if (PopupHelper.instance.UseResource(_heroEquipmentBreakdownTable.costType, _heroEquipmentBreakdownTable.cost, OnClickOkButton))
			{
				isOnclick = true;

				Complete();
			}

		}


		/// <summary>
		/// Applies a paid breakdown in order: credit the stones, send the server log, count the
		/// achievement, remove the inventory item, then track it using the grades, resource and
		/// count gathered in Init.
		/// </summary>
		void Complete()
		{

			Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;

			// For example, a row with getStoneCnt 5 adds five stones of the looked-up grade, and
			// the result popup shows 5.
			playerData.expStonesData.AddExpStone(_heroExpStoneTable.grade, makeCnt);
			RenriVo.Manager.NetworkManager.instance.RequestActionLogEquipmentBreakdown(_initArgs.itemId);
			playerData.achievementData.AccumulateAchievementTargetCount("count_breakEquip", 1);
			playerData.inventoryData.RemoveItem(_initArgs.itemId);

			RenriVo.Manager.FiveRocksManager.instance.TrackBreakEquip(_heroGrade, _equipType, _itemGrade, _usedResourceType, _usedResourceValue, _heroExpStoneTable.grade, makeCnt);

			// This popup is dequeued before the result popup is queued below.
			OnClickCloseButton();

			// The component is optional. When it is given, it removes the item from its own
			// display.
			if(_initArgs.heroEquipmentComponent != null )
				_initArgs.heroEquipmentComponent.DeleteItem();

			HeroExpStoneResultPopup.InitArgs initArgs = new HeroExpStoneResultPopup.InitArgs();
			initArgs.heroExpStoneTable = _heroExpStoneTable;
			initArgs.makeCnt = makeCnt;
			PopupManager.instance.Enqueue<HeroExpStoneResultPopup>(initArgs);
		}

		[SkipRename]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}

	}
}
