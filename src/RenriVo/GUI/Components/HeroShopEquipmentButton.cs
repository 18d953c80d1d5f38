/*
 * Hero shop button for one equipment resource. Init stores the resource table, names the
 * GameObject after the resource, and caches the UIImageButton's normal and pressed sprite names. A
 * click hands the button to HeroShopWindow.CheckParent. ChangeState swaps between the cached
 * sprites, so Init must run before ChangeState. InitAsHeroList reuses the button for a hero id
 * without caching any sprites.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;

namespace RenriVo.GUI.Components
{
    public class HeroShopEquipmentButton : MonoBehaviour
    {
        public UILabel equipmantName;
        public HeroEquipSlotType equipSlotType;
        public HeroEquipmentResourceTable heroEquipmentResourceTable;
        public bool isAlreadyPressed;

        private string _normalSpriteName;
        private string _pressedSpriteName;

        private void OnDestroy()
        {
            _normalSpriteName = null;
            _pressedSpriteName = null;
        }

        public void Init(HeroEquipmentResourceTable equipmentResourceTable)
        {
            equipSlotType = equipmentResourceTable.slotType;
            heroEquipmentResourceTable = equipmentResourceTable;

            name = heroEquipmentResourceTable.resourceName;

            // The third underscore part is wrapped in NGUI red color tags, and parts beyond the
            // fourth are dropped. For example, "A_B_C_D_E" shows "A_B_[ff0000]C[-]_D", and "A_B_C"
            // shows "A_B_[ff0000]C[-]".
            string[] arr = heroEquipmentResourceTable.resourceName.Split('_');
            arr[2] = string.Format("{0}{1}{2}", "[ff0000]", arr[2], "[-]");

            if (arr.Length <= 3)
            {
                equipmantName.text = arr[0] + "_" + arr[1] + "_" + arr[2];
            }
            else
            {
                equipmantName.text = arr[0] + "_" + arr[1] + "_" + arr[2] + "_" + arr[3];
            }

            _normalSpriteName = GetComponent<UIImageButton>().normalSprite;
            _pressedSpriteName = GetComponent<UIImageButton>().pressedSprite;
        }

        private void OnClick()
        {
            HeroShopWindow window = WindowManager.instance.GetWindow<HeroShopWindow>();

            window.CheckParent(this);
        }

        /// <summary>
        /// Toggles between the pressed and normal looks; forceNormal always resets to normal. The
        /// hover sprite is set together with the normal sprite so that hovering does not swap the
        /// look back.
        /// </summary>
        public void ChangeState(bool forceNormal = false)
        {
            if (forceNormal || isAlreadyPressed)
            {
                GetComponent<UIImageButton>().normalSprite = _normalSpriteName;
                GetComponent<UIImageButton>().hoverSprite = _normalSpriteName;

                GetComponent<UIImageButton>().target.spriteName = _normalSpriteName;

                isAlreadyPressed = false;
            }
            else
            {
                GetComponent<UIImageButton>().normalSprite = _pressedSpriteName;
                GetComponent<UIImageButton>().hoverSprite = _pressedSpriteName;

                GetComponent<UIImageButton>().target.spriteName = _pressedSpriteName;

                isAlreadyPressed = true;
            }
        }

        /// <summary>
        /// Only the label and object name are set here; the table and sprite names stay as they
        /// were.
        /// </summary>
        public void InitAsHeroList(HeroResourceTable resourceTable)
        {
            equipmantName.text = resourceTable.id;    
            name = resourceTable.id;
        }

 
    }
}
