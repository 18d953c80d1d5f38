/*
 * Lists every guild logo from the social table as a selectable grid item. The caller passes the
 * selection callback as the window init argument. Each item receives that callback and a close
 * handler that pops this window. After the grid is filled, a coroutine waits one frame and resets
 * the draggable panel's scroll position.
 */
using UnityEngine;
using System.Collections;
using RenriVo;
using RenriVo.Base;
using System.Collections.Generic;
using Player.Social;

public class SelectGuildImageWindow : BaseWindow {

	public GameObject	draggablePanelGo;
	public GameObject	guildImageGridComponent;
	public UIGrid		guildImageGrid;

	public delegate void ImageButtonClickedDelegate(object arg);
	public event ImageButtonClickedDelegate buttonClickedHandler;

	public delegate void CloseButtonDeletgate();
	public event CloseButtonDeletgate CloseButtonHandler;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// Plain assignment replaces any handler left from an earlier Init.
		CloseButtonHandler = OnClickCloseButton;

		// The init argument must be an ImageButtonClickedDelegate or null: null stops before the
		// grid is built, and any other type makes the cast throw.
		buttonClickedHandler = (ImageButtonClickedDelegate)windowInitArg;
		if (buttonClickedHandler == null) return;
		
		SetGuildImages();
    }

	public override void Close()
	{
		base.Close();
	}

	/// <summary>
	/// 길드 이미지를 보여준다.
	/// </summary>
	private void SetGuildImages()
	{
		RenriVoUtility.DeleteChildObject(guildImageGrid.gameObject, false);

		foreach (var guildLogoTableKV in SocialTable.instance.guildLogoTables)
		{
			// The none entry is not offered as a choice.
			if (guildLogoTableKV.Key.Equals("none")) continue;

			GameObject componentGo = Instantiate(guildImageGridComponent) as GameObject;
			GuildImageGridComponent guildImageComponent = componentGo.GetComponent<GuildImageGridComponent>();
			guildImageComponent.Init(guildLogoTableKV.Value, buttonClickedHandler, CloseButtonHandler);
			guildImageComponent.transform.parent = guildImageGrid.transform;
			guildImageComponent.transform.localPosition = Vector3.zero;
			guildImageComponent.transform.localScale = Vector3.one;
		}

		guildImageGrid.repositionNow = true;

		// 위에 오브젝트를 활성화 한 번 해줘야 아래 refresh가 동작한다.
		StartCoroutine(RefreshList(guildImageGrid.transform.parent));
	}

	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}

	/// <summary>
	/// 드레그 이미지 UI가 생각처럼 수정되지 않아 강제로 Invoke하고 수정하는 코루틴
	/// </summary>
	/// <param name="targetTrans"></param>
	/// <returns></returns>
	public IEnumerator RefreshList(Transform targetTrans)
	{
		yield return null;

		// Runs a frame after the grid is filled, scrolling the panel back to its start and zeroing
		// the panel object's position.
		targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
		draggablePanelGo.transform.localPosition = new Vector3(0, 0, 0);
	}
}
