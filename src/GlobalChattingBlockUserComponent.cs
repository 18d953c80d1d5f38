/*
 * Shows one blocked user in the global chat window and lifts the block on request. Init fills in
 * the nickname, level and guild info, and places the guild block after the nickname.
 * OnClickUnblock sends the removal request; on success, the current GlobalChattingWindow drops
 * this user by uid.
 */
using UnityEngine;

public class GlobalChattingBlockUserComponent : MonoBehaviour 
{
	#region Public variables.

	public GameObject 	UserInfoGo;
	public UISprite		userBackgroundImage;
	public UISprite		myBackgroundImage;
	public UILabel		nicknameLabel;
	public UILabel		levelLabel;
	public GameObject 	levelGo;
	
	public GameObject 	guildInfoGo;
	public UILabel		guildnameLabel;		//gname
	public UITexture	guildSymbol;		//gsymbol
	#endregion
	
	#region Private variables.
	
	private GlobalChattingWindow.ChattingUserInfo	_UserInfo;
	#endregion
	
	#region Public functions.
		
	public void Init(GlobalChattingWindow.ChattingUserInfo userInfo)
	{
		UserInfoGo.SetActive(true);
		guildInfoGo.SetActive(true);
		
		// Nickname and level are hidden here and shown again below, so both end active.
		nicknameLabel.gameObject.SetActive(false);
		
		levelGo.SetActive(false);
		
		_UserInfo = userInfo;
		
		// display chat components. (positioning)
		nicknameLabel.gameObject.SetActive(true);
		levelGo.SetActive(true);
		
		nicknameLabel.text = _UserInfo.nickname;
		
		levelLabel.text = _UserInfo.level.ToString();
		
		// Guild info starts 10 units past the nickname's rendered width, so a label at 0 with
		// width 150 gives x = 160.
		float posX = nicknameLabel.transform.localPosition.x + 
			(nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x) + 10.0f;
		
		guildInfoGo.transform.localPosition = 
			new Vector3(posX, guildInfoGo.transform.localPosition.y, guildInfoGo.transform.localPosition.z);
		
		//create guild info.
		if(_UserInfo.guild_uid > 0)
		{
			string gname = _UserInfo.guild_name;
			
			// Names over 12 characters are cut to 12 plus "...".
			if(gname.Length > 12) { gname = gname.Substring(0, 12) + "..."; }
			
			// Set guildname.
			guildnameLabel.text = gname;
			
			// Load guildEmblem.
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _UserInfo.guild_symbol);
		}
		else
		{
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
		}
	}
	
	/// <summary>
	/// Returns true only when uid matches this row's user, which lets the window find the row to
	/// remove.
	/// </summary>
	public bool isRemoveBanUser(long uid)
	{
		if (_UserInfo.uid == uid)
		{
			return true;
		}
		
		return false;
	}
	
	public void OnClickUnblock()
	{
		NetworkManager.instance.RequestGlobalChattingBanRemove(_UserInfo.uid, DidOnClickUnblock);
	}
	
	public void DidOnClickUnblock(bool isResult)
	{
		if(isResult)
		{
			// The cast yields null when the current window is another type, and then nothing is
			// removed.
			GlobalChattingWindow window = WindowManager.instance.curWindow as GlobalChattingWindow;
		
			if(window != null)
			{
				window.RemoveBanUser(_UserInfo.uid);
			}
		}
	}
	#endregion
}
