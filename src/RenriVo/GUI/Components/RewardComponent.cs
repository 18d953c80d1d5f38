/*
 * Fills one reward tile with a texture, a caption and a background, for either a defense or an
 * attack reward. Each Init resets the background to the default resource base, then walks an
 * if-else chain and shows only the first kind of reward present. The order is gold, nectar, aether
 * and experience stone, then, for attack rewards only, hero voucher, key, limited hero, emblem,
 * and finally equipment or voucher. Branches that find nothing to show leave the texture and
 * caption as they were.
 */
using System;
using System.Linq;
using UnityEngine;
using Player.Hero;
using RenriVo.Controller.MainController;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;

namespace RenriVo.GUI.Components {
	public class RewardComponent : MonoBehaviour {
		public UITexture rewardTexture;
		public UITexture rewardBackground;
		public UILabel rewardName;

        public void Init(DefenseMissionController.DefenseReward reward) {
            // Set first so every branch starts from the default base; only the equipment branch of
            // the attack overload replaces it.
            rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Resource");

            // Example: a reward with gold 100 and nectar 50 shows only the gold icon and "100".
            if (reward.gold > 0) {
                if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold") == null) {

                }
                rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
                rewardName.text = reward.gold.ToString();
            } else if (reward.nectar > 0) {
                if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar") == null) {

                }
                rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
                rewardName.text = reward.nectar.ToString();
            } else if (reward.aether > 0) {
                if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether") == null) {

                }
                rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether");
                rewardName.text = reward.aether.ToString();
            } else if (reward.heroExpStones.Count > 0) {
                // The entry's key serves both as the table id, through its string form, and as the
                // grade number in the switch below.
                HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(reward.heroExpStones.ElementAt(0).Key.ToString());
                if (heroExpStoneTable != null) {
                    rewardTexture.mainTexture = heroExpStoneTable.thumbnail;
                }

                // Grades outside 1 to 6 leave the caption unchanged, even though the thumbnail may
                // already have been set.
                switch (Convert.ToInt32(reward.heroExpStones.ElementAt(0).Key)) {
				case 1:
					rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade1);
					break;
				case 2:
					rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade2);
					break;
				case 3:
					rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade3);
					break;
				case 4:
					rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade4);
					break;
				case 5:
					rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade5);
					break;
				case 6:
					rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade6);
					break;
				}
            }

            return;
        }

		public void Init(AttackController.AttackReward reward) {
            rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Resource");

			if (reward.gold > 0) {
				if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold") == null) {

				}
				rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
				rewardName.text = reward.gold.ToString();
			} else if (reward.nectar > 0) {
				if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar") == null) {

				}
				rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
				rewardName.text = reward.nectar.ToString();
			} else if (reward.aether > 0) {
				if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether") == null) {

				}
				rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether");
				rewardName.text = reward.aether.ToString();
			} else if (reward.expstone>0) {
                HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(reward.expstone.ToString());
                if (heroExpStoneTable != null) {
                    rewardTexture.mainTexture = heroExpStoneTable.thumbnail;
                }

                switch (reward.expstone) {
                    case 1:
                        rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade1);
						break;
					case 2:
                        rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade2);
						break;
					case 3:
                        rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade3);
						break;
					case 4:
                        rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade4);
						break;
					case 5:
                        rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade5);
						break;
					case 6:
                        rewardName.text = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade6);
						break;
				}
            } else if(reward.heroVoucher!=null) {
                rewardTexture.mainTexture = reward.heroVoucher.thumbnail;
                rewardName.text = reward.heroVoucher.specialOfferName;
            } else if (!string.IsNullOrEmpty(reward.keyId)) {
                rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_Key");
                rewardName.text = LocalizationTable.instance.GetString(LocalizationType.Hellgate_Key);
            } else if (!String.IsNullOrEmpty(reward.termheroId)) {
                // Two lookups follow: type info, then the product table for its type and grade. If
                // either is missing, the method returns with the texture and caption untouched.
                HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(reward.termheroId);
                if (heroTypeInfoTable == null)
                    return;


                Player.Hero.HeroProductTable heroProductTable = Player.Hero.HeroTable.instance.GetHeroProductTableFromTypeAndLevel(heroTypeInfoTable.heroType, heroTypeInfoTable.grade);
                if (heroProductTable == null)
                    return;

                // Texture and name are set together, and only when a face texture exists.
                if (heroProductTable.heroResourceTable != null && heroProductTable.heroResourceTable.heroFaceTexture != null) {
					rewardTexture.mainTexture = heroProductTable.heroResourceTable.heroFaceTexture;
					rewardName.text = heroProductTable.name;
				}
            } else if (!String.IsNullOrEmpty(reward.emblemId)) {
                EmblemTable emblemTable = Player.Hero.HeroTable.instance.GetEmblemTable(reward.emblemId);

                if (emblemTable != null) {
                    rewardTexture.mainTexture = emblemTable.thumbnailTexture;
                    if (rewardTexture.transform.localScale.x == 1.2f) //습득 이펙트 보상 크기 조정 XD
                        rewardTexture.transform.localScale = Vector3.one;
                    else if (rewardTexture.transform.localScale.x == 128) //거인
                        rewardTexture.transform.localScale = new Vector3(102, 102, 0);
                    // The inbox name is used as a format string with 1 as its first argument.
                    rewardName.text = String.Format(emblemTable.inboxName, 1);
                }
            } else {
                // Equipment takes precedence over a voucher; with neither, the grade stays 0 and
                // the default background remains.
                int equipmentGrade = 0;

				if (reward.equipment != null) {
					rewardTexture.mainTexture = reward.equipment.thumbnail;
					rewardName.text = reward.equipment.name;
                    equipmentGrade = reward.equipment.grade;
                } else if (reward.voucher != null) {
                    rewardTexture.mainTexture = reward.voucher.thumbnail;
                    rewardName.text = reward.voucher.name;
                    equipmentGrade = reward.voucher.equipmentGrade;
				}

                //배경이미지 설정
                if (equipmentGrade == 1) {
                    // Grades 1, 2 and 3 map to the bad, good and best bases, e.g. grade 3 loads
                    // TicketBaseBig_Best; any other grade keeps the resource base.
                    rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Bad");
                } else if (equipmentGrade == 2) {
                    rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Good");
                } else if (equipmentGrade == 3) {
                    rewardBackground.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TicketBaseBig_Best");
                }
				return;
			}
		}
	}
}
