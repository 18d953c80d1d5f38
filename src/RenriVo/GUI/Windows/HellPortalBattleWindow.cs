/*
 * Sets up a battle-ready window for a special mission whose id arrives as the init argument. The
 * troop grid lists undeployed troops, a rebuilt trojan horse and a guild donation entry. Hero
 * slots and a scrolling hero list are filled with temple heroes moved to the front, and the first
 * one per temple is preassigned to a slot. On attack, the chosen heroes are validated and
 * recorded, the mission start is requested from the server, and on success the player data is
 * serialized and the controller exits into the defense mission mode after a loading display.
 * _heroTempleCount, set in InitHeroList, bounds the slot loops in DestroyHeroModel and
 * ChangeBattleHero, so those depend on InitHeroList having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.BaseSystem;
using Player;
using Player.Hero;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using Player.Mission;
using RenriVo;
using RenriVo.AssistantSystem;
using J = RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
namespace RenriVo.GUI.Windows
{
	public class HellPortalBattleWindow : BattleReadyWindow
	{
		public GameObject helpButton;
		public GameObject attackCostGo;

		public BattleWindowHeroComponent[] battleWindowHeroComponents;

		public GameObject troopGridContentPrefab;
		public UIDraggablePanel troopPanel;						
		public UIGrid troopGrid;								
		public UILabel troopCountLabel;							
		public UILabel troopCountLabelInDonation;				
		public UILabel troopHousingSpaceInDonation;				
		public GameObject troopCountLabelSetNormal;				
		public GameObject troopCountLabelSetDonation;			

		public UICircularGrid heroCircularGrid;					
		public GameObject heroGridContentPrefab;				

		PlayerData _myPlayerData = null;						

		int _heroTempleCount;									
		List<BattleHeroInfo> _battleHeroList = new List<BattleHeroInfo>();		
		string _missionId;										
		SpecialMissionInfoTable _missionTable;					
		
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			
			// A null argument leaves only base initialization: no mission id, troop grid or hero
			// slots are set up.
			if(windowInitArg == null)
			{
				return;
			}

			helpButton.SetActive(false);

			// Any non-null argument must be a string mission id; another type throws an invalid
			// cast here.
			_missionId = (string)windowInitArg;						
			

			_myPlayerData = Main.instance.myPlayerDataManager.playerData;				
			
			
			
			
			InitTroopList();

			
			
			
			
			InitHeroList();

		}
		
		public override void Close ()
		{
			base.Close();

			// Close clears the hero model in every slot, not only the first _heroTempleCount slots
			// that DestroyHeroModel handles.
			for(int i=0 ; i<battleWindowHeroComponents.Length ; i++)
			{
				battleWindowHeroComponents [i].DestroyHeroModel();
			}
		}
		
		
		
		
        void InitTroopList()
		{
			// GetComponentsInChildren returns the grid's own transform first, so the counter skips
			// it and removes every existing child cell, inactive ones included, before the list is
			// rebuilt.
			Transform[] tableCells = troopGrid.GetComponentsInChildren<Transform>(true);
			int cellIndex = 0;
			foreach(Transform tf in tableCells)
			{
				cellIndex++;

				if(cellIndex == 1) continue;

				// Destroy takes effect only at frame end, so detaching first takes the old cell
				// out of the grid immediately and the repositioning below does not count it.
				tf.parent = null;
				GameObject.Destroy(tf.gameObject);
			}

			foreach(KeyValuePair<TroopType,int> pair in _myPlayerData.troopData.undeployedTroopTypeCounts)
			{
				
				// Types at or after TROJANHORSE in enum order are skipped, as are types with a
				// zero count; the trojan horse gets its own entry below.
				if((int)pair.Key >= (int)TroopType.TROJANHORSE || pair.Value == 0) continue;
				

				TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(pair.Key);

				GameObject gameObject = Instantiate(troopGridContentPrefab) as GameObject;
				TroopComponent troopComponent = gameObject.GetComponent<TroopComponent>();
				troopComponent.Init(pair.Value, _myPlayerData.troopData.troopLevels[pair.Key]);

				troopComponent.troopImage.spriteName = troopProductTable.iconName;
				// The name is the sorting order padded to two digits plus the type, e.g. order 3
				// gives "03_" and the type; these names compare lexically before the donation
				// cell's "99_DONATION".
				troopComponent.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
				troopComponent.transform.parent = troopGrid.transform;
				troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
				troopComponent.transform.localPosition = Vector3.zero;
			}

			// The trojan horse is added as a single cell with count 1, and only when it is rebuilt
			// and holds troops.
			if(_myPlayerData.bgData.cachedTrojanHorse.isRebuilt && _myPlayerData.troopData.isTroopObjectsInTrojanHorse)
			{
				
				TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(TroopType.TROJANHORSE);

				GameObject gameObject = Instantiate(troopGridContentPrefab) as GameObject;
				TroopComponent troopComponent = gameObject.GetComponent<TroopComponent>();
				troopComponent.Init(1, _myPlayerData.troopData.troopLevels[TroopType.TROJANHORSE]);

				troopComponent.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
				troopComponent.troopImage.spriteName = "TroopCircleButton_troy";
				troopComponent.transform.parent = troopGrid.transform;
				troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
				troopComponent.transform.localPosition = Vector3.zero;
			}

			
			
			
			// Donated troops are only considered for a positive guildUid; otherwise neither label
			// set is toggled here and each keeps its current state.
			if(_myPlayerData.basicData.guildUid > 0)
			{
				int totalTroopObjectCountInDonation = _myPlayerData.troopData.totalTroopObjectCountInDonation;

				bool isDonationExist = (totalTroopObjectCountInDonation > 0);

				
				
				
				// Exactly one of the two label sets is shown: the donation set when any donated
				// troop exists.
				troopCountLabelSetNormal.SetActive(!isDonationExist);
				troopCountLabelSetDonation.SetActive(isDonationExist);
				
				
				
				if(isDonationExist)
				{
					GameObject gameObject = Instantiate(troopGridContentPrefab) as GameObject;
					TroopComponent troopComponent = gameObject.GetComponent<TroopComponent>();
					// The donation cell uses count 1 and takes the guild hall level as its level
					// value.
					troopComponent.Init(1, _myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
					troopComponent.name = "99_DONATION";
					troopComponent.troopImage.spriteName = "HudBgMenuIcon_Guild";
					troopComponent.troopImage.MakePixelPerfect();
					troopComponent.transform.parent = troopGrid.transform;
					troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
					troopComponent.transform.localPosition = Vector3.zero;
					
					troopHousingSpaceInDonation.text = string.Format("+{0}", _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation);
				}
			}

			// Repositioning is requested once, after all cells are added, and the drag position is
			// reset to the start.
			troopGrid.repositionNow = true;
			troopGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);

			// Both labels get used housing space over capacity, e.g. "35/50".
			string writingTroopCount = string.Format("{0}/{1}", Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
			troopCountLabel.text = writingTroopCount;
			troopCountLabelInDonation.text = writingTroopCount;

		}
		

		
		
		
		void InitHeroList()
		{
			// The count is stored before DestroyHeroModel, so that call clears the slots for the
			// current temple count.
			_heroTempleCount = _myPlayerData.bgData.cachedBgHeroTemple.Count;

			DestroyHeroModel();
			
			RenriVo.Base.RenriVoUtility.DeleteChildObject(heroCircularGrid.gameObject, true);
			
			List<HeroObject> herosList = _myPlayerData.heroData.GetHerosOrderByGradeAndLevel();

			int numberOfHeroTemple = 0;

			List<HeroObject> heroesInTemple = new List<HeroObject>();
			heroesInTemple = _myPlayerData.heroData.GetHeroObjectListInTemple();
			for(int i = 0 ; i < battleWindowHeroComponents.Length ; i ++)		
			{
				// Slots below the temple count get false and the rest true; e.g. with 2 temples
				// and 4 slots, slots 0 and 1 get false and 2 and 3 get true.
				var isActive = i <= _heroTempleCount - 1 ? false : true;
				battleWindowHeroComponents[i].Init (null, isActive);
			}
			
			numberOfHeroTemple = _heroTempleCount;
			
			if(heroesInTemple.Count > 0)
			{
				// Walking backwards and inserting each at index 0 puts temple heroes at the front
				// in their own order, e.g. temple [A, B] and list [C, A, D, B] give [A, B, C, D].
				for(int i=heroesInTemple.Count-1 ; i>=0 ; i--)
				{
					if(heroesInTemple[i] != null)
					{
						herosList.Remove(heroesInTemple[i]);
						herosList.Insert(0,heroesInTemple[i]);
					}
				}
			}
			
			_battleHeroList.Clear();
			BattleHeroInfo battleHeroInfo = null;
			for(int i=0 ; i<herosList.Count ; i++)
			{
				battleHeroInfo = new BattleHeroInfo();
				battleHeroInfo.heroObject = herosList[i];
				
				_battleHeroList.Add(battleHeroInfo);
			}
			
			for(int i=0 ; i<_battleHeroList.Count ; i++)
			{
				
				// The first _heroTempleCount heroes of the reordered list fill the slots and are
				// marked checked; e.g. with 2 temples and [A, B, C], A and B fill slots 0 and 1,
				// and C stays unchecked.
				if(i<numberOfHeroTemple)
				{
					battleWindowHeroComponents[i].ChangeHero(_battleHeroList[i].heroObject);
					_battleHeroList[i].isChecked = true;
				}else
				{
					_battleHeroList[i].isChecked = false;
				}
			}
			
			// Only as many cells as the circular grid holds in its panel are created;
			// OnRevengeBattleHeroChangeHandler rebinds them to other entries.
			for(int i=0, maxCount = Mathf.Min(_battleHeroList.Count , heroCircularGrid.GetMaxObjectCountIndPanel()); i<maxCount ; i ++)
			{
				CreateHeroComponent(i, _battleHeroList[i]);
			}
			
			heroCircularGrid.onItemChangeHandler = OnRevengeBattleHeroChangeHandler;
			heroCircularGrid.ArrangeChildObjects(0, true);
			
		}
		
		/// <summary>
		/// Rebinds a recycled cell to list entry index and renames it to match; past the end of the
		/// list the cell is left unchanged and false is returned.
		/// </summary>
		public bool OnRevengeBattleHeroChangeHandler(GameObject obj, int index)
		{
			if(index < _battleHeroList.Count)
			{
				HeroListButtonMsgHandler heroListButtonMsgHandler = obj.GetComponent<HeroListButtonMsgHandler>();
				heroListButtonMsgHandler.Init(this, _battleHeroList[index]);
				heroListButtonMsgHandler.name = index.ToString("D3");
				
				return true;
			}
			
			return false;
		}
		

		
		/// <summary>
		/// Rebuilds attackHeroList from filled slots in slot order. It stops with a message at the
		/// first expired or sleeping hero, and rejects an attack with neither troop housing space
		/// nor heroes. On a false return, attackHeroList keeps the heroes added before the stop. On
		/// success, the hero ids are also stored on the data manager.
		/// </summary>
		protected virtual bool CheckSelectedHero()
		{
			_myPlayerData.heroData.attackHeroList.Clear();
			
			for(int i=0 ; i<battleWindowHeroComponents.Length ; i++)
			{
				if(battleWindowHeroComponents[i].heroObject != null)
				{
					if(battleWindowHeroComponents[i].isExpiredHero)
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DeployHero), 5);
						return false;
					}

					// Any non-zero sleepStartTime counts as sleeping.
					if(battleWindowHeroComponents[i].heroObject.sleepStartTime != 0)
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_heroSleeping), 5);
						return false;
					}
					
					_myPlayerData.heroData.attackHeroList.Add(battleWindowHeroComponents[i].heroObject);
				}
			}
			
			
			if(_myPlayerData.troopData.totalTroopObjectHousingSpace == 0 && _myPlayerData.heroData.attackHeroList.Count == 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_TroopCountHeroCountError), 5);
				return false;
			}
			
			List<string> attackHeroList = new List<string>();
			for(int i=0 ; i<_myPlayerData.heroData.attackHeroList.Count ; i++)
			{
				attackHeroList.Add(_myPlayerData.heroData.attackHeroList[i].id);
			}
			Main.instance.myPlayerDataManager.attackHeroList = attackHeroList;
			
			return true;
		}

		/// <summary>
		/// Empties the first _heroTempleCount slots, skipping null entries.
		/// </summary>
		void DestroyHeroModel()
		{
				for(int i=0 ; i<_heroTempleCount ; i++){
					if(battleWindowHeroComponents[i] != null)
					{
						battleWindowHeroComponents[i].ChangeHero(null);
					}
				}
		}
	

		void CreateHeroComponent(int index, BattleHeroInfo battleHeroInfo)
		{
			GameObject go = Instantiate(heroGridContentPrefab) as GameObject;
			// The handler is added at runtime and bound to its entry before the object joins the
			// grid.
			HeroListButtonMsgHandler heroListButtonMsgHandler = go.AddComponent<HeroListButtonMsgHandler>();
			heroListButtonMsgHandler.Init(this, battleHeroInfo);
			
			go.transform.parent = heroCircularGrid.transform;
			go.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
			go.transform.localPosition = Vector3.zero;

			go.name = index.ToString("D3");
		}
		
		/// <summary>
		/// Checking puts the hero into the first empty temple-backed slot and returns whether one
		/// was found. Unchecking removes that hero's model from every temple-backed slot and always
		/// returns true.
		/// </summary>
		public override bool ChangeBattleHero(HeroObject heroObject, bool isChecked)
		{
			bool result = false;

			if(isChecked)
			{
				// This check runs before a slot is filled, so an expired hero takes no slot.
				if(heroObject.state == HeroState.EXPIRED_HERO)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5);
					return false;
				}

				for(int i=0 ; i<_heroTempleCount ; i++)
				{
					if(battleWindowHeroComponents[i] != null)
					{
						// result holds the emptiness of the last non-null slot examined, so with
						// every slot full the method returns false.
						result = battleWindowHeroComponents[i].isEmptyHeroObject;
						if(result)
						{
							battleWindowHeroComponents[i].ChangeHero(heroObject);
							break;
						}
					}
				}
			}
			else
			{
				for(int i=0 ; i<_heroTempleCount ; i++)
				{
					if(battleWindowHeroComponents[i] != null)
					{
						battleWindowHeroComponents[i].DestroyHeroModel(heroObject);
					}
				}

				result = true;
			}
			return result;
		}
		

		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}
		
		void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		
		

		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickAttackButton()
		{
			if(!CheckSelectedHero()){
				
				return;
			}

			// An unknown mission id skips tracking and leaves _missionTable unset, so nothing
			// starts.
			if(MissionTable.instance.specialMissionInfoTables.ContainsKey(_missionId)){
				_missionTable = MissionTable.instance.specialMissionInfoTables[_missionId];
				FiveRocksManager.instance.TrackMissionId(_missionId);
				FiveRocksManager.instance.TrackTrySpecialMission();
			}

			if(_missionTable != null){
				// Only SPECIAL_DEFENSE missions start; any other type does nothing on click.
				switch(_missionTable.missionType)
				{
				case MissionType.SPECIAL_DEFENSE:
				{
					List<string> attackHeroList = new List<string>();
					List<HeroObject> attackHeroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.attackHeroList;
					for(int i=0 ; i<attackHeroObjectList.Count ; i++)
					{
						attackHeroList.Add(attackHeroObjectList[i].id);
					}
					Main.instance.myPlayerDataManager.attackHeroList = attackHeroList;
					
					
					// Stopped barracks not being upgraded resume by moving trainStartTime back by
					// the stopped progress, e.g. server time 1000 and elapsed 300 give a start of
					// 700, so training continues from 300.
					foreach(BgBarrack bgBarrack in Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks){
						if(!bgBarrack.isBeingUpgraded && bgBarrack.isStoped) {
							bgBarrack.isStoped = false;
							bgBarrack.trainStartTime = J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - bgBarrack.stopTrainElapsedTime;
						}
					}
					
					// The flow continues in ResponseSpecialMissionStart once the server answers.
					Main.instance.myPlayerDataManager.playerData.specialMissionData.RequestStart(_missionId, ResponseSpecialMissionStart);
				}
					break;
				}
			}
		}

		void ResponseSpecialMissionStart(ServerErrorType errorType)
		{
			// On any server error the flow ends here and the window stays open.
			if (errorType != ServerErrorType.NO_ERROR){
				return;
			}

			// The snapshot is taken before the loading display starts and is handed to the new
			// mode as PLAYER_DATA.
			Main.instance.buildController.tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();
			StartCoroutine(StartSpecialMissionInterval());
		}

		IEnumerator StartSpecialMissionInterval(){
			// The exit waits until the loading display has finished activating.
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
			param.Add("MISSION_INFO_TABLE", _missionTable);
			
			Main.instance.buildController.Exit(Main.GameModeType.DEFENSE_MISSION, param);
		}
	}
}
