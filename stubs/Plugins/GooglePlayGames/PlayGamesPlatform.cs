// Stand-in for the Google Play Games plug-in for Unity (outside SDK; its own files beside the game in
// src/GooglePlayGames are built from there): a sign-in service that is not rebuilt. Nobody is signed
// in: sign-in, friends, scores and achievements answer false or nothing, and there is no token.
using System;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        sealed class User : ILocalUser
        {
            public string userName { get { return ""; } }
            public string id { get { return ""; } }
            public IUserProfile[] friends { get { return new IUserProfile[0]; } }
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
            public void LoadFriends(Action<bool> callback) { if (callback != null) callback(false); }
        }

        sealed class Board : ILeaderboard
        {
            public string id { get; set; }
            public IScore localUserScore { get { return null; } }
            public void LoadScores(Action<bool> callback) { if (callback != null) callback(false); }
        }

        static PlayGamesPlatform instance;
        readonly User user = new User();

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public ILocalUser localUser { get { return user; } }

        public void SignOut() { }

        public ILeaderboard CreateLeaderboard() { return new Board(); }

        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }

        public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }

        public void ShowAchievementsUI() { }

        public void ShowLeaderboardUI() { }

        // No achievement can be read without a signed-in player.
        public BasicApi.Achievement GetAchievement(string achievementId) { return null; }

        public string GetAccessToken() { return null; }

        public void GetServerAuthCode(Action<BasicApi.CommonStatusCodes, string> callback)
        {
            if (callback != null)
                callback(BasicApi.CommonStatusCodes.SignInRequired, null);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
        SuccessCached,
        Success,
        SignInRequired
    }

    public class Achievement
    {
        public string Id { get; set; }
        public bool IsUnlocked { get; set; }
    }
}
