/*
 * Shows the result screen of a winning-streak run: it lists the streak reward steps for a league,
 * offers a paid retry while the run has not expired, and lets the player collect the reward. Init
 * reads the streak info from the player data, works out the retry price (the configured value,
 * lowered when a discount event applies), sets labels and layout, then fills a recycling grid
 * whose scroll position MoveToScroll sets two frames later. Update counts down the discount banner
 * each frame. The retry and reward click handlers send server requests and, on success, write the
 * streak status and counters on the streak info object.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using Player;
using Player.Basic;
using Player.Social;

namespace RenriVo.GUI.Windows
{
    public class WinningStreakEndWindow : BaseWindow
    {
        #region editor fields
        public UICircularGrid grid;
        public GameObject winningStreakComponentPrefab;
        public GameObject retryGo;
        public GameObject rewardGo;
        public UILabel rewardLabel;
        public UILabel retryGemLabel; // [FF0000]If the limit is exceeded, turn red

        // discount event
        public GameObject discountEventGo;
        public UILabel discountEventLabel;
        public UILabel discountRemainingTimeLabel;
        #endregion

        #region member fields
        private LeagueTable _winningStreakLeagueTable;
        private WinningStreakBattleInfo _winningStreakInfo;

        /// <summary>
        /// Set in Init only when the applied discount event is found in the battle event table.
        /// Whenever the discount block is visible after Init this is non-null, which Update relies
        /// on when it reads endTime.
        /// </summary>
        private DiscountWinningStreakRetry _discountEvent;
        private int _discountRate = 0;
        /// <summary>
        /// Gem price shown and charged for a retry. It starts as the configured retry price and
        /// becomes the discounted price in Init when a discount event is found.
        /// </summary>
        private int _retryDiscountGem = 0;

        private UIDraggablePanel _uiDraggablePanel;

        /// <summary>
        /// Replaced in Init by the event lookup; eventId stays null when no streak-retry discount
        /// applies.
        /// </summary>
        private EventManager.appliedEventInfo eventInfo = new EventManager.appliedEventInfo();

        private List<WinningStreakRewardTable> winningStreakRewardTableList = new List<WinningStreakRewardTable>();
        #endregion

        // 할인 이벤트 남은 시간 - 매 프레임 문자열 갱신 부하를 줄이기 위해 값이 바뀔 때만 갱신
        private long _oldDiscountRemainingTime = -1;

        #region override functions
        /// <summary>
        /// Per frame, this only drives the discount countdown. Once the remaining time reaches zero
        /// or below, the block is hidden, so later frames skip this branch.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (this.discountEventGo.activeSelf)
            {
                ServerTimestamp serverTimestamp = JWWW.instance.serverTimestamp;
                long remainingTime = serverTimestamp.GetRemainingTime(_discountEvent.endTime);
                if (remainingTime > 0)
                {
                    if (_oldDiscountRemainingTime != remainingTime)
                    {
                        _oldDiscountRemainingTime = remainingTime;
                        this.discountRemainingTimeLabel.text = String.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime, false));
                    }
                }
                else
                {
                    this.discountEventGo.SetActive(false);
                }
            }
        }

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            _winningStreakInfo = Controller.Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo;
            if (this.discountEventGo != null)
                this.discountEventGo.SetActive(false);
            eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_WINNINGSTREAKRETRY, false, null);
            _retryDiscountGem = ConfigDataTable.instance.winningStreakRechallenge;
            _discountEvent = null;
            // First visibility follows whether any discount event applies at all.
            this.discountEventGo.SetActive(eventInfo.eventId != null);
            if (this.discountEventGo.activeSelf && EventManager.instance.battleEvent.ContainsKey(eventInfo.eventId))
            {
                _discountEvent = EventManager.instance.battleEvent[eventInfo.eventId] as DiscountWinningStreakRetry;
                this.discountEventLabel.text = String.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), eventInfo.rate);
                _retryDiscountGem = EventManager.instance.CalcDiscountedValue(_retryDiscountGem, eventInfo.rate);
            }
            // Final visibility: the block stays shown only when the event id was also found in
            // battleEvent. An applied event with no matching entry shows no discount and keeps the
            // full price.
            this.discountEventGo.SetActive(_discountEvent != null);

            // The draggable panel is expected on the grid's parent; MoveToScroll checks it for
            // null before use.
            _uiDraggablePanel = grid.transform.parent.GetComponent<UIDraggablePanel>();

            // A READY streak has no run yet, so the player's current league is used. Otherwise the
            // league is looked up from the trophy value stored with the streak, and the second
            // table it returns is ignored.
            if (_winningStreakInfo.status == WinningStreakBattleInfoType.READY)
            {
                _winningStreakLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable();
            }
            else
            {
                LeagueTable targetLeagueTable = null;
                _winningStreakLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(_winningStreakInfo.trophy, out targetLeagueTable);
            }

            // An ended run with zero wins gets the finish title instead of the collect-reward
            // text.
            if (_winningStreakInfo.status == WinningStreakBattleInfoType.END && _winningStreakInfo.cnt == 0)
            {
                this.rewardLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakChallengeFinishTitle);
            }
            else
            {
                this.rewardLabel.text = LocalizationTable.instance.GetString(LocalizationType.HellPortalWindow_CollectReward);
            }

            // A price up to and including the gem balance shows plain. For example, a price of 50
            // with 40 gems shows [FF0000]50.
            if (_retryDiscountGem <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                this.retryGemLabel.text = _retryDiscountGem.ToString();
            }
            else
            {
                this.retryGemLabel.text = "[FF0000]" + _retryDiscountGem.ToString();
            }

            // Retry is offered only while the run's expiredTime is still ahead. With the retry
            // button shown, the reward button moves to x 173 beside it; otherwise it sits at x 0.
            // Its y and z are kept in both cases.
            if (JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.expiredTime) > 0)
            {
                this.retryGo.SetActive(true);
                Vector3 pos = this.rewardGo.transform.localPosition;
                this.rewardGo.transform.localPosition = new Vector3(173, pos.y, pos.z);
            }
            else
            {
                this.retryGo.SetActive(false);
                Vector3 pos = this.rewardGo.transform.localPosition;
                this.rewardGo.transform.localPosition = new Vector3(0, pos.y, pos.z);
            }

            CreateWinningStreakComponent();
        }


        /// <summary>
        /// Rebuilds the list. It clears old children, loads the reward steps for the streak league
        /// and creates only as many items as the grid shows at once. It then hands the full count
        /// to the grid, which reuses those items through OnItemChangeHandler while scrolling. An
        /// empty reward list leaves the grid empty and skips scrolling, so MoveToScroll never
        /// divides by zero.
        /// </summary>
        private void CreateWinningStreakComponent()
        {
            RenriVoUtility.DeleteChildObject(grid.gameObject);
            winningStreakRewardTableList = AttackTable.instance.GetWinningStreakRewardTable(_winningStreakLeagueTable);

            if (winningStreakRewardTableList.Count == 0)
            {
                return;
            }

            int createTotalCount = Mathf.Min(winningStreakRewardTableList.Count, grid.GetMaxObjectCountIndPanel());

            for (int i = 0; i < createTotalCount; i++)
            {
                GameObject createGo = (GameObject) Instantiate(winningStreakComponentPrefab);
                createGo.transform.parent = grid.transform;
                createGo.transform.localScale = Vector3.one;
                createGo.transform.localPosition = Vector3.zero;
                WinningStreakComponent winningStreakComponent = createGo.GetComponent<WinningStreakComponent>();
                winningStreakComponent.Init(winningStreakRewardTableList[i], _winningStreakLeagueTable, _winningStreakLeagueTable);
            }

            grid.onItemChangeHandler = OnItemChangeHandler;
            grid.ArrangeChildObjects(winningStreakRewardTableList.Count);
            StartCoroutine(MoveToScroll());
        }

        /// <summary>
        /// Waits two frames so the grid arranged in the same frame is in place before the scroll is
        /// set. The position is (wins - 1) / step count, clamped to 0..1. For example, 5 wins over
        /// 30 steps gives 4/30 ≈ 0.13, 0 wins gives 0, and 40 wins gives 1.
        /// </summary>
        IEnumerator MoveToScroll()
        {
            yield return null;
            yield return null;

            if (_uiDraggablePanel != null)
            {
                float winCount = Controller.Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo.cnt;

                if(winCount > 0)
                    winCount--;

                float posX = (float)winCount / (float)winningStreakRewardTableList.Count;
                posX = Mathf.Clamp(posX, 0.0f, 1.0f);

                _uiDraggablePanel.SetDragAmount(posX, 0.0f, false);
            }
        }

        /// <summary>
        /// Called by the grid when a pooled item moves to a new data index; it rebinds the item to
        /// that reward step and returns false past the end of the list.
        /// </summary>
        public bool OnItemChangeHandler(GameObject obj, int index)
        {
            if (index < winningStreakRewardTableList.Count)
            {
                obj.GetComponent<WinningStreakComponent>().Init(winningStreakRewardTableList[index], _winningStreakLeagueTable, _winningStreakLeagueTable);
                return true;
            }

            // invalid index
            return false;
        }


        public override void Close()
        {
            base.Close();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }


        /// <summary>
        /// Rechecks expiry and gem balance at click time, since both can change while the window is
        /// open. The discount event id goes with the request, or an empty string when there is no
        /// discount. Gems are deducted locally and the status set to START only after the server
        /// answers OK; on an error the window stays open and nothing changes.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickPurchaseRetryButton()
        {
            if (JWWW.instance.serverTimestamp.GetRemainingTime(_winningStreakInfo.expiredTime) > 0)
            {
                if (_retryDiscountGem <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
                {
                    string eventSekey = string.Empty;
                    if (_discountEvent != null)
                        eventSekey = _discountEvent.id;

                    // Tracking uses the streak count, current trophy and the price about to be
                    // charged, and runs before the request is sent.
                    FiveRocksManager.instance.TrackWinStreakRetry(_winningStreakInfo.cnt, Controller.Main.instance.myPlayerDataManager.playerData.basicData.trophy, _retryDiscountGem);

                    NetworkManager.instance.RequestWinningStreakRetry(eventSekey, (errorType, dic) =>
                    {
                        if (errorType != ServerErrorType.OK)
                        {
                            return;
                        }

                        Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_retryDiscountGem);
                        _winningStreakInfo.status = WinningStreakBattleInfoType.START;
                        WindowManager.instance.PopWindow();
                    });


                }
                else
                {
                    // Not enough gems: the player is prompted to get more and no request is sent.
                    PopupHelper.instance.NeedGemPopup();
                }
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_WinningStreakAlreadyExpired), 5.0f);
            }


        }
        /// <summary>
        /// Closes this window first, then requests the reward for a START or END run; for a READY
        /// run it only closes.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGetRewardButton()
        {
            WindowManager.instance.PopWindow();

            switch (_winningStreakInfo.status)
            {
                case WinningStreakBattleInfoType.READY:
                    break;
                case WinningStreakBattleInfoType.START:
                    WinningStreakGetReward();
                    break;
                case WinningStreakBattleInfoType.END:
                    WinningStreakGetReward();
                    break;
            }
        }

        /// <summary>
        /// On an OK answer, this stores the rewarded count and next start time when the server
        /// sends them, clears deadHeroList and resets the status to READY. A reward count above
        /// zero opens the reward window with the record, count, trophy and new-record flag. A zero
        /// or missing reward_cnt pops another window instead. On errors it returns without touching
        /// state.
        /// </summary>
        private void WinningStreakGetReward()
        {
            NetworkManager.instance.RequestWinningStreakGetReward((errorType, dic) =>
            {
                if (errorType != ServerErrorType.OK)
                {
                    return;
                }

                int rewardCount = 0;
                long nextTime = 0;

                if (dic.ContainsKey("reward_cnt"))
                {
                    rewardCount = dic.GetInt("reward_cnt");
                    _winningStreakInfo.cnt = rewardCount;
                }

                if (dic.ContainsKey("next_ts"))
                {
                    nextTime = dic.GetLong("next_ts");
                    _winningStreakInfo.nextTime = nextTime;
                }

                _winningStreakInfo.deadHeroList.Clear();

                WinningStreakRewardWindow.InitArguments args = new WinningStreakRewardWindow.InitArguments();
                args.bestWinCount = _winningStreakInfo.record;
                args.currentWinCount = _winningStreakInfo.cnt;
                args.trophy = _winningStreakInfo.trophy;
                args.isNewRecord = _winningStreakInfo.isNewRecord;

                if (rewardCount > 0)
                {
                    WindowManager.instance.PushWindow<WinningStreakRewardWindow>(args);
                }
                else
                {
                    WindowManager.instance.PopWindow();
                }

                _winningStreakInfo.status = WinningStreakBattleInfoType.READY;

            });

            // This runs right after the request is issued, outside the callback, so it reports the
            // cnt held at that moment.
            FiveRocksManager.instance.TrackWinStreakGetReward(_winningStreakInfo.cnt, Controller.Main.instance.myPlayerDataManager.playerData.basicData.trophy);
        }

        #endregion
    }
}
