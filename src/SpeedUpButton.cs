/*
 * Speed toggle for the battle HUD that cycles TimerManager's playback speed and shows the matching
 * icon and spinning effect. OnEnable uses the VIP reward table and VIP effect state to decide
 * whether speed-up is allowed for this HUD type. It then shows the lock or unlock visuals and
 * restarts the cycle at step 1. SetSpeedUpAllowed can override that decision later.
 * OnClickSpeedUpButton advances _count and applies that step's sprite, timer speed and rotation
 * speed.
 */
using UnityEngine;
using JDefine;
using LocalizationSystem;
using Player;
using Player.Vip;

public class SpeedUpButton : MonoBehaviour 
{
	public enum HudType
	{
		ATTACK,
		DEFENSE,
		REPLAY,
		TRAINING,
	}
	
	/// <summary>
	/// Timer speed multipliers applied at cycle steps 1, 2 and 3.
	/// </summary>
	private const float SINGLE = 1.0f;
	private const float DOUBLE = 2.0f;
	private const float TRIPLE = 3.0f;
	
	public GameObject selectedEffectGo;
	public GameObject lockSpriteGo;
	public GameObject lockReleaseEffectGo;
	public UISprite speedSprite;	
	
	public HudType hudType = HudType.ATTACK;

	JTransform_Rotate _transformRotate;
	UIImageButton _imageButton;
	
	/// <summary>
	/// Current cycle step, counted from 1; step 1 is normal speed.
	/// </summary>
	int _count = 0;
	bool _isSpeedUpAllowed = false;
	
	public bool isSpeedUpAllowed
	{
		get { return _isSpeedUpAllowed; }
	}

	void OnClickSpeedUpButton()
	{
		if(hudType == HudType.ATTACK || hudType == HudType.DEFENSE || hudType == HudType.TRAINING)
		{
			// In attack, defense and training HUDs a locked button only shows a five-second system
			// message and changes nothing. The message is the VIP-off text when the VIP effect is
			// off, otherwise a guild or normal text with the star count and required grade.
			if(_isSpeedUpAllowed == false)
			{
                if (!Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
                {
                    string message = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DoubleActivateVipOff), ConfigDataTable.instance.speedUpAllowedStarCount);
                    NguiController.instance.SystemMessage(message, 5f);
                    return;
                }

				string message2 = string.Empty;
				if(Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
				{
					message2 = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_GuildDoubleActivate), 
					                         ConfigDataTable.instance.speedUpAllowedStarCount, 
					                         Main.instance.myPlayerDataManager.playerData.vipData.GetSpeedUpAllowedGrade());
				}
				else
				{
					message2 = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DoubleActivate), 
					                         ConfigDataTable.instance.speedUpAllowedStarCount, 
					                         Main.instance.myPlayerDataManager.playerData.vipData.GetSpeedUpAllowedGrade());
				}
				
				NguiController.instance.SystemMessage(message2, 5f);
				
				return;
			}
			
			_count++;
			selectedEffectGo.SetActive(true);
			
			// These HUD types cycle between two steps: from 1 a click gives 2, and from 2 it wraps
			// to 1.
			if(_count > 2)
			{	
				_count = 1;
			}

			if(_count == 1)
			{
				speedSprite.spriteName = "HudBgMenuIcon_1xspeed";	
				TimerManager.instance.speed = SINGLE;
				_transformRotate.speed = 0f;
			}
						
			else if(_count == 2)
			{
				speedSprite.spriteName = "HudBgMenuIcon_2xspeed";	
				TimerManager.instance.speed = DOUBLE;
				_transformRotate.speed = 10f;
			}
		}
		
		else if(hudType == HudType.REPLAY)
		{
			_count++;

            // Replays get a third step only when allowed, e.g. clicks from step 1 give 2, 3, 1;
            // otherwise they wrap after 2 like the other HUDs.
            if (_isSpeedUpAllowed)
            {
                if (_count > 3)
                {
                    _count = 1;
                }
            }
            else
            {
                if (_count > 2)
                {
                    _count = 1;
                }
            }

			selectedEffectGo.SetActive(true);

			if(_count == 1)
			{
				speedSprite.spriteName = "HudBgMenuIcon_1xspeed";	
				TimerManager.instance.speed = SINGLE;
				_transformRotate.speed = 0f;				
			}
			
			else if(_count == 2)
			{
				speedSprite.spriteName = "HudBgMenuIcon_2xspeed";										

				TimerManager.instance.speed = DOUBLE;
				_transformRotate.speed = 10f;
			}
			
			else if(_count == 3)
			{
				// Step 3 sets the timer speed to TRIPLE and spins the effect fastest, at 15.
				speedSprite.spriteName = "HudBgMenuIcon_4xspeed";										
				
				TimerManager.instance.speed = TRIPLE;
				_transformRotate.speed = 15f;
			}
		}
	}
	
	void OnEnable()
	{		
		_imageButton = gameObject.GetComponent<UIImageButton>();
		if (_imageButton == null)
		{
			// Without these components the method returns before the permission and lock visuals
			// are set.
			return;
		}
		
		_transformRotate = selectedEffectGo.GetComponent<JTransform_Rotate>();
		if (_transformRotate == null)
		{
			return;
		}

		_transformRotate.speed = 0f;
		
		VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
		int vipGrade = vipData.grade;
		VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(vipGrade);
		// Attack and replay require the VIP effect to be on and the grade's reward flag to be set;
		// a missing reward table means not allowed. Defense and training are always allowed.
		if (hudType == HudType.ATTACK)
		{
			if (vipRewardTable == null)
			{
				_isSpeedUpAllowed = false;
			}
			else
			{
                _isSpeedUpAllowed = vipData.isVipEffectOn && vipRewardTable.attack2x;
			}
		}
		else if(hudType == HudType.REPLAY)
		{
			if(vipRewardTable == null)
			{
				_isSpeedUpAllowed = false;
			}
			else
			{
                _isSpeedUpAllowed = vipData.isVipEffectOn && vipRewardTable.replay4x;
			}
		}				
		else if(hudType == HudType.DEFENSE)
		{
			_isSpeedUpAllowed = true;
		}
		else if(hudType == HudType.TRAINING)
		{
			_isSpeedUpAllowed = true;
		}
		
		if (lockSpriteGo != null)
		{
			lockSpriteGo.SetActive(!_isSpeedUpAllowed);
		}

		_count = 1;
		selectedEffectGo.SetActive(true);
		if (lockReleaseEffectGo != null)
		{
			lockReleaseEffectGo.SetActive(_isSpeedUpAllowed);
		}
	}
	
	void OnDestroy()
	{
		_imageButton = null;
		_transformRotate = null;
	}

	void OnDisable()
	{
		_count = 1;
		_transformRotate.speed = 10f;
		speedSprite.spriteName = "HudBgMenuIcon_1xspeed";
	}

	/// <summary>
	/// Overrides the permission computed in OnEnable and restarts the cycle at step 1, without
	/// changing the current sprite or timer speed.
	/// </summary>
	public void SetSpeedUpAllowed(bool allowed)
	{
		_isSpeedUpAllowed = allowed;
		if (lockSpriteGo != null)
		{
			lockSpriteGo.SetActive(!_isSpeedUpAllowed);
		}

		if (lockReleaseEffectGo != null)
		{
			lockReleaseEffectGo.SetActive(_isSpeedUpAllowed);
		}

		_count = 1;
		selectedEffectGo.SetActive(true);
	}
}	
