/*
 * Holds Inspector references to the labels, textures, sprites and child objects of one hero list
 * entry, and has no behavior of its own.
 */
using UnityEngine;

public class HeroListComponent : MonoBehaviour
{
	public UILabel nameLabel;
	public UITexture mainTexture;
	public UISprite newOrPlacedSprite;
	public HeroGradeComponent heroGradeComponent;

	public GameObject imageButtonGo;
	public GameObject checkboxGo;
	public GameObject emptyButtonGo;

	public GameObject sleepingGo;

	public UISprite spriteBg;
	public GameObject selectedEffectGo;
	public GameObject dummyGo;
	public GameObject RewardNotificationCountGo;

	public GameObject NextArrow;

}
