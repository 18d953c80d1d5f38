/*
 * Runs a tutorial step in which the player must train troops. It finds the train button under the
 * NGUI root and moves that button and the UI camera onto the "Tutorial" layer. It limits UI input
 * to the Tutorial and Super layers and redirects the button's repeat message to
 * OnPressedTrainTroop on this object. Each press is passed on to the button's saved target, and
 * once queued plus existing troops reach the goal, the highlight and arrow move to the gem button.
 * Update completes the step when existing troops alone reach the goal, and TutorialEnd restores
 * the button message and any layer or mask it saved.
 */
using UnityEngine;
using System;
using System.Linq;
using Player;
using Player.Bg;

[ExecuteInEditMode]
public class TutorialActionOnTrainTroop : TutorialAction
{
   #region Properties
   /// <summary>
   /// Train button path handed to Init. SetPressButton removes "Ngui/" from it before looking it up
   /// under the NGUI controller.
   /// </summary>
   public string dynamicTroopButtonPath;
   [HierarchyWeakRef]
   public string staticGemButtonPath;
   /// <summary>
   /// Target troop count. Init raises zero or negative values to 1.
   /// </summary>
   public int troopCount;
   /// <summary>
   /// Localization key written into the first UILabel under this object once the training queue
   /// reaches the target.
   /// </summary>
   public string instantCompleteTextKey;
   public string guideArrowTextKey;
   public string gemGuideArrowTextKey;
   #endregion

   #region Private variables
   /// <summary>
   /// GUI object currently raised to the Tutorial layer. Its own layer is kept in
   /// _enabledGuiLayerBackup so it can be put back.
   /// </summary>
   private GameObject _enabledGuiGo;
   
   private string _trainTroopButtonPath;
   private UIButtonRepeatMessage _trainTroopButtonRepeatMessage;
   /// <summary>
   /// This and the next two fields hold the repeat message's original target, includeChildren and
   /// function name. OnPressedTrainTroop uses them to pass each press on, and
   /// RollbackTrainTroopButtonMessage writes them back.
   /// </summary>
   private GameObject _trainTroopButtonTargetBackup;
   private bool _trainTroopButtonIncludeChildrenBackup;
   private string _traingTroopButtonFunctionBackup = string.Empty;
   private GameObject _gemButton;
   private int _troopCountToTrain;
   /// <summary>
   /// int.MinValue marks "not saved yet" for this and the next two fields, so TutorialEnd restores
   /// only the values that were actually changed.
   /// </summary>
   private LayerMask _nguiCameraLayerMaskBackup = int.MinValue;
   private int _nguiCameraLayerBackup = int.MinValue;
   private int _enabledGuiLayerBackup = int.MinValue;
   
   /// <summary>
   /// Stays true until queued plus existing troops reach the target. After that, presses are no
   /// longer passed on to the original handler.
   /// </summary>
   private bool _isCheckTrainingTroopCount = true;
   
   /// <summary>
   /// Arrow from the last SetupGuideArrow call, removed before the next one is created.
   /// </summary>
   private GameObject _prevGuideArrow;
   #endregion

   #region Life cycle
   /// <summary>
   /// Resolves the gem button and stores the target count, raised to at least 1 (troopCount 0 gives
   /// _troopCountToTrain 1). It also turns the queue check back on so presses are passed on again.
   /// </summary>
   public void Init(string trainTroopButtonPath, int troopCount, string gemButtonPath)
   {
      _trainTroopButtonPath = trainTroopButtonPath;
      
      GameObject nguiGameObject = NguiController.instance.gameObject;      
      if(nguiGameObject == null)
      {
         return;
      }     
         
      if (!string.IsNullOrEmpty(gemButtonPath))
      {
         Transform transform = nguiGameObject.transform.FindChild(gemButtonPath);
         if (transform != null)
         {
            _gemButton = transform.gameObject;
         }
      }

      _troopCountToTrain = troopCount;
      
      _isCheckTrainingTroopCount = true;
      
      // Ensure troopCount at least 1
      if (troopCount <= 0)
      {
         _troopCountToTrain = 1;
      }
      
      if (string.IsNullOrEmpty(trainTroopButtonPath) || _gemButton == null)
      {
         return;
      }
   }

   /// <summary>
   /// Init must run first: SetPressButton compares its path with _trainTroopButtonPath to decide
   /// whether to take over the repeat message, and that field is set only in Init.
   /// </summary>
   public override void TutorialStart()
   {
      base.TutorialStart();
      
      Init(dynamicTroopButtonPath, troopCount, staticGemButtonPath);

      SetCameraLayerAndReceiverMask();

      SetPressButton(_trainTroopButtonPath, null, guideArrowTextKey);
   }

