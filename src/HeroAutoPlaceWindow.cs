/*
 * Shows the heroes placed in hero temples and can swap sleeping ones for awake heroes. Init needs
 * an InitArguments value holding the attack and cancel callbacks. It unlocks one lock per built
 * temple, creates one entry per temple hero, and shows the auto place button only if a temple hero
 * is SLEEPING. Auto place refills built temple slots from a best-first list of awake heroes not in
 * a temple, and logs the placement when anything changed. Closing or cancelling calls the cancel
 * callback and attacking calls the attack callback with the stored argument; each pops the window
 * first.
 */
using UnityEngine;
using System.Collections.Generic;

using Player.Hero;
using Player.Bg;
using RenriVo.Base;
using LocalizationSystem;
using System;
public class HeroAutoPlaceWindow : BaseWindow {

	public List<GameObject> heroTargetList = new List<GameObject>();
	public List<GameObject> heroTempleLockList = new List<GameObject>();
	public GameObject heroListComponentPrefab;
	public GameObject autoPlaceHeroButton;
	public GameObject cancelButton;
	public GameObject descBeforeAutoPlace;
	public GameObject descAfterAutoPlace;

	BuildController.PrepareHeroDelegate _callback;
	object _callbackArg;
	
	BuildController.PrepareHeroDelegate _cancelCallback;

	/// <summary>
	/// Handlers on heroTargetList objects in slot order; its count is the next free target index.
	/// </summary>
	List<HeroAutoPlaceWindowHeroComponent> _heroComponentHandlerList = new List<HeroAutoPlaceWindowHeroComponent>();
	Player.PlayerData _myPlayerData;
	List<HeroObject> _heroInTempleList = new List<HeroObject>();
	/// <summary>
	/// Non-SLEEPING heroes not in a temple, best first; auto place takes from the front.
	/// </summary>
	List<HeroObject> _awakeHeroList = new List<HeroObject>();

	public struct InitArguments
	{
		public BuildController.PrepareHeroDelegate callback;
		public object argumentForCallback;
		public BuildController.PrepareHeroDelegate cancelCallback;
	}

	public override void Init (object windowInitArg) {
		base.Init(windowInitArg);

		// check init arguments
		if(!(windowInitArg is InitArguments))
			return;
		InitArguments initArguments = (InitArguments)windowInitArg;

		// store init arguments
		_callback = initArguments.callback;
		_callbackArg = initArguments.argumentForCallback;
		_cancelCallback = initArguments.cancelCallback;

		// init some variables
		_myPlayerData = Main.instance.myPlayerDataManager.playerData;

		// init components
		InitTempleComponents();
		InitHeroList();

		// check visibility of auto place button
		bool visibility = true;
		// The place button is shown when at least one temple hero is SLEEPING.
		foreach(HeroObject heroObject in _heroInTempleList)
		{
			if(heroObject.state == HeroState.SLEEPING)
			{
				visibility = false;
				break;
			}
		}
		if(!visibility)
			SetPlaceButtonVisibility(true);
		else
			SetPlaceButtonVisibility(false);
		
	}

	public override void Close()
	{
		base.Close();
		DestroyAll();
	}

