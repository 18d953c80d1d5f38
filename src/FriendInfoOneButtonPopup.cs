/*
 * Shows a friend's nickname, level, trophies and last interaction, with up to two buttons whose
 * text, handler and argument all come from InitArguments. Init fills only the widgets that are
 * assigned. A button click passes its stored argument to the matching handler without closing the
 * popup. Close blanks every label for the next use.
 */
using UnityEngine;
using LocalizationSystem;
using Player.Social;

public class FriendInfoOneButtonPopup : BasePopup
{
	#region Public member variables

	public UILabel titleLabel;
	public UILabel nicknameLabel;
	public UILabel levelLabel;
	public UILabel trophyLabel;
	public UILabel lastVisitTimeLabel;
	public UIImageButton firstButton;
	public UIImageButton secondButton;
	public UILabel firstButtonLabel;
	public UILabel secondButtonLabel;

	#endregion

	#region Public sub-types

	public delegate void FirstButtonClickDelegate(object arg);
	public delegate void SecondButtonClickDelegate(object arg);

	public struct InitArguments
	{
		public BasePopup.ResourceType resourceType;
		public FriendInfo friendInfo;
		public string titleText;
		public string firstButtonText;
		public string secondButtonText;
		public FriendInfoOneButtonPopup.FirstButtonClickDelegate firstButtonClickHandler;
		public object firstButtonArg;
		public FriendInfoOneButtonPopup.SecondButtonClickDelegate secondButtonClickHandler;
		public object secondButtonArg;
	}

	public event FirstButtonClickDelegate		firstButtonClickHandler		= null;
	public event SecondButtonClickDelegate		secondButtonClickHandler	= null;

	#endregion

	#region Private member variables

	// Delegate params.
	object _firstDelegateParam;
	object _secondDelegateParam;

	#endregion

	/// <summary>
	/// 2592000000 is 30 × 24 × 3600 × 1000, thirty days in milliseconds. Init adds it to
	/// relationTime and compares the sum with the current server timestamp.
	/// </summary>
	const long Month = 2592000000L;

	#region Public methods

	public override void Init(object arg)
	{
		base.Init(arg);

		if(!(arg is InitArguments))
		{
			return;
		}

		var initArgs = (InitArguments)arg;

		if(titleLabel != null)
		{
			titleLabel.text = initArgs.titleText;
		}
		if(nicknameLabel != null)
		{
			nicknameLabel.text = initArgs.friendInfo.nick;
		}
		if(levelLabel != null)
		{
			levelLabel.text = initArgs.friendInfo.level.ToString();
		}
		if(trophyLabel != null)
		{
			trophyLabel.text = initArgs.friendInfo.trophy.ToString();
		}

		if(lastVisitTimeLabel != null)
		{
			// Interactions newer than Month show the elapsed duration as a short string; older
			// ones show the "none" text. Example: a relationTime ten days old passes the test, one
			// forty days old fails it.
			if(initArgs.friendInfo.relationTime + Month > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				lastVisitTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteraction), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(initArgs.friendInfo.relationTime)));
			}
			else
			{
				lastVisitTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteractionNone);
			}
		}

		if(firstButton != null)
		{
			// firstButtonLabel is not null-checked, so it must be assigned whenever firstButton
			// is.
			firstButtonLabel.text	    = initArgs.firstButtonText;
			_firstDelegateParam		    = initArgs.firstButtonArg;
			// This replaces any earlier handler. A null handler makes the click do nothing.
			firstButtonClickHandler	    = initArgs.firstButtonClickHandler;
		}
		if(secondButton != null)
		{
			secondButtonLabel.text		= initArgs.secondButtonText;
			_secondDelegateParam		= initArgs.secondButtonArg;
			secondButtonClickHandler	= initArgs.secondButtonClickHandler;
		}
	}

	public override void Close()
	{
		base.Close();
		// Close does not null-check, unlike Init, so all seven labels must be assigned.
		titleLabel.text = null;
		nicknameLabel.text = null;
		levelLabel.text = null;
		trophyLabel.text = null;
		lastVisitTimeLabel.text = null;
		firstButtonLabel.text = null;
		secondButtonLabel.text = null;
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}

	#endregion

	#region Private methods

	void OnClickFirstButton()
	{
		if(firstButtonClickHandler != null)
		{
			// The popup stays open; dequeuing is up to the handler.
			firstButtonClickHandler(_firstDelegateParam);
		}
	}

	void OnClickSecondButton()
	{
		if(secondButtonClickHandler != null)
		{
			secondButtonClickHandler(_secondDelegateParam);
		}
	}

	void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}

	#endregion
}
