/*
 * Popup entry for a hero with a limited term. Init stores the hero and fills labels by
 * termHeroType. TERM shows the name with the term length and a countdown to term_end_ts.
 * TERM_GROWTH shows a formatted title, the level gain and its own countdown label. Other types get
 * only the thumbnail, grade and background. Update redraws the matching countdown every frame
 * after Init, and the optional labels are null-checked so a prefab may leave them out.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using System;

namespace RenriVo.GUI.Components
{
	public class ExpiredTermHeroPopupComponent : MonoBehaviour
	{
		public void Init(HeroObject heroObject)
		{
			this._heroObject = heroObject;
			this.heroThumbnail.mainTexture = this._heroObject.heroResourceTable.heroFaceTexture;
			TermHeroType termHeroType = this._heroObject.termHeroType;
			if (termHeroType != TermHeroType.TERM)
			{
				if (termHeroType == TermHeroType.TERM_GROWTH)
				{
					// The format arguments are, in order, the grade, the name, the term length
					// (end minus start) and getHeroLevel.
					this.heroNameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_acquireHeroPopupTitle), new object[]
					{
						this._heroObject.heroProductTable.grade,
						this._heroObject.heroName,
						JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(this._heroObject.term_end_ts - this._heroObject.term_start_ts, false),
						this._heroObject.getHeroLevel
					});
					if (this.descLabel != null)
					{
						this.descLabel.text = LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_ExpireHeroPopupDesc4);
					}
					if (this.termHeroExpiredTimeLabel != null)
					{
						this.termHeroExpiredTimeLabel.gameObject.SetActive(false);
					}
					if (this.termGrowthHeroLevel != null)
					{
						// The level gain is getHeroLevel minus level; for example, 15 and 10 give
						// 5.
						this.termGrowthHeroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InfoPopupDesc2), this._heroObject.getHeroLevel - this._heroObject.level);
						this.termGrowthHeroLevel.gameObject.SetActive(true);
					}
					if (this.termGrowthHeroExpiredTimeLabel != null)
					{
						this.termGrowthHeroExpiredTimeLabel.gameObject.SetActive(true);
						long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._heroObject.term_end_ts);
						// Math.Max clamps the negative remaining time after expiry to zero, so the
						// countdown stops at zero instead of going negative.
						this.termGrowthHeroExpiredTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0L, remainingTime), false));
					}
				}
			}
			else
			{
				// The bracketed value is the whole term length, not the time left; the time left
				// goes into termHeroExpiredTimeLabel.
				this.heroNameLabel.text = string.Format("{0} ({1})", this._heroObject.heroName, JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(this._heroObject.term_end_ts - this._heroObject.term_start_ts, false));
				if (this.descLabel != null)
				{
					this.descLabel.text = LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_ExpireHeroPopupDesc2);
				}
				if (this.termGrowthHeroExpiredTimeLabel != null)
				{
					this.termGrowthHeroExpiredTimeLabel.gameObject.SetActive(false);
				}
				if (this.termGrowthHeroLevel != null)
				{
					this.termGrowthHeroLevel.gameObject.SetActive(false);
				}
				if (this.termHeroExpiredTimeLabel != null)
				{
					long remainingTime2 = JWWW.instance.serverTimestamp.GetRemainingTime(this._heroObject.term_end_ts);
					this.termHeroExpiredTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_ExpireHeroPopupDesc3), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0L, remainingTime2), false));
				}
			}
			// The grade and background are set for every term type.
			this.heroGradeComponent.Init(this._heroObject.heroProductTable, true);
			NguiController.instance.ChangeHeroButton(this.heroBackground, this._heroObject.heroProductTable, false);
		}

		private void Update()
		{
			// _heroObject stays null until Init, so no countdown is redrawn before then.
			if (this._heroObject != null)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._heroObject.term_end_ts);
				TermHeroType termHeroType = this._heroObject.termHeroType;
				// Only TERM and TERM_GROWTH redraw a label; other types do nothing here.
				if (termHeroType != TermHeroType.TERM)
				{
					if (termHeroType == TermHeroType.TERM_GROWTH)
					{
						if (this.termGrowthHeroExpiredTimeLabel != null)
						{
							this.termGrowthHeroExpiredTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0L, remainingTime), false));
						}
					}
				}
				else if (this.termHeroExpiredTimeLabel != null)
				{
					this.termHeroExpiredTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_ExpireHeroPopupDesc3), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0L, remainingTime), false));
				}
			}
		}

		public UITexture heroThumbnail;

		public UISprite heroBackground;

		public UILabel heroNameLabel;

		public UILabel termHeroExpiredTimeLabel;

		public UILabel descLabel;

		public UILabel termGrowthHeroExpiredTimeLabel;

		public UILabel termGrowthHeroLevel;

		public HeroGradeComponent heroGradeComponent;

		private HeroObject _heroObject;
	}
}
