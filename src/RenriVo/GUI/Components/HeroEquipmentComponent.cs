/*
 * Shows one hero-equipment entry in the equipment management window's list. The entry is either an
 * owned item or a shop product, and either a real equipment product or a voucher that resolves to
 * a product for the current hero. Init copies the item info and the window's hero, then calls
 * RefreshEquipment. RefreshEquipment resolves the product table (directly, or through
 * RefreshEquipmentVoucher), computes the discounted gem price, and fills labels, colours and
 * button states through SetColor, SetEquipProperty and SetEquipmentState. Clicks lead into chains
 * of two-button popups: each confirm handler dequeues its own popup and then either enqueues the
 * next warning or finishes with Buy or Equip. Buy and Equip update player data, send action logs
 * and ask the window to rebuild its lists.
 */
using UnityEngine;
using System.Linq;
using Beebyte.Obfuscator;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.Base.Event;
using Player.Hero;

namespace RenriVo.GUI.Components
{
    public class HeroEquipmentComponent : MonoBehaviour
    {
        /// <summary>
        /// Backing field for the heroEquipmentProductTable property. Assign through the property so
        /// the equipment object is updated too; reads in SetEquipProperty use this field directly.
        /// </summary>
        private HeroEquipmentProductTable _heroEquipmentProductTable;

        /// <summary>
        /// Voucher table for the current product id. It is non-null only when
        /// RefreshEquipmentVoucher found one, and RefreshEquipment clears it for real equipment.
        /// Several checks use its nullness to mean "this entry is a voucher".
        /// </summary>
        private HeroEquipmentVoucherTable _heroEquipmentVoucherTable;

        /// <summary>
        /// Hero taken from the management window's orgHeroObject in Init. Slot occupancy, grade
        /// comparisons and the term-expiry checks all read from it.
        /// </summary>
        private HeroObject _heroObject;

        /// <summary>
        /// Key into HeroTable. For equipment it names a product table; otherwise it is used to look
        /// up a voucher table.
        /// </summary>
        private string _productTableId;

        /// <summary>
        /// Inventory uid of the item. Equip removes the item from the inventory by this id and also
        /// sends it in the equip action log.
        /// </summary>
        private string _itemId;

        private bool _canEquip;

        /// <summary>
        /// Gem price after the applied discount event, set in RefreshEquipment. The price label,
        /// the gem sufficiency check, the popup buttons and the gem deduction in Buy all use it.
        /// </summary>
        private int _discountedPrice;

        /// <summary>
        /// Id of the applied hero-equipment discount event, sent with the buy action log.
        /// </summary>
        private string _eventId;

        /// <summary>
        /// Weapon discount percentage from the discount event. It is reset to 0 in Init and set
        /// only for weapon products.
        /// </summary>
        private int _weaponDiscountRate;

        /// <summary>
        /// Armor discount percentage from the discount event. It is reset to 0 in Init and set only
        /// for non-weapon products.
        /// </summary>
        private int _armorDiscountRate;

        public GameObject discountEventGo;

        public UILabel discountEventLabel;

        public GameObject wingStatChangeDiscountEventGo;

        public UILabel wingStatChangeDiscountEventLabel;

        public UISprite equipmentBackground;

        public GameObject inventoryButtons;

        public GameObject equipButton;

        public GameObject shopButtons;

        public GameObject buyButton;

        public GameObject breakdownButton;

        public GameObject upgradeButton;

        public GameObject previewButton;

        public GameObject equippedLabel;

        public GameObject newSpriteGo;

        public UILabel equipmentName;

        public UILabel wingEquipmentName;

        public UILabel equipmentStat;

        public UILabel gemPriceLabel;

        public UILabel upgradeLabel;

        public UITexture equipmentImage;

        public UISprite selectEquipmentImage;

        public UISprite backgroundImage;

        public UILabel bonusLabel;

        public UILabel wingBonusLabel;

        public GameObject upgradeLevelGo;

        public UILabel upgradeLevelLabel;

        private bool _isClick;

        /// <summary>
        /// Original colour of the selection sprite, captured in Init. SetColor puts it back on the
        /// selection image and the equipped label after tinting the whole entry.
        /// </summary>
        private Color _selectEquipmentColor;

        private Color _bonusLabelColor;

        /// <summary>
        /// True when _productTableId is a key of HeroTable's equipment product tables. False means
        /// the entry is treated as a voucher.
        /// </summary>
        private bool _isEquipment = true;

        private HeroEquipmentManageWindow.heroEquipmentItemInfo _itemInfo;

        private HeroEquipmentObject _heroEquipmentObject;

