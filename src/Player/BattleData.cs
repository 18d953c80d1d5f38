/*
 * Keeps the player's battle state for three modes, winning streak, multi search and mission, and
 * converts it to and from string-keyed dictionaries. BattleData owns one info object per mode,
 * nests each one's Serialize output under WINNING_STREAK, MULTI_SEARCH or MISSION, and hands the
 * matching sub-dictionary back to that object's Deserialize. The winning streak info also holds
 * timestamps and a streak counter, from which it builds a localized countdown text and the star
 * count a battle needs to count as a win, read against ConfigDataTable thresholds.
 */
using System;
using System.Collections.Generic;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Base;
using RenriVo.Manager;
using LocalizationSystem;
using Player;

namespace Player
{
    /// <summary>
    /// 전투 관련 데이터
    /// </summary>
    public class WinningStreakBattleInfo
    {
        /// <summary>
        /// Dead hero ids for the winning streak; Deserialize appends to this list and
        /// RemoveWinningStreakDeadHero takes ids out.
        /// </summary>
        public List<string> deadHeroList = new List<string>();
        public List<string> selectedHeroList = new List<string>();

        public WinningStreakBattleInfoType status { get; set; } // 전투 상태

        public int trophy { get; private set; }

        /// <summary>
        /// 연승 최고 기록
        /// </summary>
        public int record { get; private set; }

        /// <summary>
        /// Streak counter; winningStreakWinConditionStarCount reads cnt + 1 as the streak number of
        /// the next battle, and ResetGamePlayData sets it back to 0.
        /// </summary>
        public int cnt { get; set; }

        /// <summary>
        /// RemainningTime counts down to expiredTime while status is START and to nextTime while
        /// status is READY or END.
        /// </summary>
        public long expiredTime { get; set; }

        public long nextTime { get; set; }

        /// <summary>
        /// trophy, record, enemyUID and isNewRecord change only through Deserialize, since their
        /// setters are private.
        /// </summary>
        public int enemyUID { get; private set; }
        public bool isNewRecord { get; private set; }

        /// <summary>
        /// Clears only cnt; status, timestamps, record and the hero lists stay as they are.
        /// </summary>
        public void ResetGamePlayData()
        {
            cnt = 0;
        }

        public Dictionary<string, object> Serialize()
        {
            // The hero lists are stored by reference, so changes made to them after Serialize show
            // up in the returned dictionary.
            return new Dictionary<string, object>()
            {
                { "STATUS", status },
                { "TROPHY", trophy },
                { "RECORD", record },
                { "CNT", cnt },
                { "EXPIRE_TS", expiredTime },
                { "NEXT_TS", nextTime },
                { "ENEMY_UID", enemyUID },
                { "IS_NEW_RECORD", isNewRecord },
                { "DEAD_HEROES", deadHeroList },
                { "SELECTED_HEROES", selectedHeroList }
            };
        }

