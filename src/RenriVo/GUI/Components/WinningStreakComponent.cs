/*
 * Draws one step of a winning-streak reward track. It shows the step number, a marker for whether
 * the player's streak is below, at or past this step, connector lines, and the reward's icon,
 * label and count. Init uses the player's streak count only when the step's league matches the
 * current league, and treats the count as zero otherwise. SetRewardItemInfo reads the stored
 * reward table, so Init or InitReward must set it first. InitReward refreshes only the reward
 * display and leaves the marker and lines unchanged.
 */
using UnityEngine;
using Player.Boosting.Tables;
using Player.Hero;
using Player.Inbox;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using Player.Social;
using Player.Basic;
using RenriVo.GUI;
using RenriVo.Base;

namespace RenriVo.GUI.Components
{
	public class WinningStreakComponent : MonoBehaviour
	{
		public UITexture     rewardTexture;
		public UISprite      rewardGradeSprite;
		public UILabel       rewardLabel;
		public UILabel       rewardCountLabel;
		public UISprite      pointSprite;
		public GameObject    currentPositionGo;
		public UINumber      currentWinCount;
		public GameObject    numberGo;
		public GameObject    leftLine;
		public GameObject    rightLine;

	    /// <summary>
	    /// The streak step this entry stands for, taken from the reward table.
	    /// </summary>
	    private int _index;
		private WinningStreakRewardTable _winningStreakRewardTable;
		private int winCount;
		
		public void Init(WinningStreakRewardTable winningStreakRewardTable, LeagueTable _winningStreakLeagueTable = null, LeagueTable _currentLeagueTable = null)
		{
			_index = winningStreakRewardTable.winningStreak;
			_winningStreakRewardTable = winningStreakRewardTable;
			winCount = 0;
			
			// Whenever _winningStreakLeagueTable is passed, _currentLeagueTable must not be null.
			// With both left at their null defaults, winCount stays 0 and no step counts as
			// current.
			if(_winningStreakLeagueTable != null && _winningStreakLeagueTable.leagueType == _currentLeagueTable.leagueType)
			{
				winCount = Controller.Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo.cnt;
			}
			
			if(leftLine != null && rightLine != null)
			{
				// Step 1 draws only its right connector and step 30 only its left one, so 30 is
				// treated as the final step. Lines are left alone if either reference is
				// unassigned.
				if(_index == 1)
				{
					leftLine.SetActive(false);
					rightLine.SetActive(true);
				}
				else if(_index == 30)
				{
					leftLine.SetActive(true);
					rightLine.SetActive(false);
				}
				else
				{
					leftLine.SetActive(true);
					rightLine.SetActive(true);
				}
			}
			
			// With a streak of 5, step 5 gets the score marker, the position object and its number
			// at 0.6 scale. Steps 6 and up get the checkbox sprite, steps 1 to 4 get the upload
			// sprite, and each of those shows its own number at 0.4 scale.
			if(winCount == _index)
			{
				if(pointSprite != null)
					pointSprite.spriteName	= "HudInGameButton_Score";
				
				if(currentPositionGo != null)
					currentPositionGo.SetActive(true);
				
				currentWinCount.number			= winCount;
				numberGo.transform.localScale	= new Vector3(0.6f, 0.6f, 0.6f);
			}
			else
			{
				if(winCount < _index)
				{
					if(pointSprite != null)
						pointSprite.spriteName	= "CommonButton_checkbox";
				}
				else
				{
					if(pointSprite != null)
						pointSprite.spriteName	= "HudIcon_upload";
				}
				
				if(currentPositionGo != null)
					currentPositionGo.SetActive(false);
				
				currentWinCount.number			= _index;
				numberGo.transform.localScale	= new Vector3(0.4f, 0.4f, 0.4f);
			}
			
			SetRewardItemInfo();
		}
		
		public void InitReward(WinningStreakRewardTable winningStreakRewardTable)
		{
			_winningStreakRewardTable = winningStreakRewardTable;
			
			SetRewardItemInfo();
		}
		
