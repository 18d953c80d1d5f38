/*
 * Builds the pre-battle screen from the local player's data. Init decides whether attacking is
 * locked by player level, then resets the help overlay. It rebuilds the troop grid from undeployed
 * troops, the Trojan horse and guild donations, and fills up to three hero slots from hero
 * temples. Finally it applies fever-mode visuals and the label of a currently running battle
 * event. _heroTemples is filled by InitHeroList and read again by Close to tear down hero models.
 * Button handlers collapse the help overlay before opening missions or starting an attack.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using System.Linq;
using Facebook.MiniJSON;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
public class BattleWindow : BaseWindow
{
	public GameObject helpButton;
	public GameObject attackLockImage;
	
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
	public UILabel attackCostLabel;
	
	public GameObject feverEffectGo;
	public GameObject feverBalloonGo;
	public GameObject battleHelpGo;
	public GameObject feverHelpGo;
	public UILabel attackNormalDescLabel;
	public UILabel attackFeverDescLabel;
	public UILabel helpFeverDescLabel;
	public UISprite imageAttack;
	public GameObject eventGo;
	public UILabel eventLabel;
	public string imageAttackNormal = "HudIcon_Big_Attack";
	public string imageAttackFever = "HudIcon_Big_AttackFever";
	
	/// <summary>
	/// Hold the active battle events found by SetEvent; both are cleared at the start of each
	/// SetEvent call.
	/// </summary>
	private DiscountInstantAttack _discountEvent = null;
	private BonusAttack _bonusAttackEvent = null;
	
	private Player.PlayerData _myPlayerData = null;
	/// <summary>
	/// Hero temple objects as listed by the build data, in that order; index i feeds
	/// battleWindowHeroComponents[i].
	/// </summary>
	private List<BgObject> _heroTemples = null;
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);


		helpButton.SetActive(false);

		_myPlayerData = Main.instance.myPlayerDataManager.playerData;
		
		// Attacking is locked below the configured minimum level. With a minimum of 5, a level-4
		// player sees the lock and no cost.
		attackLockImage.SetActive(_myPlayerData.basicData.level < ConfigDataTable.instance.minimumAttackLevel);
		
		attackCostGo.SetActive(!attackLockImage.activeSelf);
		
		if(attackCostGo.activeSelf == true)
			attackCostLabel.text = _myPlayerData.bgData.cachedBgTownHall.bgProductTable.produce.ToString();
		
		battleHelpGo.gameObject.SetActive(true);
		Animator animator = battleHelpGo.GetComponent<Animator>();
		
		if(animator != null)
		{
			// Playing "off" at normalized time 1.0 jumps straight to the end of the closing
			// animation, so the help panel starts collapsed without animating. _isBattleHelpOn is
			// reset so the next toggle sends "on".
			animator.Play("off", 0, 1.0f);
			_isBattleHelpOn = false;
		}


		InitTroopList();
		
		InitHeroList();

		SetFeverMode();
		SetEvent();
	}

	public override void Close()
	{
		base.Close();
		
		battleHelpGo.gameObject.SetActive(true);
		Animator animator = battleHelpGo.GetComponent<Animator>();
		
		if(animator != null)
		{
			animator.Play("off", 0, 1.0f);
			_isBattleHelpOn = false;
		}


		// Walks the same three slots and the same level test as InitHeroList, so only slots that
		// were given a temple destroy a model. This relies on Init having set _heroTemples.
		for (int i = 0; i < 3; i++)
		{
			if ((i < _heroTemples.Count) && (_heroTemples[i].bgProductTable.level >= 1))
			{
				battleWindowHeroComponents[i].DestroyHeroModel();
			}
		}
		
	}

	/// <summary>
	/// The text of both description labels is always set, but only the one matching the player's
	/// feverMode flag is shown. The fever texts take ConfigDataTable.feverCount as their format
	/// argument.
	/// </summary>
	void SetFeverMode()
	{
		if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
		{
			attackNormalDescLabel.gameObject.SetActive(false);
			attackFeverDescLabel.gameObject.SetActive(true);
			feverEffectGo.SetActive(true);
			feverBalloonGo.SetActive(true);
			feverHelpGo.SetActive(true);
			helpFeverDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleWindow_HelpFeverDesc), ConfigDataTable.instance.feverCount);
			imageAttack.spriteName = imageAttackFever;
		}
		else
		{
			attackNormalDescLabel.gameObject.SetActive(true);
			attackFeverDescLabel.gameObject.SetActive(false);
			feverEffectGo.SetActive(false);
			feverBalloonGo.SetActive(false);
			feverHelpGo.SetActive(false);
			imageAttack.spriteName = imageAttackNormal;
		}
		attackNormalDescLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleWindow_AttackInfo);
		attackFeverDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleWindow_FeverDesc), ConfigDataTable.instance.feverCount);
	}
	
	void SetEvent()
	{
		eventGo.SetActive(false);
		
		_discountEvent = null;
		_bonusAttackEvent = null;
		
		// An event counts as running only when the current server time lies strictly between its
		// start and end times.
		foreach(KeyValuePair<string, BaseEvent> iter in EventManager.instance.battleEvent)
		{
			if(iter.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && iter.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{				
				// A bonus-attack event ends the search. The label picks a template by which
				// resource keys its products hold: gold plus nectar, gold only, nectar only, or
				// hero experience. The gold amount is shown whenever gold is present.
				if(iter.Value.eventType == BaseEvent.EventType.BONUS_ATTACK)
				{
					_bonusAttackEvent = iter.Value as BonusAttack;
					eventGo.SetActive(true);
					
					if(_bonusAttackEvent.products.ContainsKey(ResourceTable.ResourceType.GOLD.ToString()))
					{
						if(_bonusAttackEvent.products.ContainsKey(ResourceTable.ResourceType.NECTAR.ToString()))
						{
							eventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackEvent_GoldNectarBonus), _bonusAttackEvent.products[ResourceTable.ResourceType.GOLD.ToString()]);
						}
						else
						{
							eventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackEvent_GoldBonus), _bonusAttackEvent.products[ResourceTable.ResourceType.GOLD.ToString()]);
						}
					}
					else if(_bonusAttackEvent.products.ContainsKey(ResourceTable.ResourceType.NECTAR.ToString()))
					{
						eventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackEvent_NectarBonus), _bonusAttackEvent.products[ResourceTable.ResourceType.NECTAR.ToString()]);
					}
					else if(_bonusAttackEvent.products.ContainsKey(ResourceTable.ResourceType.HEROEXP.ToString()))
					{
						eventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackEvent_HeroExp), _bonusAttackEvent.products[ResourceTable.ResourceType.HEROEXP.ToString()]);
					}
					
					break;
				}
				else if(iter.Value.eventType == BaseEvent.EventType.DISCOUNT_INSTANTATTACK)
				{
					// A discount event does not break the loop, so a later running bonus-attack or
					// discount event overwrites the label. The text shows the event's rate.
					_discountEvent = iter.Value as DiscountInstantAttack;
					eventGo.SetActive(true);
					eventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleResultWindow_instantCompleteDiscount), _discountEvent.rate);
				}
			}
		}
	}

	void InitTroopList()
	{
		GameObject troopGridContent;
		// GetComponentsInChildren also returns the grid's own transform, which comes first. The
		// counter skips that first entry so only the child entries are destroyed.
		Transform[] gridConentsChild = troopGrid.GetComponentsInChildren<Transform>(true);
		int i = 0;
		foreach (Transform gridContent in gridConentsChild)
		{
			i++;

			if (i == 1)
			{
				continue;
			}
			
			// Destroy only takes effect at the end of the frame, so the child is detached first to
			// keep the grid repositioning below from still counting it.
			gridContent.parent = null;
			Destroy(gridContent.gameObject);
		}

		foreach (KeyValuePair<TroopType, int> iter in _myPlayerData.troopData.undeployedTroopTypeCounts)
		{
			// Only types below TroopType.MIN with a non-zero undeployed count get an entry.
			if ((iter.Key >= TroopType.MIN) || (iter.Value == 0))
			{
				continue;
			}
			
			TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(iter.Key);

			troopGridContent = Instantiate(troopGridContentPrefab) as GameObject;
			TroopComponent troopComponent = troopGridContent.GetComponent<TroopComponent>();

			troopComponent.Init(iter.Value, _myPlayerData.troopData.troopLevels[iter.Key]);
			troopComponent.troopImage.spriteName = troopProductTable.iconName;
			// The name starts with the required barrack level as two digits, for example level 3
			// gives "03_" followed by the troop type. The fixed entries below use "11_" and "12_".
			troopComponent.name = troopProductTable.requiredBarrackLevel.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
			troopComponent.transform.parent = troopGrid.transform;
			troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
			troopComponent.transform.localPosition = Vector3.zero;
		}

		// A Trojan horse entry is added only when that building has been rebuilt and troops are
		// inside it; it always shows a count of 1.
		if ((_myPlayerData.bgData.cachedTrojanHorse as IBgRebuildable).isRebuilt)
		{
			if (_myPlayerData.troopData.isTroopObjectsInTrojanHorse)
			{
				troopGridContent = Instantiate(troopGridContentPrefab) as GameObject;
				TroopComponent troopComponent = troopGridContent.GetComponent<TroopComponent>();

				troopComponent.Init(1, _myPlayerData.troopData.troopLevels[TroopType.TROJANHORSE]);
				troopComponent.name = "11_TROJANHORSE";
				troopComponent.troopImage.spriteName = "TroopCircleButton_troy";
				troopComponent.transform.parent = troopGrid.transform;
				troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
				troopComponent.transform.localPosition = Vector3.zero;
			}
		}

		// Donation display applies only to guild members. When donated troops exist, the donation
		// label set replaces the normal one and an extra entry shows the guild hall level plus the
		// donated housing space, for example "+12".
		if (_myPlayerData.basicData.guildUid > 0)
		{
			int totalInDonation = _myPlayerData.troopData.totalTroopObjectCountInDonation;
			bool isExistsInDonation = (totalInDonation > 0);

			troopCountLabelSetNormal.SetActive(!isExistsInDonation);
			troopCountLabelSetDonation.SetActive(isExistsInDonation);

			if (isExistsInDonation)
			{
				troopGridContent = Instantiate(troopGridContentPrefab) as GameObject;
				TroopComponent troopComponent = troopGridContent.GetComponent<TroopComponent>();

				troopComponent.Init(1, _myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
				troopComponent.name = "12_DONATION";
				troopComponent.troopImage.spriteName = "HudBgMenuIcon_Guild";
				troopComponent.troopImage.transform.localScale = new Vector3(95, 117, 1);
				troopComponent.transform.parent = troopGrid.transform;
				troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
				troopComponent.transform.localPosition = Vector3.zero;

				troopHousingSpaceInDonation.text = string.Format("+{0}", _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation);
			}
		}

		// Asks the grid to lay out the new children and resets the parent draggable panel's scroll
		// to its start.
		troopGrid.repositionNow = true;
		troopGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
		// Shows used housing space over total capacity, for example "45/60"; the same text goes
		// into both label sets so either can be visible.
		string troopCountText = string.Format("{0}/{1}", Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
		troopCountLabel.text = troopCountText;
		troopCountLabelInDonation.text = troopCountText;
	}

	void InitHeroList()
	{
		_heroTemples = _myPlayerData.bgData.GetBgObjectsByBgType(BgType.HEROTEMPLE).ToList();
		
		int heroCount = 0;

		// There are three hero slots. A temple at level 1 or higher fills its slot, and a missing
		// or level-0 temple gets Init(null).
		for (int i = 0; i < 3; i++)
		{
			if ((i < _heroTemples.Count) && (_heroTemples[i].bgProductTable.level >= 1))
			{
				battleWindowHeroComponents[i].Init(_heroTemples[i]);
				heroCount++;
			}
			else
			{
				battleWindowHeroComponents[i].Init(null);
			}
		}
	}

	void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}

	void OnClickMissionButton()
	{
		Animator animator = battleHelpGo.GetComponent<Animator>();
		
		if(animator != null)
		{
			animator.Play("off", 0, 1.0f);
			_isBattleHelpOn = false;
		}
		StartMission(null);
	}
	
	bool _isBattleHelpOn = false;
	/// <summary>
	/// The help panel is toggled with animator triggers, and the flag tracks which trigger comes
	/// next. If the object has no Animator, nothing changes.
	/// </summary>
	void OnClickBattleHelpButton()
	{
		Animator animator = battleHelpGo.GetComponent<Animator>();
		
		if(animator != null)
		{
			if(_isBattleHelpOn)
			{
				animator.SetTrigger("off");
			}
			else
			{
				animator.SetTrigger("on");
			}
			_isBattleHelpOn = !_isBattleHelpOn;
		}
	}

	void StartMission(JWWW.WWWItem item)
	{
		MissionWindow.InitArguments arguments = new MissionWindow.InitArguments();
		arguments.windowType = MissionWindow.WindowType.PROCESS;
		WindowManager.instance.PushWindow<MissionWindow>(arguments, true);
	}

	void ClosePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	void OnClickAttackButton()
	{
		Animator animator = battleHelpGo.GetComponent<Animator>();
		
		if(animator != null)
		{
			animator.Play("off", 0, 1.0f);
			_isBattleHelpOn = false;
		}
		// The lock image's visibility, set in Init from the player's level, is the gate. A locked
		// attack shows a five-second message naming the required level and goes no further.
		if (attackLockImage.activeSelf)
		{
			NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedUserLv), ConfigDataTable.instance.minimumAttackLevel), 5.0f);
			return;
		}

		// Marks this as a normal attack, not a revenge one, before handing control to the build
		// controller.
		Main.instance.myPlayerDataManager.revengeAttack = false;
		
		Main.instance.buildController.DidOnClickAttackButton();
	}

	void OnClickDefenseButton()
	{
		NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UnderConstruction), 5.0f);
	}

	void StartDefense(JWWW.WWWItem item)
	{

	}
}
