/*
 * Fills one day cell of a daily login reward calendar. Init picks an icon and tooltip text from
 * the reward type: fixed icon paths for the currencies, and textures from the hero, equipment,
 * experience-stone and boosting tables for the other types. For equipment vouchers it picks the
 * background frame by grade. It then sets the count label, past-day check and dim, current-day
 * highlight and special or VIP tag. For the current day a coroutine reveals the check through the
 * child Animator. ShowToolTip shows the text that Init saved, so Init must run first.
 */
using Player.Basic;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using UnityEngine;
using RenriVo.Manager;
using Player.Hero;
using Player.Boosting.Tables;
using Player.Boosting;
using System.Collections;
using System.Collections.Generic;


namespace RenriVo.GUI.Components.ListComponent
{
    public class DailyLoginRewardComponent : MonoBehaviour
    {
        #region PublicDeclaration
        public UISprite itemBackgroundSprite;
        public UITexture itemTexture;
        public UILabel itemCountLabel;
        public UILabel dayLabel;
        public UITexture vipTexture;
        public UILabel vipLabel;
        public GameObject specialTagGo;
        public GameObject checkTagGo;
        public GameObject vipTagGo;
        public GameObject selectEffectGo;
        public GameObject dimSpriteGo;
        #endregion

        #region PrivateDeclaration
        private DailyLoginRewardTable       _rewardTable;
        /// <summary>
        /// Found by Init and kept disabled until the current-day check effect turns it on.
        /// </summary>
        private Animator                    _animator;
        /// <summary>
        /// Set by Init only when the reward type and its table lookup yield a name; otherwise it
        /// stays null or keeps an earlier value.
        /// </summary>
        private string                      _tooltipText;

        #endregion

