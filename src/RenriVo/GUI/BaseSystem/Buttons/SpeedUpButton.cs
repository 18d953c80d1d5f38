/*
 * Drives the battle speed button on attack, defense, replay and training HUDs. OnEnable decides
 * from the VIP grade whether speed-up is allowed and shows the lock or unlock effect; each click
 * then advances _count and sets the global TimerManager speed, the icon and the spin of the
 * selected effect to match. SetSpeedUpAllowed overrides the allowance, while ResetSpeed and
 * OnDisable return the counter and icon to 1x without changing the timer speed.
 */
using RenriVo.AssistantSystem.JTransform;
using RenriVo.Base;
using RenriVo.GUI.Hud;
using RenriVo.Controller;
using LocalizationSystem;
using Player.Vip;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Buttons
{
	public class SpeedUpButton : MonoBehaviour
	{
		[Beebyte.Obfuscator.Skip]
		public enum HudType
		{
			ATTACK = 0,
			DEFENSE = 1,
			REPLAY = 2,
			TRAINING = 3
		}

		//------------------------------------------------------------
		// Const member variables
		//------------------------------------------------------------
		private const float SINGLE = 1.0f;
		/// <summary>
		/// The int step counter is compared against these floats, so counts 1, 2 and 3 select 1x,
		/// 2x and 3x.
		/// </summary>
		private const float DOUBLE = 2.0f;
		private const float TRIPLE = 3.0f;

		public GameObject selectedEffectGo;
		public GameObject lockSpriteGo;
		public GameObject lockReleaseEffectGo;
		public UISprite speedSprite;

		public HudType hudType;
		
		private JTransform_Rotate _transformRotate;
		private UIImageButton _imageButton;

		//------------------------------------------------------------
		// Member variables
		//------------------------------------------------------------
		private int _count;
		/// <summary>
		/// Set by OnEnable from VIP data or by SetSpeedUpAllowed.
		/// </summary>
		private bool _isSpeedUpAllowed;

		//------------------------------------------------------------
		// Method(getter and setter)
		//------------------------------------------------------------
		public bool isSpeedUpAllowed
		{
			get { return _isSpeedUpAllowed; }
		}

		//------------------------------------------------------------
		// Ngui Methods
		//------------------------------------------------------------
		[Beebyte.Obfuscator.SkipRename]
		void OnClickSpeedUpButton()
		{
			if (hudType == HudType.ATTACK || hudType == HudType.DEFENSE || hudType == HudType.TRAINING)
			{
				// A locked button only explains itself: without the VIP effect the message names
				// the required star count, otherwise its text depends on the game mode and
				// includes the VIP grade that unlocks speed-up.
				if (_isSpeedUpAllowed == false)
				{
					if (Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn == false)
					{
						string str = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DoubleActivateVipOff), ConfigDataTable.instance.speedUpAllowedStarCount);
						NguiController.instance.SystemMessage(str, 5.0f);
					}
					else
					{
						string str;
						switch (Main.instance.gameMode)
						{
							case Main.GameModeType.GUILD_ATTACK:
								str = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_GuildDoubleActivate), ConfigDataTable.instance.speedUpAllowedStarCount, Main.instance.myPlayerDataManager.playerData.vipData.GetSpeedUpAllowedGrade());
								break;
							case Main.GameModeType.HADES_MISSION:
								str = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_hadesVipActivate), Main.instance.myPlayerDataManager.playerData.vipData.GetSpeedUpAllowedGrade());
								break;
							default:
								str = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DoubleActivate), ConfigDataTable.instance.speedUpAllowedStarCount, Main.instance.myPlayerDataManager.playerData.vipData.GetSpeedUpAllowedGrade());
								break;
						}

						NguiController.instance.SystemMessage(str, 5.0f);
					}

					return;
				}

				// Live battles toggle between two steps: from 1 a click gives 2, and from 2 it
				// wraps to 1.
				_count++;
				selectedEffectGo.SetActive(true);
				if (_count > 2)
					_count = 1;

				if (_count == SINGLE)
				{
					speedSprite.spriteName = "HudBgMenuIcon_1xspeed";
					RenriVo.Base.TimerManager.instance.speed = SINGLE;    // Turn 1x speed
					// The spin speed of the selected effect marks the step: 0 at 1x, 10 at 2x and
					// 15 at 3x.
					_transformRotate.speed = 0.0f;
				}
				else if (_count == DOUBLE)
				{
					speedSprite.spriteName = "HudBgMenuIcon_2xspeed";
					RenriVo.Base.TimerManager.instance.speed = DOUBLE;    // Turn 2x speed
					_transformRotate.speed = 10.0f;
				}
			}
			else if (hudType == HudType.REPLAY)
			{
				// Replays reach 2x even when locked; being allowed adds a third step, e.g. clicks
				// from 1 go to 2, then 3, then wrap to 1.
				_count++;
				if (_isSpeedUpAllowed)
				{
					if (_count > 3)
						_count = 1;
				}
				else
				{
					if (_count > 2)
						_count = 1;
				}

				selectedEffectGo.SetActive(true);
				if (_count == SINGLE)
				{
					speedSprite.spriteName = "HudBgMenuIcon_1xspeed";
					RenriVo.Base.TimerManager.instance.speed = SINGLE;    // Turn 1x speed
					_transformRotate.speed = 0.0f;
				}
				else if (_count == DOUBLE)
				{
					speedSprite.spriteName = "HudBgMenuIcon_2xspeed";
					RenriVo.Base.TimerManager.instance.speed = DOUBLE;    // Turn 2x speed
					_transformRotate.speed = 10.0f;
				}
				else if (_count == TRIPLE)
				{
					speedSprite.spriteName = "HudBgMenuIcon_4xspeed";
					RenriVo.Base.TimerManager.instance.speed = TRIPLE;
					_transformRotate.speed = 15.0f;
				}
			}
		}

		//------------------------------------------------------------
		// Unity Methods
		//------------------------------------------------------------
		private void OnEnable()
		{
			// Returns early when the image button or the rotate component is missing, leaving the
			// earlier allowance and counter.
			_imageButton = gameObject.GetComponent<UIImageButton>();
			if (_imageButton == null)
				return;

			_transformRotate = selectedEffectGo.GetComponent<JTransform_Rotate>();
			if (_transformRotate == null)
				return;

			_transformRotate.speed = 0.0f;

			VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
			int currentGrade = vipData.grade;
			// Reward table for the player's current VIP grade; a missing table locks attack and
			// replay.
			VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(currentGrade);
			// Attack needs both the VIP effect on and the grade's attack2x flag, and replay uses
			// replay4x the same way; defense and training are always allowed.
			if (hudType == HudType.ATTACK)
			{
				if (vipRewardTable == null)
					_isSpeedUpAllowed = false;
				else
					_isSpeedUpAllowed = (vipData.isVipEffectOn == true && vipRewardTable.attack2x == true) ? true : false;
			}
			else if (hudType == HudType.REPLAY)
			{
				if (vipRewardTable == null)
					_isSpeedUpAllowed = false;
				else
					_isSpeedUpAllowed = (vipData.isVipEffectOn == true && vipRewardTable.replay4x == true) ? true : false;
			}
			else if (hudType == HudType.DEFENSE)
				_isSpeedUpAllowed = true;
			else if (hudType == HudType.TRAINING)
				_isSpeedUpAllowed = true;

			if (lockSpriteGo != null)
				lockSpriteGo.SetActive(!_isSpeedUpAllowed);
			
			// Every enable starts at step 1, though TimerManager.speed is not set here.
			_count = 1;
			selectedEffectGo.SetActive(true);

			if (lockReleaseEffectGo != null)
				lockReleaseEffectGo.SetActive(_isSpeedUpAllowed);
		}
		
		private void OnDestroy()
		{
			_imageButton = null;
			_transformRotate = null;
		}
		
		/// <summary>
		/// Returns to step 1 and the 1x icon with the spin at 10, leaving TimerManager.speed as it
		/// is.
		/// </summary>
		private void OnDisable()
		{
			_count = 1;
			_transformRotate.speed = 10.0f;
			speedSprite.spriteName = "HudBgMenuIcon_1xspeed";
		}

		//------------------------------------------------------------
		// Methods
		//------------------------------------------------------------
		public void ResetSpeed()
		{
			// Same reset as OnDisable, callable while the button stays enabled.
			_count = 1;
			_transformRotate.speed = 10.0f;
			speedSprite.spriteName = "HudBgMenuIcon_1xspeed";
		}

		public void SetSpeedUpAllowed(bool allowed)
		{
			// Overrides the VIP-based allowance, updates the lock and unlock visuals and restarts
			// at step 1 without changing the timer speed or icon.
			_isSpeedUpAllowed = allowed;

			if (lockSpriteGo != null)
				lockSpriteGo.SetActive(!_isSpeedUpAllowed);

			if (lockReleaseEffectGo != null)
				lockReleaseEffectGo.SetActive(_isSpeedUpAllowed);

			_count = 1;
			selectedEffectGo.SetActive(true);
		}

		public void HideEffect(bool isHide = true)
		{
			if (lockReleaseEffectGo != null)
			{
				// The unlock effect shows only when not hidden and speed-up is allowed; any other
				// call hides it.
				if (isHide == false && _isSpeedUpAllowed)
					lockReleaseEffectGo.SetActive(true);
				else
					lockReleaseEffectGo.SetActive(false);
			}
		}
	}
}
