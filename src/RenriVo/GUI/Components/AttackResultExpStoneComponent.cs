/*
 * Fills one exp-stone row of the attack result. The thumbnail comes from the hero table entry
 * keyed by the grade written as a decimal string. The label formats the localized grade name with
 * the stone count.
 */
using UnityEngine;

using LocalizationSystem;
using Player.Hero;

namespace RenriVo.GUI.Components
{
	public class AttackResultExpStoneComponent : MonoBehaviour
	{
		public UITexture	expStoneTexture;
		public UILabel		expStoneLabel;
		
		public void Init(int expStoneGrade, int expStoneCount)
		{
			HeroExpStoneTable expStoneTable = HeroTable.instance.GetHeroExpStoneTable(expStoneGrade.ToString());
			
			// For a grade with no table entry, the texture is left as it was.
			if (expStoneTable != null)
			{
				expStoneTexture.mainTexture = expStoneTable.thumbnail;
			}
			
			string expStoneGradeText = string.Empty;
			
			// Grades outside 1–6 leave the grade name empty, so the label still shows the count.
			switch (expStoneGrade)
			{
			case 1: expStoneGradeText = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade1);	break;
			case 2: expStoneGradeText = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade2);	break;
			case 3: expStoneGradeText = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade3);	break;
			case 4: expStoneGradeText = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade4);	break;
			case 5: expStoneGradeText = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade5);	break;
			case 6: expStoneGradeText = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade6);	break;
			}
			
			expStoneLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.OfferHero_Equip), expStoneGradeText, expStoneCount);
		}
	}
}
