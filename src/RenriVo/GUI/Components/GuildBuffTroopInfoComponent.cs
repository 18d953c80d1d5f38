/*
 * Shows one guild troop buff: a troop icon, the buff level and a buff icon chosen from the table's
 * bit mask. Clicking it shows a tooltip with the troop name, the buff kind and its value. Init has
 * to run before the click handler, because the tooltip reads the table and the buff type that Init
 * stored.
 */
using Beebyte.Obfuscator;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using Player.Guild;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class GuildBuffTroopInfoComponent : MonoBehaviour
    {
        public UISprite buffImgSprite;
        public UISprite troopImgSprite;
        public UILabel troopLevelInfoLabel;

        const string ATTACK_DAMAGE_BUFF_NAME = "CommonIcon_Resource_TroopDamage";
        const string ATTACK_VELOCITY_BUFF_NAME = "CommonIcon_Resource_attackvelocity";
        const string HP_BUFF_NAME = "CommonIcon_Resource_TroopHp";
        const string MOVE_VELOCITY_BUFF_NAME = "CommonIcon_Resource_velocity";

        GuildBuffTable _guildBuffTable;

        GuildBuffTable.GuildBuffType _guildBuffType;

        public void Init(GuildBuffTable table)
        {
            _guildBuffTable = table;

            // Sprite name is the fixed prefix plus the lowercased troop type name.
            if (troopImgSprite != null)
                troopImgSprite.spriteName = "TroopCircleButton_" + table.troopType.ToString().ToLower();

            if (troopLevelInfoLabel != null)
                troopLevelInfoLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildTownInfo_BuffLevel), table.buffLevel);

            // An enum value matches when all of its bits are set in buffType. When several values
            // match, the last one in enum order decides both the stored buff type and the icon.
            System.Array guildBuffTypes = System.Enum.GetValues(typeof(GuildBuffTable.GuildBuffType));
            foreach(GuildBuffTable.GuildBuffType guildBuffType in guildBuffTypes)
            {
                if ((table.buffType & (int)guildBuffType) == (int)guildBuffType)
                {
                    _guildBuffType = guildBuffType;

                    switch (guildBuffType)
                    {
                        case GuildBuffTable.GuildBuffType.DMG:
                            buffImgSprite.spriteName = ATTACK_DAMAGE_BUFF_NAME;
                            break;
                        case GuildBuffTable.GuildBuffType.ATKSPD:
                            buffImgSprite.spriteName = ATTACK_VELOCITY_BUFF_NAME;
                            break;
                        case GuildBuffTable.GuildBuffType.HP:
                            buffImgSprite.spriteName = HP_BUFF_NAME;
                            break;
                        case GuildBuffTable.GuildBuffType.MVSPD:
                            buffImgSprite.spriteName = MOVE_VELOCITY_BUFF_NAME;
                            break;                        
                    }
                }
            }
            // Resizes the sprite to the native size of whichever icon was picked.
            buffImgSprite.MakePixelPerfect();
            this.gameObject.name = ((int)_guildBuffTable.troopType).ToString();
        }

        [SkipRename]
        public void OnClickBuffButton()
        {
            // Builds the localization key from the troop type name, with only the first letter
            // kept upper case. For example, a type that prints as ABC gives TroopName_Abc.
            string str = "TroopName_" + _guildBuffTable.troopType.ToString().Substring(0, 1)
                    + _guildBuffTable.troopType.ToString().Substring(1).ToLower();

            // The format is filled with the localized troop name, the localized buff name keyed by
            // the buff type's name, and the value stored for that type in buffValues.
            Tooltip.ShowTooltip(string.Format(LocalizationTable.instance.GetString(LocalizationType.Tooltip_GuildTroopBuffTooltip), LocalizationTable.instance.GetString(str), LocalizationTable.instance.GetString("Tooltip_GuildTroopBuff_" + _guildBuffType.ToString()), _guildBuffTable.buffValues[_guildBuffType]), Tooltip.TooltipPivot.BOTTOM_LEFT);
        }
    }
}
