/*
 * Fills a shop card for a limited-count hero event. Init finds the event by id and follows its
 * first product to the special hero type and then the hero product table. It sets the name,
 * remaining count, face, grade background and grade marker. A tap opens the limited-count hero
 * subwindow with the stored event.
 */
using System.Linq;
using UnityEngine;
using Player.Hero;

public class ShopHeroProductItem : MonoBehaviour {
	public UILabel heroNameLabel;
	public UILabel remainingCountLabel;
	public UITexture heroThumbnail;
	public UISprite heroBackground;
	public GameObject[] heroGrade;
	public GameObject eventImage;
	
	private LimitedCountHero _limitedCountHero;
	private HeroObject _heroObject;
	private HeroProductTable _heroProductTable;
	private SpecialHeroTypeInfoTable _specialHeroTypeInfoTable;
	
	public void Init(string eventId, int remainingCount = 0) {
		if (EventManager.instance.limitedHeroEvent == null) {
			return;
		}
		
		if (EventManager.instance.limitedHeroEvent.ContainsKey(eventId) == false) {
			return;
		}
		
		// The event image is switched on before the type check, so it shows even when the entry is
		// not a limited-count hero.
		eventImage.SetActive(true);
		
		_limitedCountHero = EventManager.instance.limitedHeroEvent[eventId] as LimitedCountHero;
		
		if (_limitedCountHero != null) {
			_specialHeroTypeInfoTable = HeroTable.instance.GetSpecialHeroTypeInfoTable(_limitedCountHero.products.ElementAt(0));
			if (_specialHeroTypeInfoTable == null) {
				return;
			}
			_heroProductTable = HeroTable.instance.GetHeroProductTable(_specialHeroTypeInfoTable.heroType);
			if (_specialHeroTypeInfoTable != null && _heroProductTable != null) {
				heroNameLabel.text = _heroProductTable.name;
				remainingCountLabel.text = string.Format(
					LocalizationSystem.LocalizationTable.instance.GetString(
						LocalizationSystem.LocalizationType.Event_Remain
					), _limitedCountHero.count
				);
				heroThumbnail.mainTexture = _heroProductTable.heroResourceTable.heroFaceTexture;
				
				string bgSpriteName = string.Empty;
				// Grades 6, 5 and 4 get their own frames, and any other grade uses the plain one.
				switch (_heroProductTable.grade) {
				case 6:
					bgSpriteName = "CommonButton_BigBase_Hero";
					break;
				case 5:
					bgSpriteName = "CommonButton_BigBase_HeroSilver";
					break;
				case 4:
					bgSpriteName = "CommonButton_BigBase_HeroBronze";
					break;
				default:
					bgSpriteName = "CommonButton_BigBase_NoRim_normal";
					break;
				}
				heroBackground.spriteName = bgSpriteName;
				
				for (int i = 0; i < heroGrade.Length; i++) {
					// Only the marker at index grade minus one is active, e.g. grade 3 lights
					// index 2. A grade outside the array's range lights none.
					heroGrade[i].SetActive(i == (_heroProductTable.grade - 1));
				}
			} else {
				return;
			}
		}
	}
	
	public void OnClickHeroProduct() {
		WindowManager.instance.GetWindow<ShopWindow>().ShowLimitedCountHeroSubwindow(_limitedCountHero);
	}
}
