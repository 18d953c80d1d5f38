/*
 * Reward list row that passes its texture, background sprite, name label and item to
 * NguiController.SetItemInfo for display.
 */
using Player.Hero;
using Player.Inbox;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class HeroSummonDragonRewardListComponent : MonoBehaviour
    {
        public UISprite backgroundSprite;
        public UITexture itemTexture;
        public UILabel itemNameLabel;

        public void Init(InboxItemType type, ProductItemInfo item)
        {  
            NguiController.instance.SetItemInfo(itemTexture,backgroundSprite, itemNameLabel, item);
        }
    }
}
