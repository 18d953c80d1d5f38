using UnityEngine;
using Player.Inbox;

namespace RenriVo.GUI.Components.ListComponent
{
    /// <summary>
    /// One item of a package on sale: its picture, background and name with count, through the
    /// shared item display of NguiController; hero items also show their grade.
    /// </summary>
    public class PackageItemComponent : MonoBehaviour
    {
        public UITexture itemTexture;
        public UISprite itemBackgroundSprite;
        public UILabel nameLabel;
        public HeroGradeComponent heroGradeComponent;

        public void Init(ProductItemInfo productItemInfo)
        {
            NguiController.instance.SetItemInfo(itemTexture, itemBackgroundSprite, nameLabel, productItemInfo, heroGradeComponent);
        }
    }
}
