/*
 * Army ship building whose information UI shows a "full" icon once the ship is repaired and the
 * player's troop capacity equals the housing space in use; any other state clears the icon type.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using LocalizationSystem;

namespace Player.Bg
{
	public sealed class CompBgArmyShip : CompBgArmy
	{
		private BgArmyShip _bgArmyShip;

		public override void Init(BgObject bgObject)
		{
			_bgArmyShip = bgObject as BgArmyShip;
			base.Init(bgObject);
		}
		
		protected override bool UpdateInformationUi()
		{
			if (base.UpdateInformationUi() == false)
			{
				return false;
			}

			// Both values come from the local player's data, e.g. capacity 200 with 200 used shows
			// the icon, 199 used does not.
			if (_bgArmyShip.isRepaired == true && Main.instance.myPlayerDataManager.playerData.bgData.totalTroopCapacity == Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace)
			{
				infoUiType = InfoUiType.INFORMATION_ICON;
			}
			else
			{
				infoUiType = InfoUiType.NONE;
			}

			return true;
		}
		
		public override bool ActivateInformationUi()
		{
			if (!base.ActivateInformationUi())
			{
				return false;
			}

			if (infoUiType == InfoUiType.INFORMATION_ICON)
			{
				// The icon is created and labelled only once, then repositioned on each call;
				// false is returned after handling it.
				if (_informationIcon == null)
				{
					_informationIcon = NguiController.instance.GetInfomationIcon(_bgArmyShip.id);
					_informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.Touchaction_Full));
					_informationIcon.Activate();
				}

				NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);

				return false;
			}
			else
			{
				return true;
			}
		}

		protected override void OnDestroy()
		{
			_bgArmyShip = null;

			base.OnDestroy();
		}
	}
}
