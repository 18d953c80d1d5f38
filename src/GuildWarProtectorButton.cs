/*
 * Guild war protector slot button that shows the defending user's name, level, destruction
 * progress and road state. A null slot info gives an empty slot with a closed road and all user
 * details hidden. A GuildProtectorInfo fills the labels, chooses the ally or enemy decoration and
 * places the level badge beside the name. Clicks are passed to the guild war HUD.
 */
using Player.Guild;
using UnityEngine;

public class GuildWarProtectorButton : GuildWarBaseButton
{
  public ProtectorSlot slot;
  public UILabel userNameLabel;
  public UILabel userLevelLabel;
  public UILabel destroyedRateLabel;
  public UISlider fortDestroyedSlider;
  public UISprite sliderSprite;
  public GameObject levelInfoGo;
  public GameObject allyInfoGo;
  public GameObject enemyInfoGo;
  public GameObject destroyedImageGo;
  public GameObject allySetSpriteGo;
  public GameObject enemySetSpriteGo;
  public GameObject openRoadSpriteGo;
  public GameObject closedRoadSpriteGo;

  private GuildProtectorInfo _protectorInfo;

  /// <summary>
  /// Compares the player's id with the protector's uid, so it reads _protectorInfo, which is set
  /// only after Init received a GuildProtectorInfo.
  /// </summary>
  public bool isMine {
    get {
      return Main.instance.myPlayerDataManager.userId == _protectorInfo.uid;
    }
  }

  public GuildProtectorInfo protectorInfo {
    get { return _protectorInfo; }
  }

  public int destroyedRate {
    get { return _protectorInfo.destroyedRate; }
  }

  public override void Init(object slotInfo) {
    // This flag is compared with the protector's isEnemy, so the enemy info object is shown only
    // for enemy protectors.
    bool isEnemy = true;
    base.Init(slotInfo);

    _isChecked = false;
    // _isPlaced becomes true only at the end of the GuildProtectorInfo branch; an empty slot stays
    // unplaced.
    _isPlaced = false;

    if (slotInfo == null) {
      userNameLabel.gameObject.SetActive(false);
      userLevelLabel.gameObject.SetActive(false);
      destroyedRateLabel.gameObject.SetActive(false);
      fortDestroyedSlider.gameObject.SetActive(false);
      selectedRingGo.SetActive(false);
      destroyedImageGo.SetActive(false);
      allyInfoGo.SetActive(false);
      enemyInfoGo.SetActive(false);
      allySetSpriteGo.SetActive(false);
      enemySetSpriteGo.SetActive(false);
      closedRoadSpriteGo.SetActive(true);
      openRoadSpriteGo.SetActive(false);
      levelInfoGo.SetActive(false);
    }
    else if (slotInfo is GuildProtectorInfo) {
      _protectorInfo = (GuildProtectorInfo)slotInfo;
      selectedRingGo.SetActive(false);
      levelInfoGo.SetActive(true);
      userNameLabel.gameObject.SetActive(true);
      userLevelLabel.gameObject.SetActive(true);
      // Destruction readouts follow the same rule as forts: shown only when the rate is above 0
      // and the battle period is on.
      destroyedRateLabel.gameObject.SetActive(_protectorInfo.destroyedRate > 0 && _isBattlePeriod);
      fortDestroyedSlider.gameObject.SetActive(_protectorInfo.destroyedRate > 0 && _isBattlePeriod);

      if (fortDestroyedSlider.gameObject.activeSelf) {
        if (_protectorInfo.destroyedRate == 100) {
          sliderSprite.spriteName = "CommonBar_Small_Red";
        }
        else {
          sliderSprite.spriteName = "CommonBar_Small_SkyBlue";
        }
      }

      userNameLabel.text = _protectorInfo.nickName;
      userLevelLabel.text = _protectorInfo.level.ToString();
      destroyedRateLabel.text = _protectorInfo.destroyedRate.ToString() + "%";
      allyInfoGo.SetActive(!_protectorInfo.isEnemy);
      enemyInfoGo.SetActive(_protectorInfo.isEnemy == isEnemy);
      // Below 100 the set sprites and closed road show; at exactly 100 they give way to the open
      // road and the destroyed image.
      allySetSpriteGo.SetActive(_protectorInfo.destroyedRate < 100);
      enemySetSpriteGo.SetActive(_protectorInfo.destroyedRate < 100);
      closedRoadSpriteGo.SetActive(_protectorInfo.destroyedRate < 100);
      openRoadSpriteGo.SetActive(_protectorInfo.destroyedRate == 100);
      destroyedImageGo.SetActive(_protectorInfo.destroyedRate == 100);
      fortDestroyedSlider.sliderValue = _protectorInfo.destroyedRate * 0.01f;

      // Name Label 크기와 레벨 정보의 넓이가 달라 Name을 중심으로 특정 간격을 유지하도록 offset을 넣어야한다
      float x = userNameLabel.transform.localPosition.x;
      float scale = userNameLabel.transform.localScale.x;
      float relativeSize = userNameLabel.relativeSize.x;

      Vector3 labelPosition = levelInfoGo.transform.localPosition;
      UISprite levelBg = levelInfoGo.GetComponentInChildren<UISprite>();
      if (levelBg != null)
      {
        float levelBgScale = levelBg.transform.localScale.x;
        // The badge's x is the name label's x minus half the label's scaled width and half the
        // badge width. For example, x 10, scale 100, relativeSize 1.2 and badge scale 30 give 10 −
        // 60 − 15 = −65.
        levelInfoGo.transform.localPosition = new Vector3((-(scale * relativeSize) / 2) - (levelBgScale / 2) + x, labelPosition.y, 0);
      }

      _isPlaced = true;
    }
  }

  public override void ChangeButtonState(bool isChecked) {
    base.ChangeButtonState(isChecked);
  }

  public override string GetButtonID() {
    return ((int)slot).ToString();
  }

  #region OnClick Event
  void OnClickProtectorButton() {
    NguiController.instance.guildWarHud.GetComponent<GuildWarHud>().OnClickSlotButton(this);
  }
  #endregion
}