        public void Deserialize(Dictionary<string, object> winningStreakDic)
        {
            // Each key is applied only when present, so a missing key keeps the current value
            // rather than resetting it.
            if (winningStreakDic.ContainsKey("STATUS") == true)
            {
                string status = winningStreakDic.GetString("STATUS");
                // Enum.Parse accepts a member name or numeric text and throws ArgumentException
                // for anything else.
                this.status = (WinningStreakBattleInfoType)Enum.Parse(typeof(WinningStreakBattleInfoType), status);
            }

            if (winningStreakDic.ContainsKey("TROPHY") == true)
            {
                trophy = winningStreakDic.GetInt("TROPHY");
            }

            if (winningStreakDic.ContainsKey("RECORD") == true)
            {
                record = winningStreakDic.GetInt("RECORD");
            }

            if (winningStreakDic.ContainsKey("CNT") == true)
            {
                cnt = winningStreakDic.GetInt("CNT");
            }

            if (winningStreakDic.ContainsKey("EXPIRE_TS") == true)
            {
                expiredTime = winningStreakDic.GetLong("EXPIRE_TS");
            }

            if (winningStreakDic.ContainsKey("NEXT_TS") == true)
            {
                nextTime = winningStreakDic.GetLong("NEXT_TS");
            }

            if (winningStreakDic.ContainsKey("ENEMY_UID") == true)
            {
                enemyUID = winningStreakDic.GetInt("ENEMY_UID");
            }

            if (winningStreakDic.ContainsKey("IS_NEW_RECORD") == true)
            {
                isNewRecord = winningStreakDic.GetBool("IS_NEW_RECORD");
            }

            if (winningStreakDic.ContainsKey("DEAD_HEROES") == true)
            {
                // The value is cast to List<object>, so any other collection type is skipped, and
                // elements that are not strings are added as null.
                List<object> deadHeroIDList = winningStreakDic.GetObject("DEAD_HEROES") as List<object>;

                // Ids are appended without clearing first, so deserializing twice into the same
                // instance duplicates entries.
                if (deadHeroIDList != null)
                {
                    for (int i = 0; i < deadHeroIDList.Count; i++)
                    {
                        deadHeroList.Add(deadHeroIDList[i] as string);
                    }
                }
            }
            if (winningStreakDic.ContainsKey("SELECTED_HEROES") == true)
            {
                List<object> selectedHeroIDList = winningStreakDic.GetObject("SELECTED_HEROES") as List<object>;

                if (selectedHeroIDList != null)
                {
                    for (int i = 0; i < selectedHeroIDList.Count; i++)
                    {
                        selectedHeroList.Add(selectedHeroIDList[i] as string);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the countdown text for the current status: READY and END count down to nextTime,
        /// START to expiredTime. A positive remainder yields a localized label followed by the
        /// formatted time; otherwise READY reports that a challenge can start, while START and END
        /// report that the streak has expired. Any other status returns an empty string.
        /// </summary>
        public string RemainningTime()
        {
            long dateTime = 0;
            string remainTime = string.Empty;

            switch (status)
            {
                case WinningStreakBattleInfoType.READY:
                    {
                        dateTime = JWWW.instance.serverTimestamp.GetRemainingTime(nextTime);
                        if (dateTime > 0)
                        {
                            remainTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(dateTime, false);
                            remainTime = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakRemainNextTime) + remainTime;
                        }
                        else
                        {
                            remainTime = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakCanStartChallenge);
                        }
                    }
                    break;
                case WinningStreakBattleInfoType.START:
                    {
                        dateTime = JWWW.instance.serverTimestamp.GetRemainingTime(expiredTime);
                        if (dateTime > 0)
                        {
                            remainTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(dateTime, false);
                            remainTime = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakRemainTime) + remainTime;
                        }
                        else
                        {
                            remainTime = LocalizationTable.instance.GetString(LocalizationType.ServerError_WinningStreakAlreadyExpired);
                        }
                    }
                    break;
                case WinningStreakBattleInfoType.END:
                    {
                        dateTime = JWWW.instance.serverTimestamp.GetRemainingTime(nextTime);
                        if (dateTime > 0)
                        {
                            remainTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(dateTime, false);
                            remainTime = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakRemainNextTime) + remainTime;
                        }
                        else
                        {
                            remainTime = LocalizationTable.instance.GetString(LocalizationType.ServerError_WinningStreakAlreadyExpired);
                        }
                    }
                    break;
            }

            return remainTime;
        }//public string RemainningTime()
    }//end of class WinningStreakBattleInfo

    /// <summary>
    /// Holds only the heroes chosen for multi search, serialized under SELECTED_HEROES.
    /// </summary>
    public class MultiSearchBattleInfo
    {
        public List<string> selectedHeroList = new List<string>();

        public void ResetGamePlayData()
        {
        }

        public Dictionary<string, object> Serialize()
        {
            return new Dictionary<string, object>()
            {
                { "SELECTED_HEROES", selectedHeroList }
            };
        }

        /// <summary>
        /// Appends ids without clearing, as WinningStreakBattleInfo does.
        /// </summary>
        public void Deserialize(Dictionary<string, object> multiSearchInfoDic)
        {
            if (multiSearchInfoDic.ContainsKey("SELECTED_HEROES") == true)
            {
                List<object> selectedHeroIDList = multiSearchInfoDic.GetObject("SELECTED_HEROES") as List<object>;

                if (selectedHeroIDList != null)
                {
                    for (int i = 0; i < selectedHeroIDList.Count; i++)
                    {
                        selectedHeroList.Add(selectedHeroIDList[i] as string);
                    }
                }
            }
        }
    }//end of class MultiSearchBattleInfo

    /// <summary>
    /// Same shape as MultiSearchBattleInfo, holding the heroes chosen for mission battles.
    /// </summary>
    public class MissionBattleInfo
    {
        public List<string> selectedHeroList = new List<string>();

        public void ResetGamePlayData()
        {
        }

        public Dictionary<string, object> Serialize()
        {
            return new Dictionary<string, object>()
            {
                { "SELECTED_HEROES", selectedHeroList }
            };
        }

        public void Deserialize(Dictionary<string, object> missionBattleInfoDic)
        {
            if (missionBattleInfoDic.ContainsKey("SELECTED_HEROES") == true)
            {
                List<object> selectedHeroIDList = missionBattleInfoDic.GetObject("SELECTED_HEROES") as List<object>;

                if (selectedHeroIDList != null)
                {
                    for (int i = 0; i < selectedHeroIDList.Count; i++)
                    {
                        selectedHeroList.Add(selectedHeroIDList[i] as string);
                    }
                }
            }
        }
    }//end of class MissionBattleInfo

    /// <summary>
    /// 전투 데이터
    /// </summary>
    public class BattleData : BaseData
    {
        /// <summary>
        /// 연승 전투 정보
        /// </summary>
        private WinningStreakBattleInfo _winningStreakBattleInfo = new WinningStreakBattleInfo();

        /// <summary>
        /// 멀티 서치 전투 정보
        /// </summary>
        private MultiSearchBattleInfo _multiSearchBattleInfo = new MultiSearchBattleInfo();

        /// <summary>
        /// 미션 전투 정보
        /// </summary>
        private MissionBattleInfo _missionBattleInfo = new MissionBattleInfo();

