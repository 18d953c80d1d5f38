/*
 * Skill identifiers with explicit values 0 through 31, so each member's number is fixed by its
 * initializer rather than its position.
 */
namespace Player.Skill
{	
	[Beebyte.Obfuscator.Skip]
	public enum SkillType
	{
		FURYAURA = 0,
		STEAMPACKAURA = 1,
		HEALAURA = 2,
		SHIELDAURA = 3,
		VAMPIRICAURA = 4,
		RANDOM_AXE = 5,
		STEALAURA = 6,
		THUNDERAURA = 7,
		RANGEAURA = 8,
		RADIALHEAL = 9,
		RADIALDAMAGEUP = 10,
		DOTDAMAGEONEFFECT = 11,
		RADIALFREEZE = 12,
		HERODAMAGEONEFFECT = 13,
		RADIALRANDOMSAMPLEDAMAGE = 14,
		RADIALRANDOMSUMMON = 15,
		DAMAGEONEFFECT = 16,
		HERODAMAGESTRAIGHT = 17,
		RADIALIMMORTAL = 18,
		RADIALINVISIBLE = 19,
		SUMMONSTAMPEDINGBOMB = 20,
		RADIALJUMPWALL = 21,
		RADIALCLOCKWORKBOMB = 22,
		SUMMONTROOPAURA = 23,
		SUICIDEBOMBAURA = 24,
		DAMAGEAROUNDHERO = 25,

		/// <summary>
		/// BERSERKER and REFLECTDAMAGE continue the numbering at 26 and 27; the blank lines around
		/// them do not change any value.
		/// </summary>
		BERSERKER = 26,
		REFLECTDAMAGE = 27,

		RADIALSUICIDEBOMB = 28,
		TOUGHENUP = 29,
		PERCENTDAMAGEONEFFECT = 30,
		HEROWALLBREAKONEFFECT = 31,
		/// <summary>
		/// LENGTH has no initializer and takes 32, one past HEROWALLBREAKONEFFECT at 31, so it
		/// equals the number of skills.
		/// </summary>
		LENGTH,
	}
}
