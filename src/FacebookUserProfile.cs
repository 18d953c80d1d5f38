/*
 * Holds one friend's id and name as a read-only IUserProfile, with a settable picture URL that the
 * wrapper fills after construction; every instance reports itself as a friend and online, and has
 * no texture.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FacebookUserProfile : IUserProfile
{
    private string _id;
    private string _userName;
    private bool _isFriend;

    internal FacebookUserProfile(string id_, string userName_)
    {
        _id = id_;
        _userName = userName_;
        _isFriend = true;
    }

    public string imageUrl
    {
        get;
        set;
    }

    public string userName
    {
        get { return _userName; }
    }

    public string id
    {
        get { return _id; }
    }

    public bool isFriend
    {
        get { return _isFriend; }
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
