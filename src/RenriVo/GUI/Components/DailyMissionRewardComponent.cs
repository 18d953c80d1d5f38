/*
 * Fills one daily-mission reward slot. Init writes the reward count and then picks the icon from
 * the reward type. Currency rewards load a fixed icon from resources. Exp stones map a product id
 * to a level image. Vouchers and hero gifts take their thumbnail from HeroTable lookups. If a path
 * or lookup gives nothing, the texture keeps whatever image it already had.
 */
using Player;
using Player.DailyMission;
using Player.Hero;
using UnityEngine;
using RenriVo.Manager;

namespace RenriVo.GUI.Components
{
	public class DailyMissionRewardComponent : MonoBehaviour
	{
		public UITexture rewardTexture;

		public UISprite backgroundSprite;

		public UILabel rewardCountLabel;

		public void Init(DailyMissionReward reward)
		{
			this.rewardCountLabel.text = reward.rewardCount.ToString();
			// The background is shown first and hidden again by the currency and exp-stone cases.
			// It therefore stays visible for voucher and hero-gift rewards and for any type the
			// switch does not list.
			this.backgroundSprite.gameObject.SetActive(true);
			switch (reward.rewardType)
			{
			case DailyMissionRewardType.GOLD:
				this.rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
				this.backgroundSprite.gameObject.SetActive(false);
				break;
			case DailyMissionRewardType.NECTAR:
				this.rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
				this.backgroundSprite.gameObject.SetActive(false);
				break;
			case DailyMissionRewardType.AETHER:
				this.rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether");
				this.backgroundSprite.gameObject.SetActive(false);
				break;
			case DailyMissionRewardType.GEM:
				this.rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gem");
				this.backgroundSprite.gameObject.SetActive(false);
				break;
			case DailyMissionRewardType.EXP_STONE:
			{
				string texturePath = string.Empty;
				// Only the ids "1" to "6" have an image. Any other id leaves texturePath empty, so
				// the old texture stays, but the background is still hidden.
				switch (reward.productId)
				{
				case "1":
					texturePath = "GUIImages/HeroExpStone/heroexpstone_lv1";
					break;
				case "2":
					texturePath = "GUIImages/HeroExpStone/heroexpstone_lv2";
					break;
				case "3":
					texturePath = "GUIImages/HeroExpStone/heroexpstone_lv3";
					break;
				case "4":
					texturePath = "GUIImages/HeroExpStone/heroexpstone_lv4";
					break;
				case "5":
					texturePath = "GUIImages/HeroExpStone/heroexpstone_lv5";
					break;
				case "6":
					texturePath = "GUIImages/HeroExpStone/heroexpstone_lv6";
					break;
				}
				if (!string.IsNullOrEmpty(texturePath))
				{
					this.rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(texturePath);
				}
				this.backgroundSprite.gameObject.SetActive(false);
				break;
			}
			// Both voucher kinds read the equipment voucher table. The background stays visible,
			// and a missing table or thumbnail leaves the texture unchanged.
			case DailyMissionRewardType.WEAPON_VOUCHER:
			case DailyMissionRewardType.ARMOR_VOUCHER:
			{
				HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(reward.productId);
				if (heroEquipmentVoucherTable != null && heroEquipmentVoucherTable.thumbnail != null)
				{
					this.rewardTexture.mainTexture = heroEquipmentVoucherTable.thumbnail;
				}
				break;
			}
			case DailyMissionRewardType.HERO_VOUCHER:
			{
				HeroSummonVoucherTable heroSummonVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(reward.productId);
				if (heroSummonVoucherTable != null && heroSummonVoucherTable.thumbnail != null)
				{
					this.rewardTexture.mainTexture = heroSummonVoucherTable.thumbnail;
				}
				break;
			}
			case DailyMissionRewardType.HERO_GIFT:
			{
				HeroProductTable heroProductTableFromId = HeroTable.instance.GetHeroProductTableFromId(reward.productId);
				// The product, its resource table and the face texture must all exist before the
				// face texture replaces the icon.
				if (heroProductTableFromId != null && heroProductTableFromId.heroResourceTable != null && heroProductTableFromId.heroResourceTable.heroFaceTexture != null)
				{
					this.rewardTexture.mainTexture = heroProductTableFromId.heroResourceTable.heroFaceTexture;
				}
				break;
			}
			}
		}
	}
}
