/*
 * Presents the actions available for one equipped hero item as two or four buttons, and passes
 * each click on to the popup or window that performs it. Init positions and labels the buttons
 * according to the requested ButtonLayout. It shows the stat-change event badge only when an event
 * is active and the layout is a wing layout. A click handler whose check fails shows a system
 * message and leaves this popup open. Otherwise the handler dequeues this popup and then opens the
 * follow-up, using the argument sets carried in InitArguments.
 */
namespace RenriVo.GUI.Popup
{
	using Beebyte.Obfuscator;
	using RenriVo.GUI.BaseSystem;
	using Player.Hero;
	using RenriVo.Controller;
	using RenriVo.GUI.Windows;

	public class HeroEquipmentManagePopup : BasePopup
	{
		/// <summary>
		/// Stored by Init as a struct copy and read by every click handler.
		/// </summary>
		private InitArguments _initArgs;
		/// <summary>
		/// buttons and buttonLabels share indices: 0 is upgrade, 1 is unequip or change ability, 2
		/// is change ability, and 3 is wing show or hide. Every layout touches buttons[3], so
		/// buttons needs at least four entries.
		/// </summary>
		public UnityEngine.GameObject[] buttons;
		public UILabel[] buttonLabels;

		public UnityEngine.GameObject statChangeEventObject;
		public UILabel statChangeEventLabel;
		/// <summary>
		/// Anchor objects whose positions are copied onto the buttons and the event badge for each
		/// layout.
		/// </summary>
		public UnityEngine.GameObject[] twoButtonPositions;
		public UnityEngine.GameObject[] fourButtonPositions;
		public UnityEngine.GameObject twoButtonStatChangeEventPosition;
		public UnityEngine.GameObject fourButtonStatChangeEventPosition;

		/// <summary>
		/// NormalTwoButtons offers upgrade and unequip. WingTwoButtons offers upgrade and change
		/// ability. WingFourButtons offers upgrade, unequip, change ability and wing show or hide.
		/// </summary>
		public enum ButtonLayout
		{
			NormalTwoButtons,
			WingTwoButtons,
			WingFourButtons,
		}

		/// <summary>
		/// Holds the arguments for both follow-up popups so the handlers can forward them.
		/// upgradeInitArgs also supplies the hero id and equipment object that the wing actions
		/// use.
		/// </summary>
		public struct InitArguments
		{
			public HeroEquipmentUnequipPopup.InitArguments disarmInitArgs;
			public HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs;
			public ButtonLayout buttonLayout;
			public string inventoryId;
		}
		
		public override void Init(object initArg)
		{
			// With no argument, the layout and labels keep their previous state.
			if (initArg == null)
				return;

			_initArgs = (InitArguments)initArg;


			// Button 0 is upgrade in every layout.
			buttonLabels[0].text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Item_UpgradeEquip);

			switch (_initArgs.buttonLayout)
			{
				case ButtonLayout.NormalTwoButtons:					
					buttonLabels[1].text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_UnEquipTitle);
					buttons[2].SetActive(false);
					buttons[3].SetActive(false);
					buttons[0].transform.position = twoButtonPositions[0].transform.position;
					buttons[1].transform.position = twoButtonPositions[1].transform.position;
					break;
					
				case ButtonLayout.WingTwoButtons:					
					buttonLabels[1].text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ChangeAbility_Titie);
					buttons[2].SetActive(false);
					buttons[3].SetActive(false);
					buttons[0].transform.position = twoButtonPositions[0].transform.position;
					buttons[1].transform.position = twoButtonPositions[1].transform.position;
					statChangeEventObject.transform.position = twoButtonStatChangeEventPosition.transform.position;
					break;

