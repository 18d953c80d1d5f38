/*
 * Lets the player turn each notification category on or off. Each toggle writes straight into
 * Settings, and the server-side categories are sent when the popup closes. Init only seeds the
 * checkboxes' starting state from Settings. The HelpShift row is shown only for the Google global
 * market.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Manager;

namespace RenriVo.GUI.Popup;

public class NotificationPopup : BasePopup
{
	public UICheckbox heroNotification;
	public UICheckbox troopNotification;
	public UICheckbox buildingNotification;
	public UICheckbox battleNotification;
	public UICheckbox shieldNotification;
	public UICheckbox guildNotification;
	public UICheckbox eventNotification;
	public UICheckbox helpShiftNotification;
	public GameObject helpShiftNoficationGo;

	public override void Init(object arg)
	{
		base.Init(arg);
		// startsChecked sets the initial state from Settings; the toggle callbacks below write
		// changes back immediately, so Settings already holds the final values when the popup
		// closes.
		heroNotification.startsChecked = Settings.instance.heroNotification;
		troopNotification.startsChecked = Settings.instance.troopNotification;
		buildingNotification.startsChecked = Settings.instance.buildingNotification;
		battleNotification.startsChecked = Settings.instance.battleNotification;
		shieldNotification.startsChecked = Settings.instance.shieldNotification;
		guildNotification.startsChecked = Settings.instance.guildNotification;
		eventNotification.startsChecked = Settings.instance.eventNotification;
		helpShiftNotification.startsChecked = Settings.instance.helpShiftNotification;
		if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_GLOBAL)
		{
			helpShiftNoficationGo.SetActive(true);
		}
		else
		{
			helpShiftNoficationGo.SetActive(false);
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

	private void OnClickCloseButton()
	{
		// Shows the save message for five seconds, then sends the settings.
		NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_SaveSetting), 5.0f);

		// hero, troop, shield, building -> local
		// battle, guild, event -> server
		NetworkManager.instance.RequestPushSetting(Settings.instance.battleNotification, Settings.instance.guildNotification, Settings.instance.eventNotification);

		// The HelpShift setting is pushed only when its manager instance exists.
		if(HelpShiftManager.instance != null)
		{
			HelpShiftManager.instance.SetNoficationSetting(Settings.instance.helpShiftNotification);
		}

		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Toggle callbacks change Settings in memory only; nothing goes to the server until the popup
	/// is closed.
	/// </summary>
	public void OnClickHeroNotificationOnButton(bool isCheck)
	{
		Settings.instance.heroNotification = isCheck;
	}
	
	public void OnClickTroopNotificationOnButton(bool isCheck)
	{
		Settings.instance.troopNotification = isCheck;
	}
	
	public void OnClickBuildingNotificationOnButton(bool isCheck)
	{
		Settings.instance.buildingNotification = isCheck;
	}
	
	public void OnClickBattleNotificationOnButton(bool isCheck)
	{
		Settings.instance.battleNotification = isCheck;
	}
	
	public void OnClickShieldNotificationOnButton(bool isCheck)
	{
		Settings.instance.shieldNotification = isCheck;
	}
	
	public void OnClickGuildNotificationOnButton(bool isCheck)
	{
		Settings.instance.guildNotification = isCheck;
	}

	public void OnClickEventNotificationOnButton(bool isCheck)
	{
		Settings.instance.eventNotification = isCheck;
	}

	public void OnClickHelpShiftNotificationOnButton(bool isCheck)
	{
		Settings.instance.helpShiftNotification = isCheck;
	}
}
