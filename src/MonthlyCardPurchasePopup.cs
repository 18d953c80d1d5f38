/*
 * Popup that either closes itself or, on confirm, closes and opens the shop window, then calls its
 * OnClickHero.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Popup;

public class MonthlyCardPurchasePopup : BasePopup 
{
	public override void Init(object arg)
	{
		base.Init(arg);
	}
	
	public override void Close()
	{
		base.Close();
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}
	
	private void OnClickConfirmButton()
	{
		PopupManager.instance.Dequeue();
		// The window is pushed first so that GetWindow can find it for the OnClickHero call.
		WindowManager.instance.PushWindow<ShopWindow>(null, true);
		WindowManager.instance.GetWindow<ShopWindow>().OnClickHero();
	}
	
	private void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}

	private void ClosePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}
}
