// Stand-in for the Unity engine (a host program, not rebuilt): the social platform interfaces, which the program's
// own platforms implement, and Social, whose built-in platform here is a sign-in service that answers "not signed in".
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
        IUserProfile[] friends { get; }
        bool authenticated { get; }
    }

    public interface IScore
    {
        string leaderboardID { get; }
        long value { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        void LoadScores(Action<bool> callback);
        IScore localUserScore { get; }
    }

    /// <summary>
    /// Empty here, unlike Unity, where IAchievement carries an id and a completion percentage and
    /// IAchievementDescription an id and a title.
    /// </summary>
    public interface IAchievement { }

    public interface IAchievementDescription { }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        ILeaderboard CreateLeaderboard();
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // The host's own platform: no account can sign in, so every request answers false.
    sealed class LocalPlatform : ISocialPlatform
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

        readonly User user = new User();

        public ILocalUser localUser { get { return user; } }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public ILeaderboard CreateLeaderboard() { return new Board(); }
        public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    /// <summary>
    /// Only localUser and CreateLeaderboard are here; Unity's Social also passes ReportScore,
    /// ReportProgress and the other platform calls on to Active.
    /// </summary>
    public static class Social
    {
        static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get { return active ?? (active = new LocalPlatform()); }
            set { active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static ILeaderboard CreateLeaderboard() { return Active.CreateLeaderboard(); }
    }
}
