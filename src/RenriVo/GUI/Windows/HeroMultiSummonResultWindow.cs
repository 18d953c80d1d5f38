/*
 * Shows the result of a premium ten-summon: one card per summoned hero in a grid, with the last
 * hero in the list shown apart as the bonus card. Heroes are revealed one at a time:
 * ShowHeroSummonResult pushes HeroSummonResultWindow for the hero at initArg.nextIndex and
 * advances that index, and a later Init replays the card animations up to it. SkipResultWindow
 * instead reveals all remaining cards in place. initArg, summonComponentList and
 * bonusHeroComponent carry state between these calls. Retry checks hero slots and gems, requests a
 * new summon and feeds the result back through Init, while the screenshot handlers swap the
 * capture and post buttons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using Player;
using Player.Hero;
using Player.Boosting;
using Player.Vip;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
    public class HeroMultiSummonResultWindow : BaseWindow
    {
        public class InitArguments
        {
            /// <summary>
            /// Every entry but the last becomes a premium card; the last entry is always treated as
            /// the bonus hero.
            /// </summary>
            public List<HeroObject> summonedHeroList;
            public HeroSummonWindow.SummonType heroSummonType;
            /// <summary>
            /// Index of the next hero to reveal. Zero means a fresh result, and a value equal to
            /// the list count means every hero has been shown.
            /// </summary>
            public int nextIndex;
            public bool isSkip;
        }
        /// <summary>
        /// Kept across Init calls; Init replaces it only while its stored nextIndex is 0, so a
        /// partly revealed summon keeps its own list and progress.
        /// </summary>
        public InitArguments initArg = new InitArguments();
        public GameObject premiumCardPrefab;
        public GameObject bonusCardPrefab;
        public HeroMultiSummonComponent bonusHeroComponent;
        public UIGrid heroCardGrid;
        public GameObject bonusCardParent;
        public GameObject bonusHeroGradePanel;
        public HeroGradeComponent heroGradeComponent;
        public UILabel bonusHeroNameLabel;
        public UILabel retryButtonLabel;
        public GameObject resultButtonFrameGo;
        public GameObject screenshotGo;
        public GameObject screenshotPostGo;
        public GameObject frameGo;

        public GameObject discountEventGo;
        public UILabel discountEventLabel;

        private HeroObject _summonedBonusHero;
        private HeroSummonWindow.SummonType _heroSummonType;
        private EventManager.appliedEventInfo eventInfo;
        private bool _isDiscountEvent;

        /// <summary>
        /// Set when retry sent the player to buy gems, so the next Init shows the result buttons at
        /// once instead of waiting for a reveal.
        /// </summary>
        private bool _isAfterGemShopping = false;
        /// <summary>
        /// Blocks repeated retry taps until Init runs again or a slot check fails.
        /// </summary>
        private bool _isSummonTried = false;

        private HeroProductTable _maxGradeHeroTable;
        private string postingMsg;

        /// <summary>
        /// Gem cost shown on the retry button and compared against the player's gems before
        /// retrying.
        /// </summary>
        private int multiSummonPrice;

        ////////////////////////////////////////////////////////////////////////////////////////
        // Window live-cycle
        ////////////////////////////////////////////////////////////////////////////////////////
        public List<HeroMultiSummonComponent> summonComponentList = new List<HeroMultiSummonComponent>();

        /// <summary>
        /// Order matters here: the arguments are adopted, the cards are built or updated, then one
        /// of the three reveal branches runs, and finally the retry price is computed.
        /// </summary>
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            if (windowInitArg is InitArguments == false)
                return;

            // When nextIndex is non-zero, a reveal is in progress, so the incoming argument is
            // ignored in favour of the stored one.
            if (initArg.nextIndex == 0)
                initArg = (InitArguments)windowInitArg;

            List<HeroObject> heroes = initArg.summonedHeroList;
            _heroSummonType = initArg.heroSummonType;

            if (heroes == null || _heroSummonType != HeroSummonWindow.SummonType.PREMIUM10)
                return;

            PlayerData myPlayerData = Main.instance.myPlayerDataManager.playerData;

            // 초기창 세팅.
            resultButtonFrameGo.SetActive(false);
            screenshotGo.SetActive(false);
            bonusHeroGradePanel.SetActive(false);

            _isSummonTried = false;

            if (_isAfterGemShopping == true)
            {
                resultButtonFrameGo.SetActive(true);
                frameGo.SetActive(true);
            }
            else
            {
                // Turning the frame off and on in the same call makes Unity run its disable and
                // enable handlers again.
                frameGo.SetActive(false);
                frameGo.SetActive(true);
            }

            // A fresh result rebuilds all cards; otherwise the existing cards are only re-animated
            // up to nextIndex.
            if (initArg.nextIndex == 0)
                InitResultWindow();
            else
                SetSummonedHeroes();

            screenshotGo.SetActive(false);
            screenshotPostGo.SetActive(false);

            if (initArg.isSkip == true)
                StartCoroutine(SkipResultWindow());
            else if (initArg.nextIndex < initArg.summonedHeroList.Count)
                StartCoroutine(ShowHeroSummonResult());
            else
            {
                resultButtonFrameGo.SetActive(true);
                screenshotGo.SetActive(true);
                screenshotPostGo.SetActive(false);
            }

            // eventInfo is assigned only in InitResultWindow, so continuation calls reuse the
            // event found when the result was first built. The VIP discount below is subtracted
            // after the event discount is applied.
            int discountedSummonGemPrice = EventManager.instance.CalcDiscountedValue(ConfigDataTable.instance.premium10Price, eventInfo.rate);

            VipRewardTable currentVipReward = Main.instance.myPlayerDataManager.playerData.vipData.cachedCurrentVipRewardTable;
            discountedSummonGemPrice -= currentVipReward != null ? currentVipReward.multiSummonDiscount : 0;

            multiSummonPrice = discountedSummonGemPrice;

            // The NGUI colour tags [FF0000] and [-] paint the price red when the player cannot
            // afford it.
            if (myPlayerData.basicData.gem >= multiSummonPrice)
                retryButtonLabel.text = multiSummonPrice.ToString();
            else
                retryButtonLabel.text = "[FF0000]" + multiSummonPrice + "[-]";
        }

        public override void Close()
        {
            base.Close();

            // Releases the held bonus hero object and hides the bonus widgets, so the window
            // starts with them hidden the next time it opens.
            if (_summonedBonusHero != null)
            {
                _summonedBonusHero.DestroyHeroGo();
                _summonedBonusHero = null;
            }

            bonusHeroNameLabel.gameObject.SetActive(false);
            bonusHeroGradePanel.SetActive(false);
        }

        /// <summary>
        /// Waits one second, shows the single-hero result for the current index, then advances the
        /// index so the next Init call knows how far the reveal has gone.
        /// </summary>
        IEnumerator ShowHeroSummonResult()
        {
            yield return new WaitForSeconds(1.0f);

            HeroSummonResultWindow.InitArguments summonResultWindowInitArg = new HeroSummonResultWindow.InitArguments();
            summonResultWindowInitArg.heroSummonType = HeroSummonWindow.SummonType.PREMIUM10;
            summonResultWindowInitArg.summonedHero = initArg.summonedHeroList[initArg.nextIndex];
            WindowManager.instance.PushWindow<HeroSummonResultWindow>(summonResultWindowInitArg, true);

            initArg.nextIndex++;
        }

        private void InitResultWindow()
        {
            // Looks up the hero-summon discount event; a null eventId means no event applies.
            eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1); // Hero summon discount 이벤트 적용받는지 확인.

            _isDiscountEvent = eventInfo.eventId == null ? false : true;
            discountEventGo.SetActive(_isDiscountEvent);
            if (discountEventGo.activeSelf == true)
            {
                discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), eventInfo.rate);
            }

            // Removes the cards left from the previous result before building the new ones, so the
            // grid never holds two sets.
            ResetSummonedHeroes();

            summonComponentList.Clear();

            for (int a = 0; a < initArg.summonedHeroList.Count; a++)
            {
                // Only the last list entry fails this test; with 11 heroes, indexes 0 to 9 go to
                // the grid and index 10 becomes the bonus card.
                if (a < initArg.summonedHeroList.Count - 1)
                {
                    GameObject summonedHero = GameObject.Instantiate(premiumCardPrefab) as GameObject;
                    HeroMultiSummonComponent summonedHeroComponent = summonedHero.GetComponent<HeroMultiSummonComponent>();

                    {
                        summonedHeroComponent.transform.parent = heroCardGrid.transform;
                        summonedHeroComponent.transform.localPosition = Vector3.zero;
                        summonedHeroComponent.transform.localScale = Vector3.one;
                        // Each card is named by its two-digit index, for example "03" for the
                        // fourth hero.
                        summonedHeroComponent.name = a.ToString("D2");

                        HeroMultiSummonComponent.InitArgument initArg1 = new HeroMultiSummonComponent.InitArgument();
                        initArg1.heroObject = initArg.summonedHeroList[a];
                        initArg1.cardType = HeroMultiSummonComponent.CardType.PREMIUM;

                        summonedHeroComponent.Init(initArg1);

                        summonComponentList.Add(summonedHeroComponent);
                    }
                }
                else  // bonus hero의 경우
                {
                    GameObject summonedHero = GameObject.Instantiate(bonusCardPrefab) as GameObject;
                    HeroMultiSummonComponent summonedHeroComponent = summonedHero.GetComponent<HeroMultiSummonComponent>();

                    {
                        summonedHeroComponent.transform.parent = bonusCardParent.transform;
                        summonedHeroComponent.transform.localPosition = Vector3.zero;
                        summonedHeroComponent.transform.localScale = Vector3.one;

                        bonusHeroComponent = summonedHeroComponent;

                        HeroMultiSummonComponent.InitArgument initArg1 = new HeroMultiSummonComponent.InitArgument();
                        initArg1.heroObject = initArg.summonedHeroList[a];
                        initArg1.cardType = HeroMultiSummonComponent.CardType.BONUS;

                        bonusHeroComponent.Init(initArg1);
                    }
                }
            }

            // Asks the NGUI grid to lay out the newly added cards again.
            heroCardGrid.repositionNow = true;
        }

        private void SetSummonedHeroes()
        {
            // Tracks the highest grade over the whole list. A hero replaces the current pick only
            // when its grade is strictly higher, so on a tie the earlier hero stays. The result
            // feeds the post message.
            HeroProductTable maxGradeTable = null;

            for (int b = 0; b < initArg.summonedHeroList.Count; b++)
            {
                if (maxGradeTable != null)
                {
                    if (maxGradeTable.grade < initArg.summonedHeroList[b].heroProductTable.grade)
                        maxGradeTable = initArg.summonedHeroList[b].heroProductTable;
                }
                else
                    maxGradeTable = initArg.summonedHeroList[b].heroProductTable;

                if (b < summonComponentList.Count)
                {
                    // For example, with nextIndex 3, cards 0 and 1 jump to the end of "on", card 2
                    // plays "on" from the start, and later cards are held at the start of "off".
                    if (b < initArg.nextIndex - 1)
                        summonComponentList[b].GetComponent<Animator>().Play("on", 0, 1.0f);
                    else if (b == initArg.nextIndex - 1)
                        summonComponentList[b].GetComponent<Animator>().Play("on");
                    else
                        summonComponentList[b].GetComponent<Animator>().Play("off", 0, 0.0f);
                }
                else if (initArg.nextIndex == initArg.summonedHeroList.Count)
                {
                    bonusHeroGradePanel.gameObject.SetActive(true);
                    heroGradeComponent.Init(initArg.summonedHeroList[b].heroProductTable, true);

                    bonusHeroComponent.GetComponent<Animator>().Play("on");
                    bonusHeroNameLabel.text = string.Format("{0}", initArg.summonedHeroList[b].heroName);
                    bonusHeroNameLabel.gameObject.SetActive(true);

                    screenshotGo.SetActive(true);
                    screenshotPostGo.SetActive(false);
                }
            }

            // maxGradeTable stays null when the list is empty.
            postingMsg = string.Format(LocalizationTable.instance.GetString(LocalizationType.FacebookScreenShot_10SummonMessage), maxGradeTable.grade, maxGradeTable.name);
        }

        private void ResetSummonedHeroes()
        {
            RenriVoUtility.DeleteChildObject(heroCardGrid.gameObject, true);

            if (bonusHeroComponent != null)
            {
                // The bonus card is detached first because Destroy only takes effect at the end of
                // the frame.
                bonusHeroComponent.transform.parent = null;
                GameObject.Destroy(bonusHeroComponent.gameObject);
            }
        }

        /// <summary>
        /// Reveals every hero from the current index onward with 0.7 seconds between cards. For
        /// each hero it also marks collection rewards as possible when the player has a collection
        /// entry for that hero type, and counts max-level heroes toward the "count_HeroLevelMax"
        /// achievement.
        /// </summary>
        public IEnumerator SkipResultWindow()
        {
            for (int nextIndex = initArg.nextIndex; nextIndex < initArg.summonedHeroList.Count; nextIndex++)
            {
                HeroCollectionObject collectionObj;

                if (Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects.TryGetValue(initArg.summonedHeroList[nextIndex].heroProductTable.heroType, out collectionObj) == true)
                {
                    Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects[initArg.summonedHeroList[nextIndex].heroProductTable.heroType].SetGetRewardState(HeroCollectionObject.CompensateState.Possible);

                    if (initArg.summonedHeroList[nextIndex].isMaxLevel == true)
                        Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects[initArg.summonedHeroList[nextIndex].heroProductTable.heroType].SetMaxLevelRewardState(HeroCollectionObject.CompensateState.Possible);
                }

                if (initArg.summonedHeroList[nextIndex].isMaxLevel == true)
                    Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroLevelMax", 1);

                yield return new WaitForSeconds(0.7f);

                if (nextIndex < summonComponentList.Count)
                {
                    summonComponentList[nextIndex].GetComponent<Animator>().Play("on");
                }
                else
                {
                    // For the bonus hero, the grade and name are filled in here, but their widgets
                    // stay hidden until the loop ends.
                    heroGradeComponent.Init(initArg.summonedHeroList[nextIndex].heroProductTable, true);

                    bonusHeroComponent.GetComponent<Animator>().Play("on");
                    bonusHeroNameLabel.text = string.Format("{0}", initArg.summonedHeroList[nextIndex].heroName);
                }

            }

            yield return new WaitForSeconds(0.7f);

            bonusHeroGradePanel.gameObject.SetActive(true);
            bonusHeroNameLabel.gameObject.SetActive(true);

            // Setting the index to the count makes a later Init fall through to the
            // finished-buttons branch instead of revealing again.
            initArg.nextIndex = initArg.summonedHeroList.Count;
            // Cleared so that a later Init does not start the skip again.
            initArg.isSkip = false;

            resultButtonFrameGo.SetActive(true);
            screenshotGo.SetActive(true);
            screenshotPostGo.SetActive(false);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickOkButton()
        {
            // A new argument object has nextIndex 0, so the next time the window opens, Init
            // adopts the arguments passed to it.
            initArg = new InitArguments();

            WindowManager.instance.PopWindow(null);
            _isAfterGemShopping = false;
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickRetryButton()
        {
            if (_isSummonTried == true)
                return;

            _isSummonTried = true;
            RetrySummonHero();
        }

        /// <summary>
        /// Retry needs room for 11 heroes, which is what availableSpace &gt; 10 checks. If room can
        /// be bought, the exact number of slots is offered and this method is passed as the
        /// callback to run again after purchase.
        /// </summary>
        private void RetrySummonHero()
        {
            PlayerData myPlayerData = Main.instance.myPlayerDataManager.playerData;

            if (myPlayerData.heroData.availableSpace > 10)
            {
                if (myPlayerData.basicData.gem >= multiSummonPrice)
                {
                    bonusHeroNameLabel.gameObject.SetActive(false);
                    // Resetting nextIndex to 0 here lets SummonMultiHeroCallback's Init adopt the
                    // new list.
                    initArg = new InitArguments();
                    myPlayerData.heroData.SummonMultiPremiumHero(SummonMultiHeroCallback, eventInfo.eventId);
                }
                else
                {
                    PopupHelper.instance.NeedGemPopup();
                    // _isSummonTried stays true here, so further retry taps are ignored until Init
                    // runs again.
                    _isAfterGemShopping = true;
                }
            }
            else
            {
                // Refuses when even the expandable slots cannot reach 11 free, or when the slot
                // count has already hit the configured limit.
                if (myPlayerData.heroData.availableSpace + myPlayerData.heroData.expandableHeroSlotCount < 11
                    || myPlayerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
                    _isSummonTried = false;
                    return;
                }
                else
                {
                    // Expandable hero slot의 20칸을 사용하여 8칸만 모자를 때, 12칸을 구매하면 11명을 소환하고도 1칸 남음. 그래서 11명 조건을 만족시키면서도 딱 맞는 수의 hero slot을 구매토록 하기 위함.
                    int adjustedPlusSlotCount = 11 - myPlayerData.heroData.availableSpace;

                    NguiController.instance.ShowNotEnoughHeroSlotPopup(adjustedPlusSlotCount, RetrySummonHero);
                    _isSummonTried = false;
                    return;
                }
            }
        }

        /// <summary>
        /// A null list means no summon result, so the window is left as it is.
        /// </summary>
        private void SummonMultiHeroCallback(List<HeroObject> summonedHero)
        {
            if (summonedHero == null)
                return;

            _isAfterGemShopping = false;

            HeroMultiSummonResultWindow.InitArguments windowInitArg = new HeroMultiSummonResultWindow.InitArguments();
            windowInitArg.heroSummonType = HeroSummonWindow.SummonType.PREMIUM10;
            windowInitArg.summonedHeroList = summonedHero;
            windowInitArg.nextIndex = 0;
            windowInitArg.isSkip = false;

            HeroMultiSummonResultWindow myWindow = WindowManager.instance.GetWindow<HeroMultiSummonResultWindow>();
            // Also records the new arguments with WindowManager for this window before re-running
            // Init directly.
            if (myWindow != null)
                WindowManager.instance.SetWindowContainerArgument(myWindow, windowInitArg);

            Init(windowInitArg);
        }

        /// <summary>
        /// Tells the base window which boosting coupon applies to this screen.
        /// </summary>
        protected override BoostingCouponType GetBoostingCouponType()
        {
            return BoostingCouponType.HERO_SUMMON_UP;
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickScreenShot()
        {
            // Hides both buttons so that neither appears in the captured image.
            screenshotGo.SetActive(false);
            screenshotPostGo.SetActive(false);

            // Prepares the UI for capture; CompleteScreenshot undoes this with false once the
            // capture finishes.
            NguiController.instance.ReadyScreenshot(true, false);
            Main.instance.TakeScreenshot(CompleteScreenshot);
        }

        private void CompleteScreenshot()
        {
            NguiController.instance.ReadyScreenshot(false, false);

            screenshotGo.SetActive(false);
            // Swaps the capture button for the post button once the image is ready.
            screenshotPostGo.SetActive(true);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickPost()
        {
            // Runs the posting coroutine on Main, so it continues independently of this handler.
            StartCoroutine(Main.instance.FacebookPost());
        }
    }
}
