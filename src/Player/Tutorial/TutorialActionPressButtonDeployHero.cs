/*
 * Shows a touchable guide button and an arrow at a fixed world position during an attack and
 * deploys a hero there when the button is tapped. In build mode TutorialStart completes at once.
 * Otherwise Init instantiates the tutorial controller's prefab under the information UI and routes
 * its click to OnClick. Update re-projects the button every frame, and TutorialEnd destroys it.
 */
using UnityEngine;

namespace Player.Tutorial
{
	public class TutorialActionPressButtonDeployHero : TutorialAction
	{
		public Vector3 worldPos;

		public string guideArrowTextKey;

		private Vector3 _worldPos;

		private GameObject _guideButton;

		public TutorialActionPressButtonDeployHero(){}

		public void Init(Vector3 worldPos)
		{
			if(RenriVo.Controller.Main.instance.tutorialController.tutorialFloorTouchGuideButton == null)
			{
				return;
			}
			
			_worldPos = worldPos;

			_guideButton = GameObject.Instantiate(RenriVo.Manager.ResourceManager.instance.LoadResource<GameObject>(RenriVo.Controller.Main.instance.tutorialController.tutorialFloorTouchGuideButton), Vector3.zero, Quaternion.identity) as GameObject;

			if(_guideButton == null)
				return;
			
			_guideButton.transform.parent = RenriVo.GUI.NguiController.instance.informationUiParent;
			UIButtonMessage uiButtonMessage = _guideButton.GetComponentsInChildren<UIButtonMessage>(true)[0];
			if(uiButtonMessage != null)
			{
				// The prefab's click is redirected to this object's OnClick.
				uiButtonMessage.target = gameObject;
				uiButtonMessage.functionName = "OnClick";
			}
			else
			{
			}
			
			// Kept hidden until TutorialStart has positioned it.
			_guideButton.SetActive(false);
		}

		public override void TutorialStart()
		{
			base.TutorialStart();

			// Hero deployment happens only in attack modes, so in BUILD mode the step is completed
			// immediately.
			if( RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD )
			{
				RenriVo.Controller.Main.instance.tutorialController.TutorialActionComplete();
				return;
			}

			Init(worldPos);

			if( _guideButton != null )
			{
				RenriVo.GUI.NguiController.instance.TransformWorldToNGUI(_guideButton.transform, _worldPos);
				_guideButton.transform.localPosition = new Vector3(0, 0, 1);
				_guideButton.SetActive(true);
			}
			
			TutorialConfiguration tutorialConfiguration = gameObject.GetComponent<TutorialConfiguration>();
			RenriVo.Controller.MainController.TutorialController.ArrowType guideArrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;
			Vector3 arrowOffset = Vector3.zero;

			if( tutorialConfiguration != null )
			{
				if(tutorialConfiguration.useDownArrow == false)
					guideArrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.UP;
				
				arrowOffset = new Vector3( tutorialConfiguration.guideArrowOffset.x, tutorialConfiguration.guideArrowOffset.y, 0 );
			}

			// The arrow is DOWN unless useDownArrow is false, plus the configured 2D offset.
			Vector3 worldPosToPress = _worldPos + arrowOffset;
			RenriVo.Controller.Main.instance.tutorialController.CreateGuideArrowAtPosition( worldPosToPress, LocalizationSystem.LocalizationTable.instance.GetString(guideArrowTextKey), guideArrowType, true );
		}
		
		public override void TutorialEnd()
		{
			base.TutorialEnd();

			// Destroyed here because the button lives under the shared information UI, not under
			// this object.
			if(_guideButton != null)
				GameObject.Destroy(_guideButton);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClick(object arg)
		{
			// Taps outside ATTACK and ATTACK_MISSION are ignored; otherwise the hero is deployed
			// at the stored position before the step completes.
			if( RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK
				|| RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION )
			{
				RenriVo.Controller.Main.instance.attackController.DeployHero(_worldPos);
				RenriVo.Controller.Main.instance.tutorialController.TutorialActionComplete();
			}
		}

		void Update()
		{
			if( _guideButton != null )
			{
				RenriVo.GUI.NguiController.instance.TransformWorldToNGUI(_guideButton.transform, _worldPos);
				// Re-projected every frame so the button follows the world position; z is pinned
				// to 1 while x and y keep the projected values.
				_guideButton.transform.localPosition = new Vector3(_guideButton.transform.localPosition.x, _guideButton.transform.localPosition.y, 1);
			}
		}
	}
}
