/*
 * Sets up a guild buff icon for one troop type from a GuildBuffTable row: troop sprite, level text
 * and a buff icon chosen from the bits in table.buffType. Init also renames the GameObject to the
 * numeric troop type and remembers the detected buff type. OnClickBuffButton later uses that buff
 * type to build the tooltip text and to look up the value in buffValues, so Init must run before
 * any click.
 */
#region

using Player.Guild;
using UnityEngine;
using Enum = System.Enum;

#endregion

public class GuildBuffTroopInfoComponent : MonoBehaviour
{
    private const string ATTACK_DAMAGE_BUFF_NAME = "CommonIcon_Resource_TroopDamage";
    private const string ATTACK_VELOCITY_BUFF_NAME = "CommonIcon_Resource_attackvelocity";
    private const string HP_BUFF_NAME = "CommonIcon_Resource_TroopHp";
    private const string MOVE_VELOCITY_BUFF_NAME = "CommonIcon_Resource_velocity";


    public UISprite buffImgSprite;
    public UISprite troopImgSprite;
    public UILabel troopLevelInfoLabel;

    private GuildBuffTable _guildBuffTable;
    private GuildBuffTable.GuildBuffType _guildBuffType;

    public void Init(GuildBuffTable table)
    {
        _guildBuffTable = table;

        if (troopImgSprite != null) troopImgSprite.spriteName = "TroopCircleButton_" + table.troopType.ToString().ToLower();

        if (troopLevelInfoLabel != null) troopLevelInfoLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildTownInfo_BuffLevel), table.buffLevel);

        // 실제 어떤 useType인지는, value가 몇개 존재하는지로 체크해야한다..
        var enumNames = Enum.GetValues(typeof(GuildBuffTable.GuildBuffType));
        // Every enum value whose bits are all set in buffType matches; if several match, the last
        // one in declaration order overwrites _guildBuffType and the sprite, e.g. a DMG|HP mask
        // keeps whichever of the two is declared later.
        foreach (GuildBuffTable.GuildBuffType s in enumNames)
        {
            if ((table.buffType & (int) s) == (int) s)
            {
                _guildBuffType = s;
                switch (s)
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
                    default:
                        break;
                }
            }
        }


        // Resizes the sprite to the native size of whichever icon was picked.
        buffImgSprite.MakePixelPerfect();

        name = ((int) _guildBuffTable.troopType).ToString();
    }

    public void OnClickBuffButton()
    {
        // Builds the key from the troop type name with its first letter kept and the rest
        // lowercased, e.g. a type named ABC gives TroopName_Abc.
        string localizationTypeName = "TroopName_" + _guildBuffTable.troopType.ToString().Substring(0, 1) +
                                      _guildBuffTable.troopType.ToString().Substring(1).ToLower();

        // buffValues must hold an entry for the buff type detected in Init.
        Tooltip.ShowTooltip(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Tooltip_GuildTroopBuffTooltip), LocalizationSystem.LocalizationTable.instance.GetString(localizationTypeName), LocalizationSystem.LocalizationTable.instance.GetString("Tooltip_GuildTroopBuff_" + _guildBuffType.ToString()), _guildBuffTable.buffValues[_guildBuffType]), Tooltip.TooltipPivot.BOTTOM_LEFT);
    }
}
