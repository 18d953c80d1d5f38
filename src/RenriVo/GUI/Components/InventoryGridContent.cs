using Beebyte.Obfuscator;
using Player.Inventory;
using Player.Hero;
using RenriVo.Manager;
using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using RenriVo.GUI.Hud;
using RenriVo.Base;

namespace RenriVo.GUI.Components
{
    /// <summary>
    /// 장비 디보트 내의 우측 인벤토리 그리드 각 항목 제어 객체
    /// </summary>
    public class InventoryGridContent : MonoBehaviour
    {
        /// <summary>
        /// 장비종류 레벨 이름
        /// </summary>
        public UILabel itemNameLabel;

        /// <summary>
        /// 보너스 스텟 정보
        /// </summary>
        public UILabel itemBonusStat;

        /// <summary>
        /// 스킬 정보
        /// </summary>
        public UILabel itemSkill;

        /// <summary>
        /// 장비 이미지
        /// </summary>
        public UITexture itemImage;

        /// <summary>
        /// 장비에 대한 읽기 전용 정보, 인벤토리 아이템에 대한 인덱스와 레벨 정보가 있다.
        /// </summary>
        public InventoryItem itemData;

        /// <summary>
        /// 장착 버튼
        /// </summary>
        public GameObject button_Equip;

        /// <summary>
        /// 등급 표시에 대한 그리드 객체
        /// </summary>
        public UIGrid gradeGrid;

        /// <summary>
        /// 장비 등급 정보의 프리팹
        /// </summary>
        public GameObject gradePrefab;

        /// <summary>
        /// Cached per grid entry; the equip and sell flows read these instead of querying the
        /// inventory item again.
        /// </summary>
        private string _itemName;
        private int _sellPrice;
        /// <summary>
        /// Public so the owning grid can record which slot this entry occupies.
        /// </summary>
        public int currentIndex;

        // 장착할 HeroObject
        private HeroObject _heroObjectToEquip;

        /// <summary>
        /// 장착하고 있는 장비에 대한 인벤토리 창의 장비 등급(등급 낮음,등급 높음,등급 없음,)
        /// </summary>
        [Skip]
        public enum EquippedItemGrade
        {
            /// <summary>
            /// NONE, LOWER and HIGHER are kept as unrenamed names by the Skip attribute, so their
            /// spelling can be relied on wherever the enum is looked up by name.
            /// </summary>
            NONE,
            LOWER,
            HIGHER,
        }
    }
}
