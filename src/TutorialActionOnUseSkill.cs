/*
 * Completes the step the first time a troop-category skill is used, through a skill delegate that
 * is registered on start and cleared on end.
 */
using UnityEngine;
using Player;
using Player.Bg;
using Player.Hero;
using Player.Skill;

public class TutorialActionOnUseSkill : TutorialAction
{
   #region Overrided methods
   public override void TutorialStart()
   {
      base.TutorialStart();
      Main.instance.tutorialController.useSkillDelegate = new TutorialController.UseSkillDelegate(OnUseSkill);
   }

   public override void TutorialEnd()
   {
      base.TutorialEnd();
      Main.instance.tutorialController.useSkillDelegate = null;
   }
   #endregion
   
   #region Private
   /// <summary>
   /// Skills of other categories are ignored and leave the step open.
   /// </summary>
   private void OnUseSkill(SkillCommonTable skillTable)
   {      
      if (skillTable.skillCategory == SkillCategory.TROOP)
      {
         Main.instance.tutorialController.TutorialActionComplete();
      }
   }
   #endregion
}
