/*
 * Base class for the guild war map's slot buttons, which keeps the selected, placed and
 * battle-period flags that subclasses set in their own Init overrides. Init reads the current war
 * and guild status from the guild data manager. ChangeButtonState keeps the checked flag and the
 * selection ring's visibility in step.
 */
using Player.Guild;
using UnityEngine;

public abstract class GuildWarBaseButton : MonoBehaviour {
  public GameObject selectedRingGo;
  public GameObject attackEffectGo;
  public GameObject reconEffectGo;

  protected bool _isChecked;
  protected bool _isPlaced;
  protected bool _isBattlePeriod;

  public bool isChecked {
    get { return _isChecked; }    
  }

  public bool isPlaced {
    get { return _isPlaced; }
  }

  public virtual void Init(object slotInfo) {
    GuildWarStatus siegeStatus = Main.instance.guildDataManager.guildWarStatus;
    GuildWarGuildStatus guildStatus = Main.instance.guildDataManager.guildWarGuildStatus;

    _isChecked = false;
    // Destruction readouts count as battle period only during WAR1, WAR2 or END, and only while
    // the guild status is NONE, WINNER or LOSER. For example, WAR1 with a guild status outside
    // those three gives false.
    _isBattlePeriod = (siegeStatus == GuildWarStatus.WAR1 ||
                       siegeStatus == GuildWarStatus.WAR2 ||
                       siegeStatus == GuildWarStatus.END) &&
                      (guildStatus == GuildWarGuildStatus.NONE ||
                       guildStatus == GuildWarGuildStatus.WINNER ||
                       guildStatus == GuildWarGuildStatus.LOSER);
  }

  public virtual void ChangeButtonState(bool isChecked) {
    this._isChecked = isChecked;
    selectedRingGo.SetActive(isChecked);
  }

  public abstract string GetButtonID();
}
