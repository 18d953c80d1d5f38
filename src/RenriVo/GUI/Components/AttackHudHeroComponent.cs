/*
 * Shows one hero's slot on the attack HUD. Init sets the button skin, face icon and level, and
 * only then does Update run. Each frame Update picks one of three displays: hero in a background
 * temple, hero sleeping with a cooldown timer, or idle. Process on a sleeping hero queues a
 * two-button popup that quotes a gem cost. Its confirm handler spends the gems and ends the sleep,
 * or shows a not-enough-gem message.
 */
#region	Includes

using System;

using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;

using Player.Hero;

#endregion Includes



namespace RenriVo.GUI.Components
{
	public class AttackHudHeroComponent : MonoBehaviour
	{
		#region	Attribute

		/// <summary>
		/// Init uses the preset pair when isPresetHero is true and the normal pair otherwise.
		/// </summary>
		private const string HERO_BUTTON_NORMAL_NAME = "CommonButton_BigBase_NoShadow";
        private const string HERO_BUTTON_NORMAL_PRESSED_NAME = "CommonButton_bigBase_NoShadow_Pressed";

        private const string HERO_BUTTON_PRESET_NAME = "PanFace_GoodEvil";
        private const string HERO_BUTTON_PRESET_PRESSED_NAME = "PanFace_Pain";

        private const string SLEEP_HERO_SPRITE_NAME = "TroopCircleButton_Lock";
        private const string DEFENSE_HERO_SPRITE_NAME = "CommonIcon_Wall";

        public UISprite heroIconUi;
		public UILabel heroLevelLabelUi;
		public UISprite heroStateIconUi;
		public UILabel coolTimeLabelUi;
		public UISlider coolTimeProgressbarUi;
		
		public UIImageButton imageButton;
		
		private HeroObject _heroObject;
		private AttackHud _attackHud;
		private bool _isPresetHero;

		#endregion Attribute


		#region	Properties

		/// <summary>
		/// Fetched from NguiController on first access and cached; OnDestroy clears the cache.
		/// </summary>
		private AttackHud attackHud
		{
			get
			{
				if (_attackHud == null)
				{
					_attackHud = NguiController.instance.attackHud.GetComponent<AttackHud>();
				}
				
				return _attackHud;
			}
		}

		#endregion Properties


		#region	Inherited Function
		
		/// <summary>
		/// Set only at the end of Init. Update reads _heroObject, which stays null until Init
		/// assigns it, so Update must not run before then.
		/// </summary>
		private bool _isInit = false;
		
		private void Update()
		{
			// 초기화가 덜 됐을 경우 return
			if (!_isInit)
			{
				return;
			}
			
			// A non-empty temple id wins over the sleeping state: the state icon shows with an
			// empty sprite and the cooldown bar is hidden.
			if (!string.IsNullOrEmpty(_heroObject.currentBgHeroTempleId))
			{
				if (!heroStateIconUi.gameObject.activeSelf)
				{
					heroStateIconUi.gameObject.SetActive(true);
				}

				// Each widget property is compared before it is set, so frames where nothing
				// changed write nothing.
				if (heroStateIconUi.spriteName != string.Empty)
				{
					heroStateIconUi.spriteName = string.Empty;
				}

				if (coolTimeProgressbarUi.gameObject.activeSelf)
				{
					coolTimeProgressbarUi.gameObject.SetActive(false);
				}
			}
			else if (_heroObject.state == HeroState.SLEEPING)
			{
				if (!heroStateIconUi.gameObject.activeSelf)
				{
					heroStateIconUi.gameObject.SetActive(true);
				}

				if (heroStateIconUi.spriteName != string.Empty)
				{
					heroStateIconUi.spriteName = string.Empty;
				}

				if (!coolTimeProgressbarUi.gameObject.activeSelf)
				{
					coolTimeProgressbarUi.gameObject.SetActive(true);
				}
				
				long remainingTime = TimerManager.instance.GetRemainingTime(_heroObject.GetSleepTimerID());
				// The bar fills as the timer runs down, e.g. coolTime 600 with 150 remaining gives
				// 1 - 0.25 = 0.75.
				float currentValue = 1.0f - (remainingTime / (float)_heroObject.heroProductTable.coolTime);
				string remainingTimeString = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
				
				if (coolTimeProgressbarUi.sliderValue != currentValue)
				{
					coolTimeProgressbarUi.sliderValue = currentValue;
				}
				
				if (coolTimeLabelUi.text != remainingTimeString)
				{
					coolTimeLabelUi.text = remainingTimeString;
				}
			}
			else
			{
				if (heroStateIconUi.gameObject.activeSelf)
				{
					heroStateIconUi.gameObject.SetActive(false);
				}
				
				if (coolTimeProgressbarUi.gameObject.activeSelf)
				{
					coolTimeProgressbarUi.gameObject.SetActive(false);
				}
			}
		}

