/*
 * Builds the guild war attack window. It draws the guild war ticket bars, lists the player's
 * undeployed troops plus any Trojan horse and guild donation entry, and fills hero slots whose
 * usable count follows the hero temples. Init caches the player data and must run before the two
 * list builders, which read it. Hero slots are filled first from the saved guild attack selection,
 * otherwise from heroes placed in temples, then from the remaining heroes. Closing or attacking
 * writes the slotted heroes into the hero data and saves them over the network only when they
 * differ from the saved selection. It then continues through a callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using RenriVo.Base;
using RenriVo.MsgProtocol;
using Player.Hero;

using Player;
using Player.Defense;
using Player.Bg.Interface;
using Player.Bg;
using Player.Troop;
using LocalizationSystem;

public class GuildWarBattleWindow : BaseWindow
{
	// Constants
	const int fixedUiSize = 127;

	// Members
	public UIGrid troopGrid;
	public GameObject troopGridContentPrefab;
	public UILabel troopCountLabel;
	public UILabel troopCountLabelInDonation;

	public UILabel troopHousingSpaceInDonation;
	public GameObject troopCountLabelSetNormal;
	public GameObject troopCountLabelSetDonation;
	public UIGrid heroGrid;
	public GameObject heroGridContentPrefab;
	public UILabel heroCountLabel;

	/// <summary>
	/// Hero slots on the window; this class fills, clears and searches only the first
	/// _heroTempleCount of them.
	/// </summary>
	public GuildWarBattleWindowHeroComponent[] guildWarBattleWindowComponents;   

	public UILabel guildWarTicketCount;
	public UISprite guildWarTicketSpritBg;
	public UISprite guildWarTicketSpritFg;

	/// <summary>
	/// Number of hero temples not being upgraded, counted in InitHeroList; it bounds every slot
	/// loop in this class.
	/// </summary>
	int _heroTempleCount;
	Player.PlayerData _myPlayerData;

//-----------------------------------------------------------------------
// Init & Close
//-----------------------------------------------------------------------
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// Cached first because InitTroopList and InitHeroList both read _myPlayerData.
		_myPlayerData = Main.instance.myPlayerDataManager.playerData;

		GuildData guildData = Main.instance.guildDataManager.myGuildData;
		int totalGuildWarTicketCount = guildData.totalGuildWarTicketCount;
		int currentGuildWarTicketCount = Main.instance.guildDataManager.currentGuildWarTicketCount;
		guildWarTicketCount.text = string.Format("({0}/{1})", currentGuildWarTicketCount, totalGuildWarTicketCount);
		Vector3 backUp = guildWarTicketSpritFg.transform.localScale;
		// Foreground width follows the current tickets and background width the total, e.g. 2 of 3
		// tickets gives 254 against 381.
		guildWarTicketSpritFg.transform.localScale = new Vector3(fixedUiSize*currentGuildWarTicketCount, backUp.y, backUp.z);
		backUp = guildWarTicketSpritBg.transform.localScale;
		guildWarTicketSpritBg.transform.localScale = new Vector3(fixedUiSize*totalGuildWarTicketCount, backUp.y, backUp.z);

		// 병력 초기화
		InitTroopList();
		// 영웅 초기화
		InitHeroList();
	}

	public override void Close()
	{
		base.Close();
	}

//-----------------------------------------------------------------------
// Button
//-----------------------------------------------------------------------
	void OnClickCloseButton()
	{
		// Passes isClose as true, so the close callback still runs when no hero is slotted.
		ChangeGuildWarSelectedHeroList(DidOnClickCloseButton, true);
	}

	void DidOnClickCloseButton(object arg)
	{
		// Empties the hero slots before the window is popped.
		DestroyHeroModel();
		WindowManager.instance.PopWindow();
	}

//------------------------------------------------------------------------------
// Unit list
//------------------------------------------------------------------------------

	void InitTroopList()
	{
		// 메모리 절약을 위해 없애준다
		RenriVoUtility.DeleteChildObject(troopGrid.gameObject, true);

		// 군사
		foreach (var troopTypeToTroopCountKvp in _myPlayerData.troopData.undeployedTroopTypeCounts)
		{
			// 영웅은 넘어간다.
			if ((int)troopTypeToTroopCountKvp.Key >= (int)TroopType.HERO_BARBARIAN)
				continue;

			// Enum values from HERO_BARBARIAN up are heroes and were skipped above, which relies
			// on enum order; zero counts add no entry either.
			if (troopTypeToTroopCountKvp.Value == 0)
				continue;

			var troopType = troopTypeToTroopCountKvp.Key;
			var troopLevel = _myPlayerData.troopData.troopLevels[troopType];
			TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);

			// Each name starts with the required barrack level padded to two digits, e.g. level 3
			// gives "03_" plus the troop type, so troop names order ahead of the "11_" Trojan
			// horse and "12_" donation entries.
			GameObject o = Instantiate(troopGridContentPrefab) as GameObject;
			TroopComponent component = o.GetComponent<TroopComponent>();
			component.Init(troopTypeToTroopCountKvp.Value, troopLevel);
			component.troopImage.spriteName = troopProductTable.iconName;
			// 정렬을 위해 앞에 숫자추가
			o.name = troopProductTable.requiredBarrackLevel.ToString("D2") + "_" +troopProductTable.troopResourceTable.troopType;
			component.transform.parent = troopGrid.transform;
			// Entries are scaled to 0.7 and reset to the grid origin; the grid lays them out once
			// repositionNow is set.
			component.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			component.transform.localPosition = Vector3.zero;
		}

		// 트로이목마
		if (_myPlayerData.bgData.cachedTrojanHorse.isRebuilt && _myPlayerData.troopData.undeployedTroopTypeCountsInTrojanHorse.Count () > 0)
		{
			// The Trojan horse appears as one entry with count 1 at its troop level, only once it
			// is rebuilt and holds undeployed troops.
			GameObject o = Instantiate(troopGridContentPrefab) as GameObject;
			TroopComponent component = o.GetComponent<TroopComponent>();
			component.Init(1, _myPlayerData.troopData.troopLevels[TroopType.TROJANHORSE]);
			// 정렬을 위해 앞에 숫자추가
			o.name = "11_" +TroopType.TROJANHORSE;
			component.troopImage.spriteName = "TroopCircleButton_troy";
			component.transform.parent = troopGrid.transform;
			component.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			component.transform.localPosition = Vector3.zero;
		}

		// 조의대
		if (_myPlayerData.basicData.guildUid > 0)
		{
			// Only for players in a guild: the donation label set replaces the normal one when
			// donated troops exist, and one entry at the guild hall level is added.
			int troopCountInDonation = _myPlayerData.troopData.totalTroopObjectCountInDonation;
			bool visibility = troopCountInDonation > 0;
			troopCountLabelSetNormal.SetActive(!visibility);
			troopCountLabelSetDonation.SetActive(visibility);
			if(visibility)
			{
			    GameObject o = Instantiate(troopGridContentPrefab) as GameObject;
			    TroopComponent component = o.GetComponent<TroopComponent>();
			    component.Init(1, _myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
			    o.name = "12_DONATION";
			    component.troopImage.spriteName = "HudBgMenuIcon_Guild";
			    component.troopImage.transform.localScale = new Vector3(95, 117, 1);
			    component.transform.parent = troopGrid.transform;
			    component.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			    component.transform.localPosition = Vector3.zero;
                troopHousingSpaceInDonation.text = string.Format("+{0}", _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation);
			}
		}
		// The rebuilt children are laid out by the grid and the parent draggable panel's scroll
		// position is reset.
		troopGrid.repositionNow = true;
		troopGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);

		// Used housing space over total capacity, written to both labels because either label set
		// may be the active one.
		string labelToSet = string.Format("{0}/{1}", Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);

		troopCountLabel.text = labelToSet;
		troopCountLabelInDonation.text = labelToSet;
	}

//-------------------------------------------------------------------------------
	void InitHeroList()
	{
		// 메모리 절약을 위해 없애준다
		RenriVoUtility.DeleteChildObject(heroGrid.gameObject, true);

		// Runs with the previous _heroTempleCount, so slots filled on an earlier Init are emptied
		// before the count is recomputed; on the first call the count is 0 and nothing is cleared.
		DestroyHeroModel();				// 기존 영웅 삭제

		// Maps each guild war hero to a flag; heroes flagged false are listed at the end as dead,
		// the rest can be slotted.
		Dictionary<Hero.HeroObject, bool> heroList = _myPlayerData.heroData.GetGuildWarHeros();

		// Clamped into 0..total, e.g. 5 guild war heroes with 2 dead gives "3/5".
		int aliveHeroCount = Mathf.Clamp(heroList.Count - _myPlayerData.heroData.guildAttackDeadHeroList.Count, 0, heroList.Count);

		heroCountLabel.text = string.Format("{0}/{1}", aliveHeroCount, heroList.Count);

		// 템플 초기화
		_heroTempleCount = 0;
		List<BgHeroTemple> heroTempleList = _myPlayerData.bgData.cachedBgHeroTemple;
		// Temples being upgraded don't count, e.g. 3 temples with 1 upgrading gives 2 usable
		// slots.
		for(int i=0;i<heroTempleList.Count;i++)
		{
			if (heroTempleList[i].isBeingUpgraded)
				continue;
			_heroTempleCount++;
		}

		int heroTempleCount = 0;
		int heroContentIndex;

		heroContentIndex = 0;
		HeroObject heroObject = null;
		
		for(int i=0;i<guildWarBattleWindowComponents.Length;++i)
		{
			// Slot i is locked once i reaches _heroTempleCount: with 2 usable temples and 5 slots,
			// slots 0 and 1 start empty and slots 2 to 4 are locked.
			bool isLock = 0 >= _heroTempleCount - i;
			guildWarBattleWindowComponents[i].Init(null, isLock);
		}

		// 공수 메모리에서 가져온 영웅
		if(_myPlayerData.heroData.guildAttackSelectedHeroList.Count > 0)
		{
            // heroTempleCount counts free slots down from _heroTempleCount, so _heroTempleCount -
            // heroTempleCount is the next slot index: 0, then 1, and so on.
            heroTempleCount = _heroTempleCount;
			for(int i=0; i<_myPlayerData.heroData.guildAttackSelectedHeroList.Count; ++i)
			{
				string heroId = _myPlayerData.heroData.guildAttackSelectedHeroList[i];
				heroObject = _myPlayerData.heroData.GetHeroObjectByHeroID(heroId);

				// A saved hero is slotted only if it still exists, a slot is free and it is a
				// flagged guild war hero; it is then removed from heroList so the final loop does
				// not list it again.
				if (heroObject != null && heroTempleCount > 0 && heroList.ContainsKey(heroObject) && heroList[heroObject])
				{
					guildWarBattleWindowComponents[_heroTempleCount - heroTempleCount].Init(heroObject, true);
					heroTempleCount--;
					CreateHeroComponent(heroContentIndex++, heroObject, true);
					heroList.Remove(heroObject);
				}
			}
		}
		else
		{	// 영웅 상점에서 배치한 영웅
            // Without a saved selection, heroes already placed in temples fill the slots in temple
            // list order, without the flag check used above.
            if(_myPlayerData.heroData.GetHeroObjectListInTemple().Count > 0 )
			{
                List<HeroObject> heroObjects = _myPlayerData.heroData.GetHeroObjectListInTemple();
                // Free slots are counted from usable temples, so placed heroes never exceed open
                // slots.
                heroTempleCount = _heroTempleCount;
                for(int i=0;i<heroObjects.Count;++i)
				{
					heroObject = heroObjects[i];
					if (heroObject != null && heroTempleCount > 0)
					{
						guildWarBattleWindowComponents[_heroTempleCount - heroTempleCount].Init(heroObject, true);
						heroTempleCount--;
						CreateHeroComponent(heroContentIndex++, heroObject, true);
						heroList.Remove(heroObject);
					}
				}
			}
		}

		// 나머지 우선순위로
		foreach(var heroKeyValue in heroList)
		{
			// Remaining flagged heroes fill any free slots in dictionary order and are listed
			// checked; once slots run out they are listed unchecked. If neither branch above ran,
			// heroTempleCount is still 0 and none are slotted here.
			if(heroKeyValue.Value)
			{
				if (heroTempleCount > 0)
				{
					guildWarBattleWindowComponents[_heroTempleCount - heroTempleCount].Init(heroKeyValue.Key, true);
					CreateHeroComponent(heroContentIndex++, heroKeyValue.Key, true);
					heroTempleCount--;
				}
				else
				{
					CreateHeroComponent(heroContentIndex++, heroKeyValue.Key, false);
				}
			}
			else
			{
				// Unflagged heroes are listed as dead, all named "999", so they come after the
				// numbered entries.
				CreateHeroComponent(999, heroKeyValue.Key, false, true);
			}
		}
		heroGrid.repositionNow = true;
		heroGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
	}

	/// <summary>
	/// Instantiates one hero entry, adds a GuildWarHeroListButtonMsgHandler that is given this
	/// window, and names it by index padded to three digits, e.g. 7 becomes "007".
	/// </summary>
	void CreateHeroComponent(int index, HeroObject heroObject, bool isChecked, bool isDead = false)
	{
		GameObject o = Instantiate(heroGridContentPrefab) as GameObject;
		GuildWarHeroListButtonMsgHandler component = o.AddComponent<GuildWarHeroListButtonMsgHandler>();
		component.Init(this, heroObject, isChecked, isDead);
		o.transform.parent = heroGrid.transform;
		o.transform.localScale = new Vector3(0.6f, 0.6f, 1);
		o.transform.localPosition = Vector3.zero;
		o.name = index.ToString("D3");
	}

	// 공수선택
	bool ChangeGuildWarSelectedHeroList(ZALLELOR.DelegateCallbackObject2 callbackFunction, bool isClose = false)
	{
		// Rebuilds guildAttackHeroList from the slots in slot order, then decides whether to save.
		// Returns true only when no hero is slotted, and in that case runs the callback only if
		// isClose is set. Otherwise it returns false, and the callback either goes with the save
		// request or, when nothing changed, is called at once with null.
		bool isCallbackBeforeRequest = false;

		// 선택된 배치 리스트를 정리한다.
		_myPlayerData.heroData.guildAttackHeroList.Clear();
		for(int i=0;i<guildWarBattleWindowComponents.Length;++i)
		{
			if (guildWarBattleWindowComponents[i].heroObject != null)
			{
				_myPlayerData.heroData.guildAttackHeroList.Add(guildWarBattleWindowComponents[i].heroObject);
			}
		}
		
		// 선택된 객체가 없는 것은 에러 Case
		if(_myPlayerData.heroData.guildAttackHeroList.Count == 0)
		{
			if(isClose && callbackFunction != null)
				callbackFunction(null);

			return true;
		}
		
		// 기존 선택된 리스트랑 UI에서 선택된 리스트가 다른지 확인
		if(_myPlayerData.heroData.guildAttackHeroList.Count == _myPlayerData.heroData.guildAttackSelectedHeroList.Count)
		{
			// The lists count as equal only if every position matches, so the same heroes in
			// another order are saved again.
			for(int i=0;i<_myPlayerData.heroData.guildAttackSelectedHeroList.Count;++i)
			{
				if(_myPlayerData.heroData.guildAttackHeroList[i].heroProductTable.id != _myPlayerData.heroData.guildAttackSelectedHeroList[i])
				{
					isCallbackBeforeRequest = true;
				}
			}
		}
		else
		{
			isCallbackBeforeRequest = true;
		}

		// 다르면 저장을 하면서 다음 스텝으로 넘어간다
		if (isCallbackBeforeRequest)
		{
			// Hero ids are sent in slot order, and the callback is handed to the save request.
			var heroIdList = new List<string>();
			
			for (int i = 0; i < _myPlayerData.heroData.guildAttackHeroList.Count; i++)
			{
				heroIdList.Add(_myPlayerData.heroData.guildAttackHeroList[i].id);
			}
			
			NetworkManager.instance.RequestGuildWarBattlefieldSaveSelectedHeros(callbackFunction, heroIdList);
		} 
		// 다르지 않으면 그냥 다음 스텝으로 넘어간다
		else 
		{
			if(callbackFunction != null)
				callbackFunction(null);
		}
		return false;
	}

	// 공격버튼
	void OnClickAttackButton()
	{
		// With no hero slotted, a confirmation popup appears whose first button attacks and second
		// cancels; otherwise VisitGuildAttack is reached through the save callback.
		if(ChangeGuildWarSelectedHeroList(VisitGuildAttack, false))
		{
			TwoButtonPopup.InitArguments twoButtonPopupArguments = new TwoButtonPopup.InitArguments();
			twoButtonPopupArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleWindow_AttackButtonTitle);
			twoButtonPopupArguments.descText = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleWindow_AttackButtonDesc);
			twoButtonPopupArguments.resourceType = BasePopup.ResourceType.NONE;
			twoButtonPopupArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarYes);
			twoButtonPopupArguments.firstButtonClickHandler = VisitGuildAttack;
			twoButtonPopupArguments.firstButtonArg = null;
			twoButtonPopupArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarNo);
			twoButtonPopupArguments.secondButtonClickHandler = CancelGuildAttack;
			twoButtonPopupArguments.secondButtonArg = null;
			
			PopupManager.instance.Enqueue<TwoButtonPopup>(twoButtonPopupArguments, BasePopup.PopupType.NORMAL);
		}
	}

	void VisitGuildAttack(object arg)
	{
		// Dequeues the top popup, then asks the guild war HUD to start recon.
		PopupManager.instance.Dequeue();

		NguiController.instance.guildWarHud.GetComponent<GuildWarHud>().ReconGuildUser();
	}

	void CancelGuildAttack(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Empties the first _heroTempleCount slots; slots beyond that count are not touched.
	/// </summary>
	void DestroyHeroModel()
	{
		for(int i=0;i<_heroTempleCount;++i)
		{
			if(guildWarBattleWindowComponents[i] != null)
			{
				guildWarBattleWindowComponents[i].Init(null, true);
			}
		}
	}
	
	/// <summary>
	/// When isChecked is set, puts the hero in the first empty usable slot and returns false when
	/// none is empty or no temple is usable. Otherwise asks every usable slot to drop that hero and
	/// always returns true.
	/// </summary>
	public bool ChangeGuildWarHero(HeroObject heroObject, bool isChecked)
	{
		bool isSuccess = false;
		if(isChecked)
		{
			for(int i=0;i<_heroTempleCount;++i)
			{
				if(guildWarBattleWindowComponents[i] != null)
				{
					isSuccess = guildWarBattleWindowComponents[i].isEmptyHeroObject;
					if(isSuccess)
					{
						guildWarBattleWindowComponents[i].Init(heroObject, true);
						break;
					}
				}
			}
		}
		else
		{
			for(int i=0;i<_heroTempleCount;++i)
			{
				if(guildWarBattleWindowComponents[i] != null)
				{
					guildWarBattleWindowComponents[i].DestroyHeroModel(heroObject);
				}
			}
			isSuccess = true;
		}
		return isSuccess;
	}
}
