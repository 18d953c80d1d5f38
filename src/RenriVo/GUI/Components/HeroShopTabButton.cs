/*
 * Shop tab: a click calls SetEquipped(false), then loads its category's products into
 * HeroShopWindow.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Components
{
    public class HeroShopTabButton : MonoBehaviour
    {
        public HeroEquipPartsType category;


        private void OnClick()
        {
            HeroShopWindow window = WindowManager.instance.GetWindow<HeroShopWindow>();
            window.SetEquipped(false);

            window.SetShopProduct(category, true);
        }
    }
}
