/*
 * Holds one social user's nickname, id, profile image URL, message-block flag and platform
 * profile.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialUserInfo
{
		public string nickName = string.Empty;
		public string userId = string.Empty;
		public string profileImageUrl = string.Empty;
		public bool messageBlocked = false;
		public IUserProfile userProfile = null;
}
