/*
 * Shows one hero's experience result after a battle: a level label, a progress bar, the
 * percentage, the earned-experience count and a level-up effect. Init must run first; it sets the
 * starting bar and labels and stores the before and after levels and the bar end value. Update
 * then waits TWEEN_DURATION seconds before animating anything. After that, the bar fills and wraps
 * once per level gained and settles on the final fraction, while the earned-experience number
 * counts from expTweenFrom to expTweenTo over one more TWEEN_DURATION.
 */
using UnityEngine;

public class AttackResultHeroComponent : MonoBehaviour {
	private const float TWEEN_DURATION = 1.0f;

	public HeroGradeComponent		heroGradeComponent;
	public UILabel					heroLevelLabel;
	public UILabel					heroExpPercentageLabel;
	public UILabel					earnExpLabel;
	public UISlider					expProgressBar;
	public GameObject				levelUpEffect;
	public UITexture				heroTexture;
	public UISprite					heroBackground;

	private int		_afterBattleHeroLevel;
	private int		_barUpCounter;
	private float	_barUpStartValue;
	private float	_barUpEndValue;

	private bool	_isBarUpDone			= false;
	private bool	_isTweenStarted			= false;

	private int		_expTweenFrom			= 0;
	private int		_expTweenTo				= 0;
	private float	_tweenStartTime			= 0;
	private float	_waitTime				= 0f;
	private float	_barUpSpeed				= 0;

	private string	_expLabelText;

	private Player.Hero.HeroObject	_deployedHeroObject;

	//---------------------------------------------------------------------------------------------------
	// Init
	//---------------------------------------------------------------------------------------------------
	public void Init(Player.Hero.HeroObject deployedHeroObject
					, int beforeBattleHeroLevel
					, int beforeBattleHeroExp
					, int afterBattleHeroLevel
					, int afterBattleHeroExp
					, int expTweenFrom
					, int expTweenTo
					) {
		var				heroData		= Main.instance.myPlayerDataManager.playerData.heroData;
		_deployedHeroObject							= deployedHeroObject;

		var				heroGrade			= deployedHeroObject.heroProductTable.grade;
		var				get_exp				= afterBattleHeroExp - beforeBattleHeroExp;

		_afterBattleHeroLevel						= afterBattleHeroLevel;
		// The counter starts at the old level and is compared with _afterBattleHeroLevel in
		// Update; each time the bar wraps past full, it moves up one level.
		_barUpCounter								= beforeBattleHeroLevel;
		_isBarUpDone								= false;
		_isTweenStarted								= false;

		_waitTime									= 0.0f;
		_expTweenFrom								= expTweenFrom;
		_expTweenTo									= expTweenTo;
		// Both ends of the bar are fractions from 0 to 1, each computed for its own level, so the
		// end value can be lower than the start value after a level-up.
		_barUpStartValue							= heroData.GetHeroCurrentExpPercentage(heroGrade, beforeBattleHeroLevel, (float)beforeBattleHeroExp);
		_barUpEndValue								= heroData.GetHeroCurrentExpPercentage(heroGrade, afterBattleHeroLevel, (float)afterBattleHeroExp);

		// The speed is in bar fills per second, so all the level-ups together take about
		// TWEEN_DURATION. For example, going from level 3 to 5 gives 2 fills per second. With no
		// level gained, the bar moves at half a fill per second.
		if(afterBattleHeroLevel - beforeBattleHeroLevel > 0) {
			_barUpSpeed = ((afterBattleHeroLevel - beforeBattleHeroLevel) / TWEEN_DURATION);
		} else {
			_barUpSpeed = 0.5f;
		}

		expProgressBar.sliderValue		= _barUpStartValue;

		_expLabelText					= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleResultWindow_HeroExpPlus);
		earnExpLabel.text				=	string.Format(_expLabelText, _expTweenFrom)
										;
		heroLevelLabel.text 			=	_deployedHeroObject.GetStrLevel(beforeBattleHeroLevel);
		// The label already shows the final percentage, cut to two decimals rather than rounded:
		// 0.12345 becomes 1234.5, is floored to 1234, then shown as 12.34%.
		heroExpPercentageLabel.text		=	string.Format("{0}%", Mathf.Floor(_barUpEndValue * 10000) / 100)
										;
		// A max-level hero that gained no experience shows a full bar and "MAX". Update also skips
		// the bar animation for any max-level hero.
		if (deployedHeroObject.isMaxLevel == true && beforeBattleHeroExp == afterBattleHeroExp) {
			heroExpPercentageLabel.text = "MAX";
			expProgressBar.sliderValue	= 1;
		}

