/*
 * Runs the tutorial as an ordered list of GuideBase steps, found under the NguiController child
 * named "Guide" and sorted by GameObject name. Activate stops at once if the guide is complete;
 * otherwise it waits for the welcome popup on a first visit, then SetupGuide works out where to
 * resume and ActivateNextGuide starts that step. OnGuideComplete ends the current step, sets guide
 * visibility and advances. When no step is left, the guide is marked complete, the completion
 * notice is shown once and the guide scene is destroyed. _currentGuideIndex is the state all these
 * methods share.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using Player;
using Player.Bg;
using Player.Troop;
using Player.Hero;
using Player.Guide;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using LocalizationSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using Player.Vip;
using Player.Component;
using Player.Guild;

namespace RenriVo.Controller.SubController
{
	public class GuideSubController : MonoBehaviour
	{		
		#region variable
		public PlayerData myPlayerData
		{
			get; private set;
		}
		
		GameObject _guideSceneGo = null;
		bool _isGuideVisible = false;
		public bool isGuideVisible
		{
			get { return _isGuideVisible; }
			// Making the guide visible fully unhides the build HUD; setting it false leaves the
			// HUD flags as they are.
			set 
			{ 
				_isGuideVisible = value;
				if( _isGuideVisible )
				{
					NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudPartial = false;
					NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudAll = false;
				}
			}
		}
		
		public bool isGuideOnRequired
		{
			get; set;
		}
		
		private List<GuideBase> _guideList = new List<GuideBase>();
		/// <summary>
		/// -1 means no active step; GetNextGuide increments before reading, so the first step
		/// returned is index 0.
		/// </summary>
		private int _currentGuideIndex = -1;
		#endregion

		#region init
		public void Init()
		{
			_guideList.Clear();
			_currentGuideIndex = -1;
		}
		
		public void Activate()
		{
			if( isGuideVisible ) return;
			isGuideVisible = false;
			
			NguiController.instance.CreateGuideUi();
			
			if( Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete )
			{
				enabled = false;
				DestroyAll();
				return;
			}
			
			if( Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed == false )
			{
				WelcomePopup.InitArgument arg = new WelcomePopup.InitArgument();
				arg.closeButtonClickHandler = this.OnGuideStartNoticeViewed;
				PopupManager.instance.Enqueue<WelcomePopup>( arg );
				
				FiveRocksManager.instance.TrackFirstVisit();
				if(JWWW.instance.myIni.useStatistic) FiveRocksManager.instance.SetUserLevel(1) ;
			}
			else
			{
				ActivateInternal();
			}
		}
		
		/// <summary>
		/// Called when the welcome popup closes; marks it viewed so later activations skip it.
		/// </summary>
		private void OnGuideStartNoticeViewed()
		{
			Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed = true;
			
			if(Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0) NguiController.instance.SystemMessage( LocalizationTable.instance.GetString(LocalizationType.HeroCollectionReward_Enable), 4f );
			
			ActivateInternal();
		}
		
		private void ActivateInternal()
		{
			myPlayerData = Main.instance.myPlayerDataManager.playerData;
			
			enabled = true;
			SetupGuide();
			
			ActivateNextGuide();
		}
		
		public bool IsActive()
		{
			return gameObject.activeInHierarchy;
		}
		
		public void Deactivate()
		{
			GuideBase guide = GetActiveGuide();
			if( guide != null ) guide.GuideEnd();
			
			if( _guideSceneGo != null ) _guideSceneGo.SetActive(false);
			enabled = false;
			
			isGuideVisible = false;
		}

		
		/// <summary>
		/// Steps linked by IsUseNextGuideForConditionCheck form a group judged by its last member's
		/// condition; the first unsatisfied group becomes the start. For steps 0–2, with 0 chained
		/// to 1, step 1 satisfied and step 2 not, the index becomes 2, the decrement makes it 1,
		/// and GetNextGuide returns step 2. If every group is satisfied, the index stays at the
		/// last group's start.
		/// </summary>
		void SetupGuide()
		{
			Init();
			
			Transform guideSceneGoTransform = NguiController.instance.transform.FindChild("Guide");
			// With no "Guide" child the list is empty and the index is -1, so ActivateNextGuide
			// finds nothing and marks the guide complete.
			if( guideSceneGoTransform == null ) return;
			
			_guideSceneGo = guideSceneGoTransform.gameObject;
			_guideSceneGo.SetActive(true);
			
			GuideBase[] guideBases = _guideSceneGo.GetComponentsInChildren<GuideBase>(true);
			List<GuideBase> guideBaseInScene = new List<GuideBase>( guideBases );
			guideBaseInScene.Sort( delegate(GuideBase cmp1, GuideBase cmp2) { return cmp1.name.CompareTo(cmp2.name); } );
			
			_guideList = guideBaseInScene;
			
			
			for(int i = 0 ; i < _guideList.Count ; ++i) 
			{
				GuideBase guide = _guideList[i];
				int groupStartIndex = i;
				_currentGuideIndex = i;
				while( guide.IsUseNextGuideForConditionCheck() )
				{
					if( i + 1 < _guideList.Count )
					{
						guide = _guideList[ ++i ];
					}
					else
					{
						break;
					}
				}
					
				if( guide.IsGuideConditionSatisfied() == false ) 
				{
					_currentGuideIndex = groupStartIndex ;
					break;
				}
			}
			
			// Steps back one so the increment in GetNextGuide lands on the chosen step.
			_currentGuideIndex--;
		}
		
		void DestroyAll()
		{
			isGuideVisible = false;
			
			if( _guideSceneGo != null )
			{
				Object.Destroy( _guideSceneGo );
			}
		}
		
		void DestroyAllSettingGameObject()
		{
			foreach( GuideBase guideBase in _guideList )
			{
				guideBase.GuideEnd();
				Object.Destroy(guideBase.gameObject);
			}
			_guideList.Clear();
		}
		#endregion

		/// <summary>
		/// Ends the current step before deciding visibility and advancing, so only one step is
		/// active at a time.
		/// </summary>
		public void OnGuideComplete()
		{
			GuideBase guide = GetActiveGuide();
			if( guide != null ) guide.GuideEnd();
			
			// CONTINUOUS keeps the guide visible for the next step, ONCE hides it. The flag is
			// cleared after use, so it applies to one step only.
			if( Main.instance.myPlayerDataManager.guideType == GuideType.CONTINUOUS )
			{
				isGuideOnRequired = true;
			}
			else if( Main.instance.myPlayerDataManager.guideType == GuideType.ONCE )
			{
				isGuideOnRequired = false;
			}
			
			if( isGuideOnRequired ) 
			{
				Main.instance.guideSubController.isGuideVisible = true;
				isGuideOnRequired = false;
			}
			else
			{
				Main.instance.guideSubController.isGuideVisible = false;
			}
			
			ActivateNextGuide();
		}
	
		void ActivateNextGuide()
		{
			GuideBase guide = GetNextGuide();
			if( guide != null )
			{
				guide.GuideStart();
			}
			else
			{
				// No steps remain: completion is recorded, Update is disabled and the guide scene
				// is destroyed.
				Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete = true;
				
				enabled = false;
				if( Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed == false )
				{
					ShowGuideCompleteNotice();
				}
				DestroyAll();
			}
		}
		
		/// <summary>
		/// Returns null without moving the index when the list is exhausted, so repeated calls at
		/// the end stay at the last index.
		/// </summary>
		GuideBase GetNextGuide()
		{
			if( _currentGuideIndex + 1 >= _guideList.Count ) return null;
			
			_currentGuideIndex++;
			return _guideList[_currentGuideIndex];		
		}
		
		GuideBase GetActiveGuide()
		{
			if( _currentGuideIndex >= 0 && _currentGuideIndex < _guideList.Count )
			{
				return _guideList[_currentGuideIndex];		
			}
			return null;
		}
		
		/// <summary>
		/// The notice is marked viewed and logged to the server before the hint controller starts
		/// and the completion popup is queued.
		/// </summary>
		void ShowGuideCompleteNotice()
		{
			Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed = true;
			NetworkManager.instance.RequestActionLogGuideCompleteNoticeViewed();
			
			Main.instance.hintSubController.Activate();
			
			PopupManager.instance.Enqueue<GuideCompletePopup>();
		}
		
		void Update()
		{
			if( Main.instance.gameMode != Main.GameModeType.BUILD ) return ;
		}
		
		#region OnDestroy
		/// <summary>
		/// Destroys the guide scene along with this component, if it is still present.
		/// </summary>
		void OnDestroy()
		{
			if( _guideSceneGo != null )
			{
				Object.Destroy( _guideSceneGo );
				_guideSceneGo = null;
			}
		}
		#endregion OnDestroy
	}	
}
