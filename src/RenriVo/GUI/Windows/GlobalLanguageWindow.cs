/*
 * Shows a two-tab window for choosing the display language or the player's country. The language
 * tab rebuilds a plain grid from GlobalLanguageTable. After a confirmation popup, it saves the
 * chosen code to PlayerPrefs and reloads the game. The country tab creates only as many item
 * objects as the circular grid's panel can show, then recycles them through OnItemChangeHandler,
 * which reads from _recordList; search refills that list in place with name matches. Choosing a
 * country stores the before and after codes in fields, compares the last change time with the
 * server's current month, and on a successful response tracks the change, closes the window and
 * reloads.
 */
using Player.Language;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
	public class GlobalLanguageWindow : BaseWindow
	{
		public UICheckbox languageTabButton;
		public UICheckbox nationalityTabButton;
		
		public GameObject languageTabGo;
		public GameObject nationalityTabGo;

		public UIGrid languageGrid;
		public GameObject languageDraggablePanel;
		public GameObject languageListComponent;

		public UICircularGrid nationalityGrid;
		public GameObject nationalityDraggablePanel;
		public GameObject nationalityComponentPrefab;

		public UILabel nationalityInputLabel;

		/// <summary>
		/// Backing list for the circular grid. OnItemChangeHandler indexes into it, so clearing or
		/// replacing it changes what recycled items show. It starts empty, so until the country tab
		/// opens every index is out of range.
		/// </summary>
		private List<CountryCodeTableRecord> _recordList = new List<CountryCodeTableRecord>();

		/// <summary>
		/// Set when the confirmation popup opens and read only by ResponseCountryCodeChange for
		/// tracking. Opening the popup for another country overwrites both values.
		/// </summary>
		private string _countryCodeBeforeChange = string.Empty;
		private string _countryCodeAfterChange = string.Empty;

		public override void Init( object windowInitArg )
		{
			base.Init( windowInitArg );
			// Cleared on each open so a tracking call cannot carry codes from an earlier opening
			// of the window.
			_countryCodeBeforeChange = string.Empty;
			_countryCodeAfterChange = string.Empty;

			// 언어 부터 디폴트 설정.
			OnClickLanguageTabButton();
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// Coroutine that rebuilds one LanguageListComponent per GlobalLanguageTable entry, in
		/// dictionary enumeration order, and lets the grid sort them one frame later.
		/// </summary>
		private IEnumerator CreateLanguageList()
		{
			// 자식 개체 다 지우고
			RenriVoUtility.DeleteChildObject( languageGrid.gameObject );

			// 언어 수만큼 오브젝트 생성
			foreach( KeyValuePair<string, GlobalLanguageInfoTable> table in GlobalLanguageTable.instance.globalLanguageInfoTables )
			{
				GlobalLanguageInfoTable infoTable = table.Value;
				var languageComponentGo = (GameObject)Instantiate( languageListComponent );
				var languageComponent = languageComponentGo.GetComponent<LanguageListComponent>();
				// Two Init overloads: the first binds the row to its table entry, and the second
				// routes the row's click back to OnClickLanguageHandler.
				languageComponent.Init( infoTable );
				languageComponent.Init( OnClickLanguageHandler );
				
				// Assigning transform.parent keeps the world transform, so position and scale are
				// reset afterwards to place the row in grid space.
				languageComponent.transform.parent = languageGrid.transform;
				languageComponent.transform.localPosition = Vector3.zero;
				languageComponent.transform.localScale = Vector3.one;
			}

			// 한 프레임 대기 후 정렬
			yield return null;

			// 언어 개수가 적기 때문에 grid 를 이용한 정렬 처리함.
			languageGrid.repositionNow = true;

			// 스크롤을 맨 위로
			languageDraggablePanel.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Creates min(panel capacity, record count) items. For example, a panel that holds 12 rows
		/// with 240 records gets 12 objects, and the circular grid shows the rest by calling
		/// OnItemChangeHandler as it scrolls. An empty list creates nothing.
		/// </summary>
		private IEnumerator CreateNationalityList( List<CountryCodeTableRecord> recordList )
		{
			// 자식 개체 다 지우고
			RenriVoUtility.DeleteChildObject( nationalityGrid.gameObject );

			GameObject nationalityComponentGo = null;

			// 현재 오브젝트 풀이 최대로 사용하는 원본 개체 수보다 아이템 개체 수가 더 적은지 판단합니다
			int maxObjectCount = Mathf.Min( nationalityGrid.GetMaxObjectCountIndPanel(), recordList.Count );

			// 원본 개체 수 만큼 생성합니다
			for( int i = 0 ; i < maxObjectCount ; i++ )
			{
				// Item i starts with record i, but later contents come from _recordList through
				// the handler, which is why callers pass _recordList itself.
				var record = recordList[i];

				nationalityComponentGo = (GameObject)Instantiate( nationalityComponentPrefab );
				var component = nationalityComponentGo.GetComponent<NationalityListComponent>();

				// component is null
				if( component == null )
				{
					// destroy temporary
					Destroy( nationalityComponentGo );
				}
				else
				{
					component.Init( record );
					nationalityComponentGo.transform.parent = nationalityGrid.transform;
					nationalityComponentGo.transform.localPosition = Vector3.zero;
					nationalityComponentGo.transform.localScale = Vector3.one;
				}
			}

			// 한 프레임 대기 후 정렬
			yield return null;
			
			// 국가 개수는 많이 때문에 circular grid 을 이용한 정렬.
			// set item change handler
			nationalityGrid.onItemChangeHandler = OnItemChangeHandler;

			// arrange the position of the child objects
			nationalityGrid.ArrangeChildObjects( 0 );
		}

		#region Language

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickLanguageTabButton()
		{
			// 탭 처리
			languageTabButton.isChecked = true;
			nationalityTabButton.isChecked = false;

			languageTabGo.SetActive( true );
			nationalityTabGo.SetActive( false );

			// The language list is rebuilt from scratch on every switch to this tab rather than
			// kept.
			StartCoroutine( CreateLanguageList() );
		}

		/// <summary>
		/// An identical language code only shows a five-second notice. Otherwise a confirm/cancel
		/// popup is queued whose confirm button carries the enum code as firstButtonArg, which
		/// ChangeLanguage unboxes.
		/// </summary>
		private void OnClickLanguageHandler( LocalizationTable.LanguageCodeType languageCode )
		{
			// 같은 언어면 요청하지 않음
			if( LocalizationTable.instance.languageCode == languageCode )
			{
				NguiController.instance.SystemMessage( LocalizationTable.instance.GetString( LocalizationType.SystemMessage_SameLanguage ), 5f );
				return;
			}

			// The name lookup is keyed by the enum member's ToString() text.
			string languageName = Player.Language.GlobalLanguageTable.instance.GetLanguageNameByLanguageCode( languageCode.ToString() );
			TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString( LocalizationType.GlobalLanguagePopupYesNo_Title );
			args.descText = string.Format( LocalizationTable.instance.GetString( LocalizationType.GlobalLanguagePopupYesNo_Desc ), languageName );
			args.resourceType = BasePopup.ResourceType.NONE;
			args.firstButtonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Confirm );
			args.firstButtonArg = languageCode;
			args.firstButtonClickHandler = ChangeLanguage;
			args.secondButtonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Cancel );
			args.secondButtonClickHandler = ClosePopup;

			PopupManager.instance.Enqueue<TwoButtonPopup>( args );
		}

		/// <summary>
		/// Persists the code under the PlayerPrefs key "LanguageCode", then reloads. When action
		/// logging is on, pending log data is synced first and Reload runs in the sync's completion
		/// callback; otherwise Reload runs at once. The cast expects the boxed LanguageCodeType set
		/// by OnClickLanguageHandler.
		/// </summary>
		private void ChangeLanguage( object arg )
		{
			var code = (LocalizationTable.LanguageCodeType)arg;

			PlayerPrefs.SetString( "LanguageCode", code.ToString() );

			if( NetworkManager.instance.isActionLog )
			{
				NetworkManager.instance.SyncActionLogData( ( item ) => {
					Main.instance.Reload();
				}, true, false, true );
			}
			else
			{
				Main.instance.Reload();
			}
		}

		/// <summary>
		/// Only removes the popup; the current language is left unchanged.
		/// </summary>
		private void ClosePopup( object arg )
		{
			PopupManager.instance.Dequeue();
		}

		#endregion

		#region Nationality

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickNationalityTabButton()
		{
			// 탭 처리
			languageTabButton.isChecked = false;
			nationalityTabButton.isChecked = true;

			languageTabGo.SetActive( false );
			nationalityTabGo.SetActive( true );

			// 기본 텍스트 설정
			nationalityInputLabel.text = LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_SearchInput );
			// Resets _recordList to every country record, discarding any earlier search filter.
			_recordList = CountryCodeTable.instance.countryCodeRecordList.Values.ToList();
			StartCoroutine( CreateNationalityList( _recordList ) );
		}

		/// <summary>
		/// Does a case-insensitive substring match of each country name against the input label
		/// text. _recordList is cleared and refilled in place, so the grid handler sees the
		/// filtered list.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickSearchButton()
		{
			_recordList.Clear();
			for( int i = 0 ; i < CountryCodeTable.instance.countryCodeRecordList.Values.ToList().Count ; i++ )
			{
				var record = CountryCodeTable.instance.countryCodeRecordList.Values.ToList()[i];
				if( record.name.ToLower().Contains( nationalityInputLabel.text.ToLower() ) )
				{
					_recordList.Add( record );
				}
			}

			StartCoroutine( CreateNationalityList( _recordList ) );

			// 검색 결과
			if( _recordList.Count > 0 )
			{
				NguiController.instance.SystemMessage( LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_SearchResult ), 5f );
			}
			else
			{
				NguiController.instance.SystemMessage( LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_SearchNotFound ), 5f );
			}
		}
		
		/// <summary>
		/// The circular grid calls this to rebind a recycled item to a data index. For an index
		/// past the end of _recordList (e.g. index 5 with 5 records) it leaves the object untouched
		/// and returns false to report that no record exists for that slot.
		/// </summary>
		private bool OnItemChangeHandler( GameObject go, int index )
		{
			if( index < _recordList.Count )
			{
				go.GetComponent<NationalityListComponent>().Init( _recordList[index] );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares the picked record's code with the player's stored country, and identical codes
		/// only show a notice. Otherwise it saves both codes for the later tracking call and queues
		/// a confirm popup. The popup's confirm argument is the clicked component, which
		/// OnClickConfirmCountryCodeChange reads back.
		/// </summary>
		public void OnClickNationalityButton( NationalityListComponent component )
		{
			var currentCountryCode = Main.instance.myPlayerDataManager.playerData.basicData.countryCode;
			var requestCountryCode = component.record.code;

			if( currentCountryCode == requestCountryCode )
			{
				NguiController.instance.SystemMessage( LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_CantChangeToSameCountry ), 5f );
			}
			else
			{
				_countryCodeBeforeChange = currentCountryCode;
				_countryCodeAfterChange = requestCountryCode;

				TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
				args.titleText = LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_PopupTitle );
				args.descText = string.Format( LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_PopupDesc ), component.record.name );
				args.resourceType = BasePopup.ResourceType.NONE;
				args.firstButtonArg = component;
				args.firstButtonClickHandler = OnClickConfirmCountryCodeChange;
				args.firstButtonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Confirm );
				args.secondButtonArg = null;
				args.secondButtonClickHandler = delegate ( object arg )
				{
					PopupManager.instance.Dequeue();
				};
				args.secondButtonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Cancel );
				PopupManager.instance.Enqueue<TwoButtonPopup>( args );
			}
		}

		/// <summary>
		/// Ignores any argument that isn't a NationalityListComponent. The request is sent only
		/// when the server's current local year is later than the last change year, or the current
		/// month number is later than the last change month. For example, a last change in month 3
		/// with current month 5 sends it; both in month 5 shows the change notice instead.
		/// </summary>
		private void OnClickConfirmCountryCodeChange( object arg )
		{
			if( !( arg is NationalityListComponent ) )
			{
				return;
			}

			var component = arg as NationalityListComponent;

			long lastCountryCodeUpdateLocalTime = Main.instance.myPlayerDataManager.playerData.basicData.countryChangedTime;
			DateTime lastChangeTime = JWWW.ServerTimestamp.GetLocalTime( lastCountryCodeUpdateLocalTime );
			int lastUpdateYear = lastChangeTime.Year;
			int lastUpdateMonth = lastChangeTime.Month;

			DateTime currentTime = JWWW.instance.serverTimestamp.GetCurrentServerTimeToLocalTime();
			int year = currentTime.Year;
			int month = currentTime.Month;

			// 년도가 지나간 경우
			if( lastUpdateYear < year )
			{
				// Both branches send the same request, and ResponseCountryCodeChange handles the
				// result.
				RenriVo.Manager.NetworkManager.instance.RequestCountryCodeChange( component.record.code, ResponseCountryCodeChange );
			}
			// 월(month)이 지나간 경우
			else if( lastUpdateMonth < month )
			{
				RenriVo.Manager.NetworkManager.instance.RequestCountryCodeChange( component.record.code, ResponseCountryCodeChange );
			}
			else
			{
				NguiController.instance.SystemMessage( LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_ChangeNotice ), 5f );
			}
		}

		/// <summary>
		/// On any error it shows the server error message and leaves the popup and window open. On
		/// success it shows a notice, tracks the saved before/after codes, removes the confirm
		/// popup and pops this window. It then reloads through the same sync-then-reload path as
		/// ChangeLanguage.
		/// </summary>
		private void ResponseCountryCodeChange( ServerErrorType errorType, object data )
		{
			// 실패시 팝업
			if( errorType != ServerErrorType.NONE )
			{
				NetworkManager.instance.ShowSystemMessageServerError( errorType, 5f );
				return;
			}

			NguiController.instance.SystemMessage( LocalizationTable.instance.GetString( LocalizationType.GlobalLanguageWindow_ChangeComplete ), 5f );

			FiveRocksManager.instance.TrackChangeCountryCode( _countryCodeBeforeChange, _countryCodeAfterChange );

			// default user data에 저장하고, 클라이언트 적용 위해서 load까지 샤라랑.
			PopupManager.instance.Dequeue();
			WindowManager.instance.PopWindow();

			if( NetworkManager.instance.isActionLog )
			{
				NetworkManager.instance.SyncActionLogData( ( item ) => {
					Main.instance.Reload();
				}, true, false, true );
			}
			else
			{
				Main.instance.Reload();
			}
		}
		#endregion

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}
	}
}
