/*
 * Sets up one card in the multi-summon result window from an InitArgument. A premium card fills a
 * hero list entry with the hero's face, name, grade and a grade-based frame, while a bonus card
 * builds the hero's 3D model under heroModelParent. The model built by an earlier Init on this
 * component is destroyed first.
 */
using UnityEngine;
using Player.Hero;

public class HeroMultiSummonComponent : MonoBehaviour {   
    
    /// <summary>
    /// Selects which branch Init takes for a card.
    /// </summary>
    public enum CardType
    {
        PREMIUM,
        BONUS,
    }
    
    public struct InitArgument
    {
        public HeroObject heroObject;
        public CardType cardType;    
    }

    public HeroListComponent heroListComponent;
    public GameObject heroModelParent;
    
    private HeroMultiSummonResultWindow _heroMultiSummonResultWindow;
    private HeroObject _heroObject;
    
    /// <summary>
    /// windowInitArg must be a boxed InitArgument; the unboxing cast throws for anything else,
    /// including null.
    /// </summary>
    public void Init(object windowInitArg)
    {
        if (!(windowInitArg is InitArgument))
        {
        }

        InitArgument arg = (InitArgument)windowInitArg;
        _heroMultiSummonResultWindow = WindowManager.instance.GetWindow<HeroMultiSummonResultWindow>();
        
        // Destroys the model kept from an earlier bonus-card Init before this card is set up.
        if (_heroObject != null)
        {
            _heroObject.DestroyHeroGo();
        }
        if (arg.cardType == CardType.PREMIUM)
        {
            
            heroListComponent.mainTexture.mainTexture = arg.heroObject.heroResourceTable.heroFaceTexture;
            heroListComponent.nameLabel.text = arg.heroObject.heroProductTable.name;
            heroListComponent.heroGradeComponent.Init(arg.heroObject.heroProductTable, true);
            // The sleeping, selected and new-or-placed markers from the list entry are all hidden
            // on a summon result.
            heroListComponent.sleepingGo.SetActive(false);
            heroListComponent.selectedEffectGo.SetActive(false);
            heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            
            // Without a UIImageButton, the method returns and the frame sprites are left as they
            // were.
            UIImageButton imageButton = heroListComponent.imageButtonGo.GetComponent<UIImageButton>();
            if (imageButton == null)
                return;
    
            // The frame is chosen by grade: 6, 5 and 4 get their own frames, and any other grade
            // gets the plain one. The hover and pressed sprites copy the normal sprite, so the
            // frame does not change on interaction.
            switch(arg.heroObject.heroProductTable.grade)
            {
                case 6:
                    imageButton.normalSprite = "CommonButton_BigBase_Hero";
                    break;
                case 5:
                    imageButton.normalSprite = "CommonButton_BigBase_HeroSilver";
                    break;
                case 4:
                    imageButton.normalSprite = "CommonButton_BigBase_HeroBronze";
                    break;
                default:
                    imageButton.normalSprite = "CommonButton_BigBase_NoRim_normal";
                    break;
            }
            
            imageButton.hoverSprite = imageButton.normalSprite;
            imageButton.pressedSprite = imageButton.normalSprite;
        }
        else if(arg.cardType == CardType.BONUS)
        {
            // Keeps the created model so the next Init can destroy it.
            _heroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModelParent, arg.heroObject.heroProductTable, arg.heroObject.id, true);
        }
    }
}
