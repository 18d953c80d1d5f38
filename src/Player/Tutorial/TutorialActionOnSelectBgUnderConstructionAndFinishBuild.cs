/*
 * Runs a step in which the player selects an upgrading building of one type and then presses the
 * gem button to finish it. TutorialStart finds the gem button under the NGUI root and records
 * which objects of the type are being upgraded. It then highlights only their tiles and puts
 * selection arrows on them. Update drives a small state machine: selecting the building waits for
 * the gem button, the button's appearance moves the arrow onto it and lifts it to the Tutorial
 * layer, and its disappearance sends the arrows back to the buildings. The step completes as soon
 * as any recorded upgrade ends.
 */
using Beebyte.Obfuscator;

using UnityEngine;

using System;
using System.Collections.Generic;

using Player.Bg.Interface;

using RenriVo.Controller;
using RenriVo.GUI;

namespace Player.Tutorial
{
	[ExecuteInEditMode]
	public class TutorialActionOnSelectBgUnderConstructionAndFinishBuild : TutorialAction
	{
		/// <summary>
		/// NONE remains when TutorialStart returns early; Update then only checks the recorded
		/// upgrades.
		/// </summary>
		[Skip]
		public enum TutorialState
		{
			NONE,

			WAITING_BG_SELECTION,
			BG_SELECTED_AND_WAITING_GEM_BUTTON_ACTIVATION,
			BG_SELECTED_AND_GEM_BUTTON_ACTIVATED
		}

		public string bgType;
		public string selectGuideArrowTextKey;
		public string completeGuideArrowTextKey;

		/// <summary>
		/// Path of the gem button relative to the NGUI root; if it is empty or not found,
		/// TutorialStart stops before any setup.
		/// </summary>
		[HierarchyWeakRef]
		public string staticGemButtonPath;

		private GameObject _staticGemButton;
		private TutorialState _tutorialState;
		private Player.Bg.BgType _bgType;
		/// <summary>
		/// Filled once in TutorialStart with the objects whose isBeingUpgraded was true at that
		/// moment; Update watches only these.
		/// </summary>
		private List<global::Player.Bg.Interface.IBgUpgradable> _bgUderConstructionList = new List<global::Player.Bg.Interface.IBgUpgradable>();

		//gui change
		private GameObject _enabledGuiGo;
		private List<GameObject> _guideArrowList = new List<GameObject>();

		/// <summary>
		/// int.MinValue marks that no backup was taken, so TutorialEnd restores a layer or mask
		/// only when one was saved.
		/// </summary>
		private int _enabledGuiLayerBackup = int.MinValue;
		private LayerMask _nguiCameraLayerMaskBackup = int.MinValue;

		public TutorialActionOnSelectBgUnderConstructionAndFinishBuild(){}

		public override void TutorialStart()
		{
			base.TutorialStart();

			if( string.IsNullOrEmpty(bgType) == true )
				return;

			GameObject nguiGo = NguiController.instance.gameObject;
			if( nguiGo == null )
				return;

			if( string.IsNullOrEmpty(staticGemButtonPath) == false )
			{
				Transform t = nguiGo.transform.FindChild( staticGemButtonPath );
				if( t != null )
				{
					_staticGemButton = t.gameObject;
				}
			}

			// Without the gem button the flow cannot progress, so nothing else is set up and the
			// state stays NONE.
			if( _staticGemButton == null )
			{
				return;
			}

			_bgType = (Player.Bg.BgType)System.Enum.Parse(typeof(Player.Bg.BgType), bgType.ToUpper());

			List<Player.Bg.BgObject> bgList = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgType);

			// Only IBgUpgradable objects that are upgrading are recorded; if none are, the
			// completion check in Update never fires.
			foreach( Player.Bg.BgObject bgElement in bgList )
			{
				if( bgElement is global::Player.Bg.Interface.IBgUpgradable && ((bgElement as global::Player.Bg.Interface.IBgUpgradable).isBeingUpgraded == true) )
					_bgUderConstructionList.Add(bgElement as global::Player.Bg.Interface.IBgUpgradable);
			}


