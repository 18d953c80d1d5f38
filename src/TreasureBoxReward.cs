/*
 * Shows one treasure reward as an icon and a count. GOLD and NECTAR ids use fixed icons; any other
 * id is looked up as a hero experience stone whose grade picks the icon path.
 */
using UnityEngine;
using System;

public class TreasureBoxReward : MonoBehaviour
{
	public UITexture rewardImage;
	public UILabel rewardCount;

	public void Init(string id, int count, int indexNum = 0)
	{
		switch (id)
		{
			case "GOLD":
				rewardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
				rewardCount.text = count.ToString();
				break;
			case "NECTAR":
				rewardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
				rewardCount.text = count.ToString();
				break;
			default:
				// An id with no stone table leaves the image and count as they were.
				Player.Hero.HeroExpStoneTable table = Player.Hero.HeroTable.instance.GetHeroExpStoneTable(id);
				if (table != null)
				{
					// Grade 3 gives GUIImages/HeroExpStone/heroexpstone_lv3.
					string iconBasePath = "GUIImages/HeroExpStone/heroexpstone_lv" + table.grade;
					rewardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(iconBasePath);
					string gradeStr = null;
					// Grades 1 to 6 map to a localized grade name; any other grade leaves it null.
					switch (Convert.ToInt32(table.grade))
					{
						case 1:
							gradeStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade1);
							break;
						case 2:
							gradeStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade2);
							break;
						case 3:
							gradeStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade3);
							break;
						case 4:
							gradeStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade4);
							break;
						case 5:
							gradeStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade5);
							break;
						case 6:
							gradeStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade6);
							break;
					}
					rewardCount.text = count.ToString();
				}
				break;
		}
	}
}
