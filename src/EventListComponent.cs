/*
 * Shows one inbox event entry. Init shows the event image, taking it from the player's inbox image
 * cache when the URL is already there and otherwise downloading it in a coroutine that also adds
 * it to that cache. A click on the image opens the item's link in a webview on the global market
 * types.
 */
using UnityEngine;
using System.Collections;
using Player;

public class EventListComponent : MonoBehaviour {

	public UITexture eventImage;

	InboxWindow.EventItem _item;

	/// <summary>
	/// OnClickEventImage returns at once while this is true. The webview call passes this object's
	/// name and "CloseWebView", the handler that sets it back to false.
	/// </summary>
	protected bool isAnyButtonClicked = false;

	public void Init(InboxWindow.EventItem item){

		_item = item;
		
		// A null or empty image URL leaves the image as it was.
		if(_item.imageUrl != null && _item.imageUrl.Length > 0)
		{
			if(Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable.ContainsKey(_item.imageUrl))
			{
				eventImage.mainTexture = Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[_item.imageUrl];
			}else{
				StartLoadURL(_item.imageUrl);
			}
		}
	}
	
	void Update() {
	}
	
	void StartLoadURL(string url)
	{
		StartCoroutine(LoadUrlAsync(url));
	}
	
	IEnumerator LoadUrlAsync(string url)
	{
		WWW www = new WWW(url);
		// Yielding the WWW suspends the coroutine until the download ends. The texture is then
		// stored under its URL, so a later Init with the same URL skips the download.
		yield return www;
		Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[url] = www.texture;
		eventImage.mainTexture = www.texture;
	}

	void OnClickEventImage()
	{
		if(isAnyButtonClicked)
			return;

		
		if(_item.link != null && _item.link.Length > 0)
		{
			switch(JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.EDITOR:
				{
				}break;
				
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				{
					UnityPluginManager.instance.ShowWebview(_item.link, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.WebView_EventTitle), name, "CloseWebView");

				}break;
				
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				{
				}break;
				
			default:
				break;
				
			}
		}
	}

	public void CloseWebView(string msg)
	{
		isAnyButtonClicked = false;
	}
}
