/*
 * Guides the player to select buildings of one configured type and completes once that type is
 * picked in build mode. TutorialStart parses bgType and switches the player's background data to
 * tutorial tile mode. It clears the tiles and refills only those of the chosen type, enabling
 * colliders on external objects instead, then places a guide arrow over each object. Update polls
 * the build controller every frame, and TutorialEnd undoes the tile and collider changes before
 * returning the tile mode to NORMAL.
 */
using Beebyte.Obfuscator;

using UnityEngine;

using System;

//건물 구매 튜토리얼 수행 동작 클래스

namespace Player.Tutorial
{
	public class TutorialActionOnSelectBg : TutorialAction
	{
		public string bgType;
		public string guideArrowTextKey;

		private Player.Bg.BgType _bgTypeToSelect;

		public TutorialActionOnSelectBg(){}

		public void Init( Player.Bg.BgType bgTypeToSelect )
		{
			_bgTypeToSelect = bgTypeToSelect;
		}

		public override void TutorialStart()
		{
			base.TutorialStart();

			// With no bgType configured, the tile setup and the arrows are skipped entirely.
			if( string.IsNullOrEmpty(bgType) == true )
				return;

			// The string is upper-cased before Enum.Parse, so mixed-case input finds an upper-case
			// member name; a name that matches no member makes Enum.Parse throw.
			Init( (Player.Bg.BgType)System.Enum.Parse(typeof(Player.Bg.BgType), bgType.ToUpper()) );

			//firstTutorialActivation
			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(Player.Bg.BgData.TileType.TUTORIAL);
			//cleartileFirst
			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.ClearTile();

			// Tutorial mode is set and the tiles cleared first, so after this loop the only filled
			// tiles are those covered by objects of the selected type; a tile object at (4,6) with
			// tileSize 2 fills a 2 by 2 area at (4,6).
			foreach( Player.Bg.BgObject bgElement in RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgTypeToSelect) )
			{
				if( bgElement is Player.Bg.BgTileObject )
				{
					Player.Bg.BgTileObject buildingBgObject = bgElement as Player.Bg.BgTileObject;
					RenriVo.AssistantSystem.J.IntVector2 tileCoord = buildingBgObject.tileCoord;
					int size = buildingBgObject.tileSize;

					RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(tileCoord.x, tileCoord.y, size, size, buildingBgObject);
				}
				else
				if( bgElement is Player.Bg.BgExternalObject )
				{
					// External objects are not placed with SetAreaTile; their child BoxCollider is
					// enabled so they can be touched.
					bgElement.compBgObject.GetComponentInChildren<BoxCollider>().enabled = true;
				}
			}

			// Without a TutorialConfiguration the arrow points DOWN with no offset; otherwise both
			// come from the configuration, with z set to 0.
			TutorialConfiguration tutorialConfiguration = gameObject.GetComponent<TutorialConfiguration>();
			RenriVo.Controller.MainController.TutorialController.ArrowType guideArrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;
			Vector3 arrowOffset = Vector3.zero;

			if( tutorialConfiguration != null )
			{
				guideArrowType = tutorialConfiguration.GetGuideArrowType();
				arrowOffset = new Vector3(tutorialConfiguration.guideArrowOffset.x, tutorialConfiguration.guideArrowOffset.y, 0);
			}

			foreach( Player.Bg.BgObject bgElement in RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgTypeToSelect) )
			{
				if( bgElement.compBgObject != null && bgElement.compBgObject.gameObject != null )
				{
					Vector3 worldPosToPress = bgElement.compBgObject.touchActionButtonPos + arrowOffset;

					RenriVo.Controller.Main.instance.tutorialController.CreateGuideArrowAtPosition( worldPosToPress, LocalizationSystem.LocalizationTable.instance.GetString(guideArrowTextKey), guideArrowType, true );
				}
			}
		}
		
		/// <summary>
		/// Mirrors TutorialStart: tile areas of the selected type are emptied with null, external
		/// colliders are disabled, and the tile mode goes back to NORMAL last.
		/// </summary>
		public override void TutorialEnd()
		{
			base.TutorialEnd();

			//pgTypeToSelect clear
			foreach( Player.Bg.BgObject bgElement in RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgTypeToSelect) )
			{
				if( bgElement is Player.Bg.BgTileObject )
				{
					Player.Bg.BgTileObject buildingBgObject = bgElement as Player.Bg.BgTileObject;
					RenriVo.AssistantSystem.J.IntVector2 tileCoord = buildingBgObject.tileCoord;
					int size = buildingBgObject.tileSize;

					RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(tileCoord.x, tileCoord.y, size, size, null);
				}
				else
				if( bgElement is Player.Bg.BgExternalObject )
				{
					bgElement.compBgObject.GetComponentInChildren<BoxCollider>().enabled = false;
				}
			}

			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(Player.Bg.BgData.TileType.NORMAL);
		}

		void Update()
		{
			// Checked every frame; it succeeds only in BUILD mode while the building picked in the
			// build UI has the selected type.
			if( RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD
				&& RenriVo.Controller.Main.instance.buildController.selectedUIbgObject != null
				&& RenriVo.Controller.Main.instance.buildController.selectedUIbgObject.bgType == _bgTypeToSelect )
			{
				RenriVo.Controller.Main.instance.tutorialController.TutorialActionComplete();
			}
		}
	}
}
