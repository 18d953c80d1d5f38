/*
 * Lists the selectable guild logos. The Init argument must be the click callback, and without one
 * no items are built. Every logo table except the "none" key becomes a grid item that receives
 * both the click callback and the window's close handler. After the grid is asked to reposition, a
 * coroutine waits one frame and then resets the scroll position.
 */
using UnityEngine;
using System.Collections;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.Guild;
using Player.Social;

namespace RenriVo.GUI.Windows
{
	public class SelectGuildImageWindow : RenriVo.GUI.BaseSystem.BaseWindow
	{
		public GameObject draggablePanelGo;
		public GameObject guildImageGridComponent;
		public UIGrid guildImageGrid;

		public delegate void CloseButtonDeletgate();
		public event CloseButtonDeletgate CloseButtonHandler;

		public delegate void ImageButtonClickedDelegate(object arg);
		public event ImageButtonClickedDelegate buttonClickedHandler;

		public override void Init (object windowInitArg)
		{
			base.Init(windowInitArg);

			// Assigning with = replaces any earlier subscribers to both events.
			CloseButtonHandler = OnClickCloseButton;
			buttonClickedHandler = (ImageButtonClickedDelegate)windowInitArg;

			if (buttonClickedHandler == null)
				return;

			SetGuildImages();
		}
		
		public override void Close()
		{
			base.Close();
		}
		
		private void SetGuildImages()
		{
			RenriVoUtility.DeleteChildObject(guildImageGrid.gameObject, false);

			foreach (var table in SocialTable.instance.guildLogoTables)
			{
				// The "none" logo entry is never offered as a choice.
				if (table.Key.Equals("none"))
					continue;

				GameObject go = (GameObject)Instantiate(guildImageGridComponent);
				GuildImageGridComponent comp = go.GetComponent<GuildImageGridComponent>();
				comp.Init(table.Value, buttonClickedHandler, CloseButtonHandler);
				comp.transform.parent = guildImageGrid.transform;
				comp.transform.localPosition = Vector3.zero;
				comp.transform.localScale = Vector3.one;
			}
			
			guildImageGrid.repositionNow = true;
			StartCoroutine(RefreshList(guildImageGrid.transform.parent));
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}

		public IEnumerator RefreshList (Transform targetTrans)
		{
			// Waiting one frame lets the grid apply the requested reposition before the drag
			// amount and panel position are reset.
			yield return null;

			targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
			draggablePanelGo.transform.localPosition = new Vector3(0f, 0f, 0f);
		}
	}
}
