/*
 * Places a tap target on the floor at a configured world position during an attack and deploys a
 * hero there when it is tapped. Init creates the controller's floor-touch guide button under the
 * information UI parent and points its first UIButtonMessage at OnClick on this object.
 * TutorialStart positions and shows the button and adds a guide arrow, Update keeps it on the
 * world point, and TutorialEnd destroys it. In build mode the step completes at once and nothing
 * is created.
 */
using UnityEngine;
using Player;

public class TutorialActionPressButtonDeployHero : TutorialAction
{
   #region Properties
   public Vector3 worldPos;
   public string guideArrowTextKey;
   #endregion

   #region Private variables
   private Vector3 _worldPos;
   private GameObject _guideButton;
   #endregion

   #region Life cycle
   public void Init(Vector3 worldPos)
   {
      // No button is created when the controller names no guide button prefab.
      if (Main.instance.tutorialController.tutorialFloorTouchGuideButton == null)
      {
         return;
      }
      _worldPos = worldPos;
      _guideButton = Instantiate(ResourceManager.instance.LoadResource<GameObject>(Main.instance.tutorialController.tutorialFloorTouchGuideButton), Vector3.zero, Quaternion.identity) as GameObject;

      if (_guideButton == null)
      {
         return;
      }
      _guideButton.transform.parent = NguiController.instance.informationUiParent;
      
      // Assign component's value
      UIButtonMessage uiButtonMessage = _guideButton.GetComponentsInChildren<UIButtonMessage>(true)[0];
      if (uiButtonMessage != null)
      {
         uiButtonMessage.target = gameObject;
         uiButtonMessage.functionName = "OnClick";
      }

      // Kept hidden until TutorialStart has positioned it.
      _guideButton.SetActive(false);
   }

   public override void TutorialStart()
   {
      base.TutorialStart();
      
      if (Main.instance.gameMode == Main.GameModeType.BUILD)
      {
         Main.instance.tutorialController.TutorialActionComplete();
         return;
      }

      Init(worldPos);

      if (_guideButton != null)
      {
         NguiController.instance.TransformWorldToNGUI(_guideButton.transform, _worldPos);
         _guideButton.transform.localPosition = new Vector3(0f, 0f, 1f);
         _guideButton.SetActive(true);
      }
      
      // Concatenate arrow position offset
      TutorialConfiguration configuration = gameObject.GetComponent<TutorialConfiguration>();
      TutorialController.ArrowType arrowType = TutorialController.ArrowType.DOWN;
      Vector3 arrowPosOffset = Vector3.zero;
      if (configuration != null)
      {
         // useDownArrow false switches the arrow to UP. The x and y offset is added to the world
         // point, so worldPos (10,0,5) with offset (0,2) puts the arrow at (10,2,5).
         if (!configuration.useDownArrow)
         {
            arrowType = TutorialController.ArrowType.UP;
         }
         arrowPosOffset = new Vector3(configuration.guideArrowOffset.x, configuration.guideArrowOffset.y, 0f);
      }
      Vector3 offset = _worldPos + arrowPosOffset;
      Main.instance.tutorialController.CreateGuideArrowAtPosition(offset, LocalizationSystem.LocalizationTable.instance.GetString(guideArrowTextKey), arrowType, true);
   }

   public override void TutorialEnd()
   {
      base.TutorialEnd();
      
      if (_guideButton != null)
      {
         Destroy(_guideButton);
      }
   }
   #endregion
   
   /// <summary>
   /// Deploys only in ATTACK or ATTACK_MISSION. A tap in any other mode does nothing and the step
   /// stays open.
   /// </summary>
   private void OnClick(object arg)
   {
      if(Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
      {
         Main.instance.attackController.DeployHero(_worldPos);
         
         Main.instance.tutorialController.TutorialActionComplete();
      }
   }
   
   /// <summary>
   /// Projects the world point onto the button every frame so it follows the point if the view
   /// changes, keeping the projected x and y and a local z of 1.
   /// </summary>
   private void Update()
   {
      if (_guideButton != null)
      {
         NguiController.instance.TransformWorldToNGUI(_guideButton.transform, _worldPos);
         _guideButton.transform.localPosition = new Vector3(_guideButton.transform.localPosition.x, _guideButton.transform.localPosition.y, 1f);
      }      
   }
}
