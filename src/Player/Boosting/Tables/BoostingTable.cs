/*
 * Gives game code shared, lazily fetched access to boosting coupon rows keyed by product id, and
 * to the icon texture for each coupon type. The singleton accessor gets the registered instance
 * from the table manager on first use. Destroy clears it, so the next access fetches it again.
 * Init must run before lookups return anything: it loads the coupon table text resource and
 * replaces the whole dictionary with the parsed result. Thumbnails come from fixed resource paths
 * chosen by a switch on the coupon type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Player.Boosting.Tables
{
    public class BoostingTable : RenriVo.Base.Table
    {
        private static BoostingTable _instance = null;

        public static BoostingTable instance
        {
            get
            {
                // The table manager is asked only while the field is unset, so after Destroy the
                // next read fetches the instance again.
                if (_instance == null)
                {
                    _instance = RenriVo.Base.TableManager.instance.GetTable<BoostingTable>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// 부스팅 쿠폰 테이블
        /// </summary>
        Dictionary<string, BoostingCouponTable> _boostingCouponTableList = new Dictionary<string, BoostingCouponTable>();

        /// <summary>
        /// Module에서 쓰는 Thumbnail
        /// </summary>
        Dictionary<BoostingCouponType, Texture2D> _thumbnails = new Dictionary<BoostingCouponType, Texture2D>();

        public override bool Init()
        {
            TextAsset textAsset = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/BoostingCouponTable");
            // A missing resource leaves the previously parsed coupons in place and reports failure
            // to the caller.
            if (textAsset == null)
                return false;

            _boostingCouponTableList.Clear();
            // Parse returns a new dictionary that replaces the cleared one, so rows from an
            // earlier Init never mix with the new ones.
            _boostingCouponTableList = BoostingCouponTable.Parse(textAsset.text);

            return true;
        }

        public override void Destroy()
        {
            _instance = null;
        }
        public BoostingCouponTable GetBoostingTable(string productId)
        {
            // Unknown product ids give null rather than throwing, so callers must check the
            // result.
            if (_boostingCouponTableList.ContainsKey(productId))
            {
                return _boostingCouponTableList[productId];
            }

            return null;
        }
        public Texture2D GetThumbnail(BoostingCouponType type)
        {
            Texture2D texture = null;
            // The dictionary is checked first; on a miss the icon path is picked by coupon type.
            if(!_thumbnails.TryGetValue(type, out texture))
            {
                switch(type)
                {
                    case BoostingCouponType.TROOP_QC:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/TroopDCTicket");
                        break;
                    case BoostingCouponType.BG_QC:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/UpgradeDCTicket");
                        break;
                    case BoostingCouponType.HERO_SUMMON_UP:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_HeroSummonRateCoupon");
                        break;
                    case BoostingCouponType.HELLGATE_KEY_DC:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_HellGateKeyDcCoupon");
                        break;
                    case BoostingCouponType.RESEARCH_DC:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_TroopResearchDcCoupon");
                        break;
                    case BoostingCouponType.REVIVAL:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_revival");
                        break;
                    case BoostingCouponType.HERO_SLOT_EXPANSION:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_HeroSlotCoupon");
                        break;
                    case BoostingCouponType.PLUNDER_UP:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_PlunderUpCoupon");
                        break;
                    case BoostingCouponType.BATTLE_FEVER:
                        texture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_feverCoupon");
                        break;

                    // Any type without a case falls through with texture still null, so the caller
                    // receives null.
                    default:
                        break;
                }
            }
            return texture;
        }
    }
}