        #region PublicMethod
        /// <summary>
        /// day is this cell's day number and currentDay is the day reached; both only matter in how
        /// they compare.
        /// </summary>
        public void Init(DailyLoginRewardTable rewardTable, int day, int currentDay) {
            // GetComponentInChildren also searches this GameObject; the prefab needs an Animator,
            // or the next line throws NullReferenceException.
            _animator = GetComponentInChildren<Animator>();
            _animator.enabled = false;

            _rewardTable = rewardTable;
            // At most one icon source is used: a texture resource path or customTexture, and
            // customTexture wins when both are set.
            string dailyRewardItemTextureName = string.Empty;
            string dailyRewardItemBackgroundSpriteName = "TicketBaseBig_Resource";
            Texture2D customTexture = null;

            this.dayLabel.text = day.ToString();
            // Every tag and effect starts off, so only the ones chosen below end up visible.
            specialTagGo.SetActive(false);
            checkTagGo.SetActive(false);
            vipTagGo.SetActive(false);
            selectEffectGo.SetActive(false);
            dimSpriteGo.SetActive(false);

            // Multiplies the texture's current localScale, so 1.2 turns a scale of 1 into 1.2.
            float textureScaleFactor = 1f;
            switch (rewardTable.rewardType) {
                case DailyLoginRewardType.GOLD: {
                        dailyRewardItemTextureName = "Icon/Result/GoldNoTrim";
                        _tooltipText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.Resource_Gold);
                        break;
                    }
                case DailyLoginRewardType.NECTAR: {
                        dailyRewardItemTextureName = "Icon/Result/NectarNoTrim";
                        _tooltipText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.Resource_Nectar);
                        break;
                    }
                case DailyLoginRewardType.AETHER: {
                        dailyRewardItemTextureName = "Icon/Result/AetherNoTrim";
                        _tooltipText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.Resource_Aether);
                        break;
                    }
                case DailyLoginRewardType.GEM: {
                        dailyRewardItemTextureName = "Icon/Result/GemNoTrim";
                        _tooltipText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.Resource_Gem);
                        break;
                    }
                case DailyLoginRewardType.HERO_VOUCHER: {
                        // If no voucher table is found, customTexture stays null and the icon is
                        // hidden below.
                        HeroSummonVoucherTable vacherTable = HeroTable.instance.GetHeroSummonVoucherTable(rewardTable.resourceId);
                        if( vacherTable != null ) {
                            customTexture = vacherTable.thumbnail;
                            _tooltipText = vacherTable.inboxName;
                        }
                        break;
                    }
                case DailyLoginRewardType.HERO_GIFT: {
                        HeroProductTable voucherProductTable = HeroTable.instance.GetHeroProductTableFromId(rewardTable.resourceId);
                        if (voucherProductTable != null) {
                            customTexture = voucherProductTable.heroResourceTable.heroFaceTexture;
                            // Hero gifts keep the default ticket frame, which is shown for this
                            // type below.
                            dailyRewardItemBackgroundSpriteName = "TicketBaseBig_Resource";
                            _tooltipText = voucherProductTable.name;

                        }
                        break;
                    }
                case DailyLoginRewardType.WEAPON_VOUCHER:
                // Both equipment voucher types use the same table lookup.
                case DailyLoginRewardType.ARMOR_VOUCHER: {
                        HeroEquipmentVoucherTable voucherEquipmentTable = HeroTable.instance.GetHeroEquipmentVoucherTable(rewardTable.resourceId);
                        // A table without a thumbnail still provides a grade, but the icon stays
                        // empty.
                        if (voucherEquipmentTable != null && voucherEquipmentTable.thumbnail != null) {
                            customTexture = voucherEquipmentTable.thumbnail;
                            _tooltipText = voucherEquipmentTable.inboxName;
                        }
                        // Grade 0 is used when no table exists. Any grade other than BAD, GOOD or
                        // BEST keeps the default frame name.
                        int grade = voucherEquipmentTable != null ? voucherEquipmentTable.equipmentGrade : 0;
                        switch(grade) {
                            case(int)HeroEquipmentData.EquipmentGrade.BAD: {
                                    dailyRewardItemBackgroundSpriteName = "TicketBaseBig_Bad";
                                    break;
                                }
                            case (int)HeroEquipmentData.EquipmentGrade.GOOD: {
                                    dailyRewardItemBackgroundSpriteName = "TicketBaseBig_Good";
                                    break;
                                }
                            case (int)HeroEquipmentData.EquipmentGrade.BEST: {
                                    dailyRewardItemBackgroundSpriteName = "TicketBaseBig_Best";
                                    break;
                                }
                        }
                        break;
                    }
                case DailyLoginRewardType.EXP_STONE: {
                        string spritePath = string.Empty;
                        // Only resource ids "1" to "6" map to an experience-stone level image.
                        switch (rewardTable.resourceId) {
                            case "1": {
                                    spritePath = "GUIImages/HeroExpStone/heroexpstone_lv1";
                                    break;
                                }
                            case "2": {
                                    spritePath = "GUIImages/HeroExpStone/heroexpstone_lv2";
                                    break;
                                }
                            case "3": {
                                    spritePath = "GUIImages/HeroExpStone/heroexpstone_lv3";
                                    break;
                                }
                            case "4": {
                                    spritePath = "GUIImages/HeroExpStone/heroexpstone_lv4";
                                    break;
                                }
                            case "5": {
                                    spritePath = "GUIImages/HeroExpStone/heroexpstone_lv5";
                                    break;
                                }
                            case "6": {
                                    spritePath = "GUIImages/HeroExpStone/heroexpstone_lv6";
                                    break;
                                }
                            default: {
                                    spritePath = string.Empty;
                                    break;
                                }
                        }
                        // Any other id leaves spritePath empty, skips both the texture load and
                        // the name lookup, and leads to a hidden icon.
                        if (!string.IsNullOrEmpty(spritePath)) {
                            customTexture = ResourceManager.instance.LoadResource<Texture2D>(spritePath);
                            HeroExpStoneTable expStoneTable = HeroTable.instance.GetHeroExpStoneTable(rewardTable.resourceId);
                            if (expStoneTable != null) {
                                _tooltipText = expStoneTable.name;
                            }
                        }
                        // Experience stones and boosting coupons are drawn at 1.2 times the icon's
                        // current scale.
                        textureScaleFactor = 1.2f;
                        break;
                    }
                case DailyLoginRewardType.BOOSTING: {
                        string boostingItemTableId = rewardTable.resourceId;
                        BoostingCouponTable boostingTable = BoostingTable.instance.GetBoostingTable(boostingItemTableId);
                        if (boostingTable != null) {
                            customTexture = BoostingTable.instance.GetThumbnail(boostingTable.type);
                            _tooltipText = boostingTable.inboxName;
                        }
                        textureScaleFactor = 1.2f;
                        break;
                    }
            }

            // No icon source means both the icon and its frame are hidden, for example after a
            // failed table lookup or for a type with no case above.
            if (string.IsNullOrEmpty(dailyRewardItemTextureName) && customTexture == null)
            {
                this.itemTexture.gameObject.SetActive(false);
                this.itemBackgroundSprite.gameObject.SetActive(false);
            }
            else
            {
                this.itemTexture.gameObject.SetActive(true);

                // Only equipment vouchers and hero gifts show the ticket frame behind the icon;
                // other types show the bare icon.
                if (rewardTable.rewardType == DailyLoginRewardType.ARMOR_VOUCHER || rewardTable.rewardType == DailyLoginRewardType.WEAPON_VOUCHER || rewardTable.rewardType == DailyLoginRewardType.HERO_GIFT)
                {
                    this.itemBackgroundSprite.gameObject.SetActive(true);
                }
                else
                {
                    this.itemBackgroundSprite.gameObject.SetActive(false);
                }

                if (customTexture != null)
                {
                    this.itemTexture.mainTexture = customTexture;
                }
                else
                {
                    this.itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(dailyRewardItemTextureName);
                }

                // The sprite name is assigned even when the frame is hidden, so turning the frame
                // on later shows the right sprite.
                this.itemBackgroundSprite.spriteName = dailyRewardItemBackgroundSpriteName;
                Vector3 textureScale = itemTexture.transform.localScale;
                textureScale *= textureScaleFactor;
                itemTexture.transform.localScale = textureScale;
            }

            // A count of zero or less hides the count label.
            if (rewardTable.rewardCount > 0)
            {
                itemCountLabel.gameObject.SetActive(true);
                this.itemCountLabel.text = rewardTable.rewardCount.ToString();
            }
            else
            {
                itemCountLabel.gameObject.SetActive(false);
            }
            // With currentDay 3, days 1 and 2 get the check and dim, day 3 gets the highlight and
            // the animated check, and days 4 and later show neither.
            if (day <= currentDay) {
                if (day == currentDay) {
                    this.selectEffectGo.SetActive(true);
                    StartCoroutine(StartCheckEffect());
                } else {
                    this.checkTagGo.SetActive(true);
                    dimSpriteGo.gameObject.SetActive(true);
                }
            } 
            // specialTag takes precedence, so a cell never shows both the special and the VIP tag.
            if(rewardTable.specialTag) {
                this.specialTagGo.SetActive(true);
            } else if( rewardTable.vipGrade > 0 ) {
                this.vipTagGo.SetActive(true);
                string path = string.Empty;
                int vipGrade = rewardTable.vipGrade;
                // Grades outside 1 to 3 leave path empty, so the load below uses only the folder
                // prefix.
                switch(vipGrade) {
                    case 1: {
                            path = "CommonIcon_Vip1_small";
                            break;
                        }
                    case 2: {
                            path = "CommonIcon_Vip2_small";
                            break;
                        }
                    case 3: {
                            path = "CommonIcon_Vip3_small";
                            break;
                        }
                }
                // Both VIP parts are null-checked, so prefabs can omit either one.
                if( vipTexture != null ) {
                    this.vipTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/" + path);
                }
                if (vipLabel != null) {
                    // Shows the multiplier after an x, for example x2 for a multiple of 2.
                    this.vipLabel.text = "x" + rewardTable.vipRewardMultiple;
                }
            }
        }

        /// <summary>
        /// The check tag is activated at zero scale, so it stays invisible until the Animator,
        /// enabled after 0.5 seconds, receives the Check trigger.
        /// </summary>
        IEnumerator StartCheckEffect() {
            checkTagGo.transform.localScale = Vector3.zero;
            checkTagGo.SetActive(true);
            yield return new WaitForSeconds(0.5f);

            _animator.enabled = true;
            _animator.SetTrigger("Check");
        }
        #endregion

        #region ActivatedMethod
        [Beebyte.Obfuscator.SkipRename]
        public void ShowToolTip() {
            // Uses the text chosen in Init with a top-left pivot; it is null if Init found no text
            // on its first run.
            Tooltip.ShowTooltip(_tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
        }
        #endregion
    }
}
