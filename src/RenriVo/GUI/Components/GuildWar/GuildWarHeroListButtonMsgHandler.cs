using UnityEngine;
using Player.Hero;
using RenriVo.GUI.Windows;
using LocalizationSystem;

namespace RenriVo.GUI.Components.GuildWar
{
    /// <summary>
    /// Hero entry in the guild war battle window's hero list. Its checkbox puts the hero into a slot of the window or
    /// takes it out; a dead hero is shown grey and cannot be checked.
    /// </summary>
    public class GuildWarHeroListButtonMsgHandler : MonoBehaviour
    {
        private GuildWarBattleWindow _guildWarBattleWindow;
        private HeroObject _heroObject;
        private UICheckbox _checkBox;
        private bool _isDead;

        public void Init(GuildWarBattleWindow guildWarBattleWindow, HeroObject heroObject, bool isChecked, bool isDead)
        {
            _guildWarBattleWindow = guildWarBattleWindow;
            _heroObject = heroObject;
            _isDead = isDead;

            HeroListComponent heroListComponent = GetComponent<HeroListComponent>();

            heroListComponent.nameLabel.text = string.Format("Lv{0}", _heroObject.heroProductTable.level);
            heroListComponent.heroGradeComponent.Init(_heroObject.heroProductTable, true);

            heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            heroListComponent.sleepingGo.SetActive(false);
            heroListComponent.imageButtonGo.SetActive(false);
            heroListComponent.checkboxGo.SetActive(true);

            _checkBox = heroListComponent.checkboxGo.GetComponent<UICheckbox>();
            _checkBox.isChecked = !isDead && isChecked;
            heroListComponent.mainTexture.mainTexture = isDead ? _heroObject.heroResourceTable.heroFaceGrayTexture : _heroObject.heroResourceTable.heroFaceTexture;

            UIButtonMessage sendMessage = heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
            sendMessage.target = gameObject;
            sendMessage.functionName = "OnClickCheckButton";
            sendMessage.trigger = UIButtonMessage.Trigger.OnClick;
        }

        void OnClickCheckButton()
        {
            // The checkbox has already toggled on the tap; it is put back off when the hero is
            // dead or the window refuses the change.
            if (_isDead)
            {
                _checkBox.isChecked = false;
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleWindow_DeadHeroDesc), 5f);
                return;
            }

            if (!_guildWarBattleWindow.ChangeGuildWarHero(_heroObject, _checkBox.isChecked))
            {
                _checkBox.isChecked = false;
            }
        }
    }
}
