/*
 * Shows one row of the guild daily plunder reward list: a rank or rank range plus the reward item.
 * Awake caches child widgets found by fixed names, and Init reads those caches, so the children
 * must exist under exactly those names. Init shows a medal and a single rank for ranks 1 to 3,
 * otherwise "first~last". It then picks the icon, background sprite and label from the reward
 * type. OnDestroy clears the cached references.
 */
using UnityEngine;

namespace RenriVo.GUI.Components.Guild {
    public class DailyPlunderRewardListItemContents : MonoBehaviour {
        #region Cache
        /// <summary>
        /// 캐시데이터
        /// </summary>
        UISprite csRankSprite;
        UILabel csRankLabel;
        UISprite csItemSprite;
        UITexture csItemTexture;
        UILabel csItemLabel;
        #endregion
        #region ITEM_INIT
        /// <summary>
        /// 초기화
        /// </summary>
        void Awake() {
            // FindChild returns null when no child has that name, so a renamed child in the prefab
            // makes this line throw.
            csRankSprite    = base.transform.FindChild("RankBg").gameObject.GetComponent<UISprite>();
            csRankLabel     = base.transform.FindChild("c_rankLabel").gameObject.GetComponent<UILabel>();
            csItemSprite    = base.transform.FindChild("ItemBg").gameObject.GetComponent<UISprite>();
            csItemTexture   = base.transform.FindChild("ItemTexture").gameObject.GetComponent<UITexture>();
            csItemLabel     = base.transform.FindChild("c_itemName_label").gameObject.GetComponent<UILabel>();
        }
        /// <summary>
        /// 메모리 해지.
        /// </summary>
        void OnDestroy() {
            csRankSprite    = null;
            csRankLabel     = null;
            csItemSprite    = null;
            csItemTexture   = null;
            csItemLabel     = null;
        }
        /// <summary>
        /// 데이터 초기화.
        /// </summary>
        public void Init(Player.Guild.DailyRankingReward csInfo) {
            Player.Hero.HeroEquipmentVoucherTable csEquipment   = null;
            Player.Hero.HeroSummonVoucherTable csHero           = null;
            Player.Hero.HeroExpStoneTable csHeroExpStoneTable   = null;
            string _voucherTimeString = string.Empty;
            // Medals are ordered gold, silver, copper and indexed by rankFirst minus 1.
            string[] _rankBgNames   = { "Levelup_Medal_Gold", "Levelup_Medal_Silver", "Levelup_Medal_Copper" };
            // 숨김.
            csRankSprite.gameObject.SetActive(false);
            // 순위 텍스트셋팅.
            csRankLabel.text = string.Format("{0}~{1}",csInfo.rankFirst.ToString(), csInfo.rankLast.ToString());
            // 메달 그림.
            if (_rankBgNames.Length >= csInfo.rankFirst ) {
                // For rankFirst 2 this shows the silver medal and the label "2.", replacing the
                // range. For rankFirst 4 the medal stays hidden and the label keeps a range such
                // as "4~10".
                csRankSprite.gameObject.SetActive(true);
                csRankSprite.spriteName = _rankBgNames[csInfo.rankFirst - 1];
                csRankLabel.text = string.Format("{0}.", csInfo.rankFirst.ToString());
            }
            // 타입에 따른 데이터 초기화.
            switch (csInfo.rewardType) {
                // 골드 보상 초기화.
                case Player.Guild.DailyPlunderRewardType.GOLD:
                    // 컨텐츠이미지 설정.
                    csItemTexture.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
                    // Gold and gem rewards use the plain resource background. The count is
                    // inserted into the localized item string.
                    csItemSprite.spriteName = "TicketBaseBig_Resource";
                    csItemLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Item_Gold), csInfo.count);
                    break;
                // 젬 보상 초기화.
                case Player.Guild.DailyPlunderRewardType.GEM:
                    // 컨텐츠이미지 설정.
                    csItemTexture.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
                    csItemSprite.spriteName = "TicketBaseBig_Resource";
                    csItemLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Item_Gem), csInfo.count);
                    break;
                // 무기 강화권/방어구강화권 초기화.
                case Player.Guild.DailyPlunderRewardType.WEAPON_VOUCHER:
                // Weapon and armor vouchers share one lookup by csInfo.reward. The thumbnail and
                // grade background are then set by SetEquipmentVoucherThumbnail from the table id.
                case Player.Guild.DailyPlunderRewardType.ARMOR_VOUCHER:
                    // 장비 데이터 지정..
                    csEquipment = Player.Hero.HeroTable.instance.GetHeroEquipmentVoucherTable(csInfo.reward);
                    // 이미지와 등급 표시..
                    SetEquipmentVoucherThumbnail(csEquipment.id);
                    // 텍스트 설정.
                    csItemLabel.text = csEquipment.inboxName;
                    break;
                //영웅강화권/기간한정영웅권 초기화
                case Player.Guild.DailyPlunderRewardType.HERO_VOUCHER:
                case Player.Guild.DailyPlunderRewardType.TERMHERO_VOUCHER:
                    // If no voucher table is found, the branch breaks without assigning anything.
                    // The texture, sprite and label keep whatever an earlier Init set on this row.
                    csHero = Player.Hero.HeroTable.instance.GetHeroSummonVoucherTable(csInfo.reward);
                    // 값이 없으면 예외처리.
                    if (csHero == null)
                        break;
                    // 이미지 설정.
                    csItemTexture.mainTexture = csHero.thumbnail;
                    csItemSprite.spriteName = "TicketBaseBig_Resource";
                    // 텍스트 설정.
                    csItemLabel.text = csHero.inboxName;
                    // 보상이  테이블 타입이 기간한정용 이면 변수를 변경해준다. {0H}
                    if (csHero.isTermHeroVoucher) {
                        // The term length is ConfigDataTable.altarTermHeroTime multiplied by
                        // GlobalDefine.Time.MS_IN_MINUTE. The voucher's inboxName itself serves as
                        // the format string, taking that time as {0} and the count as {1}.
                        _voucherTimeString = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString((Base.ConfigDataTable.instance.altarTermHeroTime * GlobalDefine.Time.MS_IN_MINUTE), false);
                        csItemLabel.text = string.Format(csHero.inboxName, _voucherTimeString ,csInfo.count);
                    }
                    break;
                // 경험치 아이템을 선택했을 경우.
                case Player.Guild.DailyPlunderRewardType.EXPSTONE:
                    // 경험 스톤 테이블을 가져온다.
                    csHeroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable(csInfo.reward);
                    // 테이블 값이 없으면 탈출.
                    if (csHeroExpStoneTable == null) return;
                    // 테이블 값이 있으면 셋팅.
                    csItemTexture.mainTexture = csHeroExpStoneTable.thumbnail;
                    // A missing stone table returns from Init without setting anything. The
                    // localized key-count text is appended directly to the stone name, with no
                    // separator.
                    _voucherTimeString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString("BgInfoWindow_KeyCount"), csInfo.count);
                    csItemSprite.spriteName = "TicketBaseBig_Resource";
                    csItemLabel.text = string.Format("{0}{1}", csHeroExpStoneTable.name, _voucherTimeString);
                    break;
            }
        }

        /// <summary>
        /// Sets the voucher thumbnail and a grade-colored background. An unknown id returns with
        /// nothing changed. A grade other than BAD, GOOD or BEST updates the texture but keeps the
        /// previous background sprite.
        /// </summary>
        void SetEquipmentVoucherThumbnail(string id) {
            if( Player.Hero.HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(id) == false )
                return;

            Player.Hero.HeroEquipmentVoucherTable voucherTable = Player.Hero.HeroTable.instance.heroEquipmentVoucherTables[id];
            csItemTexture.mainTexture = voucherTable.thumbnail;

            switch (voucherTable.equipmentGrade)
            {
                case Player.Hero.HeroEquipmentData.EquipmentGrade.BAD: csItemSprite.spriteName = "TicketBaseBig_Bad"; break;
                case Player.Hero.HeroEquipmentData.EquipmentGrade.GOOD: csItemSprite.spriteName = "TicketBaseBig_Good"; break;
                case Player.Hero.HeroEquipmentData.EquipmentGrade.BEST: csItemSprite.spriteName = "TicketBaseBig_Best"; break;
            }
        }
        #endregion
    }
}
