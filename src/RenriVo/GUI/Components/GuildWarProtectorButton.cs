/*
 * Map button for one guild war protector slot, showing the assigned member's name, level, side and
 * destruction state. An empty slot shows only a closed road and reports itself as not placed. An
 * assigned slot fills the labels and sprites from the protector info and moves the level badge to
 * the left of the name. A click forwards this button to GuildWarHud.OnClickSlotButton.
 */
using UnityEngine;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

using RenriVo.GUI.Hud;
using Player.Hero;
using Player;
using RenriVo.AssistantSystem;
using RenriVo.Base;


namespace RenriVo.GUI.Components
{
    public class GuildWarProtectorButton : GuildWarBaseButton
    {
        public Player.Guild.ProtectorSlot slot;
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

        private Player.Guild.GuildProtectorInfo _protectorInfo;

        /// <summary>
        /// Compares the local user id with the protector's uid, so it needs Init to have set
        /// protector info.
        /// </summary>
        public bool isMine
        {
            get
            {
                return Main.instance.myPlayerDataManager.userId == _protectorInfo.uid;
            }
        }

        public Player.Guild.GuildProtectorInfo protectorInfo
        {
            get { return _protectorInfo; }
        }

        public int destroyedRate
        {
            get { return _protectorInfo.destroyedRate; }
        }

        public override void Init(object slotInfo)
        {
            base.Init(slotInfo);

            _isChecked = false;
            // The slot counts as unplaced until a valid protector info is processed, which sets
            // _isPlaced at the end.
            _isPlaced = false;

            // An empty slot hides all member info and shows the closed road only.
            if (slotInfo == null)
            {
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
            else if (slotInfo is Player.Guild.GuildProtectorInfo)
            {
                _protectorInfo = (Player.Guild.GuildProtectorInfo)slotInfo;

                selectedRingGo.SetActive(false);
                levelInfoGo.SetActive(true);

                userNameLabel.gameObject.SetActive(true);
                userLevelLabel.gameObject.SetActive(true);
                // As for forts, destruction appears only when the rate is above zero during the
                // battle period, and the bar is red at 100.
                destroyedRateLabel.gameObject.SetActive(_protectorInfo.destroyedRate > 0 && _isBattlePeriod);
                fortDestroyedSlider.gameObject.SetActive(_protectorInfo.destroyedRate > 0 && _isBattlePeriod);
                if (fortDestroyedSlider.gameObject.activeSelf)
                {
                    if (_protectorInfo.destroyedRate == 100)
                    {
                        sliderSprite.spriteName = "CommonBar_Small_Red";
                    }
                    else
                    {
                        sliderSprite.spriteName = "CommonBar_Small_SkyBlue";
                    }
                }


                userNameLabel.text = _protectorInfo.nickName;
                userLevelLabel.text = _protectorInfo.level.ToString();
                destroyedRateLabel.text = _protectorInfo.destroyedRate.ToString() + "%";

                // Side decides which info block shows. Both set sprites and the closed road stay
                // visible while the rate is below 100, and at exactly 100 they give way to the
                // open road and the destroyed image.
                allyInfoGo.SetActive(!_protectorInfo.isEnemy);
                enemyInfoGo.SetActive(_protectorInfo.isEnemy);
                allySetSpriteGo.SetActive((_protectorInfo.destroyedRate < 100));
                enemySetSpriteGo.SetActive((_protectorInfo.destroyedRate < 100));
                closedRoadSpriteGo.SetActive((_protectorInfo.destroyedRate < 100));
                openRoadSpriteGo.SetActive(_protectorInfo.destroyedRate == 100);
                destroyedImageGo.SetActive(_protectorInfo.destroyedRate == 100);
                fortDestroyedSlider.sliderValue = _protectorInfo.destroyedRate * 0.01f;


                // The label's width is its x scale times its relative size. The badge is centred
                // half that width left of the name's x, less half the badge sprite's width; for x
                // 10, scale 20, relative size 5 and sprite scale 30, the badge goes to 10 - 50 -
                // 15 = -55. The y position is kept and z is set to 0.
                float x = userNameLabel.transform.localPosition.x;
                float Nameprefix = userNameLabel.transform.localScale.x;
                float numberOfName = userNameLabel.relativeSize.x;
                Vector3 pos = levelInfoGo.transform.localPosition;                            

                UISprite uiSprite = levelInfoGo.GetComponentInChildren<UISprite>();
                // The badge is moved only when the level object has a child UISprite; otherwise it
                // stays where it was.
                if(uiSprite!=null)
                {
                float suffix = uiSprite.transform.localScale.x;
                levelInfoGo.transform.localPosition = new Vector3 (  -((Nameprefix*numberOfName )/2)-(suffix/2)+x ,pos.y,0 );                
                }
                _isPlaced = true;
            }
        }

        public override void ChangeButtonState(bool isChecked)
        {
            base.ChangeButtonState(isChecked);
        }

        public override string GetButtonID()
        {
            // The integer value of the slot enum serves as the ID string.
            return ((int)slot).ToString();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickProtectorButton()
        {
            NguiController.instance.guildWarHud.GetComponent<GuildWarHud>().OnClickSlotButton(this);
        }
    }
}
