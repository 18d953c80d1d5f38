/*
 * Lets the player replace sleeping heroes in hero temples with awake ones, then continue or cancel
 * through callbacks given at init. Init stores the callbacks, unlocks one lock marker per built
 * temple, and shows the current temple heroes in fixed target slots. The auto-place button is
 * shown only when some temple hero is sleeping. The auto-place click fills empty built temples and
 * replaces sleeping temple heroes, taking awake heroes in order from a sorted list, and logs the
 * placements to the server when anything changed. Closing destroys the created hero views and
 * clears the lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using RenriVo;
using Player;
using Player.Hero;
using Player.Bg;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.Controller;


namespace RenriVo.GUI.Windows
{
	public class HeroAutoPlaceWindow : BaseWindow
	{
		
		
		
		/// <summary>
		/// The callbacks are read only from this struct; a window opened with anything else never
		/// sets them.
		/// </summary>
		public struct InitArguments
		{
			public System.Action<object> callback;
			public object argumentForCallback;
			public System.Action<object> cancelCallback;
		}
		
		System.Action<object> _callback;
		object _callbackArg;
		System.Action<object> _cancelCallback;
		
		PlayerData _myPlayerData = null;
		
		public GameObject heroListComponentPrefab;
		public GameObject autoPlaceHeroButton;
		public GameObject cancelButton;
		public GameObject descBeforeAutoPlace;
		public GameObject descAfterAutoPlace;

		public List<GameObject> heroTargetList = new List<GameObject>();
		public List<GameObject> heroTempleLockList = new List<GameObject>();

		List<HeroAutoPlaceWindowHeroComponent> _heroComponentHandlerList = new List<HeroAutoPlaceWindowHeroComponent>();
		List<HeroObject> _heroInTempleList = new List<HeroObject>();
		List<HeroObject> _awakeHeroList = new List<HeroObject>();
		
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			
			// Any other argument, null included, stops after base initialization.
			if(!(windowInitArg is HeroAutoPlaceWindow.InitArguments))
			{
				return;
			}
			
			HeroAutoPlaceWindow.InitArguments initArguments = (HeroAutoPlaceWindow.InitArguments)windowInitArg;
			
			_callback = initArguments.callback;
			_callbackArg = initArguments.argumentForCallback;
			_cancelCallback = initArguments.cancelCallback;
			
			_myPlayerData = Main.instance.myPlayerDataManager.playerData;
			
			InitTempleComponents();

			InitHeroList();

			// The flag stays true only when no temple hero is sleeping, and then the auto-place
			// button is hidden.
			bool isSleepingHero = true;
			foreach(HeroObject hero in _heroInTempleList)
			{
				if(hero.state == HeroState.SLEEPING)
				{
					isSleepingHero = false;
					break;
				}
			}

			if(isSleepingHero)
			{
				SetPlaceButtonVisibility(false);
			}
			else
			{
				SetPlaceButtonVisibility(true);
			}
		}
		
		public override void Close ()
		{
			base.Close ();
			
			DestroyAll();
		}
		
		
		
		
		void DestroyAll()
		{
			foreach(HeroAutoPlaceWindowHeroComponent handler in _heroComponentHandlerList)
			{
				// Only the view objects made by CreateHeroComponent are destroyed; the handlers on
				// the target slots remain for reuse.
				HeroListComponent heroListComponent = handler.heroListComponent;
				GameObject.Destroy(heroListComponent.gameObject);
			}
			_heroComponentHandlerList.Clear();
			
			_heroInTempleList.Clear();
			_awakeHeroList.Clear();
		}
		
		
		
		
		void InitTempleComponents()
		{
			List<BgHeroTemple> bgHeroTempleList = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple;
			int numberOfBgHeroTemple = 0;

			foreach(BgHeroTemple bgHeroTemple in bgHeroTempleList){
				if(bgHeroTemple.bgProductTable.level >= 1){
					numberOfBgHeroTemple++;
				}
			}
			
			// With more built temples than lock markers, no marker is hidden at all.
			if(numberOfBgHeroTemple > heroTempleLockList.Count)
			{
				return;
			}
			
			for(int i=0 ; i<numberOfBgHeroTemple ; i++)
			{
				heroTempleLockList[i].SetActive(false);
			}
		}
		
		
		void InitHeroList()
		{
			
			_heroInTempleList.Clear();
			_awakeHeroList.Clear();
			_heroComponentHandlerList.Clear();
			
			_heroInTempleList = _myPlayerData.heroData.GetHeroObjectListInTemple();
			
			UpdateSortedAwakeHeroList();
			
			foreach(HeroObject hero in _heroInTempleList)
			{
				CreateHeroComponent(hero);
			}
		}

		/// <summary>
		/// Views fill heroTargetList in order, one per call; once every target holds a view,
		/// further heroes are ignored. The view is parented and tracked only when the target has a
		/// HeroAutoPlaceWindowHeroComponent.
		/// </summary>
		void CreateHeroComponent(HeroObject hero)
		{
			float scale = 1f;
			int heroComponentCount = _heroComponentHandlerList.Count;
			if(heroComponentCount >= heroTargetList.Count) 
			{
				return;
			}
				
				GameObject heroTarget = heroTargetList[heroComponentCount];
				GameObject heroGameObject = Instantiate(heroListComponentPrefab) as GameObject;
				
				HeroAutoPlaceWindowHeroComponent handler = heroTarget.GetComponent<HeroAutoPlaceWindowHeroComponent>();
				if( handler != null)
				{
					heroGameObject.transform.parent = heroTarget.transform;
					heroGameObject.transform.localScale = new Vector3(scale, scale, scale);
					heroGameObject.transform.localPosition = Vector3.zero;
					
					handler.Init(hero, heroGameObject);
				
					_heroComponentHandlerList.Add(handler);
				}	
		}
		
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
			
			if(_cancelCallback != null)
			{
				_cancelCallback(null);
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickAutoPlaceHeroButton()
		{
			// The candidates are rebuilt so heroes placed since Init are not offered again.
			UpdateSortedAwakeHeroList();
			
			if(_awakeHeroList.Count == 0)
			{
				
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroAutoPlaceWindow_NoSubstituteHero), 5);
				
				if(autoPlaceHeroButton != null)
					autoPlaceHeroButton.SetActive(false);
				
				if(cancelButton != null)
					cancelButton.SetActive(true);
				
				return;
			}
			
			bool isSetAnyHeroState = false;
			
			List<BgHeroTemple> _bgHeroTempleList = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple;
			int numberOfBgHeroTemple = 0;
			
			foreach(BgHeroTemple bgHeroTemple in _bgHeroTempleList){
				if(bgHeroTemple.bgProductTable.level >= 1){
					numberOfBgHeroTemple++;
				}
			}
			
			// Index i pairs the i-th built temple count with the i-th shown view; indexes past the
			// shown views search for any built temple that has no current hero.
			for(int i = 0 ; i < numberOfBgHeroTemple ; i++)
			{
				if(_awakeHeroList.Count == 0)
				{
					break;
				}
				else
				{
					if(i >= _heroComponentHandlerList.Count)
					{
						
						BgHeroTemple emptyBgHeroTemple = null;
						
						foreach(BgHeroTemple bgHeroTemple in _bgHeroTempleList)
						{
							if(bgHeroTemple.currentHero == null && bgHeroTemple.bgProductTable.level >= 1)
							{
								emptyBgHeroTemple = bgHeroTemple;
								break;
							}
						}
						
						if(emptyBgHeroTemple != null)
						{
							// The list is sorted best first, so the strongest remaining awake hero
							// is placed first and removed from the candidates.
							HeroObject hero = _awakeHeroList[0];
							
							_awakeHeroList.RemoveAt(0);
							
							CreateHeroComponent(hero);
							
							Main.instance.buildController.SetHeroTemple(hero, emptyBgHeroTemple);
							
							isSetAnyHeroState = true;
						}
					}
					else
					{
						// Only a sleeping temple hero is replaced; the view is rebound to the new
						// hero, which goes into the old hero's temple.
						HeroObject currentHero = _heroComponentHandlerList[i].buttonHeroObject;
						
						if(currentHero.state == HeroState.SLEEPING)
						{
							HeroObject hero = _awakeHeroList[0];
							
							_awakeHeroList.RemoveAt(0);
							
							_heroComponentHandlerList[i].Init(hero, null);
							
							Main.instance.buildController.SetHeroTemple(hero, currentHero.currentBgHeroTemple);
							
							isSetAnyHeroState = true;
						}
					}
				}
			}
			
			
			if(isSetAnyHeroState)
			{
				Manager.NetworkManager.instance.RequestActionLogHeroTemplePlaced(_bgHeroTempleList);
			}
			
			// After any attempt, even one that changed nothing, the button is hidden and the
			// cancel button and after-text are shown.
			SetPlaceButtonVisibility(false);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickCancelButton()
		{
			WindowManager.instance.PopWindow();
			
			if(_cancelCallback != null)
			{
				_cancelCallback(null);
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickAttackButton()
		{
			WindowManager.instance.PopWindow();
			
			if(_callback != null)
			{
				_callback(_callbackArg);
			}
		}
		
		void SetPlaceButtonVisibility(bool show)
		{
			if(autoPlaceHeroButton != null){
				autoPlaceHeroButton.SetActive(show);
			}
			
			if(descBeforeAutoPlace != null){
				descBeforeAutoPlace.SetActive(show);
			}
			
			if(cancelButton != null){
				cancelButton.SetActive(!show);
			}
			
			if(descAfterAutoPlace != null){
				descAfterAutoPlace.SetActive(!show);
			}
		}
		
		/// <summary>
		/// Collects heroes that are not sleeping, on a hero ship or expired. They are sorted by
		/// grade descending, then level descending, then name descending, e.g. grade 3 level 5,
		/// then grade 3 level 2, then grade 2 level 9. Heroes already in temples are then removed.
		/// </summary>
		void UpdateSortedAwakeHeroList()
		{
			
			_awakeHeroList.Clear();

			// A null heroObjects list leaves the candidates empty, but the temple removal below
			// still runs.
			if(_myPlayerData.heroData.heroObjects != null) 
			{
				foreach(HeroObject hero in _myPlayerData.heroData.heroObjects) 
				{
					if(hero.state != HeroState.SLEEPING && hero.state != HeroState.HERO_SHIP && hero.state != HeroState.EXPIRED_HERO) 
					{ 
						_awakeHeroList.Add(hero);
					}
				}
				
				_awakeHeroList.Sort(delegate(HeroObject cmp1, HeroObject cmp2)
				                    {
					HeroProductTable left = cmp1.heroProductTable;
					HeroProductTable right = cmp2.heroProductTable;
					
					if(right.grade == left.grade)
					{
						if(right.level == left.level)
						{
							return right.name.CompareTo(left.name);
						}
						else
						{
							return right.level.CompareTo(left.level);
						}
					}
					else
					{
						return right.grade.CompareTo(left.grade);
					}
				} );
			}

			List<HeroObject> heroInTempleList = _myPlayerData.heroData.GetHeroObjectListInTemple();
			
			
			foreach(HeroObject hero in heroInTempleList)
			{
				if(_awakeHeroList.Contains(hero))
				{
					_awakeHeroList.Remove(hero);
				}
			}
			
		}
		
		
	}
}
