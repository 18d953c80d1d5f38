/*
 * Lists daily ranking rewards from the guild table in a circular grid. Awake finds the grid by its
 * child path. Init clears the grid's children, instantiates one list item per table entry using
 * rank keys "1" to count, and then registers onItemChangeHandler so the grid can refill recycled
 * rows by index. Each row's component is initialised from the looked-up DailyRankingReward.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.GUI.Components.Guild;
using RenriVo.GUI.BaseSystem;

namespace RenriVo
{
	namespace GUI
	{
		namespace Popup
		{
			public class DailyPlunderRewardPopup : BasePopup
			{
				public GameObject objListItemPrefab;
				private UICircularGrid csCircularContens;
				
				private void Awake()
				{
					// Depends on the prefab keeping this exact child path to the grid.
					GameObject objContent = transform.FindChild("Rewards/Reward Parent Panel/PlunderRewardList Grid").gameObject;
					csCircularContens = objContent.GetComponent<UICircularGrid>();
				}
				
				private void OnDestroy()
				{
					this.objListItemPrefab = null;
					this.csCircularContens = null;
				}
				
				public override void Init(object uiData)
				{
					GameObject itemIns = null;
					
					Player.Guild.DailyRankingReward info = null;
					
					DailyPlunderRewardListItemContents component = null;
					
					RenriVoUtility.DeleteChildObject(csCircularContens.gameObject);
					
					for(int i = 0; i < Player.Guild.GuildTable.instance.dailyRankingReward.Count; i++)
					{
						// Keys are one-based strings, so i of 0 reads "1". A missing key leaves
						// info null, and that null is passed to the row's Init.
						Player.Guild.GuildTable.instance.dailyRankingReward.TryGetValue((i + 1).ToString(), out info);
						
						itemIns = Instantiate(objListItemPrefab)as GameObject;

						component = itemIns.GetComponent<DailyPlunderRewardListItemContents>();
						component.Init(info);
											
						// Setting parent keeps the world position, so local position and scale are
						// reset afterwards to put every row at a known origin before arranging.
						itemIns.transform.parent = csCircularContens.transform;
						itemIns.transform.localPosition = Vector3.zero;
						itemIns.transform.localScale = Vector3.one;
					}
					
					// The handler is set before ArrangeChildObjects so the grid has it when laying
					// out rows.
					csCircularContens.onItemChangeHandler = onItemChangeHandler;
					csCircularContens.ArrangeChildObjects();
				}
				
				public override void Close()
				{
					base.Close();
				}
				
				public override void BackButton()
				{
					OnClickCloseButton();
				}

				[SkipRename]
				private void OnClickCloseButton()
				{
                    PopupManager.instance.Dequeue ();
				}
				
				private bool onItemChangeHandler(GameObject obj, int index)
				{
					DailyPlunderRewardListItemContents component = obj.GetComponent<DailyPlunderRewardListItemContents>();
					
					Player.Guild.DailyRankingReward info = null;
					
					// Reuses rows for keys 1 up to count; for a table of 10, indexes 0 to
					// 9 fill ranks 1 to 10.
					if(index < Player.Guild.GuildTable.instance.dailyRankingReward.Count)
					{
						Player.Guild.GuildTable.instance.dailyRankingReward.TryGetValue((index + 1).ToString(), out info);
						
						component.Init(info);
						
						return true;
					}
					// Indexes at or past the count return false without touching the row.
					return false;
				}
			}
		}
	}
}