        /// <summary>
        /// Keeps the equipment object's own product table in step with this component. Each
        /// assignment is also copied onto _heroEquipmentObject when that object exists.
        /// </summary>
        private HeroEquipmentProductTable heroEquipmentProductTable
        {
            get
            {
                return this._heroEquipmentProductTable;
            }
            set
            {
                this._heroEquipmentProductTable = value;
                if (this._heroEquipmentObject != null)
                {
                    this._heroEquipmentObject.heroEquipmentProductTable = value;
                }
            }
        }

        /// <summary>
        /// Selection state of the entry in the list. Setting it shows or hides the selection
        /// highlight sprite.
        /// </summary>
        public bool isClick
        {
            get
            {
                return this._isClick;
            }
            set
            {
                this._isClick = value;
                if (this._isClick)
                {
                    this.selectEquipmentImage.gameObject.SetActive(true);
                }
                else
                {
                    this.selectEquipmentImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Must run before the entry is used. It copies the item info, resets the event and
        /// discount state, decides equipment versus voucher, then calls RefreshEquipment. The
        /// sprite colour is captured before RefreshEquipment because SetColor restores the
        /// selection image from it.
        /// </summary>
        public void Init(HeroEquipmentManageWindow.heroEquipmentItemInfo itemInfo)
        {
            // The hero comes from the open management window, so that window must already exist
            // when Init is called.
            HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
            this._heroObject = window.orgHeroObject;
            this._itemInfo = itemInfo;
            this._heroEquipmentObject = this._itemInfo.heroEquipmentObject;
            this.newSpriteGo.SetActive(this._itemInfo.isNew);
            this._eventId = null;
            this._weaponDiscountRate = 0;
            this._armorDiscountRate = 0;
            this._productTableId = this._itemInfo.productTableId;
            this._canEquip = this._itemInfo.canEquip;
            this._itemId = this._itemInfo.uid;
            // Only ids found among the product tables count as equipment; every other id goes
            // through the voucher path in RefreshEquipment.
            if (HeroTable.instance.heroEquipmentProductTables.ContainsKey(this._productTableId))
            {
                this._isEquipment = true;
            }
            else
            {
                this._isEquipment = false;
            }
            isClick = false;
            this._selectEquipmentColor = selectEquipmentImage.color;
            this._bonusLabelColor = bonusLabel.color;
            RefreshEquipment();
        }

        /// <summary>
        /// Turns a voucher into a concrete product table for this hero's type. The voucher grade is
        /// used as a 1-based index into the hero type's equipment lists. For example, grade 3 reads
        /// index 2, which needs at least 3 entries. If no voucher or type table is found, the
        /// current product table is left unchanged.
        /// </summary>
        public void RefreshEquipmentVoucher()
        {
            this._heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(this._productTableId);
            if (this._heroEquipmentVoucherTable == null)
            {
                return;
            }
            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(this._heroObject.heroProductTable.heroType);
            if (heroTypeInfoTable == null)
            {
                return;
            }
            // A weapon voucher reads heroEquipmentList1; an out-of-range grade leaves the product
            // table unchanged.
            if (this._heroEquipmentVoucherTable.type == EquipmentVoucherType.VOUCHER_WEAPON)
            {
                if (heroTypeInfoTable.heroEquipmentList1.Count > this._heroEquipmentVoucherTable.equipmentGrade - 1)
                {
                    this.heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1.ElementAt(this._heroEquipmentVoucherTable.equipmentGrade - 1));
                }
            }
            else if (this._heroEquipmentVoucherTable.type == EquipmentVoucherType.VOUCHER_ARMOR)
            {
                // Armor vouchers draw on lists 2, 3 and 4. When all three are empty there is
                // nothing to resolve.
                if (heroTypeInfoTable.heroEquipmentList2.Count == 0 && heroTypeInfoTable.heroEquipmentList3.Count == 0 && heroTypeInfoTable.heroEquipmentList4.Count == 0)
                {
                    return;
                }
                // With a full armor set, the armor product index of the equipped set selects which
                // list to read (0, 1 or 2 maps to lists 2, 3, 4). Any other index, or an
                // out-of-range grade, leaves the id empty before the lookup.
                if (this._heroObject.isFullArmorSet())
                {
                    string eqquipmentTableId = string.Empty;
                    switch (this._heroObject.GetEquipArmorProductIndex())
                    {
                        case 0:
                            if (heroTypeInfoTable.heroEquipmentList2.Count > this._heroEquipmentVoucherTable.equipmentGrade - 1)
                            {
                                eqquipmentTableId = heroTypeInfoTable.heroEquipmentList2.ElementAt(this._heroEquipmentVoucherTable.equipmentGrade - 1);
                            }
                            break;
                        case 1:
                            if (heroTypeInfoTable.heroEquipmentList3.Count > this._heroEquipmentVoucherTable.equipmentGrade - 1)
                            {
                                eqquipmentTableId = heroTypeInfoTable.heroEquipmentList3.ElementAt(this._heroEquipmentVoucherTable.equipmentGrade - 1);
                            }
                            break;
                        case 2:
                            if (heroTypeInfoTable.heroEquipmentList4.Count > this._heroEquipmentVoucherTable.equipmentGrade - 1)
                            {
                                eqquipmentTableId = heroTypeInfoTable.heroEquipmentList4.ElementAt(this._heroEquipmentVoucherTable.equipmentGrade - 1);
                            }
                            break;
                        default:
                            break;
                    }
                    this.heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(eqquipmentTableId);
                }
                else
                {
                    // Without a full set, this walks lists 2, 3, 4 in order. It moves to the next
                    // list only while the slot of the table just set is already occupied on the
                    // hero, so the last table assigned is the one that stays. Example: if the list
                    // 2 slot is filled and the list 3 slot is empty, the list 3 table remains and
                    // list 4 is skipped.
                    bool result = false;
                    if (heroTypeInfoTable.heroEquipmentList2.Count > this._heroEquipmentVoucherTable.equipmentGrade - 1)
                    {
                        result = this.SetHeroEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2.ElementAt(this._heroEquipmentVoucherTable.equipmentGrade - 1));
                    }
                    if (result && heroTypeInfoTable.heroEquipmentList3.Count > this._heroEquipmentVoucherTable.equipmentGrade - 1)
                    {
                        result = this.SetHeroEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3.ElementAt(this._heroEquipmentVoucherTable.equipmentGrade - 1));
                    }
                    if (result && heroTypeInfoTable.heroEquipmentList4.Count > this._heroEquipmentVoucherTable.equipmentGrade - 1)
                    {
                        result = this.SetHeroEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4.ElementAt(this._heroEquipmentVoucherTable.equipmentGrade - 1));
                    }
                }
            }
        }

