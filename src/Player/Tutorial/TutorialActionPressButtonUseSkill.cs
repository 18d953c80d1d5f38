/*
 * Shows a guide button over a fixed world position during an attack tutorial step and turns a tap
 * on it into a skill use at that spot. TutorialStart builds the button through Init, places and
 * shows it, then adds a localized guide arrow. Update keeps the button pinned to the world point
 * every frame, OnClick fires the skill and reports the step complete, and TutorialEnd destroys the
 * button. In build mode the step completes at once and no button is made.
 */
using UnityEngine;

using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.Manager;
using LocalizationSystem;

namespace Player.Tutorial
{
	public class TutorialActionPressButtonUseSkill : TutorialAction 
	{
		/// <summary>
		/// World point where the skill lands and the button is drawn; Init copies it into
		/// _worldPos.
		/// </summary>
		public Vector3 worldPos;
		public string guideArrowTextKey;
		
		private Vector3 _worldPos;
		private GameObject _guideButton;

		/// <summary>
		/// Without a configured prefab name, Init leaves _guideButton unset, so TutorialStart skips
		/// placing a button but still shows the arrow.
		/// </summary>
		public void Init(Vector3 worldPos)
		{
			if (Main.instance.tutorialController.tutorialFloorTouchGuideButton == null)
			{
				return;
			}
			
			_worldPos = worldPos;
			
			_guideButton = Instantiate(
				ResourceManager.instance.LoadResource<GameObject>(Main.instance.tutorialController.tutorialFloorTouchGuideButton),
				Vector3.zero,
				Quaternion.identity) as GameObject;
			if (_guideButton == null)
			{
				return;
			}
			
			_guideButton.transform.parent = NguiController.instance.informationUiParent;
			
			UIButtonMessage btnMessage = _guideButton.GetComponentsInChildren<UIButtonMessage>(true)[0];
			if (btnMessage != null)
			{
				// Routes the child button's click to this component's OnClick by name.
				btnMessage.target = gameObject;
				btnMessage.functionName = "OnClick";
			}
			else
			{
			}
		
			// Stays hidden until TutorialStart has projected it onto the world point.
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
				_guideButton.SetActive(true);
			}
			
			// 버튼 근처에 튜토리얼 창2 보여줌 (라벨)
			TutorialConfiguration config = gameObject.GetComponent<TutorialConfiguration>();

			TutorialController.ArrowType arrowType = TutorialController.ArrowType.DOWN;
			Vector3 offset = Vector3.zero;
			
			if (config != null)
			{
				if (!config.useDownArrow)
				{
					arrowType = TutorialController.ArrowType.UP;
				}
				offset = new Vector3(config.guideArrowOffset.x, config.guideArrowOffset.y, 0f);
			}
			
			// Example: worldPos (10, 0, 5) with guideArrowOffset (0, 2) puts the arrow at (10, 2,
			// 5); without a TutorialConfiguration the arrow points down at worldPos itself.
			Vector3 buttonPos = _worldPos + offset;
			
			Main.instance.tutorialController.CreateGuideArrowAtPosition(buttonPos, 
						LocalizationTable.instance.GetString(guideArrowTextKey)
						, arrowType, true);
		}
		
		public override void TutorialEnd()
		{
			base.TutorialEnd();

			if (_guideButton != null)
			{
				Destroy(_guideButton);
			}
		}

		/// <summary>
		/// OnClick is found through the name string set in Init, so renaming it stops the button
		/// from reaching it.
		/// </summary>
		[SkipRename]
		private void OnClick(object arg)
		{
			// Taps in other game modes are ignored, and the step stays open.
			if (Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
			{
				Main.instance.attackController.UseSkill(_worldPos);
				Main.instance.tutorialController.TutorialActionComplete();		
			}
		}
	
		// Update is called once per frame
		void Update () 
		{
			// Re-projecting every frame keeps the button on the world point while the view moves.
			if (_guideButton != null)
			{
				NguiController.instance.TransformWorldToNGUI(_guideButton.transform, _worldPos);
				
				// depth를 컨트롤 하기 위해서..
				_guideButton.transform.localPosition = new Vector3(_guideButton.transform.localPosition.x, _guideButton.transform.localPosition.y, 1f);
			}
		}
	}
}
