/*
 * Holds a Facebook friend's id and name given at construction as a Unity IUserProfile; isFriend is
 * always true, state always Online, image always null, and imageUrl is a separately settable
 * string.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
namespace RenriVo.Manager.GameService.Facebook
{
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


    #region IUserProfile

	public string imageUrl {get;set;}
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

    #endregion

}
}
