/*
 * Holds a hero with its selection and death flags, and the contract for changing a battle-ready
 * window's heroes.
 */
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Windows
{
	public class BattleHeroInfo
	{
		public Player.Hero.HeroObject heroObject;

		public bool isChecked;

		public bool isDead;
	}
	public abstract class BattleReadyWindow : BaseWindow
	{
		public abstract bool ChangeBattleHero(Player.Hero.HeroObject heroObject, bool isChecked);
	}
}
