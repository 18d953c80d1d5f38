/*
 * Holds string constants for the achievement and leaderboard identifiers that game-service calls
 * use. Because each is a const, its value is built into every caller at compile time, so changing
 * one means rebuilding those callers. Constant names do not always spell the same words as their
 * values, so search by value when tracing a call.
 */
namespace RenriVo.Manager.GameService;

/// <summary>
/// A static class, so it holds only constants and is never instantiated.
/// </summary>
public static class GooglePlayGamesResources
{
    public const string achievement_king_of_gangdom = "ACHIEVEMENT_ID_KING_OF_GANGDOM";
    public const string achievement_laurel_of_victory = "ACHIEVEMENT_ID_LAUREL_OF_VICTORY";
    public const string achievement_good_smaritan = "ACHIEVEMENT_ID_GOOD_SMARITAN";
    public const string achievement_ruler_of_gold = "ACHIEVEMENT_ID_RULER_OF_GOLD";
    /// <summary>
    /// The trailing underscore marks a second entry, separate from achievement_good_job below; its
    /// value ends in _2, so the two ids never collide.
    /// </summary>
    public const string achievement_good_job_ = "ACHIEVEMENT_ID_GOOD_JOB_2";
    public const string achievement_for_the_new_deity = "ACHIEVEMENT_ID_FOR_THE_NEW_DEITY";
    public const string achievement_survive_and_thrive = "ACHIEVEMENT_ID_SURVIVE_AND_THRIVE";
    public const string achievement_an_nectar_of_life = "ACHIEVEMENT_ID_AN_NECTAR_OF_LIFE";
    public const string achievement_ruler_of_the_air = "ACHIEVEMENT_ID_RULER_OF_THE_AIR";
    /// <summary>
    /// Second banking entry; its value ends in _2, unlike
    /// achievement_you_can_always_trust_zeus_banking further down.
    /// </summary>
    public const string achievement_you_can_always_trust_zeus_banking_ = "ACHIEVEMENT_ID_TRUST_BANKING_2";
    /// <summary>
    /// Second gold entry, paired with achievement_ruler_of_gold above; its value ends in _2.
    /// </summary>
    public const string achievement_ruler_of_gold_ = "ACHIEVEMENT_ID_RULER_OF_GOLD_2";
    public const string achievement_sweeper = "ACHIEVEMENT_ID_SWEEPER";
    public const string achievement_hero_slayer = "ACHIEVEMENT_ID_HERO_SLAYER";
    public const string achievement_bring_them_down = "ACHIEVEMENT_ID_BRING_THEM_DOWN";
    /// <summary>
    /// The only leaderboard id here; every other constant is an achievement.
    /// </summary>
    public const string leaderboard_trophy_score = "LEADERBOARD_ID_TROPHY_SCORE";
    public const string achievement_hawk_eye = "ACHIEVEMENT_ID_HAWK_EYE";
    public const string achievement_good_job = "ACHIEVEMENT_ID_GOOD_JOB";
    public const string achievement_champion = "ACHIEVEMENT_ID_CHAMPION";
    /// <summary>
    /// Here the trailing underscore does not mark a second entry: the value has no _2 suffix, and
    /// the same holds for the two other names ending in an underscore below.
    /// </summary>
    public const string achievement_hey_lets_play_together_ = "ACHIEVEMENT_ID_PLAY_TOGETHER";
    public const string achievement_mighty_heroes = "ACHIEVEMENT_ID_MIGHTY_HEROES";
    public const string achievement_secret_weapon = "ACHIEVEMENT_ID_SECRET_WEAPON";
    public const string achievement_overthrow_the_underworld_ = "ACHIEVEMENT_ID_OVERTHROW_THE_UNDERWORLD";
    public const string achievement_how_dare_you = "ACHIEVEMENT_ID_HOW_DARE_YOU";
    public const string achievement_need_stronger_soldiers_ = "ACHIEVEMENT_ID_NEED_STRONGER_SOLDIERS";
    public const string achievement_you_can_always_trust_zeus_banking = "ACHIEVEMENT_ID_TRUST_BANKING";
    public const string achievement_mortar_destroyer = "ACHIEVEMENT_ID_MORTAR_DESTROYER";
    public const string achievement_flourishing_heroes = "ACHIEVEMENT_ID_FLOURISHING_HEROES";
    public const string achievement_equipment_specialist = "ACHIEVEMENT_ID_EQUIPMENT_SPECIALIST";

}
