/*
 * Shows the three guardian queues of one guild fort temple, lets a guild master assign guardian
 * heroes to them, and otherwise only shows the chosen hero's model and stats. Init sets the fort
 * title and builds a recycled hero list on the circular grid. It then selects the first queue and
 * fills the hero and queue labels. Queue clicks go through UpdateInfoByQueueSelect, and list
 * clicks go through OnClickPlaceListButton and PlaceGuildHero, which edit the placement info kept
 * in the player's guild data. Close posts that info to the server when guild data reports a
 * change, and the response callback then either saves or reverts it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Controller;

namespace RenriVo.GUI.Windows
{
	public class GuardianHeroPlaceWindow : BaseSystem.BaseWindow 
	{
		/// <summary>
		/// Passed to Init. selectedBgObject is only used when it is a BgGuildHeroTemple; the town
		/// switch buttons pass null here.
		/// </summary>
		public class InitArguments
		{
			public Player.Bg.BgObject			selectedBgObject;	// maybe null
			public Player.Guild.GuildTownType	guildTownType;
		}

		/// <summary>
		/// The hero whose model is shown. After a selection it holds whatever CreateUIGuardianHero
		/// returned, and DestroyHeroGo is called on it before every new selection so only one model
		/// exists under heroModel.
		/// </summary>
		private Player.Hero.GuardianHeroObject				_selectedGuardianHero;
		/// <summary>
		/// Set only when Init receives a BgGuildHeroTemple, so a town switch keeps the earlier
		/// temple. Close shows its representative guardian's model at the temple's center point.
		/// </summary>
		private Player.Bg.BgGuildHeroTemple					_selectedBgGuildHeroTemple;
		/// <summary>
		/// Current queue. Its int value, 1 to 3, converted to a string is the queue key passed to
		/// guild data.
		/// </summary>
		private QueueButton									_curQueueButton;
		/// <summary>
		/// Fort being edited. Its int value as a string is the temple key for guild data lookups.
		/// </summary>
		private Player.Guild.GuildTownType					_guildTownType;

		/// <summary>
		/// Copy of the player's guardian heroes taken in CreateGuardianListButtons. Grid item
		/// indexes map into this list.
		/// </summary>
		private List<Player.Hero.GuardianHeroObject>		_guardianHeroList			= new List<Player.Hero.GuardianHeroObject>();
		/// <summary>
		/// Only the list items actually created, at most one per visible grid slot.
		/// OnItemChangeHandler rebinds them to other heroes while scrolling, so a hero scrolled out
		/// of view has no handler here.
		/// </summary>
		private List<Components.ListComponentUtility.PlaceListButtonMsgHandler>		_buttonMsgHandlerList		= new List<Components.ListComponentUtility.PlaceListButtonMsgHandler>();

		public UIDraggablePanel				draggablePanel;
		public UICircularGrid				circularGrid;
		public GameObject					heroListComponentPrefab;
		/// <summary>
		/// Parent object passed to CreateUIGuardianHero for the selected hero's model.
		/// </summary>
		public GameObject					heroModel;

		public UILabel						titleLabel;
		public UILabel						nameLabel;
		public UILabel						lvLabel;
		public UILabel						hpLabel;
		public UILabel						damageLabel;
		public UILabel						speedLabel;
		public UILabel						attackTypeLabel;

		public UITexture					firstSkillTexture;		
		public UITexture					secondSkillTexture;		

		public UISlider						expSlider;
		public UILabel						expLabel;

		/// <summary>
		/// Both lists are indexed 0 to 2 for queues FIRST to THIRD, so the index is the queue value
		/// minus one.
		/// </summary>
		public List<UICheckbox>				queueButtons;
		public List<UILabel>				queueNameLabels;

		/// <summary>
		/// beforeSelect and afterSelect are always toggled as opposites depending on whether a hero
		/// is selected.
		/// </summary>
		public GameObject					beforeSelect;			
		public GameObject					afterSelect;			

		/// <summary>
		/// Also called again by the town switch buttons, which rerun base.Init and rebuild the
		/// whole window for the new fort.
		/// </summary>
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			InitArguments initArg = windowInitArg as InitArguments;
			if( null == initArg ) return;

			// The temple's own guardian model is removed while this window is open. Close
			// recreates it from the first filled queue.
			if( initArg.selectedBgObject is Player.Bg.BgGuildHeroTemple )
			{
				_selectedBgGuildHeroTemple = initArg.selectedBgObject as Player.Bg.BgGuildHeroTemple;
				if( _selectedBgGuildHeroTemple.representGuardianHeroObject != null )
				{
					_selectedBgGuildHeroTemple.representGuardianHeroObject.DestroyHeroGo();
					_selectedBgGuildHeroTemple.representGuardianHeroObject = null;
				}
			}

			_guildTownType = initArg.guildTownType;

			string guildFortName = string.Empty;
			// A town type other than the three forts leaves the name empty, and the title is
			// formatted with an empty string.
			switch( _guildTownType )
			{
			case Player.Guild.GuildTownType.FORT_A:
				guildFortName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA);
				break;
			case Player.Guild.GuildTownType.FORT_B:
				guildFortName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB);
				break;
			case Player.Guild.GuildTownType.FORT_C:
				guildFortName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC);
				break;
			}

			this.titleLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildFortTemple_FortTitle ), guildFortName );

			// The list must be built first, because selecting the first queue searches
			// _buttonMsgHandlerList to highlight the placed hero.
			CreateGuardianListButtons();
			OnClickFirstQueueButton();
			SetHeroInfoUi();
			UpdateQueueInfo();

			var guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;
			var guildWarState = Main.instance.guildDataManager.guildWarStatus;
			var isMyGuildGuildWar = guildWarGuildStatus != Player.Guild.GuildWarGuildStatus.STANDARD;
			var isApplyWar = (guildWarState == Player.Guild.GuildWarStatus.WAR1 || guildWarState == Player.Guild.GuildWarStatus.WAR2);
			var isMaster = Main.instance.myPlayerDataManager.playerData.basicData.isMaster;

			// For a master this is exactly the case that OnClickPlaceListButton sends to the
			// view-only path: the guild's war status is STANDARD while the war state is WAR1 or
			// WAR2. The message shows for 5 seconds.
			if( isMaster == true && isMyGuildGuildWar == false && isApplyWar == true )
			{
				NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.ServerError_GuildGuardianOnGuildWar ), 5f );
			}
		}

		/// <summary>
		/// Clears the tracked lists and the grid's children, then creates only as many items as the
		/// grid can show. For example, with 12 heroes and 5 slots, 5 items are created and the grid
		/// is told there are 12 entries. With 3 heroes and 5 slots, only 3 items are created.
		/// </summary>
		private void CreateGuardianListButtons()
		{
			_guardianHeroList.Clear();
			_buttonMsgHandlerList.Clear();

			Base.RenriVoUtility.DeleteChildObject( this.circularGrid.gameObject, true );

			_guardianHeroList = new List<Player.Hero.GuardianHeroObject>( Main.instance.myPlayerDataManager.playerData.heroData.guardianHeroObjects );

			int maxObjectCount = this.circularGrid.GetMaxObjectCountIndPanel();

			if( _guardianHeroList.Count <= maxObjectCount )
			{
				maxObjectCount = _guardianHeroList.Count;
			}
			

			for( int i = 0; i < maxObjectCount; ++i )
			{
				GameObject listComponentGo = GameObject.Instantiate( heroListComponentPrefab ) as GameObject;
				Components.ListComponentUtility.PlaceListButtonMsgHandler listComponent = listComponentGo.AddComponent<Components.ListComponentUtility.PlaceListButtonMsgHandler>();
				listComponent.transform.parent = circularGrid.transform;
				listComponent.transform.localScale = Vector3.one;
				listComponent.transform.localPosition = Vector3.zero;

				// An item whose Init returns false is destroyed at once and never tracked, so no
				// highlight or place update reaches it.
				if ( listComponent.Init(_guardianHeroList[ i ], this.circularGrid, _selectedGuardianHero, OnClickPlaceListButton) == true )
				{
					_buttonMsgHandlerList.Add( listComponent );
				}
				else
				{
					GameObject.Destroy(listComponentGo);
					listComponentGo = null;
				}
			}

			// The handler is set before arranging, so the grid can bind items to indexes during
			// ArrangeChildObjects.
			circularGrid.onItemChangeHandler = OnItemChangeHandler;
			circularGrid.ArrangeChildObjects( _guardianHeroList.Count, true );
		}

		/// <summary>
		/// Turns off the selected effect on every tracked list item. Callers then turn it on for
		/// the one item they want.
		/// </summary>
		private void InitGuardianListButtons()
		{
			foreach( Components.ListComponentUtility.PlaceListButtonMsgHandler handler in _buttonMsgHandlerList )
			{
				handler.heroListComponent.selectedEffectGo.SetActive(false);
			}
		}

		/// <summary>
		/// Discards the preview model, posts placements only if guild data marks them changed, then
		/// restores a representative guardian on the temple.
		/// </summary>
		public override void Close ()
		{
			base.Close ();

			if( _selectedGuardianHero != null && _selectedGuardianHero.heroObjectGo != null )
			{
				_selectedGuardianHero.DestroyHeroGo();
				_selectedGuardianHero = null;
			}

			Player.Guild.GuildData							guildData		= Main.instance.myPlayerDataManager.playerData.guildData;
			Player.Hero.HeroData heroData			= Main.instance.myPlayerDataManager.playerData.heroData;

			// Post Server Data
			if( guildData.isPlacedInfoChanged == true )
			{
				// The request is asynchronous. Whether the placement is kept or rolled back is
				// decided later in ResponseGuildTownGuardianPlaceTo.
				Manager.NetworkManager.instance.RequestGuildTownGuardianPlaceTo( ResponseGuildTownGuardianPlaceTo, guildData.guardianPlaceInfoList );
			}

			// The queue data here is looked up with the town type held by guildController.
			Dictionary<string, string> queueData = guildData.GetQueueInfo( ((int)Main.instance.guildController.townType).ToString() );
			if( queueData != null )
			{
				// Scans keys "1" to "3" and stops at the first one present. For example, with only
				// "2" and "3" filled, the guardian from "2" is used. When that guardian's
				// compHeroObject is already set, no model is created but the loop still stops.
				for( int i = 1; i < 4; ++i )
				{
					if( queueData.ContainsKey( i.ToString() ) == true )
					{
						Player.Hero.GuardianHeroObject guardian = heroData.GetGuardianHeroObjectByHeroID( queueData[ i.ToString() ] );
						if( guardian.compHeroObject == null )
						{
							_selectedBgGuildHeroTemple.representGuardianHeroObject = guardian;
							guardian.CreateHeroGo( _selectedBgGuildHeroTemple.compBgObject.centerPoint );
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// On error, shows the server error and calls RevertGuardianPlaceInfo. On success, shows a
		/// 5 second message and calls SaveGuardianPlaceInfo.
		/// </summary>
		private void ResponseGuildTownGuardianPlaceTo( ServerErrorType errorType, Dictionary<string, object> dic )
		{
			if( errorType != ServerErrorType.NONE )
			{
				Manager.NetworkManager.instance.ShowSystemMessageServerError( errorType );
				Main.instance.myPlayerDataManager.playerData.guildData.RevertGuardianPlaceInfo();
			}
			else
			{
				NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.SystemMessage_TempleDeployComplete ), 5f );
				Main.instance.myPlayerDataManager.playerData.guildData.SaveGuardianPlaceInfo();
			}
		}

		public override void BackButton()
		{
			base.BackButton();
		}

		/// <summary>
		/// Grid callback used when an item is reused for another index. It rebinds the item with
		/// the current selection. Indexes past the end of the list return false and leave the item
		/// unbound.
		/// </summary>
		private bool OnItemChangeHandler( GameObject obj, int index )
		{
			if( index < _guardianHeroList.Count )
			{
				Components.ListComponentUtility.PlaceListButtonMsgHandler listComponent = obj.GetComponent<Components.ListComponentUtility.PlaceListButtonMsgHandler>();
				listComponent.Init( _guardianHeroList[ index ], this.circularGrid, _selectedGuardianHero, OnClickPlaceListButton );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Does nothing without a selection, so the labels keep their previous text. Callers hide
		/// afterSelect in that case.
		/// </summary>
		private void SetHeroInfoUi()
		{
			if( _selectedGuardianHero == null ) return;


			Player.Hero.HeroProductTable heroProductTable = _selectedGuardianHero.heroProductTable;

			nameLabel.text = heroProductTable.name;
			lvLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.HeroManageWindow_HeroLevel ), heroProductTable.level, _selectedGuardianHero.maxLevel );

			if( _selectedGuardianHero.isMaxLevel ) 
			{
				expSlider.sliderValue		= 1f;
				expLabel.text				= "MAX";
			}
			else
			{
				expSlider.sliderValue		= Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCurrentExpPercentage( _selectedGuardianHero );
				// Shows the fraction as a percent truncated to two decimals. For example, 0.12345
				// times 10000 is 1234.5, floored to 1234, divided by 100 gives "12.34%".
				expLabel.text				= string.Format( "{0}%", Mathf.Floor( expSlider.sliderValue * 10000f ) / 100f );
			}

			// An attack range above 1 counts as ranged and anything else as melee. Any nonzero
			// splash range counts as splash damage.
			string attackTypeRange = heroProductTable.attackRange > 1f ? LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.TroopInfo_AttackType_Range ) : LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.TroopInfo_AttackType_Melee );
			string attackTypeSplash = heroProductTable.splashDamageRange != 0 ? LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.InfoWindow_TypeSplash ) : LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.InfoWindow_TypeSingle );
			attackTypeLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.HeroManageWindow_HeroAttackType ), attackTypeRange, attackTypeSplash );

			hpLabel.text			= string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.HeroManageWindow_HeroHp ), heroProductTable.hp );
			damageLabel.text		= string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.HeroManageWindow_HeroDamage ), heroProductTable.attackDamage );
			speedLabel.text			= string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.HeroManageWindow_HeroSpeed ), heroProductTable.movementSpeed );
			
			// A missing skill hides the icon's parent object instead of leaving an old icon
			// visible.
			if(  _selectedGuardianHero.currentHeroActiveSkillTable != null )
			{
				this.firstSkillTexture.transform.parent.gameObject.SetActive( true );
				this.firstSkillTexture.mainTexture						= _selectedGuardianHero.currentHeroActiveSkillTable.iconTexture;
			}
			else
			{
				this.firstSkillTexture.transform.parent.gameObject.SetActive( false );
			}

			if( _selectedGuardianHero.currentHeroPassiveSkillTable != null )
			{
				this.secondSkillTexture.transform.parent.gameObject.SetActive( true );
				this.secondSkillTexture.mainTexture						= _selectedGuardianHero.currentHeroPassiveSkillTable.iconTexture;
			}
			else
			{
				this.secondSkillTexture.transform.parent.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Shows the guardian placed in the current queue of the current fort. It destroys the old
		/// model first, so the selection is null unless a match is found.
		/// </summary>
		private void UpdateInfoByQueueSelect()
		{
			if( _selectedGuardianHero != null )
			{
				_selectedGuardianHero.DestroyHeroGo();
				_selectedGuardianHero = null;
			}

			Player.Guild.GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;
			string guardianId = guildData.GetGuardianPlaceInfo( ((int)this._guildTownType).ToString(), ((int)this._curQueueButton).ToString() );
			// When an id is stored but no hero in _guardianHeroList has it, nothing is selected
			// and the highlights are left as they were.
			if( guardianId != null )
			{
				foreach( Player.Hero.GuardianHeroObject guardian in this._guardianHeroList )
				{
					if( guardian.id == guardianId )
					{
						foreach( Components.ListComponentUtility.PlaceListButtonMsgHandler handler in this._buttonMsgHandlerList )
						{
                            // Highlights only the item for the placed hero and clears the rest. A
                            // hero without a created item gets no highlight.
                            if( handler.buttonHeroObject.id == guardian.id )
							{
								handler.heroListComponent.selectedEffectGo.gameObject.SetActive(true);
							}
							else
							{
								handler.heroListComponent.selectedEffectGo.gameObject.SetActive(false);
							}
						}
						this._selectedGuardianHero = guardian;

						Player.Hero.HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
						this._selectedGuardianHero = heroData.CreateUIGuardianHero(this.heroModel, this._selectedGuardianHero.heroProductTable, this._selectedGuardianHero.id);
					}
				}
			}
			else
			{
				// No guardian is placed in this queue, so every highlight is cleared.
				InitGuardianListButtons();
			}

			beforeSelect.SetActive( _selectedGuardianHero == null );
			afterSelect.SetActive( _selectedGuardianHero != null );

			SetHeroInfoUi();
		}

		/// <summary>
		/// Writes one label per queue. A queue with a stored id gets that guardian's name, and any
		/// other queue gets the localized empty text. For example, data with keys "1" and "3" gives
		/// a name, Empty, and a name. With no data for the fort, all three labels show Empty.
		/// </summary>
		private void UpdateQueueInfo()
		{
			Player.Hero.HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
			Player.Guild.GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;

			Dictionary<string, string> queueData = guildData.GetQueueInfo( ((int)this._guildTownType).ToString() );
			if( queueData != null )
			{
				for( int i = 1; i < 4; ++i )
				{
					if( queueData.ContainsKey( i.ToString() ) == true )
					{
						string guhrdianId = queueData[ i.ToString() ];
						Player.Hero.GuardianHeroObject guardian = heroData.GetGuardianHeroObjectById( guhrdianId );
						queueNameLabels[i-1].text = guardian.heroName;
					}
					else
					{
						queueNameLabels[i-1].text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildFortTemple_Empty );
					}
				}
			}
			else
			{
				for( int i = 1; i < 4; ++i )
				{
					queueNameLabels[ i-1 ].text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildFortTemple_Empty );
				}
			}
		}

		/// <summary>
		/// Yes handler of the move confirmation popup. arg is the list item set as firstButtonArg.
		/// It places the hero in the current queue, shows it like a direct placement, and then
		/// dequeues the popup.
		/// </summary>
		private void ProceedPlaceGuardianHero( object arg )
		{
			Components.ListComponentUtility.PlaceListButtonMsgHandler targetHandler = arg as Components.ListComponentUtility.PlaceListButtonMsgHandler;
			if( targetHandler == null ) return;

			if( _selectedGuardianHero != null )
			{
				_selectedGuardianHero.DestroyHeroGo();
				_selectedGuardianHero = null;
			}
			
			_selectedGuardianHero = targetHandler.buttonHeroObject as Player.Hero.GuardianHeroObject;
			if( _selectedGuardianHero == null )
			{
				return;
			}

			PlaceGuildHero( ((int)this._guildTownType).ToString(), ((int)this._curQueueButton).ToString(), _selectedGuardianHero, targetHandler );
			
			InitGuardianListButtons();
			targetHandler.heroListComponent.selectedEffectGo.SetActive( true );
			
			Player.Hero.HeroData _heroData = Main.instance.myPlayerDataManager.playerData.heroData;
			_selectedGuardianHero = _heroData.CreateUIGuardianHero(this.heroModel, _selectedGuardianHero.heroProductTable, _selectedGuardianHero.id);
			
			beforeSelect.SetActive( _selectedGuardianHero == null );
			afterSelect.SetActive( _selectedGuardianHero != null );
			
			SetHeroInfoUi();
			UpdateQueueInfo();

			BaseSystem.PopupManager.instance.Dequeue();		
		}
		/// <summary>
		/// No handler of the confirmation popup. It only dequeues the popup, so placement and
		/// selection stay unchanged.
		/// </summary>
		private void CancelPlaceGuardianHero( object arg )
		{
			BaseSystem.PopupManager.instance.Dequeue();		
		}

		/// <summary>
		/// Placement is edited only by a master whose guild is already in a guild war state or when
		/// the war state is neither WAR1 nor WAR2. Every other case falls through to only selecting
		/// and showing the hero.
		/// </summary>
		private void OnClickPlaceListButton( Components.ListComponentUtility.PlaceListButtonMsgHandler handler )
		{
			if( handler == null ) return;


			var guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;
			var guildWarState = Main.instance.guildDataManager.guildWarStatus;
			var isMyGuildGuildWar = guildWarGuildStatus != Player.Guild.GuildWarGuildStatus.STANDARD;
			var isApplyWar = (guildWarState == Player.Guild.GuildWarStatus.WAR1 || guildWarState == Player.Guild.GuildWarStatus.WAR2);
			var isMaster = Main.instance.myPlayerDataManager.playerData.basicData.isMaster;


			// Three cases for an allowed master. A hero already in this temple and queue is
			// removed from it. A hero placed elsewhere needs confirmation through the popup. An
			// unplaced hero is placed at once.
			if ( isMaster == true && ( isMyGuildGuildWar == true || isApplyWar == false ) )
			{
				// Checking a Same Guardian at Other Queue In This Temple
				// Then Remove It From the Temple
				Player.Hero.GuardianHeroObject targetHero = handler.buttonHeroObject as Player.Hero.GuardianHeroObject;
				if( targetHero == null ) return;


				Player.Guild.GuildData							guildData		= Main.instance.myPlayerDataManager.playerData.guildData;
				if( guildData.IsGuardianInSamePlace( ((int)this._guildTownType).ToString(), ((int)this._curQueueButton).ToString(), targetHero.id ) == true  )
				{
					if( _selectedGuardianHero != null && _selectedGuardianHero.heroObjectGo != null )
					{
						_selectedGuardianHero.DestroyHeroGo();
						_selectedGuardianHero = null;
					}

					// Placement is cleared both in guild data and on the hero's own indexes.
					// UpdatePlaceInfo and UpdateQueueInfo then show the queue as empty.
					guildData.RemoveGuardianPlaceInfo( targetHero.id );
					targetHero.currentBgGuardinHeroTempleIndex			= null;
					targetHero.currentGuardianHeroQueueIndex			= null;

					handler.heroListComponent.selectedEffectGo.SetActive( false );
					handler.UpdatePlaceInfo();
					UpdateQueueInfo();
				}
				else if( guildData.IsGuardianPlacedByUid(targetHero.id) == true )
				{
					Popup.TwoButtonPopup.InitArguments param = new Popup.TwoButtonPopup.InitArguments();
					{
						param.titleText = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildFortTemple_BasicTitle );
						param.descText = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildFortTemple_SaveConfirm );
						param.resourceType = BaseSystem.BasePopup.ResourceType.NONE;
						param.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_Yes );
						param.firstButtonArg = handler;
						param.firstButtonClickHandler = ProceedPlaceGuardianHero;
						param.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_No );
						param.secondButtonArg = null;
						param.secondButtonClickHandler = CancelPlaceGuardianHero;
					}
					
					BaseSystem.PopupManager.instance.Enqueue<Popup.TwoButtonPopup> (param, BaseSystem.BasePopup.PopupType.NORMAL);
				}
				else
				{
					// Placement happens before the selection change. PlaceGuildHero only edits
					// data and item place info, so the model and labels are set up afterwards.
					PlaceGuildHero( ((int)this._guildTownType).ToString(), ((int)this._curQueueButton).ToString(), targetHero, handler );

					if( _selectedGuardianHero != null && _selectedGuardianHero.heroObjectGo != null )
					{
						_selectedGuardianHero.DestroyHeroGo();
						_selectedGuardianHero = null;
					}

					_selectedGuardianHero = handler.buttonHeroObject as Player.Hero.GuardianHeroObject;
					if( _selectedGuardianHero == null )
					{
						return;
					}

					InitGuardianListButtons();
					handler.heroListComponent.selectedEffectGo.SetActive( true );

					Player.Hero.HeroData _heroData = Main.instance.myPlayerDataManager.playerData.heroData;
					_selectedGuardianHero = _heroData.CreateUIGuardianHero(this.heroModel, _selectedGuardianHero.heroProductTable, _selectedGuardianHero.id);

					beforeSelect.SetActive( _selectedGuardianHero == null );
					afterSelect.SetActive( _selectedGuardianHero != null );

					SetHeroInfoUi();
					UpdateQueueInfo();
				}

				return;
			}

			// View-only path. Placement data is untouched, but the queue labels are still
			// refreshed.
			if( _selectedGuardianHero != null && _selectedGuardianHero.heroObjectGo != null )
			{
				_selectedGuardianHero.DestroyHeroGo();
				_selectedGuardianHero = null;
			}

			_selectedGuardianHero = handler.buttonHeroObject as Player.Hero.GuardianHeroObject;
			if( _selectedGuardianHero == null )
			{
				return;
			}

			InitGuardianListButtons();
			handler.heroListComponent.selectedEffectGo.SetActive( true );

			Player.Hero.HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
			_selectedGuardianHero = heroData.CreateUIGuardianHero(this.heroModel, _selectedGuardianHero.heroProductTable, _selectedGuardianHero.id);

			beforeSelect.SetActive( _selectedGuardianHero == null );
			afterSelect.SetActive( _selectedGuardianHero != null );

			SetHeroInfoUi();
			UpdateQueueInfo();
		}
		/// <summary>
		/// Puts targetGuardian into the given temple and queue, keyed by the int values of the
		/// enums as strings. If the queue already held a guardian, that hero's indexes are cleared
		/// first and its tracked item is refreshed. For example, if queue "2" of a temple holds h7
		/// and h9 is placed, h7's indexes become null, h9 gets that temple and "2", and guild data
		/// stores h9 for that key.
		/// </summary>
		private void PlaceGuildHero( string templeIndex, string queueIndex, Player.Hero.GuardianHeroObject targetGuardian, Components.ListComponentUtility.PlaceListButtonMsgHandler targetHandler )
		{
			Player.Guild.GuildData							guildData		= Main.instance.myPlayerDataManager.playerData.guildData;
			Player.Hero.HeroData heroData			= Main.instance.myPlayerDataManager.playerData.heroData;

			if( targetGuardian != null )
			{
				string oldGuardianHeroId = guildData.GetGuardianPlaceInfo( templeIndex, queueIndex );
				if( string.IsNullOrEmpty( oldGuardianHeroId ) == false )
				{
					Player.Hero.GuardianHeroObject oldGuardianHeroObject = heroData.GetGuardianHeroObjectByHeroID(oldGuardianHeroId);
					oldGuardianHeroObject.currentBgGuardinHeroTempleIndex		= null;
					oldGuardianHeroObject.currentGuardianHeroQueueIndex			= null;
					
					foreach( Components.ListComponentUtility.PlaceListButtonMsgHandler handler in _buttonMsgHandlerList )
					{
						if( handler.buttonHeroObject.id == oldGuardianHeroId )
						{
							handler.UpdatePlaceInfo();
						}
					}
				}
				
				targetGuardian.currentBgGuardinHeroTempleIndex			= templeIndex;
				targetGuardian.currentGuardianHeroQueueIndex			= queueIndex;
				
				targetHandler.UpdatePlaceInfo();

				guildData.SetGuardianPlaceInfo( templeIndex, queueIndex, targetGuardian.id );
			}
		}

		#region UI Button Event
		/// <summary>
		/// FIRST starts at 1 so SECOND and THIRD are 2 and 3, matching the queue keys "1" to "3"
		/// used by guild data. LENGTH is 4.
		/// </summary>
		[Beebyte.Obfuscator.SkipAttribute()]
		public enum QueueButton
		{
			FIRST = 1,
			SECOND,
			THIRD,

			LENGTH,
		}

		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickCloseButton()
		{
			// Closes this window through the window stack. Close then handles posting placements.
			BaseSystem.WindowManager.instance.PopWindow();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickGuardianHeroManageButton()
		{
			// Opens the guardian manage window for the selected hero's id. It does nothing when no
			// hero is selected.
			if( _selectedGuardianHero != null )
			{
				GuardianHeroManageWindow.InitArgument initArg		= new GuardianHeroManageWindow.InitArgument();
				initArg.selectedGuardianObjectId					= _selectedGuardianHero.id;
									
				BaseSystem.WindowManager.instance.PushWindow<GuardianHeroManageWindow>( initArg );
			}
		}

		// Queue Click Event
		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickFirstQueueButton()
		{
			// Each queue button checks its checkbox, stores the queue, and reloads the selection
			// from guild data for that queue.
			this.queueButtons[ 0 ].isChecked		= true;
			this._curQueueButton					= QueueButton.FIRST;

			UpdateInfoByQueueSelect();
		}
		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickSecondQueueButton()
		{
			this.queueButtons[ 1 ].isChecked		= true;
			this._curQueueButton					= QueueButton.SECOND;

			UpdateInfoByQueueSelect();
		}
		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickThirdQueueButton()
		{
			this.queueButtons[ 2 ].isChecked		= true;
			this._curQueueButton					= QueueButton.THIRD;

			UpdateInfoByQueueSelect();
		}
		// Guild Town Change Event
		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickPrevGuildTownButton()
		{
			// Stepping below FORT_A wraps to FORT_C. Init then rebuilds the window with a null
			// temple object, so the stored temple is kept.
			this._guildTownType						= this._guildTownType - 1;

			if( this._guildTownType < Player.Guild.GuildTownType.FORT_A ) this._guildTownType = Player.Guild.GuildTownType.FORT_C;
			
			InitArguments initArg					= new InitArguments();
			initArg.guildTownType					= this._guildTownType;
			initArg.selectedBgObject				= null;

			Init( initArg );
		}
		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickNextGuildTownButton()
		{
			// Stepping above FORT_C wraps to FORT_A, then the window is rebuilt the same way as
			// for the previous button.
			this._guildTownType						= this._guildTownType + 1;

			if( this._guildTownType > Player.Guild.GuildTownType.FORT_C ) this._guildTownType = Player.Guild.GuildTownType.FORT_A;
			
			InitArguments initArg					= new InitArguments();
			initArg.guildTownType					= this._guildTownType;
			initArg.selectedBgObject				= null;
			
			Init( initArg );
		}

		// Open Skill Tooltip
		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickFirstSkillButton()
		{
			// Shows the skill's name and description on two lines in a tooltip, only when the hero
			// has that skill.
			if( _selectedGuardianHero.currentHeroActiveSkillTable != null )
			{
				Player.Skill.SkillCommonTable commonData = _selectedGuardianHero.currentHeroActiveSkillTable;
				ShowTooltip( string.Format( "{0}\n{1}", commonData.name, commonData.desc ) );
			}
		}
		[Beebyte.Obfuscator.SkipRenameAttribute()]
		private void OnClickSecondSkillButton()
		{
			if( _selectedGuardianHero.currentHeroPassiveSkillTable != null )
			{
				Player.Skill.SkillCommonTable commonData = _selectedGuardianHero.currentHeroPassiveSkillTable;
				ShowTooltip( string.Format( "{0}\n{1}", commonData.name, commonData.desc ) );
			}
		}

		private void ShowTooltip( string tooltipText )
		{
			// All tooltips in this window use the top left pivot.
			BaseSystem.Tooltip.ShowTooltip( tooltipText, BaseSystem.Tooltip.TooltipPivot.TOP_LEFT );
		}

		#endregion UI Button Event
	}
}