		levelUpEffect.SetActive(_afterBattleHeroLevel > beforeBattleHeroLevel);

		heroTexture.mainTexture					= _deployedHeroObject.heroResourceTable.heroFaceTexture;
		heroGradeComponent.Init(deployedHeroObject.heroProductTable, true);

		string gradeNumber						= string.Empty;

		// Grades 6, 5 and 4 each get their own rimmed background. Every other grade gets the plain
		// one.
		switch (heroGrade) {
			case 6 : gradeNumber = "CommonButton_BigBase_Hero";			break;
			case 5 : gradeNumber = "CommonButton_BigBase_HeroSilver";	break;
			case 4 : gradeNumber = "CommonButton_BigBase_HeroBronze";	break;
			default: gradeNumber = "CommonButton_BigBase_NoRim_normal";	break;
		}

		heroBackground.spriteName				= gradeNumber;
	} // Init

	//---------------------------------------------------------------------------------------------------
	// Update
	//---------------------------------------------------------------------------------------------------
	void Update() {
		// _waitTime keeps growing after the delay. It only gates the start of the animation.
		_waitTime	+= Time.deltaTime;

		if (_waitTime < TWEEN_DURATION) {
			return;
		}

		// Once _isBarUpDone is set, the bar stays untouched. The earned-experience tween below
		// keeps running either way.
		if (!_isBarUpDone && !_deployedHeroObject.isMaxLevel) {
			// Exp Progress bar
			if (_barUpCounter < _afterBattleHeroLevel) {
				if (expProgressBar != null) {
					expProgressBar.sliderValue	+= _barUpSpeed * Time.deltaTime;

					// When the bar overflows, it restarts from 0 rather than from the leftover
					// amount, and the label moves up one level.
					if (expProgressBar.sliderValue >= 1f) {
						expProgressBar.sliderValue	 = 0;

						++_barUpCounter;

						heroLevelLabel.text = _deployedHeroObject.GetStrLevel(_barUpCounter);
					}
				}
			} else {
				if (expProgressBar != null) {
					// On the final level, the bar climbs until it passes _barUpEndValue and is
					// then set to exactly that value, which ends the bar animation.
					if (expProgressBar.sliderValue <= _barUpEndValue) {
						expProgressBar.sliderValue	+= _barUpSpeed * Time.deltaTime;
					} else {
						expProgressBar.sliderValue	 = _barUpEndValue;
						_isBarUpDone				 = true;
					}
				}
			}
		}

		// Earned exe updates
		if (!_isTweenStarted) {
			// The first frame after the delay only records the start time. The count-up begins on
			// the next frame.
			_tweenStartTime		= Time.time;
			_isTweenStarted		= true;
		} else {
			// t runs from 0 to 1 over TWEEN_DURATION. With from 100, to 300 and t 0.5, the label
			// shows 200, formatted with thousands separators.
			float	t		= (Time.time - _tweenStartTime) / TWEEN_DURATION;

			if (t <= 1f) {
				if (earnExpLabel != null) {
					earnExpLabel.text = string.Format(_expLabelText
													, ((int)Mathf.Lerp(_expTweenFrom, _expTweenTo, t)).ToString("#,0")
													);
				}
			} else {
				// After t passes 1, the label is pinned to the exact target, so it still ends on
				// expTweenTo when the last frame's t is not exactly 1.
				if (earnExpLabel != null) {
					earnExpLabel.text = string.Format(_expLabelText
													, _expTweenTo.ToString("#,0")
													);
				}
			}
		}
	} // Update
}
