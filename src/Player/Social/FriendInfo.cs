/*
 * Holds one friend's profile as plain public fields, plus a guild emblem texture that is looked up
 * on every read from SocialTable's guildLogoTables by guildTextureId.
 */
using UnityEngine;

using RenriVo.Base;
using RenriVo.Manager;

namespace Player.Social
{
	public class FriendInfo
	{
		public long boostingTime;
		public int level;
		public bool newuser;
		public string nick;
		public long relationTime;
		public long lastLoginTime;
		public int trophy;
		public long uid;
		public int resourceGold;
		public int resourceNectar;
		public string socialId;
		
		public RenriVo.Controller.SocialUserInfo socialUserInfo;
		
		public long guildUid;
		public string guildName;
		public string guildTextureId;
		public Texture2D guildSymbolTexture { 
			get 
			{
				// An empty id, or an id with no logo entry, yields null rather than an error.
				if (string.IsNullOrEmpty(guildTextureId))
					return null;
				
				GuildLogoTable guildLogoTable = null;
				Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId, out guildLogoTable);

				if (guildLogoTable != null)
					return guildLogoTable.logoTexture;
				return null;
			}
		}
	}
}
