/*
 * Reward result screen set up by one of three InitAs methods. Each one chooses the title sprite
 * and, through okButtonMessage.functionName, which method the OK button calls. The summon variant
 * also shows the summoned hero's name and level and builds a UI model of the hero under heroModel.
 * ConfirmSummon destroys that model before popping the window.
 */
using UnityEngine;
using Player.Hero;
using Player.Mission;
using Player.Bg;

public class RewardWindow : BaseWindow {

	public UISprite rewardTitelImage;
	public UILabel rewardLabel;
	public Transform heroModel;
	public UIButtonMessage okButtonMessage;
	HeroObject _heroObject = null;
	BgHero _bgHero = null;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

	}

	public override void Close()
	{
		base.Close();
	}

	public void InitAsLevelUpReward()
	{
		rewardTitelImage.spriteName = "ResultWindow_LevelUp";
		// The OK button will call OnClickCloseButton, which passes the HeroSummonWindow type to
		// PopWindow.
		okButtonMessage.functionName = "OnClickCloseButton";
	}

	public void InitAsMissionReward(MissionInfoTable missionTable)
	{
		rewardTitelImage.spriteName = "ResultWindow_GoodJob";
		okButtonMessage.functionName = "OnClickCloseButton";
	}

	public void InitAsSummon(HeroObject summonedHeroObject)
	{
		// With a null hero, only the OK target changes; the title and label keep their previous
		// values.
		if (summonedHeroObject != null)
		{
			HeroProductTable heroProductTable = summonedHeroObject.heroProductTable;
			rewardLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_NameWithLevel), heroProductTable.name, heroProductTable.level);
			rewardTitelImage.spriteName = "ResultWindow_GoodJob";

			// 이미 넣어 둔게 있으면 삭제
			DestroyUIHero();
			// A model left by an earlier summon is destroyed first, so at most one hero model
			// exists under heroModel.
			_heroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroProductTable, "temp", true);

		}
		else
		{

		}

		okButtonMessage.functionName = "ConfirmSummon";
	}

	public void DestroyUIHero()
	{
		if (_heroObject != null)
		{
			_heroObject.DestroyHeroGo();
			_heroObject = null;
		}
	}

	public void ConfirmSummon()
	{
		// 윈도우를 팝 해 준다.
		DestroyUIHero();
		WindowManager.instance.PopWindow();
	}

	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow(WindowManager.instance.GetWindow<HeroSummonWindow>().GetType());
	}
}
