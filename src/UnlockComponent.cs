/*
 * One unlock entry in a draggable list, shown either as an instantiated thumbnail prefab or as an
 * atlas sprite, with a count label. Each image setter shows its own kind and hides the other.
 */
using UnityEngine;
using RenriVo.Base;

public class UnlockComponent : MonoBehaviour
{
	private const float MAX_UI_HEIGHT = 75f;

	public UILabel componentCountLabelUi;
	public UISprite componentImageUi;
	public GameObject componentThumbnailParent;

	public void Init()
	{
		// The panel is taken from the grandparent, so the entry must sit two levels below it.
		GetComponent<UIDragPanelContents>().draggablePanel = transform.parent.parent.GetComponent<UIDraggablePanel>();
	}

	public void SetUnlockItemImage(GameObject thumbnailPrefab)
	{
		componentThumbnailParent.SetActive(true);
		componentImageUi.gameObject.SetActive(false);
		// Old thumbnails are removed before the new one is parented.
		RenriVoUtility.DeleteChildObject(componentThumbnailParent, true);
		GameObject newThumbnail = Instantiate(thumbnailPrefab) as GameObject;
		newThumbnail.transform.parent = componentThumbnailParent.transform;
		newThumbnail.transform.localPosition = Vector3.zero;
		newThumbnail.transform.localScale = Vector3.one;
	}

	public void SetUnlockItemImage(UIAtlas atlas, string imagePath)
	{
		componentThumbnailParent.SetActive(false);
		componentImageUi.gameObject.SetActive(true);
		componentImageUi.atlas = atlas;
		componentImageUi.spriteName = imagePath;
		componentImageUi.MakePixelPerfect();
		Vector3 localScale = componentImageUi.transform.localScale;
		// Uniform scale so the height lands on 75: a 100x150 pixel-perfect sprite becomes 50x75.
		float ratio = MAX_UI_HEIGHT / localScale.y;
		componentImageUi.transform.localScale = ratio * localScale;
	}

	public void SetUnlockItemCount(string unlockCount)
	{
		componentCountLabelUi.text = unlockCount;
	}
}