				case ButtonLayout.WingFourButtons:
					// The hero's current wing visibility decides whether button 3 reads Hide or
					// Show.
					Player.Hero.HeroObject heroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_initArgs.upgradeInitArgs.heroId);
					buttonLabels[1].text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_UnEquipTitle);
					buttonLabels[2].text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ChangeAbility_Titie);
					buttonLabels[3].text = LocalizationSystem.LocalizationTable.instance.GetString(heroObject.isWingVisible ? LocalizationSystem.LocalizationType.Item_Hide : LocalizationSystem.LocalizationType.Item_Show);
					buttons[2].SetActive(true);
					buttons[3].SetActive(true);
					buttons[0].transform.position = fourButtonPositions[0].transform.position;
					buttons[1].transform.position = fourButtonPositions[1].transform.position;
					buttons[2].transform.position = fourButtonPositions[2].transform.position;
					buttons[3].transform.position = fourButtonPositions[3].transform.position;
					statChangeEventObject.transform.position = fourButtonStatChangeEventPosition.transform.position;

					// For a hero whose type contains "_dragon", the wing show or hide button is
					// shown but disabled.
					bool isTaesaHeroType = heroObject.heroProductTable.heroType.Contains("_dragon");
					buttons[3].GetComponent<UIImageButton>().isEnabled = !isTaesaHeroType;
					break;
			}

			string abilityEventType;
			int abilityEventRate;
			// The badge needs both an active change-stat event and a wing layout. The event rate
			// is inserted into the localized discount text.
			if (Player.Hero.HeroWing.GetChangeStatEventInfo(out abilityEventType, out abilityEventRate) &&
				_initArgs.buttonLayout != ButtonLayout.NormalTwoButtons)
			{
				statChangeEventObject.SetActive(true);
				statChangeEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), abilityEventRate);
			}
			else
			{
				statChangeEventObject.SetActive(false);
			}
		}

		public override void Close()
		{
			base.Close();
		}

		public override void BackButton()
		{
			OnClickCloseButton();
		}

		/// <summary>
		/// At maximum upgrade level the click shows a message and this popup stays open. Otherwise
		/// the upgrade popup replaces it.
		/// </summary>
		[SkipRename]
		void OnClickFirstButton()
		{
			if (_initArgs.upgradeInitArgs.heroEquipmentObject.isMaxUpgradeLevel)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Item_NoMoreUpgrade));
				return;
			}
			OnClickCloseButton();
			PopupManager.instance.Enqueue<HeroEquipmentUpgradePopup>(_initArgs.upgradeInitArgs);
		}

		[SkipRename]
		void OnClickSecondButton()
		{
			// In WingTwoButtons the second button is change ability. In the other layouts it is
			// unequip, which is refused while the inventory is full because the unequipped item is
			// moved into the inventory.
			if (_initArgs.buttonLayout == ButtonLayout.WingTwoButtons)
			{
				OnClickCloseButton();

				Player.Hero.HeroWing.PushChangeAbilityWindow(
					_initArgs.upgradeInitArgs.heroEquipmentObject,
					_initArgs.upgradeInitArgs.heroId,
					_initArgs.inventoryId);
			}
			else if (Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.isFull)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_MaxEquipInBox));
				return;
			}
			else
			{
				OnClickCloseButton();
				PopupManager.instance.Enqueue<HeroEquipmentUnequipPopup>(_initArgs.disarmInitArgs);
			}
		}

		/// <summary>
		/// Reachable only in WingFourButtons, the only layout that activates buttons[2].
		/// </summary>
		[SkipRename]
		void OnClickThirdButton()
		{
			OnClickCloseButton();

			Player.Hero.HeroWing.PushChangeAbilityWindow(
				_initArgs.upgradeInitArgs.heroEquipmentObject,
				_initArgs.upgradeInitArgs.heroId,
				_initArgs.inventoryId);
		}

		/// <summary>
		/// Toggles the hero's wing visibility. Hiding asks for confirmation through a two-button
		/// popup, while showing applies at once.
		/// </summary>
		[SkipRename]
		void OnClickFourthButton()
		{
			OnClickCloseButton();
			HeroEquipmentManageWindow equipmentManageWindow = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();

			HeroObject heroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_initArgs.upgradeInitArgs.heroId);
			// Negates isWingVisible at the moment it runs. It applies that value to the equipment
			// window's hero model, to the hero's own component when one exists, and to the server
			// action log.
			System.Action wingVisibleSetter = () =>
			{
				equipmentManageWindow.UIHeroObject.compHeroObject.SetWingVisible(!heroObject.isWingVisible);

				if (heroObject.compHeroObject != null)
				{
					heroObject.compHeroObject.SetWingVisible(!heroObject.isWingVisible);
				}

				Player.Hero.HeroWing.RequestActionLogWingVisible(
						_initArgs.upgradeInitArgs.heroId,
						!heroObject.isWingVisible);
			};
			
			// The window is looked up before this point and is dereferenced inside the setter
			// without a null check.
			if (heroObject.isWingVisible)
			{
				TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
				args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Item_HideTitle);
				args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Item_HideDesc);
				args.resourceType = ResourceType.NONE;
				args.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
				// Confirm dequeues the question popup and then applies the change. Cancel only
				// dequeues it.
				args.firstButtonClickHandler = (object arg) =>
				{
					PopupManager.instance.Dequeue();
					wingVisibleSetter();
				};
				args.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
				args.secondButtonClickHandler = (object arg) =>
				{
					PopupManager.instance.Dequeue();
				};
				PopupManager.instance.Enqueue<TwoButtonPopup>(args);
			}
			else
			{
				wingVisibleSetter();
			}
		}

		[SkipRename]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
