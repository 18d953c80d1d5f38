/*
 * Holds the local player's session state: ids, loaded player data, tutorial and guide flags,
 * attack and search counters, and friend requests already sent. Two properties are worked out
 * again on each read: whether the daily reward is available by server time, and whether all
 * multi-search enemies are settled. Player data can be loaded as a JSON dictionary from a resource
 * and tagged with a uid. Friend requests go through a list that is recreated if null and keeps no
 * duplicates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Player;
using Player.Guide;
using static RenriVo.Controller.Main;

namespace RenriVo.Manager
{
    public class MyPlayerDataManager
    {
        private bool _loginAfterTutorialEnd;
        private List<long> _requestFriends = new List<long>();

        public long userId { get; set; }
        public long enemyId { get; set; }
        public Player.PlayerData playerData { get; set; }
        public bool loginAfterTutorialEnd
        {
            get { return _loginAfterTutorialEnd; }
            set { _loginAfterTutorialEnd = value; }
        }
        public long dailyRewardReceiveTime;
        public bool vipOn { get; set; }
        public bool hudToggle { get; set; }
        private bool _showDailyReward;
        public bool showDailyReward
        {
            get
            {
                // The answer is worked out again on every read, and the backing field only keeps
                // the last result. For example, a server time equal to dailyRewardReceiveTime
                // gives true.
                if ( RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= dailyRewardReceiveTime )
                    _showDailyReward = true;
                else
                    _showDailyReward = false;

                return _showDailyReward;
            }
        }
        public Player.Troop.TroopBalanceOption troopBalanceOption { get; set; }
        public bool isCameraMoveBgUpgrade { get; set; }
        public bool revengeAttack;
        public bool isMultiSearchAttack;
        public List<string> attackHeroList = new List<string>();
        public int revengeBattleLogId;
        public Dictionary<string, object> enemyPlayerDataDic;

        public int userGemTrackingCount;
        public int attackSearchCount;
        public int multiSearchAttackSearchCount;

        public bool isSpecialMission;

        public GuideType guideType { get; set; }
        public BlockType blockType { get; set; }
        public long availableTime { get; set; }

        public bool isTutorialComplete { get; set; }
        public bool multiSearchInsight_applied;

        public int multiSearchWinEnemyCount { get; set; }
        public int multiSearchLostEnemyCount { get; set; }
        public int multiSearchEnemyCount { get; set; }

        public bool isMultiSearchEnemyAllClear 
        {
            get 
            { 
                // True when every enemy is counted as won or lost. For example, 5 enemies with 3
                // wins and 2 losses gives true. Three zero counts also give true.
                if (multiSearchEnemyCount == (multiSearchWinEnemyCount + multiSearchLostEnemyCount))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Deserializes a JSON text resource and adds a fixed uid of 999. Returns null when the
        /// resource does not load. Dictionary.Add throws if the JSON already has a "uid" key.
        /// </summary>
        public Dictionary<string, object> GetPlayerDataFromRes( string resPath )
        {
            TextAsset asset = ResourceManager.instance.LoadResource<TextAsset>( resPath );
            if ( asset == null )
                return null;

            var dic = Json.Deserialize( asset.text ) as Dictionary<string, object>;
            dic.Add( "uid", 999 );
            return dic;
        }

        /// <summary>
        /// Same loading path as the overload above, but the caller supplies the uid stored under
        /// "uid".
        /// </summary>
        public Dictionary<string, object> GetPlayerDataFromRes( string resPath, int uid )
        {
            TextAsset asset = ResourceManager.instance.LoadResource<TextAsset>( resPath );
            if ( asset == null )
                return null;

            var dic = Json.Deserialize( asset.text ) as Dictionary<string, object>;
            dic.Add( "uid", uid );
            return dic;
        }

        public bool isAlreadyRequestFriend(long uid)
        {
            // The list is recreated when null so that Contains, and the Add in
            // AddRequestFriendList that follows this check, run on a list.
            if(_requestFriends == null)
                _requestFriends = new List<long>();

            return _requestFriends.Contains(uid);
        }

        public void AddRequestFriendList(long uid)
        {
            // A uid that was already requested is skipped, so each uid appears at most once.
            if(isAlreadyRequestFriend(uid))
                return;

            _requestFriends.Add(uid);
        }
    }
}
