/*
 * Fills one card of a multi-summon result screen from an InitArgument holding a hero and a card
 * type. A PREMIUM card writes the hero's face texture, name and grade into the list component,
 * hides its sleeping, selected and new markers, and shows the guarantee badge and the
 * grade-5-or-higher badge. A BONUS card instead spawns a UI hero model under heroModelParent. Each
 * Init first hides both badges and destroys the model left by an earlier BONUS call, so one
 * component can be reused.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using Player.Hero;

namespace RenriVo.GUI.Components
{
	public class HeroMultiSummonComponent : MonoBehaviour 
	{
		[Beebyte.Obfuscator.Skip]
		public enum CardType
		{
			PREMIUM, BONUS
		}

		public HeroListComponent heroListComponent;
		public GameObject heroModelParent;
		public GameObject guaranteeGo;
		public GameObject over5GradeGo;

		private HeroMultiSummonResultWindow _heroMultiSummonResultWindow;
		private HeroObject _heroObject;

		public void Init(object windowInitArg)
		{
			// The cast needs an InitArgument; any other argument type makes it throw.
			var argument = (InitArgument)windowInitArg;
			_heroMultiSummonResultWindow = WindowManager.instance.GetWindow<HeroMultiSummonResultWindow>();

			if (guaranteeGo != null)
			{
				guaranteeGo.SetActive(false);
			}
						
			if (over5GradeGo != null)
			{
				over5GradeGo.SetActive(false);
			}

			// Only a BONUS call sets _heroObject, so this removes that model before the card is
			// filled again.
			if(_heroObject != null)
			{
				_heroObject.DestroyHeroGo();
			}

			if(argument.cardType == CardType.PREMIUM)
			{
				heroListComponent.mainTexture.mainTexture = argument.heroObject.heroResourceTable.heroFaceTexture;
				heroListComponent.nameLabel.text = argument.heroObject.heroName;
				heroListComponent.heroGradeComponent.Init(argument.heroObject.heroProductTable, true);
				heroListComponent.sleepingGo.SetActive(false);
				heroListComponent.selectedEffectGo.SetActive(false);
				heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);

				var imageButton = heroListComponent.imageButtonGo.GetComponent<UIImageButton>();
				// Without the button component the method stops here, and both badges stay hidden
				// from the reset above.
				if( imageButton == null )
					return;

				NguiController.instance.ChangeHeroImageButton(imageButton, argument.heroObject.heroProductTable);
				// Pressed and normal sprites are the same, so pressing does not change the card
				// image.
				imageButton.pressedSprite = imageButton.normalSprite;

				guaranteeGo.SetActive(argument.heroObject.isFixedHero);
				// A grade of 5 or 6 shows this badge; grade 4 hides it.
				over5GradeGo.SetActive(argument.heroObject.heroProductTable.grade >= 5);
			}
			else if(argument.cardType == CardType.BONUS)
			{
				// The model is kept so the next Init can destroy it.
				_heroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModelParent, argument.heroObject.heroProductTable, argument.heroObject.id, true);
			}
		}		

		public struct InitArgument
		{
			public HeroObject heroObject;
			public CardType cardType;
		}
	}
}
