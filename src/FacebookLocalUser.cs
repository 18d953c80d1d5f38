/*
 * Presents the signed-in Facebook user through Unity's ILocalUser interface, passing login and
 * friend loading to the FacebookWrapper that created it. The id, name and friends properties read
 * the wrapper only while FB reports a login, and return empty values otherwise. The remaining
 * profile properties return fixed values.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FacebookLocalUser : IUserProfile, ILocalUser
{
    private FacebookWrapper _wrapper;

    internal FacebookLocalUser(FacebookWrapper wrapper)
    {
        _wrapper = wrapper;
    }

    public void Authenticate(Action<bool> callback)
    {
        _wrapper.Authenticate(this, callback);
    }

    public void LoadFriends(Action<bool> callback)
    {
        _wrapper.LoadFriends(this, callback);
    }

    public bool authenticated
    {
        get { return FB.IsLoggedIn; }
    }

    public bool underage
    {
        get { return true; }
    }

    public IUserProfile[] friends
    {
        // Array covariance lets the wrapper's FacebookUserProfile[] be returned as IUserProfile[].
        // When logged out, a fresh empty array is returned, so callers can iterate without a null
        // check.
        get { return authenticated ? _wrapper.friends : new IUserProfile[] { }; }
    }

    public string userName
    {
        get { return authenticated ? _wrapper.userName : string.Empty; }
    }

    public string id
    {
        get { return authenticated ? _wrapper.userID : string.Empty; }
    }

    public bool isFriend
    {
        get { return true; }
    }

    public UserState state
    {
        get { return UserState.Online; }
    }

    public Texture2D image
    {
        get { return null; }
    }
}
