/*
 * Lets a guild member's role be chosen and confirmed. Init stores InitArguments, and
 * CreateUserInfo fills in the user's stats, guild name and symbol, and starting role. The prev and
 * next buttons step the role label through basicData's role order. Confirm passes the label's
 * current text to the caller's handler and leaves closing to it.
 */
using LitJson;
using Player;
using Player.Guild;

public class GuildPositionSettingPopup : BasePopup
{
	public UILabel titleLabel;
	public UILabel nicknameLabel;
	public UILabel levelLabel;
	public UILabel trophyLabel;
	public UILabel guildnameLabel;
	public UITexture guildSymbol;
	public UIImageButton confirmButton;
	public UILabel guildPositionLabel;

	private object _confirmPositionDelegateParam;

	private GuildUserInfo _userInfo;
	private InitArguments _initArgs;

	public struct InitArguments
	{
		public ConfirmPositionDelegate confirmPositionClickHandler;
		public GuildUserInfo userInfo;
		public object confirmButtonArg;
		public string currentRole;
	}

	public event ConfirmPositionDelegate		confirmPositionClickHandler		= null;
	public delegate void ConfirmPositionDelegate(object arg);

	public override void Init(object arg)
	{
		base.Init(arg);

		// A non-InitArguments argument keeps the earlier _initArgs and _userInfo and skips
		// CreateUserInfo.
		if(!(arg is InitArguments))
		{
			return;
		}

		_initArgs = (InitArguments)arg;

		_userInfo = _initArgs.userInfo;

		CreateUserInfo();
	}

	public void CreateUserInfo()
	{
		if (nicknameLabel != null)
		{
			nicknameLabel.text = _userInfo.nickName;
		}

		if (levelLabel != null)
		{
			levelLabel.text = _userInfo.level.ToString();
		}

		if (trophyLabel != null)
		{		
			trophyLabel.text = _userInfo.trophy.ToString();
		}

		if(guildnameLabel != null)
		{
			// A guildUid of 0 or less counts as no guild, and basicData fills the symbol and name
			// label for that case.
			if(_userInfo.guildUid > 0)
			{
				guildnameLabel.text = _userInfo.guildName;
				Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _userInfo.guildIconName);
			}
			else
			{
				Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
			}
		}

		if(guildPositionLabel != null )
		{
			// With an empty guildStatus the label keeps whatever text it had, and the prev, next
			// and confirm buttons then use that text.
			if(!string.IsNullOrEmpty(_userInfo.guildStatus))
				guildPositionLabel.text = _initArgs.currentRole;
		}
		

		if (confirmButton != null)
		{
			// The handler is taken only when a confirm button is assigned; otherwise the earlier
			// handler stays.
			confirmPositionClickHandler = _initArgs.confirmPositionClickHandler;			
		}
	}


	public override void Close()
	{
		base.Close();
		// guildPositionLabel is not cleared, and titleLabel is cleared even though Init never sets
		// it. All five labels cleared here must be assigned.
		titleLabel.text = null;
		nicknameLabel.text = null;
		guildnameLabel.text = null;
		levelLabel.text = null;
		trophyLabel.text = null;
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}

	private void OnClickConfirmButton()
	{
		if(confirmPositionClickHandler != null)
		{
			// The argument is the role string currently shown, that is, whatever the last prev or
			// next press left in the label.
			_confirmPositionDelegateParam = guildPositionLabel.text;
			confirmPositionClickHandler(_confirmPositionDelegateParam);			
		}
	}

	private void OnClickPrevPositionTypeButton()
	{
		guildPositionLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.GetPrevGuildRole(guildPositionLabel.text);				
	}

	private void OnClickNextPositionTypeButton()
	{	
		guildPositionLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.GetNextGuildRole(guildPositionLabel.text);		
	}

	void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// This method matches the ConfirmPositionDelegate shape and ignores its argument, so it can
	/// serve as a confirm handler that just closes.
	/// </summary>
	void ClosePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}
}
