/*
 * Holds the content of one social share; the constructor sets every string to empty and pictureSrc
 * to null, so only pictureSrc may be null.
 */
using UnityEngine;

namespace RenriVo.Manager
{
    public class SocialShareArgs
    {
        public string linkUrl;
        public string title;
        public string message;
        public string caption;
        public string description;
        public string pictureUrl;
        public byte[] pictureSrc;

        public SocialShareArgs()
        {
            linkUrl = string.Empty;
            title = string.Empty;
            message = string.Empty;
            caption = string.Empty;
            description = string.Empty;
            pictureUrl = string.Empty;
            pictureSrc = null;
        }
    }
}
