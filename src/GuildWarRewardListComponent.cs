/*
 * Fills one guild war reward row with an icon and a title for the reward type, and a count label.
 * Experience stones pick one of six level icons from the reward value "1" to "6". Gem, gold,
 * nectar and hero voucher rewards each use a fixed icon.
 */
using System.Collections.Generic;
using Player;
using Player.Guild;
using UnityEngine;


public class GuildWarRewardListComponent : MonoBehaviour
{
  public UITexture resourceTexture;
  public UILabel rewardTitleLabel;
  public UILabel rewardCountLabel;

  private static Dictionary<string, int> ww;

  public void Init(GuildWarRewardType rewardType, string rewardValue, int rewardCount, string rewardName)
  {
    switch (rewardType)
    {
      case GuildWarRewardType.EXPSTONE:
        {
          // An experience stone value outside "1" to "6" sets neither the icon nor the title, so
          // both keep what they showed before.
          switch (rewardValue)
          {
            case "1":
              resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv1");
              rewardTitleLabel.text = rewardName;
              break;
            case "2":
              resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv2");
              rewardTitleLabel.text = rewardName;
              break;
            case "3":
              resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv3");
              rewardTitleLabel.text = rewardName;
              break;
            case "4":
              resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv4");
              rewardTitleLabel.text = rewardName;
              break;
            case "5":
              resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv5");
              rewardTitleLabel.text = rewardName;
              break;
            case "6":
              resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv6");
              rewardTitleLabel.text = rewardName;
              break;
          }
        }
        break;
      // Each of these types loads one fixed icon and uses the passed name as the title.
      case GuildWarRewardType.GEM:
        {
          resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gem");
          rewardTitleLabel.text = rewardName;
        }
        break;
      case GuildWarRewardType.GOLD:
        {
          resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
          rewardTitleLabel.text = rewardName;
        }
        break;
      case GuildWarRewardType.NECTAR:
        {
          resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
          rewardTitleLabel.text = rewardName;
        }
        break;
      case GuildWarRewardType.HERO_VOUCHER:
        {
          resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Ticket_Herocard1");
          rewardTitleLabel.text = rewardName;
        }
        break;
    }

    // The count label is always set, for example 3 gives "x 3".
    rewardCountLabel.text = "x " + rewardCount;
  }
}
