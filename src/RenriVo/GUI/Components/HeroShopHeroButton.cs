/*
 * Hero shop button for previewing one hero. The label shows the resource id, with "_Low" appended
 * for the low-polygon variant. A click asks HeroShopWindow to show the hero at that polygon level.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Components
{
    public class HeroShopHeroButton : MonoBehaviour
    {
        public UILabel equipmentName;
        public HeroProductTable heroProductTable;
        public HeroBodyType heroBodyType;
        private bool _isHighPolygon;

        public void Init(HeroProductTable productTable, HeroBodyType bodyType, bool isHighPolygon)
        {
            heroProductTable = productTable;
            equipmentName.text = heroProductTable.heroResourceTable.id;

            if (!isHighPolygon)
            {
                equipmentName.text += "_Low";
            }

            name = heroProductTable.heroResourceTable.id;
            heroBodyType = bodyType;
            _isHighPolygon = isHighPolygon;
        }

        /// <summary>
        /// High-polygon heroes are shown with SkinQuality.Auto, and low-polygon heroes are limited
        /// to one bone per vertex with SkinQuality.Bone1.
        /// </summary>
        private void OnClick()
        {
            HeroShopWindow window = WindowManager.instance.GetWindow<HeroShopWindow>();

            if (_isHighPolygon)
            {
                window.SetHeroObject(heroProductTable, _isHighPolygon, SkinQuality.Auto);
            }
            else
            {
                window.SetHeroObject(heroProductTable, _isHighPolygon, SkinQuality.Bone1);
            }
        }



    }
}
