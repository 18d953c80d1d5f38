/*
 * Fills one reward tile by picking the first reward kind that has a value, in a fixed priority,
 * then setting its icon, label and background. There is one overload for defense rewards and one
 * for attack rewards. Both start from the resource ticket background, and the attack version also
 * handles hero vouchers, equipment and equipment vouchers, swapping the background by grade.
 */
using UnityEngine;
using System.Linq;

public class RewardComponent : MonoBehaviour
{
	public UITexture rewardTexture;
	public UITexture rewardBackground;
	public UILabel rewardName;
	
	/// <summary>
	/// Priority is gold, then nectar, then exp stones, and only the first match is shown: gold 100
	/// with nectar 50 shows only the gold. With none of them set, the icon and name keep their
	/// earlier values.
	/// </summary>
	public void Init(DefenseMissionController.DefenseReward reward)
	{
		rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>( "Icon/Result/TicketBaseBig_Resource" );
		if (reward.gold > 0)
		{
			Texture2D goldIconTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
			rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
			rewardName.text = reward.gold.ToString();
		}
		else if (reward.nectar > 0)
		{
			Texture2D nectarIconTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
			rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
			rewardName.text = reward.nectar.ToString();
		}
		else if(reward.heroExpStones.Count > 0)
		{
			// Only the first exp-stone entry is used, and its key is both the icon suffix and the
			// grade: key "3" gives heroexpstone_lv3 and ExpStone_Grade3. A key outside 1 to 6
			// still sets the icon but leaves the name unchanged.
			string expIconPath = "GUIImages/HeroExpStone/heroexpstone_lv"+reward.heroExpStones.ElementAt(0).Key;
			rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(expIconPath);
			switch(System.Convert.ToInt32( reward.heroExpStones.ElementAt(0).Key))
			{
			case 1:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade1);break;
			case 2:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade2);break;
			case 3:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade3);break;
			case 4:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade4);break;
			case 5:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade5);break;
			case 6:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade6);break;
			};
		}
	}
	
	/// <summary>
	/// Priority is gold, nectar, exp stone, hero voucher, then equipment or an equipment voucher;
	/// only the first kind present is shown.
	/// </summary>
	public void Init(AttackController.AttackReward reward)
	{
		rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>( "Icon/Result/TicketBaseBig_Resource" );
		if (reward.gold > 0)
		{
			Texture2D goldIconTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
			rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
			rewardName.text = reward.gold.ToString();
		}
		else if (reward.nectar > 0)
		{
			Texture2D nectarIconTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
			rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
			rewardName.text = reward.nectar.ToString();
		}
		else if(reward.expstone > 0)
		{
			// The exp stone value serves both as the icon suffix and as the grade label, for
			// example 2 gives heroexpstone_lv2 and ExpStone_Grade2.
			string expIconPath = "GUIImages/HeroExpStone/heroexpstone_lv"+reward.expstone;	
			rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(expIconPath);
			switch(reward.expstone)
			{
			case 1:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade1);break;
			case 2:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade2);break;
			case 3:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade3);break;
			case 4:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade4);break;
			case 5:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade5);break;
			case 6:rewardName.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade6);break;
			};
		}
		else if(reward.heroVoucher != null)
		{
			rewardTexture.mainTexture = reward.heroVoucher.thumbnail;
			rewardName.text = reward.heroVoucher.specialOfferName;
		}
		else if(reward.equipment != null || reward.voucher != null)
		{
			// The grade comes from the equipment if there is one, otherwise from the voucher's
			// equipmentGrade.
			int grade = 0;
			
			if(reward.equipment != null)
			{
				rewardTexture.mainTexture = reward.equipment.thumbnail;
				rewardName.text = reward.equipment.name;
				
				grade = reward.equipment.grade;
			}
			else if(reward.voucher != null)
			{			
				rewardTexture.mainTexture = reward.voucher.thumbnail;
				rewardName.text = reward.voucher.name;
				grade = reward.voucher.equipmentGrade;
			}	

			// Grades 1, 2 and 3 swap in the Bad, Good or Best ticket background, and any other
			// grade keeps the resource background set at the start.
			if(grade == 1)
				rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Bad");
			else if(grade == 2)
				rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Good");
			else if(grade == 3)
				rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Best");
		}
	}
}