	void DestroyAll()
	{
		// Destroys only the instantiated entries; the target objects that hold the handlers stay.
		foreach(HeroAutoPlaceWindowHeroComponent component in _heroComponentHandlerList)
		{
			HeroListComponent heroListComponent = component.heroListComponent;
			Destroy(heroListComponent.gameObject);
		}
		_heroComponentHandlerList.Clear();
		_heroInTempleList.Clear();
		_awakeHeroList.Clear();
	}

    
	void InitTempleComponents()
	{
		List<BgHeroTemple> bgHeroTempleList = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple;
		
		// 템플 갯수만큼 Enable
		int templeCount = 0;
		// Only temples at level 1 or higher count, e.g. 3 built temples with 5 locks hide locks 0
		// to 2; when temples outnumber locks, no lock is hidden.
		foreach (BgHeroTemple bgHeroTemple in bgHeroTempleList)
		{
			if (bgHeroTemple.bgProductTable.level >= 1)
				templeCount++;
		}

		// 템플 잠금리스트보다 더 큰 템플이 있다면 아무 문제 없다고 보고 넘긴다.
		if (templeCount > heroTempleLockList.Count)
			return;

		for (int i = 0; i < templeCount; ++i)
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
			// 버튼 생성
			CreateHeroComponent(hero);
		}
	}

	void CreateHeroComponent(HeroObject hero)
	{
		float size = 1.0f;

		int index = _heroComponentHandlerList.Count;
		// 템플이 부족하게 생성할수는 없음
		if (index >= heroTargetList.Count)
			return;

		GameObject buttonTarget = heroTargetList[index];
		GameObject heroListComponent = Instantiate(heroListComponentPrefab) as GameObject;
		HeroAutoPlaceWindowHeroComponent handler = buttonTarget.GetComponent<HeroAutoPlaceWindowHeroComponent>();

		// The new entry is parented and tracked only when the target has a handler.
		if (handler != null)
		{
			heroListComponent.transform.parent = buttonTarget.transform;
			heroListComponent.transform.localScale = new Vector3(size, size, size);
			heroListComponent.transform.localPosition = Vector3.zero;
			
			handler.Init(hero, heroListComponent);			
			_heroComponentHandlerList.Add(handler);
		}
	}

	void OnClickCloseButton()
	{
		// Pops the window, then calls the cancel callback with null; the cancel button does the
		// same.
		WindowManager.instance.PopWindow();
		if(_cancelCallback != null)
		{
			_cancelCallback(null);
		}
	}
	
	void OnClickAutoPlaceHeroButton()
	{
		// Refreshed first so the list excludes every hero now in a temple.
		UpdateSortedAwakeHeroList();
		// 안깬 영웅이 없음
		if(_awakeHeroList.Count == 0)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroAutoPlaceWindow_NoSubstituteHero), 5.0f);
			if(autoPlaceHeroButton != null)
				autoPlaceHeroButton.SetActive(false);
			if(cancelButton != null)
				cancelButton.SetActive(true);
			return;
		}

		bool isChanged = false;
		List<BgHeroTemple> heroTempleList = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple;
	// 템플 갯수만큼 Enable
		int templeCount = 0;
		foreach (BgHeroTemple bgHeroTemple in heroTempleList)
		{
			if (bgHeroTemple.bgProductTable.level >= 1)
				templeCount++;
		}

		// Walks the built temples by index. Slots past the existing entries put the top awake hero
		// into the first temple with no current hero. Existing slots keep an awake hero and swap a
		// SLEEPING one for the top awake hero in the same temple.
		for(int i=0;i<templeCount;++i)
		{
			if (_awakeHeroList.Count == 0) break;

			if (i >= _heroComponentHandlerList.Count)
			{
				BgHeroTemple targetHeroTemple = null;
				foreach (BgHeroTemple heroTemple in heroTempleList)
				{
					if (heroTemple.currentHero == null)
					{
						targetHeroTemple = heroTemple;
						break;
					}
				}
				
				if (targetHeroTemple != null)
				{
					HeroObject heroObject = _awakeHeroList[0];
					_awakeHeroList.RemoveAt(0);
					CreateHeroComponent(heroObject);
					Main.instance.buildController.SetHeroTemple(heroObject, targetHeroTemple);
					isChanged = true;
				}
			}
			else
			{
				HeroObject heroObjectCurrent = _heroComponentHandlerList[i].buttonHeroObject;
				if(heroObjectCurrent.state == HeroState.SLEEPING)
				{
					HeroObject heroObjectNew = _awakeHeroList[0];
					_awakeHeroList.RemoveAt(0);
					_heroComponentHandlerList[i].Init(heroObjectNew, null);
					Main.instance.buildController.SetHeroTemple(heroObjectNew, heroObjectCurrent.currentBgHeroTemple);					
					isChanged = true;
				}
			}
		}

		if (isChanged)
		{
			// Sends the placement log once, and only when a temple changed.
			NetworkManager.instance.RequestActionLogHeroTemplePlaced(heroTempleList);
		}

		// Afterwards the place button and its text hide, and the cancel button and the after text
		// show.
		SetPlaceButtonVisibility(false);
	}

	void OnClickCancelButton()
	{
		WindowManager.instance.PopWindow();
		if(_cancelCallback != null)
		{
			_cancelCallback(null);
		}
	}

	void OnClickAttackButton()
	{
		WindowManager.instance.PopWindow();
		// Hands the argument stored at Init to the attack callback after popping.
		if(_callback != null)
		{
			_callback(_callbackArg);
		}
	}

	/// <summary>
	/// show turns the place button and before text on and the cancel button and after text off, or
	/// the reverse; missing objects are skipped.
	/// </summary>
	void SetPlaceButtonVisibility(bool show)
	{
		if(autoPlaceHeroButton != null)
			autoPlaceHeroButton.SetActive(show);
		if(descBeforeAutoPlace != null)
			descBeforeAutoPlace.SetActive(show);
		if(cancelButton != null)
			cancelButton.SetActive(!show);
		if(descAfterAutoPlace != null)
			descAfterAutoPlace.SetActive(!show);
	}

	void UpdateSortedAwakeHeroList()
	{
		// 재정렬
		_awakeHeroList.Clear();
		if(_myPlayerData.heroData.heroObjects != null)
		{
			foreach(HeroObject hero in _myPlayerData.heroData.heroObjects)
			{
				// 안깨운 영웅만 추가
				if(hero.state != HeroState.SLEEPING)
					_awakeHeroList.Add(hero);
			}
			// Comparing target to source sorts descending: higher grade first, then higher level,
			// then names in reverse order, e.g. grade 3 before grade 2, and at equal grade level
			// 10 before level 8.
			_awakeHeroList.Sort(delegate(HeroObject cmp1, HeroObject cmp2){
				
				Player.Hero.HeroProductTable source = cmp1.heroProductTable;
				Player.Hero.HeroProductTable target = cmp2.heroProductTable;
				// 등급 비교
				if(target.grade == source.grade)
				{
					// 레벨 비교
					if(target.level == source.level)
					{
						// 이름 비교
						return (target.name).CompareTo(source.name);
					}
					else
					{
						return target.level.CompareTo(source.level);
					}
				}
				else
				{
					return target.grade.CompareTo(source.grade);
				}
			});
		}
		// Heroes already in a temple are then dropped, so the list holds only candidates for a
		// swap.
		List<HeroObject> heroObjectListInTemple = _myPlayerData.heroData.GetHeroObjectListInTemple();
		foreach(HeroObject heroObject in heroObjectListInTemple)
		{
			// 템플에 배치된 영웅 제외
			if(_awakeHeroList.Contains(heroObject))
			   _awakeHeroList.Remove(heroObject);
		}
	}

}
