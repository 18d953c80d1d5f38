/*
 * Shows the game's purchase and confirmation popups: buying a missing resource with gems,
 * finishing a builder's job at once, the gem shop offer, extending a term growth hero, a reload
 * notice and an account link choice. Each public entry point computes a shortfall or price and
 * stores it, with the caller's callbacks, in fields of one shared instance. It then enqueues a
 * popup through PopupManager whose buttons call private handlers in this class. Those handlers
 * read the fields back on click, dequeue the popup, spend gems on the client, send logs or server
 * requests and run the stored callbacks. UseResource pays a cost directly and sends any shortfall
 * into the same popups. Because the fields are shared, a handler acts on whatever the latest entry
 * point stored.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Manager;

namespace RenriVo.GUI.Popup;

/// <summary>
/// One instance is shared through the instance property. Its fields carry the details of the popup
/// opened last, from the moment it is shown until a button handler consumes them.
/// </summary>
public class PopupHelper
{
	static private PopupHelper _instance;
	
	/// <summary>
	/// Building chosen by NeedBuilderPopup. FinishNowInPopup re-checks its remove, upgrade and
	/// repair state on click rather than remembering which one was priced.
	/// </summary>
	private Player.Bg.BgObject _shortTimeBgObject = null;
	/// <summary>
	/// ResetData does not clear this field, so it stays until AccountLinkedPopup is called again.
	/// </summary>
	private JWWW.DelegateCallback<bool> _callbackFunctionAccount;
	/// <summary>
	/// Runs after a successful purchase. In the builder flow it runs right after gem use in build
	/// mode, or from the guild server responses in guild modes.
	/// </summary>
	private JWWW.DelegateCallbackNoParam _callbackFunction = null;
	/// <summary>
	/// Only the troop overload of NeedResourcePopup sets this. It runs first on both buy and
	/// cancel, before the popup is dequeued or any gems are spent.
	/// </summary>
	private JWWW.DelegateCallbackNoParam _callbackFunction2 = null;
	/// <summary>
	/// ResetData does not touch the term growth hero fields. PurchaseTermGrowthHero overwrites all
	/// three before its popup is shown.
	/// </summary>
	private JWWW.DelegateCallbackObject2 _callbackFunctionTermGrowthHero = null;
	private object _callbackArgTermGrowthHero = null;
	private Player.Hero.HeroObject _termGrowthHero = null;

	/// <summary>
	/// Amount of the resource still needed, not the full price. This is the value that gets logged
	/// and, for stars, added to the guild.
	/// </summary>
	private int _requireResource = 0;
	/// <summary>
	/// Gem price of the current popup. Both the button label and the amount spent on click come
	/// from this value.
	/// </summary>
	private int _requireGem = 0;
	/// <summary>
	/// Whether the gem balance covered _requireGem when the popup opened. Handlers trust this
	/// snapshot and do not re-read the balance before choosing a branch.
	/// </summary>
	private bool _canBuy = false;
	/// <summary>
	/// When true, a nectar purchase made in build mode also sends the troop and building state to
	/// the server.
	/// </summary>
	private bool _troopSnapShot = false;

	/// <summary>
	/// Selects the label strings in CreateTwoButtonPopup and the log request in BuyResourceInPopup.
	/// NONE and GEM match no branch in either method.
	/// </summary>
	private NguiController.CostType _costType = NguiController.CostType.NONE;
	
	public PopupHelper()
	{
	}
	
	/// <summary>
	/// Creates the instance on the first read, so this property never returns null.
	/// </summary>
	static public PopupHelper instance
	{ get {
		if( _instance == null )
			_instance = new PopupHelper();
		return _instance;
	} }
	
	/// <summary>
	/// Replaces the shared instance with this object. OnDestroy clears it, so a later read of
	/// instance builds a new one.
	/// </summary>
	private void Awake() 
	{
		_instance = this;	
	}
	
	private void OnDestroy() 
	{
		_instance = null;
	}

	/// <summary>
	/// Clears the cost, the building and the two plain callbacks so a new popup does not inherit
	/// values from the last one. The account and term growth fields are left alone.
	/// </summary>
	private void ResetData()
	{
		_shortTimeBgObject	= null;
		_callbackFunction	= null;
		_callbackFunction2	= null;

		_troopSnapShot		= false;
		_requireResource	= 0;
		_requireGem			= 0;
		_canBuy				= false;

		_costType			= NguiController.CostType.NONE;
	}
	
	/// <summary>
	/// Prices the shortfall for training a troop. Both callbacks are kept: callbackFunction2 fires
	/// on any button, while callbackFunction1 fires only after gems have bought the resource.
	/// </summary>
	public void NeedResourcePopup(Player.Troop.TroopProductTable troopProductTable, NguiController.CostType costType, JWWW.DelegateCallbackNoParam callbackFunction1, JWWW.DelegateCallbackNoParam callbackFunction2, bool troopSnapShot = false)
	{
		ResetData();

		_troopSnapShot		= troopSnapShot;
		_callbackFunction	= callbackFunction1;
		_callbackFunction2	= callbackFunction2;
		_costType			= costType;

		// Shortfall is the train cost minus the nectar on hand. For example, 500 nectar needed
		// with 320 held gives 180 to buy. No clamp is applied, so a caller must only open this
		// when nectar is short. Troops trained with aether are short of aether instead.
		if( _costType == NguiController.CostType.AETHER )
			_requireResource	= troopProductTable.trainAether - Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
		else
			_requireResource	= troopProductTable.trainNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
		// Converts the shortfall into gems. If this gives 12 and the player holds 10, _canBuy is
		// false and the button label is marked. Holding exactly 12 counts as enough.
		_requireGem			= Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(_requireResource, _costType);
		_canBuy				= Main.instance.myPlayerDataManager.playerData.GetGem() >= _requireGem;
		
		CreateTwoButtonPopup();
	}
	
	/// <summary>
	/// Prices the shortfall for building or upgrading. When no next table is found, the method
	/// returns without showing anything, and callbackFunction is not called for this request.
	/// </summary>
	public void NeedResourcePopup(Player.Bg.BgProductTable triedBgProductTable, JWWW.DelegateCallbackNoParam callbackFunction)
	{
		ResetData();
		
		_callbackFunction	= callbackFunction;

		Player.Bg.BgProductTable nextBgProductTable = null;
		// At level 0 the price comes from the table that GetNextUpgradeBgProductTable returns for
		// it. Any other level is priced from the tried table itself.
		if( triedBgProductTable.level == 0 )
			nextBgProductTable = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(triedBgProductTable);
		else
			nextBgProductTable = triedBgProductTable;
		
		if( nextBgProductTable == null )
			return;
		
		// The building's cost type decides which balance is compared: gold and nectar come from
		// the player, stars from the guild. For example, priceGold 1000 with 400 held gives 600.
		// Any other type leaves _requireResource at 0, and that 0 is converted to gems as is.
		_costType = NguiController.instance.CheckCostTypeByBg(nextBgProductTable);
		if( _costType == NguiController.CostType.GOLD )
			_requireResource = nextBgProductTable.priceGold - Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
		else if( _costType == NguiController.CostType.NECTAR )
			_requireResource = nextBgProductTable.priceNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
		else if( _costType == NguiController.CostType.STAR )
			_requireResource = nextBgProductTable.priceStar - Main.instance.guildDataManager.myGuildData.guildStar;
		
		_requireGem	= Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(_requireResource, _costType);
		_canBuy		= Main.instance.myPlayerDataManager.playerData.GetGem() >= _requireGem;
		
		CreateTwoButtonPopup();
	}
	
	/// <summary>
	/// Takes a shortfall the caller has already computed, such as UseResource's cost minus owned.
	/// The value is shown and logged unchanged.
	/// </summary>
	public void NeedResourcePopup(int requireResource, NguiController.CostType costType, JWWW.DelegateCallbackNoParam callbackFunction)
	{
		ResetData();

		_callbackFunction	= callbackFunction;
		
		_costType			= costType;
		
		_requireResource	= requireResource;
		_requireGem			= Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(_requireResource, _costType);
		_canBuy				= Main.instance.myPlayerDataManager.playerData.GetGem() >= _requireGem;
		
		CreateTwoButtonPopup();
	}
	
	/// <summary>
	/// Shared by the three NeedResourcePopup overloads. It reads only the fields they set, so it
	/// must run after _costType, _requireResource, _requireGem and _canBuy are filled.
	/// </summary>
	private void CreateTwoButtonPopup()
	{
		TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
		
		// Both strings stay empty for GEM or NONE, so in that case the title and description are
		// formatted with blanks.
		string resourceCount = string.Empty;
		string resourceName = string.Empty;
		if( _costType == NguiController.CostType.GOLD )
		{
			// "#,0" adds group separators and drops decimals, so 180000 shows as 180,000 under an
			// English culture.
			resourceCount = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_GoldCount), _requireResource.ToString("#,0"));
			resourceName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_Gold);
		}
		else if( _costType == NguiController.CostType.NECTAR )
		{
			resourceCount = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_NectarCount), _requireResource.ToString("#,0"));
			resourceName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_Nectar);
		}
		else if( _costType == NguiController.CostType.STAR )
		{
			resourceCount = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_StarCount), _requireResource.ToString("#,0"));
			resourceName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_Star);
		}
		else if( _costType == NguiController.CostType.AETHER )
		{
			resourceCount = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_AetherCount), _requireResource.ToString("#,0"));
			resourceName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_Aether);
		}
		
		args.titleText						= string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedResource), resourceName);
		args.descText						= string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedResource_Desc), resourceCount);
		
		// An unaffordable price gets a markup prefix on its label. The button still works and
		// leads to the not-enough-gems branch of BuyResourceInPopup.
		if( _canBuy == false )
			args.firstButtonText			= "[FF0000]" + _requireGem.ToString("#,0");
		else
			args.firstButtonText			= _requireGem.ToString("#,0");
		
		args.resourceType					= BasePopup.ResourceType.GEM;
		args.firstButtonArg					= null;
		// The buy, cancel and close buttons all route back into this class. The stored fields must
		// therefore still hold this popup's values when any of them is clicked.
		args.firstButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(BuyResourceInPopup);
		
		args.secondButtonText				= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
		args.secondButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(CancelBuyResource);
		
		args.closeButtonArg					= null;
		args.closeButtonClilckHandler		= new TwoButtonPopup.ButtonClickDelegate(CancelBuyResource);
		
		// Each button handler in this class removes the popup again with Dequeue.
		PopupManager.instance.Enqueue<TwoButtonPopup>(args, BasePopup.PopupType.NORMAL);
	}
	
	/// <summary>
	/// Buy button for resource popups. With enough gems it spends them locally, closes the popup,
	/// sends the matching gem-to-resource log with the shortfall and runs the success callback.
	/// Otherwise it reports the lack of gems and, outside guild modes, opens the gem shop.
	/// </summary>
	void BuyResourceInPopup(object arg)
	{
		if( _callbackFunction2 != null )
			_callbackFunction2();
		
		if( _canBuy == true )
		{
			// The gem count is lowered on the client here. The log requests below carry only the
			// resource amount, not the gem price.
			Main.instance.myPlayerDataManager.playerData.UseGem(_requireGem);
			PopupManager.instance.Dequeue();
				
			if( _costType == NguiController.CostType.GOLD )
			{
				NetworkManager.instance.RequestActionLogGemToGold( _requireResource );
				if( _callbackFunction != null )
					_callbackFunction();
			}
			else if( _costType == NguiController.CostType.NECTAR )
			{
				NetworkManager.instance.RequestActionLogGemToNectar( _requireResource );
				if( _callbackFunction != null )
					_callbackFunction();
				
				// Only nectar purchases opened with troopSnapShot, in build mode, send the troop
				// and building state along.
				if( _troopSnapShot
					&& Main.instance.gameMode == Main.GameModeType.BUILD )
				{
					NetworkManager.instance.RequestActionLogTroopState( Main.instance.myPlayerDataManager.playerData.troopData,
					                                                    Main.instance.myPlayerDataManager.playerData.bgData);
				}
			}
			else if( _costType == NguiController.CostType.AETHER )
			{
				NetworkManager.instance.RequestActionLogGemToAether( _requireResource );
				if( _callbackFunction != null )
					_callbackFunction();
			}
			else if( _costType == NguiController.CostType.STAR )
			{
				// 클라이언트에서 서버에 명시적으로 요청을 보내는 Action 이 별로 없으므로 비료 로그는 따로 남기지 않는다.
				Main.instance.guildDataManager.myGuildData.AddGuildStar(_requireResource);
				
				// Stars are added to the guild on the client. The exchanged amount is also stored
				// on the guild data, replacing any earlier value.
				Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem = _requireResource;
				
				// Gem use is tracked by mode: the guild town has one tracker call, and fort types
				// A, B and C each have their own. Any other town type in fort mode records
				// nothing.
				if( Main.instance.gameMode == Main.GameModeType.GUILD )
				{
					FiveRocksManager.instance.TrackUseGemInGuildTown(FiveRocksManager.GUILD_TOWN_GEM_USE_TYPE.EXCHANGE_STAR, _requireGem);
				}
				else if( Main.instance.gameMode == Main.GameModeType.GUILD_FORT )
				{
					switch( Main.instance.guildController.townType )
					{
					case Player.Guild.GuildTownType.FORT_A:
						FiveRocksManager.instance.TrackUseGemInGuildFortA(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.EXCHANGE_STAR, _requireGem);
						break;
					case Player.Guild.GuildTownType.FORT_B:
						FiveRocksManager.instance.TrackUseGemInGuildFortB(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.EXCHANGE_STAR, _requireGem);
						break;
					case Player.Guild.GuildTownType.FORT_C :
						FiveRocksManager.instance.TrackUseGemInGuildFortC(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.EXCHANGE_STAR, _requireGem);
						break;
					}
				}
				
				if( _callbackFunction != null )
					_callbackFunction();
			}
		}
		else
		{
			// No gems are spent and the success callback does not run. In guild and guild fort
			// modes the popup just closes without opening the shop.
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5f);
			PopupManager.instance.Dequeue();
			
			if( Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT )
			{
				WindowManager.instance.PushWindow<ShopWindow>();
				WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
	}
	
	/// <summary>
	/// Cancel and close both land here. The troop callback runs if set, then the popup closes
	/// without any purchase.
	/// </summary>
	void CancelBuyResource(object arg)
	{
		if( _callbackFunction2 != null )
			_callbackFunction2();
		
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// Offers to finish, for gems, the job of the building that GetShortTimeBgObject returns. The
	/// price comes from that building's remaining time.
	/// </summary>
	public void NeedBuilderPopup(JWWW.DelegateCallbackNoParam callbackFunction)
	{
		ResetData();
		
		_callbackFunction					= callbackFunction;
		
		_shortTimeBgObject					= Main.instance.myPlayerDataManager.playerData.bgData.GetShortTimeBgObject();
		
		EventManager.appliedEventInfo info	= new EventManager.appliedEventInfo();
		
		long remainingTime = 0;
		// Removal, upgrade and repair are checked in that order, and only the first active one
		// counts. A null building, for which `is` is false, or a building with no active job
		// matches none of them and leaves remainingTime at 0.
		if(	_shortTimeBgObject is Player.Bg.Interface.IBgRemovable &&
			(_shortTimeBgObject as Player.Bg.Interface.IBgRemovable).isBeingRemove == true )
		{
			remainingTime = (_shortTimeBgObject as Player.Bg.Interface.IBgRemovable).remainingRemoveTime;
		}
		else if( _shortTimeBgObject is Player.Bg.Interface.IBgUpgradable &&
			(_shortTimeBgObject as Player.Bg.Interface.IBgUpgradable).isBeingUpgraded == true )
		{
			remainingTime	= (_shortTimeBgObject as Player.Bg.Interface.IBgUpgradable).remainingUpgradeTime;

			// Only upgrades look up a discount event, keyed by the building's type. The other
			// branches keep the default info created above.
			info			= EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, _shortTimeBgObject.bgType.ToString());
		}
		else if( _shortTimeBgObject is Player.Bg.Interface.IBgRepairable &&
			(_shortTimeBgObject as Player.Bg.Interface.IBgRepairable).isBeingRepaired == true )
		{
			remainingTime = (_shortTimeBgObject as Player.Bg.Interface.IBgRepairable).remainingRepairTime;
		}
		
		// Remaining time is turned into gems and then passed through CalcDiscountedValue with the
		// event rate, all before the affordability check.
		_requireGem	= Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime( remainingTime );
		_requireGem	= EventManager.instance.CalcDiscountedValue(_requireGem, info.rate);
		_canBuy		= Main.instance.myPlayerDataManager.playerData.GetGem() >= _requireGem;
		
		BuilderPopup.InitArguments args		= new BuilderPopup.InitArguments();
		args.requiredGem					= _requireGem;
		args.finishNowHandler				= new BuilderPopup.FinishNowDelegate(FinishNowInPopup);
		
		PopupManager.instance.Enqueue<BuilderPopup>(args, BasePopup.PopupType.NORMAL);
	}
	
	/// <summary>
	/// Closes the popup before acting. In build mode it logs the immediate action, spends gems on
	/// the client and runs the callback right away. In guild modes it sends a finish request and
	/// leaves gem spending and the callback to the response handlers. In any other mode an
	/// affordable click does nothing more.
	/// </summary>
	void FinishNowInPopup(object arg)
	{
		PopupManager.instance.Dequeue();
		
		if( _canBuy == true )
		{
			if( Main.instance.gameMode == Main.GameModeType.BUILD )
			{
				if(	_shortTimeBgObject is Player.Bg.Interface.IBgRemovable &&
					(_shortTimeBgObject as Player.Bg.Interface.IBgRemovable).isBeingRemove == true )
				{
					NetworkManager.instance.RequestBuildingActionLog(_shortTimeBgObject, ActionLogType.BUILDING_OBSTACLE_REMOVE_IMMEDIATE);
				}
				else if( _shortTimeBgObject is Player.Bg.Interface.IBgUpgradable &&
					(_shortTimeBgObject as Player.Bg.Interface.IBgUpgradable).isBeingUpgraded == true )
				{
					// The discount event is looked up again at click time, and its id and boosting
					// type are sent with the upgrade log.
					EventManager.appliedEventInfo info	= EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, _shortTimeBgObject.bgType.ToString());
					
					NetworkManager.instance.RequestBuildingActionLog(_shortTimeBgObject, ActionLogType.BUILDING_UPGRADE_IMMEDIATE, info.eventId, null, info.boostingType);
				}
				else if( _shortTimeBgObject is Player.Bg.Interface.IBgRepairable &&
					(_shortTimeBgObject as Player.Bg.Interface.IBgRepairable).isBeingRepaired == true )
				{
					NetworkManager.instance.RequestBuildingActionLog(_shortTimeBgObject, ActionLogType.BUILDING_REPAIR_IMMEDIATE);
				}
				
				// Gems are spent here, after the log call, rather than in a response handler as in
				// the guild modes.
				Main.instance.myPlayerDataManager.playerData.UseGem(_requireGem);
				
				if( _callbackFunction != null )
					_callbackFunction();
			}
			else if( Main.instance.gameMode == Main.GameModeType.GUILD ||
				Main.instance.gameMode == Main.GameModeType.GUILD_FORT )
			{
				if(	_shortTimeBgObject is Player.Bg.Interface.IBgRemovable &&
					(_shortTimeBgObject as Player.Bg.Interface.IBgRemovable).isBeingRemove == true )
				{
					
				}
				else if( _shortTimeBgObject is Player.Bg.Interface.IBgUpgradable &&
					(_shortTimeBgObject as Player.Bg.Interface.IBgUpgradable).isBeingUpgraded == true )
				{
					// The request names the town type. Gem use is tracked right after sending,
					// while the gems themselves are taken in
					// ResponseGuildBuildingFinishUpgradeNow.
					NetworkManager.instance.RequestGuildBuildingFinishUpgradeNow( _shortTimeBgObject.id, ResponseGuildBuildingFinishUpgradeNow, Main.instance.guildController.townType );
					
					if( Main.instance.gameMode == Main.GameModeType.GUILD )
					{
						FiveRocksManager.instance.TrackUseGemInGuildTown(FiveRocksManager.GUILD_TOWN_GEM_USE_TYPE.FINISH_NOW, _requireGem);
					}
					else if( Main.instance.gameMode == Main.GameModeType.GUILD_FORT )
					{
						switch( Main.instance.guildController.townType )
						{
						case Player.Guild.GuildTownType.FORT_A:
							FiveRocksManager.instance.TrackUseGemInGuildFortA(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.UPGRADE_FINISH_NOW, _requireGem);
							break;
						case Player.Guild.GuildTownType.FORT_B:
							FiveRocksManager.instance.TrackUseGemInGuildFortB(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.UPGRADE_FINISH_NOW, _requireGem);
							break;
						case Player.Guild.GuildTownType.FORT_C :
							FiveRocksManager.instance.TrackUseGemInGuildFortC(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.UPGRADE_FINISH_NOW, _requireGem);
							break;
						}
					}
				}
				else if( _shortTimeBgObject is Player.Bg.Interface.IBgRepairable &&
					(_shortTimeBgObject as Player.Bg.Interface.IBgRepairable).isBeingRepaired == true )
				{
					// Follows the same flow as the upgrade branch, using the repair tracking types
					// for forts and the repair response handler.
					NetworkManager.instance.RequestGuildBuildingFinishRepairNow( _shortTimeBgObject.id, ResponseGuildBuildingFinishRepairNow, Main.instance.guildController.townType );
					
					if( Main.instance.gameMode == Main.GameModeType.GUILD )
					{
						FiveRocksManager.instance.TrackUseGemInGuildTown(FiveRocksManager.GUILD_TOWN_GEM_USE_TYPE.FINISH_NOW, _requireGem);
					}
					else if( Main.instance.gameMode == Main.GameModeType.GUILD_FORT )
					{
						switch( Main.instance.guildController.townType )
						{
						case Player.Guild.GuildTownType.FORT_A:
							FiveRocksManager.instance.TrackUseGemInGuildFortA(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.REPAIR_FINISH_NOW, _requireGem);
							break;
						case Player.Guild.GuildTownType.FORT_B:
							FiveRocksManager.instance.TrackUseGemInGuildFortB(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.REPAIR_FINISH_NOW, _requireGem);
							break;
						case Player.Guild.GuildTownType.FORT_C :
							FiveRocksManager.instance.TrackUseGemInGuildFortC(FiveRocksManager.GUILD_FORT_GEM_USE_TYPE.REPAIR_FINISH_NOW, _requireGem);
							break;
						}
						
					}
				}
			}
		}
		else
		{
			// Without enough gems, the shop opens only outside guild modes. In guild modes the
			// click just closes the popup.
			if( Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT )
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5f);
				WindowManager.instance.PushWindow<ShopWindow>();
				WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
	}
	
	/// <summary>
	/// Handles the guild upgrade reply. A server error shows a message and stops, while missing
	/// data or a missing bg_uid key ends silently. Gems are spent only when a building with that
	/// uid is found.
	/// </summary>
	void ResponseGuildBuildingFinishUpgradeNow(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if( errorType != ServerErrorType.NONE )
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
			return;
		}
		
		if( data == null )
			return;
		
		if( data.ContainsKey("bg_uid") == true )
		{
			string uid = data.GetString("bg_uid");
			Player.Bg.BgObject bgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(uid);
			if( bgObject != null )
			{
				// UseGem must return true. If it does not, the building stays unfinished and the
				// callback is skipped.
				if( Main.instance.myPlayerDataManager.playerData.UseGem(_requireGem) == true )
				{
					(bgObject as Player.Bg.Interface.IBgUpgradable).FinishUpgradeNow(true);
					
					if( _callbackFunction != null )
						_callbackFunction();
				}
			}
		}
	}
	
	/// <summary>
	/// Runs the same checks as the upgrade reply, but finishes a repair instead.
	/// </summary>
	void ResponseGuildBuildingFinishRepairNow(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if( errorType != ServerErrorType.NONE )
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
			return;
		}
		
		if( data == null )
			return;
		
		if( data.ContainsKey("bg_uid") == true )
		{
			string uid = data.GetString("bg_uid");
			Player.Bg.BgObject bgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(uid);
			if( bgObject != null )
			{
				if( Main.instance.myPlayerDataManager.playerData.UseGem(_requireGem) == true )
				{
					(bgObject as Player.Bg.Interface.IBgRepairable).FinishRepairNow();
					
					if( _callbackFunction != null )
						_callbackFunction();
				}
			}
		}
	}
	
	/// <summary>
	/// Plain gem shortage notice. Unlike the resource popups, it calls no ResetData and uses no
	/// stored state; its buttons either open the gem shop or just close.
	/// </summary>
	public void NeedGemPopup()
	{
		TwoButtonPopup.InitArguments args	= new TwoButtonPopup.InitArguments();
		args.titleText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem);
		args.descText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem_Desc);
		args.resourceType					= BasePopup.ResourceType.NONE;
		
		args.firstButtonText				= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGemButton);
		args.firstButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(OpenGemShopWindow);
		
		args.secondButtonText				= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
		args.secondButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(CancelOpenGemShopWindow);
		
		args.closeButtonArg					= null;
		args.closeButtonClilckHandler		= new TwoButtonPopup.ButtonClickDelegate(CancelOpenGemShopWindow);
		
		PopupManager.instance.Enqueue<TwoButtonPopup>(args, BasePopup.PopupType.NORMAL);
	}
	
	/// <summary>
	/// A gem shortfall offers the gem shop. A gold or nectar shortfall (requireValue is the amount
	/// of the resource still needed) offers to buy it with gems and then calls callbackFunction.
	/// </summary>
	public void NeedGemPopup(int requireValue, NguiController.CostType costType, JWWW.DelegateCallbackNoParam callbackFunction)
	{
		if( costType == NguiController.CostType.GEM )
			NeedGemPopup();
		else
			NeedResourcePopup(requireValue, costType, callbackFunction);
	}
	
	/// <summary>
	/// Pays cost in the given currency and returns true when the player holds enough. Otherwise
	/// nothing is spent and false is returned: a gem shortfall offers the gem shop, a resource
	/// shortfall offers to buy the difference with gems and then calls callbackFunction, so the
	/// caller tries again.
	/// </summary>
	public bool UseResource(NguiController.CostType costType, int cost, JWWW.DelegateCallbackNoParam callbackFunction)
	{
		Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		
		int owned = 0;
		switch( costType )
		{
		case NguiController.CostType.GOLD:
			owned = playerData.bgData.totalGold;
			break;
		case NguiController.CostType.NECTAR:
			owned = playerData.bgData.totalNectar;
			break;
		case NguiController.CostType.AETHER:
			owned = playerData.bgData.totalAether;
			break;
		case NguiController.CostType.GEM:
			owned = playerData.GetGem();
			break;
		default:
			// Other cost types are not paid here.
			return true;
		}
		
		// Holding exactly cost counts as enough. For example, 500 gold with 320 owned opens a
		// resource popup for 180 gold and returns false, while with 600 owned SpendGold(500)
		// decides the result. A gem shortfall opens the gem shop popup and does not use
		// callbackFunction.
		if( owned < cost )
		{
			NeedGemPopup(cost - owned, costType, callbackFunction);
			return false;
		}
		
		switch( costType )
		{
		case NguiController.CostType.GOLD:
			return playerData.bgData.SpendGold(cost);
		case NguiController.CostType.NECTAR:
			return playerData.bgData.SpendNectar(cost);
		case NguiController.CostType.AETHER:
			return playerData.bgData.SpendAether(cost);
		default:
			// Only GEM can reach this default, because the other types returned from the first
			// switch.
			return playerData.UseGem(cost);
		}
	}
	
	/// <summary>
	/// A request the game cannot go on without has failed: the player is told and the game is
	/// reloaded from the server when the popup is confirmed.
	/// </summary>
	public void ShowReloadPopUp()
	{
		// The message is the default error text with the restart notice appended, shown as a
		// system popup.
		PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_Title),
			LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_DefaultErrorMsg)
				+ LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_Append_RestartGameMsg),
			delegate( object arg ) { Main.instance.Reload(); }, BasePopup.PopupType.SYSTEM, false, true);
	}
	
	/// <summary>
	/// Offers to extend a term growth hero's term by ConfigDataTable.termExtend1Day hours for
	/// termExtend1DayPrice gems, at most termExtendMax times. On purchase callbackFunction gets
	/// callbackArg.
	/// </summary>
	public void PurchaseTermGrowthHero(Player.Hero.HeroObject heroObject, JWWW.DelegateCallbackObject2 callbackFunction, object callbackArg)
	{
		// ResetData runs even when the limit is reached, so earlier resource or builder state is
		// cleared before any message appears.
		ResetData();
		
		// For example, with termExtendMax at 3, a hero with three renewals gets the out-of-max
		// message and no popup.
		if( heroObject.termRenewalCount >= ConfigDataTable.instance.termExtendMax )
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_OutOfMax), 5f);
			return;
		}
		
		_termGrowthHero						= heroObject;
		_callbackFunctionTermGrowthHero		= callbackFunction;
		_callbackArgTermGrowthHero			= callbackArg;
		_requireGem							= ConfigDataTable.instance.termExtend1DayPrice;
		_canBuy								= Main.instance.myPlayerDataManager.playerData.GetGem() >= _requireGem;
		
		TwoButtonPopup.InitArguments args	= new TwoButtonPopup.InitArguments();
		args.titleText						= heroObject.heroName;
		// Remaining time is clamped at zero with Math.Max, so an expired term shows as zero rather
		// than as a negative span.
		args.descText						= string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DeployHeroWindow_CheckTime),
												JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(System.Math.Max(0L, JWWW.instance.serverTimestamp.GetRemainingTime(heroObject.term_end_ts))));
		
		if( _canBuy == false )
			args.firstButtonText			= "[FF0000]" + _requireGem.ToString("#,0");
		else
			args.firstButtonText			= _requireGem.ToString("#,0");
		
		args.resourceType					= BasePopup.ResourceType.GEM;
		args.firstButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(RenewTermGrowthHeroInPopup);
		
		args.secondButtonText				= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
		// Cancel and close just remove the popup, and nothing is spent.
		args.secondButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(CancelOpenGemShopWindow);
		
		args.closeButtonArg					= null;
		args.closeButtonClilckHandler		= new TwoButtonPopup.ButtonClickDelegate(CancelOpenGemShopWindow);
		
		PopupManager.instance.Enqueue<TwoButtonPopup>(args, BasePopup.PopupType.NORMAL);
	}
	
	/// <summary>
	/// Removes the popup first. If gems were short when it opened, it shows the need-gems notice
	/// and the gem shop offer; if UseGem fails, nothing changes. Otherwise the renewal count goes
	/// up, the end time moves forward and a log is sent before the caller's callback runs.
	/// </summary>
	void RenewTermGrowthHeroInPopup(object arg)
	{
		PopupManager.instance.Dequeue();
		
		if( _canBuy == false )
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5f);
			NeedGemPopup();
			return;
		}
		
		if( Main.instance.myPlayerDataManager.playerData.UseGem(_requireGem) == false )
			return;
		
		int addPeriodHour = ConfigDataTable.instance.termExtend1Day;
		
		// The expiry timer runs to the old end, so it is dropped before the end moves; setting
		// term_end_ts starts a new one.
		if( TimerManager.instance.IsTimerExist(_termGrowthHero.GetTermTimerId()) )
			TimerManager.instance.RemoveTimerItem(_termGrowthHero.GetTermTimerId());
		
		_termGrowthHero.termRenewalCount++;
		// Adds termExtend1Day hours scaled by JWWW.TIME_VALUE_MILLISECOND_HOUR; a value of 24
		// moves term_end_ts by 24 times that constant. The count raised above feeds the limit
		// check in PurchaseTermGrowthHero.
		_termGrowthHero.term_end_ts += addPeriodHour * JWWW.TIME_VALUE_MILLISECOND_HOUR;
		
		NetworkManager.instance.RequestActionLogTermGrowthHeroRenewal(_termGrowthHero.id, addPeriodHour);
		
		if( _callbackFunctionTermGrowthHero != null )
			_callbackFunctionTermGrowthHero(_callbackArgTermGrowthHero);
	}
	
	void OpenGemShopWindow(object arg)
	{
		PopupManager.instance.Dequeue();
		
		WindowManager.instance.PushWindow<ShopWindow>();
		WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
	}
	
	void CancelOpenGemShopWindow(object arg)
	{
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// Asks which data to keep when an account is linked. The first button passes true to the
	/// callback; the second and close buttons pass false. No ResetData is done, and the callback
	/// stays stored after the answer.
	/// </summary>
	public void AccountLinkedPopup(JWWW.DelegateCallback<bool> callbackFunction)
	{
		_callbackFunctionAccount = callbackFunction;
		
		TwoButtonPopup.InitArguments args	= new TwoButtonPopup.InitArguments();
		args.titleText						= "계정연동";
		args.descText						= "서버에 데이터가 존재합니다. 현재 데이터를 서버 데이터로 교체하시겠습니까?";
		args.resourceType					= BasePopup.ResourceType.NONE;
		
		args.firstButtonText				= "승인";
		args.firstButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(LinkedServerData);
		
		args.secondButtonText				= "취소";
		args.secondButtonClickHandler		= new TwoButtonPopup.ButtonClickDelegate(LinkedCurrentData);
		
		args.closeButtonArg					= null;
		args.closeButtonClilckHandler		= new TwoButtonPopup.ButtonClickDelegate(LinkedCurrentData);
		
		PopupManager.instance.Enqueue<TwoButtonPopup>(args, BasePopup.PopupType.NORMAL);
	}
	
	void LinkedServerData(object arg)
	{
		PopupManager.instance.Dequeue();

		if( _callbackFunctionAccount != null )
			_callbackFunctionAccount(true);
	}
	
	void LinkedCurrentData(object arg)
	{
		PopupManager.instance.Dequeue();

		if( _callbackFunctionAccount != null )
			_callbackFunctionAccount(false);
	}
}