		private void OnDestroy()
		{
			_attackHud = null;
		}

		#endregion Inherited Function


		#region	Public Function

		public void Init(HeroObject heroObject, bool isPresetHero)
		{
			_isPresetHero					= isPresetHero;
			// The chained assignment gives the target, hover and normal sprites the same name;
			// only the pressed sprite differs.
			imageButton.target.spriteName	= 
				imageButton.hoverSprite		= 
				imageButton.normalSprite	= _isPresetHero ? HERO_BUTTON_PRESET_NAME : HERO_BUTTON_NORMAL_NAME;
			imageButton.pressedSprite		= _isPresetHero ? HERO_BUTTON_PRESET_PRESSED_NAME : HERO_BUTTON_NORMAL_PRESSED_NAME;
			
			_heroObject = heroObject;

			heroIconUi.spriteName		= heroObject.heroResourceTable.heroFaceTextureName;

			// A face sprite missing from the atlas falls back to the default hero icon, so the
			// lookup on the next line finds a sprite.
			if (heroIconUi.atlas.GetSprite(heroIconUi.spriteName) == null)
			{
				heroIconUi.spriteName	= "HudBgMenuIcon_HeroDefault";
			}

			Rect spriteRect = heroIconUi.atlas.GetSprite(heroIconUi.spriteName).outer;
			
			// The icon is scaled to half the sprite's outer size, e.g. a 120×100 sprite gives a
			// scale of 60×50.
			heroIconUi.transform.localScale = (Vector3.up * spriteRect.height + Vector3.right * spriteRect.width) * 0.5f;
			heroLevelLabelUi.text		= heroObject.heroProductTable.level.ToString();
			
			_isInit						= true;
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void Process()
		{
			// Does nothing unless the hero is sleeping.
			if (_heroObject.state == HeroState.SLEEPING)
			{
				FinishSleep();
			}
		}

		public void FinishSleep()
		{
			// The cost comes from the sleep time remaining when the popup opens, and it appears in
			// both the description and the first button.
			int useGem = Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(
				TimerManager.instance.GetRemainingTime(_heroObject.GetSleepTimerID()));
			
			TwoButtonPopup.InitArguments twoButtonPopupInitArguments = new TwoButtonPopup.InitArguments();
			
			twoButtonPopupInitArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_FinishSleep);
			twoButtonPopupInitArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_FinishSleep_Desc),
				_heroObject.heroName, useGem.ToString());
			twoButtonPopupInitArguments.resourceType = BasePopup.ResourceType.GEM;
			twoButtonPopupInitArguments.firstButtonText = useGem.ToString();
			twoButtonPopupInitArguments.firstButtonClickHandler = FinishSleepNow;
			twoButtonPopupInitArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			twoButtonPopupInitArguments.secondButtonClickHandler = CancelFinishSleepNow;
			
			PopupManager.instance.Enqueue<TwoButtonPopup>(twoButtonPopupInitArguments);
		}
		
		private void FinishSleepNow(object arg)
		{
			// Closes the popup first, whatever the outcome of the purchase.
			PopupManager.instance.Dequeue();
			
			// The cost is worked out again here because the timer kept running while the popup was
			// open, so the charge can differ from the quoted price.
			int useGem = Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(
				TimerManager.instance.GetRemainingTime(_heroObject.GetSleepTimerID()));
			
			// When UseGem fails, the sleep keeps running and a 5-second system message is shown
			// instead.
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(useGem))
			{
				_heroObject.FinishSleepNow();
				
				// gem 사용 통계 보내기
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW, useGem);
			}
			else
			{
				NguiController.instance.SystemMessage(
					LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGem), 5.0f);
			}
		}
		
		private void CancelFinishSleepNow(object arg)
		{
			PopupManager.instance.Dequeue();
		}

		#endregion Public Function
	}
}
