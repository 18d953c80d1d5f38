/*
 * Guild war fort slot button that shows a fort as locked, standing or destroyed. It also shows a
 * destruction readout during the battle period. A null slot info gives a locked fort, and a
 * GuildFortInfo gives a fort whose lock state comes from the matching guild's data. Clicks are
 * passed to the guild war HUD.
 */
using Player.Guild;
using UnityEngine;

public class GuildWarFortButton : GuildWarBaseButton
{
  public GuildTownType slot;
  public GameObject lockFortGo;
  public GameObject normalFortGo;
  public GameObject destroyedFortGo;
  public UILabel destroyedRateLabel;
  public UISlider fortDestroyedSlider;
  public UISprite sliderSprite;
    
  /// <summary>
  /// Stays unset when Init received null, so destroyedRate is only usable after a GuildFortInfo was
  /// passed.
  /// </summary>
  private GuildFortInfo _fortInfo;
  private bool _isLock;

  public bool isLock {
    get { return _isLock; }
  }

  public int destroyedRate {
    get { return _fortInfo.destroyedRate; }
  }

  public override void Init(object slotInfo) {
    base.Init(slotInfo);

    _isChecked = false;
    // A fort slot always counts as placed, even when it is empty and locked.
    _isPlaced = true;
    _isLock = true;

    selectedRingGo.SetActive(false);
    destroyedRateLabel.gameObject.SetActive(false);
    fortDestroyedSlider.gameObject.SetActive(false);

    if (slotInfo == null) {      
      lockFortGo.SetActive(true);
      normalFortGo.SetActive(false);
      destroyedFortGo.SetActive(false);      
    }
    else if (slotInfo is GuildFortInfo) {
      _fortInfo = (GuildFortInfo)slotInfo;
      GuildData guildData;

      // The lock state is read from the enemy guild's data for enemy forts and from the player's
      // own guild otherwise.
      if (_fortInfo.isEnemy) {
        guildData = Main.instance.guildDataManager.enemyGuildData;
      }
      else {
        guildData = Main.instance.guildDataManager.myGuildData;
      }

      _isLock = guildData.IsFortLocked(_fortInfo.type);
      // The label and slider appear only when some damage exists and the battle period is on. For
      // example, rate 40 in WAR1 shows "40%" on a sky-blue bar at 0.4.
      destroyedRateLabel.gameObject.SetActive(_fortInfo.destroyedRate > 0 && _isBattlePeriod);
      fortDestroyedSlider.gameObject.SetActive(_fortInfo.destroyedRate > 0 && _isBattlePeriod);

      destroyedRateLabel.text = _fortInfo.destroyedRate.ToString() + "%";
      fortDestroyedSlider.sliderValue = _fortInfo.destroyedRate * 0.01f;

      if (fortDestroyedSlider.gameObject.activeSelf) {
        if (_fortInfo.destroyedRate == 100) {
          sliderSprite.spriteName = "CommonBar_Small_Red";
        }
        else {
          sliderSprite.spriteName = "CommonBar_Small_SkyBlue";
        }
      }
      lockFortGo.SetActive(_isLock);
      // An unlocked fort shows the normal model below 100 and the destroyed model at exactly 100.
      normalFortGo.SetActive(!_isLock && _fortInfo.destroyedRate < 100);
      destroyedFortGo.SetActive(!_isLock && _fortInfo.destroyedRate == 100);
    }
  }

  public override void ChangeButtonState(bool isChecked) {
    base.ChangeButtonState(isChecked);
  }

  public override string GetButtonID() {
    return ((int)slot).ToString();
  }

  #region OnClick Event
  void OnClickFortButton() {
    NguiController.instance.guildWarHud.GetComponent<GuildWarHud>().OnClickSlotButton(this);
  }
  #endregion
}
