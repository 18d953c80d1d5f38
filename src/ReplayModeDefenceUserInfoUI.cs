/*
 * Shows the defender's profile and, during a replay, how much gold and nectar the defender still
 * holds. OnEnable fills the name, level, guild and trophies. InitUI and Update both compute the
 * remaining amounts as plunderable minus plundered, clamped at 0. They redraw only when the result
 * differs from the inherited _prevGold and _prevNectar caches.
 */
using UnityEngine;

public class ReplayModeDefenceUserInfoUI : PlayerInfoUI
{
  /************************************************************
   * field & property
   *
   ***********************************************************/
  public UILabel      defenceUserGuildNameLabel;
  public UITexture    defenceUserGuildImage;
  public UILabel      defenceUserTrophyLabel;

  protected override void Update()
  {
    // Despite the variable name, this is the amount left rather than the amount taken. With 1000
    // plunderable and 300 plundered it shows 700, and if plundered exceeds plunderable it shows 0.
    int totalPlunderedGold = Mathf.Max( Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableGold - Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedGold, 0 );
    if ( _prevGold != totalPlunderedGold )
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI( _prevGold );
    }

    int totalPlunderedNectar = Mathf.Max( Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableNectar - Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedNectar, 0 );
    if ( _prevNectar != totalPlunderedNectar)
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI( _prevNectar );
    }
  }


  protected override void OnEnable()
  {
    base.OnEnable();

    playerId.text 	  = string.Format("{0}", Main.instance.currentReplayController.defenderPlayerUserInfo.nickName);    
    playerLevel.text 	= Main.instance.currentReplayController.defenderPlayerUserInfo.level.ToString();

    // A guildUid of 0 or less is treated as having no guild and falls back to SetNoGuildUserInfo
    // for both the image and the label.
    if(Main.instance.currentReplayController.defenderPlayerUserInfo.guildUid > 0)
    {
      defenceUserGuildNameLabel.text = Main.instance.currentReplayController.defenderPlayerUserInfo.guildName;
      Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage( defenceUserGuildImage, Main.instance.currentReplayController.defenderPlayerUserInfo.guildSymbol );
    }
    else
    {
      Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo( defenceUserGuildImage, defenceUserGuildNameLabel );
    }

    // The trophy label is optional; when it is null, trophies are simply not displayed.
    if (defenceUserTrophyLabel != null)
    {
      defenceUserTrophyLabel.text = Main.instance.currentReplayController.defenderPlayerUserInfo.trophy.ToString();
    }
  }


  protected override void InitUI()
  {
    int totalPlunderedGold = Mathf.Max(Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableGold - Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedGold, 0);
    if (goldTween != null)
    {
      // Written directly because UpdateGoldUI below is skipped when _prevGold already equals this
      // value.
      goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedGold.ToString();
    }
    if (_prevGold != totalPlunderedGold)
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI(_prevGold);
    }

    int totalPlunderedNectar = Mathf.Max( Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableNectar - Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedNectar, 0 );
    if (nectarTween != null)
    {
      nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedNectar.ToString();
    }
    if (_prevNectar != totalPlunderedNectar)
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI(_prevNectar);
    }
  }
}