		public void SetRewardItemInfo()
		{
			// Starts from the resource backing; the voucher cases below may replace it.
			rewardGradeSprite.spriteName = "TicketBaseBig_Resource";
			
			// The count label appears only for rewards that are not currency and have a nonzero
			// amount, e.g. x3. Gold, nectar, aether and gem show their amount in rewardLabel
			// instead.
			if(_winningStreakRewardTable.resourceAmount == 0)
			{
				rewardCountLabel.gameObject.SetActive(false);
			}
			else if(_winningStreakRewardTable.rewardType != InboxItemType.GOLD && _winningStreakRewardTable.rewardType != InboxItemType.NECTAR && _winningStreakRewardTable.rewardType != InboxItemType.AETHER && _winningStreakRewardTable.rewardType != InboxItemType.GEM )
			{
				rewardCountLabel.text = "x" + _winningStreakRewardTable.resourceAmount.ToString();
				rewardCountLabel.gameObject.SetActive(true);
			}
			else 
			{
				rewardCountLabel.gameObject.SetActive(false);
			}
			
			// A reward type with no case here keeps the texture and label from any earlier call.
			switch(_winningStreakRewardTable.rewardType)
			{
			case InboxItemType.GOLD:
				rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
				rewardLabel.text = _winningStreakRewardTable.resourceAmount.ToString();
				break;
				
			case InboxItemType.NECTAR:
				rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
				rewardLabel.text = _winningStreakRewardTable.resourceAmount.ToString();
				break;
				
			case InboxItemType.AETHER:
				rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether");
				rewardLabel.text = _winningStreakRewardTable.resourceAmount.ToString();
				break;
				
			case InboxItemType.GEM:
				rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gem");
				rewardLabel.text = _winningStreakRewardTable.resourceAmount.ToString();
				break;
				
			case InboxItemType.EXP_STONE:
				{
					// Grades 1 to 6 map to localized names. A missing table or any other grade
					// leaves the texture or label unchanged.
					HeroExpStoneTable heroExpStoneTable = null;
					heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(_winningStreakRewardTable.resourceId);
					
					if(heroExpStoneTable != null)
					{
						rewardTexture.mainTexture    = heroExpStoneTable.thumbnail;
						int expGrade = heroExpStoneTable.grade;
						switch(expGrade)
						{
						case 1:
							rewardLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade1);
							break;
						case 2:
							rewardLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade2);
							break;
						case 3:
							rewardLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade3);
							break;
						case 4:
							rewardLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade4);
							break;
						case 5:
							rewardLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade5);
							break;
						case 6:
							rewardLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ExpStone_Grade6);
							break;
						}
					}
				}
				break;
			case InboxItemType.WEAPON_VOUCHER:
			case InboxItemType.ARMOR_VOUCHER:
				// Checks the key before the lookup. An unknown grade falls back to the Bad
				// backing, unlike SetEquipmentVoucherThumbnail, which falls back to the resource
				// backing.
				if(HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(_winningStreakRewardTable.resourceId))
				{
					HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(_winningStreakRewardTable.resourceId);
	
					rewardTexture.mainTexture    = heroEquipmentVoucherTable.thumbnail;
					int grade = heroEquipmentVoucherTable.equipmentGrade;
					switch(grade)
					{
					case HeroEquipmentData.EquipmentGrade.BAD:
						rewardGradeSprite.spriteName = "TicketBaseBig_Bad";
						break;
					case HeroEquipmentData.EquipmentGrade.GOOD:
						rewardGradeSprite.spriteName = "TicketBaseBig_Good";
						break;
					case HeroEquipmentData.EquipmentGrade.BEST:
						rewardGradeSprite.spriteName = "TicketBaseBig_Best";
						break;
					default:
						rewardGradeSprite.spriteName = "TicketBaseBig_Bad";
						break;
					}
					rewardLabel.text             = heroEquipmentVoucherTable.inboxName;
				}
				break;
			case InboxItemType.TERM_HERO_VOUCHER:
				{
					HeroSummonVoucherTable heroSummonVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(_winningStreakRewardTable.resourceId);
					
					// Returning here ends the method with the texture and label untouched, because
					// nothing follows the switch.
					if(heroSummonVoucherTable == null)
						return;
					
					rewardTexture.mainTexture    = heroSummonVoucherTable.thumbnail;
					rewardLabel.text             = heroSummonVoucherTable.inboxName;
					
					if(heroSummonVoucherTable.isTermHeroVoucher)
					{
						// The config value is multiplied by 60000, the number of milliseconds in a
						// minute, so 1440 becomes 86,400,000. The remaining-time text and a count
						// of 1 are then formatted into inboxName.
						long voucherDuration = ConfigDataTable.instance.altarTermHeroTime * 60000L;
						string voucherRemainingTime  = JWWW.instance.serverTimestamp.GetRemainingTimeToString(voucherDuration, false);
						rewardLabel.text = string.Format(heroSummonVoucherTable.inboxName, voucherRemainingTime, 1);
					}
				}
				break;
			case InboxItemType.BOOSTING:
				{
					BoostingCouponTable boostingCouponTable = BoostingTable.instance.GetBoostingTable(_winningStreakRewardTable.resourceId);
					
					if(boostingCouponTable != null)
					{
						// The thumbnail is chosen by the coupon's type rather than by its id.
						rewardTexture.mainTexture    = BoostingTable.instance.GetThumbnail(boostingCouponTable.type);
						rewardLabel.text             = boostingCouponTable.inboxName;
					}
				}
				break;
			case InboxItemType.WING_VOUCHER:
				// The helper sets the texture and grade backing. inboxName is then used as a
				// format string for the amount, so 1000 appears as 1,000.
				SetEquipmentVoucherThumbnail(rewardTexture, rewardGradeSprite, _winningStreakRewardTable.resourceId);
				HeroEquipmentVoucherTable heroEquipmentVoucherTableWing = HeroTable.instance.GetHeroEquipmentVoucherTable(_winningStreakRewardTable.resourceId);
				rewardLabel.text  = string.Format(heroEquipmentVoucherTableWing.inboxName, _winningStreakRewardTable.resourceAmount.ToString("#,0"));
				break;
			case InboxItemType.HERO_VOUCHER:
				HeroSummonVoucherTable heroVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(_winningStreakRewardTable.resourceId);
				if (heroVoucherTable == null)
					return;
				rewardTexture.mainTexture = heroVoucherTable.thumbnail;
				// Resets the backing to the resource sprite for hero vouchers.
				rewardGradeSprite.spriteName = "TicketBaseBig_Resource";
				rewardLabel.text = heroVoucherTable.inboxName;
				break;
			}
		}
		
		/// <summary>
		/// Sets the texture and grade backing for an equipment voucher. An id not in the table
		/// changes nothing, and an unknown grade uses the resource backing.
		/// </summary>
		void SetEquipmentVoucherThumbnail(UITexture itemTexture, UISprite itemBackgroundSprite, string id)
		{
			if(HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(id))
			{
				HeroEquipmentVoucherTable equipmentVoucherTable = HeroTable.instance.heroEquipmentVoucherTables[id];
				
				itemTexture.mainTexture         = equipmentVoucherTable.thumbnail;
				
				switch(equipmentVoucherTable.equipmentGrade)
				{
				case HeroEquipmentData.EquipmentGrade.BAD:
					itemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
					break;
				case HeroEquipmentData.EquipmentGrade.GOOD:
					itemBackgroundSprite.spriteName = "TicketBaseBig_Good";
					break;
				case HeroEquipmentData.EquipmentGrade.BEST:
					itemBackgroundSprite.spriteName = "TicketBaseBig_Best";
					break;
				default:
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					break;
				}
			}
		}
	}
}
