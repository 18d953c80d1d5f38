/*
 * Shows one guardian hero offered in the guild shop and runs its purchase. Init takes a shop
 * record, looks up the hero's product table, builds a preview model and fills the stat labels,
 * skill icons and the guild's star and gem balances. The purchase click splits the star price into
 * stars the guild can pay and a shortfall covered by gems, then opens a two-button confirm popup.
 * Confirming rechecks slot space and gem balance before sending the hire request, and the response
 * adds the guardian, deducts the resources and closes the popup and the window. The click stores
 * the split in fields, so the confirm and the response must come after it.
 */
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player.Guild;
using Player.Hero;
using Player.Skill;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class GuildHeroInfoWindow : BaseWindow
    {
        /// <summary>
        /// Argument expected by Init; any other argument type makes Init return right after the
        /// base call.
        /// </summary>
        public class InitArguments
        {
            public GuildGuardianShopTableRecord guardianRecord;
        }
 
        public GameObject heroModel;
        public UILabel guildStarLabel;
        public UILabel guildGemLabel;
        public UILabel heroNameLabel;
        public UILabel heroLevelLabel;
        public UILabel heroHpLabel;
        public UILabel heroAttackLabel;
        public UILabel heroAttackTypeLabel;
        public UILabel heroPriceLabel;
        public UITexture passiveSkillIcon;
        public UITexture activeSkillIcon;
 
        /// <summary>
        /// Preview hero built in Init and destroyed in Close; its active and passive skill tables
        /// drive both the icons and the tooltips.
        /// </summary>
        private GuardianHeroObject _guardianHeroObject;
        private GuildGuardianShopTableRecord _shopTableRecord;
        /// <summary>
        /// Star price copied from the shop record, shown on the price label and used for the
        /// purchase split.
        /// </summary>
        private    int _guardianPriceInStar;
        /// <summary>
        /// Set by OnClickGuildHeroPurchaseButton and deducted locally only when the hire response
        /// succeeds.
        /// </summary>
        private int _usedStar;
        private int _usedGem;
        /// <summary>
        /// Stars the guild lacks at click time; it is also sent to the server with the hire
        /// request.
        /// </summary>
        private int _insufficientStar;
 
        //== IBaseWindowInterface implementation
 
        /// <summary>
        /// Override method for base windows
        /// </summary>
        /// <param name="windowInitArg">Object that has argument for base window init.</param>
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
 
            // With no InitArguments nothing is looked up or built, and the labels keep their
            // prefab text.
            InitArguments initArg = windowInitArg as InitArguments;
            if (initArg == null) {
                return;
            }
            _shopTableRecord = initArg.guardianRecord;
            // A missing product table also stops Init before the preview hero and the labels are
            // set.
            var heroProductTable = HeroTable.instance.GetHeroProductTable(_shopTableRecord.heroType);
            if (heroProductTable == null) {
                return;
            }
            _guardianPriceInStar = _shopTableRecord.priceStar;
            // make hero
            _guardianHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIGuardianHero(heroModel, heroProductTable, heroProductTable.heroType, true);
            // text
            heroNameLabel.text = heroProductTable.name;
            // The label's own text serves as the format string, so it must still hold its
            // placeholder when Init runs.
            heroLevelLabel.text = string.Format(heroLevelLabel.text, heroProductTable.level);
            heroHpLabel.text = string.Format(heroHpLabel.text, heroProductTable.hp);
            heroAttackLabel.text = string.Format(heroAttackLabel.text, heroProductTable.attackDamage);
            heroPriceLabel.text =  _guardianPriceInStar.ToString();
            // Only a range above 1 counts as ranged; a range of exactly 1f reads as melee.
            string attackRangeString = heroProductTable.attackRange > 1f ? LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Range) : LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Melee);
            // Any non-zero splash range reads as splash, and only zero reads as single-target.
            string attackDamageTypeString = heroProductTable.splashDamageRange != 0 ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle);
            heroAttackTypeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroAttackType), attackRangeString, attackDamageTypeString);
 
            // skils
            if (_guardianHeroObject.currentHeroActiveSkillTable != null) {
                // The icon's parent is toggled so the whole skill slot hides when the hero has no
                // such skill.
                activeSkillIcon.transform.parent.gameObject.SetActive(true);
                activeSkillIcon.mainTexture = _guardianHeroObject.currentHeroActiveSkillTable.iconTexture;
            } else {
                activeSkillIcon.transform.parent.gameObject.SetActive(false);
            }
            if (_guardianHeroObject.currentHeroPassiveSkillTable != null) {
                passiveSkillIcon.transform.parent.gameObject.SetActive(true);
                passiveSkillIcon.mainTexture = _guardianHeroObject.currentHeroPassiveSkillTable.iconTexture;
            } else {
                passiveSkillIcon.transform.parent.gameObject.SetActive(false);
            }
 
            // my gem/star
            GuildData guildData = Controller.Main.instance.myPlayerDataManager.playerData.guildData;
            guildGemLabel.text = guildData.guildGem.ToString();
            guildStarLabel.text = guildData.guildStar.ToString();
 
            // hero price : red
            if (guildData.guildStar < _guardianPriceInStar) {
                // Red when the guild holds fewer stars than the price; an equal balance stays
                // white. Gems are not considered here.
                heroPriceLabel.color = new Color(1.0f, 0, 0);
            } else {
                heroPriceLabel.color = new Color(1.0f, 1.0f, 1.0f);
            }
        }
 
        /// <summary>
        /// Close this window.
        /// </summary>
        public override void Close()
        {
            base.Close();
            _guardianHeroObject.DestroyHeroGo();
            _guardianHeroObject = null;
        }
 
        public override void BackButton()
        {
            base.BackButton();
        }
        //== IBaseWindowInterface implementation
 
        //== Event handler
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGuildHeroPurchaseButton()
        {
            // Reset on every click so a shortfall from an earlier click does not carry over.
            _usedStar    = 0;
            _usedGem      = 0;
            _insufficientStar = 0;
 
            int myStar = Controller.Main.instance.myPlayerDataManager.playerData.guildData.guildStar;
 
            // insufficient star.
            int sub = myStar - _guardianPriceInStar;
            if (sub < 0) {
                _insufficientStar = Math.Abs(sub);
            }
 
            _usedStar = _guardianPriceInStar - _insufficientStar;
            _usedGem = _insufficientStar * ConfigDataTable.instance.starToGem[0];
 
            TwoButtonPopup.InitArguments initArg = new TwoButtonPopup.InitArguments();
            initArg.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildHeroTemple_PurchaseTitle);
            initArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildHeroTemple_PurchaseConfirm), _guardianHeroObject.heroName);
            string firstButtonText = string.Empty;
            // When stars are short the button shows the gem cost, wrapped in red color markup if
            // the gem balance is too low; the popup still opens either way.
            if (_insufficientStar > 0) {
                if (Controller.Main.instance.myPlayerDataManager.playerData.guildData.guildGem < _usedGem) {
                    firstButtonText = "[FF0000]" + _usedGem.ToString() + "[-]";
                } else {
                    firstButtonText = _usedGem.ToString();
                }
                initArg.resourceType = BasePopup.ResourceType.GEM;
            } else {
                firstButtonText = _guardianPriceInStar.ToString();
                initArg.resourceType = BasePopup.ResourceType.STAR;
            }
 
            // Both the close and the second button only dequeue the popup, so nothing is bought.
            initArg.closeButtonClilckHandler = ((arg) => { PopupManager.instance.Dequeue(); });
            initArg.closeButtonArg = null;
 
            initArg.firstButtonArg = null;
            // Confirming runs ProceedGuardianHeroPurchase with the amounts stored by this click.
            initArg.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(this.ProceedGuardianHeroPurchase);
            initArg.firstButtonText = firstButtonText;
 
            initArg.secondButtonArg = null;
            initArg.secondButtonClickHandler =  ((arg) => { PopupManager.instance.Dequeue(); });
            initArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GlobalLanguagePopupYesNo_No);
 
            PopupManager.instance.Enqueue<TwoButtonPopup>(initArg, BasePopup.PopupType.NORMAL);
        }
 
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }
 
        //== Event handler
 
        private void ProceedGuardianHeroPurchase(object arg)
        {
            // Slot space is checked at confirm time; a full guild closes the popup and shows a
            // message instead of sending a request.
            if (Controller.Main.instance.myPlayerDataManager.playerData.guildData.isGuardianHeroFull) {
                PopupManager.instance.Dequeue();
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildHeroInfo_SlotIsFull), 5f);
                return;
            }
 
            // lack resource
            if (Controller.Main.instance.myPlayerDataManager.playerData.guildData.guildGem < _usedGem) {
                PopupManager.instance.Dequeue();
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildHeroInfo_InsufficientGem), 5f);
                return;
            }
 
            // The shop id and the star shortfall go to the server; ResponseGuildTownGuardianHire
            // receives the result.
            Manager.NetworkManager.instance.RequestGuildTownGuardianHire(ResponseGuildTownGuardianHire, _shopTableRecord.shopId, _insufficientStar);
        }
 
        private void ResponseGuildTownGuardianHire(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            // On a server error the method returns before any guild or hero data changes.
            if (errorType != ServerErrorType.NONE) {
                Manager.NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }
 
            // message
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_BuyConfirm), 5f);
 
            GuildData guildData = Controller.Main.instance.myPlayerDataManager.playerData.guildData;
 
            // add guardian hero
            GuildData.GuardianInfo guardianInfo = new GuildData.GuardianInfo();
            // Fields missing from the response keep their defaults, and the guardian is added to
            // guild data regardless.
            if (dic.ContainsKey("hired_guardian")) {
                Dictionary<string, object> gInfo = dic.GetObject("hired_guardian") as Dictionary<string, object>;
                if (gInfo != null) {
                    if (gInfo.ContainsKey("UID")) {
                        guardianInfo.uid = gInfo.GetString("UID");
                    }
                    if (gInfo.ContainsKey("PID")) {
                        guardianInfo.pid = gInfo.GetString("PID");
                    }
                    if (gInfo.ContainsKey("EXP")) {
                        guardianInfo.exp = gInfo.GetInt("EXP");
                    }
                }
            }
            guildData.AddGuardian(guardianInfo);
 
            HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
            // A hero object is created from the returned uid and pid so the hero data holds the
            // new guardian too.
            heroData.CreateNewGuardianHeroById(guardianInfo.uid, guardianInfo.pid);
 
            // use resource
            guildData.UseGuildGem(_usedGem);
            // Local balances are reduced by the amounts computed at click time, not by values from
            // the response.
            guildData.UseGuildStar(_usedStar);
 
            Manager.FiveRocksManager.instance.TrackUseGemInGuildTown(Manager.FiveRocksManager.GUILD_TOWN_GEM_USE_TYPE.EXCHANGE_STAR,  _usedGem, guildData.memberCount);
            Manager.FiveRocksManager.instance.TrackGuildHeroPurchase(guardianInfo.pid, _guardianPriceInStar);
 
            PopupManager.instance.Dequeue();    // WARNING! : DeQueue popup before pop window
            WindowManager.instance.PopWindow();
        }
 
        //=== Guardian skill tooltip
 
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickFirstSkillButton()
        {
            // The first skill button shows the active skill, and the second button shows the
            // passive one.
            if (_guardianHeroObject.currentHeroActiveSkillTable != null) {
                SkillCommonTable skillTable = _guardianHeroObject.currentHeroActiveSkillTable;
                // The tooltip puts the skill name on the first line and its description on the
                // second.
                ShowTooltip(string.Format("{0}\n{1}", skillTable.name, skillTable.desc));
            }
        }
 
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickSecondSkillButton()
        {
            if (_guardianHeroObject.currentHeroPassiveSkillTable != null) {
                SkillCommonTable skillTable = _guardianHeroObject.currentHeroPassiveSkillTable;
                ShowTooltip(string.Format("{0}\n{1}", skillTable.name, skillTable.desc));
            }
        }
 
        private void ShowTooltip(string tooltipText)
        {
            Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
        }
    }
}
