/*
 * Notice popup. Init plays the LevelUp sound if that audio id exists and clears the player's
 * isGodLeagueViewAllowed flag. OK dequeues it and queues a one-button guide popup whose only
 * button dequeues that guide.
 */
using Player;
using Player.Hero;
using Player.Guild;
using Player.Building;
using Player.Inbox;
using LocalizationSystem;
using Newtonsoft.Json;
using BestHTTP;
using LitJson;

public class GodLeaaguePopup : BasePopup
{	
	public GodLeaaguePopup(){}

	public override void Init(object arg)
	{
		base.Init(arg);
		
		if (AudioController.IsValidAudioID("LevelUp"))
		{
			AudioController.Play("LevelUp");
		}

		Main.instance.myPlayerDataManager.playerData.basicData.isGodLeagueViewAllowed = false;
	}

	public override void Close()
	{
		base.Close();
	}

	public override void BackButton()
	{
		PopupManager.instance.Dequeue();
	}

	
	private void OnClickOkButton()
	{
		PopupManager.instance.Dequeue();

		OneButtonPopup.InitArguments a = new OneButtonPopup.InitArguments();
		a.titleText = LocalizationTable.instance.GetString(LocalizationType.GodLeaguePopup_GuideTitle);
		a.descText = LocalizationTable.instance.GetString(LocalizationType.GodLeaguePopup_GuideDesc);
		a.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);	
		// The guide's handler ignores its argument, which is set to null just below.
		a.buttonClickHandler = (arg) => {
			PopupManager.instance.Dequeue();
		};	
		a.buttonArg = null;		
		a.disableClose = true;
				
		PopupManager.instance.Enqueue<OneButtonPopup>(a);
	}
	
}
