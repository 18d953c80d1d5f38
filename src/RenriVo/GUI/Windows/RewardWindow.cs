/*
 * Shows a result screen whose title sprite and OK-button target are set by whichever InitAs method
 * is called after Init. The summon variant also fills a localized name-and-level label and builds
 * a hero model under heroModel. ConfirmSummon destroys that model before popping the window.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using Player.Troop;
using Player.Hero;
using Player.Mission;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
	public class RewardWindow : RenriVo.GUI.BaseSystem.BaseWindow
	{
		public UISprite rewardTitelImage;
		public UILabel rewardLabel;
		public Transform heroModel;
		public UIButtonMessage okButtonMessage;

		private HeroObject _heroObject;
		private Player.Bg.BgHero _bgHero;

		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
		}
		
		public override void Close()
		{
			base.Close ();
		}

		public void InitAsLevelUpReward()
		{
			rewardTitelImage.spriteName = "ResultWindow_LevelUp";
			// The OK button invokes a method by this name string, so the target method's name must
			// match it exactly.
			okButtonMessage.functionName = "OnClickCloseButton";
		}
		
		public void InitAsMissionReward(MissionInfoTable missionTable)
		{
			rewardTitelImage.spriteName = "ResultWindow_GoodJob";
			okButtonMessage.functionName = "OnClickCloseButton";
		}

		public void InitAsSummon(HeroObject summonedHeroObject)
		{
			if (summonedHeroObject != null)
			{
				HeroProductTable t = summonedHeroObject.heroProductTable;
				rewardLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_NameWithLevel), summonedHeroObject.heroName, t.level);

				rewardTitelImage.spriteName = "ResultWindow_GoodJob";
                
                // Any earlier model is removed first, so repeated summon calls leave only one
                // model under heroModel.
                DestroyUIHero();
				_heroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, t, "temp", true);
			}
			
			// Set even when the hero is null, so OK still closes the window through ConfirmSummon.
			okButtonMessage.functionName = "ConfirmSummon";
		}

		public void DestroyUIHero()
		{
			if (_heroObject != null)
			{
				_heroObject.DestroyHeroGo();
				
				// Cleared so a second call does nothing and the next summon starts fresh.
				_heroObject = null;
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		public void ConfirmSummon()
		{
			DestroyUIHero();
			
			WindowManager.instance.PopWindow(null);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(WindowManager.instance.GetWindow<HeroSummonWindow>().GetType());
		}
	}
}
