/*
 * Shows one unlock entry in a draggable list, along with a count label. The entry's image is
 * either an instantiated thumbnail prefab or an atlas sprite scaled to a fixed height. The two
 * SetUnlockItemImage overloads turn on opposite child objects, so only one form of image is
 * visible at a time.
 */
using UnityEngine;

using RenriVo;
using RenriVo.Base;
using RenriVo.GUI;

using RenriVo.Manager;

namespace RenriVo.GUI.Components
{
	public class UnlockComponent : MonoBehaviour {

		public UILabel componentCountLabelUi;
		public UISprite componentImageUi;
		public GameObject componentThumbnailParent;
		
		public void Init()
		{
			// Expects the list's draggable panel to sit two levels up in the hierarchy, on the
			// grandparent.
			GetComponent<UIDragPanelContents>().draggablePanel = transform.parent.parent.GetComponent<UIDraggablePanel>();
		}
		
		public void SetUnlockItemImage(GameObject thumbnailPrefab)
		{
			componentThumbnailParent.SetActive(true);
			componentImageUi.gameObject.SetActive(false);

			
			// Clears any earlier thumbnail so that repeated calls never stack prefabs.
			RenriVoUtility.DeleteChildObject(componentThumbnailParent, true);
			
			GameObject obj = GameObject.Instantiate(thumbnailPrefab) as GameObject;
			// Parents the prefab and resets its position and scale so it sits at the thumbnail
			// slot's origin at unit size.
			obj.transform.parent = componentThumbnailParent.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
		}

		public void SetUnlockItemImage(UIAtlas atlas, string imagePath)
		{
			componentThumbnailParent.SetActive(false);
			
			componentImageUi.gameObject.SetActive(true);

			componentImageUi.atlas     = atlas;
			componentImageUi.spriteName     = imagePath;
			
			componentImageUi.MakePixelPerfect();
			
			Vector3 size = componentImageUi.transform.localScale;
			// Scales the sprite evenly so its height after pixel-perfect sizing becomes 75. For
			// example, a sprite 150 high gets a factor of 0.5, which keeps its aspect ratio.
			float retio = 75f / size.y;
			componentImageUi.transform.localScale = retio * size;
		}

		public void SetUnlockItemCount(string unlockCount)
		{
			componentCountLabelUi.text = unlockCount;
		}
	}
}
