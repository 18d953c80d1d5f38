/*
 * Carries one social-platform user's nickname, id, profile image URL, message-blocked flag and
 * optional Unity IUserProfile.
 */
using UnityEngine.SocialPlatforms;

namespace RenriVo.Controller {
    public class SocialUserInfo {
        public string nickName = string.Empty;
        public string userId = string.Empty;
        public string profileImageUrl = string.Empty;
        public bool messageBlocked = false;
        public IUserProfile userProfile = null;
    }
}
