/*
 * Shows a sliding banner about a player's action. Show picks a localized format string by message
 * type and fills it from the message. It then slides the banner in with a TweenPosition and
 * schedules Hide after the configured hold time. For hero, equipment and achievement messages, an
 * id missing from its table ends Show early, so nothing is shown. The visit button appears only
 * for another player's message. Pressing it cancels the timed Hide, slides the banner out, stops
 * the build HUD's broadcasting and, after the tween's duration, starts a visit to that player.
 */
using UnityEngine;
using Player.Hero;
using Player.Achievement;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.Hud;

namespace RenriVo.GUI;

public class UIBroadcastingInfo : MonoBehaviour {


	public UILabel labelMsg;

	public GameObject visitGo;


	public enum BroadcastingMsgSubType
	{
		SUMMON,
		COMBINE,
		LIMITED
	}

	public enum BroadcastingMsgType
	{
		HERO = 1,
		EQUIPMENT = 2,
		ATTACK = 3,
		DEFENSE = 4,
		ACHIEVEMENT = 5,
		GUILDWAR = 6,
		WING3 = 7
	}

	/// <summary>
	/// Field initializers supply fallback ids and counts that are used whenever the sender does not
	/// set them.
	/// </summary>
	public class BroadcastingMsg
	{
		public long ts;

        public int uid;

		private string _userName;
		public string userName
		{
			get { return (_userName); }
			// Names longer than five characters keep their first five and gain "...", so
			// "Alexander" becomes "Alexa...". The value must not be null, since Length is read.
			set
			{
				_userName = value;
				if( _userName.Length > 5 )
				{
					_userName = _userName.Remove( 5 );
					_userName += "...";
				}
			}
		}
		public BroadcastingMsgType type;

		public BroadcastingMsgSubType subType;

		public string heroId = "grade5_woman3_1Lv";

		public string equipmentId = "grade4_giant14_eq2_gr1";

		public int AttackCount = 20;

		public int DefenseCount = 3;

		public string achievementId = "upgrade_townhall03";

		private string _enemyGuildName;

		public string enemyGuildName
		{
			get { return (_enemyGuildName); }
			// Guild names are trimmed the same way as user names, with the same non-null
			// requirement.
			set
			{
				_enemyGuildName = ( value );
				if( _enemyGuildName.Length > 5 )
				{
					_enemyGuildName = _enemyGuildName.Remove( 5 );
					_enemyGuildName += "...";
					
				}
			}
		}
	}

	


	private BroadcastingMsg _broadCastingMsg;

	private TweenPosition _tweenPosition;

