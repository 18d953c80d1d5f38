/*
 * Shows one cloud altar item: Init takes the table row's product item info and has NguiController
 * fill the texture, background sprite and name label from it.
 */
using Player.Bg;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class CloudAltarItemComponent : MonoBehaviour
    {
        public UITexture itemTexture;
        public UISprite itemBackgroundSprite;
        public UILabel nameLabel;
        
        public void Init(BgCloudAltarItemListTable bgCloudAltarItemListTable)
        {
            var productItemInfo = bgCloudAltarItemListTable.GetProductItemInfo();
            
            NguiController.instance.SetItemInfo(itemTexture, itemBackgroundSprite, nameLabel, productItemInfo);
        }
    }

}
