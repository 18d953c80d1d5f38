/*
 * Runs a step that makes the player train a number of troops and then offers the gem button to
 * finish them instantly. TutorialStart narrows the NGUI camera's event mask to the Tutorial and
 * Super layers. It moves the train button onto the Tutorial layer with a guide arrow and redirects
 * its repeat message to OnPressedTrainTroop. That handler forwards each press to the original
 * receiver until queued plus existing troops reach the target, then moves the highlight and arrow
 * to the gem button. Update completes once existing troops alone reach the target, and TutorialEnd
 * restores the redirected message, layers and mask.
 */
using Beebyte.Obfuscator;

using UnityEngine;

using System;

using Player.Skill;

using RenriVo.Manager;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem.Buttons;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;

using RenriVo.Controller.MainController;

namespace Player.Tutorial
{
	[ExecuteInEditMode]
	public class TutorialActionOnTrainTroop : TutorialAction
	{
		public string dynamicTroopButtonPath;
		[HierarchyWeakRef]
		public string staticGemButtonPath;

		/// <summary>
		/// Target count; zero or less is raised to 1 in Init.
		/// </summary>
		public int troopCount;
		
		public string instantCompleteTextKey;

		public string guideArrowTextKey;
		public string gemGuideArrowTextKey;

		//gui change
		private GameObject _enabledGuiGo;
		private string _trainTroopButtonPath;
		private UIButtonRepeatMessage _trainTroopButtonRepeatMessage;

		/// <summary>
		/// Original receiver, function and includeChildren of the train button's repeat message,
		/// kept so presses can be forwarded and the message restored.
		/// </summary>
		private GameObject _trainTroopButtonTargetBackup;
		private string _traingTroopButtonFunctionBackup = string.Empty;
		private bool _trainTroopButtonIncludeChildrenBackup;

		private GameObject _gemButton;
		
		private int _troopCountToTrain;

		private GameObject _prevGuideArrow;
		
		/// <summary>
		/// int.MinValue means not backed up; TutorialEnd restores each value only when its backup
		/// was taken.
		/// </summary>
		private LayerMask _nguiCameraLayerMaskBackup = int.MinValue;
		
		private int _nguiCameraLayerBackup = int.MinValue;
		
		private int _enabledGuiLayerBackup = int.MinValue;
		
		/// <summary>
		/// True while presses are forwarded; cleared once enough troops are counted, after which
		/// train presses are no longer passed on.
		/// </summary>
		private bool _isCheckTrainingTroopCount = true;

		public TutorialActionOnTrainTroop(){}

		public void Init( string trainTroopButtonPath, int troopCount, string gemButtonPath )
		{
			_trainTroopButtonPath = trainTroopButtonPath;

			GameObject nguiGo = NguiController.instance.gameObject;
			if( nguiGo == null )
				return;

			if( string.IsNullOrEmpty(gemButtonPath) == false )
			{
				Transform t = nguiGo.transform.FindChild( gemButtonPath );
				if( t != null )
				{
					_gemButton = t.gameObject;
				}
			}
			
			_troopCountToTrain = troopCount;
			
			_isCheckTrainingTroopCount = true;
			
			// For example, troopCount 0 or -3 both become a target of 1.
			if( troopCount <= 0 )
			{
				_troopCountToTrain = 1;
			}
			
			if( string.IsNullOrEmpty(trainTroopButtonPath) == true || _gemButton == null )
				return;
		}

		public override void TutorialStart()
		{
			base.TutorialStart();

			Init( dynamicTroopButtonPath,troopCount, staticGemButtonPath );
			
			// Runs before SetPressButton so that only the Tutorial and Super layers receive input
			// once the button is moved onto the Tutorial layer.
			SetCameraLayerAndReceiverMask();
			SetPressButton( _trainTroopButtonPath, null, guideArrowTextKey );
		}

