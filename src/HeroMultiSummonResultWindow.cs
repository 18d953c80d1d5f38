/*
 * Shows the result of a multi-hero premium summon as a grid of cards plus one bonus card, and
 * reveals the heroes one at a time. The first Init call (nextIndex 0) builds the cards. Each
 * reveal step pushes a single-hero HeroSummonResultWindow through ShowHeroSummonResult and
 * advances initArg.nextIndex. Any later Init call with a nonzero nextIndex replays the card
 * animations up to that index. The skip path, SkipResultWindow, reveals the remaining cards in 0.7
 * s steps, and the retry button spends gems on a new summon whose list is fed back into Init by
 * SummonMultiHeroCallback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Player;
using Player.Hero;

public class HeroMultiSummonResultWindow : BaseWindow
{
    /// <summary>
    /// Kept between Init calls, so its nextIndex records how far the reveal has gone.
    /// OnClickOkButton and RetrySummonHero replace it with a fresh instance so the next Init starts
    /// over at index 0.
    /// </summary>
    public InitArguments initArg = new InitArguments();

    public GameObject premiumCardPrefab;
    public GameObject bonusCardPrefab;

    public List<HeroMultiSummonComponent> summonComponentList = new List<HeroMultiSummonComponent>();
    public HeroMultiSummonComponent bonusHeroComponent;
    public UIGrid heroCardGrid;

    public GameObject bonusCardParent;

    public GameObject bonusHeroGradePanel;
    public GameObject[] heroGrades;
    public UILabel bonusHeroNameLabel;

    public UILabel retryButtonLabel;

    public GameObject resultButtonFrameGo;
    public GameObject screenshotGo;
    public GameObject screenshotPostGo;

    public GameObject frameGo;

    public GameObject discountEventGo;
    public UILabel discountEventLabel;
    /// <summary>
    /// Checked and destroyed in Close.
    /// </summary>
    HeroObject _summonedBonusHero = null;
    HeroSummonWindow.SummonType _heroSummonType;

    /// <summary>
    /// Filled in InitResultWindow; a null eventId means no discount applies. The eventId is also
    /// passed along when a retry summon is made.
    /// </summary>
    EventManager.appliedEventInfo eventInfo;
    bool _isDiscountEvent = false;
    /// <summary>
    /// Set when a retry failed for lack of gems and the gem popup was shown, so the next Init makes
    /// the result buttons and frame visible at once.
    /// </summary>
    bool _isAfterGemShopping = false;
    /// <summary>
    /// Cleared by Init and set by the first retry click. While it is set and more than 10 slots are
    /// free, further retry clicks are ignored, which blocks a second summon before the first one's
    /// result has arrived.
    /// </summary>
    bool _isSummonTried = false;

    HeroProductTable _maxGradeHeroTable;
    /// <summary>
    /// Built in SetSummonedHeroes from the highest-grade hero in the list.
    /// </summary>
    string postingMsg;

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);
        if (windowInitArg is InitArguments)
        {
            // Only a fresh run (stored nextIndex 0) takes the incoming argument. During a reveal
            // the stored argument, with its advanced nextIndex, is kept and the passed one is
            // ignored.
            if (initArg.nextIndex == 0)
            {
                initArg = (InitArguments)windowInitArg;
            }
            List<HeroObject> summonedHeroList = initArg.summonedHeroList;
            _heroSummonType = initArg.heroSummonType;
            if (summonedHeroList != null)
            {
                // Only ten-summon results are handled, so Init leaves the window as it is for any
                // other summon type.
                if (_heroSummonType == HeroSummonWindow.SummonType.PREMIUM10)
                {
                    PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
                    // The retry price is wrapped in an NGUI colour tag when the player holds fewer
                    // gems than it costs.
                    if (playerData.basicData.gem >= ConfigDataTable.instance.premium10Price)
                    {
                        retryButtonLabel.text = string.Format("{0}",ConfigDataTable.instance.premium10Price);
                    }
                    else
                    {
                        retryButtonLabel.text = string.Format("[FF0000]{0}[-]",ConfigDataTable.instance.premium10Price);
                    }
                    resultButtonFrameGo.SetActive(false);
                    screenshotGo.SetActive(false);
                    _isSummonTried = false;
                    if (_isAfterGemShopping)
                    {
                        resultButtonFrameGo.SetActive(true);
                        frameGo.SetActive(true);
                    }
                    else
                    {
                        // Turning the frame off and then on re-enables it even if it was already
                        // active, so its components get a fresh enable.
                        frameGo.SetActive(false);
                        frameGo.SetActive(true);
                    }
                    // The first entry builds the cards from scratch, and later entries only set
                    // each card's animation state from nextIndex.
                    if (initArg.nextIndex == 0)
                    {
                        InitResultWindow();
                    }
                    else
                    {
                        SetSummonedHeroes();
                    }

                    // Skip takes priority. Otherwise the next hero is revealed while any remain,
                    // and once nextIndex reaches the list count the result buttons appear instead
                    // (for 11 heroes, at nextIndex 11).
                    if (initArg.isSkip)
                        StartCoroutine(SkipResultWindow());
                    else if (initArg.nextIndex < initArg.summonedHeroList.Count)
                        StartCoroutine(ShowHeroSummonResult());
                    else
                        resultButtonFrameGo.SetActive(true);

                    screenshotGo.SetActive(false);
                    screenshotPostGo.SetActive(false);
                }
            }
        }
    }

    public override void Close()
    {
        base.Close();
        if (_summonedBonusHero != null)
        {
            _summonedBonusHero.DestroyHeroGo();
            _summonedBonusHero = null;
        }

        bonusHeroNameLabel.gameObject.SetActive(false);
        bonusHeroGradePanel.SetActive(false);
        for (int i = 0; i < heroGrades.Length; i++)
        {
            heroGrades[i].SetActive(false);
        }
    }

    /// <summary>
    /// Waits one second, then pushes the detail window for the hero at the current nextIndex. The
    /// index is only incremented after the push, so that window gets the current hero and the next
    /// Init call sees the advanced count.
    /// </summary>
    IEnumerator ShowHeroSummonResult()
    {
        yield return new WaitForSeconds(1.0f);

        HeroSummonResultWindow.InitArguments summonResultWindowInitArg = new HeroSummonResultWindow.InitArguments();
        summonResultWindowInitArg.heroSummonType = HeroSummonWindow.SummonType.PREMIUM10;
        summonResultWindowInitArg.summonedHero = initArg.summonedHeroList[initArg.nextIndex];
        WindowManager.instance.PushWindow<HeroSummonResultWindow>(summonResultWindowInitArg);

        initArg.nextIndex++;
    }

    void InitResultWindow()
    {
        eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON);
        _isDiscountEvent = (eventInfo.eventId != null);
        discountEventGo.SetActive(_isDiscountEvent);
        if (discountEventGo.activeSelf)
        {
            discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_DiscountGem), eventInfo.rate);
        }

        // Old cards are destroyed before the new ones are built. The component list is cleared as
        // well so it holds no references to destroyed cards.
        ResetSummonedHeroes();
        summonComponentList.Clear();
        for (int i = 0; i < initArg.summonedHeroList.Count; ++i)
        {

            // Every entry except the last becomes a premium card in the grid, and the last one
            // becomes the bonus card under bonusCardParent. With 11 heroes, indices 0–9 are
            // premium cards named "00" to "09" and index 10 is the bonus card.
            if (i < initArg.summonedHeroList.Count - 1)
            {
                GameObject go = Instantiate(premiumCardPrefab) as GameObject;
                HeroMultiSummonComponent component = go.GetComponent<HeroMultiSummonComponent>();
                component.transform.parent = heroCardGrid.transform;
                component.transform.localPosition = Vector3.zero;
                component.transform.localScale = Vector3.one;
                go.name = i.ToString("D2");

                HeroMultiSummonComponent.InitArgument initArgument = new HeroMultiSummonComponent.InitArgument();
                initArgument.heroObject = initArg.summonedHeroList[i];
                initArgument.cardType = HeroMultiSummonComponent.CardType.PREMIUM;
                component.Init(initArgument);
                summonComponentList.Add(component);
            }
            else
            {
                GameObject go = Instantiate(bonusCardPrefab) as GameObject;
                HeroMultiSummonComponent component = go.GetComponent<HeroMultiSummonComponent>();
                component.transform.parent = bonusCardParent.transform;
                component.transform.localPosition = Vector3.zero;
                component.transform.localScale = Vector3.one;
                bonusHeroComponent = component;

                HeroMultiSummonComponent.InitArgument initArgument = new HeroMultiSummonComponent.InitArgument();
                initArgument.heroObject = initArg.summonedHeroList[i];
                initArgument.cardType = HeroMultiSummonComponent.CardType.BONUS;
                bonusHeroComponent.Init(initArgument);
            }
        }

        heroCardGrid.repositionNow = true;
    }

    /// <summary>
    /// Walks the whole list to find the highest-grade hero for the posting message and sets each
    /// card's animator relative to nextIndex.
    /// </summary>
    void SetSummonedHeroes()
    {
        HeroProductTable maxGradeTable = null;
        for (int i = 0; i < initArg.summonedHeroList.Count; ++i)
        {
            // The strict less-than keeps the earliest hero when several share the top grade.
            if (maxGradeTable != null)
            {
                if (maxGradeTable.grade < initArg.summonedHeroList[i].heroProductTable.grade)
                {
                    maxGradeTable = initArg.summonedHeroList[i].heroProductTable;
                }
            }
            else
            {
                maxGradeTable = initArg.summonedHeroList[i].heroProductTable;
            }


            if (i < summonComponentList.Count)
            {
                // Example with nextIndex 3: cards 0 and 1 jump to the end of "on" (normalized time
                // 1), card 2 plays "on" from its start, and cards from 3 on are held at the start
                // of "off".
                if (i < initArg.nextIndex - 1)
                {
                    summonComponentList[i].GetComponent<Animator>().Play("on", 0, 1);
                }
                else if (i == initArg.nextIndex - 1)
                {
                    summonComponentList[i].GetComponent<Animator>().Play("on");
                }
                else
                {
                    summonComponentList[i].GetComponent<Animator>().Play("off", 0, 0);
                }
            }
            else
            {
                // Indices past the premium cards refer to the bonus hero, which is only shown once
                // nextIndex equals the list count, that is after the last reveal has been pushed.
                if (initArg.nextIndex == initArg.summonedHeroList.Count)
                {
                    bonusHeroGradePanel.gameObject.SetActive(true);

                    for (int j = 0; j < heroGrades.Length; j++)
                    {
                        // Grade icons are indexed from zero, so grade 3 lights heroGrades[2] and
                        // hides the rest.
                        if (j == (int)initArg.summonedHeroList[i].heroProductTable.grade - 1)
                        {
                            heroGrades[j].SetActive(true);
                        }
                        else
                        {
                            heroGrades[j].SetActive(false);
                        }
                    }

                    bonusHeroComponent.GetComponent<Animator>().Play("on");
                    bonusHeroNameLabel.text = string.Format("{0}", initArg.summonedHeroList[i].heroProductTable.name);
                    bonusHeroNameLabel.gameObject.SetActive(true);
                }
            }
        }

        postingMsg = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FacebookScreenShot_10SummonMessage), maxGradeTable.grade, maxGradeTable.name);
    }

    void ResetSummonedHeroes()
    {
        for (int i = 0; i < heroGrades.Length; i++)
        {
            heroGrades[i].SetActive(false);
        }

        // Grid children are cleared by the utility call. The bonus card sits outside the grid, so
        // it is detached and destroyed separately; detaching first takes it out of the hierarchy
        // before Unity's deferred Destroy runs.
        RenriVo.Base.RenriVoUtility.DeleteChildObject(heroCardGrid.gameObject);
        if (bonusHeroComponent != null)
        {
            bonusHeroComponent.transform.parent = null;
            Destroy(bonusHeroComponent.gameObject);
        }
    }

    /// <summary>
    /// Reveals the cards from nextIndex onward one at a time, 0.7 s apart, then shows the bonus
    /// panel, the name label and the result buttons after one more 0.7 s wait.
    /// </summary>
    public IEnumerator SkipResultWindow()
    {
        for (int i = initArg.nextIndex; i < initArg.summonedHeroList.Count; ++i)
        {
            yield return new WaitForSeconds(0.7f);
            // An index past the premium cards is the bonus hero, so it gets the grade icon and
            // name instead of a premium card animation.
            if (i < summonComponentList.Count)
            {
                summonComponentList[i].GetComponent<Animator>().Play("on");
            }
            else
            {
                for (int j = 0; j < heroGrades.Length; j++)
                {
                    if (j == (int)initArg.summonedHeroList[i].heroProductTable.grade - 1)
                    {
                        heroGrades[j].SetActive(true);
                    }
                    else
                    {
                        heroGrades[j].SetActive(false);
                    }
                }

                bonusHeroComponent.GetComponent<Animator>().Play("on");
                bonusHeroNameLabel.text = string.Format("{0}", initArg.summonedHeroList[i].heroProductTable.name);
            }
        }

		yield return new WaitForSeconds(0.7f);
		bonusHeroGradePanel.gameObject.SetActive(true);
		bonusHeroNameLabel.gameObject.SetActive(true);

		// Setting nextIndex to count + 1 makes any later Init show the buttons without revealing
		// again. SetSummonedHeroes then jumps every premium card to the end of "on" and skips the
		// bonus branch, because that branch needs nextIndex equal to count. Clearing isSkip stops
		// the skip from running again.
		initArg.nextIndex = initArg.summonedHeroList.Count + 1;
		initArg.isSkip = false;
		resultButtonFrameGo.SetActive(true);
		screenshotGo.SetActive(true);
		screenshotPostGo.SetActive(false);
	}

    public void OnClickOkButton()
    {
        // Resetting initArg makes the next opening of this window accept its new argument, since
        // Init only does so when nextIndex is 0.
        initArg = new InitArguments();
        WindowManager.instance.PopWindow();
        _isAfterGemShopping = false;
    }

    public void OnClickRetryButton()
    {
        if(_isSummonTried)
        {
            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

            if (playerData.heroData.availableSpace > 10)
                return;
        }
        _isSummonTried = true;
        RetrySummonHero();
    }

    void RetrySummonHero()
    {
        PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

        // A retry needs more than 10 free hero slots and at least the configured price in gems.
        if (playerData.heroData.availableSpace > 10)
        {
            if (playerData.basicData.gem >= ConfigDataTable.instance.premium10Price)
            {
                bonusHeroNameLabel.gameObject.SetActive(false);
                // initArg is reset before the summon so that the Init call in
                // SummonMultiHeroCallback sees nextIndex 0 and adopts the new hero list.
                initArg = new InitArguments();
                playerData.heroData.SummonMultiPremiumHero(SummonMultiHeroCallback, eventInfo.eventId);
            }
            else
            {
                PopupHelper.instance.NeedGemPopup();
                _isAfterGemShopping = true;
            }
        }
        else
        {
            if (playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
            }
            else
            {
                // Example: with 7 free slots the popup asks for 11 − 7 = 4 more. RetrySummonHero
                // is passed as the popup callback so the checks run again afterwards.
                int messageCnt = 11 - playerData.heroData.availableSpace;
                NguiController.instance.ShowNotEnoughHeroSlotPopup(messageCnt, RetrySummonHero);
            }
        }
    }

    void SummonMultiHeroCallback(List<HeroObject> summonedHero)
    {
        // A null list leaves the window unchanged.
        if (summonedHero == null)
        {
            return;
        }
        _isAfterGemShopping = false;
        // This local argument shadows the field. It is registered with the window manager for this
        // window and then passed to Init, which copies it into the field because RetrySummonHero
        // already reset nextIndex to 0.
        InitArguments initArg = new InitArguments();
        initArg.heroSummonType = HeroSummonWindow.SummonType.PREMIUM10;
        initArg.summonedHeroList = summonedHero;
        initArg.nextIndex = 0;
        initArg.isSkip = false;
        HeroMultiSummonResultWindow summonResultWindow = WindowManager.instance.GetWindow<HeroMultiSummonResultWindow>();
        if (summonResultWindow != null)
        {
            WindowManager.instance.SetWindowContainerArgument(summonResultWindow, initArg);
        }
        Init(initArg);
    }

    public void OnClickScreenShot()
    {
        screenshotGo.SetActive(false);
        screenshotPostGo.SetActive(false);
        // ReadyScreenshot is switched on before the capture and back off in CompleteScreenshot,
        // which then shows the post button.
        NguiController.instance.ReadyScreenshot(true);
        Main.instance.TakeScreenshot(CompleteScreenshot);
    }

    private void CompleteScreenshot()
    {
        NguiController.instance.ReadyScreenshot(false);
        screenshotGo.SetActive(false);
        screenshotPostGo.SetActive(true);
    }

    public void OnClickPost()
    {
        StartCoroutine(Main.instance.FacebookPost());
    }

    /// <summary>
    /// Carries the summoned heroes, the summon type, the index of the next hero to reveal, and
    /// whether the reveal should be skipped.
    /// </summary>
    public class InitArguments
    {
        public List<HeroObject> summonedHeroList;
        public HeroSummonWindow.SummonType heroSummonType;
        public int nextIndex;
        public bool isSkip;
    }
}