			//firstTutorialActivation
			Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(Player.Bg.BgData.TileType.TUTORIAL);
			//cleartileFirst
			Main.instance.myPlayerDataManager.playerData.bgData.ClearTile();

			foreach( Player.Bg.BgObject bgElement in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgType) )
			{
				if( bgElement is Player.Bg.BgTileObject )
				{
					Player.Bg.BgTileObject buildingBgObject = bgElement as Player.Bg.BgTileObject;
					RenriVo.AssistantSystem.J.IntVector2 tileCoord = buildingBgObject.tileCoord;
					int size = buildingBgObject.tileSize;

					Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(tileCoord.x, tileCoord.y, size, size, buildingBgObject);
				}
				else
				if( bgElement is Player.Bg.BgExternalObject )
				{
					bgElement.compBgObject.GetComponentInChildren<BoxCollider>().enabled = true;
				}
			}

			SetGuideArrowToBuildingByBgType(_bgType);

			// Set last, after the arrows exist, so Update starts watching for the selection only
			// once setup has finished.
			_tutorialState = TutorialState.WAITING_BG_SELECTION;
		}

		/// <summary>
		/// Restores tiles and colliders as the plain selection step does, then the camera mask and
		/// the highlighted button's layer when backups exist.
		/// </summary>
		public override void TutorialEnd()
		{
			base.TutorialEnd();

			//pgTypeToSelect clear
			foreach( Player.Bg.BgObject bgElement in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgType) )
			{
				if( bgElement is Player.Bg.BgTileObject )
				{
					Player.Bg.BgTileObject buildingBgObject = bgElement as Player.Bg.BgTileObject;
					RenriVo.AssistantSystem.J.IntVector2 tileCoord = buildingBgObject.tileCoord;
					int size = buildingBgObject.tileSize;

					Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(tileCoord.x, tileCoord.y, size, size, null);
				}
				else
				if( bgElement is Player.Bg.BgExternalObject )
				{
					bgElement.compBgObject.GetComponentInChildren<BoxCollider>().enabled = false;
				}
			}

			Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(Player.Bg.BgData.TileType.NORMAL);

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
			if (Main.instance.gameMode != Main.GameModeType.BUILD)
				return;

			// Any recorded object that has finished upgrading ends the step at once, whatever the
			// state; select-move mode is quit before completing.
			foreach( global::Player.Bg.Interface.IBgUpgradable bgElement in _bgUderConstructionList )
			{
				if( bgElement.isBeingUpgraded == false )
				{
					Main.instance.buildController.QuitSelectMoveMode();
					Main.instance.tutorialController.TutorialActionComplete();
					return;
				}
			}

			if(_tutorialState == TutorialState.WAITING_BG_SELECTION)
			{
				// The selection is read from selectedMoveBgObject and must match the tutorial
				// type.
				if(Main.instance.buildController.selectedMoveBgObject != null && Main.instance.buildController.selectedMoveBgObject.bgType == _bgType)
					_tutorialState = TutorialState.BG_SELECTED_AND_WAITING_GEM_BUTTON_ACTIVATION;
			}
			else
			if(_tutorialState == TutorialState.BG_SELECTED_AND_WAITING_GEM_BUTTON_ACTIVATION)
			{
				// Once the gem button is active, the arrows switch from the buildings to the
				// button.
				if(_staticGemButton != null && _staticGemButton.activeInHierarchy == true)
				{
					_tutorialState = TutorialState.BG_SELECTED_AND_GEM_BUTTON_ACTIVATED;

					SetPressButton(_staticGemButton, completeGuideArrowTextKey);
				}
			}
			else
			if(_tutorialState == TutorialState.BG_SELECTED_AND_GEM_BUTTON_ACTIVATED)
			{
				// If the gem button hides again, the flow returns to waiting and the building
				// arrows are rebuilt.
				if(_staticGemButton != null && _staticGemButton.activeInHierarchy == false)
				{
					_tutorialState = TutorialState.WAITING_BG_SELECTION;

					SetGuideArrowToBuildingByBgType(_bgType);
				}
			}
		}

		//gui 스타일을 변화시키는 메소드

		private void SetPressButton(GameObject guiButton, string guideArrowTextKey)
		{
			// The previous button's layer is restored before a new backup is taken, so switching
			// buttons does not leave an old one on the Tutorial layer.
			if(_enabledGuiGo != null)
				_enabledGuiGo.layer = _enabledGuiLayerBackup;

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

			SetupGuideArrow(guideArrowTextKey);
		}

		private void SetCameraLayerAndReceiverMask()
		{
			UICamera nguiCamera = NguiController.instance.uiCamera;

			if( nguiCamera != null )
			{
				_nguiCameraLayerMaskBackup = nguiCamera.eventReceiverMask;

				int layerMask = GetLayerMaskOfInterest();
				nguiCamera.eventReceiverMask = layerMask;
			}
			else
			{
			}
		}

		/// <summary>
		/// Bit mask of the Tutorial and Super layers; if they were layers 8 and 9, this returns 256
		/// | 512 = 768.
		/// </summary>
		private int GetLayerMaskOfInterest()
		{
			int tutorialLayer = LayerMask.NameToLayer("Tutorial");
			int superLayer = LayerMask.NameToLayer("Super");
			int layerMask = (1 << tutorialLayer) | (1 << superLayer);
			return layerMask;
		}

		private void SetupGuideArrow(string textKey)
		{
			// Earlier arrows are removed first; the new arrow is anchored to the button currently
			// highlighted.
			foreach( GameObject arrow in _guideArrowList )
			{
				Main.instance.tutorialController.RemoveGuideArrow(arrow);
			}

			TutorialConfiguration tutorialConfiguration = gameObject.GetComponent<TutorialConfiguration>();

			RenriVo.Controller.MainController.TutorialController.ArrowType guideArrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;

			if( tutorialConfiguration != null )
			{
				guideArrowType = tutorialConfiguration.GetGuideArrowType();
			}

			Vector3 arrowOffset = tutorialConfiguration != null ? new Vector3(tutorialConfiguration.guideArrowOffset.x, tutorialConfiguration.guideArrowOffset.y, 0) : Vector3.zero;

			GameObject guideArrow = Main.instance.tutorialController.CreateGuideArrowOnUI( _enabledGuiGo, LocalizationSystem.LocalizationTable.instance.GetString(textKey), guideArrowType, arrowOffset );

			if( guideArrow != null )
			{
				_guideArrowList.Add(guideArrow);
			}
		}

		/// <summary>
		/// Unlike SetupGuideArrow, the direction comes from useDownArrow (UP when false), and an
		/// arrow is placed on every object of the type that has a scene component.
		/// </summary>
		private void SetGuideArrowToBuildingByBgType(Player.Bg.BgType buildingType)
		{
			foreach( GameObject arrow in _guideArrowList )
			{
				Main.instance.tutorialController.RemoveGuideArrow(arrow);
			}

			TutorialConfiguration tutorialConfiguration = gameObject.GetComponent<TutorialConfiguration>();

			RenriVo.Controller.MainController.TutorialController.ArrowType guideArrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;
			Vector3 arrowOffset = Vector3.zero;

			if( tutorialConfiguration != null )
			{
				if(tutorialConfiguration.useDownArrow == false)
					guideArrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.UP;
				arrowOffset = new Vector3(tutorialConfiguration.guideArrowOffset.x, tutorialConfiguration.guideArrowOffset.y, 0);
			}

			foreach( Player.Bg.BgObject bgElement in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(buildingType) )
			{
				if( bgElement.compBgObject != null && bgElement.compBgObject.gameObject != null )
				{
					Vector3 buildingPosToPress = bgElement.compBgObject.touchActionButtonPos + arrowOffset;

					GameObject guideArrow = Main.instance.tutorialController.CreateGuideArrowAtPosition( buildingPosToPress, LocalizationSystem.LocalizationTable.instance.GetString(selectGuideArrowTextKey), guideArrowType, true ) as GameObject;

					if( guideArrow != null )
					{
						_guideArrowList.Add(guideArrow);
					}
				}
			}
		}
	}
}
