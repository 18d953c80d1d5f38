/*
 * Represents one experience stone of a given grade and turns it into the experience a hero
 * enhancement gains from it. The constructor stores the grade and looks up its localized display
 * name. GetHeroEnhanceMaterialValue combines the stone's base experience with a percentage ratio
 * that depends on both the stone grade and the target grade, both read from HeroTable.
 */
using Player.Hero;
using UnityEngine;

namespace Player.ExpStones
{
  public class ExpStone : Common.Interface.IHeroEnhanceMaterial
  {
    private int _grade; 
    public int grade
    {
      get { return _grade; }
      private set { _grade = value; }
    }
    private string _name;
    public string name
    {
      get { return _name; }
      private set { _name = value; }
    }
    
    public ExpStone(int grade)
    {
      this.grade = grade;

      // Only grades 1 to 6 get a localized name; any other grade leaves name null, since there is
      // no default case.
      switch (this.grade)
      {
        case 1:
          this.name = LocalizationSystem.LocalizationTable.instance.GetString(
            LocalizationSystem.LocalizationType.ExpStone_Grade1);
          break;
        case 2:
          this.name = LocalizationSystem.LocalizationTable.instance.GetString(
            LocalizationSystem.LocalizationType.ExpStone_Grade2);
          break;
        case 3:
          this.name = LocalizationSystem.LocalizationTable.instance.GetString(
            LocalizationSystem.LocalizationType.ExpStone_Grade3);
          break;
        case 4:
          this.name = LocalizationSystem.LocalizationTable.instance.GetString(
            LocalizationSystem.LocalizationType.ExpStone_Grade4);
          break;
        case 5:
          this.name = LocalizationSystem.LocalizationTable.instance.GetString(
            LocalizationSystem.LocalizationType.ExpStone_Grade5);
          break;
        case 6:
          this.name = LocalizationSystem.LocalizationTable.instance.GetString(
            LocalizationSystem.LocalizationType.ExpStone_Grade6);
          break;
      }
    }

    #region Player.Common.Interface.IHeroEnhanceMaterial

    public int GetHeroEnhanceMaterialValue(int enhanceTargetGrade)
    {
      int expFromExpStone = HeroTable.instance.GetExpFromExpStoneGrade(this.grade);
      int expFromExpStoneRatio = HeroTable.instance.GetExpStoneLevelUpRatioFromGrade(enhanceTargetGrade, this.grade);
      // The ratio is a percentage: the int product is computed first, then scaled by 0.01 and
      // rounded, e.g. 120 base exp at ratio 150 gives RoundToInt(18000 * 0.01f) = 180.
      int expOfStone = Mathf.RoundToInt(expFromExpStone * expFromExpStoneRatio * 0.01f);
      return expOfStone;
    }

    #endregion
  }
}
