/*
 * One selectable box in the daily reward window. Init caches the DailyRewardWindow and stores the
 * box index and checked state. It hides the reward and shows a VIP storage icon when the player's
 * grade is above zero. ChangeCheckState toggles the box while keeping the window's selectedCount
 * within maxSelectBox. Each change calls back into the window's SetCheckMark. SetBoxReward reveals
 * the box contents later.
 */
using UnityEngine;
using RenriVo.GUI;
using RenriVo.GUI.Windows;
using Player.Inbox;
using Player.Hero;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Components
{
	public class DailyRewardComponent : MonoBehaviour
	{
		public bool isBoxChecked { get; private set; }

		public int boxIndex { get; private set; }

		public void Init(int index, bool isChecked)
		{
			this._dailyRewardWindow = WindowManager.instance.GetWindow<DailyRewardWindow>();
			this.boxIndex = index;
			this.isBoxChecked = isChecked;
			this.rewardGo.SetActive(false);
			int vipGrade = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.vipData.grade;
			if (vipGrade > 0)
			{
				// The VIP grade is appended to the path, so grade 3 loads "Icon/Result/storage3".
				this.vipTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/storage" + vipGrade);
				this.vipTexture.gameObject.SetActive(true);
			}
			else
			{
				this.vipTexture.gameObject.SetActive(false);
			}
			this.SetCheckMark();
		}

		private void SetCheckMark()
		{
			this.checkMark.gameObject.SetActive(this.isBoxChecked);
			DailyRewardWindow dailyRewardWindow = this._dailyRewardWindow;
			// The window is asked to refresh after every change to this box, including the first
			// sync from Init.
			dailyRewardWindow.SetCheckMark();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void ChangeCheckState()
		{
			// Once the limit is reached, only unchecking is allowed. For example, with
			// maxSelectBox 3 and selectedCount 3, tapping an unchecked box does nothing, while
			// tapping a checked one lowers the count to 2.
			if (this._dailyRewardWindow.selectedCount >= this._dailyRewardWindow.maxSelectBox && !this.isBoxChecked)
			{
				return;
			}
			this.isBoxChecked = !this.isBoxChecked;
			if (this.isBoxChecked)
			{
				this._dailyRewardWindow.selectedCount++;
			}
			else
			{
				this._dailyRewardWindow.selectedCount--;
			}
			this.SetCheckMark();
		}

		public void SetBoxReward(DailyRewardWindow.DailyReward reward)
		{
			this.rewardGo.SetActive(true);
			switch (reward.inboxItemType)
			{
			case InboxItemType.GOLD:
				this.rewardItemIconTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
				break;
			case InboxItemType.NECTAR:
				this.rewardItemIconTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
				break;
			case InboxItemType.GEM:
				this.rewardItemIconTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
				break;
			case InboxItemType.AETHER:
				this.rewardItemIconTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/AetherNoTrim");
				break;
			case InboxItemType.WEAPON_VOUCHER:
			case InboxItemType.ARMOR_VOUCHER:
			{
				HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(reward.strID);
				this.rewardItemIconTexture.mainTexture = heroEquipmentVoucherTable.thumbnail;
				break;
			}
			case InboxItemType.EXP_STONE:
			{
				HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(reward.strID);
				if (heroExpStoneTable == null)
				{
					// If the exp stone table is missing, the method returns before the count is
					// written. The reward object is already active, so it shows the old icon and
					// count.
					return;
				}
				this.rewardItemIconTexture.mainTexture = heroExpStoneTable.thumbnail;
				break;
			}
			}
			// The count is written for every other case, including types with no icon case, whose
			// icon stays unchanged.
			this.rewardCount.text = reward.count.ToString();
		}

		public GameObject rewardGo;

		public UISprite checkMark;

		public UISprite rewardBgImage;

		public UITexture rewardItemIconTexture;

		public UILabel rewardCount;

		public UITexture vipTexture;

		/// <summary>
		/// Set only in Init. SetCheckMark and ChangeCheckState use it, so Init must run before
		/// either.
		/// </summary>
		private DailyRewardWindow _dailyRewardWindow;
	}
}
