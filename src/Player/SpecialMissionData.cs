/*
 * Keeps the player's special-mission state: entry-ticket regeneration time, ticket purchase count
 * and price tier, per-mission clear times, and the current hero-experience event id. Server
 * replies (the full-sync Deserialize, the mission list, start and purchase responses) overwrite
 * these fields, and Serialize writes the ticket fields back out. Each request stores its caller's
 * callback in a field, sends a network request with a private response handler, and that handler
 * updates state before invoking the stored callback. Because each request kind has a single
 * callback field, a second request sent before the first reply replaces the earlier callback. The
 * remaining-ticket count is derived on read from the ticket base time and the hell gate's
 * production settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.GUI.Windows;
using RenriVo.AssistantSystem.J;
using Player.Bg;
namespace Player
{
    /// <summary>
    /// 스페셜 미션 데이터
    /// </summary>
    public class SpecialMissionData : BaseData
    {
        /// <summary>
        /// 현재 진행중인 스페셜 미션 영웅 경험치 이벤트 ID.
        /// </summary>
        public string curHeroExpMissionEventId { get; private set; }
        
        /// <summary>
        /// 현재 진행중인 스페셜 미션 2부 미션 이벤트 ID.
        /// </summary>
        public string curSecondMissionEventId { get; private set; }
        
        /// <summary>
        /// 현재 진행중인 스페셜 미션 3부 미션 이벤트 ID.
        /// </summary>
        public string curThirdMissionEventId { get; private set; }

        /// <summary>
        /// Completion flags by mission id, read only through IsMissionComplete.
        /// </summary>
        private Dictionary<string, bool> _missionCompleteList = new Dictionary<string, bool>();
        /// <summary>
        /// Clear time by mission id, filled by the mission-list response. Once it holds any entry,
        /// GetSpecialMissionData answers from it without another request.
        /// </summary>
        private Dictionary<string, long> _clearTimeList = new Dictionary<string, long>();

        /// <summary>
        /// 스페셜 미션 영웅 경험치 이벤트 다음 도전가능 미션 ID.
        /// </summary>
        public string nextAvailableMissionId { get; private set; }

        /// <summary>
        /// 모든 스페셜 미션 스테이지 완료 여부.
        /// </summary>
        public bool isAllStagesCleared { get; private set; }

        public SpecialMissionData(PlayerData playerData)
        {
            this.playerData = playerData;

            // Deserialize restores this same starting version when it receives null.
            version = 100;
        }

        #region Sync data parsing
        /// <summary>
        /// Millisecond timestamp from which ticket regeneration is counted. While it is 0,
        /// remainingKeyCount reports the full capacity.
        /// </summary>
        private long _ticketBaseTime = 0; // 스페셜 미션 입장권

        /// <summary>
        /// 현재 남아있는 입장권 개수.
        /// </summary>
        public int remainingKeyCount
        {
            get
            {
                // Reads the hell gate cached in the global player data; with no hell gate, no
                // tickets are reported.
                BgHellGate bgHellGate = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.cachedHellGate;
                if (bgHellGate != null)
                {
                    // A produce interval of 0 means no tickets are made; returning here also keeps
                    // the division below from dividing by zero.
                    if (bgHellGate.bgProductTable.produce == 0)
                        return 0;
                    else
                    {
                        if (_ticketBaseTime == 0)
                            return bgHellGate.bgProductTable.capacity;

                        // produce is in minutes and is converted to milliseconds. For example,
                        // with produce 10 one ticket takes 600,000 ms, so a duration of 1,500,000
                        // ms gives 2 after integer division. The result is then clamped between 0
                        // and capacity.
                        int count = (int)(JWWW.instance.serverTimestamp.GetDuration(ticketBaseTime) / (bgHellGate.bgProductTable.produce * 60 * 1000));    //생산 초 만큼 개수 늘리기 (생산 시간은 분단위)
                        return Mathf.Clamp(count, 0, bgHellGate.bgProductTable.capacity);
                    }
                }
                else
                    return 0;
            }
        }

        public long ticketBaseTime
        {
            set { _ticketBaseTime = value; }
            get { return _ticketBaseTime; }
        }
        public int specialMissionTicketPurchaseCount { get; private set; }    //입장권 구매 횟수
        #endregion
        #region Purchase key
        /// <summary>
        /// 스페셜 미션 현재 입장권 구매 가격. ( 구매한 입장권 개수에 따라 변하므로 구매한 이후(구매 횟수만 증가하고 새로고침 하지 않은 상태에서는 잘못된 정보를 보여준다. ) )
        /// </summary>
        public int keyPrice
        {
            get
            {
                // Tiers are checked in order and the first matching one wins, so the ranges must
                // ascend. With <= a count equal to Range1 still gets price 1; nextKeyPrice uses <
                // and moves that same count to price 2.
                if (purchasedTicketCount <= ConfigDataTable.instance.specialMissionPurchaseRange1)
                    return ConfigDataTable.instance.specialMissionPurchase1;
                else if (purchasedTicketCount <= ConfigDataTable.instance.specialMissionPurchaseRange2)
                    return ConfigDataTable.instance.specialMissionPurchase2;
                else if (purchasedTicketCount <= ConfigDataTable.instance.specialMissionPurchaseRange3)
                    return ConfigDataTable.instance.specialMissionPurchase3;
                else
                    return ConfigDataTable.instance.specialMissionPurchase4;
            }
        }

        /// <summary>
        /// 현재 입장권 구매 가격. ( 구매한 입장권 개수에 따라 변하므로 구매한 이후(구매 횟수만 증가하고 새로고침 하지 않은 상태에서는 잘못된 정보를 보여준다. ) )
        /// </summary>
        public int nextKeyPrice
        {
            get
            {
                // Strict comparison gives the tier of the next purchase. For example, with Range1
                // = 5 and 5 tickets bought, this returns price 2 while keyPrice still returns
                // price 1.
                if (purchasedTicketCount < ConfigDataTable.instance.specialMissionPurchaseRange1)
                    return ConfigDataTable.instance.specialMissionPurchase1;
                else if (purchasedTicketCount < ConfigDataTable.instance.specialMissionPurchaseRange2)
                    return ConfigDataTable.instance.specialMissionPurchase2;
                else if (purchasedTicketCount < ConfigDataTable.instance.specialMissionPurchaseRange3)
                    return ConfigDataTable.instance.specialMissionPurchase3;
                else
                    return ConfigDataTable.instance.specialMissionPurchase4;
            }
        }
        /// <summary>
        /// Set only from the mission-list and purchase responses.
        /// </summary>
        public int purchasedTicketCount { get; private set; }   //구매한 입장권 개수
        private long _purchasedTicketTs = 0; // 구매한 입장권 마지막 구매 시간.
        /// <summary>
        /// 구매한 입장권 마지막 구매 시간.
        /// </summary>
        public long purchasedTicketTs { get { return _purchasedTicketTs; } }

        private long _nextRotateBaseTime = 0;   //스페셜 미션 회전입구 다음 회전 시간
        /// <summary>
        /// Set only from the mission-list response.
        /// </summary>
        public long nextRotateBaseTime { get { return _nextRotateBaseTime; } }
        #endregion
        public override void ArrangeData()
        {

        }

        public override void ResetGamePlayData()
        {
        }

        /// <summary>
        /// 미션 완료 여부
        /// </summary>
        /// <param name="missionId"></param>
        /// <returns></returns>
        public bool IsMissionComplete(string missionId)
        {
            // An id that is not recorded counts as not complete.
            if (_missionCompleteList.ContainsKey(missionId))
                return _missionCompleteList[missionId];

            return false;
        }

        #region SERVER_PACKET

        public override Dictionary<string, object> Serialize()
        {
            // Writes the ticket and purchase fields under these keys. Deserialize reads back only
            // TICKET_TS and VER.
            return new Dictionary<string, object>
            {
                {"purchased_ticket_count", purchasedTicketCount},
                {"purchased_ticket_ts", _purchasedTicketTs},
                {"TICKET_TS", _ticketBaseTime},
                {"VER", version}
            };
        }

        public override void Deserialize(Dictionary<string, object> spMissionData)
        {
            if (spMissionData != null)
            {
                try
                {

                    // If a KeyNotFoundException is raised, values already assigned stay and the
                    // rest keep their previous state.
                    if (spMissionData.ContainsKey("VER"))
                        version = Convert.ToInt32(spMissionData["VER"]);

                    if (spMissionData.ContainsKey("TICKET_TS"))
                    {
                        _ticketBaseTime = spMissionData.GetLong("TICKET_TS");
                    }
                    else
                    {
                        // A sync without TICKET_TS resets the base time, so the full capacity is
                        // reported afterwards.
                        _ticketBaseTime = 0;
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }
            else
            {
                // A null payload resets the counters, timestamps and version to their starting
                // values.
                specialMissionTicketPurchaseCount = 0;

                _purchasedTicketTs = 0;

                version = 100;

                _ticketBaseTime = 0;
            }
        }
        #endregion
        #region Start
        public delegate void SpecialMissionStartDelegate(ServerErrorType errorType);
        private SpecialMissionStartDelegate _startCallback;
        private string _specialMissionIdToStart = string.Empty;
        /// <summary>
        /// Only one start can be pending, because a later call overwrites both the callback and the
        /// mission id.
        /// </summary>
        public void RequestStart(string missionId, SpecialMissionStartDelegate callback)
        {
            _startCallback = callback;
            _specialMissionIdToStart = missionId;

            // The action log is synced first. The start request is sent only from that sync's
            // response handler.
            NetworkManager.instance.SyncActionLogData(ResponseFullSync, true, false, true);
        }

        private void ResponseFullSync(JWWW.WWWItem item)
        {
            NetworkManager.instance.RequestSpecialMissionStart(_specialMissionIdToStart, ResponseStart);
            // Cleared after the request is sent, so a later sync response does not reuse this id.
            _specialMissionIdToStart = string.Empty;
        }

        private void ResponseStart(ServerErrorType error, Dictionary<string, object> dicData)
        {
            // On failure the server error message is shown for 5 seconds and the error is passed
            // to the caller, and no state is changed.
            if (error != ServerErrorType.Succeed && _startCallback != null)
            {
                // 실패
                NetworkManager.instance.ShowSystemMessageServerError(error, 5f);
                _startCallback(error);
                return;
            }

            // The new ticket base time is stored before the callback runs, so the caller already
            // reads the updated remainingKeyCount. Without a payload the callback is not invoked.
            if (dicData != null)
            {
                if (dicData.ContainsKey("ticket_basetime"))
                {
                    _ticketBaseTime = dicData.GetLong("ticket_basetime");
                }
                if (_startCallback != null)
                {
                    _startCallback(error);
                }
            }
        }
        #endregion
        #region Request mission clear time
        public delegate void SpecialMissionClearTimeDelegate(ServerErrorType errorType, Dictionary<string, long> clearTimeList);
        private SpecialMissionClearTimeDelegate _clearTimeCallback;
        /// <summary>
        /// 스페셜 미션 목록 정보 요청.
        /// </summary>
        /// <param name="callback"></param>
        public void GetSpecialMissionData(SpecialMissionClearTimeDelegate callback)
        {
            // Cached clear times are returned at once with Succeed, and the server is not queried.
            if (_clearTimeList.Count > 0)
            {
                if (callback != null)
                {
                    callback(ServerErrorType.Succeed, _clearTimeList);
                }
            }
            else
            {
                // Kept for ResponseGetMissionClearTime to invoke once the server replies.
                _clearTimeCallback = callback;

                NetworkManager.instance.RequestGetSpecialMission(ResponseGetMissionClearTime);
            }
        }

        private void ResponseGetMissionClearTime(ServerErrorType error, Dictionary<string, object> dicData)
        {

            // A failure passes a null list and leaves the cached data unchanged.
            if (error != ServerErrorType.Succeed)
            {
                // 실패
                if(_clearTimeCallback != null)
                _clearTimeCallback(error, null);
                return;
            }

            if (dicData != null)
            {
                if (dicData.ContainsKey("special_mission_data"))
                {
                    var specialMissionList = dicData.GetObject("special_mission_data") as Dictionary<string, object>;
                    if (specialMissionList != null)
                    {
                        // Starts as true and becomes false for any mission whose clear time is not
                        // positive. When several missions qualify, the last one visited becomes
                        // nextAvailableMissionId.
                        isAllStagesCleared = true;

                        var heroExpList = specialMissionList.GetObject("heroExp") as Dictionary<string, object>;

                        if (heroExpList != null && heroExpList.ContainsKey("MISSION_EVENT_ID"))
                            curHeroExpMissionEventId = heroExpList.GetString("MISSION_EVENT_ID");

                        var missionList = heroExpList != null ? heroExpList.GetObject("LIST") as Dictionary<string, object> : null;

                        if (missionList != null)
                        {
                            foreach (var missionInfo in missionList)
                            {
                                var missionId = missionInfo.Key;
                                // A mission with no cleartime entry is recorded as 0 but does not
                                // change isAllStagesCleared or the next available mission.
                                var missionTime = 0L;

                                var missionData = missionList.GetObject(missionId) as Dictionary<string, object>;

                                if (missionData != null && missionData.ContainsKey("cleartime"))
                                {
                                    missionTime = missionData.GetLong("cleartime");

                                    if (missionTime <= 0)
                                    {
                                        nextAvailableMissionId = missionId;
                                        isAllStagesCleared = false;
                                    }
                                }

                                // Existing ids are overwritten and new ids are added, so ids that
                                // are not in this reply keep their old values.
                                if (_clearTimeList.ContainsKey(missionInfo.Key))
                                {
                                    _clearTimeList[missionInfo.Key] = missionTime;
                                }
                                else
                                    _clearTimeList.Add(missionInfo.Key, missionTime);
                            }
                        }
                    }

                }

                // The ticket and rotation fields are read from the top level of the reply, whether
                // or not special_mission_data was present.
                if (dicData.ContainsKey("ticket_ts"))
                {
                    _ticketBaseTime = dicData.GetLong("ticket_ts");
                }

                if (dicData.ContainsKey("purchased_ticket_count"))
                {
                    purchasedTicketCount = dicData.GetInt("purchased_ticket_count");
                }

                if (dicData.ContainsKey("purchased_ticket_ts"))
                {
                    _purchasedTicketTs = dicData.GetLong("purchased_ticket_ts");
                }

                if (dicData.ContainsKey("next_rotate_ts"))
                {
                    _nextRotateBaseTime = dicData.GetLong("next_rotate_ts");
                }

                // The callback runs only when the reply has a payload, and it receives the cached
                // dictionary itself.
                if (_clearTimeCallback != null)
                {
                    _clearTimeCallback(error, _clearTimeList);
                }
            }
        }
        #endregion
        #region Ticket charge
        /// <summary>
        /// 스페셜미션 다음 입장권 충전 남은 시간
        /// </summary>
        /// <returns></returns>
        public long GetRemainingTimeToNextTicketCountCharge()
        {
            // Takes the first HELLGATE object directly. Unlike remainingKeyCount, this does not
            // check for a missing gate or a produce of 0.
            BgHellGate _bgHellGate = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.HELLGATE).ElementAt(0) as BgHellGate;
            var chargeMillies = _bgHellGate.bgProductTable.produce * 60 * 1000;

            // Base time plus (remaining + 1) charge intervals, minus the current server time. For
            // example, with remaining 2 and a charge of 600,000 ms the result is base + 1,800,000
            // − now.
            return _ticketBaseTime + (remainingKeyCount * chargeMillies) + chargeMillies
                    - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
        }
        #endregion
        public string GetSpecialMissionEventId(SpecialMissionWindow.PortalType portalType)
        {
            string eventId = string.Empty;

            // Only HEROEXP yields an id; every other portal type returns an empty string.
            switch (portalType)
            {
                case SpecialMissionWindow.PortalType.HEROEXP:
                    eventId = curHeroExpMissionEventId;
                    break;
                case SpecialMissionWindow.PortalType.HADES_ATTACK:
                    break;
                default:
                    break;
            }

            return eventId;
        }
        #region Purchase key
        public delegate void SpecialMissionPurchaseKeyDelegate(ServerErrorType errorType);
        private SpecialMissionPurchaseKeyDelegate _purchasedKeyCallback;
        /// <summary>
        /// The optional eventId is passed on to the purchase request unchanged.
        /// </summary>
        public void RequestPurchaseKey(SpecialMissionPurchaseKeyDelegate callback, string eventId = null)
        {
            _purchasedKeyCallback = callback;

            NetworkManager.instance.RequestPurchaseSpecialMissionTicket(ResponsePurchaseKey, eventId);
        }

        private void ResponsePurchaseKey(ServerErrorType error, Dictionary<string, object> dicData)
        {
            // On failure the error is reported and no state is changed.
            if (error != ServerErrorType.Succeed)
            {
                _purchasedKeyCallback(error);
                return;
            }

            // On success the ticket base time, the purchase count and the purchase timestamp are
            // updated before the callback runs, so the price getters read the new count.
            if (dicData != null)
            {
                if (dicData.ContainsKey("ticket_basetime"))
                {
                    _ticketBaseTime = dicData.GetLong("ticket_basetime");
                }

                if (dicData.ContainsKey("purchased_ticket_count"))
                {
                    purchasedTicketCount = dicData.GetInt("purchased_ticket_count");
                }

                if (dicData.ContainsKey("purchased_ticket_ts"))
                {
                    _purchasedTicketTs = dicData.GetLong("purchased_ticket_ts");
                }

                if (_purchasedKeyCallback != null)
                {
                    _purchasedKeyCallback(error);
                }
            }
        }
        #endregion
    }
}
