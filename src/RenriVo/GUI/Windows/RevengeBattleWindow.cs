/*
 * Builds the pre-battle screen for a revenge attack. Init takes the battle-log id and then fills
 * two lists: a troop grid from the player's undeployed troops, plus optional Trojan horse and
 * guild donation entries, and a circular hero list. Temple heroes are moved to the front of the
 * hero list, and one hero per temple is pre-placed into the leading hero slots. ChangeBattleHero
 * later fills or clears those slots as list entries are toggled. On attack, CheckSelectedHero
 * validates the slotted heroes and stores their ids, then the revenge flag and log id are set
 * before the build controller starts the attack.
 */
using UnityEngine;
using System.Collections.Generic;
using LocalizationSystem;
using Player;
using Player.Troop;
using Player.Hero;
using Player.Bg.Interface;
using RenriVo;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.Windows
{
	public class RevengeBattleWindow : BattleReadyWindow
	{
		public GameObject		helpButton;
		public GameObject		attackCostGo;
		public BattleWindowHeroComponent[]	battleWindowHeroComponents;

		public GameObject 		troopGridContentPrefab;
		public UIDraggablePanel	troopPanel;
		public UIGrid			troopGrid;
		public UILabel			troopCountLabel;
		public UILabel	        troopCountLabelInDonation;
		public UILabel          troopHousingSpaceInDonation;
		public GameObject		troopCountLabelSetNormal;
		public GameObject		troopCountLabelSetDonation;

		public UICircularGrid	heroCircularGrid;
		public GameObject		heroGridContentPrefab;

		private PlayerData 	_myPlayerData;
		/// <summary>
		/// Number of hero temples. Only slots with an index below this value are filled or cleared
		/// by DestroyHeroModel and ChangeBattleHero.
		/// </summary>
		private int			_heroTempleCount;

		/// <summary>
		/// Battle-log id taken from the Init argument and handed to the player data manager when
		/// the attack starts.
		/// </summary>
		private int						revengeBattleLogId;
		/// <summary>
		/// One entry per hero in display order. An entry's index is also the grid item's name and
		/// the index passed to the grid's change handler, and isChecked marks heroes currently
		/// placed in a slot.
		/// </summary>
		private List<BattleHeroInfo>	_revengeBattleHeroList = new List<BattleHeroInfo>();

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			// Unboxing a null argument to int would throw, so a null argument leaves only the base
			// initialization and builds no lists.
			if (windowInitArg == null)
				return;

			this.revengeBattleLogId = (int)windowInitArg;

			helpButton.SetActive(false);

			_myPlayerData = Main.instance.myPlayerDataManager.playerData;
			InitTroopList();
			InitHeroList();
		}

		public override void Close()
		{
			base.Close();

			for (int i = 0; i < battleWindowHeroComponents.Length; i++)
				battleWindowHeroComponents[i].DestroyHeroModel();
		}

		private void InitTroopList()
		{
			// GetComponentsInChildren returns the grid's own Transform first, so the counter skips
			// that entry and removes only descendants. Each one is detached before Destroy because
			// Destroy takes effect later, at the end of the frame.
			Transform[] troopGridChildTransfoms = troopGrid.GetComponentsInChildren<Transform>(true);
			int i0 = 0;
			foreach (Transform t in troopGridChildTransfoms)
			{
				i0++;
				if (i0 == 1)
					continue;

				t.parent = null;
				Destroy(t.gameObject);
			}

			foreach (KeyValuePair<TroopType, int> data in _myPlayerData.troopData.undeployedTroopTypeCounts)
			{
				// Troop types whose numeric value is 12 or higher get no entry, and neither do
				// types with a zero count.
				if ((int)data.Key >= 12 || data.Value == 0)
					continue;

				TroopProductTable t = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(data.Key);

				GameObject go = (GameObject)Instantiate(troopGridContentPrefab);
				TroopComponent tc = go.GetComponent<TroopComponent>();
				tc.Init(data.Value, _myPlayerData.troopData.troopLevels[data.Key]);
				tc.troopImage.spriteName = t.iconName;
				// The name starts with the sorting order padded to two digits, so order 3 gives
				// "03_" and alphabetical name order matches numeric order for values up to 99.
				tc.name = t.troopSortingOrder.ToString("D2") + "_" + t.troopResourceTable.troopType;
				tc.transform.parent = troopGrid.transform;
				tc.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
				tc.transform.localPosition = Vector3.zero;
			}

			// The Trojan horse entry appears only when its building is rebuilt and troops are
			// inside it, and it always shows a count of 1.
			if (((IBgRebuildable)_myPlayerData.bgData.cachedTrojanHorse).isRebuilt && _myPlayerData.troopData.isTroopObjectsInTrojanHorse == true)
			{
				TroopProductTable t = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(TroopType.TROJANHORSE);

				GameObject go = (GameObject)Instantiate(troopGridContentPrefab);
				TroopComponent tc = go.GetComponent<TroopComponent>();
				tc.Init(1, _myPlayerData.troopData.troopLevels[TroopType.TROJANHORSE]);
				tc.name = t.troopSortingOrder.ToString("D2") + "_" + t.troopResourceTable.troopType;
				tc.troopImage.spriteName = "TroopCircleButton_troy";
				tc.transform.parent = troopGrid.transform;
				tc.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
				tc.transform.localPosition = Vector3.zero;
			}

			// The donation entry and label switch apply only to guild members. If no troops have
			// been donated, the normal label set is shown and no donation entry is made.
			if (_myPlayerData.basicData.guildUid > 0)
			{
				int donationTroopObjectCount = _myPlayerData.troopData.totalTroopObjectCountInDonation;
				bool enableDonationCount = donationTroopObjectCount > 0;

				troopCountLabelSetNormal.gameObject.SetActive(!enableDonationCount);
				troopCountLabelSetDonation.gameObject.SetActive(enableDonationCount);

				if (enableDonationCount)
				{
					GameObject go = (GameObject)Instantiate(troopGridContentPrefab);
					TroopComponent tc = go.GetComponent<TroopComponent>();

					tc.Init(1, _myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
					// "99_DONATION" sorts after every two-digit troop name below 99, placing this
					// entry last by name.
					tc.name = "99_DONATION";
					tc.troopImage.spriteName = "HudBgMenuIcon_Guild";
					tc.troopImage.MakePixelPerfect();
					tc.transform.parent = troopGrid.transform;
					tc.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
					tc.transform.localPosition = Vector3.zero;

					troopHousingSpaceInDonation.text = string.Format("+{0}", _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation);
				}
			}

			troopGrid.repositionNow = true;
			troopGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
			
			// Housing used over capacity, for example "30/50". The same text goes to both label
			// sets, so whichever one is active shows it.
			string countText = string.Format("{0}/{1}",
			                                 Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace,
			                                 Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
			
			troopCountLabel.text = countText;
			troopCountLabelInDonation.text = countText;
		}

		private void InitHeroList()
		{
			// Read first because DestroyHeroModel and the slot loops below depend on it.
			_heroTempleCount = _myPlayerData.bgData.cachedBgHeroTemple.Count;

			DestroyHeroModel();
			RenriVoUtility.DeleteChildObject(heroCircularGrid.gameObject, true);

			List<HeroObject> allHeroes = _myPlayerData.heroData.GetHerosOrderByGradeAndLevel();

			int leaderHeroCount = 0;

			List<HeroObject> templeHero = new List<HeroObject>();
			templeHero = _myPlayerData.heroData.GetHeroObjectListInTemple();

			for (int i = 0; i < battleWindowHeroComponents.Length; i++)
			{
				// Slots below the temple count get false and the rest get true. For example, with
				// 2 temples and 3 slots, slots 0 and 1 get false and slot 2 gets true.
				bool isPermittedSummon = i <= _heroTempleCount - 1 ? false : true;
				battleWindowHeroComponents[i].Init(null, isPermittedSummon);
			}

			leaderHeroCount = _heroTempleCount;

			// Walking backwards and inserting each hero at index 0 keeps temple order at the head
			// of the list: temple heroes [A, B] give B inserted first, then A, resulting in [A, B,
			// ...]. Removing the hero first keeps it from being listed twice.
			if (templeHero.Count > 0)
			{
				for (int i = templeHero.Count - 1; i >= 0; i--)
				{
					if (templeHero[i] != null)
					{
						allHeroes.Remove(templeHero[i]);
						allHeroes.Insert(0, templeHero[i]);
					}
				}
			}

			_revengeBattleHeroList.Clear();

			BattleHeroInfo battleHeroInfo = null;
			
			for (int i = 0; i < allHeroes.Count; i++)
			{
                battleHeroInfo = new BattleHeroInfo();
                battleHeroInfo.heroObject = allHeroes[i];
                _revengeBattleHeroList.Add(battleHeroInfo);
			}
			
			// The first leaderHeroCount heroes in the list, whichever they are, are placed into
			// slots and marked checked. All others start unchecked.
			for (int i = 0; i < _revengeBattleHeroList.Count; i++)
			{
				if (i < leaderHeroCount)
				{
					battleWindowHeroComponents[i].ChangeHero(_revengeBattleHeroList[i].heroObject);
					_revengeBattleHeroList[i].isChecked = true;
				}
				else
				{
					_revengeBattleHeroList[i].isChecked = false;
				}
			}
			
			// Only as many grid objects as the panel can show are created. The circular grid then
			// rebinds them by index through OnRevengeBattleHeroChangeHandler.
			int createCount = Mathf.Min(_revengeBattleHeroList.Count, heroCircularGrid.GetMaxObjectCountIndPanel());
			
			for (int i = 0; i < createCount; i++)
			{
				CreateHeroComponent(i, _revengeBattleHeroList[i]);
			}
			
			heroCircularGrid.onItemChangeHandler = OnRevengeBattleHeroChangeHandler;
			
			heroCircularGrid.ArrangeChildObjects(0, true);
		}

		/// <summary>
		/// Rebinds a reused grid object to the hero at the given index and renames it to match.
		/// Returns false without changes once the index passes the end of the list.
		/// </summary>
		public bool OnRevengeBattleHeroChangeHandler(GameObject obj, int index)
		{
			if (index < _revengeBattleHeroList.Count)
			{
				HeroListButtonMsgHandler handler = obj.GetComponent<HeroListButtonMsgHandler>();

				handler.Init(this, _revengeBattleHeroList[index]);
				handler.name = index.ToString("D3");
				return true;
			}

			return false;
		}

		/// <summary>
		/// 공격 전 우두머리 유닛을 선택했는가
		/// </summary>
		protected virtual bool CheckSelectedHero()
		{
			// The list is rebuilt from the slots each time. An expired or sleeping hero stops the
			// check with a message, which can leave the list partly filled.
			_myPlayerData.heroData.attackHeroList.Clear();
			for (int i = 0; i < battleWindowHeroComponents.Length; i++)
			{
				if (battleWindowHeroComponents[i].heroObject != null)
				{
					if(battleWindowHeroComponents[i].isExpiredHero == true)
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DeployHero), 5f);
						return false;
					}
					
					if(battleWindowHeroComponents[i].heroObject.sleepStartTime != 0)
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_heroSleeping), 5f);
						return false;
					}
					
					_myPlayerData.heroData.attackHeroList.Add(battleWindowHeroComponents[i].heroObject);
				}
			}
			
			// An attack needs either some troop housing space or at least one hero.
			if (_myPlayerData.troopData.totalTroopObjectHousingSpace == 0 && _myPlayerData.heroData.attackHeroList.Count == 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_TroopCountHeroCountError), 5f);
				return false;
			}
			
			// Only hero ids reach the player data manager, and they are stored in slot order.
			List<string>	attackIds = new List<string>();
			
			for (int i = 0; i < _myPlayerData.heroData.attackHeroList.Count; i++)
				attackIds.Add(_myPlayerData.heroData.attackHeroList[i].id);
			
			Main.instance.myPlayerDataManager.attackHeroList = attackIds;
			return true;
		}
		
		private void DestroyHeroModel()
		{
			// Only the first _heroTempleCount slots are cleared.
			for (int i = 0; i < _heroTempleCount; i++)
			{
				if (this.battleWindowHeroComponents[i] != null)
					this.battleWindowHeroComponents[i].ChangeHero(null);
			}
		}
		
		private void CreateHeroComponent(int index, BattleHeroInfo battleHeroInfo)
		{
			GameObject go = (GameObject)Instantiate(heroGridContentPrefab);
			HeroListButtonMsgHandler handler = go.AddComponent<HeroListButtonMsgHandler>();
			
			handler.Init(this, battleHeroInfo);
			go.transform.parent = heroCircularGrid.transform;
			go.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
			go.transform.localPosition = Vector3.zero;
			go.name = index.ToString("D3");
		}

		public override bool ChangeBattleHero(HeroObject heroObject, bool isChecked)
		{
			// When checking, an expired hero is refused, and otherwise the hero goes into the
			// first empty temple slot; the result is false if every such slot is full. When
			// unchecking, the hero's model is removed from every temple slot and the result is
			// always true.
			bool result = false;

			if (isChecked)
			{
                // This expiry check runs before the hero is placed in a slot.
                if (heroObject.state == HeroState.EXPIRED_HERO)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5f);
                    return false;
                }

				for (int i = 0; i < _heroTempleCount; i++)
				{
					if (this.battleWindowHeroComponents[i] != null)
					{
						result = this.battleWindowHeroComponents[i].isEmptyHeroObject;

						if (result)
						{
							this.battleWindowHeroComponents[i].ChangeHero(heroObject);
							break;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < _heroTempleCount; i++)
				{
					if (this.battleWindowHeroComponents[i] != null)
						this.battleWindowHeroComponents[i].DestroyHeroModel(heroObject);
				}

				result = true;
			}

			return result;
		}


		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}

		private void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickAttackButton()
		{
			// The attack starts only after validation succeeds, and the revenge flag and log id
			// are stored before the build controller is called.
			if (!CheckSelectedHero())
				return;

			Main.instance.myPlayerDataManager.revengeAttack = true;
			Main.instance.myPlayerDataManager.revengeBattleLogId = revengeBattleLogId;
			Main.instance.buildController.DidOnClickAttackButton();
		}
	}
}
