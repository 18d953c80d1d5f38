/*
 * Drives a hero dispatch window with two panels: a main panel listing the current quests with a
 * countdown to the next quest refresh, and a sub panel where heroes are placed into slots for one
 * quest and sent out. Init rebuilds the main panel from the player's quest data. InitSubWindow
 * switches to the sub panel, sizing _selectedHeroObjectList to the quest's slot count and building
 * the hero list and slots from it. List buttons toggle heroes in and out of that shared list
 * through OnClickHeroShipListButton. StartHeroQuest sends the slot contents to the server, and a
 * successful reply updates the quest data and reruns Init through RefreshWindow.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using LocalizationSystem;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.Manager;
using Player.Bg;
using Player.Hero;
using Player.HeroQuest;
using System.Collections.Generic;
using System.Linq;

namespace RenriVo.GUI.Windows
{
	public class HeroShipWindow : BaseWindow
	{
		/// <summary>
		/// Init points this at the player's own quest dictionary, so it is the same dictionary and
		/// not a copy.
		/// </summary>
		public Dictionary<string, HeroQuestItem> heroQuestItems = new Dictionary<string, HeroQuestItem>();
		private BgHeroShip _heroShip;
		/// <summary>
		/// Count of quest items already rewarded, reset and recounted on each Init.
		/// </summary>
		private int finishCount;
		
		public GameObject mainWindowGo;
		public GameObject subWindowGo;
		
		public UIGrid questGrid;
		public GameObject heroShipComponentPrefab;
		public UILabel remainingTimeLabel;
		/// <summary>
		/// Gates the countdown in Update; cleared once the refresh time passes so only one refresh
		/// request is made until Init sets it again.
		/// </summary>
		private bool _needUpdate;
		
		private List<HeroObject> _heroObjectList = new List<HeroObject>();
		private List<HeroShipListButtonMsgHandler> _btnHandlerList = new List<HeroShipListButtonMsgHandler>();
		
		private HeroQuestInfoTable _infoTable;
		private HeroQuestItem _selectedHeroQuestItem;
		/// <summary>
		/// One entry per hero slot of the selected quest, indexed by slot, holding a hero id or an
		/// empty string for a free slot; list button handlers receive this same list.
		/// </summary>
		private List<string> _selectedHeroObjectList = new List<string>(3);
		
		public GameObject conditionalQuestGo;
		
		public UIImageButton startButton;
		
		public GameObject normalQuestGo;
		public HeroShipSlotComponent[] heroSlotGo;
		public GameObject heroListComponentPrefab;
		public UICircularGrid heroListGrid;
		public GameObject moveButtons;
		public GameObject meetConditionGo;
		
		public UIDraggablePanel heroDraggablePanel;
		
		/// <summary>
		/// Only Init sets this back to true, so after one start press further presses do nothing
		/// until the window is reinitialised.
		/// </summary>
		private bool _touchEnabled;
		
		/// <summary>
		/// Also reached through RefreshWindow after a quest refresh or a dispatch, so it puts every
		/// part of the window back to its main panel state.
		/// </summary>
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			finishCount = 0;
			// The cast gives null when the argument is not a BgHeroShip; the value is kept so
			// RefreshWindow can pass it back into Init.
			_heroShip = windowInitArg as BgHeroShip;
			heroQuestItems = Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.heroQuestItems;
			mainWindowGo.SetActive(true);
			subWindowGo.SetActive(false);
			
			startButton.isEnabled = false;
			meetConditionGo.SetActive(false);
			
			_infoTable = null;
			_selectedHeroQuestItem = null;
			_needUpdate = true;
			InitComponents();

			foreach (var i in heroQuestItems)
			{
				if (i.Value.isRewarded)
				{
					finishCount ++;
				}
			}

			_touchEnabled = true;
		}
		
		public override void Close()
		{
			// Clears the new mark of every hero from the last built list, so those heroes stop
			// showing as new after the window closes.
			for(int i = 0; i < _heroObjectList.Count; i++)
			{
				if(_heroObjectList != null && _heroObjectList[i] != null && _heroObjectList[i].isNewHero) 
				{
					_heroObjectList[i].isNewHero = false;
				}
			}
			_btnHandlerList.Clear();
			base.Close();
		}
		
		protected override void Update()
		{
			if (mainWindowGo.activeSelf && _needUpdate)
			{
				// Time left until the quest list refresh, measured against the server timestamp.
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.nextRefreshTime);
				if(remainingTime > 0)
				{
					remainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_questRenew), JWWW.instance.serverTimestamp.GetRemainingTimeToString(System.Math.Max(0, remainingTime), false));
				}
				else
				{
					_needUpdate = false;
					// Asks the quest data for a fresh list; RefreshWindow rebuilds the window once
					// it is done.
					Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.RefreshHeroQuestList(RefreshWindow);
				}
			}
		}
		
		private void RefreshWindow()
		{
			Init(_heroShip);
		}
		/// <summary>
		/// Popup button handler overload; removes the popup before rebuilding.
		/// </summary>
		private void RefreshWindow(object arg) 
		{
			PopupManager.instance.Dequeue();
			Init(_heroShip);
		}
		
		private void InitComponents()
		{
			// Old entries are removed first so repeated Init calls do not stack duplicates.
			RenriVoUtility.DeleteChildObject(questGrid.gameObject, true);
			Dictionary<string, HeroQuestItem> viewItems = Main.instance.myPlayerDataManager.playerData.heroQuestData.GetCurrentViewingHeroQuestItems();
			for(int i = 0; i < viewItems.Count; i++)
			{
				GameObject go = Instantiate(heroShipComponentPrefab) as GameObject;
				HeroShipQuestComponent comp = go.GetComponent<HeroShipQuestComponent>();
				comp.transform.parent = questGrid.transform;
				comp.transform.localPosition = Vector3.zero;
				comp.transform.localScale = Vector3.one;
				// ElementAt walks the dictionary each time, so entries appear in the dictionary's
				// enumeration order.
				comp.Init(viewItems.ElementAt(i).Value);
			}
			questGrid.repositionNow = true;
		}
		
		public void InitSubWindow(HeroQuestItem heroQuestItem)
		{
			_infoTable = HeroQuestTable.instance.GetHeroQuestInfoTable(heroQuestItem.qid);
			_selectedHeroQuestItem = heroQuestItem;
			startButton.isEnabled = false;
			// A quest id with no info table reinitialises the window instead of opening the sub
			// panel.
			if (_infoTable == null)
			{
				RefreshWindow();
				return;
			}
			
			mainWindowGo.SetActive(false);
			subWindowGo.SetActive(true);
			
			// Resets the selection to one empty string per slot, e.g. three slots give three empty
			// entries.
			_selectedHeroObjectList.Clear();
			for(int i = 0; i < _infoTable.heroSlotCount; i++)
			{
				_selectedHeroObjectList.Add(string.Empty);	
			}
			
			conditionalQuestGo.SetActive(_infoTable.isConditional);
			normalQuestGo.SetActive(!_infoTable.isConditional);
			SetHeroList();
			SetHeroQuestInfo(_infoTable);
		}
		
		private void SetHeroList()
		{
			RenriVoUtility.DeleteChildObject(heroListGrid.gameObject, true);
			HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
			// Works on a copy so removing and sorting leave the player's hero list untouched.
			_heroObjectList = new List<HeroObject>(heroData.heroObjects);
			
			// Walks backwards so removals do not shift indexes still to be checked.
			for(int i = _heroObjectList.Count - 1; i >= 0; i--)
			{
				if(_heroObjectList[i].isTermHeroType) 
				{
					_heroObjectList.RemoveAt(i);
					continue;
				}
			}
			
			// The parameters are in swapped order, which reverses the comparisons: new heroes
			// first, then higher grade, then higher level, e.g. grade 5 before grade 3.
			_heroObjectList.Sort((HeroObject cmp2, HeroObject cmp1)=>{ 
				var table1 = cmp1.heroProductTable;
				var table2 = cmp2.heroProductTable;
				if(cmp1.isNewHero != cmp2.isNewHero)
				{
					return cmp1.isNewHero ? 1 : -1;
				}							
				if (table1.grade == table2.grade)
				{
					return table1.level.CompareTo(table2.level);
				}
				return table1.grade.CompareTo(table2.grade);
			});
			
			// Only as many item objects as fit the panel are created; the grid gets the full count
			// and fills items by index through OnItemChangeHandler.
			int maxCount = heroListGrid.GetMaxObjectCountIndPanel();
			if(_heroObjectList.Count > maxCount) 
			{
				moveButtons.SetActive(true);
			}
			else
			{
				maxCount = _heroObjectList.Count;
				moveButtons.SetActive(false);
			}
			
			for(int i = 0; i < maxCount; i++)
			{
				HeroObject heroObject = _heroObjectList[i];
				GameObject go = Instantiate(heroListComponentPrefab) as GameObject;
				
				HeroShipListButtonMsgHandler comp = go.AddComponent<HeroShipListButtonMsgHandler>();
				if(comp == null)
				{
					return;	
				}
				
				go.transform.parent = heroListGrid.transform;
				go.transform.localScale = Vector3.one * 0.8f;
				go.transform.localPosition = Vector3.zero;
				// Names the object by grade and two digit level, e.g. grade 4 level 7 gives
				// "4_07".
				go.gameObject.name = heroObject.heroProductTable.grade + "_" + heroObject.heroProductTable.level.ToString("D2");
				if(comp.Init(heroObject, heroListGrid, _selectedHeroObjectList) == true)
				{
					_btnHandlerList.Add(comp);
				}
				else
				{
					// A handler that fails Init gets its object destroyed and is left out of the
					// handler list.
					Destroy(go);	
					go = null;
				}
			}
			
			heroListGrid.onItemChangeHandler = OnItemChangeHandler;
			heroListGrid.ArrangeChildObjects(_heroObjectList.Count, true);
		}
		
		private void SetHeroQuestInfo(HeroQuestInfoTable infoTable)
		{
			for(int i = 0; i < heroSlotGo.Count(); i++)
			{
				// Slots past the quest's slot count are hidden, so the selection list is only
				// indexed within its own length.
				heroSlotGo[i].gameObject.SetActive((i < infoTable.heroSlotCount));	
				if(heroSlotGo[i].gameObject.activeSelf)
				{
					heroSlotGo[i].Init(infoTable, i, _selectedHeroObjectList[i]);
				}
			}
		}
		
		#region called by UI
		
		[SkipRename]
		public void OnClickCloseButton()
		{
			if (mainWindowGo.activeSelf)
			{
				WindowManager.instance.PopWindow(null);
			}
			else
			{
				// On the sub panel the button returns to the main panel instead of closing the
				// window; InitSubWindow clears the selection on the next open.
				_infoTable = null;
				mainWindowGo.SetActive(true);
				subWindowGo.SetActive(false);
			}
		}
		
		[SkipRename]
		public bool OnClickHeroShipListButton(HeroShipListButtonMsgHandler msgHandler)
		{
			int emptySlotIndex = -1;
			int heroCount = 0;
			// A hero already in a slot is taken out, making the button a toggle.
			if (_selectedHeroObjectList.Contains(msgHandler.buttonHeroObject.id))
			{
				emptySlotIndex = _selectedHeroObjectList.IndexOf(msgHandler.buttonHeroObject.id);
				_selectedHeroObjectList[emptySlotIndex] = string.Empty;
			}
			else
			{
				// Otherwise the hero fills the first free slot from the left, e.g. with slots a,
				// empty, b it goes into slot 1.
				for(int i = 0; i < _selectedHeroObjectList.Count; i++)
				{
					if(string.IsNullOrEmpty(_selectedHeroObjectList[i]))
					{
						_selectedHeroObjectList[i] = msgHandler.buttonHeroObject.id;
						emptySlotIndex = i;
						msgHandler.buttonHeroObject.isNewHero = false;
						msgHandler.heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
						break;
					}
				}
			}
			
			
			// Only reached when the hero was not selected and every slot is full.
			if (emptySlotIndex == -1)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.HeroQuestSelectWindow_fullSlot), 5f);
				return false;
			}
			
			heroSlotGo[emptySlotIndex].Init(heroSlotGo[emptySlotIndex].heroQuestInfoTable, emptySlotIndex, _selectedHeroObjectList[emptySlotIndex]);
			startButton.isEnabled = false;
			
			// The start button is enabled as soon as any slot holds a hero.
			for (int i=0; i < _selectedHeroObjectList.Count; i++)
			{
				if (!string.IsNullOrEmpty(_selectedHeroObjectList[i]))
				{
					startButton.isEnabled = true;
					heroCount++;
				}
			}
			
			if (IsQuestConditionSatisfied(_selectedHeroQuestItem.qid, heroCount))
			{
				meetConditionGo.SetActive(true);
			}
			else
			{
				meetConditionGo.SetActive(false);
			}
			
			// True when the hero now sits in the slot, false when it was just removed.
			return (_selectedHeroObjectList[emptySlotIndex].Equals(msgHandler.buttonHeroObject.id));
		}
		
		private bool OnItemChangeHandler(GameObject obj, int index)
		{
			// Returns false for grid indexes beyond the hero list.
			if(index < _heroObjectList.Count)
			{
				obj.GetComponent<HeroShipListButtonMsgHandler>().Init(_heroObjectList[index], heroListGrid, _selectedHeroObjectList);
				return true;
			}
			return false;
		}
		
		[SkipRename]
		private void StartHeroQuest()
		{
			if(_touchEnabled == false)
			{
				return;
			}
			_touchEnabled = false;
			
			if (_infoTable == null)
			{
				return;
			}
			
			// If the refresh time has already passed, a popup is shown instead of dispatching, and
			// its confirm button rebuilds the window.
			if (JWWW.instance.serverTimestamp.GetRemainingTime(Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.nextRefreshTime) < 0)
			{
				OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments();
				arg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.HeroQuest_RenewTitle);
				arg.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.HeroQuest_RenewDesc);
				arg.resourceType = BasePopup.ResourceType.NONE;
				arg.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				arg.buttonClickHandler = RefreshWindow;
				arg.buttonArg = null;
				PopupManager.instance.Enqueue<OneButtonPopup>(arg, BasePopup.PopupType.NORMAL);
			}
			else
			{
				// Keeps one entry per slot, empty strings included, so each id stays at its slot
				// position.
				List<string> heroIdList = new List<string>();
				for(int i = 0 ; i < _infoTable.heroSlotCount; i++)
				{
					if(!string.IsNullOrEmpty(_selectedHeroObjectList[i])) 
					{
						heroIdList.Add(_selectedHeroObjectList[i]);
					}	
					else
					{
						heroIdList.Add(string.Empty);
					}
				}
				Manager.NetworkManager.instance.RequestDispatchHero(DidStartHeroQuest, _selectedHeroQuestItem.uid, heroIdList);
			}
		}
		private void DidStartHeroQuest(ServerErrorType errorType, Dictionary<string, object> dic)
		{
			// On a server error the method returns without updating the quest data or showing a
			// message.
			if(errorType != ServerErrorType.NONE)
			{
				return;
			}
			
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_StartHeroQuest), 5f);
			// The sound plays only when sound is on, the clip is valid and not already playing.
			if(Base.Settings.instance.sound == true && AudioController.IsPlaying("BgSelect_HeroTemple") == false && AudioController.IsValidAudioID("BgSelect_HeroTemple") == true)
			{
				AudioController.Play("BgSelect_HeroTemple");
			}
			Main.instance.myPlayerDataManager.playerData.heroQuestData.DispatchHeroQuest(dic, RefreshWindow);
		}

		[SkipRename]
		private void MoveToFirst()
		{
			// A horizontal drag amount of 0 scrolls the hero list to its start; 1 in MoveToLast
			// scrolls to its end.
			heroDraggablePanel.SetDragAmount(0, 0, false);
		}
		
		[SkipRename]
		private void MoveToLast()
		{
			heroDraggablePanel.SetDragAmount(1, 0, false);
		}
		#endregion
		
		private bool IsQuestConditionSatisfied(string questProductTableId, int selectedHeroCount)
		{
			int conditionCheckedCount = 0;
			HeroQuestInfoTable heroQuestInfoTable = HeroQuestTable.instance.GetHeroQuestInfoTable(questProductTableId);
			if (heroQuestInfoTable == null)
			{
				return false;
			}
			
			// Checks the first slots, one per quest condition, for the satisfied flag each slot
			// component reports.
			int questConditionCount = heroQuestInfoTable.heroQuestConditionList.Count;
			for (int nI = 0; nI < questConditionCount; nI++)
			{
				if (heroSlotGo[nI] != null && heroSlotGo[nI].isConditionSatisfied)
				{
					conditionCheckedCount++;
				}
			}
			
			// True only when the quest has at least one condition, every slot holds a hero and
			// each checked slot is satisfied; e.g. 3 slots and 2 conditions need 3 heroes with
			// slots 0 and 1 satisfied.
			if ((conditionCheckedCount > 0) && (selectedHeroCount == heroQuestInfoTable.heroSlotCount) && (questConditionCount == conditionCheckedCount))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
