/*
 * Runs a three-tab guild troop window: shipping moves troops between army ships and the trojan
 * horse and finishes its rebuild or upgrade, donation stages undeployed troops and sends them to
 * the guild camp, and transfer pulls troops from the guild camp into the guild hall. Init picks
 * the first tab, and ChangeTab resets that tab's flags and widgets before refreshing its labels,
 * grids and bars. Update then runs every frame for the current tab, rechecking cooldowns by guild
 * role and switching between the available and locked layouts. Guild camp data comes from server
 * callbacks, is kept with the server time it arrived, and is fetched again only when stale. Guard
 * flags block repeated clicks until the matching response clears them, and Close clears them.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.DailyMission;
using Player.Guild;
using Player.Troop;
using Player.Social;
using Beebyte.Obfuscator;

using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.GuildDonation;
using RenriVo.GUI.BaseSystem.Ship;
using RenriVo.GUI.Popup;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using RenriVo.Controller;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// A BaseWindow whose Init, Close and Update overrides drive its lifecycle. Several widgets,
	/// such as progressLabel, progressBar and lockImageGo, are shared by more than one tab, so each
	/// tab rewrites them when it becomes current.
	/// </summary>
	public class DonationWindow : BaseWindow
	{
		public UILabel 				guideTextLabel;
		/// <summary>
		/// Shared text label: the shipping tab shows the total of troops against capacity, the
		/// donation tab shows troops left after staging, and the transfer tab shows guild camp
		/// occupancy.
		/// </summary>
		public UILabel				progressLabel;
		/// <summary>
		/// Shared slider that the donation and transfer tabs overwrite with their own ratios.
		/// </summary>
		public UISlider				progressBar;

		// shipping
		public UICheckbox			shippingTabButton;
		/// <summary>
		/// This sprite and the one below are toggled as a pair by UpdateDonationTabButtonState,
		/// together with the donation tab sprites.
		/// </summary>
		public UISprite             activeShippingTabSprite;
        public UISprite             deactiveShippingTabSprite;
		public GameObject 			shippingTab;

		public GameObject           trojanIsBeingUpgraded;              // 목마 업그레이드 중.
		public GameObject           trojanIsReady;                      // 목마는 보수 및 재건설이 완료 되었으며 생산 가능한 상태.
		public GameObject           trojanIsRebuilding;                 // 목마 재건설 중.
		public GameObject           trojanNeedRebuild;                  // 목마 보수만 되어있고 재건설은 필요한 상태.
		public GameObject           trojanNeedRepair;                   // 목마 보수 필요.

		/// <summary>
		/// Shown only while the shipping tab is current; every other tab hides it.
		/// </summary>
		public GameObject           trojanBackgroud;

		// rebuild
		public UILabel              trojanRebuildPriceLabelUi;
		/// <summary>
		/// Gem cost to finish the rebuild at once, rewritten each frame by
		/// UpdateRemainedRebuildTime with no event discount.
		/// </summary>
		public UILabel              rebuildFinishNowLabelUi;
		/// <summary>
		/// Gem cost to finish the upgrade at once, after the event discount from _eventInfo has
		/// been applied.
		/// </summary>
		public UILabel              upgradeFinishNowLabelUi;

		/// <summary>
		/// Rebuild slider and time label below, updated from the trojan horse only while it is
		/// rebuilding.
		/// </summary>
		public UISlider             rebuildProgressBarUi;
		public UILabel              rebuildRemainedTimeLabelUi;

		/// <summary>
		/// Upgrade slider and time label below, updated only while the trojan horse is being
		/// upgraded.
		/// </summary>
		public UISlider             upgradeProgressBarUi;
		public UILabel              upgradeRemainedTimeLabelUi;

        /// <summary>
        /// Indexed by the integer value of TroopType; entries past the array length are skipped
        /// when filling it.
        /// </summary>
        public ShipButton[]			shipButtons;
		public UIGrid				shipGrid;
		/// <summary>
		/// Also indexed by TroopType value, and filled from the troops stored in the trojan horse.
		/// </summary>
		public ShipButton[]			trojanButtons;
		public UIGrid				trojanGrid;

		public UILabel				troopOnShipscount;

		/// <summary>
		/// The two bars are laid end to end: the trojan bar is moved to the right end of the total
		/// bar in UpdateProgressBar.
		/// </summary>
		public UISlider				totalTroopBar;
		public UISlider				trojanTroopBar;

		/// <summary>
		/// Connector markers placed along the bars by UpdateProgressBar, with x clamped into 25 to
		/// 315.
		/// </summary>
		public Transform			troopConnect;
		public Transform			trojanConnect;

		public UILabel				trojanTroopLabel;
		public UILabel				totalTroopLabel;
		
		/// <summary>
		/// One sprite for each army ship of level 1 or more; ArmyShipTroopUpdateInShipping touches
		/// indices 0 to 2.
		/// </summary>
		public GameObject[]			shipSprites;

        // donation
        public UICheckbox           donationTabButton;
        public UISprite             activeDonationTabSprite;
        public UISprite             deactiveDonationTabSprite;
        public GameObject           donationTab;
        /// <summary>
        /// Shown when something is staged for donation; donationButtonDimGo is shown instead when
        /// nothing is staged.
        /// </summary>
        public GameObject           donationButtonGo;
		public GameObject           donationButtonDimGo;
        /// <summary>
        /// Shows _requireFinishGem as computed by SetDonationDisabledGrid.
        /// </summary>
        public UILabel              donationFinishNowGemLabel;
        public GameObject           donationFinishNowButtonGo;
		public UILabel              donationTroopStationProgressLabel;
        public UILabel              donationGuildTroopProgressLabel;
		public UIGrid				donationShipGrid;
		public UIGrid				donationTroopStationGrid;

        /// <summary>
        /// One button per troop type showing how many undeployed troops are still not staged; a
        /// click stages one through MoveArmyShipToTroopStation.
        /// </summary>
        public ShipToDonateButton[] shipToDonateButtons;
		/// <summary>
		/// One button per troop type showing staged troops; a click returns one through
		/// MoveTroopStationToArmyShip.
		/// </summary>
		public ShipToDonateButton[]	cancelDonataionButtons;
        public UITexture            guildImageDonation;
		public UILabel				guildHallCapacityLabel;

        // transfer
        public UICheckbox           transferTabButton;
        public GameObject           transferTab;
        public UILabel              finishNowGemLabel;
        public GameObject           transferButtonGo;
        public GameObject           transferButtonDimGo;
        public GameObject           finishNowButtonGo;
        /// <summary>
        /// Lock overlay shared by the donation and transfer tabs; each frame's available or
        /// disabled grid sets it.
        /// </summary>
        public GameObject           lockImageGo;
        public GameObject           remainingDonationTimeGo;
        public GameObject           remainingTransferTimeGo;
        public UILabel              remainingDonationTime;
        public UILabel              remainingTransferTime;
        /// <summary>
        /// Indexed by TroopType value; each button shows the total across levels waiting in the
        /// guild camp.
        /// </summary>
        public TroopTypeButton[]    troopTypeButtons;
        public UIGrid               troopCampGrid;
		public UIGrid				transferredTroopListGrid;
        /// <summary>
        /// Prefab copied once for every troop type and level with a positive count in the guild
        /// hall list.
        /// </summary>
        public GameObject           transferredTroopButton;
        public UITexture            guildImageTransfer;
		
		/// <summary>
		/// Set in Init and used by nearly every method, so Init must run before any tab is opened.
		/// </summary>
		private PlayerData				_myPlayerData			= null;
		/// <summary>
		/// The trojan horse shown on the shipping tab, taken from the init arguments or the
		/// player's cached one.
		/// </summary>
		private BgTrojanHorse			_bgTrojanHorse			= null;

		/// <summary>
		/// The four fields below hold each scroll panel's first position and clip center, captured
		/// once and restored every time the shipping tab opens.
		/// </summary>
		private Vector3      			_orgShipPanelPos 		= Vector3.zero;
		private Vector2      			_orgShipClipSize 		= Vector2.zero;
		private Vector3                 _orgTrojanPanelPos  	= Vector3.zero;
		private Vector2                 _orgTrojanClipSize 	 	= Vector2.zero;
		private UIPanel					_shipPanel 				= null;
		private UIPanel                 _trojanPanel 			= null;

        // donation
        private EventManager.appliedEventInfo		_eventInfo;
        /// <summary>
        /// Working copy of undeployed troops per type. Staging takes the front element of a list,
        /// and un-staging appends the troop back at the end.
        /// </summary>
        private Dictionary<TroopType, List<TroopObject>> _tempUndeployedTroops = new Dictionary<TroopType, List<TroopObject>>();
		/// <summary>
		/// Troops staged for donation, per type; sent as-is by RequestDonationTroop.
		/// </summary>
		private Dictionary<TroopType, List<TroopObject>> _troopObjectDictionaryToDonate = new Dictionary<TroopType, List<TroopObject>>();
		/// <summary>
		/// Last guild camp payload from the server; ResetGuildCampTroopGrid reads its "guildcamp"
		/// entry.
		/// </summary>
		private Dictionary<string, object>                 _guildCampInfoDictionary         = null;
		private int						_guildCampMaxSpace						   = 0;
		/// <summary>
		/// Housing space already in the guild camp against _guildCampMaxSpace above, both set from
		/// camp info responses.
		/// </summary>
		private int						_totalTroopSpaceInGuildCamp				   = 0;
		/// <summary>
		/// Sum of housing space of every staged troop; a value above zero is what enables the
		/// donation button.
		/// </summary>
		private int  					_troopHousingSpaceToDonate				   = 0;
		/// <summary>
		/// Guild hall capacity and use, recomputed in ResetTransferredTroopGrid from troop data and
		/// the cached guild hall.
		/// </summary>
		private int						_guildHallMaxSpace						   = 0;
		private int						_guildHallCurrentSpace					   = 0;
		/// <summary>
		/// Starting values only; CheckTransferAvailable and CheckDonationAvailable replace them
		/// with the role-based cooldown every frame.
		/// </summary>
		private long 					_transferAvaliableTimeLimitByGuildRole     = 1200000L;
		private long					_donationAvaliableTimeLimitByGuildRole	   = 1200000L;
		/// <summary>
		/// Server time of the last successful camp info response; zero marks the cache as stale so
		/// RequestGuildCampInfo fetches again.
		/// </summary>
		private long					_guildCampInfoConnectedTime				   = 0;
		/// <summary>
		/// Gem price of ending the current cooldown, shared by both finish-now buttons and written
		/// by whichever disabled grid ran last.
		/// </summary>
		private int                     _requireFinishGem                          = 0;
		/// <summary>
		/// These three flags block repeated clicks while a request is pending; callbacks, ChangeTab
		/// and Close reset them.
		/// </summary>
		private bool                    _isDonationButtonPressed                   = false;
		private bool					_isTransferButtonPressed                   = false;
		private bool					_isFinishNowButtonPressed				   = false;
		private DonationWindowTab 		_currentTab           					   = DonationWindowTab.DonationTab;
        private InitArguments           _initArgs                                  = null;
		/// <summary>
		/// Recomputed every frame from the cooldown and passed into the troop buttons so they know
		/// whether a click is allowed.
		/// </summary>
		private bool                    _isTransferAvaliable                       = false;
		private bool                    _isDonateAvaliable                         = false;
		
		#region # Initialize
		/// <summary>
		/// Passed as the window argument; a null argument means the donation tab and the player's
		/// cached trojan horse.
		/// </summary>
		public class InitArguments
		{
			/// <summary>
			/// Opens on the shipping tab; this is checked before enableReceiveTabOnly, so it wins
			/// when both are set.
			/// </summary>
			public bool startWithShippingWindowTab = false;
            /// <summary>
            /// Locks the window to the transfer tab: all tab checkboxes are disabled and the other
            /// tab handlers refuse with a message.
            /// </summary>
            public bool enableReceiveTabOnly       = false;
            /// <summary>
            /// Must be a BgTrojanHorse; with arguments given and this left null, InitShippingWindow
            /// returns without setting anything.
            /// </summary>
            public BgObject trojanHorse            = null;
		}
		
		[Skip]
		private enum DonationWindowTab
		{
			/// <summary>
			/// ChangeTab ignores None and keeps the current tab.
			/// </summary>
			None					= -1,
			ShippingTab				= 0,
			DonationTab				= 1,
			TransferTab				= 2
		}
		#endregion

		#region # Override Methods
		/// <summary>
		/// The explicit cast throws if the argument is neither null nor InitArguments. Player data
		/// is read before SetGuildMark and the tab handlers, since both depend on it.
		/// </summary>
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
            _initArgs = (InitArguments)windowInitArg;
			_myPlayerData = Main.instance.myPlayerDataManager.playerData;
            SetGuildMark();
			if (_initArgs != null && _initArgs.startWithShippingWindowTab)
			{
				// Goes through the click handler, so the receive-only check applies, but shipping
				// mode is checked first and so never hits it.
				OnClickShippingTabButton();
			}
            else if (_initArgs != null && _initArgs.enableReceiveTabOnly)
            {
                // Zeroing the cache time makes the RequestGuildCampInfo inside the transfer tab
                // handler fetch fresh data.
                ResetGuildCampCachingTime();
                OnClickTransferTabButton();
                // The tab checkboxes are disabled after the transfer tab is chosen, so the user
                // cannot switch away from it.
                shippingTabButton.enabled = false;
                transferTabButton.enabled = false;
                donationTabButton.enabled = false;
            }
			else
			{
				// The donation handler may refuse, for example when the guild hall is unrepaired
				// or the player has no guild, and then no tab is set up.
				OnClickDonationTabButton();
			}
		}

		/// <summary>
		/// Clears all staged donation state and click guards so the next opening starts clean. The
		/// camp dictionary is emptied, not nulled, so ResetGuildCampTroopGrid finds no "guildcamp"
		/// key until a new response arrives.
		/// </summary>
		public override void Close ()
		{
			base.Close ();

			_troopObjectDictionaryToDonate.Clear();
            _tempUndeployedTroops.Clear();
			if (_guildCampInfoDictionary != null)
				_guildCampInfoDictionary.Clear();
			_troopHousingSpaceToDonate = 0;
			_isDonationButtonPressed = false;
			_isTransferButtonPressed = false;
			_isFinishNowButtonPressed = false;
		}
		#endregion

		#region # Specific Methods
		/// <summary>
		/// Every branch sets the checkbox states and the active panel, resets the flags it owns,
		/// then refreshes its widgets. The order inside each branch matters where later calls read
		/// state the earlier steps reset.
		/// </summary>
		private void ChangeTab(DonationWindowTab tab)
		{
			if (tab == DonationWindowTab.None)
				return;

			_currentTab = tab;

			switch (_currentTab)
			{
			case DonationWindowTab.ShippingTab:
				// Sets _bgTrojanHorse before anything else on this tab, because Update reads it
				// every frame while shipping is current.
				InitShippingWindow();
				_isFinishNowButtonPressed = false;
				_isDonationButtonPressed = false;
				DeactivateWindowHelp();
				UpdateDonationTabButtonState();
				shippingTabButton.isChecked = true;
				donationTabButton.isChecked = false;
				transferTabButton.isChecked = false;
				shippingTab.SetActive(true);
				donationTab.SetActive(false);
				transferTab.SetActive(false);
				trojanBackgroud.SetActive(true);
				lockImageGo.SetActive(false);
				break;

			case DonationWindowTab.DonationTab:
				// Both staging dictionaries must be empty before CreateUnployedTroopList runs,
				// because it uses Dictionary.Add, which throws on a key that is already present.
				_troopObjectDictionaryToDonate.Clear();
                _tempUndeployedTroops.Clear();
				_troopHousingSpaceToDonate = 0;
				_isDonateAvaliable = false;
				_isFinishNowButtonPressed = false;
				_isDonationButtonPressed = false;
				DeactivateWindowHelp();
				shippingTabButton.isChecked = false;
				donationTabButton.isChecked = true;
				transferTabButton.isChecked = false;
				shippingTab.SetActive(false);
				donationTab.SetActive(true);
				transferTab.SetActive(false);
				trojanBackgroud.SetActive(false);
				UpdateDonationTabButtonState();
				CreateUnployedTroopList();
				UpdateDonatableHousingSpace();
				// Shows the cached camp numbers at once; the response to the request made by the
				// tab handler refreshes them when it arrives.
				UpdateGuildCampInfo();
				UpdateMyTotalTroopProgressBar();
				UpdateDonateButtonState();
				// _isDonateAvaliable was set false above, so the buttons start locked until the
				// next Update rechecks the cooldown.
				ArmyShipTroopUpdate();
				TroopStationUpdate();
				break;

			// Availability starts false until Update runs; the camp grid is filled from any cached
			// payload and the guild hall list is rebuilt from troop data.
			case DonationWindowTab.TransferTab:
                _isTransferButtonPressed = false;
                _isFinishNowButtonPressed = false;
				_isTransferAvaliable = false;
				DeactivateWindowHelp();
				shippingTabButton.isChecked = false;
				donationTabButton.isChecked = false;
				transferTabButton.isChecked = true;
				shippingTab.SetActive(false);
				donationTab.SetActive(false);
				transferTab.SetActive(true);
				trojanBackgroud.SetActive(false);
				UpdateDonationTabButtonState();
				UpdateCampTroopProgressBar();
				ResetGuildCampTroopGrid();
				ResetTransferredTroopGrid();
				UpdateGuildHallTroopStatus();
				break;

			default:
				break;
			}            
		}

        /// <summary>
        /// On the transfer tab, receive-only mode shows the inactive sprites for the donation and
        /// shipping tabs; in every other case it shows the active ones. With the None tab nothing
        /// changes.
        /// </summary>
        private void UpdateDonationTabButtonState()
        {
            if (_currentTab == DonationWindowTab.TransferTab)
            {
                if (_initArgs != null && _initArgs.enableReceiveTabOnly)
                {
                    activeDonationTabSprite.gameObject.SetActive(false);
                    deactiveDonationTabSprite.gameObject.SetActive(true);
                    activeShippingTabSprite.gameObject.SetActive(false);
                    deactiveShippingTabSprite.gameObject.SetActive(true);
                }
                else
                {
                    activeDonationTabSprite.gameObject.SetActive(true);
                    deactiveDonationTabSprite.gameObject.SetActive(false);
                    activeShippingTabSprite.gameObject.SetActive(true);
                    deactiveShippingTabSprite.gameObject.SetActive(false);
                }
            }
            else if (_currentTab == DonationWindowTab.DonationTab || _currentTab == DonationWindowTab.ShippingTab)
            {
                activeDonationTabSprite.gameObject.SetActive(true);
                deactiveDonationTabSprite.gameObject.SetActive(false);
                activeShippingTabSprite.gameObject.SetActive(true);
                deactiveShippingTabSprite.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Looks up the guild logo by the player's guild symbol and uses it on both tab images.
        /// When no logo matches, the textures keep whatever they already had.
        /// </summary>
        private void SetGuildMark()
        {            
            GuildLogoTable guildLogoTable;
            SocialTable.instance.guildLogoTables.TryGetValue(_myPlayerData.basicData.guildSymbol, out guildLogoTable);
            if (guildLogoTable != null)
            {
                if (guildImageDonation != null)
                    guildImageDonation.mainTexture = guildLogoTable.logoTexture;
                if (guildImageTransfer != null)
                    guildImageTransfer.mainTexture = guildLogoTable.logoTexture;
            }                        
        }
		#endregion

        #region # Shippng
		/// <summary>
		/// Picks which trojan horse to show, sets its state and troop grids, resets both scroll
		/// panels, prices the rebuild, and looks up the upgrade discount event. With init arguments
		/// but no trojan horse, it returns at once and the shipping widgets are left as they were.
		/// </summary>
		public void InitShippingWindow()
		{
			if (_initArgs == null)
				_bgTrojanHorse = _myPlayerData.bgData.cachedTrojanHorse;
			else
			{
                if (_initArgs.trojanHorse == null)
                    return;
				
				// The "as" cast gives null when the object is some other building type.
				_bgTrojanHorse = _initArgs.trojanHorse as BgTrojanHorse;
			}
			
			SetShippingState();
			TrojanTroopUpdate();
			
			ArmyShipTroopUpdateInShipping();
			
			// ship panel
			if (_shipPanel == null)
			{
				_shipPanel 		 = shipGrid.transform.parent.GetComponent<UIPanel>();
				_orgShipPanelPos = _shipPanel.transform.localPosition;
				_orgShipClipSize = new Vector2(_shipPanel.clipRange.x, _shipPanel.clipRange.y);
			}
			
			_shipPanel.transform.localPosition = _orgShipPanelPos;
			// Only the clip center (x, y) is restored; the clip size (z, w) keeps its current
			// value.
			_shipPanel.clipRange 			   = new Vector4(_orgShipClipSize.x, _orgShipClipSize.y, _shipPanel.clipRange.z, _shipPanel.clipRange.w);
			
			// trojan panel
			if (_trojanPanel == null)
			{
				_trojanPanel	 = trojanGrid.transform.parent.GetComponent<UIPanel>();
				_orgTrojanPanelPos = _trojanPanel.transform.localPosition;
				_orgTrojanClipSize = new Vector2(_trojanPanel.clipRange.x, _trojanPanel.clipRange.y);
			}
			
			_trojanPanel.transform.localPosition 	= _orgTrojanPanelPos;
			_trojanPanel.clipRange 					= new Vector4(_orgTrojanClipSize.x, _orgTrojanClipSize.y, _trojanPanel.clipRange.z, _trojanPanel.clipRange.w);
			
			// rebuild
			if (trojanRebuildPriceLabelUi != null)
			{
				IBgRebuildable trojanBgInfo                     = _bgTrojanHorse;
				TroopProductTable  	nextRebuildTroopProductTable   = trojanBgInfo.GetTroopProductTableForRebuild();
				if (nextRebuildTroopProductTable != null)
				{
					trojanRebuildPriceLabelUi.text  = nextRebuildTroopProductTable.trainNectar.ToString();
					trojanRebuildPriceLabelUi.color = nextRebuildTroopProductTable.trainNectar <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.white : Color.red;
				}
			}
			
			// The discount event found here supplies the rate used for the upgrade finish cost and
			// the event id sent with UpgradeFinishNow.
			_eventInfo       				= EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, BgType.TROJANHORSE.ToString(), 1);
		}
		
		/// <summary>
		/// Picks which state panel to show for the trojan horse. If it is unrepaired, only the
		/// repair panel shows. Otherwise, upgrading or rebuilding shows those flags; if neither is
		/// true, an unrebuilt horse shows "need rebuild" and a rebuilt one shows "ready".
		/// </summary>
		private void SetShippingState()
		{
			trojanNeedRepair.SetActive(!_bgTrojanHorse.isRepaired);
			// Reads back the repair panel's active state, which was set from isRepaired on the
			// line above.
			if (!trojanNeedRepair.activeSelf)
			{
				if (_bgTrojanHorse.isBeingUpgraded || _bgTrojanHorse.isRebuilding)
				{
					trojanIsReady.SetActive(false);
					trojanIsBeingUpgraded.SetActive(_bgTrojanHorse.isBeingUpgraded);
					trojanIsRebuilding.SetActive(_bgTrojanHorse.isRebuilding);
					trojanNeedRebuild.SetActive(false);
				}
				else
				{
					// Both flags are false on this branch, so these two calls hide the upgrade and
					// rebuild panels.
					trojanIsBeingUpgraded.SetActive(_bgTrojanHorse.isBeingUpgraded);
					trojanIsRebuilding.SetActive(_bgTrojanHorse.isRebuilding);
					
					if (!_bgTrojanHorse.isRebuilt)
					{
						trojanNeedRebuild.SetActive(true);
						trojanIsReady.SetActive(false);
					}
					else
					{
						trojanNeedRebuild.SetActive(false);
						trojanIsReady.SetActive(true);
						
					}
				}
			}
			else
			{
				trojanIsReady.SetActive(false);
				trojanIsBeingUpgraded.SetActive(false);
				trojanIsRebuilding.SetActive(false);
				trojanNeedRebuild.SetActive(false);
			}
		}
		
		/// <summary>
		/// Sets both slider ratios against the total troop capacity, then places the bars and
		/// connectors using the foreground's x scale as its drawn width. For example, widths of 200
		/// (total) and 30 (trojan): trojan becomes 46, its bar sits at x = 200, troopConnect at
		/// clamp((200 - 46) * 0.5) = 77, and trojanConnect at clamp(200 - max(23, 23)) = 177.
		/// </summary>
		private void UpdateProgressBar()
		{
			float totalTroopRatio = (float)_myPlayerData.troopData.totalTroopObjectHousingSpace / (float)_myPlayerData.bgData.totalTroopCapacity;
			float trojanTroopRatio  = (float)_myPlayerData.troopData.trojanHorseHousingSpace  / (float)_myPlayerData.bgData.totalTroopCapacity;
			totalTroopBar.sliderValue = totalTroopRatio;
			trojanTroopBar.sliderValue  = trojanTroopRatio;
			
			float totalUsedSpaceLablePos   = totalTroopBar.foreground.transform.localScale.x;
			float trojanUsedSpaceLablePos      = trojanTroopBar.foreground.transform.localScale.x;
			// A nonzero trojan width is raised to at least 46; a zero width stays zero.
			if (trojanUsedSpaceLablePos != 0)
			{
				trojanUsedSpaceLablePos = Mathf.Max(trojanUsedSpaceLablePos, 46.0f);
			}
			
			trojanTroopBar.transform.localPosition = Vector3.right * Mathf.Max(totalUsedSpaceLablePos, 46.0f);
			
			troopConnect.localPosition 		   = new Vector3(Mathf.Clamp((totalUsedSpaceLablePos - trojanUsedSpaceLablePos) * 0.5f, 25.0f, 315.0f), troopConnect.localPosition.y, troopConnect.localPosition.z);
			// The trojan connector is hidden when the trojan horse holds no troops.
			trojanConnect.gameObject.SetActive(_myPlayerData.troopData.trojanHorseHousingSpace == 0 ? false : true);
			trojanConnect.localPosition 	   = new Vector3(Mathf.Clamp(totalUsedSpaceLablePos - Mathf.Max(trojanUsedSpaceLablePos * 0.5f, 23.0f), 25.0f, 315.0f), trojanConnect.localPosition.y, trojanConnect.localPosition.z);
		}
		
		/// <summary>
		/// Called every frame while rebuilding. Each label and slider is written only when its
		/// value changed, and the finish cost comes from the remaining build time with no event
		/// discount.
		/// </summary>
		private void UpdateRemainedRebuildTime()
		{
			if (rebuildRemainedTimeLabelUi.text != _bgTrojanHorse.remainingRebuildTimeString)
				rebuildRemainedTimeLabelUi.text        = _bgTrojanHorse.remainingRebuildTimeString;
			
			if (rebuildProgressBarUi.sliderValue != _bgTrojanHorse.progressRebuild)
				rebuildProgressBarUi.sliderValue       = _bgTrojanHorse.progressRebuild;
			
			string	readyTime   = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgRebuildable)_bgTrojanHorse).remainingBuildTime).ToString();
			if (rebuildFinishNowLabelUi.text != readyTime)
				rebuildFinishNowLabelUi.text = readyTime;
		}
		
		/// <summary>
		/// Fills the ship buttons from undeployed troop counts per type, each with its level and
		/// the move-to-trojan callback. Buttons for types with no entry are reset to zero, then the
		/// grid, the total troop label, the bars and the army ship sprites are refreshed.
		/// </summary>
		public void ArmyShipTroopUpdateInShipping()
		{
			bool[] isUpdatedState = new bool[shipButtons.Length];
			foreach (var data in _myPlayerData.troopData.undeployedTroopTypeCounts)
			{
				if ((int)data.Key < shipButtons.Length)
				{
					shipButtons[(int)data.Key].Init(data.Value, _myPlayerData.troopData.troopLevels[data.Key]);
					shipButtons[(int)data.Key].Init(MoveArmyShipToTrojanHorse);
					isUpdatedState[(int)data.Key] = true;
				}
			}
			
			for (int i = 0; i < isUpdatedState.Length; ++i)
			{
				if (!isUpdatedState[i])
				{
					shipButtons[i].Init(0, 0);
				}
			}
			
			shipGrid.repositionNow = true;
			
			string text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_TotalTroops),_myPlayerData.troopData.totalTroopObjectHousingSpace, _myPlayerData.bgData.totalTroopCapacity);
			progressLabel.text = text;
			UpdateProgressBar();
			
			// ship count sprite
			int shipCount = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.ARMYSHIP).Where((BgObject ships)=>{ return ships.bgProductTable.level >= 1;}).Count();
			int i_sc = 0;
			
			for (i_sc = 0; i_sc < shipCount; ++i_sc)
				shipSprites[i_sc].SetActive(true);
			
			for (; i_sc <= 2; ++i_sc)
				shipSprites[i_sc].SetActive(false);
		}
		
		/// <summary>
		/// Given to each ship button as its click callback; the bool result comes straight from
		/// troop data.
		/// </summary>
		public bool MoveArmyShipToTrojanHorse(TroopType troopType)
		{
            return Main.instance.myPlayerDataManager.playerData.troopData.MoveArmyShipToTrojanHorse(troopType);
		}

		/// <summary>
		/// Click callback for trojan buttons; moves one troop of the type back to the army ships
		/// through troop data.
		/// </summary>
		public bool MoveTrojanHorseToArmyShip(TroopType troopType)
		{
            return Main.instance.myPlayerDataManager.playerData.troopData.MoveTrojanHorseToArmyShip(troopType);
		}
		
		/// <summary>
		/// Same pattern as UpdateRemainedRebuildTime, except that the gem cost is reduced by the
		/// discount event's rate before it is shown.
		/// </summary>
		private void UpdateRemainedUpgradeTime()
		{
			if (upgradeRemainedTimeLabelUi.text != _bgTrojanHorse.remainingUpgradeTimeString)
				upgradeRemainedTimeLabelUi.text        = _bgTrojanHorse.remainingUpgradeTimeString;
			
			if (upgradeProgressBarUi.sliderValue != _bgTrojanHorse.progressUpgrade)
				upgradeProgressBarUi.sliderValue       = _bgTrojanHorse.progressUpgrade;
			
			int	readyTime   = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgUpgradable)_bgTrojanHorse).remainingUpgradeTime);
			readyTime = EventManager.instance.CalcDiscountedValue(readyTime, _eventInfo.rate);
			if (upgradeFinishNowLabelUi.text != readyTime.ToString())
				upgradeFinishNowLabelUi.text = readyTime.ToString();
		}
		
		/// <summary>
		/// Same fill-and-reset pattern as the ship grid, but it reads the trojan horse's troop
		/// counts and indexes trojanButtons directly by TroopType value. It also refreshes the bars
		/// and the label of troops against the horse's own capacity.
		/// </summary>
		public void TrojanTroopUpdate()
		{
			bool[] isUpdatedState = new bool[trojanButtons.Length];
			foreach (var data in _myPlayerData.troopData.undeployedTroopTypeCountsInTrojanHorse)
			{
				trojanButtons[(int)data.Key].Init(data.Value, _myPlayerData.troopData.troopLevels[data.Key]);
				trojanButtons[(int)data.Key].Init(MoveTrojanHorseToArmyShip);
				isUpdatedState[(int)data.Key] = true;
			}
			
			for (int i = 0; i < isUpdatedState.Length; ++i)
			{
				if (!isUpdatedState[i])
				{
					trojanButtons[i].Init(0, 0);
				}
			}
			
			trojanGrid.repositionNow = true;
			UpdateProgressBar();
			trojanTroopLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShipWindow_TroopInHorse), _myPlayerData.troopData.trojanHorseHousingSpace, _bgTrojanHorse.troopCapacity);
		}
		
		[SkipRename]
		public void OnClickRebuild()
		{
			IBgRebuildable trojanBgInfo                     = _bgTrojanHorse;
			TroopProductTable  nextRebuildTroopProductTable   = trojanBgInfo.GetTroopProductTableForRebuild();
			if (nextRebuildTroopProductTable.trainNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5.0f);
			}
			else if (nextRebuildTroopProductTable.trainNectar > _bgTrojanHorse.bgData.totalNectar)
			{
				// The shortfall is the price minus the player's total nectar, and OnClickRebuild
				// is passed back so the popup can retry this click.
				PopupHelper.instance.NeedResourcePopup(nextRebuildTroopProductTable.trainNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickRebuild);
			}
			else
			{
				NetworkManager.instance.RequestBuildingActionLog(_bgTrojanHorse, RenriVo.Manager.ActionLogType.BUILDING_REBUILD, null, null);
				SetShippingState();
			}
		}
		
		[SkipRename]
		public void OnClickRebuildFinish()
		{
			int	readyTime   = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgRebuildable)_bgTrojanHorse).remainingBuildTime);
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = readyTime;
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
				initArguments.titleText                    = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
				initArguments.descText                     = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc),
					                                                          LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRebuild),
					                                                          _bgTrojanHorse.bgProductTable.name, readyTime.ToString());
				initArguments.resourceType                 = BasePopup.ResourceType.GEM;
				initArguments.firstButtonText              = readyTime.ToString();
				initArguments.firstButtonClickHandler      = RebuildFinishNow;
				initArguments.secondButtonText             = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				initArguments.secondButtonClickHandler     = ClosePopup;
				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments);
			}
			else
			{
				RebuildFinishNow(null);
			}
		}
		
		/// <summary>
		/// Dequeues the popup first; this call also runs on the tutorial path, where no popup was
		/// queued. If UseGem returns false, the gem shop is opened instead of sending the request.
		/// </summary>
		public void RebuildFinishNow(object arg)
		{
			PopupManager.instance.Dequeue();
			if( Main.instance.myPlayerDataManager.playerData.basicData.UseGem() )
			{
				NetworkManager.instance.RequestBuildingActionLog(_bgTrojanHorse, ActionLogType.BUILDING_REBUILD_IMMEDIATE, null, null);
				SetShippingState();
			}
			else
			{
				WindowManager.instance.PushWindow<ShopWindow>(null, true);
				WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
		
		[SkipRename]
		public void OnClickUpgradeFinish()
		{
			int	readyTime   = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgUpgradable)_bgTrojanHorse).remainingUpgradeTime);
			readyTime = EventManager.instance.CalcDiscountedValue(readyTime, _eventInfo.rate);
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = readyTime;
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
				initArguments.titleText                    = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
				initArguments.descText                     = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc),
					                                                          LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuUpgrade),
					                                                          _bgTrojanHorse.bgProductTable.name, readyTime.ToString());
				initArguments.resourceType                 = BasePopup.ResourceType.GEM;
				initArguments.firstButtonText              = readyTime.ToString();
				initArguments.firstButtonClickHandler      = UpgradeFinishNow;
				initArguments.secondButtonText             = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				initArguments.secondButtonClickHandler     = ClosePopup;
				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments);
			}
			else
			{
				UpgradeFinishNow(null);
			}
		}
		
		/// <summary>
		/// Sends the discount event id and boosting type with the instant upgrade request, so the
		/// request matches the discounted price charged here.
		/// </summary>
		public void UpgradeFinishNow(object arg)
		{
			PopupManager.instance.Dequeue();
			if( Main.instance.myPlayerDataManager.playerData.basicData.UseGem() )
			{
				NetworkManager.instance.RequestBuildingActionLog(_bgTrojanHorse, ActionLogType.BUILDING_UPGRADE_IMMEDIATE, _eventInfo.eventId, null, _eventInfo.boostingType);
				SetShippingState();
			}
			else
			{
				WindowManager.instance.PushWindow<ShopWindow>(null, true);
				WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
		
		/// <summary>
		/// Cancel handler for the finish popups; it only removes the popup.
		/// </summary>
		private void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		#endregion

        #region # Donation
		/// <summary>
		/// Builds the working copy of undeployed troops, one new list per type below the button
		/// count. Copying the lists lets staging remove troops without changing the player's own
		/// lists.
		/// </summary>
		private void CreateUnployedTroopList()
		{
            foreach (var data in _myPlayerData.troopData.undeployedTroopTypeCounts)
			{
				if ((int)data.Key < shipToDonateButtons.Length)
				{
					List<TroopObject> tempTroops = new List<TroopObject>(_myPlayerData.troopData.GetTroopObjectsByTroopType(data.Key));
					_tempUndeployedTroops.Add(data.Key, tempTroops);
				}
			}
		}

        /// <summary>
        /// Shows staged housing space against the guild hall's troop capacity.
        /// </summary>
        private void UpdateDonatableHousingSpace()
		{
			donationTroopStationProgressLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_TroopStationTitle), _troopHousingSpaceToDonate, _myPlayerData.bgData.cachedGuildHall.troopCapacity);
		}

        private void UpdateGuildCampInfo()
		{
            donationGuildTroopProgressLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_TroopStationWatingTroopsRed), _totalTroopSpaceInGuildCamp, _guildCampMaxSpace);
		}

        /// <summary>
        /// Shows the troops the player keeps after staging. For example, 120 total, 30 staged and a
        /// capacity of 200 give 90 / 200 = 0.45. A capacity of zero sets the bar to 0 and avoids
        /// the division.
        /// </summary>
        private void UpdateMyTotalTroopProgressBar()
		{
            if (_myPlayerData.bgData.totalTroopCapacity > 0)
			{
				float totalTroopRatio = (float)(_myPlayerData.troopData.totalTroopObjectHousingSpace - _troopHousingSpaceToDonate) / _myPlayerData.bgData.totalTroopCapacity;
				progressBar.sliderValue = totalTroopRatio;
			}
			else
			{
				progressBar.sliderValue = 0f;
			}
			string text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_TotalTroops), _myPlayerData.troopData.totalTroopObjectHousingSpace - _troopHousingSpaceToDonate, _myPlayerData.bgData.totalTroopCapacity);
			progressLabel.text = text;
		}

        /// <summary>
        /// The real and dimmed donation buttons are always toggled as a pair, based only on whether
        /// anything is staged.
        /// </summary>
        private void UpdateDonateButtonState()
		{
			if (_troopHousingSpaceToDonate > 0)
			{
				donationButtonGo.SetActive(true);
				donationButtonDimGo.SetActive(false);
			}
			else
			{
				donationButtonGo.SetActive(false);
				donationButtonDimGo.SetActive(true);
			}
		}

		/// <summary>
		/// Sets each donation ship button from the number of unstaged troops of its type and passes
		/// the current donation availability. Buttons for types with no list left, including types
		/// fully staged, are reset to zero.
		/// </summary>
		public void ArmyShipTroopUpdate()
		{
			bool[] isUpdatedState = new bool[shipToDonateButtons.Length];
			if (_tempUndeployedTroops != null)
			{
				foreach (var data in _tempUndeployedTroops)
				{
					if ((int)data.Key < shipToDonateButtons.Length)
					{

						shipToDonateButtons[(int)data.Key].Init(data.Value.Count, _myPlayerData.troopData.troopLevels[data.Key], _isDonateAvaliable);		
						shipToDonateButtons[(int)data.Key].Init(MoveArmyShipToTroopStation);
						isUpdatedState[(int)data.Key] = true;
					}
				}
			}
			
			for (int i = 0; i < isUpdatedState.Length; ++i)
			{
				if (!isUpdatedState[i])
				{
					shipToDonateButtons[i].Init(0, 0, true);
				}
			}
			donationShipGrid.repositionNow = true;
		}

		/// <summary>
		/// Same pattern for the staged side: counts come from the staged lists, and each button
		/// gets MoveTroopStationToArmyShip as its callback.
		/// </summary>
		public void TroopStationUpdate()
		{
			bool[] isUpdatedState = new bool[cancelDonataionButtons.Length];
			if (_troopObjectDictionaryToDonate != null)
			{
				foreach (var data in _troopObjectDictionaryToDonate)
				{
					if ((int)data.Key < cancelDonataionButtons.Length)
					{
						cancelDonataionButtons[(int)data.Key].Init(data.Value.Count, _myPlayerData.troopData.troopLevels[data.Key], true);
						cancelDonataionButtons[(int)data.Key].Init(MoveTroopStationToArmyShip);
						isUpdatedState[(int)data.Key] = true;
					}
				}
			}
			
			for (int i = 0; i < isUpdatedState.Length; ++i)
			{
				if(!isUpdatedState[i])
				{
					cancelDonataionButtons[i].Init(0, 0, true);
				}
			}
			donationTroopStationGrid.repositionNow = true;
		}

		/// <summary>
		/// Checks in this order: the donation cooldown, a troop of the type still unstaged, a
		/// repaired guild hall, guild membership, a troop small enough for the hall at all, then
		/// room left. It returns false only for the cooldown, repair, guild and too-large cases.
		/// </summary>
		public bool MoveArmyShipToTroopStation(TroopType troopType)
		{
            if (!_isDonateAvaliable)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_SendCooltime), 5.0f);
                return false;
            }
			TroopObject troopObject = null;
			foreach (KeyValuePair<TroopType, List<TroopObject>> data in _tempUndeployedTroops)
			{
				if (data.Key == troopType)
				{
					// Takes the front troop of the list; AddTroopObjectInTroopStation removes the
					// front element, which is this same troop.
					troopObject = data.Value[0];
					break;
				}
			}
			if (troopObject != null)
			{
                BgGuildHall bgGuildHall = _myPlayerData.bgData.cachedGuildHall;
				if (bgGuildHall.isRepaired)
				{
					if (_myPlayerData.basicData.guildUid > 0)
					{
						if (troopObject.troopProductTable.housingSpace > bgGuildHall.troopCapacity)
						{
							string systemMessage = string.Format(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_Nonstandard), troopObject.troopProductTable.name);
                        	NguiController.instance.SystemMessage(systemMessage, 5.0f);
                        	return false;
						}
                        // Room left is hall capacity minus staged space; for example, 20 - 15 = 5
                        // accepts a troop of size 5 but rejects size 6.
                        if (bgGuildHall.troopCapacity - _troopHousingSpaceToDonate >= troopObject.troopProductTable.housingSpace)
                        {
                            if (AddTroopObjectInTroopStation(troopObject))
                            {
                                return true;

                            }
                        }
                        else
                        {
                            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_DonationImpossible), 5.0f);
                        }
					}
					else
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotAddedGuild), 5.0f);
                        return false;
					}
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_PleaseRepaired), 5.0f);
                    return false;
				}
			}
            return true;
		}

		/// <summary>
		/// Takes the first staged troop of the type, removes it from the staged list (and drops the
		/// key when the list is empty), appends it to the unstaged list, then lowers the staged
		/// space and refreshes the labels and button state.
		/// </summary>
		public bool MoveTroopStationToArmyShip(TroopType troopType)
		{
			TroopObject troopObject = null;
			foreach (KeyValuePair<TroopType, List<TroopObject>> data in _troopObjectDictionaryToDonate)
			{
				if (data.Key == troopType)
				{
					troopObject = data.Value[0];
					break;
				}
			}

			if (troopObject != null)
			{

				List<TroopObject> tempTroopObjects;
				if (_troopObjectDictionaryToDonate.TryGetValue(troopType, out tempTroopObjects) && tempTroopObjects.Count > 0)
				{
					tempTroopObjects.RemoveAt(0);
					if (tempTroopObjects.Count == 0)
					{
						// Removing the empty key makes TroopStationUpdate reset that type's button
						// to zero on its next run.
						_troopObjectDictionaryToDonate.Remove(troopType);
					}
					else
					{
						_troopObjectDictionaryToDonate[troopType] = tempTroopObjects;
					}
				}

				List<TroopObject> tempTroopList;
				if (_tempUndeployedTroops.TryGetValue(troopType, out tempTroopList))
				{
					tempTroopList.Add(troopObject);
					_tempUndeployedTroops[troopType] = tempTroopList;
				}
				else
				{
					tempTroopList = new List<TroopObject>();
					tempTroopList.Add(troopObject);
					_tempUndeployedTroops[troopType] = tempTroopList;
				}
			}
			if (_troopHousingSpaceToDonate > 0)
			{
				// The subtraction happens only while staged space is positive, so the total does
				// not go below zero through this path.
				_troopHousingSpaceToDonate = _troopHousingSpaceToDonate - troopObject.troopProductTable.housingSpace;
			}
			UpdateDonatableHousingSpace();
			UpdateMyTotalTroopProgressBar();
			UpdateDonateButtonState();
			return true;
		}

		/// <summary>
		/// Appends the troop to its staged list, creating the list on first use, and removes the
		/// front element of the unstaged list. The type key is dropped once that list is empty, so
		/// ArmyShipTroopUpdate shows zero for it. Staged space then grows by the troop's housing
		/// space.
		/// </summary>
		private bool AddTroopObjectInTroopStation(TroopObject troopObject)
		{
			List<TroopObject> tempTroopObjects;
			if (_troopObjectDictionaryToDonate.TryGetValue(troopObject.troopType, out tempTroopObjects))
			{
				tempTroopObjects.Add(troopObject);
				_troopObjectDictionaryToDonate[troopObject.troopType] = tempTroopObjects;
			}
			else
			{
				tempTroopObjects = new List<TroopObject>();
				tempTroopObjects.Add(troopObject);
				_troopObjectDictionaryToDonate.Add(troopObject.troopType, tempTroopObjects);
			}
			List<TroopObject> tempTroopList;
			
			if (_tempUndeployedTroops.TryGetValue(troopObject.troopType, out tempTroopList))
			{
				tempTroopList.RemoveAt(0);
				if (tempTroopList.Count == 0)
				{
					_tempUndeployedTroops.Remove(troopObject.troopType);
				}
			}
			
			_troopHousingSpaceToDonate = _troopHousingSpaceToDonate + troopObject.troopProductTable.housingSpace;
			UpdateDonatableHousingSpace();
			UpdateMyTotalTroopProgressBar();
			UpdateDonateButtonState();
            return true;
		}

		/// <summary>
		/// Fetches camp info when it has never arrived, when the camp maximum is still zero, or
		/// when the cached copy is older than the configured caching time. Otherwise the cached
		/// values are kept and no request is sent.
		/// </summary>
		private void RequestGuildCampInfo()
		{
			if (_guildCampInfoConnectedTime == 0 || _guildCampMaxSpace == 0)
			{
				NetworkManager.instance.RequestGuildCampInfo(ResponseGuildCampInfo);
			}
			else
			{
				long timegap = JWWW.instance.serverTimestamp.GetDuration(_guildCampInfoConnectedTime);
				if (timegap > ConfigDataTable.instance.guildCampInfoCachingTime)
				{
					NetworkManager.instance.RequestGuildCampInfo(ResponseGuildCampInfo);
				}
			}
		}

		/// <summary>
		/// On an error it shows the server message and keeps the earlier values. On success it
		/// stores the payload, reads the camp's troop space and maximum, refreshes the camp label,
		/// bar and grid, and only then stamps the cache time.
		/// </summary>
		private void ResponseGuildCampInfo(ServerErrorType errorType, object p_object)
		{
			if (errorType != ServerErrorType.Success)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
				return ;
			}
			
			_guildCampInfoDictionary = p_object as Dictionary<string, object>;
			Dictionary<string, object> camp = _guildCampInfoDictionary.GetObject("guildcamp") as Dictionary<string, object>;
			
			_guildCampMaxSpace = camp.GetInt("troop_space_max");
			_totalTroopSpaceInGuildCamp = camp.GetInt("troop_space");
			
			UpdateGuildCampInfo();
			UpdateCampTroopProgressBar();
			ResetGuildCampTroopGrid();
			
			_guildCampInfoConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		}

		/// <summary>
		/// Sends nothing when no troop is staged; otherwise the staged dictionary goes to troop
		/// data with TroopDonationResult as the callback.
		/// </summary>
		private void RequestDonationTroop()
        {
            if (_troopObjectDictionaryToDonate.Count == 0)
                return;

            Main.instance.myPlayerDataManager.playerData.troopData.RequestTroopDonation(_troopObjectDictionaryToDonate, TroopDonationResult);
		}

        /// <summary>
        /// On an error it shows the message, refetches camp info when the camp is over capacity,
        /// and releases the click guard. On success it records the server's donation time, tracks
        /// the counts, deletes each donated troop, clears staging, refreshes the camp data, and
        /// adds to the daily mission.
        /// </summary>
        private void TroopDonationResult(ServerErrorType errorType, object p_object)
        {
            if (errorType != ServerErrorType.Success)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
                // A full guild camp means the cached camp numbers are out of date, so the cache is
                // reset and a fetch is forced.
                if (errorType == ServerErrorType.CampExceedGuildTroopCapacity)
                {
                    ResetGuildCampCachingTime();
                    RequestGuildCampInfo();
                }
                _isDonationButtonPressed = false;
                return;
            }

            Dictionary<string, object> dictionary = p_object as Dictionary<string, object>;

            // next donation time
            Dictionary<string, object> resourceDict         = dictionary.GetObject("guildcamp") as Dictionary<string, object>;
            // The server's "last_donation_time" becomes the start of the next cooldown, which
            // CheckDonationAvailable measures from.
            long nextDonationTime = resourceDict.GetLong("last_donation_time");
            SetNextDonationTime(nextDonationTime);

            // Troop counts keyed by troop type name, used only for the tracking call below.
            Dictionary<string, int> troopDictionary = new Dictionary<string, int>();
            foreach (var data in _troopObjectDictionaryToDonate)
            {
                troopDictionary.Add(data.Key.ToString(), data.Value.Count);
            }

            FiveRocksManager.instance.TrackGuildDonationCount(troopDictionary);

            int donatedHousingSpace = 0;
            foreach (var data in _troopObjectDictionaryToDonate)
            {
                foreach (var d in data.Value)
                {
                    // Each donated troop is deleted from the player's troop data by id, and its
                    // housing space adds to the donated total.
                    _myPlayerData.troopData.DeleteTroopById(data.Key, d.id);
                    donatedHousingSpace += d.troopProductTable.housingSpace;
                }
                data.Value.Clear();
            }
            _troopObjectDictionaryToDonate.Clear();

            ResetDonateGridAndLabel();

			if (_myPlayerData.bgData != null)
			_myPlayerData.bgData.RefreshTroopQueue(false, true);

			ResetGuildCampCachingTime();
			RequestGuildCampInfo();
			UpdateDonateButtonState();

			// The daily mission is credited with the housing space donated, not with the number of
			// troops.
			Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.TROOPDONATION, donatedHousingSpace);

			_isDonationButtonPressed = false;
			NguiController.instance.HideProgressDialog (false);
        }

		private void ResetGuildCampCachingTime()
		{
			_guildCampInfoConnectedTime = 0;
		}

		/// <summary>
		/// Zeroes staged space and blanks every cancel button directly; TroopStationUpdate is not
		/// called, because the staged dictionary was already cleared.
		/// </summary>
		private void ResetDonateGridAndLabel()
		{
			_troopHousingSpaceToDonate = 0;
			foreach (ShipToDonateButton data in cancelDonataionButtons)
			{
				data.Init(0, 0, true);
			}
			UpdateDonatableHousingSpace();
			UpdateGuildCampInfo();
		}

		/// <summary>
		/// Runs every frame while donation is allowed: it refreshes both grids and the button
		/// state, and hides the lock, the timer and the finish-now button.
		/// </summary>
		private void SetDonationAvailableGrid()
		{
			ArmyShipTroopUpdate();
			TroopStationUpdate();
			UpdateDonateButtonState();
			lockImageGo.SetActive(false);
			remainingDonationTimeGo.gameObject.SetActive(false);
			donationFinishNowButtonGo.SetActive(false);
		}

		/// <summary>
		/// Runs every frame while donation is on cooldown: it hides both donation buttons and shows
		/// the lock, the remaining time and the gem cost of ending the wait. The remaining time
		/// runs to the last donation time plus the role cooldown and is capped at one full
		/// cooldown.
		/// </summary>
		private void SetDonationDisabledGrid()
		{
			ArmyShipTroopUpdate();
			lockImageGo.SetActive(true);
			remainingDonationTimeGo.gameObject.SetActive(true);
			donationButtonDimGo.SetActive(false);
			donationButtonGo.SetActive(false);
			donationFinishNowButtonGo.SetActive(true);
			
			long requireTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.guildTroopDonationTime + _donationAvaliableTimeLimitByGuildRole);
			if (requireTime > _donationAvaliableTimeLimitByGuildRole)
				requireTime = _donationAvaliableTimeLimitByGuildRole;
			remainingDonationTime.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_RemainingTime), JWWW.instance.serverTimestamp.GetRemainingTimeToString(requireTime));
			
			_requireFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTimeForDonation(requireTime);
			donationFinishNowGemLabel.text = _requireFinishGem.ToString();
		}

		/// <summary>
		/// Lets other code check whether a donation request is still pending.
		/// </summary>
		public bool IsDonationButtonPressed()
		{
			return _isDonationButtonPressed;
		}
		#endregion

        #region # Transferred
		/// <summary>
		/// Skipped unless the transfer tab is current, because the bar and label are shared with
		/// the donation tab and this method is also called from camp info responses. A zero camp
		/// maximum shows an empty bar.
		/// </summary>
		private void UpdateCampTroopProgressBar()
		{
			if (_currentTab != DonationWindowTab.TransferTab)
				return;
			if (_guildCampMaxSpace > 0)
			{
				float totalTroopRatio = (float)_totalTroopSpaceInGuildCamp / (float)_guildCampMaxSpace;
				progressBar.sliderValue = totalTroopRatio;
			}
			else
			{
				progressBar.sliderValue = 0f;
			}
			string text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_TroopStationWatingTroopsNormal), _totalTroopSpaceInGuildCamp, _guildCampMaxSpace);
			progressLabel.text = text;
		}

        private void UpdateGuildHallTroopStatus()
		{
			string text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_TransferTroops), 
                _guildHallCurrentSpace, _guildHallMaxSpace);
			guildHallCapacityLabel.text = text;
		}

        /// <summary>
        /// Each troop entry maps a TroopType name to a table of level to count, and the counts are
        /// summed; for example {"1": 3, "2": 2} gives 5. A name that is not a TroopType makes
        /// Enum.Parse throw. Buttons with no entry show zero with TroopType.NONE.
        /// </summary>
        private void UpdateCampTroopGrid(Dictionary<string, object> troops)
		{
			bool[] isUpdatedState = new bool[troopTypeButtons.Length];
            if (troops != null)
            {
                foreach (var data in troops)
                {
                    TroopType type = (TroopType)Enum.Parse(typeof(TroopType), data.Key);

                    Dictionary<string, object> levelCounts = data.Value as Dictionary<string, object>;
                    int total = 0;
                    foreach (KeyValuePair<string, object> level in levelCounts)
                    {
                        total += Convert.ToInt32(level.Value);
                    }
                    if ((int)type < troopTypeButtons.Length)
                    {
                        troopTypeButtons[(int)type].Init(total, type, _isTransferAvaliable);
                        isUpdatedState[(int)type] = true;
                    }
                }
            }

			for (int i = 0; i < isUpdatedState.Length; ++i)
			{
				if (!isUpdatedState[i])
				{
					troopTypeButtons[i].Init(0, TroopType.NONE, true);
				}
			}
			troopCampGrid.repositionNow = true;
		}

		/// <summary>
		/// The transfer button is enabled only when the guild hall has room and the camp holds some
		/// troops; otherwise the dimmed copy is shown.
		/// </summary>
		private void SetTransferAvailableGrid()
		{
            ResetGuildCampTroopGrid();

            if (_guildHallCurrentSpace < _guildHallMaxSpace && _totalTroopSpaceInGuildCamp > 0)
            {
                transferButtonGo.SetActive(true);
                transferButtonDimGo.SetActive(false);
            }
            else
            {
                transferButtonGo.SetActive(false);
                transferButtonDimGo.SetActive(true);
            }
			lockImageGo.SetActive(false);
			remainingTransferTimeGo.gameObject.SetActive(false);
			finishNowButtonGo.SetActive(false);
		}

		/// <summary>
		/// Hides both transfer buttons and shows the lock and the remaining time, capped at one
		/// full cooldown as on the donation side, with its gem cost stored for the finish-now
		/// button.
		/// </summary>
		private void SetTransferDisabledGrid()
		{
            transferButtonGo.SetActive(false);
            transferButtonDimGo.SetActive(false);
            ResetGuildCampTroopGrid();
			lockImageGo.SetActive(true);
			remainingTransferTimeGo.gameObject.SetActive(true);
			finishNowButtonGo.SetActive(true);
			
			long requireTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.guildTroopTakeTime + _transferAvaliableTimeLimitByGuildRole);
			if (requireTime > _transferAvaliableTimeLimitByGuildRole)
				requireTime = _transferAvaliableTimeLimitByGuildRole;
			
			remainingTransferTime.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DonationWindow_RemainingTime2),
				JWWW.instance.serverTimestamp.GetRemainingTimeToString(requireTime));
			
			_requireFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTimeForDonation(requireTime);
			finishNowGemLabel.text = _requireFinishGem.ToString();
		}

		private void RequestTranseferTroop() // 부족분만큼만 요청
		{
			bool isRequireAllTroops = false;
			NetworkManager.instance.RequestTransferTroop(isRequireAllTroops, ResponseTranseferTroopResult);
		}
		/// <summary>
		/// On an error it releases the guard and, if the camp was empty, refetches camp info. On
		/// success it tracks the received troop totals per type, rebuilds the guild hall list,
		/// updates the camp grid and bar, and stores the server's last take time as the start of
		/// the next cooldown.
		/// </summary>
		private void ResponseTranseferTroopResult(ServerErrorType errorType, object p_object)
		{
			if (errorType != ServerErrorType.Success)
			{
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
                _isTransferButtonPressed = false;
                if (errorType == ServerErrorType.CampNoAvailableGuildTroop)
                {
                    ResetGuildCampCachingTime();
                    RequestGuildCampInfo();
                }
                return;
			}

			_guildCampInfoDictionary = p_object as Dictionary<string, object>;
			Dictionary<string, object> camp = _guildCampInfoDictionary.GetObject("guildcamp") as Dictionary<string, object>;
			Dictionary<string, object> hall = _guildCampInfoDictionary.GetObject("guildhall") as Dictionary<string, object>;
			
			Dictionary<string, object> wonTroops = hall.GetObject("troops") as Dictionary<string, object>;
			Dictionary<string, int> wonTroopDictionary = new Dictionary<string, int>();
			// Each hall troop entry maps a type name to level counts; the counts are summed per
			// type only for the tracking call.
			foreach (var data in wonTroops)
			{
				int count = 0;
				Dictionary<string, object> level = data.Value as Dictionary<string, object>;
				
				foreach (KeyValuePair<string, object> pair in level)
				{
                    int troopCount = Convert.ToInt32(pair.Value);
                    count += troopCount;
				}
				
				wonTroopDictionary.Add(data.Key.ToString(), count);
			}
			
			FiveRocksManager.instance.TrackGuildReceiveCount(wonTroopDictionary);
			
			_guildHallMaxSpace = hall.GetInt("troop_space_max");
			_guildHallCurrentSpace = hall.GetInt("troop_space");
			// ResetTransferredTroopGrid, reached through this call, sets both hall space fields
			// again from troop data and the cached guild hall, so the label below shows those
			// values.
			UpdateTransferredTroopList(wonTroops);
			UpdateGuildHallTroopStatus();



			Dictionary<string, object> troops = camp.GetObject ("troops") as Dictionary<string ,object>;
			_totalTroopSpaceInGuildCamp = camp.GetInt ("troop_space");
			_guildCampMaxSpace = camp.GetInt ("troop_space_max");
			UpdateCampTroopGrid(troops);
			UpdateCampTroopProgressBar ();
			long lastTransferTime  = hall.GetLong("last_take_time");
			SetNextTransferTime(lastTransferTime);

			_isTransferButtonPressed = false;
		}

		/// <summary>
		/// Writes the take time that CheckTransferAvailable measures the transfer cooldown from.
		/// </summary>
		private void SetNextTransferTime(long lastTransferTime)
		{
			Main.instance.myPlayerDataManager.playerData.basicData.guildTroopTakeTime = lastTransferTime;
		}
		#endregion

        #region # Button_Methods
		[SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		[SkipRename]
		private void OnClickDonationButton()
		{
            if (_isDonationButtonPressed)
                return;
			if (_troopHousingSpaceToDonate > 0)
			{
                _isDonationButtonPressed = true;
				RequestDonationTroop();
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_ClearSpace), 5.0f);
			}
		}

		[SkipRename]
		private void OnClickTransferButton()
		{
            if (_isTransferButtonPressed)
                return;
			if (_totalTroopSpaceInGuildCamp == 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_CampNoAvailableGuildTroop), 5.0f);
                return;
			}
			if (_guildHallCurrentSpace >= _guildHallMaxSpace)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_AlreadyFull), 5.0f);
				return;
			}
			_isTransferButtonPressed = true;
			RequestTranseferTroop();
		}
		
		[SkipRename]
		private void OnClickFinishNowButton()
		{
			if (_isFinishNowButtonPressed)
				return;
			_isFinishNowButtonPressed = true;
			FinishNowPopup(_requireFinishGem, "taking");
		}
		
		[SkipRename]
		private void OnClickShippingTabButton()
		{
            if (_initArgs != null && _initArgs.enableReceiveTabOnly)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotSent2), 5.0f);
                return;
            }
			ChangeTab(DonationWindowTab.ShippingTab);
		}
		
		[SkipRename]
		private void OnClickDonationTabButton()
		{
			if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_PleaseRepaired), 5.0f);
				return;
			}
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotAddedGuild), 5.0f);
				return;
			}
            if (_initArgs != null && _initArgs.enableReceiveTabOnly)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotSent2), 5.0f);
                return;
            }
			RequestGuildCampInfo();
			ChangeTab(DonationWindowTab.DonationTab);
		}

		/// <summary>
		/// Called every frame on the donation tab: it stores the availability the troop buttons
		/// use, then shows the matching layout.
		/// </summary>
		private void UpdateRemainingDonatableTime()
		{
			_isDonateAvaliable = CheckDonationAvailable();
			if (_isDonateAvaliable)
			{
				SetDonationAvailableGrid();
			}
			else
			{
				SetDonationDisabledGrid();
			}
		}

        /// <summary>
        /// Also refreshes the cooldown field that SetDonationDisabledGrid uses for its remaining
        /// time. Donation is locked while the time since the last donation is shorter than the role
        /// cooldown; an elapsed time equal to the cooldown already counts as available.
        /// </summary>
        private bool CheckDonationAvailable()
        {
            _donationAvaliableTimeLimitByGuildRole = GetDonationCooltimeByRole();
            if (JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildTroopDonationTime) < _donationAvaliableTimeLimitByGuildRole)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Newbies and members get guildSendCoolTime3, elite and vice get guildSendCoolTime2, and
        /// the master gets guildSendCoolTime1. A role not in the switch keeps the
        /// guildSendCoolTime3 default.
        /// </summary>
        private long GetDonationCooltimeByRole()
        {
            string guildRole = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
            GuildUserRoleType guildUserRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildRole);
            long tempCooltime = ConfigDataTable.instance.guildSendCoolTime3;
            switch (guildUserRole)
            {
                case GuildUserRoleType.NEWBIE:
                case GuildUserRoleType.MEMBER:
                    tempCooltime = ConfigDataTable.instance.guildSendCoolTime3;
                    break;
                case GuildUserRoleType.ELITE:
                case GuildUserRoleType.VICE:
                    tempCooltime = ConfigDataTable.instance.guildSendCoolTime2;
                    break;
                case GuildUserRoleType.MASTER:
                    tempCooltime = ConfigDataTable.instance.guildSendCoolTime1;
                    break;
                default:
                    break;

            }
            return tempCooltime;
        }

        private void SetNextDonationTime(long lastDonationTime)
        {
            Main.instance.myPlayerDataManager.playerData.basicData.guildTroopDonationTime = lastDonationTime;
        }
		
		[SkipRename]
		private void OnClickDonationFinishNowButton()
		{
			if (_isFinishNowButtonPressed)
				return;
			_isFinishNowButtonPressed = true;
			FinishNowPopup(_requireFinishGem, "donation");
		}
		
		[SkipRename]
		private void OnClickTransferTabButton()
		{
			if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_PleaseRepaired), 5.0f);
				return;
			}
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotAddedGuild), 5.0f);
				return;
			}			
			RequestGuildCampInfo();
			ChangeTab(DonationWindowTab.TransferTab);
		}

		/// <summary>
		/// Stores the hall troop counts in troop data, then rebuilds the visible list from them.
		/// </summary>
		private void UpdateTransferredTroopList(Dictionary<string, object> troops)
		{
			_myPlayerData.troopData.SetTroopCountDataInDonation(troops);
			ResetTransferredTroopGrid();
		}

		/// <summary>
		/// Hides the grid, removes its old children, sets the hall space from troop data, and
		/// creates one button for each type and level with a positive count. The coroutine shows
		/// the grid again one frame later.
		/// </summary>
		private void ResetTransferredTroopGrid()
		{
			transferredTroopListGrid.gameObject.SetActive(false);
			RenriVoUtility.DeleteChildObject(transferredTroopListGrid.gameObject, false);
            _guildHallCurrentSpace = _myPlayerData.troopData.totalTroopObjectHousingSpaceInDonation;
            _guildHallMaxSpace = _myPlayerData.bgData.cachedGuildHall.troopCapacity;
            Dictionary<TroopType, Dictionary<int, int>> troopCountsByType = _myPlayerData.troopData.troopCountsByTypeInDonation;
            foreach (KeyValuePair<TroopType, Dictionary<int, int>> typePair in troopCountsByType)
            {
                TroopType type = typePair.Key;
                Dictionary<int, int> typeInfos = typePair.Value;
                foreach (KeyValuePair<int, int> levelInfo in typeInfos)
                {
                    int level = levelInfo.Key;
                    int num = levelInfo.Value;
                    if (num > 0)
                    {
                        GameObject newButtonObj = GameObject.Instantiate(transferredTroopButton) as GameObject;
                        TransferredTroopButton btn = newButtonObj.GetComponent<TransferredTroopButton>();
                        btn.Init(num, level, type);
                        // The parent is set first, and then position and scale are reset, so each
                        // copy sits in the grid at unit scale.
                        btn.transform.parent = transferredTroopListGrid.transform;
                        btn.transform.localPosition = Vector3.zero;
                        btn.transform.localScale = Vector3.one;
						btn.name = string.Format("TransfferedTroopButton_{0}_{1}", (int)type, level);
                    }
                }
            }

			StartCoroutine(RefreshList(transferredTroopListGrid.transform.parent));
		}

		/// <summary>
		/// With no payload at all, every camp button is reset to zero. A payload without a
		/// "guildcamp" or "troops" entry, such as the one emptied by Close, leaves the grid as it
		/// is.
		/// </summary>
		private void ResetGuildCampTroopGrid()
		{
			if (_guildCampInfoDictionary != null)
			{
				Dictionary<string, object> camp = null;
				if (_guildCampInfoDictionary.ContainsKey("guildcamp"))
				{
					camp = _guildCampInfoDictionary.GetObject("guildcamp") as Dictionary<string, object>;
				}
				if (camp != null)
				{
					if (camp.ContainsKey("troops"))
					{
						
						Dictionary<string, object> troops = camp.GetObject ("troops") as Dictionary<string ,object>;
						UpdateCampTroopGrid(troops);
					}
				}
			}
			else
			{
				UpdateCampTroopGrid(null);
			}
		}

		/// <summary>
		/// Waits one frame, then scrolls the panel back to its start, asks the grid to reposition,
		/// and shows the grid.
		/// </summary>
		public IEnumerator RefreshList(Transform targetTrans)
		{
			yield return null;
			if (targetTrans != null)
			{
				targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
			}
			transferredTroopListGrid.repositionNow = true;
			transferredTroopListGrid.gameObject.SetActive(true);
		}

		/// <summary>
		/// Transfer counterpart of UpdateRemainingDonatableTime, run every frame on the transfer
		/// tab.
		/// </summary>
		private void UpdateRemainingTransferTime()
		{
			_isTransferAvaliable = CheckTransferAvailable();
			if (_isTransferAvaliable)
			{
				SetTransferAvailableGrid();
			}
			else
			{
				SetTransferDisabledGrid();
			}
		}

		/// <summary>
		/// Uses the same rule as CheckDonationAvailable, but measures from the take time against
		/// the role's transfer cooldown.
		/// </summary>
		private bool CheckTransferAvailable()
		{
			_transferAvaliableTimeLimitByGuildRole = GetTransferCooltimeByRole();
			if (JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildTroopTakeTime) < _transferAvaliableTimeLimitByGuildRole)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Same role mapping as the donation cooldown, but it reads guildDonationCoolTime1 to 3,
		/// with 3 as the default.
		/// </summary>
		private long GetTransferCooltimeByRole()
		{
			string guildRole = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
			GuildUserRoleType guildUserRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildRole);
			long tempCooltime = ConfigDataTable.instance.guildDonationCoolTime3;
			switch (guildUserRole)
			{
			case GuildUserRoleType.NEWBIE:
			case GuildUserRoleType.MEMBER:
				tempCooltime = ConfigDataTable.instance.guildDonationCoolTime3;
				break;
			case GuildUserRoleType.ELITE:
			case GuildUserRoleType.VICE:
				tempCooltime = ConfigDataTable.instance.guildDonationCoolTime2;
				break;
			case GuildUserRoleType.MASTER:
				tempCooltime = ConfigDataTable.instance.guildDonationCoolTime1;
				break;
			default:
				break;
				
			}
			return tempCooltime;
		}

		/// <summary>
		/// No popup is shown when the player has enough gems; the finish request goes out at once.
		/// Without enough gems the guard is released, and receive-only mode shows a message and
		/// dequeues a popup where other modes open the need-gem popup.
		/// </summary>
		private void FinishNowPopup(int costGem, string cooltimeType)
		{
			bool isEnough = Main.instance.myPlayerDataManager.playerData.basicData.gem >= costGem;
			if (isEnough)
			{
				RequestFinishCooltime(cooltimeType);
			}
			else
			{
                _isFinishNowButtonPressed = false;
                if (_initArgs != null && _initArgs.enableReceiveTabOnly)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGem), 5.0f);
                    PopupManager.instance.Dequeue();
                    return;
                }
				PopupHelper.instance.NeedGemPopup();
			}
		}

		private void RequestFinishCooltime(string cooltimeType)
		{
			NetworkManager.instance.RequestFinishCooltime(cooltimeType, ResponseFinishCooltime);
		}
		
		/// <summary>
		/// Stores the gems the server actually charged and the player's current role, then moves
		/// the matching cooldown start back by one full cooldown. For example, now 5000 with a
		/// cooldown of 600 gives 4400, and an elapsed 600 is not below 600, so the next Update
		/// finds the action available.
		/// </summary>
		private void ResponseFinishCooltime(ServerErrorType errorType, object p_object)
		{
			if (errorType != ServerErrorType.Success)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
				_isFinishNowButtonPressed = false;
				return ;
			}
			
			Dictionary<string, object> responseDictionary = p_object as Dictionary<string, object>;
			int actualUsedGem = responseDictionary.GetInt("actual_consumed_gems");
			string currentGuildRole = responseDictionary.GetString("current_guild_role");
			string cooltimeType = responseDictionary.GetString("cooltime_type");
			
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = actualUsedGem;
			// The role is stored before the cooldown lookups below, so they use the role the
			// server just returned.
			Main.instance.myPlayerDataManager.playerData.basicData.guildRole = currentGuildRole;
			
			
			if (cooltimeType.Equals("donation"))
			{
				long tempCooltime = GetDonationCooltimeByRole();
				
				Main.instance.myPlayerDataManager.playerData.basicData.guildTroopDonationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - tempCooltime;
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.GUILD_TROOP_DONATION_COOLTIME_RESET, Main.instance.myPlayerDataManager.playerData.basicData.tempGem, null);
				FiveRocksManager.instance.TrackGuildDonationCoolTime(Main.instance.myPlayerDataManager.playerData.basicData.tempGem);
			}
			else if (cooltimeType.Equals("taking"))
			{
				long tempCooltime = GetTransferCooltimeByRole();
				Main.instance.myPlayerDataManager.playerData.basicData.guildTroopTakeTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - tempCooltime;
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.GUILD_TROOP_RECEIVE_COOLTIME_RESET, Main.instance.myPlayerDataManager.playerData.basicData.tempGem, null);
				FiveRocksManager.instance.TrackGuildReceiveCoolTime(Main.instance.myPlayerDataManager.playerData.basicData.tempGem);
			}
			// Spends the server-reported amount placed in tempGem above, not the price the client
			// estimated.
			Main.instance.myPlayerDataManager.playerData.basicData.UseGem();

			PopupManager.instance.Dequeue();
			
			// Forces the next RequestGuildCampInfo to fetch again instead of using cached data.
			ResetGuildCampCachingTime();

			_isFinishNowButtonPressed = false;
		}
		
		private void FinishCancel(object arg)
		{
			PopupManager.instance.Dequeue();
			
		}
		/// <summary>
		/// Per-frame refresh of the current tab. On the shipping tab it also enables the donation
		/// and transfer checkboxes only for a player in a guild whose guild hall is repaired or
		/// missing, and it updates the trojan timers unless the horse is ready or waiting for a
		/// rebuild.
		/// </summary>
		protected override void Update()
		{
			if (_currentTab == DonationWindowTab.DonationTab)
			{
				UpdateRemainingDonatableTime();
			}
			else if (_currentTab == DonationWindowTab.TransferTab)
			{
				UpdateRemainingTransferTime();
			}
			else if (_currentTab == DonationWindowTab.ShippingTab)
			{
				if ((Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null && 
					!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
					 || Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
				{
					donationTabButton.enabled = false;
					transferTabButton.enabled = false;
				}
				else
				{
					donationTabButton.enabled = true;
					transferTabButton.enabled = true;
				}
				
				if (trojanIsReady.activeSelf || trojanNeedRebuild.activeSelf)
				{
					return ;
				}
				if (_bgTrojanHorse.isBeingUpgraded)
				{
					UpdateRemainedUpgradeTime();
				}
				else if (_bgTrojanHorse.isRebuilding)
				{
					UpdateRemainedRebuildTime();
				}
				else
				{
					// Neither upgrading nor rebuilding while an active panel shows work in
					// progress, so the state is checked again, which swaps in the ready or
					// need-rebuild panel.
					SetShippingState();
				}
			}
		}
		#endregion
	}
}
