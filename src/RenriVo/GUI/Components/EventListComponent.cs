/*
 * Shows an inbox event's image and opens the event's link in a web view when the image is clicked.
 * Init stores the item, then takes the texture from the image cache in the player's inbox data,
 * keyed by URL, or starts a coroutine that downloads it with WWW, caches it and displays it. The
 * click handler does nothing while isAnyButtonClicked is true. CloseWebView, whose name is passed
 * to the web view together with this GameObject's name, clears that flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using RenriVo.AssistantSystem;
using RenriVo.Controller;
using RenriVo.GUI.Windows;

using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Components
{
	public class EventListComponent : MonoBehaviour
	{
        #region PublicDeclaration
        public UITexture eventImage;
		#endregion

        #region PrivateDeclaration
        RenriVo.GUI.Windows.InboxWindow.EventItem _item;
		#endregion

		#region PublicMethod
		public void Init( Windows.InboxWindow.EventItem item )
		{
			_item = item;
			// A null or empty URL leaves the texture as it was.
			if( _item.imageUrl != null && _item.imageUrl.Length > 0)
            {
                if( Controller.Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable.ContainsKey(_item.imageUrl) == true)
                {
                    eventImage.mainTexture = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[_item.imageUrl];
                }
                else
                {
                    StartLoadURL(_item.imageUrl);
                }
			}
		}
		#endregion

		#region UnityMonoMethod
		private void Update()
		{
		}
		#endregion

		#region PrivateMethod
		void StartLoadURL ( string url )
		{
			StartCoroutine(LoadUrlAsync (url));
		}
		
		System.Collections.IEnumerator LoadUrlAsync( string url )
		{			
			using (WWW www = new WWW(url))
			{
				yield return www;

				// On a download error nothing is cached and the image is left unchanged, so a
				// later Init with the same URL tries the download again.
				if (string.IsNullOrEmpty(www.error))
                {
                    Controller.Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[url] = www.texture;
                    eventImage.mainTexture = www.texture;
				}
			}
		}
		#endregion
		
		#region Callback
		[Beebyte.Obfuscator.SkipRename]
		void OnClickEventImage()
		{
			if(isAnyButtonClicked == true) {
				return;
			}

			// Clicks on events without a link do nothing.
			if(_item.link != null && _item.link.Length > 0)
			{
                UnityPluginManager.instance.ShowWebview(_item.link, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.WebView_EventTitle), name, "CloseWebView");
			}
		}

        [Beebyte.Obfuscator.SkipRename]
        public void CloseWebView(string msg) {
			isAnyButtonClicked = false;
		}

		protected bool isAnyButtonClicked;
		#endregion
	}
}
