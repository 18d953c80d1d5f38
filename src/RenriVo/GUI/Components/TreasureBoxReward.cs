/*
 * Shows one treasure-box reward as an icon and a count. GOLD and NECTAR load fixed icons, and any
 * other id is looked up as a hero exp stone.
 */
using RenriVo.Manager;
using Player.Hero;
using UnityEngine;

namespace RenriVo.GUI.Components
{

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
                    // The stone found by id is not drawn directly. Its grade, as a string, is
                    // looked up again, and that entry's thumbnail is used. An id with no entry
                    // leaves both the image and the count unchanged.
                    HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(id);
                    if (heroExpStoneTable != null)
                    {
                        HeroExpStoneTable heroExpStone = HeroTable.instance.GetHeroExpStoneTable(heroExpStoneTable.grade.ToString());
                        if (heroExpStone != null)
                        {
                            rewardImage.mainTexture = heroExpStone.thumbnail;
                        }

                        rewardCount.text = count.ToString();
                    }

                    break;
            }
        }
    }
}
