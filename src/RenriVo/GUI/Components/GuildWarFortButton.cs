/*
 * Map button for one guild war fort slot. Init shows one of three looks (locked, standing or
 * destroyed) and, in the battle period, a destruction label and slider. The lock comes from the
 * player's guild or the enemy guild, depending on the fort info. A click forwards this button to
 * GuildWarHud.OnClickSlotButton.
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
    public class GuildWarFortButton : GuildWarBaseButton
    {
        /// <summary>
        /// Set on the object itself; its integer value is the button ID.
        /// </summary>
        public Player.Guild.GuildTownType slot;
        public GameObject lockFortGo;
        public GameObject normalFortGo;
        public GameObject destroyedFortGo;
        public UILabel destroyedRateLabel;
        public UISlider fortDestroyedSlider;
        public UISprite sliderSprite;

        private Player.Guild.GuildFortInfo _fortInfo;

        private bool _isLock;

        public bool isLock
        {
            get { return _isLock; }
        }

        /// <summary>
        /// Reads the fort info given to the last Init.
        /// </summary>
        public int destroyedRate
        {
            get { return _fortInfo.destroyedRate; }
        }

        public override void Init(object slotInfo)
        {
            base.Init(slotInfo);

            // A fort counts as placed even when empty and starts locked. The ring and destruction
            // display are hidden until the info below proves otherwise.
            _isChecked = false;
            _isPlaced = true;
            _isLock = true;

            selectedRingGo.SetActive(false);
            destroyedRateLabel.gameObject.SetActive(false);
            fortDestroyedSlider.gameObject.SetActive(false);

            // No info shows only the locked fort. Info of another type leaves the visuals as they
            // were, with the lock still true.
            if (slotInfo == null)
            {
                lockFortGo.SetActive(true);
                normalFortGo.SetActive(false);
                destroyedFortGo.SetActive(false);
            }
            else if (slotInfo is Player.Guild.GuildFortInfo)
            {
                _fortInfo = (Player.Guild.GuildFortInfo)slotInfo;

                Player.Guild.GuildData guildData;
                if (_fortInfo.isEnemy)
                {
                    guildData = RenriVo.Controller.Main.instance.guildDataManager.enemyGuildData;
                }
                else
                {
                    guildData = RenriVo.Controller.Main.instance.guildDataManager.myGuildData;
                }

                // The lock is asked of the guild that owns the fort, enemy or own, by fort type.
                _isLock = guildData.IsFortLocked(_fortInfo.type);

                // Destruction is shown only when the rate is above zero and the war is in its
                // battle period.
                destroyedRateLabel.gameObject.SetActive(_fortInfo.destroyedRate > 0 && _isBattlePeriod);
                fortDestroyedSlider.gameObject.SetActive(_fortInfo.destroyedRate > 0 && _isBattlePeriod);

                destroyedRateLabel.text = _fortInfo.destroyedRate.ToString() + "%";
                // The percent rate is turned into a 0–1 slider value; 40 becomes 0.4.
                fortDestroyedSlider.sliderValue = _fortInfo.destroyedRate * 0.01f;                
                if (fortDestroyedSlider.gameObject.activeSelf)
                {
                    if (_fortInfo.destroyedRate == 100)
                    {
                        // A fully destroyed fort (rate 100) gets the red bar, and any lower rate
                        // gets sky blue.
                        sliderSprite.spriteName = "CommonBar_Small_Red";
                    }
                    else
                    {
                        sliderSprite.spriteName = "CommonBar_Small_SkyBlue";
                    }
                }                

                // For rates 0 to 100 exactly one look is shown: locked wins, otherwise standing
                // below 100 and destroyed at exactly 100.
                lockFortGo.SetActive(_isLock);
                normalFortGo.SetActive(!_isLock && _fortInfo.destroyedRate < 100);
                destroyedFortGo.SetActive(!_isLock && _fortInfo.destroyedRate == 100);                
            }
        }

        public override void ChangeButtonState(bool isChecked)
        {
            base.ChangeButtonState(isChecked);
        }

        public override string GetButtonID()
        {
            return ((int)slot).ToString();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickFortButton()
        {
            NguiController.instance.guildWarHud.GetComponent<GuildWarHud>().OnClickSlotButton(this);
        }
    }
}
