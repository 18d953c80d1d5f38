/*
 * Drives the information icon over an army ship on the base map. UpdateInformationUi picks the
 * icon type once the base check passes. ActivateInformationUi creates the icon once, labels it,
 * and moves it to the touch-action position whenever that type is chosen.
 */
using UnityEngine;

using Player.Bg;

public sealed class CompBgArmyShip : CompBgArmy
{
    private BgArmyShip _bgArmyShip;




    public CompBgArmyShip()

    {

    }

    public override void Init(BgObject bgObject)
    {
        _bgArmyShip = bgObject as BgArmyShip;

        base.Init(bgObject);
    }    

    protected override bool UpdateInformationUi()
    {
        if (false == base.UpdateInformationUi())
        {
            return false;
        }

        // Shows the icon only when the ship is repaired and bgData.totalTroopCapacity equals
        // troopData.totalTroopObjectHousingSpace. For example, 200 and 200 shows it, while 180 and
        // 200 clears it to NONE.
        if (true == _bgArmyShip.isRepaired && 
            Main.instance.myPlayerDataManager.playerData.bgData.totalTroopCapacity == Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace)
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
        if (false == base.ActivateInformationUi())
        {
            return false;
        }

        if (infoUiType == InfoUiType.INFORMATION_ICON)
        {
            // The icon is fetched by ship id and labelled only on first use; later calls just move
            // it to touchActionButtonPos and return false.
            if (_informationIcon == null)
            {
                _informationIcon = NguiController.instance.GetInfomationIcon(_bgArmyShip.id);
                _informationIcon.SetInformation(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Touchaction_Full));
                _informationIcon.Activate(true);
            }

            NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);

            return false;
        }

        return true;
    }

    protected override void OnDestroy()
    {
        _bgArmyShip = null;

        base.OnDestroy();
    }
}
