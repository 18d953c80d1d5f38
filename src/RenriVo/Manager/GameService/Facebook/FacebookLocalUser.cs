/*
 * Adapts FacebookWrapper to Unity's ILocalUser: Authenticate and LoadFriends forward to the
 * wrapper together with this user, and the profile properties read the wrapper's state only while
 * authenticated, otherwise returning empty values.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
namespace RenriVo.Manager.GameService.Facebook
{
public class FacebookLocalUser : IUserProfile, ILocalUser
{
    private FacebookWrapper _wrapper;

    internal FacebookLocalUser(FacebookWrapper wrapper)
    {
        _wrapper = wrapper;
    }

    public void Authenticate(Action<bool> callback)
    {
        // With no wrapper the callback is never invoked, so callers waiting on it get no answer.
        if (_wrapper != null)
        {
            _wrapper.Authenticate(this, callback);
        }
    }

    public void LoadFriends(Action<bool> callback)
    {
        if (_wrapper != null)
        {
            _wrapper.LoadFriends(this, callback);
        }
    }

    public bool authenticated
    {
        get { return _wrapper == null ? false : _wrapper.authenticated; }
    }

    public bool underage
    {
        // underage, isFriend, state and image return fixed values and do not depend on the
        // wrapper.
        get { return true; }
    }

    public IUserProfile[] friends
    {
        get { return authenticated ? _wrapper.friends : new IUserProfile[0]; }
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
}
