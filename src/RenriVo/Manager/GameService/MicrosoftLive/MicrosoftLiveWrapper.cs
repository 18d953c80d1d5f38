/*
 * Adapts a Microsoft Live sign-in state to Unity's ISocialPlatform and ILocalUser interfaces.
 * MicrosoftLiveWrapper holds the user ID, name, login flag and access token. It owns one
 * MicrosoftLiveLocalUser, which reads those values back through a reference to the wrapper. Calls
 * on the local user are forwarded to the wrapper: Authenticate reports the current login flag to
 * the callback instead of starting a sign-in, and LoadFriends turns the wrapper's
 * NotImplementedException into a false result. Most of the other platform members throw
 * NotImplementedException.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;

namespace RenriVo.Manager.GameService.MicrosoftLive
{
public class MicrosoftLiveLocalUser : IUserProfile, ILocalUser
{
    /// <summary>
    /// Back-reference through which every user property and request is resolved; the constructor is
    /// internal, so local users are created from inside this assembly, such as by the wrapper.
    /// </summary>
    MicrosoftLiveWrapper _wrapper = null;
    internal MicrosoftLiveLocalUser(MicrosoftLiveWrapper wrapper)
    {
        _wrapper = wrapper;
    }

    /// <summary>
    /// Reads the wrapper's login flag on every access, so it follows the wrapper's state at once;
    /// id and userName below depend on it.
    /// </summary>
    public bool authenticated
    {
        get { return _wrapper.isLoggedIn; }
    }

    public IUserProfile[] friends
    {
        get { throw new System.NotImplementedException(); }
    }

    public string id
    {
        // Returns an empty string while signed out, whatever the wrapper currently holds.
        get { return authenticated ? _wrapper.userID : string.Empty; }
    }

    public Texture2D image
    {
        get { throw new System.NotImplementedException(); }
    }

    public bool isFriend
    {
        get { throw new System.NotImplementedException(); }
    }

    public UserState state
    {
        get { throw new System.NotImplementedException(); }
    }

    public bool underage
    {
        get { throw new System.NotImplementedException(); }
    }

    public string userName
    {
        get { return authenticated ? _wrapper.userName : string.Empty; }
    }

    public void Authenticate(System.Action<bool> callback)
    {
        // With no wrapper the callback is never invoked, so a caller waiting on it gets no answer.
        if (_wrapper != null)
        {
            _wrapper.Authenticate(this, callback);
        }
    }

    public void LoadFriends(System.Action<bool> callback)
    {
        // The wrapper's LoadFriends throws NotImplementedException; catching it here lets callers
        // receive false through the callback instead of an exception.
        try
        {
            if (_wrapper != null)
            {
                _wrapper.LoadFriends(this, callback);
            }
        }
        catch (System.NotImplementedException)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}

public class MicrosoftLiveWrapper : ISocialPlatform
{
    /// <summary>
    /// The single local user handed out by localUser; ClearVariables sets it to null.
    /// </summary>
    MicrosoftLiveLocalUser _localUser = null;
    public string userID { get; private set; }
    public string userName { get; private set; }
    public bool isLoggedIn { get; private set; }
    public string accessToken { get; private set; }

    /// <summary>
    /// ClearVariables must run before the local user is created, because it resets _localUser to
    /// null; swapping these two calls would leave localUser null.
    /// </summary>
    internal MicrosoftLiveWrapper()
    {
        ClearVariables();
        _localUser = new MicrosoftLiveLocalUser(this);
    }

    /// <summary>
    /// Puts every field back to the signed-out state: empty strings, a false login flag and no
    /// local user.
    /// </summary>
    private void ClearVariables()
    {
        _localUser = null;
        userID = string.Empty;
        userName = string.Empty;
        isLoggedIn = false;
        accessToken = string.Empty;
    }

    /// <summary>
    /// Besides clearing the account data, this drops the local user, so localUser returns null
    /// afterwards.
    /// </summary>
    public void Logout()
    {
        ClearVariables();
    }

    #region ISocialPlatform
    public ILocalUser localUser
    {
        get { return _localUser; }
    }

    /// <summary>
    /// Contacts no service: it only passes the current isLoggedIn value to the callback, so false
    /// means not signed in at the moment of the call. The user argument is ignored.
    /// </summary>
    public void Authenticate(ILocalUser user, System.Action<bool> callback)
    {
        if (callback != null)
        {
            callback(this.isLoggedIn);
        }
    }

    public void LoadFriends(ILocalUser user, System.Action<bool> callback)
    {
        throw new System.NotImplementedException();
    }

    public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
    {
        throw new System.NotImplementedException();
    }

    public void ReportProgress(string achievementID, double progress, System.Action<bool> callback)
    {
        throw new System.NotImplementedException();
    }

    public void LoadAchievementDescriptions(System.Action<IAchievementDescription[]> callback)
    {
        throw new System.NotImplementedException();
    }

    public void LoadAchievements(System.Action<IAchievement[]> callback)
    {
        throw new System.NotImplementedException();
    }

    public IAchievement CreateAchievement()
    {
        throw new System.NotImplementedException();
    }

    public ILeaderboard CreateLeaderboard()
    {
        throw new System.NotImplementedException();
    }

    public void ReportScore(long score, string board, System.Action<bool> callback)
    {
        throw new System.NotImplementedException();
    }

    public void LoadScores(ILeaderboard board, System.Action<bool> callback)
    {
        throw new System.NotImplementedException();
    }

    public void LoadScores(string leaderboardID, System.Action<IScore[]> callback)
    {
        throw new System.NotImplementedException();
    }

    public void ShowAchievementsUI()
    {
        throw new System.NotImplementedException();
    }

    public void ShowLeaderboardUI()
    {
        throw new System.NotImplementedException();
    }

    public bool GetLoading(ILeaderboard board)
    {
        throw new System.NotImplementedException();
    }
    #endregion
}
}
