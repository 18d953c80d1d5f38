/*
 * Shows the hero placed in a temple inside the battle window, or a build-temple prompt when there
 * is no temple. While the hero sleeps, a panel shows the time left and the gem cost to wake it,
 * which Update refreshes whenever the timer value changes. Init picks the temple's hero and builds
 * its model. SetHeroModel rebuilds the model and decides whether the sleep panel shows. The
 * finish-sleep click spends gems, ends the sleep and rebuilds the model.
 */
using UnityEngine;

public class BattleWindowHeroComponent : MonoBehaviour {
	public GameObject				finishSleepGo;
	public UILabel					remainedTimeLabel;
	public UILabel					finishCostLabel;
	public GameObject				heroModel;
	public GameObject				buildTempleGo;
	public GameObject				particleCompleteSleep;

	/// <summary>
	/// This holds the last remaining time shown, and it is also what the finish-sleep click uses to
	/// price the gem cost.
	/// </summary>
	private long					_lastRemainingTime;

	private Player.Bg.BgObject heroTemple { get; set; }
	private Player.Hero.HeroObject heroObject { get; set; }

	void Update() {
		if (heroObject == null)
			return;

		// Sleep is tracked only while the sleep panel is active. When sleepStartTime returns to 0,
		// SetHeroModel rebuilds the model and hides the panel, so that branch runs only once.
		if (finishSleepGo.activeSelf) { // isTimelineBarActive
			if (heroObject.sleepStartTime != 0) {
				long	remainingTime	= TimerManager.instance.GetRemainingTime(heroObject.GetSleepTimerID());

				// The labels are rewritten only when the timer value changes, not every frame.
				if (remainingTime != _lastRemainingTime) {
					_lastRemainingTime			= remainingTime;
					remainedTimeLabel.text		= JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
					finishCostLabel.text		= Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainingTime).ToString();
				}
			} else { // 수면이 끝났다면 모델을 다시 그린다
				SetHeroModel();
			}
		}
	}

	public void Init(Player.Bg.BgObject heroTemple) {
		// With no temple, this object hides itself and the build-temple prompt shows instead.
		if (heroTemple == null) {
			this.gameObject.SetActive(false);
			buildTempleGo.gameObject.SetActive(true);
			return;
		}

		this.gameObject.SetActive(true);
		buildTempleGo.gameObject.SetActive(false);

		finishSleepGo.SetActive(false);
		particleCompleteSleep.SetActive(false);
		this.heroTemple = heroTemple;

		// The hero is looked up by the temple's id. When none is found, heroObject stays null, no
		// model is built, and Update does nothing.
		heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(this.heroTemple.id);

		SetHeroModel();
	}

	private void SetHeroModel() {
		// Old model children are removed before a new model is created, so models do not stack.
		DestroyHeroModel();

		if (heroObject != null) {
			Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel, heroObject.heroProductTable, heroObject.id, false);
			finishSleepGo.SetActive(heroObject.sleepStartTime != 0);
		}
	}

	public void DestroyHeroModel() {
		if (heroModel != null) {
			Transform	trans	= heroModel.transform;
			int			childs	= trans.childCount;

			// Children are destroyed from the last index down to the first.
			for (int index = childs - 1; index >= 0; index--) {
				Destroy(trans.GetChild(index).gameObject);
			}
		}
	}

	private void OnClickPlaceHeroButton() {
		PlaceHeroWindow.InitArguments arg = new PlaceHeroWindow.InitArguments();

		arg.selectedBgObject = heroTemple;
		WindowManager.instance.PushWindow<PlaceHeroWindow>(arg, true);
	}

	private void OnClickFinishSleepButton() { // 휴식시간 끝내기
		// The cost is computed from the last remaining time Update saw, not from the timer at the
		// moment of the click.
		int cost								= Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_lastRemainingTime);
		bool canUseGem							= Main.instance.myPlayerDataManager.playerData.basicData.gem >= cost;

		if (canUseGem) {
			Main.instance.myPlayerDataManager.playerData.basicData.UseGem(cost);

			heroObject.FinishSleepNow();

			// The hero is fetched again by id for the action log request after its sleep has
			// ended.
			Player.Hero.HeroObject heroObject2	= Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroObject.id);
			NetworkManager.instance.RequestActionLogHero(heroObject2, ActionLogType.HERO_COOLTIME_IMMEDIATE);

			finishSleepGo.SetActive(false);
			particleCompleteSleep.SetActive(true);

			SetHeroModel();
		} else {
			PopupHelper.instance.NeedGemPopup();
		}
	}

	/// <summary>
	/// This hides the completion particle that the finish-sleep click turned on.
	/// </summary>
	private void InActiveParticleCompleteSleep() {
		particleCompleteSleep.SetActive(false);
	}
}