        /// <summary>
        /// Re-resolves the product table, the discount and the price, then updates the click
        /// action, the colours, the texts and the button state. It is called from Init and can be
        /// called again to redraw the entry.
        /// </summary>
        public void RefreshEquipment()
        {
            if (this._isEquipment)
            {
                // Clearing the voucher table marks this entry as real equipment for the later
                // nullness checks in SetEquipProperty, SetColor and OnClickUpgradeItemButton.
                this._heroEquipmentVoucherTable = null;
                this.heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(this._productTableId);
                // The event id is taken from the general discount event, while the rate is read
                // per weapon or armor category below.
                this._eventId = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, false, null, 1).eventId;
                if (this.heroEquipmentProductTable.isWeapon)
                {
                    this._weaponDiscountRate = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, false, "hero_weapon", 1).rate;
                }
                else
                {
                    this._armorDiscountRate = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, false, "hero_armor", 1).rate;
                }
                // Only one of the two rates is set for a given product, so Max picks that one.
                // Example: weapon rate 20 and armor rate 0 pass 20 to CalcDiscountedValue with the
                // base gem price.
                this._discountedPrice = EventManager.instance.CalcDiscountedValue(this.heroEquipmentProductTable.priceGem, Mathf.Max(this._weaponDiscountRate, this._armorDiscountRate));
            }
            else
            {
                RefreshEquipmentVoucher();
            }
            if (this._canEquip)
            {
                // UIButtonMessage calls the method named here when the entry is clicked, so
                // tapping the entry previews it when it can be equipped. Otherwise the tap shows
                // the cannot-equip message.
                base.GetComponent<UIButtonMessage>().functionName = "PreviewEquipment";
                equipButton.GetComponent<BoxCollider>().enabled = true;
                equipButton.GetComponentInChildren<UILabel>().text = LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_Equip);
            }
            else
            {
                base.GetComponent<UIButtonMessage>().functionName = "CannotEquipMessage";
                equipButton.GetComponent<BoxCollider>().enabled = false;
                equipButton.GetComponentInChildren<UILabel>().text = LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_CannotEquip);
            }
            this.SetColor(this._canEquip);
            // Colours and the equip button are set even when nothing resolved, but labels and
            // state need a product table or a voucher table.
            if (this.heroEquipmentProductTable == null && this._heroEquipmentVoucherTable == null)
            {
                return;
            }
            SetEquipProperty();
            SetEquipmentState();
        }

        /// <summary>
        /// Assigns the table for id through the property. Returns true only when the table exists
        /// and the hero already has equipment in that table's slot type. The voucher walk in
        /// RefreshEquipmentVoucher uses this result to decide whether to try the next list.
        /// </summary>
        private bool SetHeroEquipmentProductTable(string id)
        {
            this.heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(id);
            if (this.heroEquipmentProductTable == null)
            {
                return false;
            }
            if (this._heroObject.slotEquipmentList.ContainsKey(this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills name, thumbnail, stat text, background sprite and the label layout. The texts come
        /// from the voucher table for vouchers and from the product table otherwise.
        /// </summary>
        private void SetEquipProperty()
        {
            if (!this._isEquipment)
            {
                // The GameObject is renamed to the table id, which gives each list entry a name
                // tied to its table.
                base.gameObject.name = this._heroEquipmentVoucherTable.id.ToString();
                this.equipmentName.text = this._heroEquipmentVoucherTable.name;
                this.equipmentImage.mainTexture = this._heroEquipmentVoucherTable.thumbnail;
            }
            else
            {
                base.gameObject.name = this._heroEquipmentProductTable.id.ToString();
                this.equipmentName.text = this._heroEquipmentProductTable.name;
                this.equipmentImage.mainTexture = this._heroEquipmentProductTable.thumbnail;
            }
            // Vouchers cannot be upgraded, so the upgrade button is disabled and the stat line is
            // hidden.
            if (this._heroEquipmentVoucherTable != null)
            {
                this.upgradeButton.GetComponent<UIImageButton>().isEnabled = false;
                this.equipmentStat.text = string.Empty;
                this.equipmentStat.gameObject.SetActive(false);
            }
            else
            {
                this.upgradeButton.GetComponent<UIImageButton>().isEnabled = true;
                this.equipmentStat.text = this._heroEquipmentObject.currentWingStatText;
                this.equipmentStat.gameObject.SetActive(true);
            }
            string equipmentBgName = string.Empty;
            if (this._heroEquipmentProductTable != null)
            {
                equipmentBgName = this._heroEquipmentProductTable.equipmentBgName;
            }
            else
            {
                equipmentBgName = this._heroEquipmentVoucherTable.equipmentBgName;
            }
            this.equipmentBackground.spriteName = equipmentBgName;
            // Wings use a separate name and bonus label, the manage text on the upgrade button,
            // and a grade-based background. The grade background overrides the sprite set just
            // above.
            if (this._heroEquipmentObject != null && this._heroEquipmentObject.isWing)
            {
                this.upgradeLabel.text = LocalizationTable.instance.GetString(LocalizationType.EquipButton_Manage);
                this.equipmentName.gameObject.SetActive(false);
                this.bonusLabel.gameObject.SetActive(false);
                this.wingEquipmentName.gameObject.SetActive(true);
                this.wingBonusLabel.gameObject.SetActive(true);
                this.wingEquipmentName.text = this.equipmentName.text;
                this.wingBonusLabel.text = this._heroEquipmentObject.currentWingStatText;
                this.equipmentBackground.spriteName = HeroWing.GetGradeSpriteName(this._heroEquipmentObject);
            }
            else
            {
                this.upgradeLabel.text = LocalizationTable.instance.GetString(LocalizationType.Item_Upgrade);
                this.equipmentName.gameObject.SetActive(true);
                this.bonusLabel.gameObject.SetActive(true);
                // The bonus shows final damage for weapons and final HP for other equipment. It is
                // left unchanged when there is no equipment object or table.
                if (this._heroEquipmentObject != null && this._heroEquipmentObject.heroEquipmentProductTable != null)
                {
                    if (this._heroEquipmentObject.heroEquipmentProductTable.isWeapon)
                    {
                        this.bonusLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_DamageData), this._heroEquipmentObject.GetFinalDamage(false).ToString());
                    }
                    else
                    {
                        this.bonusLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_HPData), this._heroEquipmentObject.GetFinalHp(false).ToString());
                    }
                }
                this.wingEquipmentName.gameObject.SetActive(false);
                this.wingBonusLabel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Chooses between the inventory and shop button sets using the window's showInventory
        /// flag. It decides whether to show the buy button or the equipped label, then fills in the
        /// discount badge and price in shop mode, or the upgrade level and the wing event badge in
        /// inventory mode.
        /// </summary>
        private void SetEquipmentState()
        {
            HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
            this.inventoryButtons.SetActive(window.showInventory);
            this.shopButtons.SetActive(!window.showInventory);
            this.buyButton.SetActive(true);
            this.equippedLabel.SetActive(false);
            if (this.heroEquipmentProductTable != null)
            {
                for (int i = 0; i < this._heroObject.slotEquipmentList.Count; i++)
                {
                    // Counts as equipped when the hero already has equipment in this slot with the
                    // same grade. In that case the buy button is replaced by the equipped label.
                    if (window.orgHeroObject.slotEquipmentList.ContainsKey(this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType) && this.heroEquipmentProductTable.grade == window.orgHeroObject.slotEquipmentList[this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType].heroEquipmentProductTable.grade)
                    {
                        this.buyButton.SetActive(false);
                        this.equippedLabel.SetActive(true);
                        break;
                    }
                }
            }
            else
            {
                // Vouchers that did not resolve to a product table cannot be bought.
                this.buyButton.SetActive(false);
            }
            if (this.shopButtons.activeSelf)
            {
                this.discountEventGo.SetActive(false);
                // The weapon rate is checked first. Because only one rate is set per product, the
                // badge shows whichever discount applies.
                if (this._weaponDiscountRate > 0)
                {
                    this.discountEventGo.SetActive(true);
                    this.discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), this._weaponDiscountRate);
                }
                else if (this._armorDiscountRate > 0)
                {
                    this.discountEventGo.SetActive(true);
                    this.discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), this._armorDiscountRate);
                }
                this.gemPriceLabel.text = this._discountedPrice.ToString();
                // The price turns red when the player's gems fall short. Example: price 150 with
                // 100 gems shows red, and 100 with 100 gems shows white.
                if (this._discountedPrice <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
                {
                    this.gemPriceLabel.color = Color.white;
                }
                else
                {
                    this.gemPriceLabel.color = Color.red;
                }
                this.upgradeLevelGo.SetActive(false);
            }
            else
            {
                // Owned items show their upgrade level as "+N", for example "+3" for level 3, and
                // hide the badge at level 0.
                if (this._itemInfo.heroEquipmentObject.upgradeLevel > 0)
                {
                    this.upgradeLevelGo.SetActive(true);
                    this.upgradeLevelLabel.text = "+" + this._itemInfo.heroEquipmentObject.upgradeLevel.ToString();
                }
                else
                {
                    this.upgradeLevelGo.SetActive(false);
                }
                string eventId;
                int wingGrade;
                // For wings, the event badge is shown only while HeroWing reports an active
                // stat-change event; the event id and grade it returns are not used here.
                if (this._heroEquipmentObject != null && this._heroEquipmentObject.isWing && Player.Hero.HeroWing.GetChangeStatEventInfo(out eventId, out wingGrade))
                {
                    this.wingStatChangeDiscountEventGo.SetActive(true);
                    this.wingStatChangeDiscountEventLabel.text = LocalizationTable.instance.GetString(LocalizationType.Event_Event);
                }
                else
                {
                    this.wingStatChangeDiscountEventGo.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Greys out the whole entry when it cannot be equipped and uses white otherwise. It then
        /// resets the upgrade button, the selection image, the equipped label and the breakdown
        /// button, so those parts keep their own colours over the blanket tint. The parameter
        /// shadows the field of the same name.
        /// </summary>
        private void SetColor(bool _canEquip)
        {
            if (_canEquip)
            {
                this.SetColor(base.gameObject, Color.white);
                this.backgroundImage.color = new Color(0.8235294f, 0.8392157f, 0.8509804f);
            }
            else
            {
                this.SetColor(base.gameObject, new Color(0.5f, 0.5f, 0.5f, 1f));
            }
            // The upgrade button is greyed for vouchers, which matches the button being disabled
            // in SetEquipProperty.
            if (this._heroEquipmentVoucherTable != null)
            {
                this.SetColor(this.upgradeButton, new Color(0.5f, 0.5f, 0.5f, 1f));
            }
            else
            {
                this.SetColor(this.upgradeButton, Color.white);
            }
            this.selectEquipmentImage.color = this._selectEquipmentColor;
            this.equippedLabel.GetComponent<UILabel>().color = this._selectEquipmentColor;
            this.SetColor(this.breakdownButton, Color.white);
        }

        /// <summary>
        /// Applies one colour to every sprite, label and texture under go. The true argument
        /// includes inactive children, so hidden parts already carry the colour when they are
        /// shown.
        /// </summary>
        public void SetColor(GameObject go, Color color)
        {
            UISprite[] sprites = go.GetComponentsInChildren<UISprite>(true);
            foreach (UISprite uisprite in sprites)
            {
                uisprite.color = color;
            }
            UILabel[] labels = go.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel uilabel in labels)
            {
                uilabel.color = color;
            }
            UITexture[] textures = go.GetComponentsInChildren<UITexture>(true);
            foreach (UITexture uitexture in textures)
            {
                uitexture.color = color;
            }
        }

        /// <summary>
        /// Called by name through UIButtonMessage when an equippable entry is clicked. It clears
        /// the selection on every entry in the window's grid, then asks the window to preview this
        /// product and marks this entry selected.
        /// </summary>
        [SkipRename]
        private void PreviewEquipment()
        {
            if (heroEquipmentProductTable == null)
            {
                return;
            }
            HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
            if (window == null)
            {
                return;
            }
            // Each child of the grid is expected to carry a HeroEquipmentComponent; this loop
            // deselects all of them before one is selected.
            for (int i = 0; i < window.itemListGrid.transform.childCount; i++)
            {
                GameObject go = window.itemListGrid.transform.GetChild(i).gameObject;
                if (go != null)
                {
                    go.GetComponent<HeroEquipmentComponent>().RefreshSelectEquipmentImage();
                }
            }
            if (this._isEquipment)
            {
                window.PriviewHeroEquipment(this.heroEquipmentProductTable);
                this.isClick = true;
            }
            else if (this._heroEquipmentVoucherTable != null && this._heroEquipmentVoucherTable.heroGrade == this._heroObject.heroProductTable.grade)
            {
                window.PriviewHeroEquipment(this.heroEquipmentProductTable);
                this.isClick = true;
            }
            if (this.heroEquipmentProductTable.isWeapon)
            {
                if (Base.Settings.instance.sound)
                {
                    AudioController.Play("Equipment_Weapon");
                }
            }
            else if (Base.Settings.instance.sound)
            {
                AudioController.Play("Equipment_Armor");
            }
        }

        public void RefreshSelectEquipmentImage()
        {
            this.isClick = false;
        }

        [SkipRename]
        private void OnClickEquipItem()
        {
            if (this._heroObject != null && this._heroObject.isOnlyTermGrowthHeroType)
            {
                long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(this._heroObject.term_end_ts);
                if (remainingTime <= 0L)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero1), 5f);
                    return;
                }
            }
            if (this.heroEquipmentProductTable == null)
            {
                return;
            }
            if (this._heroObject.slotEquipmentList.ContainsKey(this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType))
            {
                EquipPopup();
            }
            else
            {
                Equip(null);
            }
            // The sound plays as soon as the click is handled, even while a confirmation popup is
            // still waiting.
            if (Base.Settings.instance.sound)
            {
                AudioController.Play("EquipItems");
            }
        }

        [SkipRename]
        private void CannotEquipMessage()
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CannotEquip), 5f);
        }

        [SkipRename]
        private void OnClickPurchaseButton()
        {
            if (this._heroObject != null && this._heroObject.isOnlyTermGrowthHeroType)
            {
                long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(this._heroObject.term_end_ts);
                if (remainingTime <= 0L)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero1), 5f);
                    return;
                }
            }
            if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= this._discountedPrice)
            {
                BuyPopup(BasePopup.ResourceType.GEM);
            }
            else
            {
                PopupHelper.instance.NeedGemPopup();
            }
        }

        /// <summary>
        /// First buy confirmation, showing the name and the discounted price. The name is cut at
        /// the first backslash, so only the text before it is shown. Confirming leads to ConfirmBuy
        /// and cancelling clears all popups.
        /// </summary>
        public void BuyPopup(BasePopup.ResourceType resourceType)
        {
            TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
            initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_BuywithGemTitle);
            initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipPopup_BuywithGemequipedNone), this.heroEquipmentProductTable.name.Split(new char[]
            {
                '\\'
            })[0], this._discountedPrice);
            initArguments.resourceType = BasePopup.ResourceType.GEM;
            initArguments.firstButtonText = this._discountedPrice.ToString();
            initArguments.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.ConfirmBuy);
            initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuCancel);
            initArguments.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.CancelBuy);
            PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Second step of the purchase. It dequeues the first popup; if the slot is empty it buys
        /// at once, otherwise it warns about replacing the equipped item and continues to Confirm.
        /// </summary>
        private void ConfirmBuy(object arg)
        {
            PopupManager.instance.Dequeue();
            HeroEquipSlotType slotType = this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
            if (this._heroObject.slotEquipmentList.ContainsKey(slotType))
            {
                TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_BuywithGemTitle);
                initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_BuywithGemequipedLow);
                initArguments.resourceType = BasePopup.ResourceType.GEM;
                initArguments.firstButtonText = this._discountedPrice.ToString();
                initArguments.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.Confirm);
                initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuCancel);
                initArguments.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.CancelBuy);
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
            }
            else
            {
                this.Buy(null);
            }
        }

        /// <summary>
        /// Third step, reached only when the slot is occupied, so the indexer finds an entry. A
        /// higher-grade equipped item gets one more warning before Buy; otherwise Buy runs
        /// directly.
        /// </summary>
        private void Confirm(object arg)
        {
            PopupManager.instance.Dequeue();
            HeroEquipSlotType slotType = this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
            if (this._heroObject.slotEquipmentList[slotType].heroEquipmentProductTable.grade > this.heroEquipmentProductTable.grade)
            {
                TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_BuywithGemTitle);
                initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_BuywithGemequipedHigh);
                initArguments.resourceType = BasePopup.ResourceType.GEM;
                initArguments.firstButtonText = this._discountedPrice.ToString();
                initArguments.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.Buy);
                initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuCancel);
                initArguments.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.CancelBuy);
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
            }
            else
            {
                this.Buy(null);
            }
        }

        /// <summary>
        /// Completes a purchase. It clears all popups, sends the buy log with the event id, deducts
        /// the discounted gems locally and records gem use and the weapon or armor purchase for
        /// tracking. It then equips through the window, refreshes the equipped and shop lists and
        /// adds one to the equip achievement count.
        /// </summary>
        private void Buy(object arg)
        {
            PopupManager.instance.Clear();
            NetworkManager.instance.RequestActionLogHeroEquipmentBuy(this._heroObject, this.heroEquipmentProductTable.id, this._eventId);
            Main.instance.myPlayerDataManager.playerData.basicData.UseGem(this._discountedPrice);
            FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_HERO_ITEM, this._discountedPrice, null);
            if (this.heroEquipmentProductTable.isWeapon)
            {
                FiveRocksManager.instance.TrackBuyHeroWeapon(this._heroObject.heroProductTable.heroType, this.heroEquipmentProductTable.grade, this.heroEquipmentProductTable.equipment, this._heroObject.heroProductTable.grade, Main.instance.myPlayerDataManager.playerData.basicData.level);
            }
            else
            {
                FiveRocksManager.instance.TrackBuyHeroArmor(this._heroObject.heroProductTable.heroType, this.heroEquipmentProductTable.grade, this.heroEquipmentProductTable.equipment, this._heroObject.heroProductTable.grade, Main.instance.myPlayerDataManager.playerData.basicData.level);
            }
            Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
            HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
            window.EquipHeroEquipment(this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType, this._heroEquipmentObject);
            window.SetEquippedList();
            window.CreateEquipmentShopList();
            Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroEquip", 1);
        }

        private void CancelBuy(object arg)
        {
            PopupManager.instance.Clear();
        }

        /// <summary>
        /// First equip confirmation for an occupied slot. Confirming leads to EquipConfirm and
        /// cancelling clears all popups.
        /// </summary>
        public void EquipPopup()
        {
            TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
            initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_Title);
            initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_LowerEquippedDesc);
            initArguments.resourceType = BasePopup.ResourceType.NONE;
            initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_EquipOk);
            initArguments.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.EquipConfirm);
            initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuCancel);
            initArguments.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.EquipCancel);
            PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Dequeues the first popup. If the equipped item has a higher grade than this one it asks
        /// again before Equip; otherwise it equips at once.
        /// </summary>
        private void EquipConfirm(object arg)
        {
            PopupManager.instance.Dequeue();
            HeroEquipSlotType slotType = this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
            if (this._heroObject.slotEquipmentList.ContainsKey(slotType) && this._heroObject.slotEquipmentList[slotType].heroEquipmentProductTable.grade > this.heroEquipmentProductTable.grade)
            {
                TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_Title);
                initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_HigherEquippedDesc);
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.EquipPopup_EquipOk);
                initArguments.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.Equip);
                initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuCancel);
                initArguments.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.EquipCancel);
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
            }
            else
            {
                this.Equip(null);
            }
        }

        /// <summary>
        /// Finishes equipping an owned item. It clears popups, re-resolves a voucher into a product
        /// table so the slot type is known, removes the item from the inventory, logs the equip,
        /// puts the equipment in the hero's slot and updates the displayed hero parts. It then
        /// reports success, counts the achievement and refreshes the window before removing this
        /// entry from the list.
        /// </summary>
        private void Equip(object arg)
        {
            PopupManager.instance.Clear();
            this.RefreshEquipmentVoucher();
            HeroEquipSlotType slotType = this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
            Main.instance.myPlayerDataManager.playerData.inventoryData.RemoveItem(this._itemId);
            HeroObject orgHeroObject = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>().orgHeroObject;
            NetworkManager.instance.RequestActionLogHeroEquipmentEquip(orgHeroObject, this._itemId);
            if (orgHeroObject != null)
            {
                orgHeroObject.EquipmentSlot(slotType, this._heroEquipmentObject);
                // The BACK2 slot also sends a request that marks the hero's wing as visible.
                if (slotType == HeroEquipSlotType.BACK2)
                {
                    HeroWing.RequestActionLogWingVisible(orgHeroObject.id, true);
                }
            }
            if (orgHeroObject.compHeroObject != null && this.heroEquipmentProductTable != null)
            {
                // The displayed hero changes its parts using the resource table named by the
                // product's resourceId.
                HeroEquipmentResourceTable heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(this.heroEquipmentProductTable.resourceId);
                if (heroEquipmentResourceTable != null)
                {
                    orgHeroObject.compHeroObject.ChangeParts(slotType, heroEquipmentResourceTable);
                }
            }
            NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_EquipComplete), this.heroEquipmentProductTable.name.Split(new char[]
            {
                '\\'
            })[0]), 5f);
            Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroEquip", 1);
            Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
            HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
            if (window != null)
            {
                window.RefreshHeroEquipmentsAndItemList(this.heroEquipmentProductTable, false);
                window.EquipHeroEquipment(this.heroEquipmentProductTable.heroEquipmentResourceTable.slotType, this._heroEquipmentObject);
                this.DeleteItem();
            }
        }

        private void EquipCancel(object arg)
        {
            PopupManager.instance.Clear();
        }

        /// <summary>
        /// Opens the breakdown popup with this component, the voucher table, the equipment object
        /// and the inventory id. The upgrade level is passed only when an equipment object exists.
        /// </summary>
        [SkipRename]
        public void OnClickBreakdownButton()
        {
            HeroEquipmentBreakdownPopup.InitArgs initArgs = new HeroEquipmentBreakdownPopup.InitArgs();
            initArgs.heroEquipmentComponent = this;
            initArgs.heroEquipmentVoucherTable = this._heroEquipmentVoucherTable;
            initArgs.heroEquipmentObject = this._heroEquipmentObject;
            initArgs.itemId = this._itemId;
            if (this._heroEquipmentObject != null)
            {
                initArgs.upgradeLv = this._heroEquipmentObject.upgradeLevel;
            }
            PopupManager.instance.Enqueue<HeroEquipmentBreakdownPopup>(initArgs, BasePopup.PopupType.NORMAL);
        }

        [SkipRename]
        public void OnClickUpgradeItemButton()
        {
            if (this._heroEquipmentVoucherTable != null)
            {
                NguiController.instance.SystemMessage("강화가 불가능합니다.", 5f);
                return;
            }
            if (this._heroEquipmentObject.isWing)
            {
                HeroEquipmentUnequipPopup.InitArguments unequipInitArgs = new HeroEquipmentUnequipPopup.InitArguments();
                unequipInitArgs.heroEquipmentObject = this._heroEquipmentObject;
                unequipInitArgs.isWeapon = false;
                unequipInitArgs.heroId = this._heroObject.id;
                HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs = new HeroEquipmentUpgradePopup.InitArguments();
                upgradeInitArgs.heroEquipmentObject = this._heroEquipmentObject;
                upgradeInitArgs.itemId = this._itemId;
                upgradeInitArgs.heroId = this._heroObject.id;
                HeroEquipmentManagePopup.InitArguments manageInitArgs = new HeroEquipmentManagePopup.InitArguments();
                manageInitArgs.disarmInitArgs = unequipInitArgs;
                manageInitArgs.upgradeInitArgs = upgradeInitArgs;
                manageInitArgs.buttonLayout = HeroEquipmentManagePopup.ButtonLayout.WingTwoButtons;
                manageInitArgs.inventoryId = this._itemId;
                PopupManager.instance.Enqueue<HeroEquipmentManagePopup>(manageInitArgs, BasePopup.PopupType.NORMAL);
                return;
            }
            if (!this._heroEquipmentObject.isMaxUpgradeLevel)
            {
                HeroEquipmentUpgradePopup.InitArguments upgradeInitArgs = new HeroEquipmentUpgradePopup.InitArguments();
                upgradeInitArgs.heroEquipmentObject = this._heroEquipmentObject;
                upgradeInitArgs.itemId = this._itemId;
                PopupManager.instance.Enqueue<HeroEquipmentUpgradePopup>(upgradeInitArgs, BasePopup.PopupType.NORMAL);
                return;
            }
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Item_NoMoreUpgrade), 5f);
        }

        /// <summary>
        /// Removes this entry's GameObject and item info from the management window, then refreshes
        /// its item list. Nothing happens if the window is not open.
        /// </summary>
        public void DeleteItem()
        {
            HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
            if (window != null)
            {
                window.DeleteItem(base.gameObject, this._itemInfo);
                window.RefreshItemList();
            }
        }
    }
}