   public override void TutorialEnd()
   {
      base.TutorialEnd();
      
      // Runs first so the train button regains its original target even if the step ends before
      // the goal is met.
      RollbackTrainTroopButtonMessage();
      
      if (_nguiCameraLayerBackup != int.MinValue)
      {
         NguiController.instance.uiCamera.gameObject.layer = _nguiCameraLayerBackup;
      }
      
      if (_nguiCameraLayerMaskBackup != int.MinValue)
      {
         NguiController.instance.uiCamera.eventReceiverMask = _nguiCameraLayerMaskBackup;
      }
      
      if (_enabledGuiLayerBackup != int.MinValue)
      {
         _enabledGuiGo.layer = _enabledGuiLayerBackup;
      }
   }
   #endregion
   
   /// <summary>
   /// Polled every frame. Completion counts only troops that already exist, not queued ones, and
   /// the button message is restored before the controller is told.
   /// </summary>
   private void Update()
   {
      if (IsTrainedTroopCountReached())
      {
         RollbackTrainTroopButtonMessage();
         
         Main.instance.tutorialController.TutorialActionComplete();
      }
   }
   
   #region Private
   private void SetCameraLayerAndReceiverMask()
   {      
      UICamera uiCamera = NguiController.instance.uiCamera;
      
      if (uiCamera != null)
      {
         // Both values are saved before being overwritten. If the camera is null the backups keep
         // int.MinValue and TutorialEnd leaves the camera alone.
         _nguiCameraLayerMaskBackup = uiCamera.eventReceiverMask;
         _nguiCameraLayerBackup = uiCamera.gameObject.layer;
         int interestLayer = GetLayerMaskOfInterest();      

         // Change NGUI camera layer to Tutorial layer
         uiCamera.gameObject.layer = LayerMask.NameToLayer("Tutorial");
         
         // Change NGUI camera only to receive event from the masked layer
         uiCamera.eventReceiverMask = interestLayer;
      }
   }

   /// <summary>
   /// First puts the previously raised object back on its saved layer. It then takes the new object
   /// from the path (prefix removed) or from guiButton. A path that cannot be found returns before
   /// any arrow is made. The repeat message is taken over only for the train button path.
   /// </summary>
   private void SetPressButton(string guiButtonPath, GameObject guiButton, string textKeyForGuideArrow)
   {
      if (_enabledGuiGo != null)
      {      
         _enabledGuiGo.layer = _enabledGuiLayerBackup;
      }

      if (!string.IsNullOrEmpty(guiButtonPath))
      {
         string realHierarchyPath = guiButtonPath.Replace("Ngui/", string.Empty);
         Transform transformGui = NguiController.instance.transform.FindChild(realHierarchyPath);
         
         if (transformGui == null)
         {
            return;
         }
         _enabledGuiGo = transformGui.gameObject;
                  
         // Take over troopSelectName trained button
         if (guiButtonPath.Equals(_trainTroopButtonPath))
         {
            _trainTroopButtonRepeatMessage = _enabledGuiGo.GetComponent<UIButtonRepeatMessage>();            
            if(_trainTroopButtonRepeatMessage != null)
            {  
               // Backup first
               _trainTroopButtonTargetBackup = _trainTroopButtonRepeatMessage.target;
               _traingTroopButtonFunctionBackup = _trainTroopButtonRepeatMessage.functionName;
               _trainTroopButtonIncludeChildrenBackup = _trainTroopButtonRepeatMessage.includeChildren;
                  
               // Repeat message for production buttons
               _trainTroopButtonRepeatMessage.target = gameObject;
               // The handler is reached by name through Unity messaging, so renaming
               // OnPressedTrainTroop silently breaks the redirect.
               _trainTroopButtonRepeatMessage.functionName = "OnPressedTrainTroop";
            }
         }
      }
      else
      {
         if (guiButton != null)
         {
            _enabledGuiGo = guiButton;
         }
      }
      
      if (_enabledGuiGo != null)
      {
         if (!_enabledGuiGo.activeSelf)
         {
            _enabledGuiGo.SetActive(true);
         }
         
         // The layer is saved after any activation, so the next SetPressButton call or TutorialEnd
         // puts this exact value back.
         _enabledGuiLayerBackup = _enabledGuiGo.layer;
         _enabledGuiGo.layer = LayerMask.NameToLayer("Tutorial");
      }
      
      // Setup guide arrow
      SetupGuideArrow(textKeyForGuideArrow);
   }
   
   /// <summary>
   /// Combines two layer bits. For example, if Tutorial were layer 8 and Super layer 9, the mask
   /// would be 1&lt;&lt;8 | 1&lt;&lt;9 = 768.
   /// </summary>
   private int GetLayerMaskOfInterest()
   {
      int interestLayer = LayerMask.NameToLayer("Tutorial");
      int superLayer = LayerMask.NameToLayer("Super");
      return 1 << interestLayer | 1 << superLayer;
   }
   
