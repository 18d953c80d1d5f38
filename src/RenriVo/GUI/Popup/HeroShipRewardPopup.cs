/*
 * Fills a reward popup with up to four non-hero reward entries, shown as cloned components in a
 * grid, and with one experience panel for each hero in the result list. Each reward and hero entry
 * is a dictionary whose first pair holds the reward type or the hero id. Each hero panel receives
 * the old and new level and experience. After that, the new experience is written back to the
 * player's hero object, so the panels must be set up before that write.
 */
using RenriVo.GUI.BaseSystem;

using System.Collections.Generic;
using RenriVo.Controller;
using Player.Hero;
using Player.Inbox;
using LocalizationSystem;
using System.Linq;
using RenriVo.GUI.Components;
using RenriVo.Base;
using UnityEngine;

namespace RenriVo.GUI.Popup
{
	public class HeroShipRewardPopup : BasePopup
	{
		public struct InitArgument
		{
			public List<Dictionary<InboxItemType,object>> rewards;
			public List<Dictionary<string,long>> heroes; 
		}
	
		public GameObject heroShipRewardComponent;
		public UIGrid rewardGrid;

		public AttackResultHeroComponent[] heroComponents;
		
		public override void Init (object arg)
		{
			base.Init (arg);
			
			// This is a direct cast, so arg must be an InitArgument and both lists must be
			// non-null.
			InitArgument initArgs = (InitArgument)arg;
			
			// 초기화
			rewardGrid.gameObject.DeleteChildObject (true);

			// 리워드 아이템들 생성
			List<Dictionary<InboxItemType, object>> rewards = initArgs.rewards;
			// Only the first four entries are looked at. Hero entries among them are skipped
			// rather than replaced, so fewer than four items can show. The type comes from the
			// first key of each dictionary.
			for(int i = 0; i < UnityEngine.Mathf.Min(4, rewards.Count); i++)
			{
				if(rewards[i].ElementAt(0).Key != InboxItemType.Hero)
				{
					GameObject cloned = UnityEngine.Object.Instantiate(heroShipRewardComponent) as GameObject;
					cloned.transform.parent = rewardGrid.transform;
					cloned.transform.localPosition = UnityEngine.Vector3.zero;
					cloned.transform.localScale = UnityEngine.Vector3.one;
					
					HeroShipRewardComponent comp = cloned.GetComponent<HeroShipRewardComponent>();
					comp.Init(rewards[i]);
				}
			}
			
			rewardGrid.repositionNow = true;
						
			List<Dictionary<string,long>> heroes = initArgs.heroes;
			
			for (int i = 0; i < heroComponents.Length; i++) 
			{
				if(i < heroes.Count)
				{
					HeroObject hero_object = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroes[i].ElementAt(0).Key);
					int currentStar = hero_object.heroProductTable.grade;
					int currentExp = hero_object.exp;
					int currentSoloLevel = HeroTable.instance.GetHeroLevelFromExp(currentStar, currentExp);
					
					int exp = 0;
					int soloLevel = 0;
					
					// 경험치 바 갱신
					exp = heroes[i].GetInt(hero_object.id);
					// The new experience is read from the entry under the hero's id. For example,
					// with currentExp 120 and a stored 200, the panel gets a gain of 200 - 120 =
					// 80, or 0 if the hero is at max level.
					soloLevel = HeroTable.instance.GetHeroLevelFromExp(currentStar, exp);
					
					// 별 업
					int stars = hero_object.isMaxLevel ? 0 : 0;
					
					// 경험치 추가
					int experience = hero_object.isMaxLevel? 0 : (exp - currentExp);
					
					heroComponents[i].gameObject.SetActive(true);
					heroComponents[i].Init(hero_object, currentSoloLevel, currentExp, soloLevel, exp, stars, experience);
					
					// This write comes after the panel's Init so that the panel receives the
					// values from before the reward.
					hero_object.exp = exp;
				}
				else
				{
					// Panels with no matching hero entry are hidden.
					heroComponents[i].gameObject.SetActive(false);
				}
			}
		}
		
		public override void Close ()
		{
			base.Close ();
		}
		
		public override void BackButton()
		{
			OnClickCloseButton();
		}
		
		void OnEnable()
		{
			// Plays the reward sound each time the popup is enabled. It is skipped when sound is
			// off, when the clip is already playing, or when the id is not valid for the audio
			// controller.
			if(Settings.instance.sound && !AudioController.IsPlaying("Achievement_GetReward") && AudioController.IsValidAudioID("Achievement_GetReward"))
				AudioController.Play("Achievement_GetReward");
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
