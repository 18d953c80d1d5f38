/// <summary>
/// Multi search detailed user info.
/// </summary>

using UnityEngine;
using System.Collections.Generic;
using LocalizationSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Components;

namespace RenriVo.GUI 
{
    /// <summary>
    /// Panel showing one multi-search opponent's details. Init must run before either button is
    /// clicked, since both handlers use the stored window and user info.
    /// </summary>
    public class MultiSearchDetailedUserInfo : MonoBehaviour
    {
        public UILabel userLevelLabel;
        public UILabel userNameLabel;
        public UILabel goldLable;
        public UILabel nectarLabel;
        public UILabel aetherLabel;
        public UILabel guildTroopsLabel;
        public UILabel trophyLabel;
        public UILabel guildLabel;

        public List<UILabel> heroLabelList;
        public List<HeroGradeComponent> heroGradeComponent;

        private MultiSearchUserInfo _userInfo;
        private MultiSearchResultWindow _multiSearchWindow;

        public void Init(MultiSearchResultWindow multiSearchWindow, MultiSearchUserInfo userInfo)
        {
            _multiSearchWindow = multiSearchWindow;
            _userInfo = userInfo;

            userNameLabel.text = _userInfo.nickname;

            // Negative values mark hidden data throughout: a negative level shows "?", while
            // negative troops and trophies show "???".
            if (_userInfo.level < 0)
            {
                userLevelLabel.text = "?";
            }
            else
            {
                userLevelLabel.text = _userInfo.level.ToString();
            }

            // A non-zero scale replaces the exact amount with a coarse word. Zero shows the exact
            // value with group separators, e.g. 1234567 becomes "1,234,567" in a culture that
            // groups with commas.
            if (_userInfo.gold_scale != 0)
            {
                goldLable.text = resourceString(_userInfo.gold_scale);
            }
            else
            {
                goldLable.text = _userInfo.gold.ToString("#,0");
            }

            if (_userInfo.nectar_scale != 0)
            {
                nectarLabel.text = resourceString(_userInfo.nectar_scale);
            }
            else
            {
                nectarLabel.text = _userInfo.nectar.ToString("#,0");
            }

            if (_userInfo.aether_scale != 0)
            {
                aetherLabel.text = resourceString(_userInfo.aether_scale);
            }
            else
            {
                aetherLabel.text = _userInfo.aether.ToString("#,0");
            }

            // Three cases: negative hides the value, positive says troops are placed, and zero
            // says none are.
            if (_userInfo.guild_troops < 0)
            {
                guildTroopsLabel.text = "???";
            }
            else if (_userInfo.guild_troops > 0)
            {
                guildTroopsLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoPlaced);
            }
            else
            {
                guildTroopsLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoNotPlaced);
            }

            if (_userInfo.trophy < 0)
            {
                trophyLabel.text = "???";
            }
            else
            {
                trophyLabel.text = _userInfo.trophy.ToString();
            }

            // When the name may be shown but is null or empty, the not-placed text is used
            // instead.
            if (_userInfo.show_guild_name == true)
            {
                if (string.IsNullOrEmpty(_userInfo.guild_name))
                {
                    guildLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoNotPlaced);
                }
                else
                {
                    guildLabel.text = _userInfo.guild_name;
                }
            }
            else
            {
                guildLabel.text = "???";
            }

            // A null list shows "???" on every hero label and leaves the grade widgets as they
            // were, while an empty list marks all three slots as not placed.
            if (_userInfo.heros != null)
            {
                if (_userInfo.heros.Count == 0)
                {
                    // The slot count is fixed at three, so both UI lists need at least three
                    // entries.
                    for (int i = 0; i < 3; i++)
                    {
                        heroLabelList[i].text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoNotPlaced);
                        heroGradeComponent[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Heroes past the third are never shown, and slots past the end of the
                        // list read as not placed.
                        if (i < _userInfo.heros.Count)
                        {
                            // Negative grade and level together mean only placement is known, so
                            // no grade is shown. A negative level alone still shows the grade,
                            // e.g. grade 4 with level -1 shows the grade widget and the placed
                            // text, while grade 4 with level 12 shows "LV.12".
                            if (_userInfo.heros[i].grade < 0 && _userInfo.heros[i].level < 0)
                            {
                                heroLabelList[i].text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoPlaced);
                                heroGradeComponent[i].gameObject.SetActive(false);
                            }
                            else
                            {
                                if (_userInfo.heros[i].level < 0)
                                {
                                    heroGradeComponent[i].gameObject.SetActive(true);
                                    heroGradeComponent[i].Init(_userInfo.heros[i].grade,false);
                                    heroLabelList[i].text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoPlaced);
                                }
                                else
                                {
                                    heroGradeComponent[i].gameObject.SetActive(true);
                                    heroGradeComponent[i].Init(_userInfo.heros[i].grade, false);
                                    heroLabelList[i].text = "LV." + _userInfo.heros[i].level.ToString();
                                }
                            }
                        }
                        else
                        {
                            heroLabelList[i].text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoNotPlaced);
                            heroGradeComponent[i].gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < heroLabelList.Count; i++)
                {
                    heroLabelList[i].text = "???";
                }
            }
        }

        /// <summary>
        /// Maps scale 1, 2 and 3 to the small, normal and many texts; any other value returns an
        /// empty string.
        /// </summary>
        private string resourceString(int scale)
        {
            string ret = string.Empty;

            switch(scale)
            {
                case 1:
                    ret = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoSmall);
                    break;
                case 2:
                    ret = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoNormal);
                    break;
                case 3:
                    ret = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoMany);
                    break;
            }

            return ret;
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickAttackButton()
        {
            // The chosen user's uid is stored as the enemy id before the window is asked to start
            // the attack.
            Controller.Main.instance.myPlayerDataManager.enemyId = _userInfo.uid;
            _multiSearchWindow.StartAttackMultiSearch();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCancelButton()
        {
            // Returns to the result list through the owning window.
            _multiSearchWindow.ShowMultiSearchResult();
        }
    }
}