        /// <summary>
        /// Stores the owning PlayerData and sets the inherited data version to 100.
        /// </summary>
        public BattleData(PlayerData playerData)
        {
            this.playerData = playerData;
            this.version = 100;
        }

        #region property

        public WinningStreakBattleInfo winningStreakBattleInfo
        {
            get { return _winningStreakBattleInfo; }
        }

        public MultiSearchBattleInfo multiSearchBattleInfo
        {
            get { return _multiSearchBattleInfo; }
        }

        public MissionBattleInfo missionBattleInfo
        {
            get { return _missionBattleInfo; }
        }
        #endregion

        public override void ArrangeData()
        {
        }

        /// <summary>
        /// Does not call the per-mode ResetGamePlayData methods, so the winning streak cnt is left
        /// unchanged here.
        /// </summary>
        public override void ResetGamePlayData()
        {
        }

        #region implementation

        /// <summary>
        /// Each mode's section is built fresh on every call by that mode's own Serialize.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                { "WINNING_STREAK", _winningStreakBattleInfo.Serialize() },
                { "MULTI_SEARCH", _multiSearchBattleInfo.Serialize() },
                { "MISSION", _missionBattleInfo.Serialize() }
            };

            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey("WINNING_STREAK") == true)
            {
                // Each present section must be a Dictionary<string, object>, since the cast result
                // goes straight to the mode's Deserialize.
                Dictionary<string, object> winningStreakDic = dic.GetObject("WINNING_STREAK") as Dictionary<string, object>;
                _winningStreakBattleInfo.Deserialize(winningStreakDic);
            }
            if (dic.ContainsKey("MULTI_SEARCH") == true)
            {
                Dictionary<string, object> multiSearchDic = dic.GetObject("MULTI_SEARCH") as Dictionary<string, object>;
                _multiSearchBattleInfo.Deserialize(multiSearchDic);
            }
            if (dic.ContainsKey("MISSION") == true)
            {
                Dictionary<string, object> missionInfoDic = dic.GetObject("MISSION") as Dictionary<string, object>;
                _missionBattleInfo.Deserialize(missionInfoDic);
            }
        }
        #endregion

        public List<string> winningStreakSelectedHeroList
        {
            get
            {
                return _winningStreakBattleInfo.selectedHeroList;
            }
            // Replaces the list object itself, so references taken earlier from the getter no
            // longer reach the list that gets serialized.
            set
            {
                _winningStreakBattleInfo.selectedHeroList = value;
            }
        }

        /// <summary>
        /// Returns the live list, so callers that change it change the stored state directly.
        /// </summary>
        public List<string> winningStreakDeadHeroList
        {
            get
            {
                return _winningStreakBattleInfo.deadHeroList;
            }
        }

        public void RemoveWinningStreakDeadHero(string heroId)
        {
            // Removes only the first occurrence of heroId; an absent id leaves the list unchanged.
            if (_winningStreakBattleInfo.deadHeroList.Contains(heroId) == true)
            {
                _winningStreakBattleInfo.deadHeroList.Remove(heroId);
            }
        }

        /// <summary>
        /// 멀티 서치 전투 선택 영웅 ID 리스트
        /// </summary>
        public List<string> multiSearchSelectedHeroList
        {
            // Works by reference like the winning streak list: the getter returns the stored list
            // and the setter replaces it.
            get { return _multiSearchBattleInfo.selectedHeroList; }
            set
            {
                _multiSearchBattleInfo.selectedHeroList = value;
            }
        }

        /// <summary>
        /// 미션 전투 선택 영웅 ID 리스트
        /// </summary>
        public List<string> missionSelectedHeroList
        {
            get { return _missionBattleInfo.selectedHeroList; }
            set
            {
                _missionBattleInfo.selectedHeroList = value;
            }
        }

        /// <summary>
        /// Star requirement for the next winning streak battle. With cnt 4 the streak number is 5;
        /// against thresholds of 1, 3 and 6 the first two are met and the result is 2. Later checks
        /// override earlier ones, so the highest threshold reached wins, and the result is 1 even
        /// when the first threshold is not met.
        /// </summary>
        public int winningStreakWinConditionStarCount
        {
            get
            {
                int starCount = 1;
                int winningStreak = _winningStreakBattleInfo.cnt+1;
                if(ConfigDataTable.instance.winningStreakWinConditionStar1 <= winningStreak)
                {
                    starCount = 1;
                }
                if(ConfigDataTable.instance.winningStreakWinConditionStar2 <= winningStreak)
                {
                    starCount = 2;
                }
                if(ConfigDataTable.instance.winningStreakWinConditionStar3 <= winningStreak)
                {
                    starCount = 3;
                }

                return starCount;
            }
        }

        /// <summary>
        /// A battle counts as a win when the stars earned reach the current requirement, e.g. 2
        /// stars pass a requirement of 2 but not one of 3.
        /// </summary>
        public bool isWinWinningStreakMode(int star)
        {
            bool isWin = false;

            int winConditionStarCount = winningStreakWinConditionStarCount;

            if(star >= winConditionStarCount)
            {
                isWin = true;
            }

            return isWin;
        }

    }//end of class BattleData
}//end of namespace
