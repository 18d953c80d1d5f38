/*
 * Lists heroes whose term has expired, latest term end first. Init clears rows left from the
 * previous showing, sorts the given list, instantiates one prefab row per non-null hero under the
 * grid, then asks the grid to reposition and scrolls its parent panel back to the start. Confirm
 * and close both dequeue the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using Player.Hero;
using RenriVo.Base;
using RenriVo.GUI.Components;

namespace RenriVo.GUI.Popup
{
	public class ExpiredTermHeroPopup : BasePopup
	{
		public struct InitArgument
		{
			public List<HeroObject> heroList;
			public TermHeroType termHeroType;
		}
		
		public UnityEngine.GameObject expiredTermHeroComponentPrefab;
		public UIGrid heroListGrid;
		
		private InitArgument _initArg = new InitArgument();
		
		/// <summary>
		/// One day in milliseconds: 1000 × 60 × 60 × 24 = 86,400,000.
		/// </summary>
		public const long DAY = 1000L * 60L * 60L * 24L;
		
		public override void Init (object initArg)
		{
			if (initArg is InitArgument)
			{
				this._initArg = (InitArgument)initArg;
			}
			
			if (heroListGrid.transform.childCount > 0)
			{
				RenriVoUtility.DeleteChildObject(heroListGrid.gameObject, true);
			}
			
			List<HeroObject> tempList = this._initArg.heroList;
			
			if (tempList.Count > 0)
			{
				// Sorts descending by term end, because the comparer takes its arguments in
				// swapped order; the caller's list is reordered in place.
				tempList.Sort (delegate (HeroObject cmp2, HeroObject cmp1) {return cmp1.term_end_ts.CompareTo(cmp2.term_end_ts);});
			}
			
			for (int i = 0; i < tempList.Count; ++i)
			{
				if (tempList[i] != null)
				{
					GameObject obj = GameObject.Instantiate(expiredTermHeroComponentPrefab) as GameObject;
					ExpiredTermHeroPopupComponent comp = obj.GetComponent<ExpiredTermHeroPopupComponent>();
					comp.transform.parent = this.heroListGrid.transform;
					comp.transform.localPosition = Vector3.zero;
					comp.transform.localScale = Vector3.one;
					comp.Init(tempList[i]);
				}
			}
			
			this.heroListGrid.repositionNow = true;
			
			// Resets scrolling to the start; the grid's parent must carry a UIDraggablePanel.
			this.heroListGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
		}
		
		public override void Close()
		{
			base.Close ();
		}
		
		public override void BackButton ()
		{
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickConfirmButton()
		{
			this.OnClickCloseButton();
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
