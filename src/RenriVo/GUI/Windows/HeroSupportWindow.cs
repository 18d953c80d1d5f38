/*
 * Shows the player's heroes as a scrollable list of place-list buttons under a circular grid. Init
 * rebuilds the list every time the window opens. It clears the grid's old rows, copies the
 * player's hero list, sorts it by grade and then level (highest first), and instantiates one row
 * per hero. RefreshList is a coroutine that waits a frame before resetting a panel's drag
 * position, and the close button pops this window.
 */
using UnityEngine;

using System.Collections;
using RenriVo.Base;
using System.Collections.Generic;
using RenriVo.GUI.Components;
using Player.Hero;

namespace RenriVo.GUI.Windows {
public class HeroSupportWindow : RenriVo.GUI.BaseSystem.BaseWindow {
	public UnityEngine.GameObject heroListComponentPrefab;
	
	public UIDraggablePanel heroDarggablePanel;

	public UICircularGrid heroListGrid;

	private System.Collections.Generic.List<Player.Hero.HeroObject> _heroObjects = new System.Collections.Generic.List<Player.Hero.HeroObject>();

	private System.Collections.Generic.List<RenriVo.GUI.Components.ListComponentUtility.PlaceListButtonMsgHandler> _buttonMsgHandlerList = new System.Collections.Generic.List<RenriVo.GUI.Components.ListComponentUtility.PlaceListButtonMsgHandler>();
	

	public HeroSupportWindow()
	{
	}
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		SetHeroList();
	}
	
	public override void Close()
	{
		base.Close();
	}

	protected override void Update()
	{
	}
	
	private void SetHeroList() {
		_heroObjects.Clear();		
		_buttonMsgHandlerList.Clear();

		// GetComponentsInChildren also returns the grid's own Transform as its first entry, and
		// the counter skips it so only the rows are destroyed. The true argument includes inactive
		// rows as well.
		Transform[] dummy = heroListGrid.GetComponentsInChildren<Transform>(true);
		int i = 0;
		foreach(Transform trans in dummy)
		{
			i++;
			if(i == 1)
			{
				continue;
			}
			// The row is detached first because Destroy only takes effect at the end of the frame.
			// Otherwise the old rows would still be grid children when the new rows are added and
			// laid out.
			trans.parent = null;
			GameObject.Destroy(trans.gameObject);
		}
		_heroObjects = new System.Collections.Generic.List<Player.Hero.HeroObject>(Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroObjects);

		// The parameters are swapped (cmp1 is compared against cmp2), so the order is descending:
		// grade 5 comes before grade 3, and among equal grades level 40 comes before level 10.
		_heroObjects.Sort(delegate(HeroObject cmp2, HeroObject cmp1) {
			HeroProductTable ht1 = cmp1.heroProductTable;
			HeroProductTable ht2 = cmp2.heroProductTable;
			if(ht1.grade == ht2.grade) {
				return ht1.level.CompareTo(ht2.level);
			}
			return ht1.grade.CompareTo(ht2.grade);
		});

		foreach(Player.Hero.HeroObject heroObject in _heroObjects) {
			GameObject instance = GameObject.Instantiate(heroListComponentPrefab) as GameObject;
			RenriVo.GUI.Components.ListComponentUtility.PlaceListButtonMsgHandler buttonMsgHandler = instance.AddComponent<RenriVo.GUI.Components.ListComponentUtility.PlaceListButtonMsgHandler>();
			buttonMsgHandler.transform.parent = heroListGrid.transform;
			buttonMsgHandler.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
			buttonMsgHandler.transform.localPosition = Vector3.zero;

			buttonMsgHandler.Init(heroObject, heroListGrid, null, null);

			// The cell width is recomputed for every row as the checkbox collider width times 1.2,
			// matching the 1.2 scale above. The value from the last row is the one that remains.
			heroListGrid.cellWidth = buttonMsgHandler.heroListComponent.checkboxGo.GetComponent<BoxCollider>().size.x * 1.2f;

			_buttonMsgHandlerList.Add(buttonMsgHandler);
		}
		
		// This is set once, after every row exists and the final cellWidth is in place.
		heroListGrid.excuteNow = true;
	}
	
	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void OnClickCloseButton() {
		RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow();
	}

	/// <summary>
	/// Waits one frame, then sets the target's UIDraggablePanel drag amount to (0, 0), with the
	/// third argument false.
	/// </summary>
	public IEnumerator RefreshList(Transform targetTrans) {
		yield return null;
		targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
	}
}
}
