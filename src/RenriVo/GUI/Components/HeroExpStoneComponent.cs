/*
 * Shows one experience-stone grade as its localized name with the player's held count, plus its
 * thumbnail. Init stores the grade table, shows the make button only for grades above 1, then
 * calls Refresh. Refresh reads that grade's count from the main player data each time it runs, so
 * it can be called again after the count changes. Clicking the make button queues a stone-making
 * popup for grades above 1 and does nothing for grade 1.
 */
#pragma warning disable 0618

using UnityEngine;

using Beebyte.Obfuscator;

using RenriVo.Manager;
using LocalizationSystem;
using Player.Hero;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.Components 
{
	public class HeroExpStoneComponent : MonoBehaviour 
	{
		public HeroExpStoneTable	heroExpStoneTable;
	
		public	GameObject	makeExpStoneGo;
		public	UILabel		expStoneNameLabel;
		public	UITexture	expStoneTexture;
		
		public void Init(HeroExpStoneTable heroExpStoneTable)
		{
			this.heroExpStoneTable = heroExpStoneTable;
			
			if (heroExpStoneTable.grade > 1)
			{
				makeExpStoneGo.SetActive(true);
			}
			else
			{
				makeExpStoneGo.SetActive(false);
			}
			
			Refresh();
		}
        
		[SkipRename]
		private void OnClickMakeExpStoneButton()
		{
			if (heroExpStoneTable.grade > 1)
			{
                // This component is handed to the queued popup along with the popup type.
                PopupManager.instance.Enqueue<HeroExpStoneMakePopup>(this, BasePopup.PopupType.NORMAL);
			}
			else
			{
				
			}
		}
		public void Refresh()
		{
			int expStonesCount = Controller.Main.instance.myPlayerDataManager.playerData.expStonesData.GetExpStonesCount(heroExpStoneTable.grade);
			
			string levelName = null;
			
			// Grades 1 to 6 each map to their own localized format string, which receives the
			// count as its first argument. For example, grade 3 with 12 stones formats the grade-3
			// string with 12.
			switch(heroExpStoneTable.grade)
			{
				case 1:
					levelName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade1);
					break;
				case 2:
					levelName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade2);
					break;
				case 3:
					levelName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade3);
					break;
				case 4:
					levelName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade4);
					break;
				case 5:
					levelName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade5);
					break;
				case 6:
					levelName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade6);
					break;
			}
			
			expStoneNameLabel.text = System.String.Format(levelName, expStonesCount);

			expStoneTexture.mainTexture = heroExpStoneTable.thumbnail;
		}
	}
}
