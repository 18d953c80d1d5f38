/*
 * Shows a window for an unrepaired guild hall, with a guide tab, a guild-search tab and a repair
 * action. Repair works out the next building table and checks builder availability and cost,
 * nectar first and gold only when the nectar price is 0. When short, it opens a popup that calls
 * the repair handler again. Search validates the typed name and sends it to the server. The reply
 * is rebuilt as list rows, and the panel is scrolled back to its start one frame later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildUnrepairedWindow : BaseWindow
{		
	public UICheckbox guideTabButton;	

	public GameObject guideTab;
	public GameObject searchTab;
	
	public GameObject guildRepairButton;	
	public GameObject guildSearchListComponent;
	public UIGrid guildSearchListGrid;
	public UILabel searchInputNameLabel;
	public GameObject guildSearchButton;
	
	/// <summary>
	/// Taken from the cached guild hall on the first Init and kept for later calls.
	/// </summary>
	Player.Bg.BgGuildHall _guildHall;
	
	List<GuildListComponent.GuildListInfo> _guildSearchList = new List<GuildListComponent.GuildListInfo>();
	
	/// <summary>
	/// The placeholder text set when the search tab opens. A search whose text still equals it is
	/// rejected.
	/// </summary>
	private string _defaultInputText = string.Empty;
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		if (_guildHall == null)
		{
			_guildHall = Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall;
		}
		
		// The guide tab is shown only when its checkbox is already checked.
		if (guideTabButton.isChecked == true)
		{
			OnClickGuideTabButton();
		}
	}	
	
	public override void Close()
	{
		base.Close();
	}
	
	private void OnClickRepairButton()
	{		
		// The hall's current table is stepped forward twice at most. A level of -1 moves to the
		// next table, and if that has level 0 it moves again, so -1 → 0 → 1.
		var nextProduct = _guildHall.bgProductTable;
		
		if (nextProduct.level == -1)
		{
			nextProduct = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(nextProduct);
		}
		if (nextProduct.level == 0)
		{
			nextProduct = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(nextProduct);
		}
		
		// The builder check uses the hall's current table, not the stepped one.
		if (Main.instance.myPlayerDataManager.playerData.bgData.IsBuilderFree(_guildHall.bgProductTable) == true)
		{
			// Nectar takes priority, and gold is checked only when the nectar price is 0.
			if (nextProduct.priceNectar > 0)
			{
				if (nextProduct.priceNectar <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
				{
					NetworkManager.instance.RequestBuildingActionLog(_guildHall, ActionLogType.BUILDING_REPAIR, null, null, null);
					OnClickCloseButton();
				}
				else
				{
					// A price above storage capacity can never be paid, so only a message is shown
					// and no purchase popup appears.
					if (nextProduct.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
					{
						NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar), 5f);
						return;
					
					}
					
					// Asks for the shortfall and retries this method afterwards. A price of 500
					// with 300 held asks for 200.
					PopupHelper.instance.NeedResourcePopup(nextProduct.priceNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickRepairButton);
				}
			}
			else if (nextProduct.priceGold > 0)
			{
				if (nextProduct.priceGold <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold)
				{
					NetworkManager.instance.RequestBuildingActionLog(_guildHall, ActionLogType.BUILDING_REPAIR, null, null, null);
					OnClickCloseButton();
				}
				else
				{
					if (nextProduct.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
					{
						NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold), 5f);
						return;
					
					}
					
					PopupHelper.instance.NeedResourcePopup(nextProduct.priceGold - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, NguiController.CostType.GOLD, OnClickRepairButton);
				}
			}
		}
		else
		{
			// Without a free builder, the builder popup also retries repair when it finishes.
			PopupHelper.instance.NeedBuilderPopup(OnClickRepairButton);
		}
	}
	
	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow(null);
	}
	
	public void OnClickGuideTabButton()
	{
		guideTabButton.isChecked = true;
		
		guideTab.SetActive(true);
		searchTab.SetActive(false);
	}
	
	public void OnClickSearchTabButton()
	{
		guideTabButton.isChecked = false;
		
		guideTab.SetActive(false);
		searchTab.SetActive(true);
		
		searchInputNameLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildUnrepairedWindow_FindGuildName);
		// The localized placeholder is remembered so an unchanged input is not sent as a search.
		_defaultInputText = searchInputNameLabel.text;
		
		RenriVo.Base.RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject, false);
	}
	
	private void OnClickSearchButton()
	{
		// Rejects blank text, the untouched placeholder and names shorter than 2 characters. The
		// length test uses the untrimmed text.
		if (string.IsNullOrEmpty(searchInputNameLabel.text.Trim()) ||
		    string.Equals(searchInputNameLabel.text, _defaultInputText)||
		    searchInputNameLabel.text.Length < 2)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_GuildNameLengthError), 5.0f);
			return;
		}
		
		NetworkManager.instance.RequestFindGuild(searchInputNameLabel.text, DidOnClickSearchButton);
	}
	
	private void DidOnClickSearchButton(ServerErrorType errorType, object data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
			return;
		}			
		
		// 기존 리스트 삭제		
		RenriVo.Base.RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject, false);
		
		// Old rows were already destroyed above, so an empty reply leaves the list empty with a
		// notice.
		_guildSearchList.Clear();		
		List<object> dataLIst = data as List<object>;
		
		foreach(object obj in dataLIst)
		{
			Dictionary<string, object> value = obj as Dictionary<string, object>;
			
			var tmpGuildInfo = new GuildListComponent.GuildListInfo();
			tmpGuildInfo.DeserializeGuildListInfo(value);
			
			_guildSearchList.Add(tmpGuildInfo);		
		}
		
		if (_guildSearchList.Count <= 0)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_SearchErrorNoname), 5.0f);
			return;
		}
		
		for (int i = 0; i < _guildSearchList.Count; i++)
		{
			GameObject newGuildComponent = (GameObject) Instantiate(guildSearchListComponent);
			
			GuildListComponent component = newGuildComponent.GetComponent<GuildListComponent>();
			component.Init(_guildSearchList[i]);
			
			component.transform.parent = guildSearchListGrid.transform;
			component.transform.localPosition = Vector3.zero;
			component.transform.localScale = Vector3.one;
		}
		
		// The grid is asked to reposition the new rows; the coroutine below then resets the
		// scroll.
		guildSearchListGrid.repositionNow = true;
		StartCoroutine(RefreshList(guildSearchListGrid.transform.parent));
	}
	
	/// <summary>
	/// Waits one frame so the grid's reposition has happened, then drags the parent panel back to
	/// its start.
	/// </summary>
	public IEnumerator RefreshList(Transform targetTrans)
	{
		yield return null;
		
		targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
	}
}
