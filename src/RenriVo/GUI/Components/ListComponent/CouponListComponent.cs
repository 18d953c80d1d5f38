/*
 * Shows one boosting coupon with its notice text, its thumbnail and a countdown to expiry, or acts
 * as an invisible filler entry. Init with null hides every child and then re-enables only the
 * background at zero alpha. Init with data records the coupon type and expiry, fills the text and
 * thumbnail from the player's boosting data and BoostingTable, and starts a coroutine that
 * refreshes the remaining-time label once per second. Init returns true in both cases.
 */
using System.Collections;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.Windows;
using LocalizationSystem;
using Player.Boosting;
using Player.Boosting.Tables;
using UnityEngine;

namespace RenriVo.GUI.Components.ListComponent
{
    public class CouponListComponent : MonoBehaviour
    {
        #region PublicDeclaration
        public UITexture couponThumbnail;
        public UILabel contentLabel;
        public UILabel timeLabel;
        public UISprite backgroundSprite;

        public BoostingCouponType boostingCouponType { get; private set; }
        public long expiredTime;
        #endregion

        #region PrivateDeclaration
        BoostingCouponType _boostingCouponType = BoostingCouponType.NONE;
        #endregion

        #region PublicMethod
        public bool Init(BoostingCouponData boostingCouponData)
        {
            if (boostingCouponData == null)
            {
                gameObject.name = "DummyCouponListComponent";
                for (int i = 0; i < transform.childCount; ++i) {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
                // The background is re-enabled after the loop because the loop may have turned it
                // off as one of the children.
                backgroundSprite.gameObject.SetActive(true);
                backgroundSprite.alpha = 0f;
            }
            else
            {
                boostingCouponType = boostingCouponData.type;
                expiredTime = boostingCouponData.boostingStruct.expiredTime;
                contentLabel.text = Controller.Main.instance.myPlayerDataManager.playerData.boostingData.GetUseNotice(boostingCouponType);
                couponThumbnail.mainTexture = BoostingTable.instance.GetThumbnail(boostingCouponType);

                // Each call with data starts another coroutine on this object.
                StartRemainTimeUpdater();
            }
            return true;
        }

        void StartRemainTimeUpdater()
        {
            StartCoroutine(coStartRemainTimeUpdater());
        }

        IEnumerator coStartRemainTimeUpdater()
        {
            // The loop has no exit; it stops only when Unity halts the component's coroutines, for
            // example when the GameObject is deactivated or destroyed.
            while (true)
            {
                // Computes the time left from the server timestamp against expiredTime and formats
                // it as a short string.
                timeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(expiredTime), false);
                
                yield return new WaitForSeconds(1f);
            }
        }
        #endregion
    }

}
