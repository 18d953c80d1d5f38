/*
 * Shows either a request to review the app or a thank-you after reviewing, chosen by the bool
 * passed to Init. Showing the request also records in PlayerPrefs how many times it has appeared
 * and the server time it last appeared. The review button records the click and opens the store
 * link from the server message.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;

namespace RenriVo.GUI.Popup
{
    public class ReviewPopup : BasePopup
    {
        public GameObject beforeReviewGo;
        public GameObject afterReviewGo;

        public UILabel titleLabel;
        public UILabel beforeReviewDescLabel;
        public UILabel afterReviewDescLabel;

        public override void Init(object arg)
        {
            base.Init(arg);

            // arg must be a boxed bool; any other value throws on this cast.
            bool isBeforeReview = (bool)arg;

            if (isBeforeReview)
            {
                beforeReviewGo.SetActive(true);
                afterReviewGo.SetActive(false);

                titleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReviewBeforePopup_Title);
                // With the server's reward flag set, the text includes the configured reward gem
                // count; otherwise a text without the reward is used.
                if (JWWW.instance.serverMessage.reviewRewardFlag)
                {
                    beforeReviewDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReviewBeforePopup_Desc), ConfigDataTable.instance.reviewRewardGem);
                }
                else
                {
                    beforeReviewDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReviewBeforePopup_Desc_ios));
                }

                // 리뷰팝업 보여졌는지 체크
                int showReviewCount = PlayerPrefs.GetInt("REVIEW_SHOWED_COUNT");
                // GetInt returns 0 when the key is absent, so the first showing stores 1.
                PlayerPrefs.SetInt("REVIEW_SHOWED_COUNT", ++showReviewCount);

                // The showing time is kept as the string form of the server timestamp, and Save
                // writes both keys together.
                long currentTimestamp = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
                PlayerPrefs.SetString("REVIEW_SHOWED_TIME", currentTimestamp.ToString());

                PlayerPrefs.Save();
            }
            else
            {
                ShowAfterReviewPopup();
            }
        }

        public override void Close()
        {
            base.Close();
        }

        public override void BackButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickReviewNowButton()
        {
            // Saved before OpenURL is called, so the flag is on disk before control passes to the
            // store link.
            PlayerPrefs.SetInt("REVIEW_BUTTON_CLICK", 1);
            PlayerPrefs.Save();

            Application.OpenURL(JWWW.instance.serverMessage.marketUrl);

            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickLaterButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton()
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Makes the same reward-flag choice as the request text, then swaps the visible panel to
        /// the after-review one.
        /// </summary>
        void ShowAfterReviewPopup()
        {
            titleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReviewAfterPopup_Title);
            if (JWWW.instance.serverMessage.reviewRewardFlag)
            {
                afterReviewDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReviewAfterPopup_Desc), ConfigDataTable.instance.reviewRewardGem);
            }
            else
            {
                afterReviewDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReviewAfterPopup_Desc_ios));
            }

            beforeReviewGo.SetActive(false);
            afterReviewGo.SetActive(true);
        }
    }
}
