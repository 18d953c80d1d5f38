/*
 * Shows a selection guide tile under a building while it is being multi-selected. The constructor
 * creates the tile hidden, ActivateFloorTile switches its visibility and render layer, and
 * SetFloorColor tints it through a colour animation component on the tile.
 */
namespace Player.Bg
{
    using UnityEngine;
    using RenriVo.Base;
    using RenriVo.Manager;
    using RenriVo.Controller;
    using J = RenriVo.AssistantSystem.J;


    public class CompBgMultiSelectableObject
    {
        BgObject _bgObject;
        public GameObject floorSelectedTile;
        GameObject _guiBgGuideGo;

        public CompBgMultiSelectableObject( BgObject bgObject )
        {
            _bgObject = bgObject;

            if (_bgObject != null)
            {
                // The guide prefab is loaded by resource path and spawned at the building's
                // position, shifted by the quarter-view camera offset. It is then parented under
                // the building's component object so it follows that object, and it starts hidden.
                floorSelectedTile = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>("System/Bg/GUITileGuide/GUITileGuideMulti_1x1_Prefab"), _bgObject.position + RenriVo.Controller.SubController.QuarterMapSubController.QUATER_CAMERA_POS * 1.0f, Quaternion.identity) as GameObject;
                floorSelectedTile.transform.parent = _bgObject.compBgObject.transform;
                floorSelectedTile.SetActive(false);
            }
        }


        public void ActivateFloorTile( bool enable )
        {
            if (_bgObject != null)
            {
                floorSelectedTile.SetActive(enable);
            }


            // Enabling also moves the whole tile hierarchy to the Floor layer and resets it to the
            // placeable colour; disabling moves it back to the Default layer.
            if (enable == true)
            {
                RenriVoUtility.SetLayerRecursively(floorSelectedTile, "Floor");

				if (_bgObject != null)
				{
					SetFloorColor(true);
				}

            }
            else
            {
                RenriVoUtility.SetLayerRecursively(floorSelectedTile, "Default");

            }
        }


        public void SetFloorColor( bool isPlaceable )
        {
            if (isPlaceable)
            {
                // The colour is handed to the first JMaterialColorSinAnimation on the tile or its
                // children, which is looked up again on every call.
                floorSelectedTile.GetComponentInChildren<J.JMaterialColorSinAnimation>().ChangeColor(new Color(0.2f, 1f, 0f));
            }
            else
            {
				floorSelectedTile.GetComponentInChildren<J.JMaterialColorSinAnimation>().ChangeColor( new Color( 1f, 0.1f, 0.0f ) );
            }
        }
    }


}
