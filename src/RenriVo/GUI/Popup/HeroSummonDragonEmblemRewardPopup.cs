/*
 * Lists dragon emblem reward items by cloning a template entry once for each ProductItemInfo. It
 * then asks the player data to refresh the inbox from the server, with the build HUD's inbox count
 * check as the callback. The clones are tracked in listComponents and destroyed on Close, while
 * the template stays hidden for the next Init.
 */
using RenriVo.GUI.BaseSystem;
using System.Collections.Generic;
using Player.Inbox;
using RenriVo.Controller;
using UnityEngine;

namespace RenriVo.GUI.Popup
{
	public class HeroSummonDragonEmblemRewardPopup : BasePopup 
	{
		public struct InitArguments
		{		
			public ProductItemInfo[] productItemInfoArray;
		}
		
		public UIGrid grid;
		public GameObject listComponentSource;
		
		InitArguments initArgs;
		List<GameObject> listComponents = new List<GameObject>();
		
		public override void Init(object arg)
		{
			base.Init(arg);
			if(!(arg is InitArguments))
				return;
			
			initArgs = (InitArguments)arg;
			
			InitRewardItemList();
			
			// refresh inbox
			Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData( NguiController.instance.buildHud.GetComponent<RenriVo.GUI.Hud.BuildHud>().CheckInboxCount, true );
		}
		
		public override void Close ()
		{
			base.Close ();
			for(int i = 0; i < listComponents.Count; i ++)
			{
				UnityEngine.Object.Destroy(listComponents[i]);
			}
			
			listComponents.Clear();
		}
		
		public override void BackButton()
		{
			OnClickFirstButton();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickFirstButton()
		{
			PopupManager.instance.Dequeue();
		}
		
		void InitRewardItemList()
		{
			for(int i = 0; i < initArgs.productItemInfoArray.Length; i ++)
			{
				ProductItemInfo productItemInfo = initArgs.productItemInfoArray[i];
				GameObject listComponent = UnityEngine.Object.Instantiate(listComponentSource) as UnityEngine.GameObject;
				
				listComponent.SetActive(true);
				// Clones go under the template's own parent with worldPositionStays false, so they
				// keep the template's local transform values until the grid repositions them.
				listComponent.transform.SetParent(listComponentSource.transform.parent, false);
				
				RenriVo.GUI.Components.HeroSummonDragonRewardListComponent component = listComponent.GetComponent<RenriVo.GUI.Components.HeroSummonDragonRewardListComponent>();
				component.Init(productItemInfo.inboxItemType, productItemInfo);
				
				listComponents.Add(listComponent);
			}
			
			// The template is hidden only after cloning, so it does not show alongside the clones.
			listComponentSource.SetActive(false);
			grid.Reposition();
		}
	}
}