   /// <summary>
   /// The arrow type comes from a TutorialConfiguration on this object, or DOWN if there is none.
   /// Only the offset's x and y are used, with z set to 0, and the arrow is anchored to
   /// _enabledGuiGo.
   /// </summary>
   private void SetupGuideArrow(string textKeyForGuideArrow)
   {
      if (_prevGuideArrow != null)
      {
         Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);         
      }
      
      TutorialConfiguration configuration = gameObject.GetComponent<TutorialConfiguration>();
      
      TutorialController.ArrowType arrowType = TutorialController.ArrowType.DOWN;
      
      if (configuration != null)
      {
         arrowType = configuration.GetGuideArrowType();
      }
     
      // Create button arrow
      Vector3 guideArrowOffet = configuration != null ? new Vector3(configuration.guideArrowOffset.x, configuration.guideArrowOffset.y, 0f) : Vector3.zero;
      _prevGuideArrow = Main.instance.tutorialController.CreateGuideArrowOnUI(_enabledGuiGo, LocalizationSystem.LocalizationTable.instance.GetString(textKeyForGuideArrow), arrowType, guideArrowOffet);
   }
   
   /// <summary>
   /// Adds the queued troops across all cached barracks to the troops that already exist. For
   /// example, 2 queued plus 1 existing against a target of 3 returns true.
   /// </summary>
   private bool IsTrainingTroopCountReached()
   {
      int trainingTroopCount = 0;
      foreach(BgBarrack bgBarrack in Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks)
      {
         trainingTroopCount += bgBarrack.totalTrainingTroopCount;
      }
      
      trainingTroopCount += Main.instance.myPlayerDataManager.playerData.troopData.troopObjectCount;
      
      if (trainingTroopCount >= _troopCountToTrain)
      {
         return true;
      }
      
      return false;
   }
   
   /// <summary>
   /// Counts existing troop objects only, so queued troops never satisfy it.
   /// </summary>
   private bool IsTrainedTroopCountReached()
   {
            
      if (Main.instance.myPlayerDataManager.playerData.troopData.troopObjectCount >= _troopCountToTrain)
      {
         return true;
      }
      
      return false;
   }

   /// <summary>
   /// Ignored once the goal is met. While the queue check is on, each press goes to the original
   /// handler with this object as the argument. When the queue total reaches the goal, forwarding
   /// stops, the gem button is highlighted with the gem arrow text, and the instant-complete text
   /// is shown.
   /// </summary>
   private void OnPressedTrainTroop()
   {
      if (IsTrainedTroopCountReached())
      {
         return;
      }
      
      if (_isCheckTrainingTroopCount)
      {     
         // Pressed training button
         if (_trainTroopButtonTargetBackup != null && !string.IsNullOrEmpty(_traingTroopButtonFunctionBackup))
         {
            // Order doesn't matter, dynamic button will pass game object itself as an argument
            if (_trainTroopButtonIncludeChildrenBackup)
            {
               // GetComponentsInChildren includes the target itself, so the message reaches the
               // target and each active descendant.
               Transform[] transforms = _trainTroopButtonTargetBackup.GetComponentsInChildren<Transform>();
               for (int index = 0, cnt = transforms.Length; index < cnt; ++index)
               {
                  Transform tmpTransform = transforms[index];
                  tmpTransform.gameObject.SendMessage(_traingTroopButtonFunctionBackup, gameObject, SendMessageOptions.DontRequireReceiver);
               }
            }
            else
            {
               _trainTroopButtonTargetBackup.SendMessage(_traingTroopButtonFunctionBackup, gameObject, SendMessageOptions.DontRequireReceiver);
            }
         }
         
         // All training wait list processed by training troop button
         if (IsTrainingTroopCountReached())
         {
            _isCheckTrainingTroopCount = false;
            // A null path makes SetPressButton use _gemButton directly.
            SetPressButton(null, _gemButton, gemGuideArrowTextKey);
            
            // Update instant complete text
            UILabel[] labelsInChildren = gameObject.GetComponentsInChildren<UILabel>(true);
            // Inactive labels are included in the search, and only the first one found is changed.
            if (labelsInChildren.Length > 0)
            {
               labelsInChildren[0].text = LocalizationSystem.LocalizationTable.instance.GetString(instantCompleteTextKey);
            }
         }
      }
   }
   
   // Rollback queue for allow assigned by user
   private void RollbackTrainTroopButtonMessage()
   {
      // Clearing the backups after restoring them makes a second call, from Update and then
      // TutorialEnd, do nothing.
      if(_trainTroopButtonRepeatMessage != null)
      {  
         _trainTroopButtonRepeatMessage.target = _trainTroopButtonTargetBackup;
         _trainTroopButtonRepeatMessage.functionName = _traingTroopButtonFunctionBackup;
         _trainTroopButtonTargetBackup = null;
         _traingTroopButtonFunctionBackup = string.Empty;
         _trainTroopButtonRepeatMessage = null;
      }
   }  
   #endregion
}
