/*
 * Dresses a HeroListComponent as a display-only hero icon. It shows the face, the level and a
 * grade-coloured frame on the image button, and hides the checkbox and the badge.
 */
using UnityEngine;

using Player.Hero;

namespace RenriVo.GUI.Components.ListComponentUtility;

public class CombinePerformIcon : MonoBehaviour 
{
	public CombinePerformIcon()
	{
	}
	
	public void Init(HeroObject iconHeroObject)
	{
		if(iconHeroObject == null)
			return;
		
		HeroListComponent heroListComponent = gameObject.GetComponent<HeroListComponent>();
		
		if(heroListComponent == null)
			return;
		
		heroListComponent.mainTexture.mainTexture = iconHeroObject.heroResourceTable.heroFaceTexture;
		heroListComponent.mainTexture.MakePixelPerfect();
		
		heroListComponent.nameLabel.text = string.Format("Lv{0}", iconHeroObject.heroProductTable.level);

		// 버튼상태만 초기화
		heroListComponent.imageButtonGo.SetActive(true);
		heroListComponent.checkboxGo.SetActive(false);
		
		heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);

		UIImageButton sendMessage = heroListComponent.imageButtonGo.GetComponent<UIImageButton>();

		// Without a UIImageButton the face and level are still set, but the frame keeps its prefab
		// sprites.
		if(sendMessage == null)
		 	return;
			
		switch(iconHeroObject.heroProductTable.grade)
		{
		case 6:
			sendMessage.normalSprite = "CommonButton_BigBase_Hero";
			break;
		case 5:
			sendMessage.normalSprite = "CommonButton_BigBase_HeroSilver";
			break;
		case 4:
			sendMessage.normalSprite = "CommonButton_BigBase_HeroBronze";
			break;
		default:
			sendMessage.normalSprite = "CommonButton_BigBase_NoRim_normal";
			break;
		}

		// Hover and pressed reuse the normal sprite, so the icon looks the same when it is
		// touched.
		sendMessage.hoverSprite = sendMessage.normalSprite;
		sendMessage.pressedSprite = sendMessage.normalSprite;

	}
}
