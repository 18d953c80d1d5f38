/*
 * Sets up one row of a guild war reward list: an icon, a title and a count for a single reward.
 * Init picks the icon texture from the reward type and, for experience stones, from the level
 * given as a string. It then writes the given name and count into the labels. The component keeps
 * no state of its own, so Init can be called again to reuse the row for another reward.
 */
using UnityEngine;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

using RenriVo.GUI.Hud;
using Player.Hero;
using Player;
using RenriVo.AssistantSystem;
using RenriVo.Base;
using RenriVo.GUI.Popup;



namespace RenriVo.GUI.Components.GuildWar
{
    public class GuildWarRewardListComponent : MonoBehaviour
    {
        public UITexture resourceTexture;
        public UILabel rewardTitleLabel;
        public UILabel rewardCountLabel;
         
        /// <summary>
        /// Fills the row once per reward; the name comes from the caller and is not looked up from
        /// the type.
        /// </summary>
        public void Init(Player.Guild.GuildWarRewardType rewardType, string rewardValue, int rewardCount, string rewardName)
        {
            // Each handled type loads its icon through ResourceManager by a fixed resource path. A
            // type not listed here changes neither the texture nor the title label, but the count
            // label below is still written.
            switch (rewardType)
            {
                case Player.Guild.GuildWarRewardType.EXPSTONE:
                    // The stone level arrives as text, so only the exact strings "1" to "6" match;
                    // "7" or " 1" matches no case and leaves the icon and title as they were.
                    switch(rewardValue)
                    {
                        case "1":
                            resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv1");
                            rewardTitleLabel.text=rewardName;
                        break;
                        case "2":
                             resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv2");
                            rewardTitleLabel.text=rewardName;
                        break;
                        case "3":
                             resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv3");
                            rewardTitleLabel.text=rewardName;
                        break;
                        case "4":
                             resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv4");
                            rewardTitleLabel.text=rewardName;
                        break;
                        case "5":
                             resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv5");
                            rewardTitleLabel.text=rewardName;
                        break;
                        case "6":
                             resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/HeroExpStone/heroexpstone_lv6");
                            rewardTitleLabel.text=rewardName;
                        break;

                    }
                    break;
                case Player.Guild.GuildWarRewardType.GEM:
                    resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gem");
                    rewardTitleLabel.text=rewardName;
                    break;
                case Player.Guild.GuildWarRewardType.GOLD:
                    resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
                    rewardTitleLabel.text=rewardName;
                    break;
                case Player.Guild.GuildWarRewardType.NECTAR:
                    resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
                    rewardTitleLabel.text=rewardName;
                    break;
                case Player.Guild.GuildWarRewardType.HERO_VOUCHER:
                    resourceTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Ticket_Herocard1");
                    rewardTitleLabel.text=rewardName;
                    break;
                    
            }
            // The count always gets an "x " prefix, so a count of 3 shows as "x 3" and 0 shows as
            // "x 0".
            rewardCountLabel.text = "x " + rewardCount;

        }

    }
}