		public override void TutorialEnd()
		{
			base.TutorialEnd();
			
			// Restoring here also covers the case where Update already rolled back; a second
			// rollback does nothing.
			RollbackTrainTroopButtonMessage();
			
			// this gui camera setting
			if( _nguiCameraLayerBackup != int.MinValue )
			{
				NguiController.instance.uiCamera.gameObject.layer = _nguiCameraLayerBackup;
			}
			
			if( _nguiCameraLayerMaskBackup != int.MinValue )
			{
				NguiController.instance.uiCamera.eventReceiverMask = _nguiCameraLayerMaskBackup;
			}
			
			if( _enabledGuiLayerBackup != int.MinValue )
			{
				_enabledGuiGo.layer = _enabledGuiLayerBackup;
			}
		}
		
		void Update()
		{
			// Completion counts only troops that already exist, not those still queued in
			// barracks.
			if( IsTrainedTroopCountReached() == true )
			{
				RollbackTrainTroopButtonMessage();
				
				Main.instance.tutorialController.TutorialActionComplete();
			}
		}

		//gui 스타일을 변화시키는 메소드
		
		private void SetCameraLayerAndReceiverMask()
		{
			UICamera nguiCamera = NguiController.instance.uiCamera;
			
			if( nguiCamera != null )
			{
				_nguiCameraLayerMaskBackup = nguiCamera.eventReceiverMask;
				_nguiCameraLayerBackup = nguiCamera.gameObject.layer;
				
				int layerMask = GetLayerMaskOfInterest();
				// The camera object joins the Tutorial layer, and its eventReceiverMask is
				// narrowed so objects on other layers get no touch events.
				nguiCamera.gameObject.layer = LayerMask.NameToLayer("Tutorial");
				nguiCamera.eventReceiverMask = layerMask;
			}
			else
			{
			}
		}

		private void SetPressButton(string guiButtonPath, GameObject guiButton, string textKeyForGuideArrow)
		{
			if(_enabledGuiGo != null)
				_enabledGuiGo.layer = _enabledGuiLayerBackup;
			
			if(string.IsNullOrEmpty(guiButtonPath) == false)
			{
				// A leading "Ngui/" is stripped because the search starts from the NGUI
				// controller's own transform; if nothing is found, no layer or arrow changes.
				string guiPath = guiButtonPath.Replace("Ngui/", string.Empty);
				Transform t = NguiController.instance.transform.FindChild( guiPath );
				
				if( t == null )
					return;

				_enabledGuiGo = t.gameObject;
								
				// Only the train button's repeat message is rerouted, so each repeat calls
				// OnPressedTrainTroop on this object.
				if(guiButtonPath.Equals(_trainTroopButtonPath))
				{
					_trainTroopButtonRepeatMessage = _enabledGuiGo.GetComponent<UIButtonRepeatMessage>();
					if(_trainTroopButtonRepeatMessage != null)
					{
						_trainTroopButtonTargetBackup = _trainTroopButtonRepeatMessage.target;
						_traingTroopButtonFunctionBackup = _trainTroopButtonRepeatMessage.functionName;
						_trainTroopButtonIncludeChildrenBackup = _trainTroopButtonRepeatMessage.includeChildren;
						_trainTroopButtonRepeatMessage.target = gameObject;
						_trainTroopButtonRepeatMessage.functionName = "OnPressedTrainTroop";
					}
				}
			}
			else
			if(guiButton != null)
			{
				_enabledGuiGo = guiButton;
			}
			else
			{
			}
			
			if(_enabledGuiGo != null)
			{
				if(_enabledGuiGo.activeSelf == false)
				{
					_enabledGuiGo.SetActive(true);
				}
				
				_enabledGuiLayerBackup = _enabledGuiGo.layer;
				_enabledGuiGo.layer = LayerMask.NameToLayer("Tutorial");
			}
			
			SetupGuideArrow(textKeyForGuideArrow);
		}

		private int GetLayerMaskOfInterest()
		{
			int tutorialLayer = LayerMask.NameToLayer("Tutorial");
			int superLayer = LayerMask.NameToLayer("Super");
			int layerMask = (1 << tutorialLayer) | (1 << superLayer);
			return layerMask;
		}

		private void SetupGuideArrow( string textKeyForGuideArrow )
		{
			// Only the last arrow is tracked, so each call replaces the previous arrow.
			if(_prevGuideArrow != null)
				Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);

