/*
 * Animates one hero's experience gain on the battle result screen. Init stores the levels and
 * converts the before and after exp into bar fractions through HeroData. It also sets the labels
 * and a fill speed. Update then waits TWEEN_DURATION and fills the bar through each gained level,
 * wrapping at full and raising the level label. The bar settles at the final fraction. Meanwhile
 * the earned-exp label counts from expTweenFrom to expTweenTo over another TWEEN_DURATION. Update
 * does nothing until Init has set the hero.
 */
#region	Includes

using UnityEngine;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;

using Player.Hero;

#endregion Includes



namespace RenriVo.GUI.Components
{
	public class AttackResultHeroComponent : MonoBehaviour
	{
		#region	Attribute

		// 경험치가 차오르는 시간
		private const float TWEEN_DURATION = 1.0f;
		
		public HeroGradeComponent	heroGradeComponent;

		public UILabel				heroLevelLabel;
		public UILabel				heroExpPercentageLabel;
		public UILabel				earnExpLabel;
		public UISlider				expProgressBar;
		public GameObject			levelUpEffect;
		public UITexture			heroTexture;
		public UISprite				heroBackground;

		private int		_afterBattleHeroLevel;

		private int	_barUpCounter;
		private float				_barUpStartValue;
		private float				_barUpEndValue;
		private bool				_isBarUpDone;
		private bool				_isTweenStarted;
		private int					_expTweenFrom;
		private int					_expTweenTo;
		private float				_tweenStartTime;
		private float				_waitTime; // 게이지가 차오르기 전 대기하는 시간
		private float				_barUpSpeed; // 게이지가 차오르는 속도
		private string				_expLabelText;
		private HeroObject			_deployedHeroObject;
		
		#endregion Attribute



		#region	Public Function

		public void Init(HeroObject deployedHeroObject, int beforeBattleHeroLevel, int beforeBattleHeroExp, int afterBattleHeroLevel, int afterBattleHeroExp, int expTweenFrom, int expTweenTo)
		{
			HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;

			_deployedHeroObject			= deployedHeroObject;
			int heroGrade				= deployedHeroObject.heroProductTable.grade;

			_afterBattleHeroLevel		= afterBattleHeroLevel;
			
			_barUpCounter				= beforeBattleHeroLevel;
			_isBarUpDone				= false;
			_isTweenStarted				= false;
			_waitTime					= 0.0f;
			_expTweenFrom				= expTweenFrom;
			_expTweenTo					= expTweenTo;
			
			_barUpStartValue			= heroData.GetHeroCurrentExpPercentage(heroGrade, beforeBattleHeroLevel, beforeBattleHeroExp);
			_barUpEndValue				= heroData.GetHeroCurrentExpPercentage(heroGrade, afterBattleHeroLevel, afterBattleHeroExp);

			// The speed is in bar fractions per second and equals the number of levels gained. For
			// example, 3 levels gives 3 per second, about a third of a second per bar. No level
			// gained gives 0.5.
			if (afterBattleHeroLevel - beforeBattleHeroLevel > 0)
			{
				_barUpSpeed				= (afterBattleHeroLevel - beforeBattleHeroLevel);
			}
			else
			{
				_barUpSpeed 			= 0.5f;
			}

			expProgressBar.sliderValue	= _barUpStartValue;

			_expLabelText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleResultWindow_HeroExpPlus);
			// The first text shows the raw starting value without digit grouping; Update formats
			// the values that follow with separators.
			earnExpLabel.text				= string.Format(_expLabelText, _expTweenFrom);
			heroLevelLabel.text				= _deployedHeroObject.GetStrLevel(beforeBattleHeroLevel);
			// Shows the final percentage from the start, cut to two decimals: 0.123456 →
			// floor(1234.56) = 1234 → 12.34%.
			heroExpPercentageLabel.text		= string.Format("{0}%", Mathf.Floor(_barUpEndValue * 10000.0f) / 100.0f);
			
			// A max-level hero with unchanged exp shows MAX and a full bar. Update never animates
			// the bar for max-level heroes.
			if (deployedHeroObject.isMaxLevel && beforeBattleHeroExp == afterBattleHeroExp)
			{
				heroExpPercentageLabel.text	= "MAX";
				expProgressBar.sliderValue	= 1f;
			}
			
			levelUpEffect.SetActive(_afterBattleHeroLevel > beforeBattleHeroLevel);
			heroTexture.mainTexture = _deployedHeroObject.heroResourceTable.heroFaceTexture;
			
			heroGradeComponent.Init(deployedHeroObject.heroProductTable, true);
			NguiController.instance.ChangeHeroButton(heroBackground, deployedHeroObject.heroProductTable, true);
		}

		private void Update()
		{
			_waitTime += Time.deltaTime;

			// _waitTime keeps growing, so after the first second this check always passes.
			if (_waitTime < TWEEN_DURATION)
			{
				return;
			}

			if (_deployedHeroObject == null)
			{
				return;
			}

			if (!_isBarUpDone && !_deployedHeroObject.isMaxLevel)
			{
				if (_barUpCounter < _afterBattleHeroLevel)
				{
					if (expProgressBar != null)
					{
						expProgressBar.sliderValue += _barUpSpeed * Time.deltaTime;	
						
						// Reaching the top wraps the bar to zero and advances the shown level,
						// once per gained level.
						if (expProgressBar.sliderValue >= 1.0f)
						{
							expProgressBar.sliderValue = 0.0f;
							_barUpCounter++;
							heroLevelLabel.text = _deployedHeroObject.GetStrLevel(_barUpCounter);
						}
					}
				}
				else
				{
					if (expProgressBar != null)
					{
						// Fills past the end fraction by at most one frame's step, then clamps to
						// the exact value and stops the bar.
						if (expProgressBar.sliderValue <= _barUpEndValue)
						{
							expProgressBar.sliderValue += _barUpSpeed * Time.deltaTime;					
						}
						else
						{
							expProgressBar.sliderValue = _barUpEndValue;
							_isBarUpDone = true;
						}
					}
				}
			}

			// The first frame after the wait only records the start time, so the label starts
			// counting from the next frame.
			if (!_isTweenStarted)
			{
				_tweenStartTime	= Time.time;
				_isTweenStarted	= true;
			}
			else
			{
				float tweenLerp = (Time.time - _tweenStartTime) / TWEEN_DURATION;

				if (tweenLerp <= 1.0f)
				{
					if (earnExpLabel != null)
					{
						// The lerp result is truncated and grouped: from 0 to 500 at half time
						// gives 250, and 12345 shows as 12,345.
						earnExpLabel.text		= string.Format(_expLabelText, ((int)Mathf.Lerp((float)_expTweenFrom, (float)_expTweenTo, tweenLerp)).ToString("#,0"));
					}
				}
				else
				{
					if (earnExpLabel != null)
					{
						earnExpLabel.text		= string.Format(_expLabelText, _expTweenTo.ToString("#,0"));
					}
				}
			}
		}

		#endregion Public Function
	}
}
