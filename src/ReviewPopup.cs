/*
 * Shows either a review request or a follow-up message, chosen by a bool passed to Init, with
 * reward text only when the server message enables the review reward. The request view also
 * records in PlayerPrefs how often and when it was shown. The review button records the click and
 * opens the market URL before closing.
 */
using UnityEngine;

public class ReviewPopup : BasePopup {
	public GameObject beforeReviewGo;
	public GameObject afterReviewGo;
	
	public UILabel titleLabel;
	public UILabel beforeReviewDescLabel;
	public UILabel afterReviewDescLabel;

	public override void Init (object arg) {
		base.Init (arg);
		
		// Unboxing requires arg to be a bool; any other value makes this cast throw.
		bool beforeReview = (bool)arg;
		if (beforeReview) {
			beforeReviewGo.SetActive(true);
			afterReviewGo.SetActive(false);

			titleLabel.text = LocalizationSystem.LocalizationTable.instance.
				GetString(LocalizationSystem.LocalizationType.ReviewBeforePopup_Title);
			
			if(JWWW.instance.serverMessage.reviewRewardFlag) {
				beforeReviewDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.
				                                 GetString(LocalizationSystem.LocalizationType.ReviewBeforePopup_Desc), 
				                                 ConfigDataTable.instance.reviewRewardGem);
			} else {
				beforeReviewDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.
				                                           GetString(LocalizationSystem.LocalizationType.ReviewBeforePopup_Desc_ios));
			}
			

			// GetInt returns 0 when the key is missing, so the first showing stores 1.
			int reviewShowedCount = PlayerPrefs.GetInt("REVIEW_SHOWED_COUNT");
			PlayerPrefs.SetInt("REVIEW_SHOWED_COUNT", ++reviewShowedCount);

			long currentServerTimestemp = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
			PlayerPrefs.SetString("REVIEW_SHOWED_TIME", currentServerTimestemp.ToString());

			// Save writes the count and time to disk now instead of waiting for the application to
			// quit.
			PlayerPrefs.Save();
		} else {
			ShowAfterReviewPopup();
			
		}
	}


	public override void Close () {	
		base.Close();
	}

	public override void BackButton() {
		OnClickCloseButton();
	}

	private void OnClickReviewNowButton() {
		// The click is stored and saved before OpenURL, which may move the app to the background.
		PlayerPrefs.SetInt("REVIEW_BUTTON_CLICK",  1);
		PlayerPrefs.Save();

		Application.OpenURL(JWWW.instance.serverMessage.marketUrl);
		OnClickCloseButton();
	}
	
	private void OnClickLaterButton() {
		OnClickCloseButton();
	}

	private void OnClickCloseButton() {
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Switches the title and description to the follow-up text and hides the request panel, so the
	/// same layout serves both views.
	/// </summary>
	private void ShowAfterReviewPopup() {
		titleLabel.text = LocalizationSystem.LocalizationTable.instance.
			GetString(LocalizationSystem.LocalizationType.ReviewAfterPopup_Title);
		if(JWWW.instance.serverMessage.reviewRewardFlag) {
			afterReviewDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.
			                                         GetString(LocalizationSystem.LocalizationType.ReviewAfterPopup_Desc), 
			                                         ConfigDataTable.instance.reviewRewardGem);
		} else {
			afterReviewDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.
			                                          GetString(LocalizationSystem.LocalizationType.ReviewAfterPopup_Desc_ios));
		}

		beforeReviewGo.SetActive(false);
		afterReviewGo.SetActive(true);
	}

	
}
