/*
 * Shows a popup after a battle or mission that compares the full and discounted gem, nectar and
 * aether costs of going on, lists the player's dead deployed troops grouped by type, and lets the
 * player opt into a revive item. Init reads an InitArguments object plus the global player data to
 * fill labels, enable or grey out the revive checkbox, pick which transfer button appears and
 * colour the first button's label. UseReviveItem later switches the shown costs between zero and
 * the discounted values and restores the label colour that Init saved. The first button hands the
 * checkbox state to the caller's handler once; the second button and the back key pop the window
 * and then call the second handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Troop;
using Player.Hero;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// 다음공격 팝업
	/// </summary>
	public class GuildAttackNextBattleWindow : BaseSystem.BaseWindow
	{
		[SkipAttribute]
		public enum WindowType { ATTACK_BATTLE_RESULT, SPECIAL_MISSION_RESULT, ATTACK_MISSION_RESULT, DEFENSE_MISSION_RESULT, GUILD_BATTLE_RESULT }
		
		public UICheckbox reviveItemCheckBox;
		public UILabel reviveItemLabel;
		
		public UILabel beforeGemLabel;
		public UILabel beforeNectarLabel;
		public UILabel beforeAetherLabel;
		
		public UISprite beforeGemLine;
		public UISprite beforeNectarLine;
		public UISprite beforeAetherLine;
		
		public UILabel afterGemLabel;
		public UILabel afterNectarLabel;
		public UILabel afterAetherLabel;
		
		public UIImageButton firstButton;
		public UIImageButton secondButton;
		public UILabel firstButtonLabel;
		
		public GameObject feverDescLabelObj;
		
		public UILabel obtainingNectarLabel;
		public UILabel obtainingGemLabel;
		
		public UIGrid draggableGrid;
		public GameObject heroComponentPrefab;
		public GameObject troopComponentPrefab;
		
		public GameObject feverModeEffectGo;
		
		public UIImageButton transferButton;
		public GameObject transferDimButton;
		
		public GameObject transferBackgroundGo;

		public UILabel defaultDiscountLabel;
		public GameObject discountGo;
		public UILabel discountLabel;

		#region InitArguments
		/// <summary>
		/// Input for Init; the discount fields feed the after-labels and the plain fields feed the
		/// before-labels. firstButtonArg is not passed on, because the first handler receives the
		/// revive checkbox state instead.
		/// </summary>
		public class InitArguments
		{
			public int gem;
			public int discountGem;
			public int nectar;
			public int discountNectar;
			public int aether;
			public int discountAether;
			
			//"다음 전투로" 누를시 Callback
			public FirstButtonClickDelegate firstButtonClickHandler;
			public object firstButtonArg;
			
			//혹은 팝업만 닫는 Callback
			public SecondButtonClickDelegate secondButtonClickHandler;
			public object secondButtonArg;
			
			//부활 Item Check
			public bool isReviveItemChecked;

			//Window Type
			public WindowType windowType;

			public InitArguments()
			{
			}
		}
		#endregion
		
		#region Delegate
		public delegate void FirstButtonClickDelegate(object arg);
		/// <summary>
		/// Init assigns these events with =, so each Init replaces any handler set before, and a
		/// null handler in the arguments leaves that button with no action.
		/// </summary>
		public event FirstButtonClickDelegate firstButtonClickHandler;
		public delegate void SecondButtonClickDelegate(object arg);
		public event SecondButtonClickDelegate secondButtonClickHandler;
		#endregion
		
		#region private variables
		private object _secondDelegateParam;
		private int _totalDiscountRate;
		private int _afterGem;
		
		/// <summary>
		/// Kept so UseReviveItem can write the checkbox state back into the caller's arguments and
		/// reread the discounted nectar and aether.
		/// </summary>
		private InitArguments _initArgs;
		
		/// <summary>
		/// Guards the first button against repeat clicks; Init clears it, so a reused window
		/// accepts one more click.
		/// </summary>
		private bool _isNextBattleButtonClicked = false;
		/// <summary>
		/// Label colour chosen by Init (red or white), restored when the revive box is unchecked.
		/// </summary>
		private Color _firstButtonColor;
		#endregion

		public override void Init(object arg)
		{
			base.Init(arg);

			// Any other argument type returns right after base.Init, leaving the labels and
			// handlers from the previous Init in place.
			if (arg is InitArguments == false)
			{
				return;
			}

			_initArgs = (InitArguments)arg;
			
			if (afterGemLabel != null)
			{
				afterGemLabel.text = _initArgs.discountGem.ToString();
				// _afterGem is only set when the label exists; UseReviveItem shows it again when
				// the revive box is unchecked.
				_afterGem = _initArgs.discountGem;
			}
			if (beforeGemLabel != null)
			{
				beforeGemLabel.text = _initArgs.gem.ToString();
				
				if (beforeGemLine != null)
				{
					// Stretches the line sprite to the label's rendered width plus 15 units, e.g.
					// relativeSize.x 3 at scale 20 gives 75. The text is set first so that
					// relativeSize reflects the new number.
					beforeGemLine.transform.localScale = new Vector3(beforeGemLabel.relativeSize.x * beforeGemLabel.transform.localScale.x + 15f, beforeGemLine.transform.localScale.y, beforeGemLine.transform.localScale.z);
				}
			}
			if (afterNectarLabel != null)
			{
				afterNectarLabel.text = _initArgs.discountNectar.ToString();
			}
			if (beforeNectarLabel != null)
			{
				beforeNectarLabel.text = _initArgs.nectar.ToString();
				
				if (beforeNectarLine != null)
				{
					beforeNectarLine.transform.localScale = new Vector3(beforeNectarLabel.relativeSize.x * beforeNectarLabel.transform.localScale.x + 15f, beforeNectarLine.transform.localScale.y, beforeNectarLine.transform.localScale.z);
				}
			}
			if (afterAetherLabel != null)
			{
				afterAetherLabel.text = _initArgs.discountAether.ToString();
			}
			if (beforeAetherLabel != null)
			{
				beforeAetherLabel.text = _initArgs.aether.ToString();
				
				if (beforeAetherLine != null)
				{
					beforeAetherLine.transform.localScale = new Vector3(beforeAetherLabel.relativeSize.x * beforeAetherLabel.transform.localScale.x + 15f, beforeAetherLine.transform.localScale.y, beforeAetherLine.transform.localScale.z);
				}
			}
			if (firstButton != null)
			{
				firstButtonClickHandler = _initArgs.firstButtonClickHandler;
			}
			if (secondButton != null)
			{
				_secondDelegateParam = _initArgs.secondButtonArg;
				secondButtonClickHandler = _initArgs.secondButtonClickHandler;
			}
			
			// From here the checkbox, labels, grid and game objects are used without null checks,
			// unlike the optional fields above.
			reviveItemCheckBox.isChecked = _initArgs.isReviveItemChecked;
			if (reviveItemCheckBox.isChecked == true)
			{
				// A pre-checked revive item shows a gem cost of 0; only the gem label is changed
				// here, while UseReviveItem zeroes all three.
				afterGemLabel.text = ("0").ToString();
			}
			
			discountGo.SetActive(false);
			
			obtainingGemLabel.text = Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
			obtainingNectarLabel.text = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar.ToString();
						
			// Clears earlier entries from the grid so repeated Init calls do not stack troop
			// components.
			RenriVo.Base.RenriVoUtility.DeleteChildObject(draggableGrid.gameObject, false);
			List<TroopObject> deadTroops = Controller.Main.instance.myPlayerDataManager.playerData.troopData.GetDeadDeployedTroopObjects();
			CreateTroopListByTroopType(deadTroops);

			// The checkbox is usable only when the player has a purchased revive item, or a free
			// one while in a guild, and the gem cost is above zero. Example: reviveItemCount 2,
			// guildUid 0, purchasedReviveItem 0 gives a grey, disabled box.
			if((Controller.Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0) || 
				(Controller.Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0 && Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)) 
			{
				if(_initArgs.gem > 0)
				{
					reviveItemCheckBox.enabled = true;
					// Passing true includes inactive children, so hidden sprites of the checkbox
					// are tinted too.
					UISprite[] checkboxSpriteArray = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);
					foreach(UISprite sprite in checkboxSpriteArray)
					{
						sprite.color = Color.white;
					}
				}
				else
				{
					reviveItemCheckBox.enabled = false;
					UISprite[] checkboxSpriteArray = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);
					foreach(UISprite sprite in checkboxSpriteArray)
					{
						sprite.color = Color.gray;
					}
				}
			}
			else
			{
				reviveItemCheckBox.enabled = false;
				UISprite[] checkboxSpriteArray = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);
				foreach(UISprite sprite in checkboxSpriteArray)
				{
					sprite.color = Color.gray;
				}
			}

			// The shown count adds free and purchased items, e.g. 1 + 2 shows 3; without a guild
			// and without a purchase the no-guild text appears instead.
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 ||
			    Controller.Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0)
			{
				reviveItemLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_ReviveRemain), 
				        (Controller.Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount+
				Controller.Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem) );
			}
			else
			{
				reviveItemLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_ReviveNoGuild);
			}

			_isNextBattleButtonClicked = false;

			// The fever effect appears only on attack battle results, and only while fever mode is
			// on.
			if (_initArgs.windowType == WindowType.ATTACK_BATTLE_RESULT)
			{
				feverModeEffectGo.SetActive(Controller.Main.instance.myPlayerDataManager.playerData.basicData.feverMode);
			}
			else
			{
				feverModeEffectGo.SetActive(false);
			}

			switch (_initArgs.windowType)
			{
				case WindowType.ATTACK_BATTLE_RESULT:
				case WindowType.GUILD_BATTLE_RESULT:
					// In a guild, troops already held for donation show the dimmed button in place
					// of the transfer button; with none held the transfer button is live. Outside
					// a guild both stay hidden.
					if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
					{
						if (Controller.Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
						{
							if (transferButton != null)
								transferButton.gameObject.SetActive(false);
							
							if (transferDimButton != null)
								transferDimButton.SetActive(true);
						}
						else
						{
							if (transferButton != null)
								transferButton.gameObject.SetActive(true);
							
							if (transferDimButton != null)
								transferDimButton.SetActive(false);
						}
					}
					else
					{
						if (transferButton != null)
							transferButton.gameObject.SetActive(false);
						
						if (transferDimButton != null)
							transferDimButton.SetActive(false);
					}
				
					transferBackgroundGo.SetActive(Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0);

					// Red marks a gem cost above the player's current gems, unless the revive item
					// is checked and covers it.
					if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < _initArgs.gem && reviveItemCheckBox.isChecked == false)
					{
						firstButtonLabel.color = Color.red;
					}
					else
					{
						firstButtonLabel.color = Color.white;
					}
					break;
				case WindowType.SPECIAL_MISSION_RESULT:
				case WindowType.ATTACK_MISSION_RESULT:
				case WindowType.DEFENSE_MISSION_RESULT:
					// Mission results hide the transfer area; transferDimButton is left as it was.
					transferBackgroundGo.SetActive(false);
					transferButton.gameObject.SetActive(false);
					break;
			}

			// Captured after the switch so UseReviveItem restores the colour Init chose rather
			// than the prefab's default.
			_firstButtonColor = firstButtonLabel.color;

			defaultDiscountLabel.text = string.Format(
				LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_DCTitle),
				Base.ConfigDataTable.instance.nextBattleGemDiscountRate);
		}//public override void Init(object arg)
		
		public override void Close()
		{
			base.Close();
		}//public override void Close()
		
		public override void BackButton()
		{
			// The back key behaves like the second button: pop the window, then notify.
			OnClickSecondButton();
		}//public override void BackButton()
		
		//히어로 컴포넌트 만들기
		private void CreateHeroComponent(IEnumerable<HeroObject> heroObjects)
		{
			foreach(HeroObject heroObject in heroObjects)
			{
				GameObject heroComponent = (GameObject)GameObject.Instantiate(heroComponentPrefab);
				
				Components.HeroListComponent heroListComponent = heroComponent.GetComponent<Components.HeroListComponent>();
				heroListComponent.emptyButtonGo.SetActive(true);
				heroListComponent.mainTexture.mainTexture = heroObject.heroResourceTable.heroFaceTexture;
				heroListComponent.nameLabel.text = string.Format("Lv {0}", heroObject.level);
				heroListComponent.heroGradeComponent.Init(heroObject.heroProductTable, true);
				heroListComponent.transform.parent = draggableGrid.transform;
				heroListComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1);
				heroListComponent.transform.localPosition = Vector3.zero;
			}
			// The grid lays out its children when repositionNow is set, so the zero local position
			// given to each child is only a starting point.
			draggableGrid.repositionNow = true;
		}//private void CreateHeroComponent(IEnumerable<HeroObject> heroObjects)
		
		//병력리스트 만들기01
		private void CreateTroopListByTroopType(List<TroopObject> totalTroopObjects)
		{
			// Groups troops by type so each type becomes one grid entry with a count; an empty
			// list adds nothing.
			Dictionary<TroopType, List<TroopObject>> troopObjectListByTroopHashTable = new Dictionary<TroopType, List<TroopObject>>();
			
			for(int i = 0 ; i < totalTroopObjects.Count ; i++)
			{
				TroopType key = totalTroopObjects[i].troopType;
				TroopObject troopObject = totalTroopObjects[i];
				
				//출전불가 병력은 skip
				if (troopObject.isExternal == true)
				{
					continue;
				}

				// Donation troops are left out as well, so they never get a grid entry.
				if(troopObject.troopType == TroopType.DONATION)
				{
					continue;
				}
				
				//hashtable에 Troop Type key가 이미 있으면 해당라인에 TroopObject add
				//없으면 TroopObject한개 list에 담아서 Key와 함께 추가
				if(troopObjectListByTroopHashTable.ContainsKey(key))
				{
					troopObjectListByTroopHashTable[key].Add(troopObject);
				}
				else
				{
					List<TroopObject> tempList = new List<TroopObject>();
					tempList.Add(troopObject);
					troopObjectListByTroopHashTable.Add(key, tempList);
				}
			}
			
			foreach(KeyValuePair< TroopType, List<TroopObject> > pair in troopObjectListByTroopHashTable)
			{
				CreateTroopComponent(pair.Value);
			}
		}//private void CreateTroopListByTroopType(List<TroopObject> totalTroopObjects)
		
		//병력리스트 만들기02
		private void CreateTroopComponent(List<TroopObject> troopObjects)
		{
			// Each list comes from one type group, so the first element's tables stand for the
			// whole group.
			if(troopObjects.Count > 0)
			{
				if(troopObjects[0].troopType == TroopType.DONATION)
				{
					return;
				}
				
				GameObject troopObject = (GameObject)GameObject.Instantiate(troopComponentPrefab);
				Components.ListComponent.TroopListComponent troopComponent = troopObject.GetComponent<Components.ListComponent.TroopListComponent>();

				troopComponent.troopLevelLabel.text = string.Empty;
				// Level is drawn as stars: level 3 gives "***".
				for (int i = 0; i < troopObjects[0].troopProductTable.level; i++)
				{
					troopComponent.troopLevelLabel.text += "*";
				}
				troopComponent.troopThumnailSprite.spriteName = troopObjects[0].troopResourceTable.thumnailName;
				// The count is the group size, e.g. four troops of one type show "x 4".
				troopComponent.troopCountLabel.text = "x "+troopObjects.Count.ToString();

				troopComponent.transform.parent = draggableGrid.transform;
				troopComponent.transform.localScale = new Vector3(0.6f, 0.6f, 1);
				troopComponent.transform.localPosition = Vector3.zero;
				
				draggableGrid.repositionNow = true;
			}
		}//private void CreateTroopComponent(List<TroopObject> troopObjects)
		
		[SkipRename]
		private void UseReviveItem()
		{
			// Without a guild and without purchased items this only shows a message for 5 seconds;
			// _initArgs and the labels stay unchanged.
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0 &&
			    Controller.Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem <= 0)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattleButton_ClickDesc), 5f);
				return;
			}

			if(Controller.Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0 ||
			   Controller.Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0 )
			{
				// Writes the choice back into the caller's InitArguments object, so the caller can
				// read it through its own reference.
				_initArgs.isReviveItemChecked = reviveItemCheckBox.isChecked;

				if (reviveItemCheckBox.isChecked == true)
				{
					// A checked revive item makes all three costs 0 and clears the red warning on
					// the first button.
					afterGemLabel.text = "0";
					afterNectarLabel.text = "0";
					afterAetherLabel.text = "0";
					firstButtonLabel.color = Color.white;
				}
				else
				{
					afterGemLabel.text = _afterGem.ToString();
					afterNectarLabel.text = _initArgs.discountNectar.ToString();
					afterAetherLabel.text = _initArgs.discountAether.ToString();
					firstButtonLabel.color = _firstButtonColor;
				}
			}
			else
			{
				// With no items left the stored flag is forced off, while the checkbox itself
				// keeps its current state.
				_initArgs.isReviveItemChecked = false;
			}
		}
		
		[SkipRename]
		private void OnClickFirstButton()
		{
			// Once a click is sent, further clicks are ignored until the next Init; with no
			// handler the flag stays clear.
			if (_isNextBattleButtonClicked == true)
			{
				return;
			}
			
			if(firstButtonClickHandler != null)
			{
				_isNextBattleButtonClicked = true;
				// The handler receives the boxed checkbox state, not firstButtonArg.
				firstButtonClickHandler(reviveItemCheckBox.isChecked);
			}
		}//private void OnClickFirstButton()
		
		[SkipRename]
		private void OnClickSecondButton()
		{
			// The pop request comes first, so the second handler runs after the window has been
			// asked to close.
			GUI.BaseSystem.WindowManager.instance.PopWindow(null);
			
			if(secondButtonClickHandler != null)
			{
				secondButtonClickHandler(_secondDelegateParam);
			}
		}//private void OnClickSecondButton()
		
		[SkipRename]
		private void OnClickTransferButton()
		{
			// Troops already held for donation block a new transfer and show a 5-second message.
			if (Controller.Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DontaionSystemMessage_AlreadyPrepared), 5f);
				return;
			}
			
			if (transferButton != null)
			{
				// Dequeues from the popup manager before pushing the donation window with only its
				// receive tab enabled.
				GUI.BaseSystem.PopupManager.instance.Dequeue();
				
				DonationWindow.InitArguments donationArg = new DonationWindow.InitArguments();
				donationArg.enableReceiveTabOnly = true;
				GUI.BaseSystem.WindowManager.instance.PushWindow<DonationWindow>(donationArg, true);
			}
		}
	}//public class GuildAttackNextBattleWindow : BaseWindow
}//namespace RenriVo.GUI.Windows