			TutorialConfiguration tutorialConfiguration = gameObject.GetComponent<TutorialConfiguration>();

			RenriVo.Controller.MainController.TutorialController.ArrowType guideArrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;

			if( tutorialConfiguration != null )
			{
				guideArrowType = tutorialConfiguration.GetGuideArrowType();
			}

			Vector3 arrowOffset = tutorialConfiguration != null ? new Vector3(tutorialConfiguration.guideArrowOffset.x, tutorialConfiguration.guideArrowOffset.y, 0) : Vector3.zero;

			_prevGuideArrow = Main.instance.tutorialController.CreateGuideArrowOnUI( _enabledGuiGo, LocalizationSystem.LocalizationTable.instance.GetString(textKeyForGuideArrow), guideArrowType, arrowOffset );
		}
		
		/// <summary>
		/// Adds queued troops from every cached barrack to existing troops; with a target of 3, one
		/// existing and two queued give 3, enough to switch to the gem button.
		/// </summary>
		private bool IsTrainingTroopCountReached()
		{
			int trainingTroopCount = 0;
			foreach(Player.Bg.BgBarrack bgBarrack in Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks)
			{
				trainingTroopCount += bgBarrack.totalTrainingTroopCount;
			}
			
			trainingTroopCount += Main.instance.myPlayerDataManager.playerData.troopData.troopObjectCount;
			
			if(trainingTroopCount >= _troopCountToTrain)
			{
				return true;
			}
			
			return false;
		}
		
		private bool IsTrainedTroopCountReached()
		{
			if(Main.instance.myPlayerDataManager.playerData.troopData.troopObjectCount >= _troopCountToTrain)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Called by name through the repeat message set in SetPressButton, so its name must match
		/// that string.
		/// </summary>
		[SkipRename]
		private void OnPressedTrainTroop()
		{
			if(IsTrainedTroopCountReached() == true)
				return;
			
			if(_isCheckTrainingTroopCount == true)
			{
				if(_trainTroopButtonTargetBackup != null &&
				   string.IsNullOrEmpty(_traingTroopButtonFunctionBackup) == false)
				{
					// When includeChildren was set, the original function is sent to the target
					// and every descendant; this object, not the button, is passed as the
					// argument.
					if(_trainTroopButtonIncludeChildrenBackup == true)
					{
						Transform[] childTransforms = _trainTroopButtonTargetBackup.GetComponentsInChildren<Transform>();
						for( int i = 0, cacheCount = childTransforms.Length ; i < cacheCount ; ++i)
						{
							Transform t = childTransforms[i];
							
							t.gameObject.SendMessage(_traingTroopButtonFunctionBackup, gameObject, SendMessageOptions.DontRequireReceiver);
						}
					}
					else
					{
						_trainTroopButtonTargetBackup.SendMessage(_traingTroopButtonFunctionBackup, gameObject, SendMessageOptions.DontRequireReceiver);
					}
				}
				
				// Checked after forwarding so the count includes the effect of this press.
				if(IsTrainingTroopCountReached() == true)
				{
					_isCheckTrainingTroopCount = false;
					SetPressButton(null, _gemButton, gemGuideArrowTextKey);
					
					// The first UILabel under this object, inactive ones included, gets the
					// instant-complete text.
					UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>(true);
					
					if(labels.Length > 0)
						labels[0].text = LocalizationSystem.LocalizationTable.instance.GetString( instantCompleteTextKey );
				}
			}
		}
		
		/// <summary>
		/// Only target and function were changed, so only they are restored; clearing the reference
		/// makes later calls do nothing.
		/// </summary>
		private void RollbackTrainTroopButtonMessage()
		{
			if(_trainTroopButtonRepeatMessage != null)
			{
				_trainTroopButtonRepeatMessage.target = _trainTroopButtonTargetBackup;
				_trainTroopButtonRepeatMessage.functionName = _traingTroopButtonFunctionBackup;
				_trainTroopButtonTargetBackup = null;
				_traingTroopButtonFunctionBackup = string.Empty;
				_trainTroopButtonRepeatMessage = null;
			}
		}
	}
}
