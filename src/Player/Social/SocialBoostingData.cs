/*
 * Holds one friend-boosting entry, resolves its guild emblem the same way FriendInfo does, and can
 * restart the entry's timer.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;

namespace Player.Social
{
	public class SocialBoostingData
	{
		public int	Index;
		public bool isMine;
		public int level;
		public string nickname;
		public long boostingTime;
		public long fuid;
		public int resourceValue;
		public bool complete;
		public long guildUid;
		public string guildName;
		public string guildTextureId;
		
		public Texture2D guildSymbolTexture { 
			get 
			{
				if (string.IsNullOrEmpty(guildTextureId))
					return null;
				
				GuildLogoTable guildLogoTable = null;
				Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId, out guildLogoTable);

				if (guildLogoTable != null)
					return guildLogoTable.logoTexture;
				return null;
			}
		}
		
		/// <summary>
		/// Restarts the boosting period: stamping the current server time and clearing complete
		/// makes SocialData's elapsed-time checks count from now.
		/// </summary>
		public void ResetBoostingTime()
		{
			complete = false;
			boostingTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		}
	}
}
