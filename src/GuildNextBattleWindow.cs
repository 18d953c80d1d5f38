/*
 * Shows the cost of starting the next battle right away after a guild battle or mission, and lets
 * the player confirm or cancel it. Init reads an InitArguments value, fills the gem and nectar
 * labels, lists the player's dead deployed troops grouped by type in the grid, and sets up the
 * revive-item checkbox and the transfer buttons from the player's data. The caller's two handlers
 * are stored during Init. The first button passes the checkbox state to the first handler once,
 * and the second button or the back button pops the window before calling the second handler.
 * UseReviveItem keeps _initArgs and the labels in step with the checkbox.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Bg.Interface;
using Player.Hero;
using Player.Troop;

public class GuildNextBattleWindow : BaseWindow
{
	#region CONST VARIABLE

	#endregion

	#region PUBLIC INNER TYPE

	/// <summary>
	/// Handler for the confirm button; it receives the revive-item checkbox state as a boxed bool,
	/// not firstButtonArg.
	/// </summary>
	public delegate void FirstButtonClickDelegate(object arg);

	public delegate void SecondButtonClickDelegate(object arg);

	/// <summary>
	/// Chooses which controller's dead troop list Init reads for the before-nectar total, and which
	/// transfer and fever widgets are shown.
	/// </summary>
	public enum WindowType
	{
		ATTACK_BATTLE_RESULT = 0,
		SPECIAL_MISSION_RESULT = 1,
		ATTACK_MISSION_RESULT = 2,
		DEFENSE_MISSION_RESULT = 3,
	}

	/// <summary>
	/// Filled by the caller for Init: gem and nectar are the costs shown as the after values, and
	/// isReviveItemChecked is read at Init and written back by UseReviveItem.
	/// </summary>
	public class InitArguments
	{
		public int gem;
		public int nectar;
		public FirstButtonClickDelegate firstButtonClickHandler;
		public object firstButtonArg;
		public SecondButtonClickDelegate secondButtonClickHandler;
		public object secondButtonArg;
		public bool isReviveItemChecked;
		public WindowType windowType;
	}

	#endregion

	#region PUBLIC MEMBER VARIABLE
	
	public UICheckbox reviveItemCheckBox;
	public UILabel reviveItemLabel;
	public UILabel beforeGemLabel;
	public UILabel beforeNectarLabel;
	public UISprite beforeGemLine;
	public UISprite beforeNectarLine;
	public UILabel afterGemLabel;
	public UILabel afterNectarLabel;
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

	public event FirstButtonClickDelegate firstButtonClickHandler;

	public event SecondButtonClickDelegate secondButtonClickHandler;

	#endregion

	#region PRIVATE MEMBER VARIABLE

	/// <summary>
	/// Argument passed to the second handler; it is taken from secondButtonArg only when
	/// secondButton is assigned.
	/// </summary>
	object _secondDelegateParam;

	/// <summary>
	/// Discount percent from ConfigDataTable, used to rebuild the gem price before discount.
	/// </summary>
	private int _totalDiscountRate;
	/// <summary>
	/// Real gem cost kept aside so the after-gem label can be restored when the revive item is
	/// unchecked.
	/// </summary>
	private int _afterGem;

	private InitArguments _initArgs;
	/// <summary>
	/// Guards the first button so the first handler runs at most once per Init.
	/// </summary>
	private bool _isNextBattleButtonClicked;
	#endregion

	#region PRIVATE INNER TYPE

	#endregion

	/// <summary>
	/// Label color captured at the end of Init and restored by UseReviveItem when the revive item
	/// is unchecked.
	/// </summary>
	private Color _firstButtonColor;

	#region PUBLIC MEMBER METHOD
	public override void Init(object arg)
	{
		base.Init(arg);
		
		// Any other argument type leaves the window with only the base setup and every label
		// unchanged.
		if(!(arg is InitArguments))
		{
			return;
		}

		_totalDiscountRate = ConfigDataTable.instance.nextBattleGemDiscountRate;

		_initArgs = (InitArguments)arg;

		if(afterGemLabel != null)
		{
			afterGemLabel.text = _initArgs.gem.ToString();
			_afterGem = _initArgs.gem;
		}

		if(beforeGemLabel != null)
		{
			// Reverses the discount in integer math: gem 70 at a 30 percent rate gives 70 * 100 /
			// 70 = 100, and any fraction is truncated.
			beforeGemLabel.text = (_initArgs.gem * 100 / (100 - _totalDiscountRate)).ToString();

			if(beforeGemLine != null)
			{
				// Stretches the line sprite to the label's rendered width plus 15, keeping its y
				// and z scale.
				beforeGemLine.transform.localScale = new Vector3(beforeGemLabel.relativeSize.x * beforeGemLabel.transform.localScale.x + 15, beforeGemLine.transform.localScale.y, beforeGemLine.transform.localScale.z);
			}
		}

		if(afterNectarLabel != null)
		{
			afterNectarLabel.text = _initArgs.nectar.ToString();
		}

		if(beforeNectarLabel != null)
		{
			// The before-nectar value is rebuilt from the dead troops rather than taken from
			// _initArgs.nectar, so it shows the full train cost while the after label shows the
			// caller's figure.
			int totalNeedNectar = 0;
			
			List<TroopObject> deadTroopObjects = new List<TroopObject>();
			// An unlisted window type leaves the list empty and the before value at 0.
			switch(_initArgs.windowType)
			{
			case WindowType.ATTACK_BATTLE_RESULT:
				deadTroopObjects = Main.instance.attackController.deadTroopObjects;
				break;
			case WindowType.ATTACK_MISSION_RESULT:
				deadTroopObjects = Main.instance.attackController.deadTroopObjects;
				break;
			case WindowType.DEFENSE_MISSION_RESULT:
				deadTroopObjects = Main.instance.defenseMissionController.deadTroopObjects;
				break;
			case WindowType.SPECIAL_MISSION_RESULT:
				deadTroopObjects = Main.instance.defenseMissionController.deadTroopObjects;
				break;
			default:
				break;
			}

			// External and DONATION troops are skipped, the same filter CreateTroopListByTroopType
			// uses.
			foreach(TroopObject troopObject in deadTroopObjects)
			{
				if(troopObject.isExternal)
					continue;

				if(troopObject.troopType == TroopType.DONATION)
					continue;
				
				totalNeedNectar += troopObject.troopProductTable.trainNectar;
			}

			beforeNectarLabel.text = totalNeedNectar.ToString();

			if(beforeNectarLine != null)
			{
				beforeNectarLine.transform.localScale = new Vector3(beforeNectarLabel.relativeSize.x * beforeNectarLabel.transform.localScale.x + 15, beforeNectarLine.transform.localScale.y, beforeNectarLine.transform.localScale.z);
			}
		}
		
		if(firstButton != null)
		{
			// Assigning to the event from inside the class replaces any handler already attached,
			// so a second Init does not stack handlers.
			firstButtonClickHandler = _initArgs.firstButtonClickHandler;
		}

		if(secondButton != null)
		{
			_secondDelegateParam = _initArgs.secondButtonArg;
			secondButtonClickHandler = _initArgs.secondButtonClickHandler;
		}

		reviveItemCheckBox.isChecked = _initArgs.isReviveItemChecked;

		// With the revive item already chosen, the shown gem cost is 0 while _afterGem keeps the
		// real cost.
		if(reviveItemCheckBox.isChecked)
		{
			afterGemLabel.text = "0".ToString();
		}
		discountGo.SetActive(false);
		
		obtainingGemLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
		obtainingNectarLabel.text = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar.ToString();

		// Old entries are removed first so repeated Init calls do not append to the previous list.
		RenriVo.Base.RenriVoUtility.DeleteChildObject(draggableGrid.gameObject);
		List<TroopObject> deadTroops = Main.instance.myPlayerDataManager.playerData.troopData.GetDeadDeployedTroopObjects();
		CreateTroopListByTroopType(deadTroops);

		// The checkbox is interactive only with at least one revive item, a guild and a nonzero
		// gem cost; otherwise it is disabled, its check mark hidden and all its sprites grayed,
		// inactive ones included.
		if(Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0 &&
		   Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 &&
		   _initArgs.gem > 0)
		{
			reviveItemCheckBox.enabled = true;
			reviveItemCheckBox.checkSprite.gameObject.SetActive(true);

			UISprite[] spriteList = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);
			foreach(UISprite sprite in spriteList)
			{
				sprite.color = Color.white;
			}
		}
		else
		{
			reviveItemCheckBox.enabled = false;
			reviveItemCheckBox.checkSprite.gameObject.SetActive(false);

			UISprite[] spriteList = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);
			foreach(UISprite sprite in spriteList)
			{
				sprite.color = Color.gray;
			}
		}

		// Players without a guild see a no-guild message instead of the remaining item count.
		if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
		{
			reviveItemLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_ReviveRemain), Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount);
		}
		else
		{
			reviveItemLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_ReviveNoGuild);
		}

		_isNextBattleButtonClicked = false;

		if(_initArgs.windowType == WindowType.ATTACK_BATTLE_RESULT)
		{
			feverModeEffectGo.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.feverMode);
			
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				// When troops already sit in donation housing, the dim button replaces the
				// transfer button; OnClickTransferButton checks the same condition.
				if(Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
				{
					if(transferButton != null)
						transferButton.gameObject.SetActive(false);

					if(transferDimButton != null)
						transferDimButton.SetActive(true);
				}
				else
				{
					if(transferButton != null)
						transferButton.gameObject.SetActive(true);

					if(transferDimButton != null)
						transferDimButton.SetActive(false);
				}
			}
			else
			{
				if(transferButton != null)
					transferButton.gameObject.SetActive(false);
				
				if(transferDimButton != null)
					transferDimButton.SetActive(false);
			}
		
			transferBackgroundGo.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0);

			// Red marks that the player's gems cannot cover the cost; a checked revive item
			// removes the cost, so the label stays white.
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _initArgs.gem && !reviveItemCheckBox.isChecked)
			{
				firstButtonLabel.color = Color.red;
			}
			else
			{
				firstButtonLabel.color = Color.white;
			}
		}
		else if(_initArgs.windowType == WindowType.ATTACK_MISSION_RESULT ||
		        _initArgs.windowType == WindowType.DEFENSE_MISSION_RESULT ||
		        _initArgs.windowType == WindowType.SPECIAL_MISSION_RESULT)
		{
			feverModeEffectGo.SetActive(false);
			transferBackgroundGo.SetActive(false);
			transferButton.gameObject.SetActive(false);
		}

		// Read after the branch above, so for mission windows it keeps whatever color the label
		// already had.
		_firstButtonColor = firstButtonLabel.color;
		
		defaultDiscountLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_DCTitle), ConfigDataTable.instance.nextBattleGemDiscountRate);
	}
	
	public override void Close()
	{
		base.Close();
	}
	
	/// <summary>
	/// The device back button acts like the cancel button.
	/// </summary>
	public override void BackButton()
	{
		OnClickSecondButton();
	}

	#endregion


	#region PRIVATE MEMBER METHOD
	
	/// <summary>
	/// Adds one scaled hero entry per hero to the grid and shows only the grade icon at index grade
	/// - 1, so grade 3 turns on child 2 and hides the rest.
	/// </summary>
	void CreateHeroComponent(IEnumerable<HeroObject> heroObjects)
	{
		foreach(HeroObject heroObject in heroObjects)
		{
			GameObject go = Instantiate(heroComponentPrefab) as GameObject;
			HeroListComponent heroComponent = go.GetComponent<HeroListComponent>();
			heroComponent.emptyButtonGo.SetActive(true);
			heroComponent.mainTexture.mainTexture = heroObject.heroResourceTable.heroFaceTexture;
			heroComponent.nameLabel.text = string.Format("Lv {0}", heroObject.level);

			for(int i=0; i<heroComponent.heroGradeGrid.transform.childCount; i++)
			{
				if(i == heroObject.heroProductTable.grade -1)
				{
					heroComponent.heroGradeGrid.transform.GetChild(i).gameObject.SetActive(true);
				}
				else
				{
					heroComponent.heroGradeGrid.transform.GetChild(i).gameObject.SetActive(false);
				}
			}

			heroComponent.transform.parent = draggableGrid.transform;
			heroComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			heroComponent.transform.localPosition = Vector3.zero;
		}

		// Asks the grid to lay out the new children.
		draggableGrid.repositionNow = true;
	}

	/// <summary>
	/// Groups troops by type so each type gets one grid entry with a count; external and DONATION
	/// troops are dropped before grouping.
	/// </summary>
	void CreateTroopListByTroopType (List<TroopObject> totalTroopObjects)
	{
		Dictionary<TroopType, List<TroopObject>> troopObjectsByTroopType = new Dictionary<TroopType, List<TroopObject>> ();

		for(int i=0; i<totalTroopObjects.Count; i++)
		{
			TroopType troopType = totalTroopObjects[i].troopType;
			
			TroopObject troopObject = totalTroopObjects[i];

			if (troopObject.isExternal)
				continue;

			if (troopObject.troopType == TroopType.DONATION)
					continue;

			if(troopObjectsByTroopType.ContainsKey(troopType))
			{
				troopObjectsByTroopType[troopType].Add(troopObject);
			}
			else
			{
				List<TroopObject> troopObjectList = new List<TroopObject>();
				troopObjectList.Add(troopObject);
				troopObjectsByTroopType.Add(troopType, troopObjectList);
			}
		}
		
		foreach(var kvp in troopObjectsByTroopType)
		{
			CreateTroopComponent(kvp.Value);
		}
	}

	void CreateTroopComponent(List<TroopObject> troopObjects)
	{
		// An empty list adds nothing; the first troop stands for the whole group's level,
		// thumbnail and type.
		if(troopObjects.Count > 0)
		{
			if(troopObjects[0].troopType == TroopType.DONATION)
			{
				return;
			}
			GameObject go = Instantiate(troopComponentPrefab) as GameObject;
			TroopListComponent troopComponent = go.GetComponent<TroopListComponent>();
			troopComponent.troopLevelLabel.text = string.Empty;
			// Adds one asterisk per level, so level 3 shows "***".
			for(int i=0; i<troopObjects[0].troopProductTable.level; i++)
				troopComponent.troopLevelLabel.text = troopComponent.troopLevelLabel.text + "*";
			troopComponent.troopThumnailSprite.spriteName = troopObjects[0].troopResourceTable.thumnailName;
			// The count is the group size, so four troops of one type show "x 4".
			troopComponent.troopCountLabel.text = string.Format("x {0}", troopObjects.Count.ToString());

			troopComponent.transform.parent = draggableGrid.transform;
			troopComponent.transform.localScale = new Vector3(0.6f, 0.6f, 1);
			troopComponent.transform.localPosition = Vector3.zero;

			draggableGrid.repositionNow = true;
		}
	}

	/// <summary>
	/// Without a guild only a message appears and the stored checkbox state is left as it was; with
	/// no items left the stored state is forced to false and the labels are not touched.
	/// </summary>
	void UseReviveItem()
	{
		if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattleButton_ClickDesc), 5.0f);
			return;
		}

		if(Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0)
		{
		    
			// Writes the choice back into the InitArguments object passed to Init.
			_initArgs.isReviveItemChecked = reviveItemCheckBox.isChecked;

			if(reviveItemCheckBox.isChecked)
			{
				afterGemLabel.text = "0".ToString();
				firstButtonLabel.color = Color.white;
			}
			else
			{
				afterGemLabel.text = _afterGem.ToString();
				firstButtonLabel.color = _firstButtonColor;
			}

		}
		else
		{
			_initArgs.isReviveItemChecked = false;
		}
	}
	
	/// <summary>
	/// Runs the first handler at most once; if no handler is set the flag stays false and later
	/// clicks are checked again.
	/// </summary>
	void OnClickFirstButton()
	{
		if (_isNextBattleButtonClicked)
			return;

		if(firstButtonClickHandler != null)
		{
			_isNextBattleButtonClicked = true;
			// Records that fever mode was on before the handler runs.
			if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
			}
			// The handler gets the checkbox state, which GuildWarResultWindow.OnReviveTroops casts
			// back to bool.
			firstButtonClickHandler(reviveItemCheckBox.isChecked);
		}
	}
	
	/// <summary>
	/// The window is popped before the second handler is called.
	/// </summary>
	void OnClickSecondButton()
	{
		WindowManager.instance.PopWindow();
		
		if(secondButtonClickHandler != null)
		{
			secondButtonClickHandler(_secondDelegateParam);
		}
	}
	
	/// <summary>
	/// Refuses while troops already fill donation housing; otherwise it dequeues the current popup
	/// and opens the donation window limited to its receive tab.
	/// </summary>
	void OnClickTransferButton()
	{
		if(Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DontaionSystemMessage_AlreadyPrepared), 5.0f);
			return;
		}
		
		if(transferButton != null)
		{
			PopupManager.instance.Dequeue();
					
			DonationWindow.InitArguments initArg = new DonationWindow.InitArguments();
			initArg.enableReceiveTabOnly = true;
			WindowManager.instance.PushWindow<DonationWindow>(initArg);
		}
	}
		#endregion
}
