/*
 * Shows a limited-count hero offered by a shop event and opens its detail subwindow on click. Init
 * finds the event by id and reads its first product to get the special hero type, then the hero's
 * product table. From these it fills the name, remaining count, face texture, background and
 * grade. Any failed lookup returns early and leaves the labels as they were.
 */
using UnityEngine;
using System.Linq;

using RenriVo;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopHeroProductItem : MonoBehaviour
	{
		public UILabel heroNameLabel;
		
		public UILabel remainingCountLabel;
		
		public UITexture heroThumbnail;
		
		public UISprite heroBackground;
		
		public HeroGradeComponent heroGradeComponent;
		
		public GameObject eventImage;
		
		Base.Event.LimitedCountHero _limitedCountHero;
		
		Player.Hero.HeroObject _heroObject;
		
		Player.Hero.HeroProductTable _heroProductTable;
		
		Player.Hero.SpecialHeroTypeInfoTable _specialHeroTypeInfoTable;
		
		public void Init(string eventId, int remainingCount = 0)
		{
			if (Manager.EventManager.instance.eventShopProducts == null)
				return;
			
			if (Manager.EventManager.instance.eventShopProducts.ContainsKey(eventId) == false)
				return;
			
			// The event image is turned on before the event's type and tables are checked, so it
			// stays on even when a later step returns early.
			eventImage.SetActive(true);
			_limitedCountHero = (Manager.EventManager.instance.eventShopProducts[eventId] as Base.Event.LimitedCountHero);
			if (_limitedCountHero != null)
			{
				// Only the first product entry of the event picks the hero.
				_specialHeroTypeInfoTable = Player.Hero.HeroTable.instance.GetSpecialHeroTypeInfoTable(_limitedCountHero.products.ElementAt(0));
				if (_specialHeroTypeInfoTable == null)
					return;
					
				_heroProductTable = Player.Hero.HeroTable.instance.GetHeroProductTable(_specialHeroTypeInfoTable.heroType);
				
				if (_specialHeroTypeInfoTable != null && _heroProductTable != null)
				{
					heroNameLabel.text = _heroProductTable.name;
					remainingCountLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), _limitedCountHero.count);
					heroThumbnail.mainTexture = _heroProductTable.heroResourceTable.heroFaceTexture;
					NguiController.instance.ChangeHeroButton(heroBackground, _heroProductTable);
					heroGradeComponent.Init(_heroProductTable);
				}
				else
				{
					return;
				}
			}
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickHeroProduct()
		{
			GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>().ShowLimitedCountHeroSubwindow(_limitedCountHero);
		}
	}
}
