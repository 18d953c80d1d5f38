/*
 * Base for full-screen windows that WindowManager stacks. Init may override the application frame
 * rate, which Close restores to the Kernel default, and shows a boosting-coupon badge when the
 * coupon type from GetBoostingCouponType is applied; Update then counts that badge down and hides
 * it on expiry. Help panels, one per tab, are forced closed on enable and disable and toggled by
 * the help button for the checked tab, and the coupon tooltip toggles the same way.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem.Buttons;
using Player;
using Player.Vip;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
	public abstract class BaseWindow : MonoBehaviour
	{
		public bool restrictBackButtonInTutorial = false;
		public bool restrictBackButton = false;
		public GameObject[] windowHelpGoArray;
		public GameObject[] windowTabGoArray;
		public GameObject boostingCouponTipGo;
		public UILabel boostingCouponTooltipLabel;
		public GameObject boostingCouponGo;
		public UILabel boostingRemainTimeLabel;
		public int targetFrameRate = 0;

		public bool enableCloseByUser = true;

		protected bool _isWindowHelpOn = false;
		private bool _isBoostingTipOn = false;
		private Player.Boosting.BoostingData.BoostingCoupon _boostCouponInfo;
		/// <summary>
		/// Last remaining time shown, so the label is rebuilt only when the value changes.
		/// </summary>
		private long _oldBoostCouponRemainingTime;

		protected string currentAnimatorTriggerName = string.Empty;

		/// <summary>
		/// Index of the first checked tab checkbox, e.g. three tabs with the second checked gives
		/// 1. With no help panels or no tabs it is 0; with no tab checked it equals the tab count.
		/// </summary>
		public int activeTabIndex
		{
			get
			{
				if (windowHelpGoArray == null || windowHelpGoArray.Length == 0)
					return 0;

				if (windowTabGoArray.Length == 0)
					return 0;

				int index;
				for (index = 0; index < windowTabGoArray.Length; index++)
				{
					UICheckbox tabButton = windowTabGoArray[index].GetComponent<UICheckbox>();
					if (tabButton != null && tabButton.isChecked == true)
						break;
				}

				return index;
			}
		}

		public virtual void Init(object windowInitArg)
		{
			if (targetFrameRate > 0)
				Application.targetFrameRate = targetFrameRate;

			_boostCouponInfo = null;
			if (boostingCouponGo != null)
				boostingCouponGo.SetActive(false);

			// The badge appears only when the coupon for this window's type is applied, and the
			// tip is then reset to its closed pose.
			if (boostingCouponGo != null && Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(GetBoostingCouponType()) == true)
			{
				_boostCouponInfo = Main.instance.myPlayerDataManager.playerData.boostingData.GetBoostInfo(GetBoostingCouponType());
				boostingRemainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_boostCouponInfo.expiredTime, false);
				boostingCouponGo.SetActive(true);

				DeactivateBoostTip();
			}
		}

		public virtual void Close()
		{
			if (targetFrameRate > 0)
				Application.targetFrameRate = Kernel.instance.targetFrameRate;
		}

		public virtual void BackButton()
		{
			WindowManager.instance.PopWindow(null);
		}

		/// <summary>
		/// Help panels are reset on both enable and disable so a reopened window starts with every
		/// panel closed.
		/// </summary>
		protected virtual void OnEnable()
		{
			DeactivateWindowHelp();
		}

		protected virtual void OnDisable()
		{
			DeactivateWindowHelp();
		}

		protected virtual void Start()
		{
			UIPanel panel = GetComponent<UIPanel>();
			// Requires a UIPanel on the same object and refreshes it once at start.
			panel.Refresh();
		}

		[Beebyte.Obfuscator.SkipRename]
		protected virtual void OnClickHelpButton()
		{
			if (windowHelpGoArray == null || windowHelpGoArray.Length == 0)
				return;

			int index = activeTabIndex;
			// An index past the help array, such as the tab count when no tab is checked, is
			// ignored.
			if (index < windowHelpGoArray.Length)
			{
				Animator helpAnimator = windowHelpGoArray[index].GetComponent<Animator>();
				if (helpAnimator != null)
				{
					// The flag flips only when an animator exists, so it follows the last trigger
					// sent; currentAnimatorTriggerName keeps that trigger readable to subclasses.
					if (_isWindowHelpOn)
					{
                        helpAnimator.SetTrigger("off");
                        currentAnimatorTriggerName = "off";
					}
					else
					{
                        helpAnimator.SetTrigger("on");
                        currentAnimatorTriggerName = "on";
					}

					_isWindowHelpOn = !_isWindowHelpOn;
				}
			}
		}

		protected virtual void DeactivateWindowHelp()     // ACTIVE → INACTIVE
		{
			if (windowHelpGoArray == null)
				return;

			for (int i = 0; i < windowHelpGoArray.Length; i++)
			{
				if (windowHelpGoArray[i] != null)
				{
					Animator helpAnimator = windowHelpGoArray[i].GetComponent<Animator>();
					if (helpAnimator != null)
					{
						// Each panel is activated, jumped to the end of its off state, then
						// advanced one frame, so it sits closed at once instead of animating shut.
						windowHelpGoArray[i].SetActive(true);
                        helpAnimator.Play("off", 0, 1.0f);
						helpAnimator.Update(Time.deltaTime);
					}
				}
			}

			_isWindowHelpOn = false;
		}

	    protected virtual Player.Boosting.BoostingCouponType GetBoostingCouponType()
	    {
		    // The tooltip handler returns early for NONE; subclasses override this to name their
		    // coupon.
		    return Player.Boosting.BoostingCouponType.NONE;
	    }

	    #region Packet sending
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCouponHelpButton()
		{
			// The tooltip text is reloaded from the boosting data on each click, and only while
			// the coupon is still applied.
			if (boostingCouponTipGo != null && boostingCouponTooltipLabel != null)
			{
				Player.Boosting.BoostingCouponType boostingCouponType = GetBoostingCouponType();
				if (boostingCouponType == Player.Boosting.BoostingCouponType.NONE)
					return;

				if (Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(boostingCouponType) == true)
				{
					boostingCouponTooltipLabel.text = Main.instance.myPlayerDataManager.playerData.boostingData.GetUseNotice(boostingCouponType);
					ToggleBoostTip();
				}
			}
		}
		#endregion

	    private void ToggleBoostTip()
		{
			if (boostingCouponTipGo != null)
			{
				Animator helpAnimator = boostingCouponTipGo.GetComponent<Animator>();
				if (helpAnimator != null)
				{
					if (_isBoostingTipOn)
					    helpAnimator.SetTrigger("off");
					else
                        helpAnimator.SetTrigger("on");

					_isBoostingTipOn = !_isBoostingTipOn;
				}
			}
		}

	    protected virtual void DeactivateBoostTip()     // ACTIVE → INACTIVE
		{
			if (boostingCouponTipGo != null)
			{
				Animator helpAnimator = boostingCouponTipGo.GetComponent<Animator>();
				if (helpAnimator != null)
				{
					// Same end-of-off-state snap as DeactivateWindowHelp, applied to the coupon
					// tooltip.
					boostingCouponTipGo.SetActive(true);
                    helpAnimator.Play("off", 0, 1.0f);
					helpAnimator.Update(Time.deltaTime);
				}
			}

			_isBoostingTipOn = false;
		}

		protected virtual void Update()
		{
			// Counts down only while the badge shows and the coupon is still applied; once the
			// server-time remainder reaches zero or below, the badge is hidden until the next
			// Init.
			if (_boostCouponInfo != null && boostingCouponGo != null && boostingCouponGo.activeSelf == true && Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(GetBoostingCouponType()) == true)
			{
				long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_boostCouponInfo.expiredTime);
				if (remainTime > 0)
				{
				    if (_oldBoostCouponRemainingTime != remainTime)
				    {
				        _oldBoostCouponRemainingTime = remainTime;
				        boostingRemainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBoostCouponRemainingTime, false);
				    }
				}
				else
					boostingCouponGo.SetActive(false);
			}
		}
	}
}
