/*
 * Builds the hero equipment discount, with separate weapon and armor values that default to 0 when
 * their keys are missing.
 */
using System.Collections.Generic;
using Player;
using TableInfo;

public class DiscountHeroEquipment : BaseEvent
{
    public int hero_weapon { get; private set; }
    public int hero_armor { get; private set; }

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        DiscountHeroEquipment e = new DiscountHeroEquipment();
        e.Init (dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);

        if (dic.ContainsKey("hero_weapon"))
        {
            hero_weapon = dic.GetInt("hero_weapon");
        }
        else
            hero_weapon = 0;

        if (dic.ContainsKey("hero_armor"))
        {
            hero_armor = dic.GetInt("hero_armor");
        }
        else
            hero_armor = 0;
    }

    /// <summary>
    /// Names the two kinds of equipment discount that match hero_weapon and hero_armor.
    /// </summary>
    public enum DiscountType
    {
        HERO_WEAPON,
        HERO_ARMOR
    }
}