	public void Show( BroadcastingMsg broadCastingMsg )
	{
		// The tween is looked up on the first Show; Hide and OnVisit rely on it having been set
		// here.
		if( _tweenPosition == null )
		{
			_tweenPosition = GetComponent<TweenPosition>();
		}

		_broadCastingMsg = broadCastingMsg;

		switch( _broadCastingMsg.type )
		{
			case BroadcastingMsgType.HERO:
                {
                    string brocastingMsg;

                    HeroProductTable heroProductTable = HeroTable.instance.GetHeroProductTableFromId(_broadCastingMsg.heroId);

                    // Returning here skips the label, visit button, tween and Hide timer, so an
                    // unknown hero shows no banner.
                    if (heroProductTable == null)
                        return ;

                    // LIMITED, and any other subtype, falls through to the limited text.
                    if (_broadCastingMsg.subType == BroadcastingMsgSubType.SUMMON)
                    {
                        brocastingMsg = LocalizationTable.instance.GetString(LocalizationType.BroadCasting_Hero_Summon);
                    }
                    else if (_broadCastingMsg.subType == BroadcastingMsgSubType.COMBINE)
                    {
                        brocastingMsg = LocalizationTable.instance.GetString(LocalizationType.BroadCasting_Hero_Combine);
                    }
                    else
                    {
                        brocastingMsg = LocalizationTable.instance.GetString(LocalizationType.BroadCasting_Hero_Limited);
                    }


                    
                    // The format string receives the trimmed user name, the hero's grade and the
                    // hero's name as arguments 0, 1 and 2.
                    labelMsg.text = string.Format(brocastingMsg, _broadCastingMsg.userName,
                                                                        heroProductTable.grade,
                                                                        heroProductTable.name);
                }
				break;

			// A wing is a hero equipment item, so its banner uses the equipment text.
			case BroadcastingMsgType.WING3:
			case BroadcastingMsgType.EQUIPMENT:
                {
                    HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(_broadCastingMsg.equipmentId);
                    
                    if (heroEquipmentProductTable == null)
                        return;

                    // Searches for the two characters backslash and n, not a newline. Only the
                    // text before the first match is shown, so "Sword\nRare" shows "Sword". A
                    // match at index 0 leaves the full name.
                    int tmp = heroEquipmentProductTable.name.IndexOf("\\n");
                    string name = heroEquipmentProductTable.name;
                        
                    if (tmp > 0 && tmp < name.Length)
                    {
                        name = heroEquipmentProductTable.name.Substring(0, tmp);
                    }

                    labelMsg.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BroadCasting_Equipment), 
                                                                _broadCastingMsg.userName, 
                                                                name);
                }
				break;

			case BroadcastingMsgType.ATTACK:
                {
                    labelMsg.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BroadCasting_Attack),
                                                                    _broadCastingMsg.userName,
                                                                    _broadCastingMsg.AttackCount);
                }
				break;

			case BroadcastingMsgType.DEFENSE:
                {
                    labelMsg.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BroadCasting_Defense), 
                                                                    _broadCastingMsg.userName, 
                                                                    _broadCastingMsg.DefenseCount);
                }
				break;

			case BroadcastingMsgType.ACHIEVEMENT:
                {
                    AchievementItem achievementItem = AchievementTable.instance.GetAchievementTable(_broadCastingMsg.achievementId);

                    if (achievementItem == null)
                        return;

                    // The achievement's own description is localized and formatted with its count
                    // first, and the result becomes the second argument of the banner text.
                    labelMsg.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BroadCasting_Achievement), 
                                                    _broadCastingMsg.userName, 
                                                    string.Format(LocalizationTable.instance.GetString(achievementItem.namedesc), 
                                                                    achievementItem.count ));
                }
				break;

            case BroadcastingMsgType.GUILDWAR:
                {
                    labelMsg.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BroadCasting_GuildWar), 
                                                                    _broadCastingMsg.userName, 
                                                                    _broadCastingMsg.enemyGuildName);
                }
			    break;
		}

		// The visit button is hidden for the local player's own messages.
		if( _broadCastingMsg.uid == Main.instance.myPlayerDataManager.playerData.userId )
		{
			visitGo.SetActive( false );
		}
		else
		{
			visitGo.SetActive( true );
		}

		_tweenPosition.Play( true );

		// Invoke looks the method up by name, so renaming Hide would stop the banner from sliding
		// out.
		Invoke( "Hide", ConfigDataTable.instance.broadcastingHoldingTime );
	}

	void OnDestroy()
	{
		_tweenPosition = null;
	}

	void Hide()
	{
		_tweenPosition.Play( false );
	}

	void OnVisit()
	{
		// Cancelling first keeps the scheduled Hide from replaying the slide-out after it has
		// already been played here.
		CancelInvoke( "Hide" );
		_tweenPosition.Play( false );

		BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
		buildHud.StopShowBroadcasting();

		// Waiting one tween duration lets the banner finish sliding out before the visit starts.
		Invoke( "VisitUser", _tweenPosition.duration );
	}

	void VisitUser()
	{
        StartCoroutine(Main.instance.buildController.OnClickFriendVisit(_broadCastingMsg.uid));
	}
}
